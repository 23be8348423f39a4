/// <summary>
/// Lets a key translate itself: "#KEY".String().
/// </summary>
public static class TranslateExtensions
{
    public static string String(this string key)
    {
        return Translate.String(key);
    }
}
