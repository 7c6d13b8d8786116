/*
 * Drives the program through a Client against the in-process API server to check the browsing
 * pages: the detail page, comments, categories, collections, locks, search, support and the
 * profile area. Card finds a home card by its shown name, Open clicks it and waits for the detail
 * page, and Count counts matching lines in the Show dump. NetworkManager's endpoint fields and
 * token are static and outlive a test, so every test that points an endpoint at an unreachable
 * address puts the saved value back before going on.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using ApiServer;
using Xunit;

// Browsing: detail page, comments, categories, collections and locks, search, support, profile area.
public class BrowseTests
{
    /// <summary>
    /// These names are compared with each card's and detail page's faName text, so they find cards
    /// and also confirm which title opened.
    /// </summary>
    const string Train = "قطار شادی", Forest = "جنگل شگفت‌انگیز", Rabbit = "ماجراهای خرگوش کوچولو";

    /// <summary>The home card showing that title (rows load in any order).</summary>
    static string Card(Client c, string name)
    {
        // Assigned inside the lambda so the hit from the last successful pass is kept once Until
        // stops.
        string found = null;
        // The query builds 6 rows × 2 kinds × 4 positions, 48 candidate paths, and takes the first
        // whose faName equals name; Until repeats the whole search every frame until a card
        // matches or the deadline fails the test.
        c.Until(() => (found = (from r in Enumerable.Range(1, 6) from k in new[] { "5", "3" } from i in Enumerable.Range(1, 4)
            select $"HomePage/parent/CartoonRow(Clone)#{r}/filmRow{k}/filmPrefab{k}(Clone)#{i}").FirstOrDefault(p => c.Text(p + "/faName") == name)) != null, what: name);
        // Never null here, since Until fails the test rather than return without a match.
        return found;
    }

    static void Open(Client c, string title, string card = null)
    {
        // ??= searches the home page only when no card path was passed, so the search and bookmark
        // pages can hand in their own card.
        c.UntilShown(card ??= Card(c, title));
        c.Click(card);
        // Requires both the title and the description, so the wait does not end on a page still
        // holding the previous title.
        c.Until(() => c.Text("DetailPage/title") == title && c.Shown("DetailPage/Description"), what: title);
    }

    /// <summary>
    /// Counts lines in the dump of path whose trimmed text begins with name; a longer prefix such
    /// as "promoImages [sprite" counts only the images that received a sprite.
    /// </summary>
    static int Count(Client c, string path, string name) =>
        c.Show(path).Split('\n').Count(l => l.Trim().StartsWith(name));

    /// <summary>
    /// The server's profile for whatever token NetworkManager holds at the moment, so it follows
    /// the signed-in user.
    /// </summary>
    static Profile User(Client c) => c.Server.ProfileOf(NetworkManager.token);

    /// <summary>A list page's request failed: the notice shows and the wait page is gone.</summary>
    static void Failed(Client c, string page)
    {
        // The notice comes first, then the wait page must also go, so a failed request does not
        // leave the page blocked.
        c.UntilShown(page + "/noInternet");
        c.UntilHidden("ScreenManager/WaitPage");
    }

    [Fact]
    public void DetailPageShowsHeaderEpisodesPromosCommentsAndRelated()
    {
        using var c = new Client();
        Open(c, Train);
        // "[sprite" in the dump marks an image that has been assigned.
        Assert.Contains("[sprite", c.Show("DetailPage/Icon"));
        Assert.Contains("[sprite", c.Show("DetailPage/BG"));
        // Train has three episodes, and the first clone must be the one named below, which checks
        // their order.
        Assert.Equal(3, Count(c, "DetailPage/EpisodeP/seriesEpisodePanel", "CartoonPrefab(Clone)"));
        Assert.Equal("قسمت سوم", c.Text("DetailPage/EpisodeP/seriesEpisodePanel/CartoonPrefab(Clone)#1/faName"));
        Assert.NotEmpty(c.Text("DetailPage/Description/description1"));
        // Train has no trailer button, while Forest shows one further down.
        Assert.False(c.Shown("DetailPage/Overview/playTrailerButton"));

        // A header image the server no longer has: the page loads all the same, and the error reply
        // is not cached as the image.
        const string gone = "p102_feature_xhdpi.png";
        // The server answers on other threads, so its collections are changed under its lock.
        lock (c.Server) c.Server.MissingImages.Add(gone);
        Open(c, Forest);
        Assert.DoesNotContain("[sprite", c.Show("DetailPage/BG"));
        // The cache path UtilityClass.GetFilePath gives for that image URL must stay absent, so
        // the failed reply was not written to disk.
        Assert.False(File.Exists(UtilityClass.GetFilePath(c.Api.Address + "/media/img/" + gone)));
        Assert.False(c.Shown("DetailPage/EpisodeP"));
        // Promo images arrive after the page opens, so this waits until exactly two carry a
        // sprite.
        c.Until(() => Count(c, "DetailPage/Overview/promoPanel", "promoImages [sprite") == 2, what: "two promos");
        Assert.True(c.Shown("DetailPage/Overview/playTrailerButton"));
        // Forest's rating counts in the order love, meh, hate.
        Assert.Equal(new[] { "1", "0", "0" }, new[] { "love/love", "meh/meh", "hate/horrible" }.Select(p => c.Text("DetailPage/Comments/" + p)));
        // The related list fills later; once it holds ten, the tenth must be Rabbit.
        c.Until(() => Count(c, "DetailPage/Related/relatedfilmPanel", "CartoonPrefab(Clone)") == 10, what: "related titles"); // the first ten
        Assert.Equal("ماجراهای خرگوش کوچولو", c.Text("DetailPage/Related/relatedfilmPanel/CartoonPrefab(Clone)#10/faName"));
    }

    [Fact]
    public void OfflineTheDetailPageComesFromTheSavedJson()
    {
        using var c = new Client();
        // Saves product 103's JSON and an image under the names the program reads offline, then
        // stops the server so every later request fails.
        using (var http = new HttpClient())
        {
            File.WriteAllText(Path.Combine(c.Data, "103.json"), http.GetStringAsync(c.Api.Address + "/api/v3/product/103").Result);
            Directory.CreateDirectory(Path.Combine(c.Data, "data", "logo"));
            File.WriteAllBytes(Path.Combine(c.Data, "data", "logo", "103.png"), http.GetByteArrayAsync(c.Api.Address + "/media/img/x.png").Result);
        }
        c.Api.App.StopAsync().Wait();

        // The home page is already loaded, so the card can still be found with the server stopped.
        c.Click(Card(c, Rabbit)); // nothing saved for 101
        c.UntilShown("PopUpmanager/AllError");
        c.UntilHidden("DetailPage"); // back to the home page
        // The failed open must not leave the wait page up behind the error popup.
        Assert.False(c.Shown("ScreenManager/WaitPage"));
        c.Click("PopUpmanager/AllError/Close");

        // Train is title 103, so its page is built from the saved JSON and logo.
        Open(c, Train);
        Assert.Equal(3, Count(c, "DetailPage/EpisodeP/seriesEpisodePanel", "CartoonPrefab(Clone)"));
        Assert.Contains("[sprite", c.Show("DetailPage/Icon"));
        // The sections filled from other requests stay hidden offline.
        Assert.False(c.Shown("DetailPage/Comments") || c.Shown("DetailPage/Related") || c.Shown("DetailPage/Overview"));
    }

    [Fact]
    public void SupportPageStartedOfflineShowsTheNotice()
    {
        // wake false skips waiting for the home rows, so the server can be stopped before the
        // scene loads.
        using var c = new Client(wake: false);
        c.Api.App.StopAsync().Wait();
        UnityEngine.EngineHost.LoadScene();
        c.UntilShown("SupportPage/offline");
        Assert.False(c.Shown("SupportPage/network"));
    }

    [Fact]
    public void LikeAndUnlikeBookmarkTheTitle()
    {
        using var c = new Client();
        Open(c, Forest);
        // Signed out, the like button asks for a login instead of bookmarking.
        c.Click("DetailPage/LikeButtonImg");
        c.UntilShown("PopUpmanager/LoginPopUp"); // signed out
        c.Click("PopUpmanager/LoginPopUp/Close");
        c.Click("MenuController/HOMEPAGE");
        c.Login();
        Open(c, Forest);
        const string like = "DetailPage/LikeButtonImg", liked = "likedFilmObject/Vlayout/Hlayout(Clone)/CartoonPrefab(Clone)";
        // A 7x1 sprite is the unliked look and 5x1 the liked one, as the asserts around each click
        // show.
        Assert.Contains("[sprite 7x1]", c.Show(like));
        c.Click(like);
        // Waits for the UI and for the server, where Forest is id 102.
        c.Until(() => c.Show(like).Contains("[sprite 5x1]") && User(c).Bookmarks.Contains(102), what: "the bookmark");

        c.Click("MenuController/BOOKMARK");
        c.UntilShown(liked);
        Assert.Equal(Forest, c.Text(liked + "/faName"));

        c.Click("MenuController/HOMEPAGE");
        Open(c, Train);
        Assert.Contains("[sprite 7x1]", c.Show(like));
        c.Click("MenuController/BOOKMARK");
        // Opens Forest from the bookmark list's card rather than the home page.
        Open(c, Forest, liked);
        Assert.Contains("[sprite 5x1]", c.Show(like)); // is_bookmarked
        c.Click(like);
        // Unliking removes the only bookmark on the server too.
        c.Until(() => c.Show(like).Contains("[sprite 7x1]") && User(c).Bookmarks.Count == 0, what: "the bookmark removed");
    }

    [Fact]
    public void CommentsAreListedRatedAndSent()
    {
        using var c = new Client();
        c.Login();
        Open(c, Forest);
        c.Click("DetailPage/Comments/MoreComments");
        c.UntilShown("DetailPage/Comments/panel/Comment(Clone)");
        // Forest starts with a single comment.
        Assert.Equal(1, Count(c, "DetailPage/Comments/panel", "Comment(Clone)"));

        // Copies the server's reviews under its lock, so counting does not race its threads.
        Review[] Sent() { lock (c.Server) return c.Server.Comments(102).ToArray(); }
        void Send(string rate, string text, int score, string answer)
        {
            // The count before sending lets the wait below spot exactly one new review.
            int sent = Sent().Length;
            c.Click("DetailPage/Comments/" + rate);
            c.Type("DetailPage/Comments/selectInputComment/input", text);
            c.Click("DetailPage/Comments/selectInputComment/sendComment");
            // Waits for the new review on the server and for the reply text the page shows.
            c.Until(() => Sent().Length == sent + 1 && c.Text("DetailPage/Comments/commentSuccessTxt") == answer, what: answer);
            var last = Sent().Last();
            Assert.Equal((score, text), (last.score, last.text));
        }
        // Rates map to scores hate 1, meh 3, love 5; text brings the "shown soon" reply, and an
        // empty text brings the rating-only reply.
        Send("meh", "خیلی قشنگ بود", 3, " نظر شما به زودی نمایش داده می شود");
        // The picked rate's button highlights with its selected sprite, the others with their hover one.
        MenuButton Rate(string name) => c.Find("DetailPage/Comments/" + name).GetComponent<MenuButton>();
        Assert.Equal(Rate("meh").selected, Rate("meh").button.spriteState.highlightedSprite);
        Assert.Equal(Rate("love").Hover, Rate("love").button.spriteState.highlightedSprite);
        Send("hate", "", 1, "امتیاز شما ثبت شد");
        Send("love", "", 5, "امتیاز شما ثبت شد");
    }

    [Fact]
    public void CategoriesListTheirTitles()
    {
        using var c = new Client();
        const string grid = "FilmCatrgotyPage/Vlayout";
        // The real addresses are saved so they can be restored once the failure has been seen.
        string all = NetworkManager.ALLCATEGORY, list = NetworkManager.LISTCATEGORY;
        // Unreachable swaps the scheme and host for a port where nothing listens.
        NetworkManager.ALLCATEGORY = Client.Unreachable(all);
        c.Click("MenuController/CATEGORY");
        Failed(c, "FilmCatrgotyPage");
        NetworkManager.ALLCATEGORY = all;
        // Leaving and reopening the page makes it request the list again from the restored
        // address.
        c.Click("MenuController/HOMEPAGE");
        c.Click("MenuController/CATEGORY");
        // The first page holds 20 of the 22 titles, and the button fetches the remaining two.
        c.Until(() => Count(c, grid, "CartoonPrefab(Clone)") == 20, what: "the first 20 of all");
        Assert.Equal(5, Count(c, "FilmCatrgotyPage/listNameHlayout", "CategoryListNamePref(Clone)"));
        c.Click(grid + "/button");
        c.Until(() => Count(c, grid, "CartoonPrefab(Clone)") == 22, what: "the rest");
        // With everything loaded, the more button goes away.
        Assert.False(c.Shown(grid + "/button"));

        NetworkManager.LISTCATEGORY = Client.Unreachable(list);
        // The second name button fails once on the broken list address, then lists three titles
        // once restored.
        c.Click("FilmCatrgotyPage/listNameHlayout/CategoryListNamePref(Clone)#2");
        Failed(c, "FilmCatrgotyPage");
        NetworkManager.LISTCATEGORY = list;
        c.Click("FilmCatrgotyPage/listNameHlayout/CategoryListNamePref(Clone)#2");
        c.Until(() => Count(c, grid, "CartoonPrefab(Clone)") == 3, what: "category 3");

        c.Click("MenuController/HOMEPAGE");
        Open(c, Train);
        // The hashtag opens the category page holding only Train.
        c.Click("DetailPage/cartoon/Hashtags/HashtagPrefab(Clone)");
        c.Until(() => c.Shown("FilmCatrgotyPage") && Count(c, grid, "CartoonPrefab(Clone)") == 1, what: "the hashtag's category");
        Assert.Equal("قطار شادی", c.Text(grid + "/Hlayout(Clone)/CartoonPrefab(Clone)/faName"));
    }

    [Fact]
    public void CollectionListsItsProducts()
    {
        using var c = new Client();
        c.Click(Card(c, "مجموعه کارتون‌های کلاسیک"));
        // Waits for all four products of the collection, then checks the last one.
        c.Until(() => Count(c, "CollectionPage", "CartoonPrefab(Clone)") == 4, what: "the collection");
        Assert.Equal("خانه درختی", c.Text("CollectionPage/CartoonPrefab(Clone)#4/faName"));
    }

    [Fact]
    public void LockPageUnlocksAndSavesTheAgeLimit()
    {
        using var c = new Client();
        c.Login();
        c.Click("MenuController/LockPanel");
        c.UntilShown("lockGameObject/listLock/CartoonPrefab(Clone)");
        Assert.Equal("خانه درختی", c.Text("lockGameObject/listLock/CartoonPrefab(Clone)/faName"));
        // Three age buttons, the third of which is the one currently set.
        c.Until(() => Count(c, "lockGameObject/ageParent", "ageLimitPrefab(Clone)") == 3, what: "age buttons");
        Assert.Contains("[sprite 8x1]", c.Show("lockGameObject/ageParent/ageLimitPrefab(Clone)#3")); // is_set

        // Removing the lock asks for confirmation first; after yes, the server has no locks and
        // the empty notice shows.
        c.Click("lockGameObject/listLock/CartoonPrefab(Clone)/cancel");
        c.Click("PopUpmanager/answerBox(Clone)/yes");
        c.UntilShown("lockGameObject/listLock/nullFilmLock");
        Assert.Empty(User(c).Locks);
        Assert.False(c.Shown("lockGameObject/listLock/CartoonPrefab(Clone)"));

        // The first age button sets the limit to 1 on the server.
        c.Click("lockGameObject/ageParent/ageLimitPrefab(Clone)#1");
        c.Until(() => User(c).Age == 1, what: "age limit 1");
        // The home page reloads without Forest (102) but still lists Rabbit.
        c.Until(() => c.Show("HomePage/parent").Contains(Rabbit) && !c.Show("HomePage/parent").Contains(Forest), what: "home without 102");
    }

    [Fact]
    public void SearchShowsResultsAndReportsTheOpenedOne()
    {
        using var c = new Client();
        c.Type("inputSearchGameObject/input", "zzz");
        c.Click("inputSearchGameObject/OnSearchPageClicked");
        // A query matching nothing shows the notice.
        c.UntilShown("SearchPage/nothingFound");

        c.Type("inputSearchGameObject/input", "قطار");
        c.Click("inputSearchGameObject/OnSearchPageClicked");
        const string card = "SearchPage/rowParent/CartoonRow(Clone)/CartoonPrefab(Clone)";
        c.UntilShown(card);
        // A real hit hides the notice left from the previous search.
        Assert.False(c.Shown("SearchPage/nothingFound"));
        Assert.Equal("قطار شادی", c.Text(card + "/faName"));
        Open(c, Train, card);
        // Train is 103; the report is sent after the page opens, so this waits for it.
        c.Until(() => c.Server.Reports.Contains(new Report("search", "103", 0)), what: "the search report");
    }

    [Fact]
    public void SupportPageShowsTheSiteItems()
    {
        using var c = new Client();
        c.Click("MenuController/SUPPORT");
        const string net = "SupportPage/network/";
        c.UntilShown(net + "DescriptionTransform");
        // Counts the items by their quoted title lines in the dump.
        Assert.Equal(4, Count(c, net + "DescriptionTransform", "title \""));
        Assert.Equal("هر روز تعداد محدودی دانلود ممکن است.", c.Text(net + "DescriptionTransform/DescriptionSupportPref(Clone)#2/title"));
        Assert.Equal("support@kidsvideo.example", c.Text(net + "Email"));
        Assert.Equal("021-00000000", c.Text(net + "tel"));
        // Icons load later, so the wait needs all three groups filled.
        c.Until(() => Count(c, net + "FreeTransform", "Icon [sprite") == 2 && Count(c, net + "PartTransform", "Icon [sprite") == 1
            && Count(c, net + "contactTransform", "bg [sprite") == 2, what: "icons");
    }

    [Fact]
    public void ProfileAreaShowsWatchedProfileAndSubscription()
    {
        using var c = new Client();
        c.Login();
        // Both list addresses are broken at once, so each page shows its own failure, and both are
        // then restored together.
        string watched = NetworkManager.WATCHEDPRODUCT, liked = NetworkManager.FAVEPRODUCT;
        (NetworkManager.WATCHEDPRODUCT, NetworkManager.FAVEPRODUCT) = (Client.Unreachable(watched), Client.Unreachable(liked));
        c.Click("MenuController/WATCHED");
        Failed(c, "seenFilmObject");
        c.Click("MenuController/BOOKMARK");
        Failed(c, "likedFilmObject");
        (NetworkManager.WATCHEDPRODUCT, NetworkManager.FAVEPRODUCT) = (watched, liked);

        // File 1011 belongs to title 101, which is what the server's watched list then holds.
        RequestSendManager.sendWatched("1011", 12);
        c.Until(() => User(c).Watched.Contains(101), what: "the watch report");
        c.Click("MenuController/WATCHED");
        c.UntilShown("seenFilmObject/Vlayout/Hlayout(Clone)/CartoonPrefab(Clone)");
        Assert.Equal("ماجراهای خرگوش کوچولو", c.Text("seenFilmObject/Vlayout/Hlayout(Clone)/CartoonPrefab(Clone)/faName"));

        // Gives a subscription to the same mobile that Login used.
        c.Server.GiveSubscription("09121234567");
        c.Click("MenuController/EDITPROFILE");
        const string p = "ProfileChangeGameObject/";
        c.UntilShown(p + "subParent/SubPrefab(Clone)");
        c.Until(() => c.Text(p + "mobile") == "09121234567", what: "the profile");
        Assert.Equal(User(c).Child.title, c.Text(p + "nickname"));
        Assert.Equal("31", c.Text(p + "subParent/SubPrefab(Clone)/tLeft")); // 30 days, counted inclusively
        c.Click(p + "openSubscriptionurl");
        // Opening the store link shows up in the engine's printed output.
        c.Until(() => c.Printed("open: " + c.Api.Address + "/store"), what: "the store link");
    }
}
