/*
 * At start, applies the stored graphics level as the quality level, then reapplies the stored
 * vsync count over that level's own.
 */
using UnityEngine;

public class SettingSetterGraphics : MonoBehaviour
{
    void Start()
    {
        int value = PersistedSettings.GetStatic(PersistedSettings.Setting.GRAPHICS);
        QualitySettings.SetQualityLevel(value);
        QualitySettings.vSyncCount = GetComponent<PersistedSettings>().Get(PersistedSettings.Setting.VSYNC);
    }
}
