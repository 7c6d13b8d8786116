using Xunit;

public class SmokeTests
{
    [Fact]
    public void Login()
    {
        using var c = new Client();
        c.Login();
        Assert.True(c.Shown("ScreenManager/LogoutButton"));
    }
}
