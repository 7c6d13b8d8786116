/*
 * Fills a panel with film entries from two sources. Downloaded films have their ids in the
 * Downloaded PlayerPrefs string and their details in <id>.json files in persistentDataPath, and
 * built-in films come from JSON in Resources. Several PlayerPrefs keys hold space-separated id
 * lists that these methods append to, split and rewrite. Start and Refresh build both sets and
 * then show notfound or ShowMoreFilm depending on whether any entry exists. removeFilm asks for
 * confirmation, removes the film's id and saved file ids, deletes its media files and rebuilds
 * this list and the home page's downloaded list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class builtInFilmsControl : MonoBehaviour
{
    public CartoonPrefab filmPrefab;
    public Transform filmPanel;
    public answerBox answerBoxPref;

    /// <summary>
    /// Counts built-in entries made visible under a positive ShowCount. Refresh resets it and
    /// isDisplayed advances it.
    /// </summary>
    private int Count;
    /// <summary>
    /// Zero or negative means no limit. A positive value caps both the downloaded ids read and the
    /// built-in entries made visible.
    /// </summary>
    public int ShowCount = -1;
    public GameObject notfound;
    public GameObject ShowMoreFilm;

    public PageName pageName = PageName.NULLPAGE;

    /// <summary>
    /// Parsed template films, looked up by id when built-in entries are made. Refresh does not
    /// clear this list, so each refresh appends another parsed set and Find keeps returning the
    /// first match.
    /// </summary>
    private List<CartoonPrefab> BuiltInOnlyfilmList = new List<CartoonPrefab>();
    private List<CartoonPrefab> filmList = new List<CartoonPrefab>();
    // Start is called before the first frame update
    void Start()
    {
        // Downloaded films are instantiated first, so they come before built-in ones under
        // filmPanel.
        LoadDownloadedCartoons();

        LoadBICartoons();
        NoFilmHandle();

    }
    public void Refresh()
    {
        Count = 0;
        foreach (CartoonPrefab cartoon in filmList)
        {
            cartoon.UnSetImage(0);
            Destroy(cartoon.gameObject);
        }
        filmList = new List<CartoonPrefab>();

        ScreenManager.instance.ForgetExtraData();
        LoadDownloadedCartoons();
        LoadBICartoons();

        NoFilmHandle();
    }
        // Update is called once per frame
        void Update()
    {

    }

    public void NoFilmHandle()
    {
        if (notfound != null)
        {
            if (filmList.Count == 0)
            {
                notfound.SetActive(true);
                if (ShowMoreFilm != null)
                {
                    ShowMoreFilm.SetActive(false);
                }
            }
            else
            {
                notfound.SetActive(false);
                if (ShowMoreFilm != null)
                {
                    ShowMoreFilm.SetActive(true);
                }
            }
        }
    }
    public void OnFilmPlay(CartoonPrefab film)
    {
        PageStack.instance.OnPlay(film);
    }

    /// <summary>
    /// Reads the films array from a Resources TextAsset. With AddToBI, each film's id is appended
    /// to the BuiltIn key, and its avFileid both to the key named by its id and to openFilms. Each
    /// is added only if the string doesn't already contain it, and Contains is a substring test, so
    /// an id such as 12 counts as present when 123 is listed.
    /// </summary>
    public void ReadFilmsfromFile(string file, bool AddToBI)
    {
        TextAsset textAsset = Resources.Load<TextAsset>(file);
        if (textAsset != null)
        {
            JSONNode jsonNode = JSON.Parse(textAsset.text);
            jsonNode = jsonNode["films"];
            int n = jsonNode.Count;
            for (int i = 0; i < n; i++)
            {
                if (jsonNode[i] != null)
                {
                    CartoonPrefab film = new CartoonPrefab();
                    film.ConstructfromFile(jsonNode[i], 1);
                    if (AddToBI)
                    {
                        string BICartoons = PlayerPrefs.GetString("BuiltIn", "");
                        if (!BICartoons.Contains(film.id))
                        {
                            PlayerPrefs.SetString("BuiltIn", BICartoons + " " + film.id);
                        }
                        string savedFiles = PlayerPrefs.GetString(film.id, "");
                        if (!savedFiles.Contains(film.avFileid))
                        {
                            PlayerPrefs.SetString(film.id, savedFiles + " " + film.avFileid);
                        }
                        string OpenFilms = PlayerPrefs.GetString("openFilms", "");
                        if (!OpenFilms.Contains(film.avFileid))
                        {
                            PlayerPrefs.SetString("openFilms", OpenFilms + " " + film.avFileid);
                        }

                    }
                    BuiltInOnlyfilmList.Add(film);
                }

            }
        }
        else
        {
            UtilityClass.Log("Error: resource not found" + file);
        }

    }
    public void LoadBICartoons()
    {
        ReadFilmsfromFile("films", AddToBI: true);
        ReadFilmsfromFile("filmComplete", AddToBI: false);


        // The BuiltIn string decides which built-in entries are created, for example " 5 9" trims
        // and splits to 5 and 9.
        string all = PlayerPrefs.GetString("BuiltIn", "");
        string[] curfilms = { };
        if (all.Length > 0)
        {
            all = all.Trim();
            curfilms = all.Split(' ');
        }
        foreach (string film in curfilms)
        {
            UtilityClass.Log("LoadBICartoons " + film);
            CartoonPrefab builtInFilm = BuiltInOnlyfilmList.Find(x => x.id == film);
            CartoonPrefab newFilm = Instantiate(filmPrefab, filmPanel);
            newFilm.CopyFilm(builtInFilm);

            // Check the persistent data folder for the file first.
            byte[] file = LoadFile(film);
            if (file == null)
            {

                // If the file was not found, load the image from the Resources folder.
                Sprite loadedImage = Resources.Load<Sprite>(film);
                if (loadedImage != null)
                {
                    newFilm.image.GetComponent<Image>().sprite = loadedImage;
                }
                else
                {
                    UtilityClass.Log("Error: sprite not found" + film);
                }
            }
            else
            {
                newFilm.SetImage(file);
            }


            // With ShowCount 3, the first three built-in entries are active and the rest are
            // created but hidden, yet all of them go into filmList.
            newFilm.gameObject.SetActive(isDisplayed());
            filmList.Add(newFilm);
        }
    }
    public void LoadDownloadedCartoons()
    {
        // Downloaded holds space-separated ids. " 17  3 42 " trims and splits to 17, an empty
        // piece, 3 and 42, and the length check below keeps only 17 and 42.
        string all = PlayerPrefs.GetString("Downloaded", "");
        List<string> DownloadedList = new List<string>();

        string[] curfilms = { };
        if (all.Length > 0)
        {
            all = all.Trim();
            curfilms = all.Split(' ');
        }

        for (int i = 0; i < curfilms.Length; i++)
        {
            if (curfilms[i].Length > 1)
                DownloadedList.Add(curfilms[i]);
        }
        curfilms = DownloadedList.ToArray();
        string BIFilms = PlayerPrefs.GetString("BuiltIn", "");

        int min = curfilms.Length;
        if (ShowCount > 0)
        {
            // The loop walks from index min-1 down to 0, so with ShowCount 2 and five ids only the
            // ids at index 1 and then index 0 are read.
            min = (curfilms.Length > ShowCount) ? ShowCount : curfilms.Length;
        }
        for (int i = min - 1; i >= 0; i--)
        {
            string film = curfilms[i];
            // Ids found in the BuiltIn string are left to LoadBICartoons; this check is a
            // substring test on the whole string.
            if (!BIFilms.Contains(film))
            {
                if (File.Exists(Path.Combine(Application.persistentDataPath, film + ".json")))//check the file is in the folder
                {

                    using (StreamReader r = new StreamReader(Path.Combine(Application.persistentDataPath, film + ".json")))
                    {
                        // Each line of the file is parsed as its own JSON object and yields one
                        // entry, and all of these entries get the same id.
                        while (!r.EndOfStream)
                        {
                            JSONNode item = JSONNode.Parse(r.ReadLine());

                            CartoonPrefab newFilm = Instantiate(filmPrefab, filmPanel);
                            string url = item["avatar"]["hdpi"];
                            // The cover comes from the avatar hdpi URL. If that request fails, the
                            // local logo PNG is used, and LoadFile returns null when none exists.
                            NetworkManager.instance.GetFile(url, (file) =>
                            {
                                newFilm.SetImage(file);
                            }, (err) =>
                            {
                                byte[] file = LoadFile(film);
                                newFilm.SetImage(file);
                            });
                            newFilm.ConstructfromFile(item, 2);
                            newFilm.id = film;
                            newFilm.pageName = pageName;
                            newFilm.setCloseEnable();
                            newFilm.gameObject.SetActive(true);
                            filmList.Add(newFilm);
                        }
                        r.Close();
                    }
                }

            }
        }
    }

    /// <summary>
    /// Each true result under a positive ShowCount increments Count, so calling this uses up a
    /// display slot.
    /// </summary>
    public bool isDisplayed()
    {
        if (ShowCount > 0)
        {
            if (Count < ShowCount)
            {
                Count++;
                return true;
            }
            else return false;
        }
        else return true;
    }

    /// <summary>
    /// Reads persistentDataPath/data/logo/&lt;id&gt;.png, or data/feature/&lt;id&gt;.png when
    /// isLogo is false, and returns null if the file is missing.
    /// </summary>
    public byte[] LoadFile(string filmID, bool isLogo = true)
    {
        string folderPath = Path.Combine(Application.persistentDataPath, "data");
        if (isLogo)
            folderPath = Path.Combine(folderPath, "logo");
        else
            folderPath = Path.Combine(folderPath, "feature");
        string filePath = Path.Combine(folderPath, filmID + ".png");
        byte[] loadedData = null;
        if (File.Exists(filePath))
        {
            loadedData = File.ReadAllBytes(filePath);           
        }
        return loadedData;


    }

    public void removeFilm(CartoonPrefab film)
	{
        answerBox answer = Instantiate(answerBoxPref, PopUpmanager.instance.transform);
        string question = "آیا از حذف این کارتون از " + '"' + "دانلود شده ها" + '"' + " اطمینان دارید؟";
        // The first callback removes the film and the second one only closes the popup.
        answer.ShowPopUpQuestion(question, (str) =>
        {
            string downloaded = PlayerPrefs.GetString("Downloaded", "");
            string savedFiles = "";
            if (downloaded.Contains(film.id))
            {
                UtilityClass.Log(downloaded);
                // Only the whole id is removed, not the same digits inside other ids.
                string afterDeleting = (" " + downloaded + " ").Replace(" " + film.id + " ", " ");
                // The padding spaces stay in the stored string, and readers trim it and drop
                // pieces of one character or less, so the padding does not create entries.
                PlayerPrefs.SetString("Downloaded", afterDeleting);
                savedFiles = PlayerPrefs.GetString(film.id, "");
            }
            // If the film was not in the Downloaded list, savedFiles stays empty and no file is
            // deleted.
            if (!savedFiles.IsNullOrEmpty())
            {
                UtilityClass.Log(savedFiles);
                PlayerPrefs.SetString(film.id, "");
            }
            // savedFiles holds the space-separated avFileids recorded for this film. Each one
            // longer than one character has its q-prefixed key cleared and its media file deleted.
            // An empty string splits into one empty piece, so nothing is deleted.
            string[] fileIds = savedFiles.Split(' ');
            foreach (string fileId in fileIds)
            {
                if (fileId.Length > 1)
                {

                    // avFileid is overwritten on the shared film object so that DeleteFile builds
                    // the path for each file id in turn.
                    film.avFileid = fileId;
					PlayerPrefs.SetString("q"+ film.avFileid, "");
                    DeleteFile(film);
                }
            }
            // This list and HomeController's DownloadedFilmCtrl are both rebuilt so that neither
            // keeps showing the removed film.
            Refresh();
            ScreenManager.instance.HomeController.DownloadedFilmCtrl.Refresh();
            answer.simpleNo();
        }, (en) =>
        {
            answer.simpleNo();
        });
    }

    void DeleteFile(CartoonPrefab cartoon)
    {
        //Deleting original mp4 file
        String path = ScreenManager.instance.CartoonDirectory + "/";
        // The path is CartoonDirectory/<avFileid>.mp4 for MP4 films and .mp3 for any other type,
        // and a missing file is only logged.
        if (cartoon.fileType == FileType.MP4)
        {

            path += cartoon.avFileid + ".mp4";
        }
        else
        {
            path += cartoon.avFileid + ".mp3";
        }

        if (File.Exists(path) == false)
        {
            UtilityClass.Log("no " + path + " file exists");
            return;
        }
        else
        {
            UtilityClass.Log(path + " file exists, deleting...");
            File.Delete(path);

        }
    }
}
