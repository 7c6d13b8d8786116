using System;
using System.Collections;
using UnityEngine;

namespace Unity.VideoHelper.Animation
{
    /// <summary>
    /// Plays In or Out over a duration in seconds, handing each value to a setter. Curves are read
    /// over 0..1. A new Animate call supersedes the one running.
    /// </summary>
    public class AnimationCurveAnimator : MonoBehaviour
    {
        public AnimationCurve In;
        public AnimationCurve Out;
        public float InDuration = 0.5f;
        public float OutDuration = 0.5f;

        private int current;

        public void Animate(AnimationCurve curve, float duration, Action<float> setter)
        {
            current++;
            StartCoroutine(Run(curve, duration, setter, current));
        }

        private IEnumerator Run(AnimationCurve curve, float duration, Action<float> setter, int id)
        {
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                setter(curve.Evaluate(t / duration));
                yield return null;
                if (id != current)
                    yield break;
            }
            setter(curve.Evaluate(1));
            if (curve == Out)
                OutFinished();
        }

        /// <summary>
        /// Runs when an Out animation has reached its end.
        /// </summary>
        protected virtual void OutFinished()
        {
        }
    }
}
