/*
 * Runs one film card in the UI. It fills its fields and labels from JSON in several layouts, loads
 * cover and background images or GIFs over the network, and turns taps into navigation, download,
 * streaming or music playback. setHomeFilm, bannerSetUp, ConstructfromFile and CopyFilm set id,
 * avFileid, productType and fileType, which gotoDetail, SetButtons and the play and download
 * methods read later. Download and play share one gate: network check, then a saved login token,
 * then, unless price is "0", a subscription or else a non-empty FilmStreamLink.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Net.Security;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using UPersian.Components;
using Sentry;
using RTLTMPro;
using TMPro;
using SimpleJSON;
using UnityEngine.Video;
using ArabicSupport;


public class CartoonPrefab : MonoBehaviour
{
    /// <summary>
    /// Cover image. SetImage puts decoded sprites here and UnSetImage clears it.
    /// </summary>
    public Image image;
    /// <summary>
    /// Background image that SetBGImage fills for home rows and banners.
    /// </summary>
    public Image bg;
    public UPersian.Components.RtlText faName;
    public UPersian.Components.RtlText enName;
    public Text description;
    public GameObject Hashtags;
    /// <summary>
    /// Template that setCartoonDetail clones under Hashtags, once per category.
    /// </summary>
    public HashtagPrefab hashtagPrefab;
    public RTLTextMeshPro viewCount;
    public RTLTextMeshPro cartoonRate;
    /// <summary>
    /// PlayFilm uses this to pick the streaming path: MP3 goes through playstreamMusic and every
    /// other value goes through StreamFilm.
    /// </summary>
    public FileType fileType;
    public GameObject cancel;
    /// <summary>
    /// Shows animated backgrounds. SetBGgif activates it and loads a GIF from a URL instead of
    /// using a decoded sprite.
    /// </summary>
    public UniGifImage m_uniGifImage;

    /// <summary>
    /// Texture behind the sprite that getSprite made last. UnSetImage destroys it when the cover is
    /// cleared.
    /// </summary>
    Texture2D texture2d;
    public Button DownloadButton;
    public Button PlayButton;
    public GameObject ComingSoon;

    /// <summary>
    /// Compared as a string. Only exactly "0" skips the subscription check in DownloadFilm,
    /// playstreamMusic and StreamFilm.
    /// </summary>
    public string price = "1000";
    public string id = "0";
    /// <summary>
    /// File id, separate from the product id. It is used for the current download id, the "q"
    /// quality key that QualityPref saves, and the play analytics event.
    /// </summary>
    public string avFileid = "0";
    public string faNameString = "0";
    public string EnNameStrting = "0";
    public string descriptionStr = "";
    /// <summary>
    /// Product kind as text. gotoDetail acts only on "1" to "4".
    /// </summary>
    public string productType = "0";
    /// <summary>
    /// Page that shows this card. It decides whether the cancel control appears, what
    /// onCancelClicked does, and whether gotoDetail opens the lock popup or sends a search report.
    /// </summary>
    public PageName pageName = PageName.NULLPAGE;
    /// <summary>
    /// When not empty, download and streaming may go ahead without a subscription. PlayMusic
    /// overwrites it with the link it finds.
    /// </summary>
    public string FilmStreamLink;
    /// <summary>
    /// Set to true when the FilmStreamLink fallback is used instead of a subscription. Nothing here
    /// sets it back to false.
    /// </summary>
    public bool isUsingISP = false;
    public bool isTrailerPlayer = false;
    public bool isProductRelated;
    public answerBox answerBoxPref;
    /// <summary>
    /// Set by bannerSetUp. When true, gotoDetail opens URL instead of a page.
    /// </summary>
    public bool isBanner = false;
    string URL = "";
    public string avatar = "";
    public string feature_avatar = "";
    /// <summary>
    /// Sent with id in the search-result and related-product reports in gotoDetail.
    /// </summary>
    public int counter;

    // SetButtons' buttonCount values.
    public static class cartoonMode { public const int Error = 0, Soon = 1, Download = 2; }

    /// <summary>
    /// Only the default m of 0 does anything. It clears the cover sprite and destroys the texture
    /// behind it, so its memory is freed.
    /// </summary>
    public void UnSetImage(int m = 0)
    {
        if (m == 0)
        {
            if (image == null)
            {
                return;
            }
            image.GetComponent<Image>().sprite = null;

            Destroy(texture2d);
            texture2d = null;
        }
    }
    /// <summary>
    /// Decodes the bytes and shows them as the cover. If the data can't be decoded, the current
    /// sprite stays.
    /// </summary>
    public void SetImage(byte[] file)
    {
        Sprite sprite = getSprite(file);
        if (sprite != null)
        {
            if (image != null)
            {
                image.GetComponent<Image>().sprite = sprite;
            }
        }
    }
    /// <summary>
    /// Same as SetImage, but for the background. Each missing reference is skipped.
    /// </summary>
    public void SetBGImage(byte[] file)
    {
        Sprite sprite = getSprite(file);
        if (sprite != null)
        {
            if (bg != null)
            {
                Image bgImage = bg.GetComponent<Image>();
                if (bgImage != null)
                    bgImage.sprite = sprite;
            }
        }
    }

    /// <summary>
    /// The GIF object is activated even when this card is inactive. The load coroutine starts only
    /// on an active card, because Unity cannot start a coroutine on an inactive GameObject.
    /// </summary>
    public void SetBGgif(string address)
    {
        m_uniGifImage.gameObject.SetActive(true);
        
           if (gameObject.activeSelf)
            {
                StartCoroutine(ViewGifCoroutine(address));
            }
    }
    /// <summary>
    /// Checks again whether the card is active when the coroutine first runs, then waits for the
    /// GIF to finish loading.
    /// </summary>
    IEnumerator ViewGifCoroutine(string address)
    {
        if (this.gameObject.activeSelf)
        {
            yield return StartCoroutine(m_uniGifImage.SetGifFromUrlCoroutine(address, true));
        }
    }

    
    /// <summary>
    /// Filled by getISPdetail from the JSON keys name, icon and net_rate.
    /// </summary>
    public ISPInfo ispInfo;

    public void getISPdetail(JSONNode json)
    {
        ispInfo.FaName = json["name"];
        ispInfo.image = json["icon"];
        ispInfo.rate = json["net_rate"];
    }

    /// <summary>
    /// LoadImage replaces the 8x8 starting size with the image's own size. Example: a 400x600 PNG
    /// gives a 400x600 sprite with its pivot at the bottom-left corner. If decoding fails, the new
    /// texture is destroyed and null is returned.
    /// </summary>
    Sprite getSprite(byte[] file)
    {
        texture2d = new Texture2D(8, 8);
        Sprite sprite = null;
        if (texture2d.LoadImage(file))
        {
            sprite = Sprite.Create(texture2d, new Rect(0, 0, texture2d.width, texture2d.height), new Vector2(0, 0));
        }
        else
            Destroy(texture2d);
        return sprite;
    }

    /// <summary>
    /// The cancel control is switched on only on the lock and download pages. On other pages its
    /// state is left as it is.
    /// </summary>
    public void setCloseEnable()
    {
        if (pageName == PageName.LockPanel || pageName == PageName.DOWNLOAD)
            cancel.SetActive(true);
    }

    /// <summary>
    /// Product types other than "1" to "4" do nothing. A banner opens its link. Otherwise, taps
    /// from search and related products are reported first. A lock-page card then opens the lock
    /// error popup, type 1 or 2 opens the detail page, 3 opens a collection and 4 opens the play
    /// error popup. The wait page is hidden only on the banner, lock and type 4 paths; on the
    /// others it stays shown.
    /// </summary>
    public void gotoDetail()
    {
        if (productType == "1" || productType == "2" || productType == "3" || productType == "4")
        {
            ScreenManager.instance.ShowWaitPage(true);
            if (isBanner)
            {
                UtilityClass.OpenURL(URL);
                ScreenManager.instance.ShowWaitPage(false);
            }
            else
            {

                if (pageName == PageName.SEARCH)
                {
                    RequestSendManager.SearchResponse(id, counter);
                    // Example: an English name "Cars" with id 12 sends "Search_Result:Cars_12".
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Search_Result:" + EnNameStrting + "_" + id);
                    
                }

                if (isProductRelated)
                {
                    RequestSendManager.sendProductRelated(id, counter);
                }

                if (pageName == PageName.LockPanel)
                {
                    // The id is stored in both PageStack and ScreenManager before the lock popup
                    // appears.
                    PageStack.instance.detailID = id;
                    ScreenManager.instance.LockdetailID = PageStack.instance.detailID;

                    PopUpmanager.instance.FilmErrorLock.SetActive(true);
                    ScreenManager.instance.ShowWaitPage(false);

                }
                else
                {
                    if (productType == "1" || productType == "2")
                    {
                        PageStack.instance.OnDetailClicked(id); 
                    }
                    else if (productType == "4")
                    {
                        ScreenManager.instance.ShowWaitPage(false);
                        PopUpmanager.instance.PlayError.SetActive(true);
                    }
                    else if (productType == "3")
                    {
                        PageStack.instance.OnCollectionClicked(id);
                    }
                    
                }
            }
        }


    }

    /// <summary>
    /// Error hides both buttons. Soon hides them and shows ComingSoon. Any other value shows both.
    /// When a film is downloaded, only Play is enabled. Otherwise Download is enabled and Play is
    /// disabled only when isOffline is true. The method returns early only when both buttons are
    /// missing.
    /// </summary>
    public void SetButtons(int buttonCount, bool isOffline = false)
    {
        if (DownloadButton == null &&
            PlayButton == null)
        {
            return;
        }
        // ComingSoon is hidden first, so only the Soon case leaves it showing.
        if (ComingSoon!=null)
            ComingSoon.SetActive(false);
        if (buttonCount == cartoonMode.Error)
        {
            DownloadButton.gameObject.SetActive(false);
            PlayButton.gameObject.SetActive(false);
        }
        else if (buttonCount == cartoonMode.Soon)
        {
            //soon
            if (ComingSoon != null)
                ComingSoon.SetActive(true);
            DownloadButton.gameObject.SetActive(false);
            PlayButton.gameObject.SetActive(false);
        }else 
        {
            DownloadButton.gameObject.SetActive(true);
            PlayButton.gameObject.SetActive(true);
            {
                if (UtilityClass.isCartoonDownloaded(this))
                {
                    DownloadButton.interactable = false;
                    PlayButton.interactable = true;
                }
                else
                {
                    DownloadButton.interactable = true;
                    if (isOffline==true)
                        PlayButton.interactable = false;
                    else
                        PlayButton.interactable = true;

                }
            }
            
        }
    }

    public void ShowDetail()
    {
        gotoDetail();
    }


    /// <summary>
    /// flag 1 reads a saved record (keys faName, enName, avfileID) into fields only. flag 2 reads a
    /// home-feed item, sets both name labels and takes the file id and type from the first entry of
    /// files. flag 3 sets the Persian label, id, type and English name. Any other flag changes
    /// nothing.
    /// </summary>
    public void ConstructfromFile(SimpleJSON.JSONNode json, int flag)
    {
        if (flag == 1) /*from_profile*/
        {
            avatar = json["avatar"];
            feature_avatar = json["feature_avatar"];
            faNameString = json["faName"];
            EnNameStrting = json["enName"];
            id = json["id"];
            avFileid = json["avfileID"];
            productType = json["product_type"];
        }
        else if (flag == 2) /*from home*/
        {

            faName.text = json["name"];
            faNameString = json["name"];
            enName.text = json["name_english"];
            EnNameStrting =json["name_english"];
            // Only the first entry of files is used.
            avFileid = json["files"][0]["id"];
            id = json["id"];
            productType = json["product_type"];
            string file_type = json["files"][0]["file_type"];
            // File type "2" means MP4 and "3" MP3, as on the detail page; every other value is
            // treated as HLS.
            fileType = (file_type == "2") ? FileType.MP4 : (file_type == "3") ? FileType.MP3 : FileType.HLS;
        }
        else if (flag == 3)
        {
            faName.text = json["name"];
            id = json["id"];
            productType = json["product_type"];
            EnNameStrting = json["name_english"];
        }
    }

    /// <summary>
    /// Copies names, price, ids, type, description text and image URLs from source. FilmStreamLink,
    /// pageName, isUsingISP, counter, rate, view count and hashtags are not copied.
    /// </summary>
    public void CopyFilm(CartoonPrefab source)
    {

        if (faName != null)
        {
            if (source.faNameString != null)
            {
                faName.text = source.faNameString;
            }
        }
        faNameString = source.faNameString;
        price = source.price;
        UtilityClass.Log(EnNameStrting);
        EnNameStrting = source.EnNameStrting;
        id = source.id;
        avFileid = source.avFileid;
        if (source.description != null && description != null)
        {
            // The text is copied; each card keeps its own component.
            description.text = source.description.text;
        }
        productType = source.productType;
        fileType = source.fileType;
        feature_avatar = source.feature_avatar;
        avatar = source.avatar;

    }

    /// <summary>
    /// Fills the card using ConstructfromFile flag 3, shows it, then loads images by mode. Mode 5
    /// uses the hdpi feature avatar and mode 3 the hdpi avatar. Each is shown as a GIF when its
    /// extension is ".gif", and otherwise downloaded and decoded into the cover. Mode 4 also fills
    /// the detail texts and hashtags and loads bgimage into the background. Any other mode loads no
    /// images.
    /// </summary>
    public void setHomeFilm(JSONNode json, int mode, string bgimage ="")
    {
        ConstructfromFile(json, 3);
        gameObject.SetActive(true);

        // Read into locals; the avatar fields stay unchanged.
        string featureAvatar = json["feature_avatar"]["hdpi"];
        // The extension keeps its dot: "img/cover.jpg" gives ".jpg", so that file is downloaded
        // and decoded.
        var featureExtension = Path.GetExtension(featureAvatar);
        string avatarThumbnail = json["avatar"]["hdpi"];

        if (mode == 5)
        {
            if (featureExtension != ".gif")
            {
                NetworkManager.instance.GetFile(featureAvatar, delegate (byte[] file)
                {
                    SetImage(file);

                }, err =>
                {
                    UtilityClass.Log(err);
                });
            }
            if (featureExtension == ".gif")
            {
                SetBGgif(featureAvatar);
            }
        }
            if (mode == 3)
        {
            var avatarExtension = Path.GetExtension(avatarThumbnail);
            if (avatarExtension != ".gif")
            {
                NetworkManager.instance.GetFile(avatarThumbnail, delegate (byte[] file)
                {
                    SetImage(file);

                }, err =>
                {
                    UtilityClass.Log(err);
                });
            }

            if (avatarExtension == ".gif")
            {
                SetBGgif(avatarThumbnail);
            }
            
        }
        

        if (mode == 4)
        {
            NetworkManager.instance.GetFile(featureAvatar, delegate (byte[] file)
            {
                SetImage(file);

            }, err =>
            {
                UtilityClass.Log(err);
            });
            // Called without a list, so the hashtags are created but not collected.
            setCartoonDetail(json);
            var bgimage_extension = Path.GetExtension(bgimage);
            if (bgimage_extension != ".gif" ) 
            {
                NetworkManager.instance.GetFile(bgimage, delegate (byte[] file)
                {
                    SetBGImage(file);

                }, err =>
                {
                    UtilityClass.Log(err);
                });
            }
            if (bgimage_extension == ".gif")
            {
                SetBGgif(bgimage);
            }
            
        }


    }
    
    /// <summary>
    /// Sets the description, rank and view count, then adds one hashtag clone per category. It uses
    /// category_model instead of categories when that key exists. Each tag shows "#" plus the title
    /// and keeps the category id for HashtagPrefab.onClick. Tags from earlier calls are not
    /// removed. Returns the given list with the new tags added, or null when no list was passed.
    /// </summary>
    public List<HashtagPrefab> setCartoonDetail(JSONNode json, List<HashtagPrefab> Hashtaglist = null)
    {
        descriptionStr = json["short_description"];
        TextEx.SetTextAndWrap(description, descriptionStr, false, false);
        cartoonRate.text = json["rank"];
        viewCount.text = json["total_view"];
        var categories = json["categories"];
        if (json.HasKey("category_model"))
        {
            categories = json["category_model"];
        }
        for (int i = 0; i < categories.Count; i++)
        {
            HashtagPrefab hashTag = Instantiate(hashtagPrefab, Hashtags.transform);
            hashTag.hastagText.text = "#" + categories[i]["title"];
            hashTag.id = categories[i]["id"];

            if (Hashtaglist != null)
            {
                Hashtaglist.Add(hashTag);

            }
        }
        return Hashtaglist;
    }

    /// <summary>
    /// Clears continueDownload and shows the wait page, then waits for the network check. With no
    /// token, the login popup opens. A free film ("0") goes straight to GetDlLink. A paid film
    /// needs a subscription, or else a non-empty FilmStreamLink, which also sets isUsingISP. With
    /// neither, the subscription error opens. price and isUsingISP are this card's own, while the
    /// ids and link come from cartoon.
    /// </summary>
    public void DownloadFilm(CartoonPrefab cartoon)
    {
        ScreenManager.instance.continueDownload = false;
        ScreenManager.instance.ShowWaitPage(true);
        SentrySdk.AddBreadcrumb("DownloadFilm" + cartoon.id);

        NetworkManager.NetworkAvailable(text =>
        {
            string token = PlayerPrefs.GetString("token", "");
            if (token == "")
            {
                ScreenManager.instance.ShowWaitPage(false);
                ScreenManager.instance.ShowLoginPopUp(true);
            }
            else
            {

                if (price != "0")
                {

                    ScreenManager.instance.LoginProcess.HasSubscribtion(has =>
                    {

                        if (has)
                        {
                            UtilityClass.Log("downloading1 id" + cartoon.avFileid);
                            // The current download id is set before GetDlLink is called.
                            ScreenManager.instance.currentDlAvfileID = cartoon.avFileid;
                            ScreenManager.instance.DLcontrolInstance.GetDlLink(cartoon);
                        }
                        else if (cartoon.FilmStreamLink != null && cartoon.FilmStreamLink != "")
                        {
                            UtilityClass.Log("downloading1 id" + cartoon.avFileid);
                            ScreenManager.instance.currentDlAvfileID = cartoon.avFileid;
                            isUsingISP = true;
                            ScreenManager.instance.DLcontrolInstance.GetDlLink(cartoon);
                        }
                        else
                        {
                            ScreenManager.instance.ShowWaitPage(false);
                            PopUpmanager.instance.DownloadSubscribeError.SetActive(true);
                        }
                    });
                }
                else
                {
                    UtilityClass.Log("downloading2 id" + cartoon.avFileid);
                    ScreenManager.instance.currentDlAvfileID = cartoon.avFileid;
                    ScreenManager.instance.DLcontrolInstance.GetDlLink(cartoon);
                }
            }
        }, err =>
        {
            ScreenManager.instance.ShowWaitPage(false);
            PopUpmanager.instance.downloadNetError.SetActive(true);
        });
    }

    /// <summary>
    /// A downloaded film plays straight away. Otherwise it streams: MP3 goes through
    /// playstreamMusic and any other type through StreamFilm, and both repeat the login and
    /// subscription checks. The analytics event looks like "Play:Cars_57".
    /// </summary>
    public void PlayFilm(CartoonPrefab film)
    {
        ScreenManager.instance.ShowWaitPage(true);
        UtilityClass.Log(film.fileType.ToString());
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Play:" + film.EnNameStrting + "_" + film.avFileid);
        if (UtilityClass.isCartoonDownloaded(film))
        {
            SentrySdk.AddBreadcrumb("PlayFilm" + film.id + "PageStack.instance.OnPlay");
            PageStack.instance.OnPlay(film);

        }
        else
        {
            if (film.fileType == FileType.MP3)
            {
                SentrySdk.AddBreadcrumb("PlayFilm" + film.id + "FileType.MP3");
                playstreamMusic(film);
            }
            else {
                SentrySdk.AddBreadcrumb("PlayFilm" + film.id + "StreamFilm"+film.FilmStreamLink);
                StreamFilm(film);
            }
        }
    }

    /// <summary>
    /// Asks the download controller for a link, stores it on film, switches fileType to
    /// STREAM_MUSIC and opens the player.
    /// </summary>
    public void PlayMusic(CartoonPrefab film)
    {
        ScreenManager.instance.DLcontrolInstance.DownloadLinkFinder(film, link => {
            film.FilmStreamLink = link;

            film.fileType = FileType.STREAM_MUSIC;
            PageStack.instance.OnPlay(film);
        });
    }
    /// <summary>
    /// Same gate as StreamFilm, but each allowed path goes through PlayMusic, which finds the link
    /// first.
    /// </summary>
    public void playstreamMusic(CartoonPrefab film)
    {
        UtilityClass.Log("PlayMusic" + film.FilmStreamLink);
        NetworkManager.NetworkAvailable(text =>
        {
            string token = PlayerPrefs.GetString("token", "");
            if (token == "")
            {
                ScreenManager.instance.ShowWaitPage(false);
                ScreenManager.instance.ShowLoginPopUp(true);

            }
            else
            {

                if (price != "0")
                {
                    ScreenManager.instance.LoginProcess.HasSubscribtion(has =>
                    {
                        if (has)
                        {
                            PlayMusic(film);
                        }
                        else if (film.FilmStreamLink != null && film.FilmStreamLink != "")
                        {
                            isUsingISP = true;
                            PlayMusic(film);
                        }
                        else
                        {
                            ScreenManager.instance.ShowWaitPage(false);
                            PopUpmanager.instance.StreamFilmSubscribeError.SetActive(true);
                        }
                    });
                }
                else
                {
                    PlayMusic(film);
                }
            }
        }, err =>
        {
            ScreenManager.instance.ShowWaitPage(false);
            PopUpmanager.instance.downloadNetError.SetActive(true);
        });
    }
    /// <summary>
    /// Checks the network, then the token, then, for a paid film, the subscription or a non-empty
    /// FilmStreamLink. When allowed, it hands film to PageStack.OnPlay. On failure it shows the
    /// login popup, StreamFilmSubscribeError or downloadNetError and hides the wait page.
    /// </summary>
    public void StreamFilm(CartoonPrefab film)
    {
        UtilityClass.Log(film.FilmStreamLink);
        NetworkManager.NetworkAvailable(text =>
        {
            string token = PlayerPrefs.GetString("token", "");
            if (token == "")
            {
                ScreenManager.instance.ShowWaitPage(false);
                ScreenManager.instance.ShowLoginPopUp(true);

            }
            else
            {
                if (price != "0")
                {
                    ScreenManager.instance.LoginProcess.HasSubscribtion(has =>
                    {
                        if (has)
                        {
                            PageStack.instance.OnPlay(film);
                        }
                        else if (film.FilmStreamLink != null && film.FilmStreamLink != "")
                        {
                            isUsingISP = true;
                            PageStack.instance.OnPlay(film);
                        }
                        else
                        {
                            ScreenManager.instance.ShowWaitPage(false);
                            PopUpmanager.instance.StreamFilmSubscribeError.SetActive(true);
                        }
                    });
                }
                else
                {
                    PageStack.instance.OnPlay(film);
                }
            }
        }, err =>
        {
            ScreenManager.instance.ShowWaitPage(false);
            PopUpmanager.instance.downloadNetError.SetActive(true);
        });

    }

    /// <summary>
    /// On the lock page it asks for confirmation. The first callback shows the wait page, asks
    /// profileMenu to delete this id's lock and reloads the lock list when that call answers. Both
    /// callbacks close the box with simpleNo. On the download page the card goes to the
    /// downloaded-films controller to be removed.
    /// </summary>
    public void onCancelClicked() {

        if (pageName == PageName.LockPanel)
        {
            string question = "قفل محصول باز شود؟";
           answerBox answer =  Instantiate(answerBoxPref, PopUpmanager.instance.transform);
            answer.ShowPopUpQuestion(question,delegate (string s) {
                ScreenManager.instance.ShowWaitPage(true);
                ScreenManager.instance.profileMenu.deleteLock(id, delegate (string text) {
                    ScreenManager.instance.profileMenu.listLock.showLockFilm();
                });
                answer.simpleNo();
            }, delegate (string s)
            {
                answer.simpleNo();
            });
           
        }
        else if (pageName == PageName.DOWNLOAD)
        {
            ScreenManager.instance.DLcontrolInstance.DownloadedFilmCtrl.removeFilm(this);
        }
    }

    /// <summary>
    /// Marks the card as a banner, so a tap opens banner.url. It loads banner.bg_img as a GIF or as
    /// a decoded background, depending on its extension.
    /// </summary>
    public void bannerSetUp(JSONNode json)
    {

        isBanner = true;
        URL = json["banner"]["url"];
        string bgimage = json["banner"]["bg_img"];
        var extension = Path.GetExtension(bgimage);
        if (extension != ".gif")
        {
            NetworkManager.instance.GetFile(bgimage, delegate (byte[] file)
            {
                SetBGImage(file);

            }, err =>
            {

                UtilityClass.Log(err);
            });

        }
        if (extension == ".gif")
        {
            SetBGgif(bgimage);
        }

    }
}
