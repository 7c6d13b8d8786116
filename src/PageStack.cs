/*
 * Keeps the app's page navigation history and decides which page panel is shown on top. Each
 * On...Clicked method goes through changePage, which records the page being left on two parallel
 * stacks (page name and item id) via AddToPageNavStack, resets the menu buttons, hides the pooled
 * pages and raises the target page. OnBackClicked pops those stacks and reopens the previous page,
 * either directly or through menuManager.enableToggleFromCode. The button and page lists are
 * created in Awake and filled in Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
#pragma warning disable CS0618 // Type or member is obsolete
using UnityEngine.Video;
#pragma warning restore CS0618 // Type or member is obsolete

public class PageStack : MonoBehaviour
{
    /// <summary>
    /// Item id of the current page, paired with currentPage; pages without their own item keep the
    /// previous id by passing instance.detailID back in.
    /// </summary>
    [Header("PageNameStack")]
    public string detailID;
    /// <summary>
    /// visited and visitedPageID are always pushed and popped together, so the id at each depth
    /// belongs to the page name at the same depth.
    /// </summary>
    private Stack<PageName> visited;
    private Stack<string> visitedPageID;
    public PageName currentPage;

    private List<MenuButton> menu;
    /// <summary>
    /// Pages hidden by UnsetSelectMenu on every navigation; pages not listed here, such as
    /// HomePage, stay active and are only reordered.
    /// </summary>
    private List<GameObject> page;
    public CartoonPrefab SelectedPlayFilm;

    [Header("Page")]
    public GameObject HomePage;
    public GameObject DownloadPage;
    public GameObject SupportPage;
    public GameObject FilmCatrgotyPage;
    public GameObject VideoPlayer;
    public GameObject DetailPage;
    public GameObject CollectionPage;
    public GameObject SearchPage;
    public GameObject WBG;
    public GameObject likedFilmObject;
    public GameObject seenFilmObject;
    public GameObject lockGameObject;
    public GameObject ProfileChangeGameObject;
    [Header("Menu")]
    public MenuButton HomeButton;
    public MenuButton DownloadButton;
    public MenuButton SupportButton;
    public MenuButton FilmCatrgotyButton;
    public MenuButton likeMenurButton;
    public MenuButton lockMenueButton;
    public MenuButton ProfileChangeMenueButton;
    public menuManager MenuController;
    public GameObject inputSearchGameObject;
    




    public static PageStack instance;
    public void changePage(PageName pageName,GameObject pageObject,string itemID, bool shouldActive = false)
    {
        
        AddToPageNavStack(currentPage, pageName, itemID);
        // Runs before SetActive(true) because UnsetSelectMenu deactivates the pooled pages, which
        // include DetailPage and SearchPage; in the reverse order those targets would end up
        // hidden.
        UnsetSelectMenu();
        if (shouldActive) { 
        pageObject.SetActive(true);
        }
        // Later siblings draw on top in Unity UI, so WBG covers the older pages and the target
        // page is then raised above WBG.
        WBG.transform.SetAsLastSibling();
        pageObject.transform.SetAsLastSibling();
        // The search field is shown only on the search, category and home pages.
        if(pageName == PageName.SEARCH|| pageName==PageName.CATEGORY || pageName==PageName.HOMEPAGE)
        {
            inputSearchGameObject.SetActive(true);
        }
        else
        {
            inputSearchGameObject.SetActive(false);
        }
    }

    void Start()
    {
        menu.Add(HomeButton);
        menu.Add(DownloadButton);
        menu.Add(SupportButton);
        menu.Add(FilmCatrgotyButton);
        menu.Add(likeMenurButton);
        menu.Add(lockMenueButton);
        menu.Add(ProfileChangeMenueButton);

        page.Add(DetailPage);
        page.Add(CollectionPage);
        page.Add(SearchPage);
        page.Add(FilmCatrgotyPage);
    }
    // Update is called once per frame
    void Update()
    {

    }

    void Awake()
    {
        // Assigned unconditionally, so the last PageStack to wake becomes the instance.
        instance = this;

        menu = new List<MenuButton>();
        page = new List<GameObject>();


        detailID = "";

        visitedPageID = new Stack<string>();
        visited = new Stack<PageName>();
        // FIRSTPAGE is the bottom marker: OnBackClicked stops when it pops it.
        currentPage = PageName.FIRSTPAGE;
    }

    /// <summary>
    /// Resets each registered menu button to its unselected look and hides the pooled pages; before
    /// Start fills the lists it does nothing.
    /// </summary>
    public void UnsetSelectMenu()
    {
        for (int i = 0; i < menu.Count; i++)
        {
            menu[i].onOtherButtonClicked();
        }
        for (int i = 0; i < page.Count; i++)
        {
            page[i].SetActive(false);
        }
    }
    public void OnHomeClicked()
    {
        changePage(PageName.HOMEPAGE, HomePage,instance.detailID);
        ScreenManager.instance.ShowWaitPage(false);
    }

    public void OnDetailClicked(string itemID)
    {
        MenuController.enableToggleFromCode(PageName.NULLPAGE);
        changePage(PageName.DETAIL, DetailPage, itemID, true);
        ScreenManager.instance.ShowWaitPage(true);
    }

    public void OnCollectionClicked(string itemID)
    {
        MenuController.enableToggleFromCode(PageName.NULLPAGE);
        changePage(PageName.COLLECTION, CollectionPage, itemID, true);
        ScreenManager.instance.collectionManageerInstance.showCollection();
        ScreenManager.instance.ShowWaitPage(true);
    }

    public void OnSearchPageClicked(bool search)
    {
        MenuController.enableToggleFromCode(PageName.NULLPAGE);
        changePage(PageName.SEARCH, SearchPage, instance.detailID, true);
        ScreenManager.instance.searchPageControl.showSearch(!search);
    }


    public void OnSupportClicked()
    {
        changePage(PageName.SUPPORT, SupportPage, instance.detailID);
        ScreenManager.instance.ShowWaitPage(false);
    }

    public void OnCategoryClicked(bool show)
    {
        changePage(PageName.CATEGORY,FilmCatrgotyPage,instance.detailID,true);
        ScreenManager.instance.ListPageManager.show(!show);
    }

    public void OnDownloadClicked()
    {
        changePage(PageName.DOWNLOAD, DownloadPage, instance.detailID, true);
        ScreenManager.instance.ShowWaitPage(false);
    }

    /// <summary>
    /// Chooses local playback when the film is downloaded and streaming otherwise; changePage runs
    /// first, so leaving an earlier PLAYFILM page stops that playback before the new one starts.
    /// </summary>
    public void OnPlay(CartoonPrefab film)
    {
        MenuController.enableToggleFromCode(PageName.NULLPAGE);
        changePage(PageName.PLAYFILM, VideoPlayer,instance.detailID, true);

        if (UtilityClass.isCartoonDownloaded(film))
        {
            ScreenManager.instance.videoPlayerControl.Ready(film);
        }
        else
        {
            ScreenManager.instance.videoPlayerControl.Stream(film);
        }


    }

    public void OnLikedClicked()
    {
        changePage(PageName.BOOKMARK,likedFilmObject,instance.detailID,true);
        ScreenManager.instance.profileMenu.setLikedFilmData();
    }
    public void OnSeenClicked()
    {
        changePage(PageName.WATCHED, seenFilmObject, instance.detailID, true);
        ScreenManager.instance.profileMenu.setSeenFilmData();
    }
    public void OnLockClicked()
    {
        changePage(PageName.LockPanel, lockGameObject, instance.detailID, true);
        ScreenManager.instance.profileMenu.ShowAgeLockPopUp();
    }
    public void OnProfileClicked()
    {
        changePage(PageName.EDITPROFILE, ProfileChangeGameObject, instance.detailID, true);
        ScreenManager.instance.profileMenu.setProfileData();
    }

    /// <summary>
    /// Pushes the page being left only when the page or the item id changes: going from DETAIL with
    /// id a to DETAIL with id b pushes (DETAIL, a), while reopening DETAIL a pushes nothing.
    /// Leaving PLAYFILM stops the player whether or not anything was pushed.
    /// </summary>
    public void AddToPageNavStack(PageName lastpage, PageName nextPage,string id="")
    {
        // The wait page is raised on every navigation; the On...Clicked methods lower it again
        // where the page needs no loading.
        ScreenManager.instance.ShowWaitPage(true);
        Sentry.SentrySdk.AddBreadcrumb("pageChange: " +nextPage + "/ "+ lastpage);
        UtilityClass.Log(" "+ nextPage +" "+ lastpage.ToString());
        if (lastpage != nextPage || instance.detailID != id)
        {
            visited.Push(lastpage);
            visitedPageID.Push(instance.detailID);
            instance.detailID = id;
            currentPage = nextPage;
        }

        if (lastpage==PageName.PLAYFILM)
        {
            ScreenManager.instance.videoPlayerControl.StopAndEncryptCartoon();
        }
    }

    /// <summary>
    /// Each back step pops one history entry and reopens that page; an empty history does nothing,
    /// and popping FIRSTPAGE consumes it without navigating.
    /// </summary>
    public void OnBackClicked()
    {
        if (visited.Count == 0)
        {
            return;
        }
        PageName last = visited.Pop();
        UtilityClass.Log(currentPage.ToString()+ MenuController.count +"/ -"+(int)currentPage);
        var lastID = visitedPageID.Pop();
        if (last == PageName.FIRSTPAGE)
        {
            return;
        }
        else if (last == PageName.HOMEPAGE)
        {
            MenuController.enableToggleFromCode(PageName.HOMEPAGE);
        }
        else if (last == PageName.SUPPORT)
        {
            MenuController.enableToggleFromCode(PageName.SUPPORT);
        }
        else if (last == PageName.PLAYFILM)
        {
            // Reopens the player with the film last set by Ready or Stream.
            OnPlay(this.SelectedPlayFilm);
        }
        else if (last == PageName.DOWNLOAD)
        {
            MenuController.enableToggleFromCode(PageName.DOWNLOAD);
        }
        else if (last == PageName.DETAIL)
        {
            OnDetailClicked(lastID);
        }
        else if (last == PageName.COLLECTION)
        {
            OnCollectionClicked(lastID);
        }
        else if (last == PageName.SEARCH)
        {
            OnSearchPageClicked(false);
        }
        else if (last == PageName.CATEGORY)
        {
            MenuController.enableToggleFromCode(PageName.CATEGORY);
        }
        else if (last == PageName.BOOKMARK)
        {
            MenuController.enableToggleFromCode(PageName.BOOKMARK);
        }
        else if (last == PageName.WATCHED)
        {
            MenuController.enableToggleFromCode(PageName.WATCHED);
        }
        else if (last == PageName.LockPanel)
        {
            MenuController.enableToggleFromCode(PageName.LockPanel);
        }
        else if (last == PageName.EDITPROFILE)
        {
            MenuController.enableToggleFromCode(PageName.EDITPROFILE);
        }

        // Branches that reopen a page through changePage push the page just left; these pops
        // discard that entry, so a back step shrinks the history instead of adding to it.
        visited.Pop();
        visitedPageID.Pop();

    }
}
