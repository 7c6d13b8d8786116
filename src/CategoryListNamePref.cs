/*
 * A category name entry in the list page's menu. At Start it adds its menu button to the shared
 * menu list. showCategory switches the list page to this id, calls onOtherButtonClicked on every
 * button in that list, and then calls onClicked on its own.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class CategoryListNamePref : MonoBehaviour
{
    public UPersian.Components.RtlText faName;

    public string id;

    public MenuButton mbutton;
    // Start is called before the first frame update
    void Start()
    {
        if(mbutton != null)
        ScreenManager.instance.ListPageManager.menu.Add(mbutton);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void showCategory()
    {
        ScreenManager.instance.ListPageManager.changeCategory(id);
        for(int i=0;i<ScreenManager.instance.ListPageManager.menu.Count; i++)
        {
          ScreenManager.instance.ListPageManager.menu[i].onOtherButtonClicked();
        }
        mbutton.onClicked();
    }
}
