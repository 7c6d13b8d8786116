/*
 * Static helpers for the app's screens: they turn image bytes into UI sprites, convert API date
 * strings to Persian calendar dates, and format byte counts for display. They also keep playback
 * positions in PlayerPrefs, check which cartoon files PlayerPrefs records as stored, and manage
 * the "Saved" folder under persistentDataPath. GetFilePath builds paths inside the folder that
 * ControlSavedFolderSize empties.
 */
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
        // Nothing is assigned when the bytes fail to decode or the target is missing, so the image
        // keeps its current sprite.
        Sprite sprite = getSprite(file);
        if (sprite != null && image != null)
        {
            image.GetComponent<Image>().sprite = sprite;
        }
    }

    private static Sprite getSprite(byte[] file)
    {

        // The 8x8 size is only a starting size, because LoadImage resizes the texture to the
        // decoded image. The pivot is at the bottom-left corner.
        Texture2D tex = new Texture2D(8, 8);
        Sprite sprite = null;
        if (tex.LoadImage(file))
        {
            sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
        }
        return sprite;
    }
    public static void OpenURL(string URL)
    {
        Application.OpenURL(URL);
    }

    /// <summary>
    /// Run this as a coroutine. It yields every frame until unused assets are unloaded, then forces
    /// a garbage collection.
    /// </summary>
    public static IEnumerator resetGC()
    {
        AsyncOperation asyncOperation = Resources.UnloadUnusedAssets();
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
        // The key is the URL prefixed with "p". A missing or unparsable value gives 0.
        ulong.TryParse(PlayerPrefs.GetString("p" + FilmURL, "0"), out output);
        return output;
    }

    public static string convertTime(string date)
    {
        PersianCalendar pc = new PersianCalendar();
        DateTime gdt = getDateTime(date);

        // Parts are not zero-padded, so the result looks like "yyyy/M/d".
        return pc.GetYear(gdt) + "/" + pc.GetMonth(gdt) + "/" + pc.GetDayOfMonth(gdt);
    }

    public static DateTime getDateTime(string date)
    {
         // Only the part before 'T' is used, read as year-month-day, so any time of day is
         // dropped.
         string[] parts = date.Split('T')[0].Split('-');
       
       return new DateTime(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
    }
    public static bool isCartoonDownloaded(CartoonPrefab film)
    {
        string id = film.id;

        string avFileid = film.avFileid;

        string builtIn = PlayerPrefs.GetString("BuiltIn", "");
        string downloaded = PlayerPrefs.GetString("Downloaded", "");

        string savedFiles = null;
        // An id is looked up in the built-in list first, then in the downloaded list. Either way,
        // the stored file list kept under the id must contain the file id.
        if (builtIn.Contains(id))
        {
            savedFiles = PlayerPrefs.GetString(id, "");
        }
        else if (downloaded.Contains(id))
        {
            savedFiles = PlayerPrefs.GetString(id, "");
        }


        if (!savedFiles.IsNullOrEmpty() && savedFiles.Contains(avFileid))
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

        byte[] bytes = null;
        if (System.IO.File.Exists(address))
        {
            bytes = System.IO.File.ReadAllBytes(address);

        }

        return bytes;
    }
    public static int TempName = 0;
    public static string GetFilePath(string url)
    {
        string folder = Path.Combine(Application.persistentDataPath, "Saved");

        string fileName;
        if (url != null)
        {
            string[] segments = url.Split('/');
            // Everything after the last '/' is used. For example, ".../media/clip.mp4" gives
            // "clip.mp4".
            fileName = segments[segments.Length - 1];
        }
        else
        {
            // With no URL, the shared counter gives temporaryfile0, temporaryfile1, and so on.
            fileName = "temporaryfile" + TempName;
            TempName++;

        }
        return Path.Combine(folder, fileName);
    }

    public static void ControlSavedFolderSize()
    {
        string folder = Path.Combine(Application.persistentDataPath, "Saved");
        long totalBytes = 0;
        if (System.IO.Directory.Exists(folder))
        {
            foreach (string name in System.IO.Directory.GetFiles(folder))
            {
                if (System.IO.File.Exists(name))
                {
                    FileInfo fi = new FileInfo(name);
                    totalBytes += fi.Length;
                }
            }
            // Once the files at the folder's top level add up to more than 32,000,000 bytes, every
            // one of those files is deleted.
            if (totalBytes > 32000000)
                foreach (System.IO.FileInfo file in new DirectoryInfo(folder).GetFiles()) file.Delete();
        }

    }

    public static int getVersion(string version)
    {
        // The dots are removed and the digits read as one number, so "1.2.3" becomes 123.
        int number = int.Parse(version.Replace(".", ""));
        Log(number + " /2 " + version);
        return number;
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
        // The value is divided by 1024 while its rounded form is still at least 1000. For example,
        // 1,536,000 becomes 1500, then about 1.46, which prints as "1.5 MB".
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
