/*
 * A support contact entry: a button that opens a URL, plus a background image sized to the decoded
 * picture's pixel size.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using SimpleJSON;
using UPersian.Components;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ContactSupportPref1 : MonoBehaviour
{
    public Button button;
    public Image bg;
    public int w;
    public int h;


    // Start is called before the first frame update
    void Start()
    {
    }

    public void SetBGImage(byte[] file)
    {
        Sprite sprite = getSprite(file);
        if (sprite != null)
        {
            bg.GetComponent<Image>().sprite = sprite;
            float scale = 1f;
            // A scale of 1 keeps the native size: a 300x120 image gives a 300x120 rect.
            bg.GetComponent<RectTransform>().sizeDelta = new Vector2(w * scale, h * scale);
        }
    }

    /// <summary>
    /// Stores the decoded width and height in w and h, which SetBGImage reads right after.
    /// </summary>
    Sprite getSprite(byte[] file)
    {
        Texture2D texture2D = new Texture2D(8, 8);
        Sprite sprite = null;
        if (texture2D.LoadImage(file))
        {
            w = texture2D.width;
            h = texture2D.height;
            sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0, 0));
        }
        return sprite;
    }




    /// <summary>
    /// The URL is captured for each call. Listeners added by earlier calls stay attached.
    /// </summary>
    public void SetUrl(string URL)

    {
        button.onClick.AddListener(() =>
        {
            UtilityClass.OpenURL(URL);
        });
         button.onClick.AddListener(OnClick);
    }

    

    void OnClick()
    {
    }
}
