using UnityEngine;

namespace Unity.VideoHelper
{
    /// <summary>
    /// Puts a player in front of the rest of the interface on a full screen, and back.
    /// </summary>
    public class DisplayController : IDisplayController
    {
        public bool IsFullscreen { get; private set; }

        public static IDisplayController ForDisplay(int display)
        {
            return new DisplayController();
        }

        public void ToFullscreen(RectTransform target)
        {
            target.SetAsLastSibling();
            Screen.fullScreen = true;
            IsFullscreen = true;
        }

        public void ToNormal()
        {
            Screen.fullScreen = false;
            IsFullscreen = false;
        }
    }
}
