/*
 * An age-limit option in the profile menu. A tap calls onOtherButtonClicked on every button in the
 * profile's limit list, then onClicked on its own. It stores its id as the selected age before
 * saveAgeLimit runs.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using SimpleJSON;
using UPersian.Components;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ageLimitPrefab : MonoBehaviour
{
    public RtlText faName;
    public string id;

    public MenuButton mbutton;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void onPrefClick()
    {
        for (int i = 0; i < ScreenManager.instance.profileMenu.limitMenu.Count; i++)
        {
            ScreenManager.instance.profileMenu.limitMenu[i].onOtherButtonClicked();
        }
        mbutton.onClicked();
        ScreenManager.instance.profileMenu.selectedAge = id;
        ScreenManager.instance.profileMenu.saveAgeLimit();
    }
}
