/*
 * One entry in the download quality popup. Choosing it checks free space on the drive that holds
 * the cartoon folder. It then either starts the download from its URL and saves the chosen
 * quality, or shows the file size in the size error popup.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UPersian.Components;

public class QualityPref : MonoBehaviour
{
    public int index;
    public Text text;

    public Text size;

    public ulong sizeInBytes;
    public string url;
    public string quality;

    public string avFileID;

    public CartoonPrefab cartoon1;

    /// <summary>
    /// Win32 call from kernel32.dll that fills in free and total byte counts for the volume holding
    /// the given path.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);


    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }


    public void SelectQuality()
    {
        if (IsEnoughSpaceAvailable())
        {
            PopUpmanager.instance.qualityPopup.SetActive(false);
            ScreenManager.instance.DLcontrolInstance.StartDownload(cartoon1, url);
            PageStack.instance.MenuController.enableToggleFromCode(PageName.DOWNLOAD);
            // Saved under "q" plus the card's file id, for example "q57" for file 57.
            PlayerPrefs.SetString("q" + cartoon1.avFileid, quality);
            UtilityClass.Log("q" + avFileID);
          
        }
        else 
        {
            // The size is formatted with one decimal place.
            PopUpmanager.instance.size.text = UtilityClass.SizeSuffix((long)sizeInBytes, 1);
            PopUpmanager.instance.DownloadSizeError.SetActive(true);
        }

    }

    public bool IsEnoughSpaceAvailable()
    {
        // The root as it is, e.g. "C:\" or "/".
        string path = System.IO.Path.GetPathRoot(ScreenManager.instance.CartoonDirectory);
        UtilityClass.Log(path);
        ulong FreeBytesAvailable;
        ulong TotalNumberOfBytes;
        ulong TotalNumberOfFreeBytes;

        bool success = GetDiskFreeSpaceEx(path, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes);
        if (!success)
        {
            UtilityClass.Log("Error occurred ");
            // A failed query counts as enough space, so the download goes ahead.
            return true;
        }

        UtilityClass.Log("Free disk space:");
        UtilityClass.Log($"    Available bytes {FreeBytesAvailable} s{sizeInBytes}");

        // Uses the bytes free for the calling user. Example: 2,000,000,000 free against a
        // 1,500,000,000-byte file returns true.
        return (FreeBytesAvailable >= sizeInBytes);
    }
}
