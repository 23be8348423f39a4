using UnityEngine;

/// <summary>
/// Holds the aspect ratio and resolution indices, the populator and the settings reference.
/// </summary>
public class SettingSetterAspectRatioAndResolution : MonoBehaviour
{
	private bool updateNeeded;
	private int aspectRatioIndex;
	private int resolutionIndex;
	private SettingsResolutionPopulator storage;
	private PersistedSettings persistedSettings;

	void Awake()
	{
		storage = GetComponent<SettingsResolutionPopulator>();
		persistedSettings = GetComponent<PersistedSettings>();
		persistedSettings.OnSettingsChange += (setting, newValue) =>
		{
			if (setting == PersistedSettings.Setting.ASPECT_RATIO)
			{
				// The resolution list follows the aspect ratio.
				aspectRatioIndex = newValue;
				storage.SetResolutionList(newValue);
				updateNeeded = true;
			}
			else if (setting == PersistedSettings.Setting.RESOLUTION)
			{
				resolutionIndex = newValue;
				updateNeeded = true;
			}
		};
	}

	/// <summary>
	/// Applies the chosen resolution once per change, after all of a frame's changes.
	/// </summary>
	void Update()
	{
		if (!updateNeeded)
		{
			return;
		}
		updateNeeded = false;
		Resolution res = storage.GetResolution(aspectRatioIndex, resolutionIndex);
		Screen.SetResolution(res.width, res.height, Screen.fullScreen);
	}
}
