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

    public class TMP_InputField : TextEntry<TMP_Text, TMP_InputField.OnChangeEvent, TMP_InputField.SubmitEvent>
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        // The label always ends with a zero-width space, as TextMesh Pro shows it.
        protected override void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text + "\u200B";
        }
    }
}
