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
    /// Shapes each line on its own, so the lines keep their top-to-bottom order.
    /// </summary>
    public static void SetTextAndWrap(this Text text, string value, bool showTashkeel = false, bool useHinduNumbers = false)
    {
        string[] lines = (value ?? "").Replace("\r", "").Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            lines[i] = ArabicFixer.Fix(lines[i], showTashkeel, useHinduNumbers);
        }
        text.text = string.Join("\n", lines);
    }
}
