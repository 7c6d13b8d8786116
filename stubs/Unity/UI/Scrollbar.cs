// Stand-in for UnityEngine.UI's Scrollbar, Slider and ScrollRect (Unity UI package, not available here).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Scrollbar : ValueSelectable<Scrollbar.ScrollEvent>
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
    }

    public class Slider : ValueSelectable<Slider.SliderEvent>
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
    }

    // The value Scrollbar and Slider share: kept in 0..1, its event fired when it changes.
    public abstract class ValueSelectable<TEvent> : Selectable where TEvent : UnityEvent<float>, new()
    {
        [SerializeField] protected float m_Value;
        [SerializeField] protected TEvent m_OnValueChanged = new TEvent();

        public float value { get => m_Value; set => Set(value, true); }
        public TEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool send)
        {
            // This stub always clamps to 0..1 and has no minValue, maxValue or wholeNumbers,
            // unlike Unity's Slider, which clamps to its own minValue..maxValue range.
            input = Mathf.Clamp01(input);
            if (m_Value == input) return;
            m_Value = input;
            if (send) m_OnValueChanged.Invoke(input);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] protected bool m_Horizontal = true;

        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
    }
}
