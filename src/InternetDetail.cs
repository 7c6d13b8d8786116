/*
 * Holds references to an icon, a right-to-left description text and a handle image.
 */
using System.Net.Security;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UPersian.Components;

public class InternetDetail : MonoBehaviour
{
    public Image Icon;

    public RtlText description;

    public Image handle;

}
