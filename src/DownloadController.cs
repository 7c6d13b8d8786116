/*
 * Runs one file download at a time and keeps its progress panel up to date, holding any later
 * requests in a queue. GetDlLink asks the server for a film's download links, and ShowQualityPopup
 * either picks the remembered quality at once or lists one choice per link. StartDownload takes a
 * film and a link: if nothing is running it starts a resumable DownloadManager transfer into the
 * cartoon directory, and otherwise it adds the film to dlQueue. DownloadManager's progress and
 * completion events only enqueue jobs on a static queue, and Update runs those jobs and copies the
 * cached progress texts to the UI once per second. After a cancel, a failure or the finished
 * popup, refresh clears the panel and nextDlinQueue starts the next queued entry.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using ribit.Utils;
using Sentry;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UPersian.Components;
using Debug = System.Diagnostics.Debug;

public class DownloadController : MonoBehaviour
{
   private float maxtime = 5.12f;

    private DownloadManager dm;
    private float timer;


    public Image slider;
    public Button pauseButton;
    public Button playButton;
    public Image downloadFilmSmallSprite;
    public Image downloadFilmBigSprite;

    private float time;


    public RtlText fullName;
    public GameObject speed1;
    public RtlText speed;
    public RtlText timeLeft;
    public RtlText progress;
    public Text percent;

    public GameObject downloadPanel;
    public GameObject downloadingSign;

    private bool isSerieEpisode;
    /// <summary>
    /// Pause state as shown in the UI, flipped by PauseDownload and cleared by StartDownload; it is
    /// not read back from DownloadManager.
    /// </summary>
    private bool isPaused;
    private Text pauseText;

    /// <summary>
    /// Holds the URL of the current transfer, set by StartDownload.
    /// </summary>
    public string path;
    public CartoonPrefab cartoon;
    public builtInFilmsControl DownloadedFilmCtrl;

    /// <summary>
    /// These cached values are written by progress jobs and copied to the widgets by
    /// UpdateEverySecond, so the UI changes at most once a second however often progress fires.
    /// </summary>
    private float fillAmount;
    private string speedtext;
    private string timeLefttext;
    private string progresstext;
    private string percenttext;

    /// <summary>
    /// Counts once-per-second refreshes; a Sentry breadcrumb is sent on every sixth refresh.
    /// </summary>
    private int breadCrumbCounter=0;

    public answerBox answerBoxPref;

    /// <summary>
    /// Set by StartDownload and cleared on cancel or completion. StartDownload and Update read the
    /// flag through ScreenManager.instance.DLcontrolInstance, not through this object, so the gate
    /// follows whichever controller is registered there.
    /// </summary>
    public bool Downloading;

    /// <summary>
    /// Quality choice objects that exist right now; they are destroyed when the next full popup is
    /// built.
    /// </summary>
    public List<QualityPref> qList = new List<QualityPref>();
    public Transform qfilmPanel;
    public GameObject queuefilmPanel;
    public CartoonPrefab queuefilmPrefab;
    /// <summary>
    /// Maps each waiting film copy to its link. Because Dictionary.Add throws on a duplicate key,
    /// the same copy can be queued only once.
    /// </summary>
    Dictionary<CartoonPrefab, string> dlQueue = new Dictionary<CartoonPrefab, string>();


    void OnEnable()
    {

    }


    void Start()
    {
        // Replaces the shared static queue, so any job enqueued before this point is dropped.
        jobs = new ConcurrentQueue<Action>();
    }

    public void refresh()
    {
        // Clears the panel's images and status so the next download starts from a blank panel; it
        // is called after a cancel, a failure and the finished popup.
        cartoon.UnSetImage();
        if (downloadFilmSmallSprite.sprite != null) downloadFilmSmallSprite.sprite = null;
        if (downloadFilmBigSprite.sprite != null) downloadFilmBigSprite.sprite = null;
        if (cartoon.bg.sprite != null) cartoon.bg.sprite = null;

        resetDownloadStatus();
        ScreenManager.instance.ForgetExtraData();
    }

    public void GetDlLink(CartoonPrefab film)
    {
        // The queue-panel copy is created at once and passed on to the quality popup. If another
        // download is running, StartDownload shows it in the queue.
        CartoonPrefab queueFilm = Instantiate(queuefilmPrefab, qfilmPanel);
        UtilityClass.Log("heyyyyyyyyyyy");
        queueFilm.CopyFilm(film);

        var fileId = film.avFileid;
        NetworkManager.instance.GetFile(film.feature_avatar, (file) =>
        {
            queueFilm.SetBGImage(file);
        }, (err) =>
        {
            UtilityClass.Log(err);
        });
        NetworkManager.instance.GetFile(film.avatar, (file) =>
        {
            queueFilm.SetImage(file);
        }, (err) =>
        {
            UtilityClass.Log(err);
        });

        // The link list comes from the DOWNLOAD endpoint with the file id appended.
        var url = NetworkManager.DOWNLOAD + fileId;

        UtilityClass.Log(url);
        NetworkManager.instance.Get(url,
                text =>
                {
                    ScreenManager.instance.ShowWaitPage(false);

                    UtilityClass.Log(text);
                    JSONNode encoded = JSON.Parse(text);

                    // Only a literal "[]" counts as no links. Any other reply goes to the popup,
                    // which shows nothing when the parsed list is empty.
                    if (text == "[]")
                    {
                        PopUpmanager.instance.downloadLinkReadyError.SetActive(true);
                    }
                    else
                    {
                        ShowQualityPopup(encoded, queueFilm);
                      
                    }
                },
                err =>
                {
                    ScreenManager.instance.ShowWaitPage(false);
                    // Throttling errors are only logged; every other error shows the general error
                    // popup.
                    if (err.Contains("Request was throttled"))
                    {
                        UtilityClass.Log(err);
                    }
                    else
                    {
                        PopUpmanager.instance.AllError.SetActive(true);
                        UtilityClass.Log(err);
                    }
                });
    }

    /// <summary>
    /// Makes the same link request as GetDlLink but skips the quality choice: the loop breaks after
    /// the first entry, so onComplete gets only the first path. If the reply parses to zero entries
    /// and is not "[]", neither onComplete nor the wait-page call runs.
    /// </summary>
    public void DownloadLinkFinder(CartoonPrefab film, Action<string> onComplete)
    {
        var fileId = film.avFileid;

        var url = NetworkManager.DOWNLOAD + fileId;

        UtilityClass.Log(url);
        NetworkManager.instance.Get(url,
                text =>
                {

                    UtilityClass.Log(text);
                    JSONNode encoded = JSON.Parse(text);

                    if (text == "[]")
                    {
                        ScreenManager.instance.ShowWaitPage(false);
                        PopUpmanager.instance.downloadLinkReadyError.SetActive(true);
                    }
                    else if (encoded.Count > 0)
                    {

                        for (int i = 0; i < encoded.Count; i++)
                        {
                            string path = encoded[i]["path"];

                            ScreenManager.instance.ShowWaitPage(false);
                            onComplete(path);
                            break;
                        }
                    }

                },
                err =>
                {
                    ScreenManager.instance.ShowWaitPage(false);
                    // Unlike GetDlLink, failures here are also reported to Sentry before the
                    // throttling check.
                    SentrySdk.CaptureMessage("DownloadLinkFinder " + err);
                    if (err.Contains("Request was throttled"))
                    {
                        UtilityClass.Log(err);
                    }
                    else
                    {
                        PopUpmanager.instance.AllError.SetActive(true);
                        UtilityClass.Log(err);
                    }
                });
    }

    public void ShowQualityPopup(JSONNode json, CartoonPrefab film)
    {
        // The remembered quality is read under the key "q" plus the file id, so file id 42 uses
        // "q42". An empty string means no quality has been remembered.
        string lastQuality = PlayerPrefs.GetString("q" + film.avFileid, "");
        UtilityClass.Log("q+" + film.avFileid + "/" + lastQuality);

        if (lastQuality != "" && json.Count > 0)
        {
            for (int i = 0; i < json.Count; i++)
            {
                string path = json[i]["path"];
                string quality = json[i]["quality"];
                long size = json[i]["size"];

                // When a listed quality matches the remembered one, a single choice is built and
                // selected at once, without opening the popup. The early return skips the cleanup
                // below, so earlier entries in qList stay until the next full popup.
                if (lastQuality == quality)
                {
                    QualityPref p = Instantiate(PopUpmanager.instance.qualityp, PopUpmanager.instance.qualityPanel);
                    p.quality = quality;
                    p.sizeInBytes = (ulong)size;
                    p.url = path;
                    p.cartoon1 = film;
                    qList.Add(p);

                    p.SelectQuality();
                    UtilityClass.Log(quality);
                    return;
                }


            }

        }

        // Entries from earlier popups, the one picked by the remembered quality included, are
        // hidden and destroyed.
        foreach (var item in qList)
        {
            item.gameObject.SetActive(false);
            Destroy(item.gameObject);
        }
        qList.Clear();


        // This point is reached when no quality was remembered or none of the links matched it;
        // every link then becomes a visible choice.
        if (json.Count > 0)
        {
            PopUpmanager.instance.qualityPopup.SetActive(true);

            for (int i = 0; i < json.Count; i++)
            {
                string path = json[i]["path"];
                string quality = json[i]["quality"];
                long size = json[i]["size"];

                var p = Instantiate(PopUpmanager.instance.qualityp, PopUpmanager.instance.qualityPanel);
                // The label is the Persian word for quality followed by the quality string.
                p.text.SetText("کیفیت" + quality,false,false);
                p.quality = quality;
                p.cartoon1 = film;
                p.sizeInBytes = (ulong)size;
                // Shows the byte size in readable form, while sizeInBytes keeps the raw count.
                p.size.text = UtilityClass.SizeSuffix(size);
                p.url = path;
                p.gameObject.SetActive(true);

                qList.Add(p);
            }

        }

    }

    /// <summary>
    /// Marks the downloaded file as hidden. For a file type other than VIDEO or MP3, path stays
    /// null and File.Exists(null) returns false, so nothing is changed.
    /// </summary>
    public void hideFile()
    {
        string path = null;
        if (cartoon.fileType == FileType.VIDEO)
        {
            path = ScreenManager.instance.CartoonDirectory
                            + cartoon.avFileid + ".mp4";
        }

        if (cartoon.fileType == FileType.MP3)
        {
            path = ScreenManager.instance.CartoonDirectory
                            + cartoon.avFileid + ".mp3";
        }

        if (File.Exists(path))
        {
            FileAttributes attributes = File.GetAttributes(path);
            File.SetAttributes(path, attributes | FileAttributes.Hidden);
        }


    }

    public void StartDownload(CartoonPrefab film, string url)
    {
        // While a transfer runs, the film is queued and shown in the queue panel instead. Its
        // object is destroyed later, when nextDlinQueue starts it.
        if (ScreenManager.instance.DLcontrolInstance.Downloading)
        {
            dlQueue.Add(film, url);
            PopUpmanager.instance.downloadOtherError.SetActive(true);
            film.gameObject.SetActive(true);
            queuefilmPanel.SetActive(true);
            return;
        }

        // Clearing the cached progress first stops values from the previous film from showing
        // before the first progress event.
        resetDownloadStatus();


        cartoon.CopyFilm(film);


        NetworkManager.instance.GetFile(film.feature_avatar, (file) =>
        {
            cartoon.SetBGImage(file);
        }, (err) =>
        {
            UtilityClass.Log(err);

        });
        NetworkManager.instance.GetFile(film.avatar, (file) =>
        {
            cartoon.SetImage(file);
        }, (err) =>
        {
            UtilityClass.Log(err);

        });






        // The English name is added after a bar only when it is not empty.
        if (film.EnNameStrting == "")
            fullName.text = film.faNameString;
        else
            fullName.text = film.faNameString + " | " + film.EnNameStrting;

        path = url;
        breadCrumbCounter = 0;



        downloadingSign.SetActive(true);
        downloadPanel.SetActive(true);
        pauseButton.gameObject.SetActive(true);
        playButton.gameObject.SetActive(false);

        // Green marks a running transfer; PauseDownload switches the bar to grey while paused.
        slider.color = new Color(0, 1, 0.164f, 1);
        isPaused = false;
        timeLeft.gameObject.SetActive(true);
        percent.gameObject.SetActive(true);
        speed1.SetActive(false);

        slider.fillAmount = 0;
        timeLeft.text = "";
        progress.text = "حجم فایل: ";
        percent.SetText("", false, false);

        var fileName = film.avFileid;



        // A new manager is made for each download, so the handlers added below belong to this
        // transfer only.
        dm = new DownloadManager();

        var downloadDirectory = ScreenManager.instance.CartoonDirectory;

        // The file is named by file id, with the extension chosen from the type. Any other type
        // starts no transfer, yet the steps below still mark the controller as downloading.
        if (film.fileType == FileType.VIDEO)
        {
            dm.DownloadFileAsync(
           path, //url of file for downloading
           downloadDirectory, //where files should be saved
           DownloadMode.Resumable, //DownloadMode.{Resumable/NonResumable} 
           fileName + ".mp4",
           true); //Specify if the downloaded file should be hidden on the device

        }

        if (film.fileType == FileType.MP3)
        {
            dm.DownloadFileAsync(
                path, //url of file for downloading
                downloadDirectory, //where files should be saved
                DownloadMode.Resumable, //DownloadMode.{Resumable/NonResumable} 
                fileName + ".mp3",
                true); //Specify if the downloaded file should be hidden on the device

        }

        dm.DownloadProgressChanging += OnProgressChanged;
        dm.OnDownloadCompleted += DownloadCompleted;

        isPaused = false;
        Downloading = true;


        // Saves the product details and images next to the file so the downloaded list can show
        // them.
        DownloadFilmInfo();

        UtilityClass.Log("downloadDirectory" + downloadDirectory);

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Download_Start:" + film.EnNameStrting + "_" + film.avFileid);


    }

    /// <summary>
    /// Requires dm, so StartDownload must have run first. The widgets swap according to isPaused,
    /// the state before this toggle.
    /// </summary>
    public void PauseDownload()
    {
        dm.SwitchPause();
        if (isPaused)
        {
            pauseButton.gameObject.SetActive(true);
            playButton.gameObject.SetActive(false);
            slider.color = new Color(0, 1, 0.164f, 1);
            isPaused = false;
            timeLeft.gameObject.SetActive(true);
            percent.gameObject.SetActive(true);
            speed1.SetActive(false);
        }
        else
        {
            pauseButton.gameObject.SetActive(false);
            playButton.gameObject.SetActive(true);
            isPaused = true;
            slider.color = new Color(0.5f, 0.5f, 0.5f, 1);
            timeLeft.gameObject.SetActive(false);
            percent.gameObject.SetActive(false);
            speed1.SetActive(true);
        }
    }

    /// <summary>
    /// Asks for confirmation first. On yes, force chooses between CancleDownload and
    /// CancelDownloadImmediately, then the panel is cleared and the next queued film starts; on no,
    /// the box just closes.
    /// </summary>
    public void CancelDownload(bool force)
    {
        answerBox answer = Instantiate(answerBoxPref, PopUpmanager.instance.transform);

        var question = "آیا از توقف دانلود این کارتون اطمینان دارید؟";
        answer.ShowPopUpQuestion(question, (str) =>
        {


            downloadPanel.SetActive(false);

            if (!force)
                dm.CancleDownload();
            else
                dm.CancelDownloadImmediately();

            downloadingSign.SetActive(false);
            Downloading = false;

            answer.simpleNo();
            refresh();
            nextDlinQueue();


        }, (en) =>
        {
            answer.simpleNo();
        });

    }

    /// <summary>
    /// The whole-second game time at which the next UI refresh is due.
    /// </summary>
    private int nextUpdate = 1;

    void Update()
    {

        // Runs the jobs that DownloadManager callbacks enqueued, on the main thread, each frame.
        while (jobs.TryDequeue(out var job))
            job?.Invoke();

        time += Time.deltaTime;
        // At Time.time 7.3 the refresh runs and nextUpdate becomes 8. A long frame therefore gives
        // one refresh, not several.
        if (Time.time >= nextUpdate)
        {
            nextUpdate = Mathf.FloorToInt(Time.time) + 1;
            if (ScreenManager.instance.DLcontrolInstance.Downloading)
                UpdateEverySecond();
        }


    }

    /// <summary>
    /// Writes the raw product JSON to persistentDataPath/&lt;id&gt;.json; FileMode.Create replaces
    /// any earlier file.
    /// </summary>
    public void SaveItemInfo(string str)
    {
        using (FileStream fs = new FileStream(Path.Combine(Application.persistentDataPath, cartoon.id + ".json"), FileMode.Create))
        {
            using (StreamWriter wr = new StreamWriter(fs))
            {
                wr.Write(str);
                wr.Close();
                wr.Dispose();
            }
            fs.Close();
            fs.Dispose();
        }

    }

    /// <summary>
    /// The event may arrive off the main thread, so each step is enqueued for Update. On success
    /// the queue does not move on here; that waits for DownloadCompletedPlayFilm.
    /// </summary>
    public void DownloadCompleted(bool success, string err = "")
        
    {
        jobs.Enqueue(() => {
            downloadPanel.SetActive(false);

        });
        
        jobs.Enqueue(() => {
            downloadingSign.SetActive(false);

        });
        jobs.Enqueue(()=>{
        Downloading = false;

        if (success)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Download_Finish:" + cartoon.EnNameStrting + "_" + cartoon.avFileid);


            PopUpmanager.instance.downloadFinishedPupUp.SetActive(true);
            RequestSendManager.sendDLCompleted(cartoon.avFileid);

            // Downloaded is a space-separated list of ids with the newest first: starting from an
            // empty list, id 12 gives "12 ", then 15 gives "15 12 ". The IndexOf check keeps ids
            // from repeating.
            string downloadedList = PlayerPrefs.GetString("Downloaded", "");
            if (Array.IndexOf(downloadedList.Split(' '), cartoon.id) < 0)
            {
                PlayerPrefs.SetString("Downloaded", cartoon.id + " " + downloadedList);
            }


            // The per-cartoon key gathers its downloaded file ids; "" plus 42 gives " 42". This
            // append has no duplicate check.
            string fileList = PlayerPrefs.GetString(cartoon.id, "");
            PlayerPrefs.SetString(cartoon.id, fileList + " " + cartoon.avFileid);

            DownloadedFilmCtrl.Refresh();
            ScreenManager.instance.HomeController.DownloadedFilmCtrl.Refresh();
        }
        else
        {
            refresh();
            nextDlinQueue();
            SentrySdk.CaptureMessage("OnDownloadCompleted " + err);
            PopUpmanager.instance.downloadNoResponse.SetActive(true);
        }
            

        });
    }

    /// <summary>
    /// Takes the first entry the enumerator yields. Callers clear Downloading first, so
    /// StartDownload starts the entry rather than queuing it again. It copies the film before the
    /// queue copy is destroyed and removed, and the panel hides once the queue is empty.
    /// </summary>
    public void nextDlinQueue()
    {
        if (dlQueue.Count != 0)
        {
            var queued = dlQueue.GetEnumerator();
            queued.MoveNext();
            StartDownload(queued.Current.Key, queued.Current.Value);
            Destroy(queued.Current.Key.gameObject);
            dlQueue.Remove(queued.Current.Key);
            if (dlQueue.Count == 0)
            {
                queuefilmPanel.SetActive(false);
            }
            
        }
    }


    /// <summary>
    /// Fetches the product details, saves the raw text, then saves the hdpi avatar to
    /// data/logo/&lt;id&gt;.png and the feature image to data/feature/&lt;id&gt;.png.
    /// </summary>
    public void DownloadFilmInfo()
    {
        var url = NetworkManager.PRODUCTDETAIL + cartoon.id;

        NetworkManager.instance.Get(url
, text =>
{
    SaveItemInfo(text);


    JSONNode encoded = JSON.Parse(text);

    string avUrl = encoded["avatar"]["hdpi"];
    string savePath = Path.Combine(Application.persistentDataPath, "data");
    savePath = Path.Combine(savePath, "logo");
    savePath = Path.Combine(savePath, cartoon.id + ".png");

    string avFeatureUrl = encoded["feature_avatar"]["hdpi"];
    string saveFeaturePath = Path.Combine(Application.persistentDataPath, "data");
    saveFeaturePath = Path.Combine(saveFeaturePath, "feature");
    saveFeaturePath = Path.Combine(saveFeaturePath, cartoon.id + ".png");

    UtilityClass.Log("savePath" + savePath);

    NetworkManager.instance.downloadImage(avUrl, savePath);

    NetworkManager.instance.downloadImage(avFeatureUrl, saveFeaturePath);



}, (err) =>
{
    UtilityClass.Log(err);
    SentrySdk.CaptureMessage("DownloadFilmInfo " + err);
});
    }

    /// <summary>
    /// Answers the finished popup: closes it, plays the film if asked, then clears the panel and
    /// starts the next queued film.
    /// </summary>
    public void DownloadCompletedPlayFilm(bool play)
    {
        
        jobs.Enqueue(() => {
        PopUpmanager.instance.downloadFinishedPupUp.SetActive(false);
        });
        jobs.Enqueue(()=>{

        if (play)
        {
            PageStack.instance.OnPlay(cartoon);
        }

        refresh();
        nextDlinQueue();

        });
    }

    /// <summary>
    /// Zeroes the cached values and the widgets, showing "-" for speed and time left until data
    /// arrives.
    /// </summary>
    public void resetDownloadStatus()
    {
        fillAmount = 0;
        speedtext = "";
        timeLefttext = "";
        progresstext = "";
        percenttext = "";
        slider.fillAmount = 0;
        speed.text = "-";
        timeLeft.text = "-";
        progress.text = "";
        percent.text = "0";

    }

    /// <summary>
    /// Callbacks from DownloadManager only enqueue work here; Update drains the queue, so UI
    /// objects and shared fields are changed inside Update whatever thread raised the event. The
    /// field is static, so every DownloadController shares one queue, and a concurrent one, as
    /// worker threads add to it while Update takes from it.
    /// </summary>
    static ConcurrentQueue<Action> jobs = new ConcurrentQueue<Action>();
    /// <summary>
    /// Each event enqueues one job that reads the manager on the main thread. At 30 of 120 MB,
    /// fillAmount is 0.25 and the percent text is "%25".
    /// </summary>
    private void OnProgressChanged()
    {
        jobs.Enqueue(()=>{
        fillAmount = dm.GetFileDownloadedInMegaBytes() / dm.GetFileSizeInMegaBytes();

        speedtext = dm.GetDownloadSpeedStringFormated();
        timeLefttext = dm.GetRemainingTimeFormatedString(DownloadManager.RemainingTimeFormat.Format2);
        progresstext = dm.GetFormatedDownloadProgress();
        percenttext = "%" + ((dm.GetFileDownloadedInMegaBytes() * 100 / dm.GetFileSizeInMegaBytes()).ToInt()).ToString();
        });
    }

    /// <summary>
    /// Copies the cached values to the widgets. The counter reaches 6 on every sixth call, which
    /// sends one breadcrumb and resets it.
    /// </summary>
    private void UpdateEverySecond()
    {


        UtilityClass.Log("s" + fillAmount);
        breadCrumbCounter++;



        slider.fillAmount = fillAmount;

        speed.text = speedtext;

        timeLeft.text = timeLefttext;

        progress.text = "حجم فایل: " + progresstext;

        percent.SetText (percenttext,false,false);

        if (breadCrumbCounter > 5)
        {
            SentrySdk.AddBreadcrumb("progress:" + progresstext + " percent:" + percenttext + " speed:" + speedtext + " timeLeft:" +
                                    timeLefttext);
            breadCrumbCounter = 0;
        }
    }

    private float waitTime = 2f;
}
