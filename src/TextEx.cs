using ArabicSupport;
using UnityEngine.UI;

/// <summary>
/// Writes Persian text into a plain Text, shaped by ArabicFixer.
/// </summary>
public static class TextEx
{
    public static void SetText(this Text text, string value, bool showTashkeel = false, bool useHinduNumbers = false)
    {
        text.text = ArabicFixer.Fix(value ?? "", showTashkeel, useHinduNumbers);
    }

    /// <summary>
    /// ArabicFixer.Fix shapes line by line, so the lines keep their top-to-bottom order.
    /// </summary>
    public static void SetTextAndWrap(this Text text, string value, bool showTashkeel = false, bool useHinduNumbers = false)
    {
        SetText(text, value, showTashkeel, useHinduNumbers);
    }
}
