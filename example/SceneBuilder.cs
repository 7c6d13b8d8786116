// The scene the Unity project loads, built in code: every object the scripts reach, named after the
// field that holds it; prefabs under the inactive "Prefabs" object; pages and popups hidden at the
// start; the events a scene wires, as persistent listeners, so that a clone's button calls its clone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using Unity.VideoHelper;
using Unity.VideoHelper.Animation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class SceneBuilder
{
    /// <summary>
    /// Replaces the engine's scene with a fresh one that talks to api and keeps its data in dataDir;
    /// wake runs EngineHost.LoadScene().
    /// </summary>
    public static void Build(string api, string dataDir, bool wake = true)
    {
        // Reset runs before any object exists because Make later walks every root in
        // EngineHost.Roots and fills each project script it finds there.
        EngineHost.Reset();
        // CreateDirectory also makes missing parent directories and does nothing when the
        // directory exists; GetFullPath then fixes a relative dataDir against the current
        // directory.
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = Path.GetFullPath(dataDir);
        // Trimming keeps joined URLs to a single slash: an api ending in "/" still gives
        // support.url ending in "/support", not "//support".
        api = api.TrimEnd('/');
        foreach (var f in typeof(NetworkManager).GetFields(BindingFlags.Public | BindingFlags.Static))
            if (f.GetValue(null) is string s && s.StartsWith("http"))
                f.SetValue(null, Regex.Replace(s, "^https?://[^/]+", api));
        // The scene is complete before LoadScene runs; with wake false the caller gets a built but
        // not yet loaded scene.
        new Scene().Make(api);
        if (wake) EngineHost.LoadScene();
    }

    /// <summary>
    /// One instance per Build call; it holds the prefab table and the Prefabs root that Put
    /// consults while Make runs.
    /// </summary>
    class Scene
    {
        /// <summary>
        /// Only fields declared in this assembly are filled, and only components of this assembly
        /// are filled recursively; engine and library components such as Button or Image get
        /// created but are not filled.
        /// </summary>
        static readonly Assembly Own = typeof(ScreenManager).Assembly;
        /// <summary>
        /// The unnamed rule skips fields with these names, so they stay null unless a Put call
        /// names them or Make assigns them.
        /// </summary>
        static readonly string[] SetByCode = { "songPlayer1", "videoControllerObject", "SelectedPlayFilm", "cartoon1" };
        /// <summary>
        /// Looked up by the field's exact type, so a field of a derived or base type does not
        /// receive the prefab.
        /// </summary>
        readonly Dictionary<Type, Component> prefab = new Dictionary<Type, Component>();
        /// <summary>
        /// Assigned first in Make; every prefab object is created under it.
        /// </summary>
        Transform prefabs;

        public void Make(string api)
        {
            // Because this root is inactive, its children keep activeSelf true but are inactive in
            // the hierarchy, and UserInput.Find and Show skip the whole branch since they stop at
            // the first object with activeSelf false.
            prefabs = New("Prefabs", null, false).transform;
            Add<NetworkManager>(New("NetworkManager"));
            var sm = Add<ScreenManager>(New("ScreenManager"));
            var pm = Add<PopUpmanager>(New("PopUpmanager"));
            var ps = Add<PageStack>(New("PageStack"));

            // From each Prefab call on, any field of that exact type that the unnamed rule fills
            // points at this shared instance instead of getting a new object, which is why the
            // prefabs are registered before any Fill.
            var tag = Prefab<HashtagPrefab>();
            var box = Prefab<answerBox>();
            var kid = Prefab<ChildPrefab>();
            // Add sets up the MenuButton's icon and its Button on this same object; assigning
            // mbutton before any Fill means the rule sees it set and leaves it.
            kid.mbutton = Add<MenuButton>(kid.gameObject);
            var category = Prefab<CategoryListNamePref>();
            category.mbutton = Add<MenuButton>(category.gameObject);
            var age = Prefab<ageLimitPrefab>();
            age.mbutton = Add<MenuButton>(age.gameObject);
            var quality = Prefab<QualityPref>();
            var contact = Prefab<ContactSupportPref1>();
            // The Button sits on the prefab object itself, so clicking the prefab object is
            // clicking this button.
            contact.button = Add<Button>(contact.gameObject);
            Prefab<Comment>();
            Prefab<SubPrefab>();
            Prefab<DescriptionSupportPref>();
            Prefab<NetSupportPref>();
            // Card fills and wires the card before it enters the table; registering it afterwards
            // makes later CartoonPrefab fields share this wired card.
            var card = Card("CartoonPrefab", prefabs);
            prefab[typeof(CartoonPrefab)] = card;
            var row = Prefab<CartoonRow>();
            // Modes 1 and 4 share the registered card; 3 and 5 get their own templates.
            row.filmPrefab1 = row.filmPrefab4 = card.gameObject;
            // Cards of modes 3 and 5 come from templates inside the row, which its Start hides.
            row.filmPrefab3 = Card("filmPrefab3", row.transform, false).gameObject;
            row.filmPrefab5 = Card("filmPrefab5", row.transform, false).gameObject;
            // Both sidebars drive this one scrollbar; they share the name "sidebar", so Find
            // reaches the right one as "sidebar#2".
            var bar = Add<Scrollbar>(New("Scrollbar", row.transform));
            var left = Add<scroll>(New("sidebar", row.transform));
            var right = Add<scroll>(New("sidebar", row.transform));
            left.Target = right.Target = bar;
            // Each sidebar's TheOtherButton is the other sidebar's button: left's is the right
            // object, whose click calls right.Increment, and right's is the left object, whose
            // click calls left.Decrement.
            left.TheOtherButton = Click(right.gameObject, right.Increment);
            right.TheOtherButton = Click(left.gameObject, left.Decrement);
            row.sidebar = new List<GameObject> { left.gameObject, right.gameObject };
            // Both objects are players kept under Prefabs; PlayerControl gets them as its prefabs
            // further down.
            var video = Add<VideoController>(New("videoControllerGOPrefab", prefabs));
            var song = Add<SongPlayer>(New("videoStreamGOPrefab", prefabs));
            // Order matters: ControlsPanel and net must exist before the next two calls put their
            // children under them.
            Put(song, song.transform, "ControlsPanel", "net");
            Put(song, song.ControlsPanel, "PlayPause", "Timeline", "Current", "Duration", "Volume", "MuteUnmute", "FullScreenButton");
            Put(song, song.net.transform, "InternetImage", "InternetFaname", "InternetUsageRate");
            // The fade drives the CanvasGroup on ControlsPanel with linear curves, in from alpha 0
            // to 1 and out from 1 to 0 over t 0 to 1; Show reports the group as "(alpha A)".
            var fade = Add<CanvasGroupAnimator>(song.gameObject);
            fade.Group = Add<CanvasGroup>(song.ControlsPanel.gameObject);
            fade.In = AnimationCurve.Linear(0, 0, 1, 1);
            fade.Out = AnimationCurve.Linear(0, 1, 1, 0);

            // Fill runs after every prefab is registered and creates an object for each unset
            // PageStack field; the page controllers below are then added onto those page objects.
            Fill(ps);
            var home = sm.HomeController = Add<HomeRowControl>(ps.HomePage);
            home.DownloadedFilmCtrl = Add<builtInFilmsControl>(New("DownloadedFilmCtrl", home.transform));
            Put(home, home.transform, "parent");
            Put(home, home.parent.transform, "MoreCartoonsPanel");
            Put(home, home.MoreCartoonsPanel.transform, "MoreCartoonsLoading", "MoreCartoonsSorry", "MoreCartoonsButton");

            // Add returns a component already on the object, so this is the DownloadPage object
            // itself with its controller.
            var dc = sm.DLcontrolInstance = Add<DownloadController>(ps.DownloadPage);
            Put(dc, dc.transform, "downloadPanel", "queuefilmPanel");
            // Set before the final rule pass, so this field gets its own visible wired card under
            // downloadPanel and not the shared prefab.
            dc.cartoon = Card("cartoon", dc.downloadPanel.transform);
            Put(dc, dc.downloadPanel.transform, "fullName", "slider", "percent", "timeLeft", "speed1", "speed", "progress",
                "pauseButton", "playButton", "downloadFilmSmallSprite", "downloadFilmBigSprite");
            Put(dc, dc.queuefilmPanel.transform, "qfilmPanel");
            // An inactive wired template under Prefabs.
            dc.queuefilmPrefab = Card("queuefilmPrefab", prefabs, false);
            dc.DownloadedFilmCtrl = Add<builtInFilmsControl>(New("DownloadedFilmCtrl", dc.transform));
            dc.DownloadedFilmCtrl.pageName = PageName.DOWNLOAD;

            var support = Add<Support>(ps.SupportPage);
            // Built from the trimmed api, so it follows whatever server Build was given.
            support.url = api + "/support";
            Put(support, support.transform, "network", "offline");
            Put(support, support.network.transform, "DescriptionTransform", "FreeTransform", "PartTransform", "Email", "tel", "contactTransform");
            Put(support, support.DescriptionTransform, "Description1", "Description2");

            var player = sm.videoPlayerControl = Add<PlayerControl>(ps.VideoPlayer);
            player.videoControllerGOPrefab = video.gameObject;
            player.videoStreamGOPrefab = song.gameObject;
            // faName and enName are ScreenManager fields but are created under the player page,
            // because Put creates c's fields under whatever parent it is given.
            Put(sm, player.transform, "faName", "enName");
            var panel = Add<MAnimation>(New("MAnimation", player.transform));
            panel.Group = Add<CanvasGroup>(panel.gameObject);
            (panel.In, panel.Out, panel.OutDuration2) = (fade.In, fade.Out, 1);

            var detail = Add<ProductPage>(ps.DetailPage);
            detail.cartoon = Card("cartoon", detail.transform);
            detail.trailerVideo = Card("trailerVideo", detail.transform, false);
            Put(detail, detail.transform, "title", "PlayedText", "EpisodeP", "Overview");
            // SetDescription hides and shows description1's parent.
            Put(detail, New("Description", detail.transform).transform, "description1");
            Put(detail, detail.transform, "Comments", "Related");
            Put(detail, detail.EpisodeP.transform, "seriesEpisodePanel");
            Put(detail, detail.Overview.transform, "promoPanel", "playTrailerButton");
            // Four Images all named "promoImages"; Find tells them apart as promoImages#1 to
            // promoImages#4.
            detail.promoImages = Many<Image>("promoImages", 4, detail.promoPanel.transform).ToList();
            Put(detail, detail.Related.transform, "relatedfilmPanel");
            var comments = sm.CommentsManagerInstance = Add<CommentsManager>(detail.Comments);
            Put(comments, comments.transform, "love", "meh", "hate", "selectInputComment");
            // ProductPage's love, meh and horrible objects live inside the matching
            // CommentsManager objects.
            Put(detail, comments.love.transform, "love");
            Put(detail, comments.meh.transform, "meh");
            Put(detail, comments.hate.transform, "horrible");
            Put(comments, comments.selectInputComment.transform, "input");
            Put(comments, comments.input.transform, "commentText");
            comments.input.textComponent = comments.commentText; // what sendComment reads

            sm.collectionManageerInstance = Add<Collection>(ps.CollectionPage);
            var search = sm.searchPageControl = Add<SearchPageControl>(ps.SearchPage);
            // inputSearchGameObject already exists, created by Fill(ps) above.
            var searchBar = ps.inputSearchGameObject.transform;
            search.input = Add<TMP_InputField2>(New("input", searchBar));
            sm.searchContextMenu = Add<contextMenu>(New("searchContextMenu", searchBar)).gameObject;
            sm.ListPageManager = List(ps.FilmCatrgotyPage);
            var profile = sm.profileMenu = Add<ProfileMenu>(ps.ProfileChangeGameObject);
            profile.likedList = List(ps.likedFilmObject);
            profile.watchedList = List(ps.seenFilmObject);
            // The lock page holds ProfileMenu's ageParent and listLock.
            Put(profile, ps.lockGameObject.transform, "ageParent", "listLock");

            Put(sm, sm.transform, "WaitPage", "LoginPanel");
            var login = sm.LoginProcess = Add<LoginManager>(sm.LoginPanel);
            Put(login, login.transform, "MobilePhoneEnter", "Validate", "SubscribeCodeEnter");
            Put(login, login.MobilePhoneEnter.transform, "phone", "loginbtn", "phoneNoCodeError");
            Put(login, login.Validate.transform, "LoginText");
            // Five fields share the name "inputs"; index i is inputs#(i+1) to Find, and the loop
            // further down passes that same i to ValueReset.
            login.inputs = Many<InputField>("inputs", 5, login.Validate.transform);
            Put(login, login.Validate.transform, "validbtn", "validationCodeError", "timer", "resend");
            Put(login, login.SubscribeCodeEnter.transform, "sub", "SubmitGiftCodebtn", "GiftCodeError", "GiftCodeUsedError", "GiftCodeAlError");
            // FamilyPanel is a LoginManager field but is created under the PopUpmanager object.
            Put(login, pm.transform, "FamilyPanel");
            Put(login, login.FamilyPanel.transform, "childList");
            // An inactive wired card kept directly under ScreenManager.
            sm.URLdownloaderFilm = Card("URLdownloaderFilm", sm.transform, false);

            Put(pm, pm.transform, "DownloadSizeError", "qualityPopup");
            Put(pm, pm.DownloadSizeError.transform, "size");
            Put(pm, pm.qualityPopup.transform, "qualityPanel");
            // Fill runs after the named Puts so those stay where they were put; copying
            // VideoPlayError next gives ScreenManager the same object, and because it is then set,
            // the rule pass below does not create a second one.
            Fill(pm);
            sm.VideoPlayError = pm.VideoPlayError;

            Add<UPersianTextExample>(New("UPersianTextExample"));

            // Everything else by the rule.
            foreach (var root in EngineHost.Roots.ToArray())
                foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true))
                    if (c.GetType().Assembly == Own) Fill(c);

            Click(tag.gameObject, tag.onClick);
            Click(New("yes", box.transform), box.yes);
            Click(New("No", box.transform), box.No);
            Click(kid.gameObject, kid.OnCllick);
            Click(category.gameObject, category.showCategory);
            Click(age.gameObject, age.onPrefClick);
            Click(quality.gameObject, quality.SelectQuality);
            Click(video.VideoPlayButton, video.Play);
            Click(song.StartPlay, song.PlayFirstTime);
            Click(song.PlayPause.gameObject, song.ToggleIsPlaying);
            Click(song.MuteUnmute.gameObject, song.ToggleMute);
            Click(song.FullScreenButton.gameObject, song.ToggleFullscreen);
            // Starts the volume at 1 without invoking the slider's listeners.
            song.Volume.SetValueWithoutNotify(1);

            // The bottom menu: toggle i shows page (PageName)i; the last, NULLPAGE, is hidden.
            var menu = ps.MenuController;
            // All toggles share this group, so turning one on turns the others off.
            var group = Add<ToggleGroup>(menu.gameObject);
            UnityAction<bool>[] show = { menu.onValueChanged0, menu.onValueChanged1, menu.onValueChanged2, menu.onValueChanged3,
                menu.onValueChanged4, menu.onValueChanged5, menu.onValueChanged6, menu.onValueChanged7 };
            // One toggle per PageName value up to NULLPAGE; only indexes below show.Length (8) are
            // active and get a listener, so with show at 8 entries, toggles 0 to 7 call
            // onValueChanged0 to 7 and any from 8 up stays hidden and unwired.
            for (int i = 0; i <= (int)PageName.NULLPAGE; i++)
            {
                var t = Add<Toggle>(New(((PageName)i).ToString(), menu.transform, i < show.Length));
                t.group = group;
                // The lists are appended in index order, so ToggleList[(int)PageName.X] is X's
                // toggle, as ToggleOn below relies on.
                menu.ToggleList.Add(t);
                menu.image.Add(t.image);
                // Sprite widths follow the names, so Show prints an unselected toggle's white
                // sprite as [sprite 11x1] and a select sprite as [sprite 12x1].
                menu.whiteSprite.Add(NewSprite("whiteSprite"));
                menu.selectSprite.Add(NewSprite("selectSprite"));
                t.image.sprite = menu.whiteSprite[i];
                if (i < show.Length) UnityEventTools.AddPersistentListener(t.onValueChanged, show[i]);
            }

            // LoginButton was created as a plain object by the rule; the Button is added here.
            On(Add<Button>(sm.LoginButton).onClick, sm.ShowLoginProcess, true);
            Click(sm.LogoutButton, login.LogOut);
            // ToggleOn's button sets the EDITPROFILE toggle's isOn to true, and the group then
            // turns the current page's toggle off.
            ToggleOn(sm.ProfileButton, menu.ToggleList[(int)PageName.EDITPROFILE]);
            Click(New("OnBackClicked", ps.transform), ps.OnBackClicked);
            On(Btn("OnSearchPageClicked", searchBar).onClick, ps.OnSearchPageClicked, false);
            // Any change to the search text calls SetActive(true), so typing opens the context
            // menu.
            On(search.input.onValueChanged, sm.searchContextMenu.SetActive, true);

            // Login receives 1 from the login button and 2 from resend.
            On(login.loginbtn.onClick, login.Login, 1);
            On(login.resend.onClick, login.Login, 2);
            On(login.validbtn.onClick, login.valid);
            for (int i = 0; i < login.inputs.Length; i++)
                On(login.inputs[i].onValueChanged, login.ValueReset, i);
            Click(New("EditNumber", login.Validate.transform), login.EditNumber);
            On(login.SubmitGiftCodebtn.onClick, login.EnterSubscribtion);
            Click(New("CopyToSubscription", login.SubscribeCodeEnter.transform), login.CopyToSubscription);
            Click(New("selectChildProfile", login.FamilyPanel.transform), login.selectChildProfile);
            On(Btn("Close", sm.LoginPanel.transform).onClick, sm.ShowLoginProcess, false);

            // Each popup held by PopUpmanager starts hidden; every one except
            // downloadFinishedPupUp gets a Close child that hides it again, while
            // downloadFinishedPupUp gets PlayNow and PlayLater instead.
            foreach (var f in typeof(PopUpmanager).GetFields())
                if (f.GetValue(pm) is GameObject popup)
                {
                    popup.SetActive(false);
                    if (popup != pm.downloadFinishedPupUp)
                        On(Btn("Close", popup.transform).onClick, popup.SetActive, false);
                }
            // Two listeners on one button: the first opens the login process and the second hides
            // this popup.
            var toLogin = Btn("ShowLoginProcess", pm.LoginPopUp.transform);
            On(toLogin.onClick, sm.ShowLoginProcess, true);
            On(toLogin.onClick, pm.LoginPopUp.SetActive, false);
            foreach (var popup in new[] { pm.DownloadSubscribeError, pm.StreamFilmSubscribeError })
                Click(New("openSubscriptionurl", popup.transform), profile.openSubscriptionurl);
            On(Btn("PlayNow", pm.downloadFinishedPupUp.transform).onClick, dc.DownloadCompletedPlayFilm, true);
            On(Btn("PlayLater", pm.downloadFinishedPupUp.transform).onClick, dc.DownloadCompletedPlayFilm, false);

            Click(home.MoreCartoonsButton, home.OnMoreCartoonsClicked);
            // The scrollbar starts at 1 without invoking any listener; the callback is attached
            // only afterwards.
            home.scrollBar.SetValueWithoutNotify(1);
            On(home.scrollBar.onValueChanged, home.scrollbarCallBack);
            ToggleOn(home.DownloadedFilmCtrl.ShowMoreFilm, menu.ToggleList[(int)PageName.DOWNLOAD]);

            On(dc.pauseButton.onClick, dc.PauseDownload);
            On(dc.playButton.onClick, dc.PauseDownload);
            On(Btn("CancelDownload", dc.downloadPanel.transform).onClick, dc.CancelDownload, true);

            Click(detail.LikeButtonImg.gameObject, detail.OnLikeClicked);
            Click(New("OnSubscribeClicked", detail.transform), detail.OnSubscribeClicked);
            // The object listener passes the trailer card itself as PlayFilm's argument.
            On(Add<Button>(detail.playTrailerButton).onClick, detail.trailerVideo.PlayFilm, detail.trailerVideo);
            On(comments.love.button.onClick, comments.LoveClicled);
            On(comments.meh.button.onClick, comments.MehClicled);
            On(comments.hate.button.onClick, comments.HateClicled);
            Click(comments.MoreComments, comments.onShowCommentsClicked);
            Click(New("sendComment", comments.selectInputComment.transform), comments.sendComment);

            Click(New("Load", support.offline.transform), support.Load);
            // Click returns the Button, so "show" both calls panel.show and activates the panel
            // object.
            On(Click(New("show", player.transform), panel.show).onClick, panel.gameObject.SetActive, true);
            Click(New("ContrlollIn", player.transform), panel.ContrlollIn);
            Click(New("ContrlollNotIn", player.transform), panel.ContrlollNotIn);
            Click(New("openSubscriptionurl", profile.transform), profile.openSubscriptionurl);
            var gift = Btn("GiftCode", profile.transform);
            On(gift.onClick, sm.ShowLoginProcess, true);
            // After opening the login process, the gift button sends LoginManager to its page 3.
            On(gift.onClick, login.gotoPage, 3);

            // Hiding comes last because every object created above starts active and the rule pass
            // may still have added children to them.
            Hide(ps.DownloadPage, ps.FilmCatrgotyPage, ps.VideoPlayer, ps.DetailPage, ps.CollectionPage, ps.SearchPage,
                ps.likedFilmObject, ps.seenFilmObject, ps.lockGameObject, ps.ProfileChangeGameObject,
                sm.WaitPage, sm.LoginPanel, sm.searchContextMenu, login.Validate, login.SubscribeCodeEnter, login.FamilyPanel,
                dc.downloadPanel, dc.queuefilmPanel, dc.downloadingSign, detail.Comments, detail.Related, detail.playTrailerButton,
                support.offline, search.nothingFound, sm.collectionManageerInstance.nullFilmLock, profile.listLock.nullFilmLock,
                song.net.gameObject, song.ControlsPanel.gameObject, row.filmRow3.gameObject, row.filmRow4.gameObject, row.filmRow5.gameObject);
            // Once the scene has started, the home page opens as the program opens it: by its toggle.
            EngineHost.Post(() => menu.enableToggleFromCode(PageName.HOMEPAGE));
        }

        /// <summary>
        /// Fill first so cancel, the two buttons, ComingSoon and the gif image exist before they
        /// are wired and hidden; the Download and Play listeners pass this card itself as their
        /// argument.
        /// </summary>
        CartoonPrefab Card(string name, Transform parent, bool active = true)
        {
            var c = Add<CartoonPrefab>(New(name, parent, active));
            Fill(c);
            Click(c.gameObject, c.ShowDetail);
            Click(c.cancel, c.onCancelClicked);
            On(c.DownloadButton.onClick, c.DownloadFilm, c);
            On(c.PlayButton.onClick, c.PlayFilm, c);
            Hide(c.cancel, c.DownloadButton.gameObject, c.PlayButton.gameObject, c.ComingSoon, c.m_uniGifImage.gameObject);
            return c;
        }

        /// <summary>
        /// Adds the list on the given page object, nests Hlayout and button inside Vlayout, fills
        /// the rest, wires "more" and hides the empty, null and offline states.
        /// </summary>
        ListPage List(GameObject page)
        {
            var list = Add<ListPage>(page);
            Put(list, list.transform, "listNameHlayout", "Vlayout");
            Put(list, list.Vlayout.transform, "Hlayout", "button");
            Fill(list);
            Click(list.button, list.more);
            Hide(list.Hlayout, list.Null, list.noInternet);
            return list;
        }

        /// <summary>
        /// The object is named after the type and placed under Prefabs, and its component is
        /// registered for the unnamed rule.
        /// </summary>
        T Prefab<T>() where T : Component
        {
            var c = Add<T>(New(typeof(T).Name, prefabs));
            prefab[typeof(T)] = c;
            return c;
        }

        void Fill(Component c) => Put(c, c.transform);

        /// <summary>
        /// The rule: each unset serialized field of c (only the named ones, if any) gets, under parent,
        /// a new object named after it, holding the field's component (filled the same way when it is
        /// a script of the project); a sprite field gets a sprite. Without names, fields of a prefab's
        /// type get that prefab.
        /// </summary>
        void Put(Component c, Transform parent, params string[] only)
        {
            // Only public or [SerializeField] instance fields declared by this assembly's classes
            // count, so fields inherited from engine base classes are never touched.
            var fields = c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.DeclaringType.Assembly == Own && (f.IsPublic || f.IsDefined(typeof(SerializeField)))).ToList();
            // Named fields bypass SetByCode and are taken in the given order; a name with no
            // matching field makes First throw InvalidOperationException.
            foreach (var f in only.Length > 0 ? only.Select(n => fields.First(x => x.Name == n)) : fields.Where(f => !SetByCode.Contains(f.Name)))
            {
                var t = f.FieldType;
                // Set fields are never replaced, so a field assigned earlier, or a repeated Fill
                // on the same object, changes nothing.
                if (f.GetValue(c) != null) continue;
                if (t == typeof(Sprite)) f.SetValue(c, NewSprite(f.Name));
                else if (only.Length == 0 && prefab.TryGetValue(t, out var p)) f.SetValue(c, p);
                else if (t == typeof(GameObject)) f.SetValue(c, New(f.Name, parent));
                else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                {
                    var k = Add(New(f.Name, parent), t);
                    f.SetValue(c, k);
                    // The new component's own fields are created under its own object, one level
                    // deeper.
                    if (t.Assembly == Own) Fill(k);
                }
            }
        }

        static GameObject New(string name, Transform parent = null, bool active = true)
        {
            var g = new GameObject(name);
            // SetParent with false keeps the local position.
            if (parent != null) g.transform.SetParent(parent, false);
            g.SetActive(active);
            return g;
        }

        static T Add<T>(GameObject g) where T : Component => (T)Add(g, typeof(T));

        /// <summary>
        /// Selectables and menu buttons come with their Image; a menu button is its own button.
        /// </summary>
        static Component Add(GameObject g, Type type)
        {
            // The Image is added only when the object has none, before the component, so an object
            // never ends up with two Images.
            if ((typeof(Selectable).IsAssignableFrom(type) || type == typeof(MenuButton)) && g.GetComponent<Image>() == null)
                g.AddComponent<Image>();
            // Asking for a type the object already has returns that component, so repeated Add or
            // Click calls on one object share one Button.
            var c = g.GetComponent(type) ?? g.AddComponent(type);
            if (c is MenuButton m)
            {
                m.selectedIcon = New("selectedIcon", g.transform, false); // shown once picked
                m.ButtonObject = g;
                // Goes through Add again; the Image is already there, so only the Button is added.
                m.button = Add<Button>(g);
            }
            return c;
        }

        /// <summary>
        /// All count objects share one name.
        /// </summary>
        static T[] Many<T>(string name, int count, Transform parent) where T : Component =>
            Enumerable.Range(0, count).Select(_ => Add<T>(New(name, parent))).ToArray();

        static Button Btn(string name, Transform parent) => Add<Button>(New(name, parent));

        static Button Click(GameObject g, UnityAction call)
        {
            var b = Add<Button>(g);
            On(b.onClick, call);
            return b;
        }

        /// <summary>
        /// Binds Toggle's isOn setter to t, so the button's click sets t.isOn to true.
        /// </summary>
        static void ToggleOn(GameObject g, Toggle t) =>
            On(Add<Button>(g).onClick, (UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityAction<bool>), t, "set_isOn"), true);

        /// <summary>
        /// The four overloads pick the UnityEventTools call by argument kind: none, int, bool or a
        /// Unity object.
        /// </summary>
        static void On(UnityEventBase e, UnityAction call) => UnityEventTools.AddPersistentListener(e, call);

        static void On(UnityEventBase e, UnityAction<int> call, int arg) => UnityEventTools.AddIntPersistentListener(e, call, arg);

        static void On(UnityEventBase e, UnityAction<bool> call, bool arg) => UnityEventTools.AddBoolPersistentListener(e, call, arg);

        static void On<T>(UnityEventBase e, UnityAction<T> call, T arg) where T : UnityEngine.Object =>
            UnityEventTools.AddObjectPersistentListener(e, call, arg);

        static void Hide(params GameObject[] objects)
        {
            foreach (var g in objects) g.SetActive(false);
        }

        /// <summary>
        /// As wide as its name, so that `show` tells the sprites of different fields apart.
        /// </summary>
        static Sprite NewSprite(string name)
        {
            // Height is always 1 and the pivot is the corner, so "whiteSprite" gives an 11x1
            // sprite.
            var s = Sprite.Create(new Texture2D(name.Length, 1), new Rect(0, 0, name.Length, 1), Vector2.zero);
            s.name = name;
            return s;
        }
    }
}
