/*
 * Shows this object while its setting is non-zero and hides it whenever the setting changes to 0.
 */
using IceEngine;
using UnityEngine;
using UnityEngine.UI;

public class SettingsDisableWhenZero : MonoBehaviour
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
			
			gameObject.SetActive(newValue != 0);
		};
	}
}
