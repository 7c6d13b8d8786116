/*
 * Builds one row of film cards from a JSON array, choosing the card prefab and the row container
 * by a numeric mode, and keeps every card it creates in a private list. setData, set2Ddata and
 * setBanner add cards without removing earlier ones. removeFilms is the path that releases their
 * images and destroys them, so a caller should clear the row before refilling it. Modes 3, 4 and 5
 * each use their own container, mode 4 and the banner show a single card that does not scroll,
 * with the title and sidebars hidden, and any other mode destroys the whole row.
 */
using System.Collections.Generic;
using RTLTMPro;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CartoonRow : MonoBehaviour
{
    /// <summary>
    /// Holds every card created by the set methods; removeFilms walks this list to release and
    /// destroy them.
    /// </summary>
    private List<CartoonPrefab> films = new List<CartoonPrefab>();
    public RTLTextMeshPro title;

    public GameObject filmPrefab1;
    public GameObject filmPrefab5;

    public GameObject filmPrefab3;
    public GameObject filmPrefab4;

    public List<GameObject> sidebar;

    public Transform filmRow3;
    public Transform filmRow5;
    public Transform filmRow4;

    public ScrollRect scrollRect;

    public CartoonPrefab SearchfilmPrefab;

    // Start is called before the first frame update
    private void Start()
    {
        // The template objects are switched off when present; the null checks let a row be set up
        // without either template.
        if (filmPrefab3 != null)
            filmPrefab3.SetActive(false);
        if (filmPrefab5 != null)
            filmPrefab5.SetActive(false);
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void removeFilms()
    {
        foreach (var film in films)
        {
            // Images are released before each object is destroyed, and the Clear afterwards keeps
            // later calls from touching destroyed cards.
            film.UnSetImage();
            Destroy(film.gameObject);
        }
        films.Clear();
    }

    /// <summary>
    /// Adds one search-style card per non-null entry, walking from the last index down to offset,
    /// each parented straight to this row and drawn as mode 3; with 10 entries and offset 4,
    /// indices 9 down to 4 give six cards, each recording its index in counter.
    /// </summary>
    public void set2Ddata(int offset, int mode, JSONNode json, PageName pageName, string bgimage = "")
    {
        var Count = json.Count;
        UtilityClass.Log(json.ToString());

        for (var i = Count - 1; i >= offset; i--)
        {
            if (json[i] == null) continue;
            var newFilm = Instantiate(SearchfilmPrefab, transform);
            newFilm.setHomeFilm(json[i], 3, "");
            newFilm.pageName = pageName;
            newFilm.counter = i;
            films.Add(newFilm);
        }
    }

    public void setData(string name, int mode, JSONNode json, string bgimage = "")
    {
        title.text = name;
        // Entries are visited from last to first, so the cards sit in the container in the reverse
        // of the JSON order.
        for (var i = json.Count - 1; i >= 0; i--)
            if (json[i] != null)
            {
                CartoonPrefab newFilm = null;
                if (mode == 5)
                {
                    filmRow5.gameObject.SetActive(true);
                    newFilm = Instantiate(filmPrefab5, filmRow5).GetComponent<CartoonPrefab>();
                }
                else if (mode == 3)
                {
                    filmRow3.gameObject.SetActive(true);
                    // Mode 3 also pins its container to y = -10 while keeping its x.
                    filmRow3.localPosition = new Vector3(filmRow3.localPosition.x, -10, 0);
                    newFilm = Instantiate(filmPrefab3, filmRow3).GetComponent<CartoonPrefab>();
                }
                else if (mode == 4)
                {
                    filmRow4.gameObject.SetActive(true);
                    newFilm = Instantiate(filmPrefab4, filmRow4).GetComponent<CartoonPrefab>();
                    // Mode 4 shows one card: horizontal scrolling is turned off, the title and
                    // sidebars are hidden, and the loop stops after the first non-null entry.
                    scrollRect.horizontal = false;
                    hideBars();
                }
                else
                {
                    // mode is the same for every entry, so an unknown mode is met on the first
                    // non-null entry before any card exists; the row destroys itself (Unity
                    // removes it at the end of the frame) and returns.
                    Destroy(gameObject);
                    UtilityClass.Log(name + "row" + mode + " " + (mode == 5));
                    return;
                }

                newFilm.setHomeFilm(json[i], mode, bgimage);
                films.Add(newFilm);
                if (mode == 4) break;
            }
    }

    /// <summary>
    /// Shows a single banner card from filmPrefab1 in the mode 4 container, with scrolling and
    /// header hidden as in mode 4; cards added earlier are kept.
    /// </summary>
    public void setBanner(JSONNode json)
    {
        CartoonPrefab newFilm = null;
        filmRow4.gameObject.SetActive(true);
        newFilm = Instantiate(filmPrefab1, filmRow4).GetComponent<CartoonPrefab>();
        scrollRect.horizontal = false;
        newFilm.bannerSetUp(json);
        films.Add(newFilm);
        hideBars();
    }

    /// <summary>
    /// Needs at least two entries in sidebar.
    /// </summary>
    public void hideBars()
    {
        title.text = "";
        sidebar[0].SetActive(false);
        sidebar[1].SetActive(false);
    }
}
