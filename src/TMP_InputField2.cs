/*
 * A TextMesh Pro input field subclass that adds no members.
 */
using TMPro;

public class TMP_InputField2 : TMP_InputField
{
}
