/*
 * On each VOLUME change, clamps the value to 0–100 and sets the global listener volume as a
 * fraction, so 50 gives 0.5.
 */
using IceEngine;
using UnityEngine;

public class SettingSetterVolume : MonoBehaviour
{
	void Awake()
	{
		GetComponent<PersistedSettings>().OnSettingsChange += (setting, newValue) =>
		{
			if (setting != PersistedSettings.Setting.VOLUME)
			{
				return;
			}
			
			newValue = Mathf.Clamp(newValue, 0, 100);
			AudioListener.volume = newValue/100f;
		};
	}
}
