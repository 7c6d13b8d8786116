/*
 * Attaches click and double-click actions to an Image through one ClickHandler on its object. Each
 * call replaces the earlier action of the same kind.
 */
using System;
using UnityEngine.UI;

namespace Unity.VideoHelper
{
    public static class ImageExtensions
    {
        public static void OnClick(this Image image, Action action)
        {
            Handler(image).Click = action;
        }

        public static void OnDoubleClick(this Image image, Action action)
        {
            Handler(image).DoubleClick = action;
        }

        private static ClickHandler Handler(Image image)
        {
            ClickHandler handler = image.GetComponent<ClickHandler>();
            // Only the first call adds the component, and later calls reuse it.
            if (handler == null)
                handler = image.gameObject.AddComponent<ClickHandler>();
            return handler;
        }
    }
}
