/*
 * Plays one video or song with AVPro's MediaPlayer and drives its on-screen controls. Start opens
 * the URL chosen in ScreenManager without autoplay and subscribes OnVideoEvent. That handler
 * routes ReadyToPlay to a seek to the saved position, Started to the duration label and a
 * once-per-second position loop, and FinishedPlaying to the watched report and the start screen.
 * Play state changes go through ToggleIsPlaying, whose IsPlaying field also ends the position
 * loop. Stop and SaveTime store the position in seconds and report it, except for trailers.
 */
using RenderHeads.Media.AVProVideo;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.VideoHelper;
using Unity.VideoHelper.Animation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class SongPlayer : MonoBehaviour
{
    [Header("ScreenControl")]
    public Transform Screen;
    public Image filmpreview;
    public Image OverLay;
    public Sprite PauseOverlay;
    public Sprite PlayOverlay;

    public Image InternetImage;
    public Text InternetFaname;
    public Text InternetUsageRate;
    public CanvasGroup net;

    public KeyCode WindowedKey = KeyCode.Escape;

    public KeyCode TogglePlayKey = KeyCode.Space;

    private int targetDisplay;
    private IDisplayController display;

    /// <summary>
    /// Setting this property also fetches the display controller. Start assigns the field back to
    /// itself so that display is set before Update or ToggleFullscreen read it.
    /// </summary>
    public int TargetDisplay
    {
        get
        {
            return targetDisplay;
        }
        set
        {
            targetDisplay = value;
            display = DisplayController.ForDisplay(targetDisplay);
        }
    }

    [Header("PlayControls")]
    public Transform ControlsPanel;
    public Slider Volume;

    private float previousVolume;

    public Image PlayPause;
    public Sprite Play;
    public Sprite Pause;

    public Image MuteUnmute;

    public Sprite FullScreen;
    public Sprite unFullScreen;
    public Image FullScreenButton;

    public Sprite unMute;
    public Sprite mute;

    public VolumeInfo[] Volumes = new VolumeInfo[] { };
    private bool IsPlaying;

    public bool isSongPlayer = false;
    public bool isTrailerPlayer = false;
	public GameObject StartPlay;

    [Header("TimeControls")]
    public Timeline Timeline = null;

    private const string MinutesFormat = "{0:00}:{1:00}";
    private const string HoursFormat = "{0:00}:{1:00}:{2:00}";
    private double totalTime;

    public Text Current = null;
    public Text Duration = null;

    public MediaPlayer LoadingPlayer;


    void Start()
    {
        OverLay.OnDoubleClick(ToggleFullscreen);
        OverLay.OnClick(ToggleIsPlaying);


        TargetDisplay = targetDisplay;

        // Sorting ascending by Minimum lets OnVolumeChanged treat each entry's range as ending at
        // the next entry's Minimum.
        Array.Sort(Volumes, (v1, v2) => v1.Minimum > v2.Minimum ? 1 : v1.Minimum == v2.Minimum ? 0 : -1);

        LoadingPlayer.Events.AddListener(OnVideoEvent);
        LoadingPlayer.m_VideoPath = ScreenManager.instance.SelectedUrl;
        // The last argument is autoplay false, so playback begins only when ToggleIsPlaying calls
        // Play, for example through PlayFirstTime.
        LoadingPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL,
                                                            LoadingPlayer.m_VideoPath,
                                                            false);
    }

    void Update()
    {
        // The windowed key only leaves fullscreen; entering fullscreen goes through
        // ToggleFullscreen.
        if (Input.GetKeyDown(WindowedKey) && display.IsFullscreen)
            HideFullScreen();

        if (Input.GetKeyDown(TogglePlayKey))
            ToggleIsPlaying();
    }

    #region Commands
    public void ToggleFullscreen()
    {
        if (display.IsFullscreen)
        {
            HideFullScreen();
            return;
        }
        ScreenManager.instance.ToFullScreen();
        display.ToFullscreen(transform as RectTransform);
        FullScreenButton.sprite = unFullScreen;
    }

    public void HideFullScreen()
    {
        display.ToNormal();
        FullScreenButton.sprite = FullScreen;
    }

    /// <summary>
    /// Setting Volume.value fires the slider's onValueChanged, so OnVolumeChanged applies the new
    /// volume to the player before the sprite line here overrides its icon. Unmuting restores the
    /// stored value, which stays 0 if nothing was muted before.
    /// </summary>
    public void ToggleMute()
    {
        if (Volume.value == 0)
        {
            Volume.value = previousVolume;
            MuteUnmute.sprite = unMute;
        }
        else
        {
            previousVolume = Volume.value;
            Volume.value = 0;
            MuteUnmute.sprite = mute;
        }
    }
    /// <summary>
    /// Switches to the playing layout, with the start screen hidden and the controls shown, before
    /// starting playback.
    /// </summary>
    public void PlayFirstTime()
    {
        setPlayerStart(false);
        ToggleIsPlaying();
    }
    #endregion

  
   
    #region Unity Events
    private void OnVolumeChanged(float volume)
    {
        LoadingPlayer.Control.SetVolume(volume);

        for (int i = 0; i < Volumes.Length; i++)
        {
            var current = Volumes[i];
            // Each range runs from its Minimum up to the next Minimum, and the last one up to 2.
            // With Minimums 0, 0.3 and 0.7, a volume of 0.5 picks the 0.3 entry because 0.3 <= 0.5
            // < 0.7. A volume below every Minimum leaves the sprite unchanged.
            var next = Volumes.Length - 1 < (i + 1) ? 2 : Volumes[i + 1].Minimum;
            if (current.Minimum <= volume && next > volume)
                MuteUnmute.sprite = current.Sprite;
        }
    }

    private void OnEnable()
    {
        // Added on every enable, as OnDisable removes it.
        Volume.onValueChanged.AddListener(OnVolumeChanged);
    }

    private void OnDisable()
    {
        if (gameObject == null)
            return;
        Volume.onValueChanged.RemoveListener(OnVolumeChanged);
    }
    #endregion

    //setting start after play or pause or choosing film
    public void setPlayerStart(bool filmPlayedAlready)
    {
        // true is the stopped layout: StartPlay shown, controls hidden, CanvasGroupAnimator
        // disabled if present, preview and cursor visible. false is the playing layout, where the
        // preview stays visible only for the song player.
        var animation = gameObject.GetComponent<CanvasGroupAnimator>();
        if (animation != null)
            animation.isEnabled = !filmPlayedAlready;

        StartPlay.SetActive(filmPlayedAlready);
        ControlsPanel.gameObject.SetActive(!filmPlayedAlready);
        if (filmPlayedAlready)
        {
            filmpreview.gameObject.SetActive(true);
            Cursor.visible = true;
        }
        else
        {
            if (isSongPlayer)
            {
                filmpreview.gameObject.SetActive(true);
            }
            else
	        {
                filmpreview.gameObject.SetActive(false);
            }
	    }
    }


    //when video is loaded and ready to play:
    public void videoPlayerStarted()
    {
        // Runs on ReadyToPlay. The saved resume point is in seconds, and one beyond the duration
        // restarts from 0, so 7200 for a 3600-second film becomes 0. Seek takes milliseconds,
        // hence the *1000.
        ulong startTime = UtilityClass.GetPlayedTime(PageStack.instance.SelectedPlayFilm.avFileid);
        totalTime = LoadingPlayer.Info.GetDurationMs() / 1000.0f;
        if (startTime > totalTime)
            startTime = 0;
        LoadingPlayer.Control.Seek((long)startTime*1000);
        ScreenManager.instance.ShowWaitPage(false);
    }

    public void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        switch (et)
        {
            case MediaPlayerEvent.EventType.ReadyToPlay:
                videoPlayerStarted();
                break;
            case MediaPlayerEvent.EventType.Started:
                videoPlayerReady();
                break;
            case MediaPlayerEvent.EventType.FinishedPlaying:
                videoPlayerStopped();
                break;
        }

        UtilityClass.Log("Event: " + et.ToString());
    }

    //when video is playing and ready to control:
    public void videoPlayerReady()
    {
        // The duration is read again here because the loop below divides by totalTime.
        totalTime = LoadingPlayer.Info.GetDurationMs() / 1000.0f;
        Duration.text = PrettyTimeFormat(TimeSpan.FromSeconds(totalTime));
        StartCoroutine(SetCurrentPosition());
    }

    public void videoPlayerStopped()
    {
        // Trailers report nothing. For other films, the full duration is sent as watched and the
        // saved position is reset so the next play starts at 0.
        if (!isTrailerPlayer)
        {
            RequestSendManager.sendWatched(PageStack.instance.SelectedPlayFilm.avFileid, (int)totalTime);
            UtilityClass.SetPlayedTime(PageStack.instance.SelectedPlayFilm.avFileid, 0);
            UtilityClass.Log("send time");

        }
        setPlayerStart(true);
        if (display.IsFullscreen)
            HideFullScreen();
    }

    public void Seek(float position)
    {
        // position is a fraction of the duration, so 0.25 of a 120000 ms video seeks to 30000 ms.
        position = Mathf.Clamp01(position);
        LoadingPlayer.Control.Seek(position * LoadingPlayer.Info.GetDurationMs());
    }

    private IEnumerator SetCurrentPosition()
    {
        // The loop is checked once per pass and exits after ToggleIsPlaying clears IsPlaying.
        while (IsPlaying)
        {
            float currentTime = 0f;
            if (Current != null)
            {
                double durationMs = LoadingPlayer.Info.GetDurationMs();

                currentTime = LoadingPlayer.Control.GetCurrentTimeMs() / 1000.0f;
                // This keeps a value too large for TimeSpan.FromSeconds, which would throw, out of
                // the formatting below.
                if (currentTime >= TimeSpan.MaxValue.TotalSeconds)
                    currentTime = 0;
                Current.text = PrettyTimeFormat(TimeSpan.FromSeconds(currentTime));
                Timeline.Position = currentTime / (float)totalTime;

                // Reaching the end with totalTime still 0 means the duration was unknown earlier,
                // so it is read again and the loop goes on. With a known duration the loop ends.
                if (currentTime >= totalTime)
                {
                    if (totalTime == 0)
                    {
                        totalTime = durationMs / 1000.0f;
                        Duration.text = PrettyTimeFormat(TimeSpan.FromSeconds(totalTime));
                    }
                    else
                    {
                        break;
                    }
                }
            }

            yield return new WaitForSeconds(1);
            // Each pass of the loop starts another hideisp fade of the net group.
            StartCoroutine(hideisp(0f, 5));
        }
    }
    /// <summary>
    /// After one second, lowers net.alpha by 0.01 per frame until duration seconds of frame time
    /// have passed.
    /// </summary>
    public IEnumerator hideisp(float time, float duration)
    {
        yield return new WaitForSeconds(1);
        while (time < duration)
        {
            net.alpha -= 0.01f;
            time += Time.deltaTime;
            yield return null;
        }
    }
    public void Stop()
    {
        // Returning here means SaveTime never runs without a player and its control.
        if (LoadingPlayer == null || LoadingPlayer.Control == null)
            return;
        SaveTime();
        LoadingPlayer.Control.Stop();
    }
    public void SaveTime()
    {
        // The position is in milliseconds, and both the saved value and the sent value are whole
        // seconds, so 95400 ms becomes 95.
        float currentMs = LoadingPlayer.Control.GetCurrentTimeMs();
        if (!isTrailerPlayer)
        {
            UtilityClass.SetPlayedTime(PageStack.instance.SelectedPlayFilm.avFileid, (ulong)currentMs / 1000);
			RequestSendManager.sendWatched(PageStack.instance.SelectedPlayFilm.avFileid, (int)currentMs/1000);
		}
    }
        private string PrettyTimeFormat(TimeSpan time)
    {
       
        // Anything up to and including one hour shows as mm:ss, so exactly one hour shows as 60:00
        // with no hour field.
        if (time.TotalHours <= 1)
            return string.Format(MinutesFormat, (int)time.TotalMinutes, time.Seconds);
        // Above one hour the hour field appears, so 5400 seconds gives 01:30:00. Hours wraps at 24
        // because TimeSpan keeps days separately.
        return string.Format(HoursFormat, time.Hours, time.Minutes, time.Seconds);
    }

    #region Commands

    /// <summary>
    /// The branch follows the player's real state, not the IsPlaying field. The field is kept in
    /// step so SetCurrentPosition knows when to stop.
    /// </summary>
    public void ToggleIsPlaying()
    {
        if (LoadingPlayer.Control.IsPlaying())
        {
            PlayPause.sprite = Play;
            LoadingPlayer.Control.Pause();
            OverLay.sprite = PauseOverlay;
            IsPlaying = false;
        }
        else
        {
            PlayPause.sprite = Pause;
            LoadingPlayer.Control.Play();
            IsPlaying = true;
            OverLay.sprite = PlayOverlay;
        }

    }
    #endregion
}
