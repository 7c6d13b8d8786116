/*
 * Wraps UnityWebRequest for the app's REST backend and file downloads, running each request as a
 * coroutine on one persistent instance. Get, Post and Delete start GetRequest, PostRequest and
 * DeleteRequest, which attach the stored token and hand the response text to onComplete or an
 * error string to onFaild. Only GetRequest inspects HTTP status codes, and it reacts to session,
 * rate and lock errors by driving ScreenManager, PopUpmanager and PageStack. GetFile and
 * downloadImage fetch binary data and cache it on disk through saveImage, at the path
 * UtilityClass.GetFilePath derives from the URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

using UnityEngine;
using UnityEngine.Networking;

public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// PRODUCTDETAIL is also matched by substring in GetRequest's 423 branch, so a URL that starts
    /// with it is treated there as a product detail request.
    /// </summary>
    public static string PRODUCTDETAIL = "https://api.kidsvideo.example/api/v3/product/";
    public static string NETTEST = "https://api.kidsvideo.example";
    public static string SUBSCRIPTIONS = "https://api.kidsvideo.example/api/v3/user-active-subs/";
    public static string SELECTCHILD = "https://api.kidsvideo.example/get-token-user/";
    public static string LOGIN1 = "https://api.kidsvideo.example/mobile_login_step1/8";
    public static string LOGIN2 = "https://api.kidsvideo.example/mobile_login_step2/8";
    public static string GETCHILD = "https://api.kidsvideo.example/get-children-list";
    public static string POSTGIFT = "https://api.kidsvideo.example/voucher/get_voucher/";
    public static string PROFILE = "https://api.kidsvideo.example/profile";
    public static string AVATAR = "https://api.kidsvideo.example/user_avatars/";
    public static string HASPASSWORD = "https://api.kidsvideo.example/check-exist-password";
    public static string SAVEAGE = "https://api.kidsvideo.example/user/user_limit_age/";
    public static string CHECLPASS = "https://api.kidsvideo.example/check-password/";
    public static string STOREOPERATOR = "https://api.kidsvideo.example/store_operator/8/PC/";
    public static string LISTCATEGORY = "https://api.kidsvideo.example/listproducts/";
    public static string ALLCATEGORY= "https://api.kidsvideo.example//category/8/69";
    public static string FILMWATCH = "https://api.kidsvideo.example/logger/avfile_audit/av/";
    public static string FAVEPRODUCT= "https://api.kidsvideo.example/get_bookmark_products";
    public static string WATCHEDPRODUCT = "https://api.kidsvideo.example/user/watched_history";
    public static string COMMENTS = "https://api.kidsvideo.example/comment/";
    public static string DOWNLOAD = "https://api.kidsvideo.example/api/v3/download/";
    public static string GETHOMEROWS = "https://api.kidsvideo.example/api/v3/home/8/";
    public static string PRODUCTRELATED = "https://api.kidsvideo.example/related_products/";
    public static string UPDATEFAVEFILM = "https://api.kidsvideo.example/update_bookmark_product/";
    public static string DOWNLOADFINISH = "https://api.kidsvideo.example/finish_download/";
    public static string PRODUCTRR = "https://api.kidsvideo.example/related-response/";
    public static string ACTIVEUSER = "https://api.kidsvideo.example/user/update-activity/";
    public static string SEARCHRESPONSE = "https://api.kidsvideo.example/search-response/";
    public static string SEARCH = "https://api.kidsvideo.example/search/8";
    public static string CITYPROVINCES = "https://api.kidsvideo.example/provinces/";
    public static string LOCKPRODUCT = "https://api.kidsvideo.example/get_lock_product/";


    private void Start()
    {
        UtilityClass.ControlSavedFolderSize();
    }

    /// <summary>
    /// Set by the first Awake; later copies destroy themselves, so static helpers such as
    /// NetworkAvailable reach the surviving object once it has woken.
    /// </summary>
    public static NetworkManager instance;

    /// <summary>
    /// Shared by every text request method; it is read from the PlayerPrefs key token in Awake, and
    /// while it is empty no Authorization header is sent.
    /// </summary>
    public static String token;

    void Awake()
    {

        token = PlayerPrefs.GetString("token", "");
        UtilityClass.Log("the token " + (string.IsNullOrEmpty(token) ? "missing" : "loaded"));
        if (instance == null)
        {
            instance = this;
            // Keeps the manager alive across scene loads, so coroutines started on it are not cut
            // off by a scene change.
            DontDestroyOnLoad(gameObject);

        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
    }

	/// <summary>
	/// Returns at once; the callbacks run in a later frame, when the coroutine finishes.
	/// </summary>
	public void Get(string address, Action<string> onComplete, Action<string> onFaild)
	{
        StartCoroutine(GetRequest(address, onComplete, onFaild));
	}

	public void Post(string address, string json, Action<string> onComplete, Action<string> onFaild)
	{
        StartCoroutine(PostRequest(address, json, onComplete, onFaild));
	}

	public void Delete(string address, string json, Action<string> onComplete, Action<string> onFaild)
	{
		StartCoroutine(DeleteRequest(address, json, onComplete, onFaild));
	}

	/// <summary>
	/// Any 2xx reply from the API root counts as online; transport errors and other statuses reach
	/// onFaild, which may be omitted. Needs instance to be set.
	/// </summary>
	public static void NetworkAvailable(Action<string> onComplete, Action<string> onFaild = null)
	{
        instance.Get(NETTEST, (text) => {
            onComplete?.Invoke(text);

            
        }, (error) => {
            UtilityClass.Log("error"+error);
            onFaild?.Invoke(error);
            


        });
    }

    public System.Collections.IEnumerator GetRequest(string url, System.Action<string> onComplete, System.Action<string> onFaild, bool useCach = true)
    {
        var req = new UnityEngine.Networking.UnityWebRequest(url, "GET");

        System.Net.ServicePointManager.DefaultConnectionLimit = 200;
        req.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
        if (!string.IsNullOrEmpty(token))
        {
            // The scheme word token precedes the value; PostRequest and DeleteRequest send the
            // header in the same format.
            req.SetRequestHeader("Authorization", "token " + token);
        }

        yield return req.SendWebRequest();




        if (!req.isNetworkError)
        {
            int statusCode = (int)req.responseCode;
            // Integer division maps 200 to 299 to 2, so 204 counts as success while 302 or 404
            // fall through to the branches below.
            if (statusCode / 100 == 2)
            {
                if (onComplete != null)
                {

                    onComplete(req.downloadHandler.text);
                }

            }
            else if(statusCode==401)
            {
                    UtilityClass.Log("Token remove");
                    UtilityClass.Log(url);
                ScreenManager.instance.LoginProcess.LogOut();
                if (onFaild != null)
                {
                    onFaild(req.downloadHandler.text);
                }

                ScreenManager.instance.ShowLoginPopUp(true);
                ScreenManager.instance.HomeController.OnMoreCartoonsClicked();
                ScreenManager.instance.SetViewLogin(false);
            }
            else if (statusCode==429)
            {
                // Too many requests shows the download count popup and fails the call; nothing
                // else is reset.
                PopUpmanager.instance.downloadCountError.SetActive(true);
                if (onFaild != null)
                {
                    onFaild(req.downloadHandler.text);
                }

            }
            else if (statusCode == 451)
            {


                // 451 shows the restriction popup and then fails the call.
                PopUpmanager.instance.ApiRestrictedError.SetActive(true);
                if (onFaild != null)
                {
                    onFaild(req.downloadHandler.text);
                }
            }
            else if (statusCode == 423)
            {
                UtilityClass.Log(url);
                // A lock on a product detail request stores the detail id PageStack currently
                // holds as the locked one and shows the film lock popup; any other locked request
                // shows the daily limit popup and leaves the player page if it is open.
                if (url.Contains(NetworkManager.PRODUCTDETAIL)) {
                    ScreenManager.instance.LockdetailID = PageStack.instance.detailID;
                    PopUpmanager.instance.FilmErrorLock.SetActive(true);
                } 
                else {
                    
                    PopUpmanager.instance.DayLimitError.SetActive(true);
                    if(PageStack.instance.currentPage==PageName.PLAYFILM)
                    {
                        PageStack.instance.OnBackClicked();
                    }
                }
                if (onFaild != null) 
                {
                    onFaild(req.downloadHandler.text);
                }
            }
            else
            {
                UtilityClass.Log("network problem" + statusCode+ url);
                    // Unhandled statuses pass the body with a network problem prefix; the status
                    // code itself goes only to the log.
                    onFaild?.Invoke("network problem"+req.downloadHandler.text);
            }

        }
        else
        {
            // Transport failures such as DNS or connection errors give req.error instead of a
            // response body.
            if (onFaild != null) { 
                onFaild(req.error);
            }
        }

        req.Dispose();
    }

    /// <summary>
    /// Sends the JSON body with DELETE. Unlike GetRequest it checks no status code: any reply that
    /// arrives, including a 4xx or 5xx, goes to onComplete, and only transport errors reach
    /// onFaild.
    /// </summary>
    public System.Collections.IEnumerator DeleteRequest(string url, string jsonString, System.Action<string> onComplete, System.Action<string> onFaild, bool useCach = true)
    {
        // A null jsonString throws here, before any request is made.
        byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(jsonString);
        var req = new UnityEngine.Networking.UnityWebRequest(url, "DELETE");

        req.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(byteArray);
        req.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
        req.uploadHandler.contentType = "application/json";
        req.SetRequestHeader("Content-Type", "application/json");
        if (!string.IsNullOrEmpty(token))
        {
            req.SetRequestHeader("Authorization", "token " + token);
        }

        yield return req.SendWebRequest();
        if (!req.isNetworkError)
        {
            if (onComplete != null)
            {
                onComplete(req.downloadHandler.text);
            }
        }
        else 
        {
            if (onFaild != null)
            {
                onFaild(req.error);
            }
        }
        req.Dispose();
    }

    /// <summary>
    /// Same flow as DeleteRequest but with POST: the body is UTF-8 JSON, and onComplete receives
    /// the body of every non-transport reply whatever its status.
    /// </summary>
    public System.Collections.IEnumerator PostRequest(string url, string jsonString, System.Action<string> onComplete, System.Action<string> onFaild, bool useCach = true)
    {
        byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(jsonString);
        var req = new UnityEngine.Networking.UnityWebRequest(url, "POST");
        req.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(byteArray);

        req.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
        req.uploadHandler.contentType = "application/json";
        req.SetRequestHeader("Content-Type", "application/json");
        if (!string.IsNullOrEmpty(token))
        {
            req.SetRequestHeader("Authorization", "token " + token);
        }

        yield return req.SendWebRequest();
        if (!req.isNetworkError)
        {
            if (onComplete != null)
            {
                
                onComplete(req.downloadHandler.text);
            }
        }
        else
        {
            if (onFaild != null) {
                onFaild(req.error);
            }
        }
        
        req.Dispose();
    }

    /// <summary>
    /// Cache first: when the derived file path exists, the bytes are read from disk and onComplete
    /// runs synchronously, before GetFile returns; otherwise the download runs as a coroutine and
    /// fills the cache.
    /// </summary>
    public void GetFile (string url, Action<byte[]> onComplete, Action<string> onFaild) {

        string path = UtilityClass.GetFilePath(url);
        if (File.Exists(path))
        {
            byte[] file=UtilityClass.LoadFile (path);
            onComplete(file);
            
        }
        else
        {
            StartCoroutine(GetFileRequest(url, onComplete, onFaild));


        }

	}


	/// <summary>
	/// Skips the disk cache lookup and always downloads, but the download still writes the cache;
	/// the id is passed through to onComplete so a caller can match replies to requests issued in
	/// parallel.
	/// </summary>
	public void GetFileByID (string url,string id, Action<byte[],string> onComplete, Action<string> onFaild)
	{

		StartCoroutine(GetFileRequest(url, (file)=> { onComplete(file,id); }, onFaild));

	}


	/// <summary>
	/// Downloads without the Authorization header, unlike the text requests.
	/// </summary>
	public System.Collections.IEnumerator GetFileRequest(string url, System.Action<byte[]> onComplete, System.Action<string> onFaild)
	{
		var req = new UnityEngine.Networking.UnityWebRequest(url, "GET");
		req.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();

		yield return req.SendWebRequest();
        
		// A reply of any status is passed on, but only a successful one is written to the cache
		// path. Only transport errors go to onFaild.
		if (!req.isNetworkError)
		{
            // onComplete is called without a null check, so callers of GetFile and GetFileByID
            // must pass one.
            onComplete(req.downloadHandler.data);
            var path = UtilityClass.GetFilePath(url);
            if (!req.isHttpError)
                saveImage(path, req.downloadHandler.data);
        }
		else
		{
			if (onFaild != null)
			{
				onFaild(req.error);
			}           
		}

		req.Dispose();
	}

	/// <summary>
	/// Fire and forget: the only result is the file at pathToSaveImage, and failures are only
	/// logged.
	/// </summary>
	public void downloadImage(string url,string pathToSaveImage) => StartCoroutine(_downloadImage(url,pathToSaveImage));

	private System.Collections.IEnumerator _downloadImage(string url,string savePath)
	{
		using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url))
		{
			yield return uwr.SendWebRequest();

			if (uwr.isNetworkError || uwr.isHttpError)
				Debug.LogError(uwr.error);
			else
			{
                UtilityClass.Log(url + "Success");
				// The texture request decodes the image into a Texture object that is not needed;
				// destroying it frees that memory, and the raw bytes are saved instead.
				Destroy(DownloadHandlerTexture.GetContent (uwr));
				byte[] imageBytes = uwr.downloadHandler.data;
               
				saveImage(savePath, imageBytes);

			}
		}
	}

	/// <summary>
	/// Creates the missing parent directory first, since WriteAllBytes does not; a failed write is
	/// logged as a warning and not thrown, so callers cannot detect it.
	/// </summary>
	private void saveImage(string path,byte[] imageBytes) 
    {
        
        
		if (!Directory.Exists(Path.GetDirectoryName(path)))
			Directory.CreateDirectory(Path.GetDirectoryName(path));
		
			try
				{
				File.WriteAllBytes(path, imageBytes);
				}
			catch (Exception e)
			{
				Debug.LogWarning("Failed To Save Data to: " + path.Replace("/", "\\"));
				Debug.LogWarning("Error: " + e.Message);
			}
		 
	}


}
