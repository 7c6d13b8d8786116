// Stand-in for UnityEngine.UI's InputField (Unity UI package, not available here), with the text
// entry that TMPro's TMP_InputField shares.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : TextEntry<Text, InputField.OnChangeEvent, InputField.SubmitEvent>
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        protected override void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
        }
    }

    public abstract class TextEntry<TLabel, TChange, TSubmit> : Selectable
        where TLabel : Graphic where TChange : UnityEvent<string>, new() where TSubmit : UnityEvent<string>, new()
    {
        [SerializeField] protected TLabel m_TextComponent;
        [SerializeField] protected string m_Text = "";
        [SerializeField] protected TChange m_OnValueChanged = new TChange();
        [SerializeField] protected TSubmit m_OnEndEdit = new TSubmit();

        public TLabel textComponent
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
            // The value is stored as given; Unity's InputField also cuts it to characterLimit and
            // drops characters its content type rejects.
            set
            {
                value ??= "";
                bool changed = m_Text != value;
                m_Text = value;
                UpdateLabel();
                if (changed) m_OnValueChanged.Invoke(value);
            }
        }

        public TChange onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public TSubmit onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public bool isFocused => s_Selected == this;

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected abstract void UpdateLabel();
    }
}
