/*
 * Turns fullscreen on when FULLSCREEN changes to 1 and off for any other value.
 */
using UnityEngine;

public class SettingSetterFullscreen : MonoBehaviour
{
	void Awake()
	{
		GetComponent<PersistedSettings>().OnSettingsChange += (setting, newValue) =>
		{
			if (setting != PersistedSettings.Setting.FULLSCREEN)
			{
				return;
			}
			
			Screen.fullScreen = newValue == 1;
		};
	}
}
