/*
 * Shows this object only while its setting is 0 and hides it for any other value.
 */
using IceEngine;
using UnityEngine;
using UnityEngine.UI;

public class SettingsEnableWhenZero : MonoBehaviour
{
	public PersistedSettings.Setting setting;
	
	void Awake()
	{
		var persistedSettings = GetComponentInParent<PersistedSettings>();
		persistedSettings.OnSettingsChange += (setting, newValue) =>
		{
			if (setting != this.setting)
			{
				return;
			}
			
			gameObject.SetActive(newValue == 0);
		};
	}
}
