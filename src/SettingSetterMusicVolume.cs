/*
 * On each MUSIC_VOLUME change, clamps the value to 0–100 and passes it to the sound manager as a
 * fraction, so 25 becomes 0.25. It then refreshes playback volume.
 */
using IceEngine;
using UnityEngine;

public class SettingSetterMusicVolume : MonoBehaviour
{
    void Awake()
    {
        GetComponent<PersistedSettings>().OnSettingsChange += (setting, newValue) =>
        {
            if (setting != PersistedSettings.Setting.MUSIC_VOLUME)
            {
	            return;
            }
            
            newValue = Mathf.Clamp(newValue, 0,  100);
            SoundManager.Instance.MusicVolume = newValue / 100f;
            SoundManager.Instance.RefreshVolume();
        };
    }
}
