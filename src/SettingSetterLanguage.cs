/*
 * At start, loads translations for the stored language index.
 */
using IceEngine;
using UnityEngine;

public class SettingSetterLanguage : MonoBehaviour
{
    /// <summary>
    /// The order matches the language names listed in PersistedSettings, so index 1 loads "fi".
    /// </summary>
    private string[] languages = new []
    {
        "en",
        "fi",
        "ru",
        "pl",
        "sv"
    };
    
    void Start()
    {
        int value = PersistedSettings.GetStatic(PersistedSettings.Setting.LANGUAGE);
        Translate.Load(languages[value]);
    }
}
