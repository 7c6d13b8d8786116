/*
 * A click stores this tag's category id as the list page's selected category, then switches the
 * menu to the category page.
 */
using UnityEngine;
using UnityEngine.UI;
using UPersian.Components;

public class HashtagPrefab : MonoBehaviour
{

    public RtlText hastagText;
    public string id;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void onClick()
    {
        ScreenManager.instance.ListPageManager.selectedCategory = id;
        PageStack.instance.MenuController.enableToggleFromCode(PageName.CATEGORY);
    }
}
