/*
 * Hides the search context menu when the pointer leaves this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class contextMenu : MonoBehaviour, IPointerExitHandler
{
    #region pointerHandler
    public void OnPointerExit(PointerEventData eventData)
    {
        ScreenManager.instance.searchContextMenu.SetActive(false);
    }
    #endregion
}
