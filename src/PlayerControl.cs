/*
 * Starts and stops film playback for the player page: Ready plays a downloaded MP4 or MP3 from
 * ScreenManager.CartoonDirectory, Stream plays from the film's stream link, and
 * StopAndEncryptCartoon tears down whichever player was made. Each start instantiates a player
 * prefab under this object and records the film in PageStack.SelectedPlayFilm and its source in
 * ScreenManager.SelectedUrl, which the stop path reads back. Downloaded MP4 files have four header
 * bytes rewritten by encryptFile on start and again on stop. A missing local file clears its
 * record and sends the user back a page.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class PlayerControl : MonoBehaviour
{

    /// <summary>
    /// Kept in playerFile so StopAndEncryptCartoon knows which player instance to destroy.
    /// </summary>
    public enum Type { STREAM, MP4_FILE, MP3_FILE };

    private System.IO.BinaryWriter binaryWriter4Encode;

    GameObject videoControllerGO;
    public Unity.VideoHelper.VideoController videoControllerObject;
    public GameObject videoControllerGOPrefab;

    GameObject videoStreamGO;
    public SongPlayer songPlayer1;
    public GameObject videoStreamGOPrefab;
    public GameObject FullScreenBackground;
    public PlayerControl.Type playerFile;

    public void Ready(CartoonPrefab film)
    {
        PageStack.instance.SelectedPlayFilm = film;
        if (film.fileType == FileType.MP4)
        {

            playerFile = PlayerControl.Type.MP4_FILE;
            videoControllerGO = Instantiate(videoControllerGOPrefab, transform);
            videoControllerObject = videoControllerGO.GetComponentInChildren<Unity.VideoHelper.VideoController>();
            videoControllerGO.SetActive(true);
           
            // The path is the cartoon directory followed by the avFileid, so id 42 gives
            // CartoonDirectory plus 42.mp4.
            var mp4URL = ScreenManager.instance.CartoonDirectory + film.avFileid + ".mp4";
            if (File.Exists(mp4URL))
            {
                SetFilmDetail(film);
                videoControllerObject.VideoPlayButton.GetComponent<UnityEngine.UI.Image>().sprite = film.bg.sprite;
                ScreenManager.instance.SelectedUrl = mp4URL;
                videoControllerObject.VideoPlayButton.SetActive(true);
                // Writes ftyp into bytes 4 to 7, which in an MP4 file hold the first box's type;
                // StopAndEncryptCartoon writes moov there again.
                encryptFile(ScreenManager.instance.SelectedUrl, false);
            }
            else
            {
                // Blanks the PlayerPrefs value under q plus the avFileid before
                // FilmNotFoundHandler cleans up the record and navigates back.
                PlayerPrefs.SetString("q" + film.avFileid, "");
                FilmNotFoundHandler(film);
                ScreenManager.instance.ShowWaitPage(false);
                // Returns early so the closing ShowWaitPage call below is not repeated after the
                // error handling.
                return;
            }
        }
        else if (film.fileType == FileType.MP3)
        {
            playerFile = PlayerControl.Type.MP3_FILE;
            var mp3URL = ScreenManager.instance.CartoonDirectory + film.avFileid + ".mp3";
            if (File.Exists(mp3URL))
            {
                ScreenManager.instance.SelectedUrl = mp3URL;
                StreamPlayerStart(film);
                songPlayer1.isSongPlayer = true;
            }
            else
            {
                PlayerPrefs.SetString("q" + film.avFileid, "");
                FilmNotFoundHandler(film);
                ScreenManager.instance.ShowWaitPage(false);
                return;
            }
        }
        // Also reached for a file type that is neither MP4 nor MP3, in which case this only hides
        // the wait page.
        ScreenManager.instance.ShowWaitPage(false);
    }
    public void Stream(CartoonPrefab film)
    {
        playerFile = PlayerControl.Type.STREAM;
        PageStack.instance.SelectedPlayFilm = film;
        StreamPlayerStart(film);
        if (film.fileType == FileType.STREAM_MUSIC)
        {
            songPlayer1.isSongPlayer = true;
        }
        else
        {
            songPlayer1.isSongPlayer = false;
        }

        if (film.isTrailerPlayer)
        {
            songPlayer1.isTrailerPlayer = true;
        }

        ScreenManager.instance.SelectedUrl = film.FilmStreamLink;
        // When the film carries ISP info, its image is fetched through the cached GetFile and its
        // rate and name are shown on the player's network panel.
        if (film.isUsingISP)
        {
            UtilityClass.Log(film.ispInfo.rate+" "+ film.ispInfo.FaName);
            NetworkManager.instance.GetFile(film.ispInfo.image, file =>
                {
                    UtilityClass.SetImage(file, songPlayer1.InternetImage);
                },
            err =>
            {
                UtilityClass.Log(err);

            });
            TextEx.SetText(songPlayer1.InternetUsageRate, film.ispInfo.rate, false, false);
            TextEx.SetText(songPlayer1.InternetFaname, film.ispInfo.FaName, false, false);
            UtilityClass.Log(film.ispInfo.rate + " " + film.ispInfo.FaName);

            songPlayer1.net.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Each call instantiates a new stream prefab and points songPlayer1 at it; the previous
    /// instance is destroyed only by StopAndEncryptCartoon.
    /// </summary>
    public void StreamPlayerStart(CartoonPrefab film)
    {
        videoStreamGO = Instantiate(videoStreamGOPrefab, transform);
        songPlayer1 = videoStreamGO.GetComponentInChildren<SongPlayer>();
        videoStreamGO.SetActive(true);

        songPlayer1.filmpreview.sprite = film.bg.sprite;
        SetFilmDetail(film);
    }

    public void SetFilmDetail(CartoonPrefab film)
    {
        ScreenManager.instance.faName.text = film.faNameString;
        ScreenManager.instance.enName.text = film.EnNameStrting;

    }

    /// <summary>
    /// Skipped when the PlayerPrefs string openFilms contains the film's avFileid as a substring.
    /// With encrypt false it writes ftyp and with true it writes moov, one byte at a time at
    /// offsets 4 to 7 of the opened file; the rest of the file is untouched.
    /// </summary>
    public void encryptFile (string filmAddress, bool encrypt) 
    {
        var openFilms = PlayerPrefs.GetString("openFilms", "");
        if (!openFilms.Contains(PageStack.instance.SelectedPlayFilm.avFileid))
        {

            byte[] headerBytes = new UTF8Encoding(true).GetBytes("ftyp");
            byte finalbyte1 = 0;
            byte finalbyte2 = 0;
            byte finalbyte3 = 0;
            byte finalbyte4 = 0;
            if (encrypt)
             {
                 headerBytes= new UTF8Encoding(true).GetBytes("moov");
            }

             finalbyte1 = headerBytes[0];
             finalbyte2 = headerBytes[1];
            finalbyte3 = headerBytes[2];
             finalbyte4 = headerBytes[3];

            try 
            {
                using (BinaryWriter writer = new BinaryWriter(File.Open(filmAddress, FileMode.Open, FileAccess.ReadWrite)))
                {

                    writer.BaseStream.Seek(4, SeekOrigin.Begin);
                    writer.Write(finalbyte1);
                    writer.BaseStream.Seek(5, SeekOrigin.Begin);
                    writer.Write(finalbyte2);
                    writer.BaseStream.Seek(6, SeekOrigin.Begin);
                    writer.Write(finalbyte3);
                    writer.BaseStream.Seek(7, SeekOrigin.Begin);
                    writer.Write(finalbyte4);
                }
            }
            catch (IOException)
            {
                // An IOException, including a missing file, is logged and ignored; other
                // exceptions propagate.
                UtilityClass.Log("error encrypting"+encrypt.ToString());
            }
        }

    }

    /// <summary>
    /// The film's record is found under film.id when film.id occurs in "BuiltIn" or "Downloaded".
    /// These are substring tests. This avFileid, as a whole entry, is then cut from the record
    /// before the error is shown and the page goes back.
    /// </summary>
    public void FilmNotFoundHandler(CartoonPrefab film) 
    {
        var builtin = PlayerPrefs.GetString("BuiltIn","");
        var downloaded = PlayerPrefs.GetString("Downloaded", "");
        string oldrecords=null;
        if (builtin.Contains(film.id))
        {
            oldrecords = PlayerPrefs.GetString(film.id, "");
        }
        else if (downloaded.Contains(film.id))
        {
            oldrecords = PlayerPrefs.GetString(film.id, "");
        }
        if (!oldrecords.IsNullOrEmpty()&&oldrecords.Contains(film.avFileid))
        {
           // Padding with spaces lets the first and last entries match too: records a1 b2 c3 with
           // avFileid b2 give ' a1 c3 ', and the outer spaces are kept.
           var newRecords= (" " + oldrecords + " ").Replace(" " + film.avFileid + " ", " ");
            PlayerPrefs.SetString(film.id, newRecords);

        }
        ScreenManager.instance.VideoPlayError.SetActive(true);
        PageStack.instance.OnBackClicked();
    }

    /// <summary>
    /// Called by PageStack whenever the player page is left. For MP4 it saves the played time,
    /// reports it truncated to whole seconds, destroys the controller and writes moov back; for MP3
    /// whose file still exists, and for streams, it stops and destroys the stream player.
    /// ScreenManager.ForgetExtraData runs in every case.
    /// </summary>
    public void StopAndEncryptCartoon()
    {
        UtilityClass.Log("StopAndEncryptCartoon");
        if (playerFile == PlayerControl.Type.MP4_FILE)
        {
            Cursor.visible = true;
            if (videoControllerObject != null)
            {
                UtilityClass.SetPlayedTime(PageStack.instance.SelectedPlayFilm.avFileid, videoControllerObject.Time);
                RequestSendManager.sendWatched(PageStack.instance.SelectedPlayFilm.avFileid, (int)videoControllerObject.Time);
            }
            

            Destroy(videoControllerGO);
            encryptFile();
        }
        else if ((playerFile == PlayerControl.Type.MP3_FILE && File.Exists(ScreenManager.instance.SelectedUrl)) || playerFile == PlayerControl.Type.STREAM)
        {
            Cursor.visible = true;
            songPlayer1.Stop();
            
            videoStreamGO.SetActive(false);
            Destroy(videoStreamGO);
            videoStreamGO = null;
        }
        ScreenManager.instance.ForgetExtraData();
    }
    /// <summary>
    /// Rewrites the header of SelectedUrl only if that file exists, so a deleted download is
    /// skipped.
    /// </summary>
    public void encryptFile()
    {
        if (File.Exists(ScreenManager.instance.SelectedUrl))
        {
            encryptFile(ScreenManager.instance.SelectedUrl, true);
        }
    }
}
