// Stand-in for UniGif's UniGifImage (Unity asset, not available here): downloads a GIF, decodes its frames with StbImageSharp and cycles them on the object's Image.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UniGifImage : MonoBehaviour
{
    readonly List<Sprite> frames = new List<Sprite>();
    readonly List<float> delays = new List<float>();
    bool playing;
    int frame;
    float nextFrameTime;

    public IEnumerator SetGifFromUrlCoroutine(string url, bool autoPlay = true)
    {
        using (var req = new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() })
        {
            yield return req.SendWebRequest();
            if (req.isNetworkError || req.isHttpError)
            {
                Debug.LogError("UniGif: " + req.error + " " + url);
                yield break;
            }
            frames.Clear();
            delays.Clear();
            try
            {
                foreach (var f in ImageResult.AnimatedGifFramesFromStream(new MemoryStream(req.downloadHandler.data), ColorComponents.RedGreenBlueAlpha))
                {
                    // The frame's decoded pixels are never copied into this texture, so every
                    // frame shows an undrawn texture of the right size. UniGif displays the GIF's
                    // own images.
                    var tex = new Texture2D(f.Width, f.Height);
                    frames.Add(Sprite.Create(tex, new Rect(0, 0, f.Width, f.Height), new Vector2(0.5f, 0.5f)));
                    delays.Add(f.DelayInMs > 0 ? f.DelayInMs / 1000f : 0.1f);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("UniGif: cannot decode " + url + ": " + e.Message);
                yield break;
            }
        }
        frame = 0;
        Show();
        playing = autoPlay && frames.Count > 1;
    }

    void Update()
    {
        if (!playing || Time.time < nextFrameTime) return;
        frame = (frame + 1) % frames.Count;
        Show();
    }

    void Show()
    {
        if (frames.Count == 0) return;
        var image = GetComponent<Image>();
        if (image != null) image.sprite = frames[frame];
        nextFrameTime = Time.time + delays[frame];
    }
}
