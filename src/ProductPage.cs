/*
 * Fills a product detail page for the title whose id is held in PageStack.instance.detailID. With
 * a network, the detail JSON is fetched and parsed into the header and episode list, and then the
 * icon and background are downloaded. Once both image replies are in, the wait page closes and the
 * promotions, comment counts, related titles and description follow. Offline, the JSON comes from
 * a saved file or a bundled resource, and only the header, episodes and description are shown.
 * Replies reach the page through three delegate fields that are set for each load and cleared on
 * refresh and disable, so late replies do nothing.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using RTLTMPro;
using UPersian.Components;
using UnityEngine;
using UnityEngine.UI;

public class ProductPage : MonoBehaviour
{
    [Header("Control Properties")]
    public Text size;
    public Text cd;

    public GameObject Comments;
    public GameObject Overview;
    public GameObject Related;
    public GameObject EpisodeP;

    public Scrollbar scrollBar;
    int loadImageCount;
    /// <summary>
    /// Counts icon and background replies that went through SetImage with ForCPrefab set. SetImage
    /// starts the second stage when this reaches 2, and RefreshAndSetData resets it to 0 for each
    /// load.
    /// </summary>
    int CartoonPrefabImageCount;

    /// <summary>
    /// Copied from the header JSON into the main item, the trailer and every episode item.
    /// </summary>
    string productType;

    /// <summary>
    /// Hashtag objects created for the current title; refresh destroys them and starts a new list.
    /// </summary>
    List<HashtagPrefab> Hashtaglist = new List<HashtagPrefab>();

    [Header("Header")]
    public RtlText title;
    public Image Icon;
    public Text description1;
    public Image BG;
    public Text PlayedText;
    public CartoonPrefab cartoon;

    /// <summary>
    /// Id of the file the main button plays, taken by getEpisodes from the last entry of the files
    /// array; createStreamTrail appends a suffix to it for the trailer.
    /// </summary>
    string avFileID;
    string nameFa;
    string nameEn;
    string price;

    [Header("liked")]
    public Image LikeButtonImg;
    public Sprite liked, unliked;

    [Header("OverView")]
    public List<Image> promoImages;
    public GameObject promoPanel;
    public GameObject playTrailerButton;
    public CartoonPrefab trailerVideo;

    [Header("SeriesEpisodes")]
    public CartoonPrefab seriesEpisodePrefab;
    public GameObject seriesEpisodePanel;
    /// <summary>
    /// Episode items built by getEpisodes and destroyed by refresh.
    /// </summary>
    List<CartoonPrefab> seriesEpisode = new List<CartoonPrefab>();

    [Header("RelatedFilms")]
    public CartoonPrefab relatedfilmPrefab;
    public GameObject relatedfilmPanel;
    /// <summary>
    /// Related title items built by getRelatedFilms; refresh releases each one's image before
    /// destroying it.
    /// </summary>
    List<CartoonPrefab> relatedFilms = new List<CartoonPrefab>();

    [Header("Comments")]
    public RTLTextMeshPro love;
    public RTLTextMeshPro meh;
    public RTLTextMeshPro horrible;

    /// <summary>
    /// Delegates that the network replies call with ?.Invoke. They point at the callbacks below
    /// only after refresh, and are set to null on refresh and on disable, so a reply that arrives
    /// later is ignored.
    /// </summary>
    private Action<byte[]> getBGfile;
    private Action<byte[]> getImagefile;
    private Action<string> getFimInfo;
    /// <summary>
    /// Raw detail reply kept by getInfo so that infoReceivedCallbackPart2 can parse it again after
    /// the images arrive.
    /// </summary>
    private string inText;
    void Start()
    {
    }
    /// <summary>
    /// Every time the page is shown, it reloads the current title.
    /// </summary>
    void OnEnable()
    {
        RefreshAndSetData();
    }

    private void OnDisable()
    {
        getFimInfo = null;
        getImagefile = null;
        getBGfile = null;
    }

    public void RefreshAndSetData()
    {
        // Resets the scroll position, clears both image counters and removes the previous title's
        // content.
        scrollBar.value = 1;
        loadImageCount = 0;
        CartoonPrefabImageCount = 0;
        refresh();

        // These must be assigned after refresh, because refresh nulls them; swapping the two steps
        // would leave every reply unhandled.
        getFimInfo = infoReceivedCallback;
        getImagefile = imageReceicedCallback;
        getBGfile = bgReceivedCallback;

        // The first lambda runs when a network is available: it fetches the details, then reloads
        // the comments manager with true, and navigates back on failure. The second lambda handles
        // the case with no network.
        NetworkManager.NetworkAvailable((text) =>
        {
            UtilityClass.Log("netConnectLoadFile");
            string id = PageStack.instance.detailID;
            getInfo(id, (str) =>
            {
                ScreenManager.instance.CommentsManagerInstance.refresh(true);
            }, (err) =>
            {
                UtilityClass.Log("getInfo" + err);
                PageStack.instance.OnBackClicked();
            });
        }, (err) =>
        {
            UtilityClass.Log("dcLoadFileproduct");
            string id = PageStack.instance.detailID;
            // A saved file is read line by line and each line is parsed as a separate JSON
            // document, so with several lines each one redraws the page and the last one stays.
            if (System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, id + ".json")))
            {
                System.IO.StreamReader file = new System.IO.StreamReader(System.IO.Path.Combine(Application.persistentDataPath, id + ".json"));
                while (!file.EndOfStream)
                {
                    JSONNode json = JSON.Parse(file.ReadLine());
                    SetInfoFromFile(json);
                }
                file.Close();
            }
            else
            {
                // Otherwise a bundled TextAsset named after the id is tried; with neither, the
                // general error popup opens and the page goes back.
                TextAsset file = Resources.Load<TextAsset>(id);
                if(file != null)
                {
                    JSONNode json = JSON.Parse(file.text);
                    SetInfoFromFile(json);
                }
                else
                {
                    PopUpmanager.instance.AllError.SetActive(true);
                    PageStack.instance.OnBackClicked();
                }

            }
        });
    }

    /// <summary>
    /// Undoes the previous title: destroys the instantiated items, clears the promo sprites, icon,
    /// background, title and description, hides the trailer button and tells the comments manager
    /// to reset with false.
    /// </summary>
    public void refresh()
    {
        foreach (var f in relatedFilms)
        {
            f.UnSetImage();
            Destroy(f.gameObject);
        }
        relatedFilms = new List<CartoonPrefab>();
        foreach (var f in seriesEpisode)
        {
            Destroy(f.gameObject);
        }
        seriesEpisode = new List<CartoonPrefab>();
        foreach (var f in Hashtaglist)
        {
            Destroy(f.gameObject);
        }
        Hashtaglist = new List<HashtagPrefab>();
        foreach (var image in promoImages)
        {
            image.sprite = null;
        }

        getFimInfo = null;
        getImagefile = null;
        getBGfile = null;
        inText = "";
        BG.sprite = null;
        Icon.sprite = null;
        title.text = null;
        description1.text = null;
        playTrailerButton.SetActive(false);
        ScreenManager.instance.CommentsManagerInstance.refresh(false);
        ScreenManager.instance.ForgetExtraData();
    }
    void Update()
    {
    }

    public void getInfo(string id, Action<string> onComplete, Action<string> onFaild)
    {
        string url = NetworkManager.PRODUCTDETAIL + id;
        UtilityClass.Log("aaaaaaaaa" + url);
        NetworkManager.instance.Get(url,
        (text) =>
        {
            // The delegate runs before inText is stored. infoReceivedCallback parses the text it
            // is given, and only the second stage reads inText.
            getFimInfo?.Invoke(text);
            inText = text;
            onComplete.Invoke("done");
        },
        (err) =>
        {
            UtilityClass.Log(err);
            // Only errors whose text contains network problem open the general error popup. Every
            // error is passed on with an error prefix, which RefreshAndSetData answers by going
            // back.
            if (err.Contains("network problem"))
            {
                PopUpmanager.instance.AllError.SetActive(true);
            }
            onFaild.Invoke("error" + err);
        });
    }

    /// <summary>
    /// First stage of an online load: the header and image requests, the promo panel hidden until
    /// SetOverView decides, then the episode list from the files array.
    /// </summary>
    public void infoReceivedCallback(string jsonText)
    {

        JSONNode json = JSON.Parse(jsonText);
        SetHeader(json);
        promoPanel.SetActive(false);
        getEpisodes(json["files"], false);
    }

    /// <summary>
    /// Second stage, started by OnCartoonPrefabDownloaded once both header images have come back.
    /// </summary>
    public void infoReceivedCallbackPart2()
    {
        JSONNode json = JSON.Parse(inText);
        SetOverView(json);
        SetCommentsData(json);
        getRelatedFilms();
        showDescrioption();
    }

    /// <summary>
    /// Offline load: the header uses saved or bundled images, and the comments, related and
    /// overview sections stay hidden. The wait page is closed here because no image count will
    /// reach 2 on this path.
    /// </summary>
    public void SetInfoFromFile(JSONNode json)
    {
        SetHeader(json, true);

        Comments.SetActive(false);
        Related.SetActive(false);
        Overview.SetActive(false);

        getEpisodes(json["files"], true);

        showDescrioption();
        ScreenManager.instance.ShowWaitPage(false);
    }

    /// <summary>
    /// Copies the title's data into the main CartoonPrefab. It must run before getEpisodes, which
    /// reads the stored played time and overwrites avFileid.
    /// </summary>
    public void SetHeader(JSONNode json, bool isOffline = false)
    {
        nameFa = json["name"];
        nameEn = json["name_english"];
        price = json["price"];
        productType = json["product_type"];
        title.text = nameFa;
        // The hashtag list is passed in and replaced by the returned list, so refresh can destroy
        // those objects later.
        Hashtaglist = cartoon.setCartoonDetail(json,Hashtaglist);
        cartoon.faNameString = nameFa;
        cartoon.EnNameStrting = nameEn;
        cartoon.image = Icon;
        cartoon.bg = BG;
        // This still holds the value from the previous load; getEpisodes sets the current id
        // afterwards.
        cartoon.avFileid = avFileID;
        cartoon.id = PageStack.instance.detailID;
        cartoon.productType = productType;
        cartoon.price = price;
        cartoon.isUsingISP = false;
        SetDescription(json);

        string feature_avatarPath = json["feature_avatar"]["xhdpi"];
        cartoon.feature_avatar = feature_avatarPath;

        string avatarPath = json["avatar"]["xhdpi"];
        cartoon.avatar = avatarPath;

        if (json["is_bookmarked"])
        {
            LikeButtonImg.sprite = liked;
        }
        else
        {
            LikeButtonImg.sprite = unliked;
        }
        JSONNode last_watched_file = json["last_watched_file"];
     
        // The server's watch length is stored under the last watched file's id, where setPlayed
        // later reads it.
        int played = last_watched_file["watch_length"];
        UtilityClass.SetPlayedTime(last_watched_file["id"], (ulong)played);
        
        JSONNode isp = json["isp"];
        // ISP details are passed on only when the reply has an isp entry; episode items later copy
        // the resulting ispInfo.
        if (isp != null)
        {
            UtilityClass.Log("isss" + isp.ToString());
            cartoon.getISPdetail(isp);
        }


        if (isOffline)
        {

            // The second argument selects the icon (true) or the background (false) saved for this
            // title. A missing file falls back to resource sprites named id and id_1.
            byte[] iconFile = ScreenManager.instance.HomeController.DownloadedFilmCtrl.LoadFile(PageStack.instance.detailID, true);
            if (iconFile == null)
            {
                Sprite icon = Resources.Load<Sprite>(PageStack.instance.detailID);
                if (icon != null)
                {
                    Icon.GetComponent<Image>().sprite = icon;
                }
            }
            else
            {
                SetImage(iconFile, Icon);
            }

            byte[] bgFile = ScreenManager.instance.HomeController.DownloadedFilmCtrl.LoadFile(PageStack.instance.detailID, false);
            if (bgFile == null)
            {
                Sprite bg = Resources.Load<Sprite>(PageStack.instance.detailID + "_1");
                if (bg != null)
                {
                    BG.GetComponent<Image>().sprite = bg;
                }
            }
            else
            {
                SetImage(bgFile, BG);
            }
        }
        else
        {
            // Each reply carries the film id it was requested for. A reply for a title the user
            // has since left is dropped and does not count.
            NetworkManager.instance.GetFileByID(feature_avatarPath, cartoon.id,
            (file,filmID) =>
            {
                if(PageStack.instance.detailID == filmID)
                    getBGfile?.Invoke(file);
            }, (err) =>
            {
                UtilityClass.Log(err);
                // A failed image still counts towards the two the page waits for.
                getBGfile?.Invoke(new byte[0]);
            });

            NetworkManager.instance.GetFileByID(avatarPath, cartoon.id,
            (file,filmID) =>
            {
                if(PageStack.instance.detailID == filmID)
                    getImagefile?.Invoke(file);
            }, (err) =>
            {
                UtilityClass.Log(err);
                getImagefile?.Invoke(new byte[0]);
            });
        }
    }

    /// <summary>
    /// Passes ForCPrefab as true so the reply counts toward the two that the second stage waits
    /// for; bgReceivedCallback does the same for the background.
    /// </summary>
    public void imageReceicedCallback(byte[] file)
    {
        SetImage(file, Icon, true);
    }

    public void bgReceivedCallback(byte[] file)
    {
        SetImage(file, BG, true);
    }

    public void SetDescription(JSONNode json)
    {
        // The description is filled, but its parent stays hidden until showDescrioption. Online it
        // appears with the second stage; offline it appears right after the episodes.
        string description = json["description"];
        description1.SetTextAndWrap(description,false,false);
        description1.transform.parent.gameObject.SetActive(false);

    }
    public void showDescrioption()
    {
        description1.transform.parent.gameObject.SetActive(true);
    }
    /// <summary>
    /// A file that does not decode leaves the image's current sprite as it is, but it still counts
    /// when ForCPrefab is set.
    /// </summary>
    public void SetImage(byte[] file, Image image, bool ForCPrefab = false)
    {
        Sprite sprite = getSprite(file);
        if (sprite != null)
        {
            image.GetComponent<Image>().sprite = sprite;
        }
        if (ForCPrefab)
        {
            CartoonPrefabImageCount++;
            // The count reaches 2 once the icon and the background have both arrived, decoded or
            // not, so the wait page, overview, comments and related titles follow. It runs again
            // only once the count is reset in RefreshAndSetData.
            if (CartoonPrefabImageCount == 2)
            {
                OnCartoonPrefabDownloaded(cartoon);
            }
        }
    }

    private Sprite getSprite(byte[] file)
    {
        // LoadImage resizes the 8 by 8 texture to the decoded image. On failure, for instance with
        // the empty array sent after a failed download, the texture is destroyed and null is
        // returned. The sprite's pivot is the bottom-left corner.
        Texture2D texture = new Texture2D(8, 8);
        Sprite sprite = null;
        if (texture.LoadImage(file))
        {
            sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero);
        }
        else
            Destroy(texture);
        return sprite;
    }

    /// <summary>
    /// Maps the score 5, 3 and 1 entries of the summary to the three labels. Other scores are
    /// skipped, and if a score has several entries the last count wins.
    /// </summary>
    public void SetCommentsData(JSONNode json)
    {
        Comments.SetActive(true);
        JSONNode comment = json["comments_summery"];
        for (int i = 0; i < comment.Count; i++)
        {
            if (comment[i]["score"] == 5)
            {
                love.text = comment[i]["count"];
            }
            else if (comment[i]["score"] == 3)
            {
                meh.text = comment[i]["count"];
            }
            else if (comment[i]["score"] == 1)
            {
                horrible.text = comment[i]["count"];
            }
        }
    }

    /// <summary>
    /// Fills the trailer item from the current header fields and the given link. The suffixed file
    /// id keeps it apart from the main file, and the price is set to 0.
    /// </summary>
    public void createStreamTrail(string streamAddress)
    {
        trailerVideo.faNameString = nameFa;
        trailerVideo.EnNameStrting = nameEn;
        trailerVideo.image = Icon;
        trailerVideo.bg = BG;
        trailerVideo.avFileid = avFileID+"trailer";
        trailerVideo.id = PageStack.instance.detailID;
        trailerVideo.productType = productType;
        trailerVideo.fileType = FileType.MP4;
        trailerVideo.price = "0";
        trailerVideo.isUsingISP = false;
        trailerVideo.isTrailerPlayer = true;
        trailerVideo.FilmStreamLink = streamAddress;
    }

    public void SetOverView(JSONNode json)
    {
        JSONNode promotions = json["promotions"];
        // A missing or empty promotions entry hides the panel and skips the trailer.
        if (promotions == null)
        {
            promoPanel.SetActive(false);
            return;
        }
        else if (promotions.Count == 0)
        {
            promoPanel.SetActive(false);
            return;
        }
        promoPanel.SetActive(true);
        string id = PageStack.instance.detailID;
        // At most four promotions are used, one for each promo image slot.
        for (int i = 0; i < promotions.Count && i < 4; i++)
        {
            string promoImagePath = promotions[i]["img"];
            if (promoImagePath != null)
            {
                if (promoImages[i] != null)
                {
                    // The image is copied so each callback writes to its own image and not to
                    // whatever the loop index holds when the reply comes.
                    Image promoImage = promoImages[i];
                    NetworkManager.instance.GetFile(promoImagePath,(file) =>
                    {
                        // A reply for a title the user has left is dropped.
                        if (PageStack.instance.detailID == id)
                            SetImage(file, promoImage);
                    }, (err) =>
                    {
                        UtilityClass.Log(err);
                    });
                }
            }


            // Only the first promotion's video becomes the trailer; the play button stays hidden
            // when it has none.
            if (i == 0)
            {
               string videoLink = promotions[i]["video"];
                if (videoLink != null)
                {
                    UtilityClass.Log("t" + videoLink);
                    playTrailerButton.SetActive(true);
                    createStreamTrail(videoLink);
                }
            }
        }
    }

    /// <summary>
    /// Fetches the titles related to the current one and adds an item for each to the related
    /// panel.
    /// </summary>
    private void getRelatedFilms()
    {
        string id = PageStack.instance.detailID;
        string url = NetworkManager.PRODUCTRELATED + id;

        NetworkManager.instance.Get(url,
        (text) =>
        {
            // A reply for a title the user has left is dropped.
            if (PageStack.instance.detailID != id)
                return;
            Related.SetActive(true);
            JSONNode json = JSON.Parse(text);
            UtilityClass.Log("dddd"+text);
            // Items are created from the last entry to the first, while counter keeps each item's
            // index in the reply. For three entries, the panel gets indices 2, 1 and 0 in that
            // order.
            for (int i = json.Count - 1; i >= 0; i--)
            {
                string faName = json[i]["name"];
                string enName = json[i]["name_english"];
                string imagePath = json[i]["avatar"]["hdpi"];
                string relatedID = json[i]["id"];
                CartoonPrefab newFilm = Instantiate(relatedfilmPrefab, relatedfilmPanel.transform);
                newFilm.id = relatedID;

                newFilm.productType = json[i]["product_type"];

                string fileType = json[i]["file_type"];
                // A file_type of "2" means MP4 and "3" MP3; any other value, missing included, is
                // treated as HLS.
                newFilm.fileType = (fileType == "2") ? FileType.MP4 : (fileType == "3") ? FileType.MP3 : FileType.HLS;

                newFilm.counter = i;
                newFilm.isProductRelated = true;

                // newFilm is declared inside the loop, so each image reply sets its own item.
                NetworkManager.instance.GetFile(imagePath,
                (file) =>
                {
                    newFilm.SetImage(file);
                }, (err) =>
                {
                    UtilityClass.Log(err);
                });
                newFilm.faName.text = faName;
                newFilm.enName.text = enName;
                newFilm.gameObject.SetActive(true);
                relatedFilms.Add(newFilm);
              
            }
        },(error)=>
        {
            UtilityClass.Log(error);
        });
    }

    /// <summary>
    /// Sets the main button from the last entry of the files array, and lists every file as an
    /// episode when there are two or more.
    /// </summary>
    public void getEpisodes(JSONNode json, bool isOffline)
    {
        // Items left in the list are hidden first; refresh has normally emptied it already.
        foreach (var film in seriesEpisode)
        {
            film.gameObject.SetActive(false);
        }
        // With no files the main button is put in Error mode, the previous title's played time and
        // episode list are hidden, and no episode list is built.
        if (json.Count == 0)
        {
            cartoon.SetButtons(CartoonPrefab.cartoonMode.Error, isOffline);
            PlayedText.gameObject.SetActive(false);
            EpisodeP.SetActive(false);
            return;
        }

        // Example: with files [A, B, C], the main button plays C, and its name and type come from
        // that same entry.
        avFileID = json[json.Count - 1]["id"];
        cartoon.avFileid = avFileID;
        cartoon.faNameString = json[json.Count - 1]["name"];
        string fileType = json[json.Count - 1]["file_type"];
        // Uses the same file_type mapping as the related titles.
        cartoon.fileType = (fileType == "2") ? FileType.MP4 : (fileType == "3") ? FileType.MP3 : FileType.HLS;
        
        EpisodeP.SetActive(false);

        string fileAddress = json[json.Count - 1]["file"];
        cartoon.FilmStreamLink = fileAddress;

        cartoon.SetButtons(CartoonPrefab.cartoonMode.Download, isOffline);

        // This runs after avFileid and faNameString are set, because setPlayed reads both.
        setPlayed(cartoon);
        UtilityClass.Log(json);
        // A single file gets no episode list, and EpisodeP stays hidden.
        if (json.Count > 1)
        {
            EpisodeP.SetActive(true);
            seriesEpisodePanel.SetActive(true);
            // Episodes are added from last to first, so the main file's entry comes first in the
            // panel.
            for (int i = json.Count - 1; i >= 0; i--)
            {
                string faName = json[i]["name"];
                // This local shadows the avFileID field, which keeps the main file's id.
                string avFileID = json[i]["id"];
                string episodeAddress = json[i]["file"];
                CartoonPrefab newFilm = Instantiate(seriesEpisodePrefab, seriesEpisodePanel.transform);
                newFilm.avFileid = avFileID;
                newFilm.faName.text = faName;
                newFilm.faNameString = faName;
                newFilm.EnNameStrting = cartoon.EnNameStrting;
                newFilm.gameObject.SetActive(true);
                newFilm.image = Icon;
                newFilm.id = PageStack.instance.detailID;
                newFilm.productType = productType;
                newFilm.FilmStreamLink = episodeAddress;
                newFilm.bg = BG;
                newFilm.price = price;

                string episodeFileType = json[i]["file_type"];
                newFilm.fileType = (episodeFileType == "2") ? FileType.MP4 : (episodeFileType == "3") ? FileType.MP3 : FileType.HLS;

                // Episode items share the main item's ISP info, which SetHeader set up.
                newFilm.ispInfo = cartoon.ispInfo;
                seriesEpisode.Add(newFilm);
                newFilm.SetButtons(CartoonPrefab.cartoonMode.Download, isOffline);
            }
        }
    }

    /// <summary>
    /// Shows how far the given file has been watched, using the stored seconds; zero hides the
    /// label. For 125 seconds, minutes is 2 and seconds is 5, so the message with minutes is used;
    /// under 60 seconds only seconds appear.
    /// </summary>
    public void setPlayed(CartoonPrefab film)
    {
        ulong played = UtilityClass.GetPlayedTime(film.avFileid);
        int minutes = (int)played / 60;
        int seconds = (int)played % 60;
        string textTime = seconds + " ثانیه ";
        if (minutes > 0)
            textTime = minutes + " دقیقه و " + seconds + " ثانیه ";
        if (played != 0)
        {
            PlayedText.gameObject.SetActive(true);
            PlayedText.SetTextAndWrap("شما " + textTime + "از\"" + film.faNameString + "\"را مشاهده کرده اید",false,false);
        }
        else
            PlayedText.gameObject.SetActive(false);
    }

    public void OnSubscribeClicked()
    {
        ScreenManager.instance.profileMenu.openSubscriptionurl();
    }

    /// <summary>
    /// Toggles the bookmark; the current sprite decides whether this likes or unlikes the title.
    /// </summary>
    public void OnLikeClicked()
    {
        ScreenManager.instance.ShowWaitPage(true);
        NetworkManager.NetworkAvailable((networkAvailable) =>
        {
            // An empty stored token means the user is not logged in, so the login popup opens
            // instead of sending a request.
            if (PlayerPrefs.GetString("token", "") == "")
            {
                ScreenManager.instance.ShowWaitPage(false);
                ScreenManager.instance.ShowLoginPopUp(true);
            }
            else
            {
                string id = PageStack.instance.detailID;
                string url = NetworkManager.UPDATEFAVEFILM + id;
                JSONObject likeJson = new JSONObject();

                // The sprite is switched before the request. A POST with an empty JSON object
                // likes the title, and a DELETE to the same URL removes the like. Either reply
                // closes the wait page.
                if (LikeButtonImg.sprite != liked)
                {
                    LikeButtonImg.sprite = liked;
                    NetworkManager.instance.Post(url, likeJson.ToString(),
                    (text) =>
                    {
                        UtilityClass.Log(JSON.Parse(text));
                        ScreenManager.instance.ShowWaitPage(false);
                    }, (error) =>
                    {
                        UtilityClass.Log(error + likeJson.ToString());
                        ScreenManager.instance.ShowWaitPage(false);
                    });
                }
                else
                {
                    LikeButtonImg.sprite = unliked;
                    NetworkManager.instance.Delete(url,likeJson.ToString(),
                    (text) =>
                    {
                        UtilityClass.Log(JSON.Parse(text));
                        ScreenManager.instance.ShowWaitPage(false);
                    },
                    (error) =>
                    {
                        UtilityClass.Log(error + likeJson.ToString());
                        ScreenManager.instance.ShowWaitPage(false);
                    });
                }
            }
        },(err)=>
        {
            // With no network, the wait page closes and the download network error popup opens.
            ScreenManager.instance.ShowWaitPage(false);
            PopUpmanager.instance.downloadNetError.SetActive(true);
        });
    }
    /// <summary>
    /// Entry to the second stage, reached when both header images have come back.
    /// </summary>
    public void OnCartoonPrefabDownloaded(CartoonPrefab film)
    {
        ScreenManager.instance.ShowWaitPage(false);
        infoReceivedCallbackPart2();
        // If the pending download in ScreenManager is for this title and continueDownload is set,
        // the main item takes that download's file id and resumes it.
        if (film.id == ScreenManager.instance.URLdownloaderFilm.id && ScreenManager.instance.continueDownload)
        {
            cartoon.avFileid = ScreenManager.instance.URLdownloaderFilm.avFileid;
            cartoon.DownloadFilm(cartoon);
        }
    }
}
