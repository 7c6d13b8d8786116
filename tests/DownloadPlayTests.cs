/*
 * Drives downloading and playing through a Client against the in-process API server, checking the
 * UI, the files under the data folder, PlayerPrefs and the server's reports. Choose opens a title
 * by id with Detail and picks a quality; Download also waits for the finished popup; PlayListed
 * and RemoveListed then act on the download list's card. The server's BytesPerSecond keeps a
 * transfer slow enough to pause, queue or cancel, and is raised again to let it finish.
 * PlayerPrefs holds "Downloaded" as space-separated title ids, each title's file ids under its own
 * id, the chosen quality under "q" plus the file id and the play position under "p" plus the file
 * id.
 */
using System.IO;
using System.Linq;
using System.Text;
using ApiServer;
using ArabicSupport;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DownloadPlayTests
{
    const string Quality = "PopUpmanager/qualityPopup/qualityPanel/QualityPref(Clone)";
    const string Panel = "DownloadPage/downloadPanel/";
    const string Finished = "PopUpmanager/downloadFinishedPupUp";
    const string Listed = "DownloadPage/DownloadedFilmCtrl/filmPanel/CartoonPrefab(Clone)";
    const string Stream = "VideoPlayer/videoStreamGOPrefab(Clone)/";
    const string Controls = Stream + "ControlsPanel/";
    /// <summary>
    /// 148 + 40 × 60,000 = 2,400,148 bytes, which the quality popup shows as 2.3 MB (2,400,148 /
    /// 1024² ≈ 2.29).
    /// </summary>
    const long Size480 = 148 + 40 * 60_000; // title 101's 40 s at the 480 quality's rate

    [Fact]
    public void DownloadFreeTitle()
    {
        using var c = new Client();
        c.Login();
        PlayerPrefs.SetString("Downloaded", "1012 "); // an id holding 101's digits, downloaded earlier
        // At 300,000 bytes per second, 2.4 MB takes about eight seconds, long enough to pause
        // mid-transfer.
        c.Server.BytesPerSecond = 300_000;
        Detail(c, "101");
        c.Click("DetailPage/cartoon/DownloadButton");
        c.UntilShown(Quality + "#2");
        Assert.Equal("2.3 MB", c.Text(Quality + "#2/size"));
        c.Click(Quality + "#2");
        Assert.Equal("ماجراهای خرگوش کوچولو | Little Rabbit Adventures", c.Text(Panel + "fullName"));
        // Waits until the percent label holds more than one character, meaning the transfer has
        // started.
        c.Until(() => c.Text(Panel + "percent")?.Length > 1, what: "progress");
        Assert.EndsWith("/ 2.3 MB", c.Text(Panel + "progress"));

        c.Click(Panel + "pauseButton");
        Assert.True(c.Shown(Panel + "playButton") && !c.Shown(Panel + "pauseButton"));
        // The part file's length read after the pause must stay the same half a second later.
        c.Wait(0.3); // the transfer stops
        long part = new FileInfo(Movie(c, "1011") + ".part").Length;
        c.Wait(0.5);
        Assert.Equal(part, new FileInfo(Movie(c, "1011") + ".part").Length);
        c.Server.BytesPerSecond = 50_000_000;
        c.Click(Panel + "playButton");

        c.UntilShown(Finished);
        // The new id is put in front and 1012 is left intact, so the earlier id was not mistaken
        // for 101.
        Assert.Equal("101 1012 ", PlayerPrefs.GetString("Downloaded"));
        Assert.Equal(" 1011", PlayerPrefs.GetString("101"));
        // Bytes 4–7 are the type of the file's first MP4 box.
        Assert.Equal("moov", Head(c, "1011"));
        Assert.Equal(Size480, new FileInfo(Movie(c, "1011")).Length);
        // Images and the finish report arrive after the popup, so they are waited for together.
        Assert.Contains("\"Little Rabbit Adventures\"", File.ReadAllText(Path.Combine(c.Data, "101.json")));
        c.Until(() => File.Exists(Path.Combine(c.Data, "data", "logo", "101.png"))
            && File.Exists(Path.Combine(c.Data, "data", "feature", "101.png"))
            && c.Server.Reports.Contains(new Report("finish", "1011", 0)), what: "images and the finish report");
        c.Click(Finished + "/PlayLater");
        c.UntilHidden(Finished);
        Assert.Equal("ماجراهای خرگوش کوچولو", c.Text(Listed + "/faName"));
    }

    [Fact]
    public void DownloadsListRemovesFilm()
    {
        using var c = new Client();
        c.Login();
        // Audio, one quality, played from the list in the song player's music mode. About a second, as
        // the list shows a download only when its details were saved first.
        Download(c, "108", "", 500_000);
        string song = Path.Combine(c.Data, "Cartoons", "1081.mp3");
        Assert.True(File.Exists(song));
        PlayListed(c);
        c.Click(Stream + "StartPlay");
        // Playing reads the time label, and the picture must stay shown in music mode.
        c.Until(() => Playing(c) && c.Shown(Stream + "filmpreview"), what: "the song playing");
        c.Click("MenuController/DOWNLOAD");
        RemoveListed(c);
        Assert.False(File.Exists(song));

        Download(c);
        Assert.Equal("ماجراهای خرگوش کوچولو", c.Text(Listed + "/faName"));
        PlayerPrefs.SetString("Downloaded", PlayerPrefs.GetString("Downloaded") + "1010 "); // holds 101's digits
        // 1010 holds 101's digits too, and only 101 must be taken out of the list.
        RemoveListed(c);
        Assert.True(c.Shown("DownloadPage/DownloadedFilmCtrl/notfound"));
        Assert.False(File.Exists(Movie(c, "1011")));
        // Removal clears 101's file list and its remembered quality as well.
        Assert.Equal("1010", PlayerPrefs.GetString("Downloaded").Trim());
        Assert.Equal("", PlayerPrefs.GetString("101"));
        Assert.Equal("", PlayerPrefs.GetString("q1011"));
    }

    [Fact]
    public void PlayDownloadedFilm()
    {
        using var c = new Client();
        c.Login();
        Download(c);
        PlayListed(c);
        const string player = "VideoPlayer/videoControllerGOPrefab(Clone)";
        c.UntilShown(player + "/VideoPlayButton");
        // While the player is open, the first box reads ftyp; after leaving, it reads moov again.
        Assert.Equal("ftyp", Head(c, "1011"));
        c.Click(player + "/VideoPlayButton");
        c.Until(() => c.Find(player).GetComponent<Unity.VideoHelper.VideoController>().Time >= 1, what: "a second played");
        c.Click("MenuController/HOMEPAGE");
        Assert.Equal("moov", Head(c, "1011"));
        // The position saved on leaving is at least the second that was played.
        Assert.True(int.Parse(PlayerPrefs.GetString("p1011")) >= 1);
        c.Until(() => c.Server.Reports.Any(r => r.Kind == "watch" && r.Id == "1011" && r.Value >= 1), what: "the watch report");
    }

    [Fact]
    public void StreamPlayerControls()
    {
        using var c = new Client();
        c.Login();
        Play(c, "110");
        c.Click(Stream + "StartPlay");
        // Title 110 runs 30 seconds.
        c.Until(() => c.Text(Controls + "Duration") == "00:30" && Playing(c), what: "the time labels");
        c.Click(Controls + "PlayPause");
        Assert.Contains("[sprite 4x1]", c.Show(Controls + "PlayPause")); // Play: paused
        string paused = c.Text(Controls + "Current");
        c.Wait(1.1); // the time display's loop ends with the pause
        // Space resumes playback, just as the button does.
        c.Key("Space");
        Assert.Contains("[sprite 5x1]", c.Show(Controls + "PlayPause")); // Pause: playing
        // The mm:ss labels are zero-padded, so an ordinal comparison orders them by time.
        c.Until(() => string.CompareOrdinal(c.Text(Controls + "Current"), paused) > 0, what: "the time running on");
        var volume = c.Find(Controls + "Volume").GetComponent<Slider>();
        c.Scroll(Controls + "Volume", 0.4f);
        c.Click(Controls + "MuteUnmute");
        // Muting sets the slider to zero, and unmuting restores the 0.4 set just before.
        Assert.Equal(0, volume.value);
        Assert.Contains("[sprite 4x1]", c.Show(Controls + "MuteUnmute"));
        c.Click(Controls + "MuteUnmute");
        Assert.Equal(0.4f, volume.value);
        Assert.False(c.Shown(Stream + "net"));
        c.Click("MenuController/HOMEPAGE");
        // Leaving the player sends a watch report for file 1101.
        c.Until(() => c.Server.Reports.Any(r => r.Kind == "watch" && r.Id == "1101" && r.Value >= 1), what: "the watch report");
        Assert.True(int.Parse(PlayerPrefs.GetString("p1101")) >= 1);

        Play(c, "105"); // paid, carried free by a partner ISP
        // The label holds shaped Arabic text, so the expected value goes through ArabicFixer the
        // same way.
        Assert.Equal(ArabicFixer.Fix("مخابرات", false, false), c.Text(Stream + "net/InternetFaname"));
        Play(c, "108"); // MP3, free: no ISP badge left over from 105
        Assert.False(c.Shown(Stream + "net"));
        c.Click(Stream + "StartPlay");
        c.Until(() => Playing(c), what: "the song playing");
        Assert.True(c.Shown(Stream + "filmpreview")); // the music stream keeps its picture
    }

    [Fact]
    public void QueueOfTwoDownloadsAndIspTitleWithoutSubscription()
    {
        using var c = new Client();
        c.Login();
        c.Server.BytesPerSecond = 300_000;
        Choose(c, "101", "#2");
        // A second download while the first runs brings the "other download" popup and goes into
        // the queue.
        Choose(c, "105");
        Assert.True(c.Shown("PopUpmanager/downloadOtherError"));
        Assert.Equal("ستاره‌های دریا", c.Text("DownloadPage/queuefilmPanel/qfilmPanel/queuefilmPrefab(Clone)/faName"));
        Assert.Contains("Little Rabbit", c.Text(Panel + "fullName"));

        c.Click(Panel + "pauseButton");
        c.Server.BytesPerSecond = 50_000_000;
        c.Click(Panel + "playButton");
        c.UntilShown(Finished);
        Assert.DoesNotContain("105", PlayerPrefs.GetString("Downloaded"));
        c.Click(Finished + "/PlayLater");
        // Once the first download is answered, the queued one runs to its own finished popup and
        // is put in front of the list.
        c.Until(() => PlayerPrefs.GetString("Downloaded") == "105 101 " && c.Shown(Finished), what: "the queued download");
        // The queue panel goes once it is empty.
        Assert.False(c.Shown("DownloadPage/queuefilmPanel"));
        Assert.Equal(" 1051", PlayerPrefs.GetString("105"));
    }

    [Fact]
    public void CancelThenRememberedQuality()
    {
        using var c = new Client();
        c.Login();
        c.Server.BytesPerSecond = 300_000;
        Choose(c, "101", "#2");
        c.Until(() => File.Exists(Movie(c, "1011") + ".part"), what: "the part file");
        // Cancelling asks for confirmation; after yes, the panel closes and the part file is
        // deleted.
        c.Click(Panel + "CancelDownload");
        c.Click("PopUpmanager/answerBox(Clone)/yes");
        Assert.False(c.Shown("DownloadPage/downloadPanel"));
        c.Until(() => !File.Exists(Movie(c, "1011") + ".part"), what: "the part file deleted");
        // The quality chosen is kept even though the download was cancelled.
        Assert.Equal("480", PlayerPrefs.GetString("q1011"));

        // The second time the stored quality is taken without asking.
        c.Server.BytesPerSecond = 50_000_000;
        Detail(c, "101");
        c.Click("DetailPage/cartoon/DownloadButton");
        c.UntilShown(Finished);
        Assert.False(c.Shown("PopUpmanager/qualityPopup"));
        Assert.Equal(Size480, new FileInfo(Movie(c, "1011")).Length);

        // The next title's popup holds only its own quality.
        c.Click(Finished + "/PlayLater");
        Choose(c, "105");
        Assert.Contains("Sea Stars", c.Text(Panel + "fullName"));
    }

    [Fact]
    public void DownloadRefusals()
    {
        using var c = new Client();
        c.Login();
        Detail(c, "102"); // paid, no subscription
        Refused(c, "DetailPage/cartoon/DownloadButton", "DownloadSubscribeError");
        // Streaming the same paid title is refused with its own popup.
        Refused(c, "DetailPage/cartoon/PlayButton", "StreamFilmSubscribeError");

        Detail(c, "108"); // music, streamed by its download link: none
        // Clears title 108's download links on the server, so streaming has no link to use.
        c.Server.Data.products.Single(p => p.id == 108).files[0].qualities.Clear();
        Refused(c, "DetailPage/cartoon/PlayButton", "downloadLinkReadyError");
        Detail(c, "110"); // no download links
        Refused(c, "DetailPage/cartoon/DownloadButton", "downloadLinkReadyError");
        var file = c.Server.Data.products.Single(p => p.id == 110).files[0];
        file.qualities.Add("480");
        // At the 480 rate, 148 + 2,000,000,000 × 60,000 ≈ 1.2 × 10¹⁴ bytes, which is 109.1 TB in
        // units of 1024⁴.
        file.duration = 2_000_000_000; // far larger than any free disk space
        // null keeps the detail page already shown for 110.
        Choose(c, null);
        Assert.Equal("109.1 TB", c.Text("PopUpmanager/DownloadSizeError/size"));
        c.Click("PopUpmanager/DownloadSizeError/Close");
        c.Click("PopUpmanager/qualityPopup/Close");

        c.Server.DailyDownloadLimit = 0;
        Refused(c, "DetailPage/cartoon/DownloadButton", "downloadCountError");
        c.Server.DailyWatchLimit = 0;
        // With both limits at zero, the daily-limit popup is the one shown, and neither the
        // quality popup nor the download panel opens.
        Refused(c, "DetailPage/cartoon/DownloadButton", "DayLimitError");
        Assert.False(c.Shown("PopUpmanager/qualityPopup"));
        Assert.False(c.Shown("DownloadPage/downloadPanel"));
    }

    static void Refused(Client c, string button, string popup)
    {
        // Clicks the button, closes the expected popup, then waits for the wait page to go before
        // the next step.
        c.Click(button);
        c.UntilShown("PopUpmanager/" + popup);
        c.Click("PopUpmanager/" + popup + "/Close");
        c.Until(() => !c.Shown("ScreenManager/WaitPage"), what: "the wait page hidden");
    }

    /// <summary>A title (101 at its 480 quality) downloaded and the finished popup answered; the download page is left shown.</summary>
    static void Download(Client c, string id = "101", string nth = "#2", int bytesPerSecond = 50_000_000)
    {
        // The rate is set before choosing, so the whole transfer runs at it.
        c.Server.BytesPerSecond = bytesPerSecond;
        Choose(c, id, nth);
        c.UntilShown(Finished);
        // Answering the finished popup with PlayLater puts the download in the list.
        c.Click(Finished + "/PlayLater");
        c.UntilShown(Listed);
    }

    /// <summary>The listed download opened and its Play pressed.</summary>
    static void PlayListed(Client c)
    {
        c.Click(Listed);
        c.UntilShown("DetailPage/cartoon/PlayButton");
        // The Play button can appear before the wait page has gone.
        c.Until(() => !c.Shown("ScreenManager/WaitPage"));
        c.Click("DetailPage/cartoon/PlayButton");
    }

    /// <summary>The listed download removed, the question answered yes.</summary>
    static void RemoveListed(Client c)
    {
        c.Click(Listed + "/cancel");
        c.Click("PopUpmanager/answerBox(Clone)/yes");
        // Waits for the card to go, so the caller can check the files straight away.
        c.UntilHidden(Listed);
    }

    /// <summary>Download pressed on a title's detail page (the one shown when id is null), then a quality chosen.</summary>
    static void Choose(Client c, string id, string nth = "")
    {
        if (id != null) Detail(c, id);
        c.Click("DetailPage/cartoon/DownloadButton");
        // An empty nth matches a title's only quality.
        c.UntilShown(Quality + nth);
        c.Click(Quality + nth);
    }

    static void Play(Client c, string id)
    {
        Detail(c, id);
        c.Click("DetailPage/cartoon/PlayButton");
        c.UntilShown(Stream + "StartPlay");
        // StartPlay can show before loading ends, so this also waits for the wait page to go.
        c.Until(() => !c.Shown("ScreenManager/WaitPage"), what: "ready to play " + id);
    }

    /// <summary>
    /// Playing means the current-time label reads 00:01 or later, compared ordinally on zero-padded
    /// text.
    /// </summary>
    static bool Playing(Client c) => string.CompareOrdinal(c.Text(Controls + "Current"), "00:01") >= 0;

    static string Movie(Client c, string avFile) => Path.Combine(c.Data, "Cartoons", avFile + ".mp4");

    static string Head(Client c, string avFile)
    {
        var b = new byte[8];
        // FileShare.ReadWrite lets the file be read while the program may still hold it open;
        // ReadExactly throws when fewer than eight bytes are present.
        using (var f = new FileStream(Movie(c, avFile), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) f.ReadExactly(b);
        return Encoding.ASCII.GetString(b, 4, 4);
    }

    /// <summary>Opens a title's detail page from its card on the home page.</summary>
    static void Detail(Client c, string id)
    {
        // Clicks the home menu only when its toggle is off.
        if (!c.Find("MenuController/HOMEPAGE").GetComponent<Toggle>().isOn) c.Click("MenuController/HOMEPAGE");
        string card = null;
        // Card returns null until the rows are built, so Until retries it every frame.
        c.Until(() => (card = Card(c, id)) != null, what: "the card of " + id);
        c.Click(card);
        // The detail page must carry this id, with its download button shown and the wait page
        // gone.
        c.Until(() => c.Find("DetailPage/cartoon")?.GetComponent<CartoonPrefab>().id == id
            && c.Shown("DetailPage/cartoon/DownloadButton") && !c.Shown("ScreenManager/WaitPage"), what: "the detail of " + id);
    }

    static string Card(Client c, string id)
    {
        // Walks the shown rows and, in each, both card kinds by position until one is missing,
        // matching on the CartoonPrefab id rather than the shown name.
        for (int r = 1; c.Shown("HomePage/parent/CartoonRow(Clone)#" + r); r++)
            foreach (var kind in new[] { "filmPrefab5(Clone)", "filmPrefab3(Clone)" })
                for (int k = 1; c.Find($"HomePage/parent/CartoonRow(Clone)#{r}/{kind}#{k}") is GameObject g; k++)
                    if (g.GetComponent<CartoonPrefab>().id == id) return $"HomePage/parent/CartoonRow(Clone)#{r}/{kind}#{k}";
        return null;
    }
}
