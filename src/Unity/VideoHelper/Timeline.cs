using UnityEngine;
using UnityEngine.UI;

namespace Unity.VideoHelper
{
    /// <summary>
    /// The played part of a video as the fill of an image, 0 to 1.
    /// </summary>
    public class Timeline : MonoBehaviour
    {
        public Image Played;

        public float Position
        {
            set { Played.fillAmount = float.IsNaN(value) ? 0 : Mathf.Clamp01(value); }
        }
    }
}
