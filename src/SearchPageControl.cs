using SimpleJSON;
using UnityEngine;

/// <summary>
/// The search page: one results row built from the search field's query.
/// </summary>
public class SearchPageControl : MonoBehaviour
{
    public TMP_InputField2 input;
    public CartoonRow rowPrefab;
    public Transform rowParent;
    public GameObject nothingFound;

    CartoonRow row;

    /// <summary>
    /// With _new false the results already shown stay as they are.
    /// </summary>
    public void showSearch(bool _new)
    {
        if (!_new)
        {
            ScreenManager.instance.ShowWaitPage(false);
            return;
        }
        if (row != null)
        {
            row.removeFilms();
            Destroy(row.gameObject);
        }
        nothingFound.SetActive(false);
        ScreenManager.instance.ShowWaitPage(true);

        var data = new JSONObject();
        data.Add("q", input.text);
        NetworkManager.instance.Post(NetworkManager.SEARCH, data.ToString(), (text) =>
        {
            JSONNode json = JSONNode.Parse(text);
            row = Instantiate(rowPrefab, rowParent);
            row.gameObject.SetActive(true);
            row.set2Ddata(0, 3, json, PageName.SEARCH);
            nothingFound.SetActive(json.Count == 0);
            ScreenManager.instance.ShowWaitPage(false);
        }, (err) =>
        {
            UtilityClass.Log(err);
            ScreenManager.instance.ShowWaitPage(false);
        });
    }
}
