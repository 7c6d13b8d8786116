/*
 * Contract for moving a player between full-screen and normal display.
 */
using UnityEngine;

namespace Unity.VideoHelper
{
    public interface IDisplayController
    {
        bool IsFullscreen { get; }

        void ToFullscreen(RectTransform target);

        void ToNormal();
    }
}
