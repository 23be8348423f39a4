/*
 * Button that chooses one fixed value for a setting. Clicking stores that value, and each change
 * to the setting shows this button pressed only while the stored value equals its own.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsButton : MonoBehaviour
{
	public PersistedSettings.Setting setting;
	public int value;

	void Awake()
	{
		var persistedSettings = GetComponentInParent<PersistedSettings>();
		var animator = GetComponent<Animator>();
		persistedSettings.OnSettingsChange += (setting, newValue) =>
		{
			if (setting != this.setting)
			{
				return;
			}

			if (newValue != value)
			{
				animator.SetTrigger("Normal");
			}
			else
			{
				animator.SetTrigger("Pressed");
			}
		};
		GetComponent<Button>().onClick.AddListener(() =>
		{
			// The button shows pressed at once; Set then raises the change event, which updates
			// every button for this setting.
			animator.SetTrigger("Pressed");
			persistedSettings.Set(setting, value);
		});
	}
}
