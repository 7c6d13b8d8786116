/*
 * Checks UtilityClass helpers and several components one rule at a time. These cover size text,
 * dates, versions, days left on a subscription, played time, cache paths, the saved-folder size
 * limit, the downloaded and built-in lists, the mp4 header swap, the code boxes, the back stack,
 * built-in film import, row scroll buttons, the search menu and the fade animators. Some tests
 * build bare components with Add and set their fields by hand. Others go through a Client and the
 * loaded scene, reaching singletons such as ScreenManager.instance and PageStack.instance.
 * PlayerPrefs lists are strings of ids, each preceded by a space, like " 101 902".
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UPersian.Components;
using Xunit;

public class RulesTests
{
    /// <summary>
    /// Shorthand for AddComponent, used to build components outside the scene.
    /// </summary>
    static T Add<T>(GameObject g) where T : Component => g.AddComponent<T>();
    /// <summary>
    /// Keeps only the first line of Show's text, the line the assertions read flags such as
    /// (disabled) from.
    /// </summary>
    static string Line(Client c, string path) => c.Show(path).Split('\n')[0];

    [Fact]
    public void SizeTextPersianDateVersionAndDaysLeft()
    {
        // Invariant culture makes the decimal separator a dot, so the size strings compare the
        // same on any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal("999.0 bytes", UtilityClass.SizeSuffix(999));
        // 999 stays in bytes, but 1023 already switches to KB and rounds to 1.0.
        Assert.Equal("1.0 KB", UtilityClass.SizeSuffix(1023));
        Assert.Equal("1.0 MB", UtilityClass.SizeSuffix(1023959)); // 999.96 KB rounds to 1000.0 first
        // A negative size keeps its sign: -2048 gives -2.0 KB.
        Assert.Equal("-2.0 KB", UtilityClass.SizeSuffix(-2048));
        // The time of day is dropped, so 23:59 UTC still gives 2024-03-20.
        Assert.Equal(new DateTime(2024, 3, 20), UtilityClass.getDateTime("2024-03-20T23:59:00Z"));
        // 2024-03-20 is the first day of 1403 in the Persian calendar.
        Assert.Equal("1403/1/1", UtilityClass.convertTime("2024-03-20T08:00:00"));
        // 1.2.3 is read as the number 123.
        Assert.Equal(123, UtilityClass.getVersion("1.2.3"));

        var sub = Add<SubPrefab>(new GameObject("SubPrefab"));
        sub.tLeft = Add<RtlText>(new GameObject("tLeft"));
        sub.cLeft = Add<Image>(new GameObject("cLeft"));
        string Day(int d) => DateTime.Today.AddDays(d).ToString("yyyy-MM-dd");
        (sub.d_added, sub.d_expire) = (Day(-20), Day(9)); // started: days to expiry + 1, rounded up
        // Traced: 9 days to expiry plus 1 gives 10, and the whole term is 20 + 9 = 29 days, so the
        // fill is 10/29.
        sub.setLeftDate();
        Assert.Equal("10", sub.tLeft.BaseText);
        Assert.Equal(10f / 29, sub.cLeft.fillAmount, 4);
        (sub.d_added, sub.d_expire) = (Day(5), Day(35)); // not started: full length + 1
        // Starting in 5 days and ending in 35, the term is 30 days. So 31 is shown, and 31/30 is
        // clamped to 1.
        sub.setLeftDate();
        Assert.Equal(("31", 1f), (sub.tLeft.BaseText, sub.cLeft.fillAmount)); // 31/30, clamped as an Image does
    }

    [Fact]
    public void PlayedTimeCachePathsAndDownloadedLists()
    {
        using var c = new Client(wake: false);
        // A file id never played reads 0.
        Assert.Equal(0UL, UtilityClass.GetPlayedTime("1011"));
        UtilityClass.SetPlayedTime("1011", 42);
        Assert.Equal(42UL, UtilityClass.GetPlayedTime("1011"));

        string saved = Path.Combine(Application.persistentDataPath, "Saved");
        // Only the URL's file name is kept, placed under persistentDataPath/Saved.
        Assert.Equal(Path.Combine(saved, "a.png"), UtilityClass.GetFilePath("http://h/img/a.png"));
        // A null URL falls back to a temporary name numbered by TempName.
        int n = UtilityClass.TempName;
        Assert.Equal(Path.Combine(saved, "temporaryfile" + n), UtilityClass.GetFilePath(null));

        Directory.CreateDirectory(saved);
        void Put(string name, long size) { using var f = File.Create(Path.Combine(saved, name)); f.SetLength(size); }
        Put("a", 16_000_000);
        Put("b", 16_000_000);
        UtilityClass.ControlSavedFolderSize();
        Assert.Equal(2, Directory.GetFiles(saved).Length); // 32,000,000 is not above the limit
        Put("c", 1);
        // One more byte takes the total past the limit, and then every file is removed, the older
        // ones included.
        UtilityClass.ControlSavedFolderSize();
        Assert.Empty(Directory.GetFiles(saved));

        var film = new CartoonPrefab { id = "101", avFileid = "1011" };
        // The film's own key lists its file ids. The film counts as downloaded only when its id is
        // in Downloaded or BuiltIn and its avFileid is among those listed ids.
        PlayerPrefs.SetString("101", " 1011");
        Assert.False(UtilityClass.isCartoonDownloaded(film)); // in neither list
        PlayerPrefs.SetString("Downloaded", " 101");
        Assert.True(UtilityClass.isCartoonDownloaded(film));
        PlayerPrefs.SetString("Downloaded", "");
        PlayerPrefs.SetString("BuiltIn", " 101");
        Assert.True(UtilityClass.isCartoonDownloaded(film));
        film.avFileid = "1012";
        Assert.False(UtilityClass.isCartoonDownloaded(film));
    }

    [Fact]
    public void EncryptFileRewritesOnlyTheHeaderOfFilmsNotOpen()
    {
        using var c = new Client();
        var player = ScreenManager.instance.videoPlayerControl;
        // The selected film's avFileid, 1011, matches the file name and the openFilms entry set
        // below.
        PageStack.instance.SelectedPlayFilm = new CartoonPrefab { avFileid = "1011" };
        string path = Path.Combine(c.Data, "1011.mp4");
        // A minimal mp4 start in which only the four-letter box type after the size is expected to
        // change.
        string Mp4(string box) => "\0\0\0\u0018" + box + "isom\0\0\0\0mdat";
        File.WriteAllText(path, Mp4("ftyp"));
        // true writes moov over ftyp and false puts ftyp back, with the rest of the file
        // unchanged.
        player.encryptFile(path, true);
        Assert.Equal(Mp4("moov"), File.ReadAllText(path));
        player.encryptFile(path, false);
        Assert.Equal(Mp4("ftyp"), File.ReadAllText(path));
        // Once 1011 is in openFilms, the encrypting call leaves the header as it is.
        PlayerPrefs.SetString("openFilms", " 9011 1011");
        player.encryptFile(path, true);
        Assert.Equal(Mp4("ftyp"), File.ReadAllText(path));
        player.encryptFile(Path.Combine(c.Data, "none.mp4"), false); // a missing file is skipped
    }

    [Fact]
    public void CodeBoxesJoinUpToTheFirstEmptyBoxAndSubmitOnce()
    {
        using var c = new Client();
        const string mobile = "09121112233", box = "LoginPanel/Validate/";
        c.Click("ScreenManager/LoginButton");
        c.Type("LoginPanel/MobilePhoneEnter/phone", mobile);
        c.Click("LoginPanel/MobilePhoneEnter/loginbtn");
        c.Until(() => c.Server.CodeFor(mobile) != null && c.Shown(box + "validbtn"));
        string code = c.Server.CodeFor(mobile);
        var login = ScreenManager.instance.LoginProcess;
        // Box(i, d) types d into box i+1, counting from zero to match login.inputs.
        void Box(int i, char d) => c.Type(box + "inputs#" + (i + 1), d.ToString());
        Box(0, code[0]);
        Box(1, code[1]);
        // Filling a box moves the focus to the next one.
        Assert.True(login.inputs[2].isFocused);
        Box(3, code[3]);
        Box(4, code[4]);
        Assert.True(login.inputs[0].isFocused); // wraps to the first box
        // login.s joins the boxes only up to the first empty one, so with box 3 empty it holds
        // just the first two digits.
        Assert.Equal(code.Substring(0, 2), login.s);
        c.Click(box + "validbtn");
        Assert.True(c.Shown(box + "validationCodeError")); // joined only two digits
        Assert.Equal(code, c.Server.CodeFor(mobile)); // nothing sent
        Box(2, code[2]);
        // Filling box 3 completes the code and sends it. Changing box 5 afterwards keeps five
        // digits and must not send a second, wrong code.
        Box(4, code[4] == '9' ? '0' : '9'); // still five digits: no second request
        c.UntilShown("PopUpmanager/FamilyPanel/childList/ChildPrefab(Clone)");
        // The server drops the code once it is accepted, so null shows that the right code was
        // used.
        Assert.Null(c.Server.CodeFor(mobile));
        Assert.False(login.validationCodeError.activeSelf);
    }

    [Fact]
    public void BackStackReopensPagesAndSkipsTheSamePageAndId()
    {
        using var c = new Client();
        var ps = PageStack.instance;
        // ToggleList is indexed by the PageName value. The home toggle is on and not interactable,
        // so it can't be pressed again.
        var home = ps.MenuController.ToggleList[(int)PageName.HOMEPAGE]; // opened by its toggle at the start
        Assert.True(home.isOn && !home.interactable && c.Shown("inputSearchGameObject"));
        c.Click("HomePage/parent/CartoonRow(Clone)/filmRow5/filmPrefab5(Clone)");
        // Waits for the detail page to be current and its title to be loaded.
        c.Until(() => ps.currentPage == PageName.DETAIL && c.Text("DetailPage/title") != "");
        c.Click("DetailPage/cartoon"); // same page, same id: nothing pushed
        for (int i = 0; i < 2; i++) // the second back ends the history and leaves the home page
        {
            c.Click("PageStack/OnBackClicked");
            Assert.Equal(PageName.HOMEPAGE, ps.currentPage);
            Assert.False(c.Shown("DetailPage"));
            Assert.Equal("HomePage", HomeLoginTests.Front(c));
        }
    }

    [Fact]
    public void BuiltInFilmsAreListed()
    {
        using var c = new Client();
        string resource = Path.Combine(AppContext.BaseDirectory, "Resources", "RulesFilms.json");
        // A two-film resource is written beside the test binary and deleted in finally, even if
        // reading it throws.
        File.WriteAllText(resource, "{\"films\":[{\"id\":\"901\",\"avfileID\":\"9011\"},{\"id\":\"902\",\"avfileID\":\"9021\"}]}");
        try
        {
            var list = ScreenManager.instance.DLcontrolInstance.DownloadedFilmCtrl;
            list.ReadFilmsfromFile("RulesFilms", true);
            list.ReadFilmsfromFile("RulesFilms", true); // already listed: nothing added twice
        }
        finally { File.Delete(resource); }
        // Despite the second read, each film is listed once in BuiltIn and in openFilms, and 901's
        // file id is saved under its own key.
        Assert.Equal(" 901 902", PlayerPrefs.GetString("BuiltIn"));
        Assert.Equal(" 9011", PlayerPrefs.GetString("901"));
        Assert.Equal(" 9011 9021", PlayerPrefs.GetString("openFilms"));
    }

    [Fact]
    public void PersianExampleRowScrollButtonsAndSearchMenu()
    {
        using var c = new Client();
        var text = c.Find("UPersianTextExample/upText").GetComponent<RtlText>();
        Assert.Equal("سلام بدون نیاز به تغییر متن!", text.BaseText);
        // The example text is logged twice, once as the shown text and once as BaseText.
        Assert.True(c.Printed("log: " + text.text) && c.Printed("log: " + text.BaseText));

        const string row = "HomePage/parent/CartoonRow(Clone)/";
        var bar = c.Find(row + "Scrollbar").GetComponent<Scrollbar>();
        // Five steps of 0.2 reach 1, where the right button disables itself.
        for (int i = 0; i < 5; i++) c.Click(row + "sidebar#2"); // steps of 0.2
        Assert.Equal(1f, bar.value);
        Assert.EndsWith("(disabled)", Line(c, row + "sidebar#2"));
        // One step back gives 0.8, and both buttons are enabled again.
        c.Click(row + "sidebar#1");
        Assert.Equal(0.8f, bar.value, 4);
        Assert.DoesNotContain("(disabled)", Line(c, row + "sidebar#1") + Line(c, row + "sidebar#2"));

        // Typing a query opens the search context menu, and Leave on the menu closes it.
        c.Type("inputSearchGameObject/input", "قطار");
        const string menu = "inputSearchGameObject/searchContextMenu";
        Assert.True(c.Shown(menu));
        c.Leave(menu);
        Assert.False(c.Shown(menu));
    }

    [Fact]
    public void FadesChangeAlphaOverFramesAndHide()
    {
        using var c = new Client();
        // The player object is switched on by hand so its MAnimation can run.
        PageStack.instance.VideoPlayer.SetActive(true);
        var m = c.Find("VideoPlayer/MAnimation").GetComponent<MAnimation>();
        var group = m.Group;
        // Alpha starts at 0, so the fade-in can be caught part way, between 0.2 and 0.8, before it
        // reaches 1.
        group.alpha = 0;
        c.Click("VideoPlayer/ContrlollIn");
        c.Until(() => group.alpha > 0.2f && group.alpha < 0.8f, what: "half faded in");
        c.Until(() => group.alpha == 1);
        m.open = true; // fades are ignored
        c.Click("VideoPlayer/ContrlollNotIn");
        Assert.Equal(1f, group.alpha);
        m.open = false;
        c.Click("VideoPlayer/ContrlollNotIn");
        // Fading out ends by hiding the object at alpha 0, and show brings it back at full alpha.
        c.Until(() => !c.Shown("VideoPlayer/MAnimation") && group.alpha == 0, what: "OutFinished");
        c.Click("VideoPlayer/show");
        Assert.Equal("MAnimation (alpha 1.00)", Line(c, "VideoPlayer/MAnimation"));

        // A bare CanvasGroupAnimator reusing MAnimation's In and Out values, with durations of
        // 0.2.
        var a = Add<Unity.VideoHelper.Animation.CanvasGroupAnimator>(new GameObject("controls"));
        (a.Group, a.In, a.Out, a.InDuration, a.OutDuration, a.isEnabled) = (Add<CanvasGroup>(a.gameObject), m.In, m.Out, 0.2f, 0.2f, true);
        a.Group.alpha = 0;
        a.ContrlollIn();
        // Fading in also shows the cursor.
        c.Until(() => a.Group.alpha == 1 && Cursor.visible);
        a.ContrlollNotIn(); // hidden at the five-second tick
        // The longer limit of 8 lets the five-second tick pass before the controls and cursor are
        // checked as hidden.
        c.Until(() => a.Group.alpha == 0 && !Cursor.visible, 8, "the tick");
        // Moving the mouse brings the controls and the cursor back.
        Input.SetAxis("Mouse X", 1);
        c.Until(() => a.Group.alpha == 1 && Cursor.visible, what: "mouse moved");
    }
}
