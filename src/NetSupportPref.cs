/*
 * Shows a network-support icon from downloaded image bytes, sized from the image's own pixels.
 * getSprite records the width and height in w and h, and the two setters apply different scales.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using SimpleJSON;
using UPersian.Components;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class NetSupportPref : MonoBehaviour
{
    public Image Icon;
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
            Icon.GetComponent<Image>().sprite = sprite;
            float scale = 1.5f;
            // Example: a 64x40 image becomes 96x60.
            Icon.GetComponent<RectTransform>().sizeDelta = new Vector2(scale * w, h * scale);
        }
    }



    public void SetBGImage1(byte[] file)
    {
        Sprite sprite = getSprite(file);
        if (sprite != null)
        {
            Icon.GetComponent<Image>().sprite = sprite;
            float scale = 0.35f;

            // Example: a 64x40 image becomes 22.4x14.
            Icon.GetComponent<RectTransform>().sizeDelta = new Vector2(scale * w, h * scale);
        }
    }

    /// <summary>
    /// If decoding fails, the texture is destroyed, null is returned and w and h keep their earlier
    /// values. Both setters then leave the icon as it is.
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
        else
            Destroy(texture2D);
        return sprite;
    }

}
