using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using ArabicSupport;
using System.Globalization;
using HtmlAgilityPack;

public class UtilityClass : MonoBehaviour
{


    void Start()
    {
    }
    public void Crash(int i)
    {
        Crash(i++);
    }
    public static void SetImage(byte[] file, Image image)
    {
        // Bytes that fail to decode give null, and the image then keeps its current sprite.
        Sprite t = getSprite(file);
        if (t != null && image != null)
        {
            image.GetComponent<Image>().sprite = t;
        }
    }

    private static Sprite getSprite(byte[] file)
    {

        // The 8x8 size is only a starting size; LoadImage resizes the texture to the decoded
        // image.
        Texture2D tex = new Texture2D(8, 8);
        Sprite t = null;
        if (tex.LoadImage(file))
        {
            // Vector2.zero puts the sprite pivot at the bottom-left corner.
            t = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
        }
        return t;
    }
    public static void OpenURL(string URL)
    {
        Application.OpenURL(URL);
    }

    public static IEnumerator resetGC()
    {
        AsyncOperation asyncOperation = Resources.UnloadUnusedAssets();
        // Wait for the unload to finish before collecting, so freed assets can be reclaimed.
        while (!asyncOperation.isDone)
        {
            yield return 0;
        }
        System.GC.Collect();
    }

    public static void SetPlayedTime(string FilmURL, ulong v)
    {
        PlayerPrefs.SetString("p" + FilmURL, v.ToString());
    }

    public static ulong GetPlayedTime(string FilmURL)
    {
        ulong output = 0;
        // A missing or unparsable value gives 0.
        ulong.TryParse(PlayerPrefs.GetString("p" + FilmURL, "0"), out output);
        return output;
    }

    public static string convertTime(string temp)
    {
        PersianCalendar pc = new PersianCalendar();
        DateTime gdt = getDateTime(temp);

        // Parts are not zero-padded, so month 3 prints as "3".
        return pc.GetYear(gdt) + "/" + pc.GetMonth(gdt) + "/" + pc.GetDayOfMonth(gdt);
    }

    public static DateTime getDateTime(string temp)
    {
         // Only the part before 'T' is used, in year-month-day order.
         string[] date = temp.Split('T')[0].Split('-');
       
       return new DateTime(int.Parse(date[0]), int.Parse(date[1]), int.Parse(date[2]));
    }
    public static bool isCartoonDownloaded(CartoonPrefab film)
    {
        string id = film.id;

        string avFileI = film.avFileid;

        string buildIn = PlayerPrefs.GetString("BuiltIn", "");
        string downloaded = PlayerPrefs.GetString("Downloaded", "");

        string cartoonID = null;
        if (buildIn.Contains(id))
        {
            cartoonID = PlayerPrefs.GetString(id, "");
        }
        else if (downloaded.Contains(id))
        {
            cartoonID = PlayerPrefs.GetString(id, "");
        }


        if (!cartoonID.IsNullOrEmpty() && cartoonID.Contains(avFileI))
        {
            return true;
        }
        else
        {
            return false;
        }

    }

    public static byte[] LoadFile(string address)
    {

        string path = address;
        byte[] bytes = null;
        if (System.IO.File.Exists(path))
        {
            bytes = System.IO.File.ReadAllBytes(path);

        }

        // Null when the file does not exist.
        return bytes;
    }
    public static int TempName = 0;
    public static string GetFilePath(string url)
    {
        string save3 = Application.persistentDataPath;
        string folder1 = Path.Combine(save3, "Saved");

        string save4;
        if (url != null)
        {
            string[] tmp = url.Split('/');
            // The last URL segment becomes the file name.
            save4 = tmp[tmp.Length - 1];
        }
        else
        {
            // With no URL, names run temporaryfile0, temporaryfile1 and on through the static
            // counter.
            save4 = "temporaryfile" + TempName;
            TempName++;

        }
        string save5 = Path.Combine(folder1, save4);
        return save5;
    }

    public static void ControlSavedFolderSize()
    {
        string save3 = Application.persistentDataPath;
        string folder1 = Path.Combine(save3, "Saved");
        long B = 0;
        if (System.IO.Directory.Exists(folder1))
        {
            foreach (string name in System.IO.Directory.GetFiles(folder1))
            {
                if (System.IO.File.Exists(name))
                {
                    FileInfo fi = new FileInfo(name);
                    B += fi.Length;
                }
            }
            // Above 32,000,000 bytes every file in the folder is deleted, not just the oldest.
            if (B > 32000000)
                foreach (System.IO.FileInfo file in new DirectoryInfo(folder1).GetFiles()) file.Delete();
        }

    }

    public static int getVersion(string version)
    {
        // Dots are dropped, so "1.2.3" becomes 123.
        int temp = int.Parse(version.Replace(".", ""));
        Log(temp + " /2 " + version);
        return temp;
    }

    public static IEnumerator waitForFrames(int frameCount)
    {
        while (frameCount > 0)
        {
            frameCount--;
            yield return null;
        }
    }

    private static readonly string[] SizeSuffixes
                   = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

    public static string SizeSuffix(long value, int decimalPlaces = 1)
    {
        if (value < 0) { return "-" + SizeSuffix(-value, decimalPlaces); }

        int i = 0;
        decimal dValue = (decimal)value;
        // Rounding before comparing turns 1023 bytes into "1.0 KB" instead of "1023.0 bytes"; 1536
        // gives "1.5 KB".
        while (System.Math.Round(dValue, decimalPlaces) >= 1000)
        {
            dValue /= 1024;
            i++;
        }

        return string.Format("{0:n" + decimalPlaces + "} {1}", dValue, SizeSuffixes[i]);
    }

    public static void Log(string t)
    {
    }
}
