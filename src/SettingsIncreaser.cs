/*
 * Each click steps a setting by a fixed amount, clamped by PersistedSettings to its list of
 * values.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsIncreaser : MonoBehaviour
{
	public PersistedSettings.Setting setting;
	public int increase;

	void Start()
	{
		GetComponent<Button>().onClick.AddListener(() =>
		{
			GetComponentInParent<PersistedSettings>().Increase(setting, increase);
		});
	}
}
