/*
 * Fades a CanvasGroup's alpha with the base animator's Animate calls, skipping every fade while
 * open is set or the object is inactive, and deactivating the object from the OutFinished
 * override.
 */
using Unity.VideoHelper.Animation;
using UnityEngine;

public class MAnimation:AnimationCurveAnimator
{

    public CanvasGroup Group;
    bool controlIn;
    bool isShown;
    public int OutDuration2;
    public bool open;



    private void Update()
    {
    }
    public void show()
    {
        Group.alpha = 1f;
    }
    public void ContrlollIn()
    {
        if (open)
            return;
        if (gameObject.activeSelf == false)
            return;
        // The fade in runs for OutDuration2, while the fade out below uses OutDuration.
        Animate(this.In, this.OutDuration2, (x) => Group.alpha = x);
        controlIn = true;
    }
    public void ContrlollNotIn()
    {
        if (open)
            return;
        if (gameObject.activeSelf == false)
            return;
        Animate(this.Out, OutDuration, (x) =>
        {
            Group.alpha = x;
        });
        controlIn = false;
    }




    /// <summary>
    /// Deactivating here makes later fade calls return early until something reactivates the
    /// object.
    /// </summary>
    protected override void OutFinished()
    {
        gameObject.SetActive(false);
    }
}
