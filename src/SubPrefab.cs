/*
 * Shows a subscription's remaining days as a number and as an image fill. setLeftDate parses
 * d_added and d_expire and compares them with the current time.
 */
using System;
using System.Net.Security;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using UPersian.Components;
using SimpleJSON;
using UnityEngine.Video;

public class SubPrefab : MonoBehaviour
{
    public UPersian.Components.RtlText startDate;
    public UPersian.Components.RtlText FinTime;
    public UPersian.Components.RtlText Title;
    public UPersian.Components.RtlText tLeft;
    public string d_added;
    public string d_expire;
    public Image cLeft;
    public UPersian.Components.RtlText gheymat;
    public GameObject gheymatText;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void setLeftDate()
    {


        DateTime added =  UtilityClass.getDateTime(d_added);

        DateTime expired = UtilityClass.getDateTime(d_expire);
        double totalTime = (expired - added).TotalDays;
        double time;
        if (added <= DateTime.Now)
        {
         
            // Example: added on day 0, expiry on day 30, now at day 10.5. Then 19.5 + 1 = 20.5,
            // the ceiling is 21, and the fill is 21/30 = 0.7.
            time = (expired - DateTime.Now).TotalDays + 1;
        }
        else {

            // Before the start date, the full span plus one day is shown.
            time = (expired - added).TotalDays + 1;
        }
        time = Math.Ceiling(time);
        cLeft.fillAmount = (float)time / (float)totalTime;
        tLeft.text = time.ToString();

    }
}
