/*
 * Fills a grid of film cards either from a product collection fetched by the current detail ID or
 * from the locked-products list, using the shared NetworkManager, PageStack and ScreenManager
 * singletons. Both show methods first call refresh, which destroys the old cards and clears extra
 * screen data, then send a request and pass the parsed array to SetData. When a request fails, the
 * shared error popup is shown and the page stack goes back.
 */
using System.Collections.Generic;
using SimpleJSON;
using UPersian.Components;
using UnityEngine;

public class Collection : MonoBehaviour
{
    public GameObject nullFilmLock;
    public List<CartoonPrefab> films = new List<CartoonPrefab>();
    public RtlText title;
    public CartoonPrefab filmPrefab;

    // Start is called before the first frame update
    private void Start()
    {
    }

    private void OnEnable()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// Releases each card's image and destroys it, then starts a fresh list; the placeholder shown
    /// for an empty lock list is hidden again.
    /// </summary>
    public void refresh()
    {
        foreach (var film in films)
        {
            film.UnSetImage();
            Destroy(film.gameObject);
        }

        films = new List<CartoonPrefab>();
        if (nullFilmLock != null) nullFilmLock.SetActive(false);
        ScreenManager.instance.ForgetExtraData();
    }

    public void showCollection()
    {
        refresh();
        var id = PageStack.instance.detailID;

        // The URL is built before the check, but no request is sent when detailID is null, and the
        // grid stays empty.
        var url = NetworkManager.PRODUCTDETAIL + PageStack.instance.detailID;
        if (id != null)
            NetworkManager.instance.Get(url,
                delegate(string text)
                {
                    ScreenManager.instance.ShowWaitPage(false);
                    var json = JSON.Parse(text);

                    title.text = json["name"];
                    // The response is an object whose name becomes the title and whose products
                    // array supplies the cards.
                    json = json["products"];
                    SetData(json);
                }, delegate(string error)
                {
                    UtilityClass.Log(error);
                    PopUpmanager.instance.AllError.gameObject.SetActive(true);
                    PageStack.instance.OnBackClicked();
                });
    }

    public void showLockFilm()
    {
        refresh();
        var id = PageStack.instance.detailID;
        // The lock list URL does not contain the ID; the ID only decides whether the request is
        // made.
        var url = NetworkManager.LOCKPRODUCT;

        if (id != null)
            NetworkManager.instance.Get(url,
                delegate(string text)
                {
                    var json = JSON.Parse(text);
                    // An empty array shows the placeholder in place of cards.
                    if (json.Count == 0) nullFilmLock.SetActive(true);
                    SetData(json, PageName.LockPanel);
                    ScreenManager.instance.ShowWaitPage(false);
                }, delegate(string error)
                {
                    UtilityClass.Log(error);
                    PopUpmanager.instance.AllError.gameObject.SetActive(true);
                    PageStack.instance.OnBackClicked();
                });
    }

    /// <summary>
    /// Creates cards in JSON order, skipping null entries; each gets the page name first and its
    /// close control enabled before setHomeFilm draws it in mode 3.
    /// </summary>
    public void SetData(JSONNode json, PageName pageName = PageName.NULLPAGE)
    {
        var count = json.Count;
        for (var i = 0; i < count; i++)
        {
            if (json[i] == null) continue;
            var newFilm = Instantiate(filmPrefab, transform);
            newFilm.pageName = pageName;
            newFilm.setCloseEnable();
            newFilm.setHomeFilm(json[i], 3);
            films.Add(newFilm);
        }
    }
}
