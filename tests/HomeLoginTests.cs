/*
 * Drives the whole app through a Client to check several flows: loading the home rows, login with
 * a code and a child pick, logout, the page back stack, login refusals, a stale saved token and
 * locked titles. Small helpers read state back. Count counts the active children at a path, Front
 * names the last active page under PageStack, and SavedToken reads the token from the
 * PlayerPrefs.json file in the client's data folder. Network failures are simulated by swapping a
 * NetworkManager URL field for Client.Unreachable's value. Each test must restore that field
 * before the retry it expects to succeed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using ApiServer;
using UnityEngine;
using Xunit;

public class HomeLoginTests
{
    /// <summary>
    /// Row is the path prefix of the home page's row clones, with #n picking the nth one. Code is
    /// the prefix of the code-entry panel, whose boxes run from inputs#1 to inputs#5.
    /// </summary>
    const string Row = "HomePage/parent/CartoonRow(Clone)", Code = "LoginPanel/Validate/";

    /// <summary>
    /// Only active children are counted, so hidden items don't add to the total. A path that Find
    /// doesn't resolve gives 0 instead of throwing.
    /// </summary>
    static int Count(Client c, string path) =>
        c.Find(path)?.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf) ?? 0;

    /// <summary>The page in front: the last active object under PageStack.</summary>
    internal static string Front(Client c) =>
        c.Find("PageStack").transform.Cast<Transform>().Last(t => t.gameObject.activeSelf).name;

    /// <summary>
    /// Reads the file on disk rather than PlayerPrefs, so it checks what was actually saved. A
    /// missing "token" property gives null, while a logout is expected to leave "".
    /// </summary>
    static string SavedToken(Client c)
    {
        using var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(c.Data, "PlayerPrefs.json")));
        return doc.RootElement.TryGetProperty("token", out var t) ? t.GetString() : null;
    }

    /// <summary>The program started with a token saved by an earlier session; down: the network test fails.</summary>
    static Client StartWithToken(Func<ApiState, string> token, bool down = false)
    {
        // Created with wake off. The scene is loaded only below, after the token is in
        // PlayerPrefs, so the first Start finds it.
        var c = new Client(false);
        // The factory runs under the server object's lock because it may create accounts or change
        // profiles, as the first test does when it sets an age.
        lock (c.Server) PlayerPrefs.SetString("token", token(c.Server));
        string netTest = NetworkManager.NETTEST;
        if (down) NetworkManager.NETTEST = Client.Unreachable(netTest);
        EngineHost.LoadScene();
        c.Wait(0); // the first frame's Start asks for the network test
        // The real URL is restored right after the first frame, so only the startup network test
        // sees the unreachable address and later requests reach the server.
        NetworkManager.NETTEST = netTest;
        return c;
    }

    /// <summary>
    /// Types the query, presses the search button and waits for the first result card, leaving
    /// SearchPage in front for the caller to click.
    /// </summary>
    static void Search(Client c, string query)
    {
        c.Type("inputSearchGameObject/input", query);
        c.Click("inputSearchGameObject/OnSearchPageClicked");
        c.UntilShown("SearchPage/rowParent/CartoonRow(Clone)/CartoonPrefab(Clone)");
    }

    /// <summary>
    /// Box i+1 gets code[i]. A shorter code leaves the later boxes as they were, which
    /// LoginRefusals uses to test a too-short entry.
    /// </summary>
    static void TypeCode(Client c, string code)
    {
        for (int i = 0; i < code.Length; i++) c.Type(Code + "inputs#" + (i + 1), code[i].ToString());
    }

    [Fact]
    public void StartLoadsRowsUnderTheSavedAccountsAgeLimitAndScrollLoadsTheNextPage()
    {
        // The saved account's profile is set to age 2 and the network test fails. The home page
        // then starts with no rows, showing only the more-cartoons button and the sorry text.
        using var c = StartWithToken(s =>
        {
            var token = s.Token("09120000001", null);
            s.ProfileOf(token).Age = 2;
            return token;
        }, down: true);
        const string more = "HomePage/parent/MoreCartoonsPanel/";
        c.UntilShown(more + "MoreCartoonsButton");
        Assert.True(c.Shown(more + "MoreCartoonsSorry") && !c.Shown(Row));
        c.Click(more + "MoreCartoonsButton");
        // Rows #4 and #5 close the first page (#6 must be absent). Waiting on both counts makes
        // sure the page is fully built before the earlier rows are read.
        c.Until(() => Count(c, Row + "#4/filmRow3") == 2 && Count(c, Row + "#5/filmRow5") == 3, what: "the first page");
        Assert.True(c.Shown("ScreenManager/LogoutButton") && !c.Shown("ScreenManager/LoginButton"));
        Assert.Equal(4, Count(c, Row + "#1/filmRow5"));                    // mode 5
        Assert.Equal("جنگل شگفت‌انگیز", c.Text(Row + "#2/filmRow4/CartoonPrefab(Clone)/faName")); // mode 4
        Assert.Equal(2, Count(c, Row + "#3/filmRow3"));                    // mode 3
        // The custom_user row's own products, without 110 (age 3).
        Assert.Equal("پیشنهاد برای تو", c.Text(Row + "#4/title"));
        Assert.DoesNotContain("سفر به ماه", c.Show(Row + "#4"));
        Assert.False(c.Shown(Row + "#6"));

        // The second page fails at first: the more button asks for it again.
        string rows = NetworkManager.GETHOMEROWS;
        // Only the rows URL is made unreachable. Scrolling the bar down to 0.1 then asks for page
        // two, and the failure must leave the button and sorry text showing, not the loading
        // indicator.
        NetworkManager.GETHOMEROWS = Client.Unreachable(rows);
        c.Scroll("HomePage/scrollBar", 0.1f);
        c.UntilShown(more + "MoreCartoonsButton");
        Assert.True(c.Shown("PopUpmanager/AllError") && c.Shown(more + "MoreCartoonsSorry") && !c.Shown(more + "MoreCartoonsLoading"));
        // Restored before the error is closed and the button pressed, so the retry reaches the
        // server.
        NetworkManager.GETHOMEROWS = rows;
        c.Click("PopUpmanager/AllError/Close");
        c.Click(more + "MoreCartoonsButton");
        // Row #7 appearing marks the end of the second page before row #6 is checked.
        c.Until(() => Count(c, Row + "#7/filmRow5") == 1, what: "the second page");
        Assert.Equal(2, Count(c, Row + "#6/filmRow3"));                    // 106, 101; not 107, 110
        Assert.False(c.Shown(Row + "#8"));
    }

    [Fact]
    public void LoginPicksAChildThenLogsOut()
    {
        using var c = new Client();
        const string mobile = "09121234567";
        // pickChild: false stops at the family panel, leaving the parent's token saved and the
        // child list open.
        c.Login(mobile, pickChild: false);
        string parent = SavedToken(c);
        Assert.Equal(mobile, c.Server.ProfileOf(parent).Mobile);
        Assert.Equal(2, Count(c, "PopUpmanager/FamilyPanel/childList"));
        // Compared after ArabicFixer.Fix, because the label holds the reshaped text rather than
        // the raw name.
        Assert.Equal(ArabicSupport.ArabicFixer.Fix("سارا"), c.Text("PopUpmanager/FamilyPanel/childList/ChildPrefab(Clone)#2/username"));

        c.Click("PopUpmanager/FamilyPanel/childList/ChildPrefab(Clone)#2");
        c.Click("PopUpmanager/FamilyPanel/selectChildProfile");
        // Waiting for both the token change and the panel closing avoids reading the parent token
        // that was still saved.
        c.Until(() => SavedToken(c) != parent && !c.Shown("PopUpmanager/FamilyPanel"), what: "the child's token");
        // The new token's profile points at child 11, the second entry clicked above.
        Assert.Equal(11, c.Server.ProfileOf(SavedToken(c)).Child.id);
        Assert.True(c.Shown("ScreenManager/LogoutButton") && c.Shown("ScreenManager/UserImage"));

        c.Click("ScreenManager/LogoutButton");
        // Logout writes an empty token rather than removing the key, so SavedToken returns "" and
        // not null.
        Assert.Equal("", SavedToken(c));
        Assert.True(c.Shown("ScreenManager/LoginButton") && !c.Shown("ScreenManager/UserImage"));
    }

    [Fact]
    public void LoginStepsThatFailOnTheNetworkCanBeTakenAgain()
    {
        using var c = new Client();
        const string mobile = "09123334455", phone = "LoginPanel/MobilePhoneEnter/";
        const string error = "PopUpmanager/AllError", family = "PopUpmanager/FamilyPanel/", wait = "ScreenManager/WaitPage";
        // The real URLs are kept so each one can be put back after its simulated failure.
        string step1 = NetworkManager.LOGIN1, step2 = NetworkManager.LOGIN2;
        string children = NetworkManager.GETCHILD, select = NetworkManager.SELECTCHILD;
        // Each failure must show the shared error popup and hide the wait page before the popup is
        // closed, so the next click is not blocked.
        void Failed()
        {
            c.UntilShown(error);
            c.UntilHidden(wait);
            c.Click(error + "/Close");
        }

        c.Click("ScreenManager/LoginButton");
        c.Type(phone + "phone", mobile);
        NetworkManager.LOGIN1 = Client.Unreachable(step1);
        c.Click(phone + "loginbtn");
        Failed();
        NetworkManager.LOGIN1 = step1;
        c.Click(phone + "loginbtn");
        // CodeFor gives the code the server issued for this number, so the test can type it.
        c.Until(() => c.Shown(Code + "LoginText") && c.Server.CodeFor(mobile) != null, what: "the code step");

        string code = c.Server.CodeFor(mobile);
        NetworkManager.LOGIN2 = Client.Unreachable(step2);
        // Filling the fifth box submits on its own. With LOGIN2 unreachable, that submit fails.
        TypeCode(c, code);
        Failed();
        // The validate button must stay enabled after the failure so the step can be taken again.
        Assert.DoesNotContain("(disabled)", c.Show(Code + "validbtn"));
        // The code typed again submits again; then the child list fails.
        (NetworkManager.LOGIN2, NetworkManager.GETCHILD) = (step2, Client.Unreachable(children));
        // Clearing and retyping the last box makes all five boxes full again, which submits once
        // more without touching the first four.
        c.Type(Code + "inputs#5", "");
        c.Type(Code + "inputs#5", code.Substring(4));
        // The server knows NetworkManager.token once sign-in succeeds. The failing child list must
        // neither keep the wait page up nor open the family panel.
        c.Until(() => c.Server.ProfileOf(NetworkManager.token) != null && !c.Shown(wait), what: "signed in without the child list");
        Assert.False(c.Shown("PopUpmanager/FamilyPanel"));

        NetworkManager.GETCHILD = children;
        c.Click("ScreenManager/LogoutButton");
        // Logs in again with the child list reachable, so the family panel opens for the
        // select-child failure.
        c.Login(mobile, pickChild: false);
        string parent = SavedToken(c);
        NetworkManager.SELECTCHILD = Client.Unreachable(select);
        c.Click(family + "selectChildProfile");
        Failed();
        NetworkManager.SELECTCHILD = select;
        c.Click(family + "selectChildProfile");
        c.Until(() => SavedToken(c) != parent && !c.Shown("PopUpmanager/FamilyPanel"), what: "the child's token");
    }

    [Fact]
    public void MenuAndBackStack()
    {
        using var c = new Client();
        // Each menu toggle brings its page to the front of PageStack. The download page also hides
        // the search bar.
        c.Click("MenuController/DOWNLOAD");
        Assert.Equal("DownloadPage", Front(c));
        Assert.False(c.Shown("inputSearchGameObject"));
        c.Click("MenuController/SUPPORT");
        Assert.Equal("SupportPage", Front(c));
        // A guest's profile pages ask for a login and leave the page as it is.
        c.Click("MenuController/BOOKMARK");
        Assert.True(c.Shown("PopUpmanager/LoginPopUp"));
        Assert.Equal("SupportPage", Front(c));
        c.Click("PopUpmanager/LoginPopUp/Close");
        c.Click("MenuController/CATEGORY");
        Assert.Equal("FilmCatrgotyPage", Front(c));

        // Search, collection and detail are each pushed on top of the category page, so the three
        // backs below pop them in reverse order.
        Search(c, "Classic");
        Assert.Equal("SearchPage", Front(c));
        c.Click("SearchPage/rowParent/CartoonRow(Clone)/CartoonPrefab(Clone)");
        c.UntilShown("CollectionPage/CartoonPrefab(Clone)#4");
        c.Click("CollectionPage/CartoonPrefab(Clone)");
        c.Until(() => c.Text("DetailPage/title") == "ماجراهای خرگوش کوچولو", what: "the detail page");
        Assert.Equal("DetailPage", Front(c));

        c.Click("PageStack/OnBackClicked");
        Assert.Equal("CollectionPage", Front(c));
        Assert.False(c.Shown("DetailPage"));
        c.Click("PageStack/OnBackClicked");
        Assert.Equal("SearchPage", Front(c));
        c.Click("PageStack/OnBackClicked");
        Assert.Equal("FilmCatrgotyPage", Front(c));
        // Coming back to the category page by back turns its menu toggle on again.
        Assert.Contains("(on)", c.Show("MenuController/CATEGORY"));
        c.Click("MenuController/HOMEPAGE");
        Assert.Equal("HomePage", Front(c));
    }

    [Fact]
    public void LoginRefusals()
    {
        using var c = new Client();
        const string mobile = "09121112233";
        c.Click("ScreenManager/LoginButton");
        // A five-digit number is refused locally with phoneNoCodeError, and the login button stays
        // usable.
        c.Type("LoginPanel/MobilePhoneEnter/phone", "12345");
        c.Click("LoginPanel/MobilePhoneEnter/loginbtn");
        c.UntilShown("LoginPanel/MobilePhoneEnter/phoneNoCodeError");
        Assert.DoesNotContain("(disabled)", c.Show("LoginPanel/MobilePhoneEnter/loginbtn"));

        c.Type("LoginPanel/MobilePhoneEnter/phone", mobile);
        c.Click("LoginPanel/MobilePhoneEnter/loginbtn");
        c.Until(() => c.Shown(Code + "LoginText") && c.Server.CodeFor(mobile) != null, what: "the code step");
        Assert.Contains(mobile, c.Text(Code + "LoginText"));
        // The timer text must parse as an integer from 80 to 90, allowing for frames already
        // passed. Resend stays disabled while it runs.
        Assert.InRange(int.Parse(c.Text(Code + "timer")), 80, 90);
        Assert.Contains("(disabled)", c.Show(Code + "resend"));
        string code = c.Server.CodeFor(mobile);

        // Too short: the error at once, and no request (a refused code would clear the boxes).
        TypeCode(c, code.Substring(0, 3));
        c.Click(Code + "validbtn");
        Assert.True(c.Shown(Code + "validationCodeError"));
        // The short wait gives a refused request time to clear the boxes. Box 3 still holding the
        // third digit shows that nothing was sent.
        c.Wait(0.3);
        Assert.Equal(code.Substring(2, 1), c.Text(Code + "inputs#3"));

        // Wrong: the boxes are cleared and the error shown; the next full entry submits again.
        TypeCode(c, (code[0] == '9' ? "1" : "9") + code.Substring(1));
        c.Until(() => c.Text(Code + "inputs#1") == "" && c.Shown(Code + "validationCodeError"), what: "the wrong code refused");
        Assert.Equal("", c.Text(Code + "inputs#5"));
        // The right code typed over the cleared boxes is submitted when the fifth box fills again.
        TypeCode(c, code);
        c.UntilShown("PopUpmanager/FamilyPanel/childList/ChildPrefab(Clone)");
        c.Click("PopUpmanager/FamilyPanel/selectChildProfile");
        c.UntilHidden("PopUpmanager/FamilyPanel");

        // Gift codes: an unknown one, a used voucher, then one for an account that has a subscription.
        c.Click("ScreenManager/ProfileButton");
        c.Click("ProfileChangeGameObject/GiftCode");
        c.Type("LoginPanel/SubscribeCodeEnter/sub", "NOSUCHCODE");
        c.Click("LoginPanel/SubscribeCodeEnter/SubmitGiftCodebtn");
        c.UntilShown("LoginPanel/SubscribeCodeEnter/GiftCodeError");
        // KIDS100 is one the server counts as used. Its error replaces the unknown-code error.
        c.Type("LoginPanel/SubscribeCodeEnter/sub", "KIDS100");
        c.Click("LoginPanel/SubscribeCodeEnter/SubmitGiftCodebtn");
        c.UntilShown("LoginPanel/SubscribeCodeEnter/GiftCodeUsedError");
        Assert.False(c.Shown("LoginPanel/SubscribeCodeEnter/GiftCodeError"));
        c.Server.GiveSubscription(mobile);
        // The field still holds KIDS100. With a subscription on the account, it is refused with a
        // third error, and the used-voucher error is hidden.
        c.Click("LoginPanel/SubscribeCodeEnter/SubmitGiftCodebtn");
        c.UntilShown("LoginPanel/SubscribeCodeEnter/GiftCodeAlError");
        Assert.False(c.Shown("LoginPanel/SubscribeCodeEnter/GiftCodeUsedError"));
    }

    [Fact]
    public void UnknownSavedTokenLogsOutAndAsksForLogin()
    {
        // A token the server doesn't know makes startup save an empty token and show the login
        // popup, while the home rows still load as for a guest.
        using var c = StartWithToken(_ => "stale");
        c.UntilShown("PopUpmanager/LoginPopUp");
        Assert.Equal("", SavedToken(c));
        Assert.True(c.Shown("ScreenManager/LoginButton") && !c.Shown("ScreenManager/LogoutButton"));
        c.UntilShown(Row + "#5/filmRow5");
        // The popup's button opens the phone step of the login panel and closes the popup.
        c.Click("PopUpmanager/LoginPopUp/ShowLoginProcess");
        Assert.True(c.Shown("LoginPanel/MobilePhoneEnter/phone") && !c.Shown("PopUpmanager/LoginPopUp"));
    }

    [Fact]
    public void LockedAndRestrictedTitlesShowTheirPopups()
    {
        using var c = new Client();
        c.Login();
        Search(c, "Tree House");  // 106, locked for a new profile: 423
        c.Click("SearchPage/rowParent/CartoonRow(Clone)/CartoonPrefab(Clone)");
        // A locked title shows FilmErrorLock and the detail page closes again, leaving the search
        // page in front.
        c.UntilShown("PopUpmanager/FilmErrorLock");
        c.UntilHidden("DetailPage");
        Assert.Equal("SearchPage", Front(c));
        c.Click("PopUpmanager/FilmErrorLock/Close");
        // The wait page must be gone before the next search is typed.
        c.Until(() => !c.Shown("ScreenManager/WaitPage"), what: "the search shown again");

        Search(c, "Robot");       // 107, restricted: 451
        c.Click("SearchPage/rowParent/CartoonRow(Clone)/CartoonPrefab(Clone)");
        // A restricted title has its own popup, and the lock popup must not appear with it.
        c.UntilShown("PopUpmanager/ApiRestrictedError");
        c.UntilHidden("DetailPage");
        Assert.False(c.Shown("PopUpmanager/FilmErrorLock"));
    }
}
