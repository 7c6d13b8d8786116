// Stand-in for TextMesh Pro's TMP_Text, TextMeshProUGUI and TMP_InputField (TMPro package, not available here).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected string m_Text = "";
        [SerializeField] protected OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected SubmitEvent m_OnEndEdit = new SubmitEvent();

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                bool changed = m_Text != value;
                m_Text = value;
                UpdateLabel();
                if (changed) m_OnValueChanged.Invoke(value);
            }
        }

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public bool isFocused => s_Selected == this;

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        // The label always ends with a zero-width space, as TextMesh Pro shows it.
        void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text + "\u200B";
        }
    }
}
