using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ChildPrefab : MonoBehaviour
{
    public string id;
    public Image avatar;
    public Text username;

    public MenuButton mbutton;
    // Start is called before the first frame update
    void Start()
    {
       
    }

    /// <summary>
    /// Resets all child buttons before marking this one, so only one child is selected; the chosen
    /// id is then stored.
    /// </summary>
    public void OnCllick()
    {
        for (int i = 0; i < ScreenManager.instance.LoginProcess.childrenMenu.Count; i++)
        {
            ScreenManager.instance.LoginProcess.childrenMenu[i].onOtherButtonClicked();
        }
        mbutton.onClicked();
        ScreenManager.instance.LoginProcess.selectedChild = id;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
