using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Unity.VideoHelper
{
    /// <summary>
    /// Sends a pointer click to Click, or to DoubleClick when it is the second of a double click.
    /// </summary>
    public class ClickHandler : MonoBehaviour, IPointerClickHandler
    {
        public Action Click;
        public Action DoubleClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.clickCount == 2)
                DoubleClick?.Invoke();
            else
                Click?.Invoke();
        }
    }
}
