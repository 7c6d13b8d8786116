/*
 * Awake publishes the instance and ensures a Cartoons folder exists under Unity's persistent data
 * path. Start shows the login, logout and profile buttons and the user image according to whether
 * a token is saved. The remaining methods switch panels on and off and are reached by other
 * scripts through instance.
 */
using System.IO;
using UnityEngine;
using UPersian.Components;

/// <summary>
/// The scene's hub: holds the page controllers other scripts reach through instance, the shared
/// playback and download state, and the header's login view.
/// </summary>
public class ScreenManager : MonoBehaviour
{
    public static ScreenManager instance;

    public LoginManager LoginProcess;
    public HomeRowControl HomeController;
    public Collection collectionManageerInstance;
    public SearchPageControl searchPageControl;
    public ListPage ListPageManager;
    public PlayerControl videoPlayerControl;
    public ProfileMenu profileMenu;
    public CommentsManager CommentsManagerInstance;
    public DownloadController DLcontrolInstance;
    public CartoonPrefab URLdownloaderFilm;
    public RtlText faName;
    public RtlText enName;
    public GameObject VideoPlayError;
    public GameObject searchContextMenu;

    public GameObject WaitPage;
    public GameObject LoginPanel;
    public GameObject LoginButton;
    public GameObject LogoutButton;
    public GameObject ProfileButton;
    public GameObject UserImage;

    public string CartoonDirectory;
    public string SelectedUrl;
    public string LockdetailID;
    public string ListName;
    public bool continueDownload;
    public string currentDlAvfileID;

    void Awake()
    {
        // Assigned in Awake so other scripts' Start methods can use instance. A second
        // ScreenManager would overwrite it.
        instance = this;
        CartoonDirectory = Application.persistentDataPath + "/Cartoons/";
        // Directory.CreateDirectory does nothing when the folder already exists, so every launch
        // can call it.
        Directory.CreateDirectory(CartoonDirectory);
    }

    void Start()
    {
        // Any non-empty token counts as signed in; the server is not asked here.
        bool loggedIn = !string.IsNullOrEmpty(NetworkManager.token);
        SetViewLogin(loggedIn);
        showUserImage(loggedIn);
    }

    public void ShowWaitPage(bool show)
    {
        WaitPage.SetActive(show);
    }

    public void ShowLoginPopUp(bool show)
    {
        PopUpmanager.instance.LoginPopUp.SetActive(show);
    }

    /// <summary>
    /// Opening the login panel always starts again at the phone step.
    /// </summary>
    public void ShowLoginProcess(bool show)
    {
        LoginPanel.SetActive(show);
        if (show)
        {
            LoginProcess.Refresh();
            LoginProcess.gotoPage(1);
        }
    }

    public void SetViewLogin(bool loggedIn)
    {
        // The login button is always the opposite of the logout and profile buttons, so only one
        // of the two states shows.
        LoginButton.SetActive(!loggedIn);
        LogoutButton.SetActive(loggedIn);
        ProfileButton.SetActive(loggedIn);
    }

    public void showUserImage(bool show)
    {
        UserImage.SetActive(show);
    }

    public void ToFullScreen()
    {
        Screen.fullScreen = true;
    }

    public void ForgetExtraData()
    {
        // resetGC runs as a coroutine on this object, so it stops if this object is disabled or
        // destroyed.
        StartCoroutine(UtilityClass.resetGC());
    }
}
