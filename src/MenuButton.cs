/*
 * A menu button with a selected and an unselected look: onClicked and onOtherButtonClicked swap
 * the Image sprite, the optional icon and the Button's SpriteState, and SetEnable switches whether
 * it can be clicked. Awake must run first, since it fetches the Button that every other method
 * writes to.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButton : MonoBehaviour {
    //Sprite images
    public Sprite selected, notSlected, Hover,NonInteractable;

    //GameObjects
    public GameObject ButtonObject;
    public GameObject selectedIcon;

    //Logic
    public bool isSelected;
    public Button button;

    public void onClicked()
    {
        isSelected = true;
        ButtonObject.GetComponent<Image>().sprite = selected;
        if (selectedIcon != null)
        {
            selectedIcon.SetActive(true);
        }
        // While selected, hovering and pressing both keep the selected sprite, so the button does
        // not flick back to its hover look.
        setSprite(notSlected, selected, selected);

    }

    public void onOtherButtonClicked()
    {
        ButtonObject.GetComponent<Image>().sprite = notSlected;
        if (selectedIcon != null)
        {
            selectedIcon.SetActive(false);
        }
        setSprite(notSlected, Hover, selected);
    }

    void Awake()
    {
        button = ButtonObject.GetComponent<Button>();

        button.image.sprite = notSlected;
        setSprite(notSlected, Hover, selected);

    }

    public void SetEnable(bool enable)
    {
        if (enable)
        {
            setSprite(selected,selected,selected);
            button.interactable = true;
        }
        else
        {
            setSprite(NonInteractable, NonInteractable, NonInteractable);
            button.interactable = false;
        }
    }
    /// <summary>
    /// Going by the assignments, the first argument fills disabledSprite rather than a normal
    /// state; the Image's own sprite is set separately by the callers.
    /// </summary>
    void setSprite(Sprite NotSelected,Sprite hover,Sprite Selected)
    {
        SpriteState spriteState;
        spriteState = new SpriteState();
        spriteState.disabledSprite = (NotSelected);
        spriteState.highlightedSprite = (hover);
        spriteState.pressedSprite = (Selected);
        button.spriteState = spriteState;
    }
    // Update is called once per frame
    void Update()
    {

    }
}
