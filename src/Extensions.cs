public static class Extensions
{
    public static bool IsNullOrEmpty(this string s)
    {
        return string.IsNullOrEmpty(s);
    }

    /// <summary>
    /// Truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
    /// </summary>
    public static int ToInt(this float f)
    {
        return (int)f;
    }
}
