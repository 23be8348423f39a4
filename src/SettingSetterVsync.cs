/*
 * Passes each VSYNC change straight to Unity's vSyncCount: 0 turns vsync off, and 1 waits for
 * every vertical blank.
 */
using UnityEngine;

public class SettingSetterVsync : MonoBehaviour
{
    void Awake()
    {
        GetComponent<PersistedSettings>().OnSettingsChange += (setting, newValue) =>
        {
            if (setting != PersistedSettings.Setting.VSYNC)
            {
                return;
            }

            QualitySettings.vSyncCount = newValue;
        };
    }
}
