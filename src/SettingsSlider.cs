/*
 * Keeps a slider and a setting in step. Moving the slider stores its value, truncated to an
 * integer, and each change to the setting moves the slider.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsSlider : MonoBehaviour
{
	public PersistedSettings.Setting setting;

	private bool ignoreChanges;
	
	void Start()
	{
		PersistedSettings persistedSettings = GetComponentInParent<PersistedSettings>();
		Slider slider = GetComponent<Slider>();
		slider.onValueChanged.AddListener((newValue) =>
		{
			if (ignoreChanges)
			{
				return;
			}
			
			persistedSettings.Set(setting, (int) newValue);
		});
		
		persistedSettings.OnSettingsChange += (setting, newValue) =>
		{
			if (setting != this.setting)
			{
				return;
			}
			
			// This flag stops the slider's change listener from calling Set again, so one change
			// doesn't loop back through the event.
			ignoreChanges = true;
			slider.value = newValue;
			ignoreChanges = false;
		};
	}
}
