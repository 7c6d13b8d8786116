/*
 * Buttons that move a scrollbar by a fixed step and keep the paired buttons' interactable state in
 * sync.
 */
using UnityEngine;
using UnityEngine.UI;

public class scroll : MonoBehaviour
{

    /// <summary>
    /// A step of 0.2 means five presses cover the scrollbar's full 0 to 1 range.
    /// </summary>
    private float Step = .2f;
    public Scrollbar Target;
    public Button TheOtherButton;

    public void Increment()
    {
        
        if (Target == null || TheOtherButton == null)
        {
            throw new System.Exception("Setup ScrollbarIncrementer first!");
        }

        Target.value = Mathf.Clamp(Target.value + Step, 0, 1);
        // This button turns off at the end of the range. The opposite button turns back on, since
        // the scrollbar can now move the other way.
        GetComponent<Button>().interactable = (Target.value == 1)?false:true;
        TheOtherButton.interactable = true;
    }

    public void Decrement()
    {
        if (Target == null || TheOtherButton == null)
        {
            throw new System.Exception("Setup ScrollbarIncrementer first!");
        }


        Target.value = Mathf.Clamp(Target.value - Step, 0, 1);
        GetComponent<Button>().interactable = (Target.value == 0) ? false : true;
        TheOtherButton.interactable = true;
    }
}
