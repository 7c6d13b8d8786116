// Stand-in for UnityEngine.UI's Toggle and ToggleGroup (Unity UI package, not available here).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] protected bool m_IsOn;
        [SerializeField] protected ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value); }

        public ToggleGroup group
        {
            get => m_Group;
            // Unlike Unity, joining a group while on switches no other member off.
            set
            {
                m_Group = value;
                if (value != null) value.RegisterToggle(this);
            }
        }

        /// <summary>
        /// eventData is ignored; Unity's Toggle flips only on the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) isOn = !isOn;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null) m_Group.RegisterToggle(this);
        }

        // In a group the others are switched off (their events fire) before this one reports;
        // the last toggle on stays on unless the group allows switching off.
        void Set(bool value)
        {
            if (m_IsOn == value) return;
            if (m_Group != null)
            {
                m_Group.RegisterToggle(this);
                if (!value && !m_Group.m_AllowSwitchOff && !m_Group.AnyOtherOn(this)) return;
            }
            m_IsOn = value;
            if (value && m_Group != null) m_Group.SwitchOthersOff(this);
            onValueChanged.Invoke(value);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] internal bool m_AllowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        List<Toggle> Others(Toggle toggle) => m_Toggles.FindAll(t => t != null && t != toggle && t.group == this);

        internal bool AnyOtherOn(Toggle toggle) => Others(toggle).Exists(t => t.isOn);

        internal void SwitchOthersOff(Toggle toggle)
        {
            foreach (var t in Others(toggle)) t.isOn = false;
        }
    }
}
