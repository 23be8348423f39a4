/*
 * Loads translations on Awake for the saved language preference, defaulting to "en".
 */
using IceEngine;
using UnityEngine;

public class TranslateLoader : MonoBehaviour {
    public static string languageKey = "Localization";

    void Awake() {
        string loca = PlayerPrefs.GetString(languageKey, "en");
        Translate.Load(loca);
    }
}
