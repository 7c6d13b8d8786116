using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using SimpleJSON;
using UPersian.Components;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Holds only a title text.
/// </summary>
public class DescriptionSupportPref : MonoBehaviour
{
    public RtlText title;

    // Start is called before the first frame update
    void Start()
    {

    }
}
