/*
 * Builds the home screen's cartoon rows page by page from a home-rows endpoint, asking for five
 * rows per page. OnMoreCartoonsClicked runs from Start and again after login or logout. It checks
 * the network, resolves the age limit through findAgeLimit and then calls getAllRows. Scrolling
 * near the bottom calls scrollbarCallBack to load the next page. The page number n, the age limit
 * string and the getRowComplete flag are shared across these calls. refresh resets the paging
 * state and destroys the tracked rows, so the next OnMoreCartoonsClicked starts again at page 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameAnalyticsSDK;
using SimpleJSON;
using RTLTMPro;
using TMPro;
using UnityEngine.SceneManagement;

public class HomeRowControl : MonoBehaviour
{
    public List<GameObject> rows;
    public GameObject MoreCartoonsPanel;
    public GameObject MoreCartoonsButton;
    public GameObject MoreCartoonsSorry;
    public GameObject MoreCartoonsLoading;
    public CartoonRow rowPrefab;
    public CartoonRow temp;
    public List<CartoonRow> filmRows = new List<CartoonRow>();
    public GameObject parent;
    /// <summary>
    /// Age limit sent as limit_age. "0" means it is not resolved yet, so scrollbarCallBack fetches
    /// it first. findAgeLimit overwrites it and refresh leaves it as it is.
    /// </summary>
    public string limit = "0";
    /// <summary>
    /// Next page to request. It starts at 1, rises after each getAllRows call and drops back by one
    /// when that request fails.
    /// </summary>
    int n = 1;
    public Scrollbar scrollBar;
    public float lastValue;

    public Transform indieParentTransform;

    /// <summary>
    /// Set only once OnMoreCartoonsClicked has issued the first page and cleared by refresh, so
    /// scrolling cannot load pages before an initial load.
    /// </summary>
    private bool showMoreFilm = false;
    private int isWaitingCounter;
    public builtInFilmsControl DownloadedFilmCtrl;

    /// <summary>
    /// Cleared when a page request starts and set once its listing has been turned into rows, which
    /// blocks a second scroll-triggered request while one is pending.
    /// </summary>
    public bool getRowComplete = false;

    void Start()
    {
        OnMoreCartoonsClicked();
    }

    public void scrollbarCallBack()
    {
        // Loads the next page only when the scrollbar is under 0.2, paging has started and no page
        // request is pending.
        if (scrollBar.value < .2f && showMoreFilm && getRowComplete)
        {
            MoreCartoonsSorry.SetActive(false);
            MoreCartoonsLoading.SetActive(true);
            MoreCartoonsPanel.SetActive(true);
            MoreCartoonsPanel.transform.SetAsLastSibling();
            getRowComplete = false;
            // With no age limit yet, it is resolved before the URL is built.
            if (limit == "0")
            {
                findAgeLimit((l) =>
                {
                    getAllRows(n, 5);
                    n++;
                });
            }
            else
            {
                getAllRows(n, 5);
                n++;
            }


        }
    }

    private void Update()
    {
    }

    public void OnMoreCartoonsClicked()
    {
        MoreCartoonsSorry.SetActive(false);
        MoreCartoonsButton.SetActive(false);
        MoreCartoonsLoading.SetActive(true);
        NetworkManager.NetworkAvailable((text) =>
        {
            findAgeLimit((l) =>
            {
                getAllRows(n, 5);
                n++;
                showMoreFilm = true;
            });
        }, (err) =>
        {
            MoreCartoonsLoading.SetActive(false);
            MoreCartoonsSorry.SetActive(true);
            MoreCartoonsButton.SetActive(true);
        });
      
    }

    public void getAllRows(int start, int count)
    {     
        // Example: start 2, count 5 and limit "3" give "?limit=5&page=2&limit_age=3" after the
        // endpoint.
        string add = NetworkManager.GETHOMEROWS + "?limit=" + count + "&page=" + start + "&limit_age=" + limit;
        NetworkManager.instance.Get(add, (text) =>
        {
            UtilityClass.Log(add);
            MoreCartoonsLoading.SetActive(false);
            MoreCartoonsPanel.SetActive(false);
            // Moving the scrollbar back to 1 puts it well above the 0.2 threshold
            // scrollbarCallBack checks, and the notify-free setter raises no value-changed event
            // for this reset.
            scrollBar.SetValueWithoutNotify(1);
            JSONNode results = JSONNode.Parse(text)["results"];
            for (int i = 0; i < results.Count; i++)
            {
                string title = results[i]["title"];
                // A non-numeric row_mode makes int.Parse throw.
                int rowMode = int.Parse(results[i]["row_mode"]);
                string rowType = results[i]["row_type"];
                // custom_user entries carry only a url_data address, so their content comes from a
                // second request and is filled in later. Other row types carry their data inline.
                if (rowType == "custom_user")
                {
                    // Only modes 3, 4 and 5 become rows here, and any other mode in the listing is
                    // skipped.
                    if (rowMode == 5 || rowMode == 4 || rowMode == 3)
                    {
                        UtilityClass.Log(title + rowType + " " + rowMode);
                        // Instantiated now, so the row keeps its place in listing order even
                        // though its data arrives later.
                        CartoonRow newRow = Instantiate(rowPrefab, parent.transform);
                        // Tracked at once, so refresh removes it even if its products never come.
                        filmRows.Add(newRow);
                        string rowAddress = results[i]["url_data"];
                        newRow.title.text = title;
                        getRowData(rowAddress, (rowText) =>
                        {
                            JSONNode json = JSONNode.Parse(rowText);
                            setRowData(json, newRow);
                        });
                    }
                }
                else
                {
                    if (rowMode == 5 || rowMode == 4 || rowMode == 3)
                    {
                        CartoonRow newRow = Instantiate(rowPrefab, parent.transform);
                        setRowData(results[i], newRow);
                    }
                }
            }
            // Set before any custom_user row data has arrived, so the next page may load while
            // those rows are still empty.
            getRowComplete = true;
        }, (error) =>
        {
            // On failure the global error popup opens and the sorry panel and more button return.
            // getRowComplete stays false, so scroll paging stays blocked until a later request
            // succeeds.
            UtilityClass.Log(error);
            PopUpmanager.instance.AllError.SetActive(true);
            // The more button asks for the same page again.
            n--;
            MoreCartoonsLoading.SetActive(false);
            MoreCartoonsSorry.SetActive(true);
            MoreCartoonsButton.SetActive(true);
            MoreCartoonsPanel.SetActive(true);
        });
    }

    /// <summary>
    /// On failure the error is only logged and onComplete never runs, so a custom_user row keeps
    /// just the title getAllRows gave it.
    /// </summary>
    public void getRowData(string add, System.Action<string> onComplete)
    {
        NetworkManager.instance.Get(add, (text) =>
        {
            onComplete(text);
        }, (error) =>
        {
            UtilityClass.Log(error);
        });
    }

    /// <summary>
    /// Fills a row from its JSON. Mode 4 also uses banner.bg_img, and modes 3 and 5 use no
    /// background. A row with an empty products array, other than mode 1, is destroyed and not
    /// added to filmRows here (a custom_user row is added when it is created).
    /// </summary>
    public void setRowData(JSONNode json, CartoonRow newRow)
    {
        string title = json["title"];
        int rowMode = int.Parse(json["row_mode"]);
        string rowType = json["row_type"];
        JSONNode films = json["products"];
        if (rowMode == 1)
            newRow.setBanner(json);
        else if (films.ToString() == "[]")
        {
            // custom_user rows destroyed here stay in filmRows and are skipped by the null check
            // in refresh.
            Destroy(newRow.gameObject);
            return;
        }
        if (rowMode == 4)
            newRow.setData(title, rowMode, films, json["banner"]["bg_img"]);
        else if (rowMode == 3 || rowMode == 5)
            newRow.setData(title, rowMode, films, "");
        filmRows.Add(newRow);
    }

    public void refresh()
    {
        // Clearing showMoreFilm stops scroll paging until OnMoreCartoonsClicked issues the first
        // page again.
        n = 1;
        showMoreFilm = false;
        isWaitingCounter = 0;
        getRowComplete = false;
        foreach (CartoonRow row in filmRows)
        {
            // Rows already destroyed by setRowData compare equal to null and are skipped.
            if (row != null)
            {
                row.removeFilms();
                Destroy(row.gameObject);
            }
        }
        filmRows = new List<CartoonRow>();
        ScreenManager.instance.ForgetExtraData();
    }

    /// <summary>
    /// Stores the age limit in limit and passes the same value to callback, which runs once on
    /// every path. The value is the id of the first entry with is_set true, or "3" when there is no
    /// token, no entry is set or the request fails.
    /// </summary>
    public void findAgeLimit(System.Action<string> callback)
    {
        if (!string.IsNullOrEmpty(NetworkManager.token))
        {
            string add = NetworkManager.SAVEAGE;
            NetworkManager.instance.Get(add, (text) =>
            {
                JSONNode json = JSONNode.Parse(text);
                for (int i = 0; i < json.Count; ++i)
                {
                    if (json[i] != null && json[i]["is_set"] == true)
                    {
                        limit = json[i]["id"];
                        callback(json[i]["id"]);
                        return;
                    }
                }
                UtilityClass.Log("not age findw");
                limit = "3";
                callback("3");
            }, (error) =>
            {
                UtilityClass.Log(error);
                UtilityClass.Log("not age find");
                limit = "3";
                callback("3");
            });
        }
        else
        {
            limit = "3";
            callback("3");
        }
    }
}
