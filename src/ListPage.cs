/*
 * Shows a grid of cartoons, five cards per horizontal row, for a category, the favourites list or
 * the watched list. show builds the category buttons through getAllCategories, which clicks the
 * matching button or calls changeCategory. changeCategory and more both call ShowCategory, and
 * every list request ends in SetData2. offset is the shared paging state: more raises it by 20,
 * SetData2 builds only items from offset onward, and refresh resets it while destroying every
 * built row and card.
 */
using GameAnalyticsSDK;
using RTLTMPro;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class ListPage : MonoBehaviour
{
    public RTLTextMeshPro title;
    public TMP_InputField2 input;
    public CartoonPrefab filmPrefab;
    public List<CartoonPrefab> films = new List<CartoonPrefab>();
    public List<GameObject> filmRows = new List<GameObject>();

    public List<MenuButton> menu = new List<MenuButton>();
    public GameObject Hlayout;
    public GameObject listNameHlayout;
    public GameObject Vlayout;
    public GameObject button;
    public GameObject Null;
    public GameObject listNamePref;
    public CategoryListNamePref namePref;
    public Scrollbar scrollBar;

    /// <summary>
    /// Index of the first item SetData2 builds. It is always a multiple of 20, since only refresh
    /// (to 0) and more (by 20) change it.
    /// </summary>
    private int offset;
    /// <summary>
    /// Category id that getAllCategories selects after building its buttons. "" and "69" both pick
    /// the entry added last.
    /// </summary>
    public string selectedCategory = "";
    public CartoonRow horizontalLayout;
    public GameObject noInternet;

    void Start()
    {
        menu = new List<MenuButton>();
    }

    void OnEnable()
    {
        // Scrolls back to the top each time the page is enabled.
        scrollBar.value = 1;
    }

    public void refresh(bool refreshCategoryList = true)
    {
        offset = 0;
        foreach (GameObject row in filmRows)
        {
            Destroy(row.gameObject);
        }
        foreach (CartoonPrefab film in films)
        {
            film.UnSetImage();
            Destroy(film.gameObject);
        }
        // Passing false, as changeCategory does, keeps the category bar while the list below is
        // rebuilt.
        if (refreshCategoryList)
        {
            foreach (MenuButton b in menu)
            {
                Destroy(b.gameObject);
            }
            menu = new List<MenuButton>();
        }
        films = new List<CartoonPrefab>();
        filmRows = new List<GameObject>();
        Null.SetActive(false);
        button.SetActive(true);
        noInternet.SetActive(false);
        ScreenManager.instance.ForgetExtraData();
       
        // When the menu was just cleared this loop does nothing. With refreshCategoryList false it
        // calls onOtherButtonClicked on each kept button.
        for (int i = 0; i < menu.Count; i++)
        {
            menu[i].onOtherButtonClicked();
        }
    }

    public void show(bool _new)
    {
        // With _new false the current content stays and only the wait page closes.
        if (_new)
        { 
            refresh();
            ScreenManager.instance.ShowWaitPage(true);
            NetworkManager.NetworkAvailable((success) =>
            {
                getAllCategories();
            },
           (err) =>
           {
               ScreenManager.instance.ShowWaitPage(false);
               noInternet.SetActive(true);
               Null.SetActive(false);
               button.SetActive(false);
           });
        }
        else
            ScreenManager.instance.ShowWaitPage(false);
    }

    public void changeCategory(string id)
    {

            ScreenManager.instance.ShowWaitPage(true);
            // ShowCategory reads the category id from ScreenManager.ListName, so it must be set
            // before the call.
            ScreenManager.instance.ListName = id;
            refresh(false);
            ShowCategory();
        
    }

    public void getAllCategories()
    {
        string add = NetworkManager.ALLCATEGORY;
        NetworkManager.instance.Get(add, (text) =>
        {
            JSONNode json = JSONNode.Parse(text);
            UtilityClass.Log(add);
            int count = json.Count;
            int clicked = 0;
            CategoryListNamePref pref;
            // Buttons are created from the last category to the first, and then the extra entry
            // with id "69" is added after them.
            for (int i = count - 1; i >= 0; i--)
            {
                if (json[i] != null)
                {
                    pref = Instantiate(namePref, listNameHlayout.transform);
                    pref.id = json[i]["id"];
                    pref.faName.text = json[i]["title"];
                    pref.gameObject.SetActive(true);
                    // A match with the saved selection invokes the button's click handlers and
                    // selects it, and clicked records that a match happened.
                    if (pref.id == selectedCategory)
                    {
                        var categoryButton = pref.GetComponent<Button>();
                        categoryButton.onClick.Invoke();
                        categoryButton.Select();
                        clicked++;
                    }
                }
            }
            pref = Instantiate(namePref, listNameHlayout.transform);
            pref.id = "69";
            pref.faName.text = "همه";
            pref.gameObject.SetActive(true);
            // An empty selection also lands here, and returning skips the fallback below.
            if (selectedCategory == "69" || selectedCategory == "")
            {
                var categoryButton = pref.GetComponent<Button>();
                categoryButton.onClick.Invoke();
                categoryButton.Select();
                clicked++;
                return;
            }
              // No button matched, so the saved category is loaded directly.
              if (clicked == 0)
            {            
                changeCategory(selectedCategory);
            }
        }, (error) =>
        {
            UtilityClass.Log(error);
            ScreenManager.instance.ShowWaitPage(false);
            noInternet.SetActive(true);
            button.SetActive(false);
        });
    }

    public void ShowCategory(int limit = 20)
    {
        string id = ScreenManager.instance.ListName;
        // Every request starts at the first item and only its limit grows, so SetData2 starts at
        // offset to skip what is already built.
        string add = NetworkManager.LISTCATEGORY + id + "?limit=" + limit;
        NetworkManager.instance.Get(add, (text) =>
        {
            ScreenManager.instance.ShowWaitPage(false);
            JSONNode json = JSONNode.Parse(text);
            UtilityClass.Log(add);
            SetData2(json);
        }, (error) =>
        {
            UtilityClass.Log(error);
            ScreenManager.instance.ShowWaitPage(false);
            noInternet.SetActive(true);
        });
    }

    public void more()
    {
        ScreenManager.instance.ShowWaitPage(true);
        // Example: offset goes from 0 to 20 and 40 items are requested. SetData2 builds items 20
        // to 39. If only 33 come back it builds 20 to 32 and hides the button, since 20 + 20 > 33.
        offset += 20;
        ShowCategory(offset + 20);
    }

    public void ShowList(int limit = 20)
    {
        refresh();
        // Favourites load in one request. The more button is hidden first, and SetData2 only ever
        // hides it, so it stays hidden.
        button.SetActive(false);
        ScreenManager.instance.ShowWaitPage(true);

        NetworkManager.NetworkAvailable((success) =>
        {
            string add = NetworkManager.FAVEPRODUCT;
            NetworkManager.instance.Get(add, (text) =>
            {
                ScreenManager.instance.ShowWaitPage(false);
                JSONNode json = JSONNode.Parse(text);
                UtilityClass.Log(add);
                SetData2(json);
            }, (error) =>
            {
                UtilityClass.Log(error);
                ScreenManager.instance.ShowWaitPage(false);
                noInternet.SetActive(true);
            });
        },
        (err) =>
        {
            ScreenManager.instance.ShowWaitPage(false);
            noInternet.SetActive(true);
            Null.SetActive(false);
            button.SetActive(false);
        });  
    }

    public void ShowWatchedFilms()
    {
        refresh();
        button.SetActive(false);
        ScreenManager.instance.ShowWaitPage(true);

        NetworkManager.NetworkAvailable((success) =>
        {
            // Up to 200 watched items are requested at once, and the list is read from results.
            string add = NetworkManager.WATCHEDPRODUCT + "/?limit=200&offset=0";
            NetworkManager.instance.Get(add, (text) =>
            {
                ScreenManager.instance.ShowWaitPage(false);
                JSONNode json = JSONNode.Parse(text);
                UtilityClass.Log(text);
                SetData2(json["results"]);
            }, (error) =>
            {
                UtilityClass.Log(error);
                ScreenManager.instance.ShowWaitPage(false);
                noInternet.SetActive(true);
            });
        },
       (err) =>
       {
           ScreenManager.instance.ShowWaitPage(false);
           noInternet.SetActive(true);
           Null.SetActive(false);
           button.SetActive(false);
       });
    }

    /// <summary>
    /// Builds cards from index offset to the end of json. An empty json shows the Null panel and
    /// hides the more button.
    /// </summary>
    public void SetData2(JSONNode json)
    {
        int count = json.Count;
        GameObject row = null;
        if (count == 0)
        {
            Null.SetActive(true);
            button.SetActive(false);
        }
        else
        {
            if (offset < count)
            {
                for (int i = offset; i < count; i++)
                {
                    if (json[i] != null)
                    {
                        // A new horizontal row starts at each index divisible by 5, so a row holds
                        // up to five cards. Because offset is a multiple of 20, the first index
                        // built starts a row.
                        if (i % 5 == 0)
                        {
                            row = Instantiate(Hlayout, Vlayout.transform);
                            row.SetActive(true);
                            filmRows.Add(row);
                        }
                        CartoonPrefab film = Instantiate(filmPrefab, row.transform);
                        film.setHomeFilm(json[i], 3, "");
                        films.Add(film);
                    }
                }
                // Moves the more button to the end of its parent's children, after any rows added
                // there.
                button.transform.SetAsLastSibling();
            }
            // A reply shorter than offset + 20 has no further items, so the more button is hidden.
            if (offset + 20 > count)
            {
                button.SetActive(false);
            }
        }
    }
}
