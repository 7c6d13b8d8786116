/*
 * Fades a CanvasGroup in and shows the cursor when the mouse moves, then fades it out and hides
 * the cursor if the mouse is still at a periodic check. Update watches mouse motion each frame and
 * schedules that check hideDelay seconds after the last fade-in or check. ContrlollIn and
 * ContrlollNotIn pause and resume the auto-hide. Nothing runs until isEnabled is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Unity.VideoHelper.Animation
{
    public class CanvasGroupAnimator : AnimationCurveAnimator, IPointerEnterHandler, IPointerExitHandler
    {
        public CanvasGroup Group;
        private bool controlIn;
        /// <summary>
        /// True while the group counts as visible since the last idle check, so continued motion
        /// does not restart the fade-in.
        /// </summary>
        private bool isChanged = true;
        private bool isShown = false;
        public bool isEnabled = false;
        float nextupdate = 5f;
        float hideDelay = 5f;

        private void Update()
        {
            if (!isEnabled)
                return;

            if (!controlIn)
            {
                if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
                {
                    if (!isChanged)
                    {
                        isShown = true;
                        Animate(In, InDuration, x =>
                        {
                            Group.alpha = x;
                        });
                        // Restarts the idle timer from the whole second, e.g. Time.time 12.7 gives
                        // a check at 17.
                        nextupdate = Mathf.FloorToInt(Time.time) + hideDelay;
                    }

                    Cursor.visible = true;
                    isChanged = true;
                }
            }

            if (Time.time >= nextupdate)
            {
                nextupdate = Mathf.FloorToInt(Time.time) + hideDelay;
                UpdateEverySecond();
            }
        }

        void UpdateEverySecond()
        {
            if (controlIn)
                return;

            // Hides only if the mouse is still during this exact frame.
            if (Input.GetAxis("Mouse X") == 0 && Input.GetAxis("Mouse Y") == 0)
            {
                if (isChanged)
                {
                    isShown = false;
                    Animate(Out, OutDuration, x =>
                    {
                        Group.alpha = x;
                    });
                    Cursor.visible = false;
                }

                isChanged = false;
            }
        }

        public void ContrlollIn()
        {
            if (!isShown)
            {
                Animate(In, InDuration, x =>
                {
                    Group.alpha = x;
                });
            }

            // While set, mouse motion is ignored and the idle check returns early.
            controlIn = true;
            Cursor.visible = true;
        }

        public void ContrlollNotIn()
        {
            controlIn = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {

        }

        public void OnPointerExit(PointerEventData eventData)
        {

        }
    }
}
