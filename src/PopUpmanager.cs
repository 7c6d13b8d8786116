/*
 * Holds scene references to the app's popup and error panels so other code can show them through
 * the static instance, as NetworkManager does for status errors.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopUpmanager : MonoBehaviour
{
    public static PopUpmanager instance;
    public GameObject DownloadSubscribeError;
    public GameObject StreamFilmSubscribeError;
    public GameObject LoginPopUp;
    public GameObject DownloadSizeError;
    public GameObject downloadOtherError;
    public GameObject downloadNetError;
    public Text size;
    public GameObject downloadFinishedPupUp;
    public GameObject downloadNoResponse;
    public GameObject downloadCountError;
    public GameObject ApiRestrictedError;
    public GameObject downloadLinkReadyError;
    public GameObject ProfileUpdated;
    public GameObject ProfileImageChanged;
    public GameObject FilmErrorLock;
    public GameObject DayLimitError;
    public GameObject VideoPlayError;
    public GameObject PlayError;
    public GameObject AllError;
    public QualityPref qualityp;
    public GameObject qualityPopup;
    public Transform qualityPanel;
    public GameObject driverInstall;



    void Awake()
    {
        // Overwritten by each Awake, so the last PopUpmanager to wake is the one callers reach; it
        // must have woken before any request fails.
        instance = this;
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
