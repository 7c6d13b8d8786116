/*
 * Sets a fixed string on an RtlText in Awake, then prints its text, BaseText and RtlFix(BaseText)
 * for comparison.
 */
using UnityEngine;
using UPersian.Components;
using UPersian.Utils;

public class UPersianTextExample : MonoBehaviour
{
    [SerializeField] private RtlText upText;

    private void Awake()
    {
        upText.text = "سلام بدون نیاز به تغییر متن!";
        print(upText.text);
        print(upText.BaseText);
        print(UPersianUtils.RtlFix(upText.BaseText));
    }
}
