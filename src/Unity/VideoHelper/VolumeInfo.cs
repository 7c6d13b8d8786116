using System;
using UnityEngine;

namespace Unity.VideoHelper
{
    /// <summary>
    /// The volume icon shown from Minimum up to the next entry's Minimum.
    /// </summary>
    [Serializable]
    public class VolumeInfo
    {
        public float Minimum;
        public Sprite Sprite;
    }
}
