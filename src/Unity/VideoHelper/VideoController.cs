using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace Unity.VideoHelper
{
    /// <summary>
    /// Plays ScreenManager.instance.SelectedUrl when VideoPlayButton is pressed, from the position
    /// saved for the selected film.
    /// </summary>
    public class VideoController : MonoBehaviour
    {
        public MediaPlayer Player;
        public GameObject VideoPlayButton;

        private bool ready;

        /// <summary>
        /// The position in whole seconds; until playback is ready it is the saved position, so
        /// leaving before playing keeps it.
        /// </summary>
        public ulong Time
        {
            get
            {
                if (!ready)
                    return UtilityClass.GetPlayedTime(PageStack.instance.SelectedPlayFilm.avFileid);
                return (ulong)(Player.Control.GetCurrentTimeMs() / 1000);
            }
        }

        void Awake()
        {
            Player.Events.AddListener(OnVideoEvent);
        }

        public void Play()
        {
            VideoPlayButton.SetActive(false);
            Player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, ScreenManager.instance.SelectedUrl, false);
        }

        private void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
        {
            string avFileid = PageStack.instance.SelectedPlayFilm.avFileid;
            switch (et)
            {
                case MediaPlayerEvent.EventType.ReadyToPlay:
                    // A saved position past the end starts from the beginning.
                    ulong start = UtilityClass.GetPlayedTime(avFileid);
                    if (start * 1000 > mp.Info.GetDurationMs())
                        start = 0;
                    mp.Control.Seek(start * 1000);
                    mp.Control.Play();
                    ready = true;
                    break;
                case MediaPlayerEvent.EventType.FinishedPlaying:
                    // Watched to the end: the whole length is reported and the next play starts at 0.
                    RequestSendManager.sendWatched(avFileid, (int)(mp.Info.GetDurationMs() / 1000));
                    UtilityClass.SetPlayedTime(avFileid, 0);
                    mp.Control.Seek(0);
                    VideoPlayButton.SetActive(true);
                    break;
                case MediaPlayerEvent.EventType.Error:
                    VideoPlayButton.SetActive(true);
                    ScreenManager.instance.VideoPlayError.SetActive(true);
                    break;
            }
        }
    }
}
