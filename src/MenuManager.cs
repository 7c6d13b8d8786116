/*
 * Runs a tab bar of eight toggles, with one onValueChangedN handler per toggle index N. When a
 * toggle turns on, its handler asks PageStack to open the matching page and then passes N to the
 * shared sprite step. Tabs 5, 6, 7 and 0 first pass a login check through ScreenManager's profile
 * menu, and on failure they move the selection to the NULLPAGE toggle. handleButtonAnimeSprite
 * swaps the tab's sprite and locks the selected tab against more clicks. enableToggleFromCode and
 * InteractableButton let other code select or unlock a tab by PageName.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class menuManager : MonoBehaviour
{
    /// <summary>
    /// image, whiteSprite, selectSprite and ToggleList are parallel lists read with the same index,
    /// so each needs an entry at every index 1 to 7, and ToggleList also at 0.
    /// </summary>
    public List<Image> image;
    public List<Sprite> whiteSprite;
    public List<Sprite> selectSprite;
    public List<Toggle> ToggleList;
    public int count = 8;


    /// <summary>
    /// The PageName value is cast straight to an index, so the enum's numeric order must match the
    /// order of ToggleList.
    /// </summary>
    public void enableToggleFromCode(PageName name)
	{
        ToggleList[(int)name].isOn = true;
	}

    public void onValueChanged1(bool on)
    {
        int i = 1;
        if (on)
        {
            PageStack.instance.OnHomeClicked();
        }
        handleButtonAnimeSprite(on, i);
    }
    public void onValueChanged2(bool on)
    {
        int i = 2;
        if (on)
        {
            PageStack.instance.OnCategoryClicked(false);
        }
        handleButtonAnimeSprite(on, i);

    }
    public void onValueChanged3(bool on)
    {
        int i = 3;
        if (on)
        {
            PageStack.instance.OnDownloadClicked();

        }
        handleButtonAnimeSprite(on, i);
    }
    public void onValueChanged4(bool on)
    {
        int i = 4;
        if (on)
        {
            PageStack.instance.OnSupportClicked();

        }
        handleButtonAnimeSprite(on, i);
    }
    public void onValueChanged5(bool on)
    {
        int i = 5;
        if (on)
        {
            // On a failed login check the selection moves to the NULLPAGE toggle, and the method
            // returns before the sprite step, so this tab's image is left unchanged.
            if (!ScreenManager.instance.profileMenu.isLoginCheckWhenClicked())
            {
                enableToggleFromCode(PageName.NULLPAGE);
                return;
            }
            PageStack.instance.OnLikedClicked();

        }
        handleButtonAnimeSprite(on, i);
    }
    public void onValueChanged6(bool on)
    {
        int i = 6;
        if (on)
        {
            if (!ScreenManager.instance.profileMenu.isLoginCheckWhenClicked())
            {
                enableToggleFromCode(PageName.NULLPAGE);
                return;
            }
            PageStack.instance.OnLockClicked();
        }
        handleButtonAnimeSprite(on, i);
    }
    public void onValueChanged7(bool on)
    {
        int i = 7;
        if (on)
        {
            if (!ScreenManager.instance.profileMenu.isLoginCheckWhenClicked())
            {
                enableToggleFromCode(PageName.NULLPAGE);
                return;
            }
            PageStack.instance.OnSeenClicked();
        }
        handleButtonAnimeSprite(on, i);
    }
    /// <summary>
    /// The profile tab has no sprite swap. It only blocks clicks on itself while selected and
    /// allows them again when deselected.
    /// </summary>
    public void onValueChanged0(bool on)
    {
        int i = 0;
        if (on)
        {
            if (!ScreenManager.instance.profileMenu.isLoginCheckWhenClicked())
            {
                enableToggleFromCode(PageName.NULLPAGE);
                return;
            }
            PageStack.instance.OnProfileClicked();
            ToggleList[i].interactable = false;

        }
        else
        {
            ToggleList[i].interactable = true;
        }
    }

    /// <summary>
    /// A selected tab shows its select sprite and becomes non-interactable, so clicking it again
    /// does nothing. Deselecting restores the white sprite and interactivity.
    /// </summary>
    public void handleButtonAnimeSprite(bool on, int i)
    {
        if (on)
        {
            image[i].sprite = selectSprite[i];
            ToggleList[i].interactable = false;
        }
        else
        {
            ToggleList[i].interactable = true;
            image[i].sprite = whiteSprite[i];
        }

    }
    /// <summary>
    /// Unlocks a tab that handleButtonAnimeSprite or onValueChanged0 made non-interactable, without
    /// changing its selection or sprite.
    /// </summary>
    public void InteractableButton(PageName name)
	{
        ToggleList[(int)name].interactable = true;
    }
}
