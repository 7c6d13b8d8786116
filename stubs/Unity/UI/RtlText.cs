// Stand-in for RTLTMPro's RTLTextMeshPro and UPersian's RtlText and UPersianUtils (packages not available here).
using ArabicSupport;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UPersian.Utils;

namespace RTLTMPro
{
    public class RTLTextMeshPro : TextMeshProUGUI
    {
        [SerializeField] protected string originalText = "";

        public string OriginalText => originalText;

        public override string text
        {
            get => base.text;
            set
            {
                originalText = value ?? "";
                base.text = ArabicFixer.Fix(originalText, true, false);
            }
        }
    }
}

namespace UPersian.Components
{
    // Keeps the text as given (BaseText) and hands it out shaped for display.
    public class RtlText : Text
    {
        public string BaseText => base.text;

        public override string text { get => base.text.RtlFix(); set => base.text = value; }
    }
}

namespace UPersian.Utils
{
    public static class UPersianUtils
    {
        public static string RtlFix(this string str) => ArabicFixer.Fix(str, true, false);
    }
}
