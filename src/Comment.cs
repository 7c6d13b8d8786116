using System.Net.Security;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using UPersian.Components;
using SimpleJSON;
using TMPro;

/// <summary>
/// Holds one comment's name, text and avatar.
/// </summary>
public class Comment : MonoBehaviour
{
    public Text name;
    public Text text;
    public Image avatar;

    /// <summary>
    /// Clears only the sprite; the Image component stays on the object.
    /// </summary>
    public void unsetAvatar()
    {
        if (avatar != null)
        {
            avatar.sprite = null;
        }
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
