// Stand-in for UnityEngine.UI's Scrollbar, Slider and ScrollRect (Unity UI package, not available here).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] protected float m_Value;
        [SerializeField] protected ScrollEvent m_OnValueChanged = new ScrollEvent();

        public float value { get => m_Value; set => Set(value, true); }
        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool send)
        {
            input = Mathf.Clamp01(input);
            if (m_Value == input) return;
            m_Value = input;
            if (send) m_OnValueChanged.Invoke(input);
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] protected float m_Value;
        [SerializeField] protected SliderEvent m_OnValueChanged = new SliderEvent();

        public float value { get => m_Value; set => Set(value, true); }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool send)
        {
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
