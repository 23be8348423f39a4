using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Text of the current language. A table is Resources/Languages/&lt;language&gt;.txt with one
/// "#KEY=text" line per key; text may hold string.Format placeholders such as {0}.
/// </summary>
public static class Translate
{
    private static Dictionary<string, string> table = new Dictionary<string, string>();

    /// <summary>
    /// Replaces the current table; a missing table leaves the current one and logs a warning.
    /// </summary>
    public static void Load(string language)
    {
        TextAsset asset = Resources.Load<TextAsset>("Languages/" + language);
        if (asset == null)
        {
            Debug.LogWarning("No language table for " + language);
            return;
        }
        Dictionary<string, string> loaded = new Dictionary<string, string>();
        foreach (string line in asset.text.Split('\n'))
        {
            int separator = line.IndexOf('=');
            if (separator > 0)
            {
                loaded[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).TrimEnd('\r');
            }
        }
        table = loaded;
    }

    /// <summary>
    /// The text for the key, or the key itself when the table has no such key.
    /// </summary>
    public static string String(string key)
    {
        string text;
        return key != null && table.TryGetValue(key, out text) ? text : key;
    }

    public static string Format(string key, params object[] args)
    {
        return string.Format(String(key), args);
    }
}
