using UnityEngine;

/// <summary>
/// Holds the aspect ratio and resolution indices, the populator and the settings reference.
/// </summary>
public class SettingSetterAspectRatioAndResolution : MonoBehaviour
{
	private bool updateNeeded;
	private int aspectRatioIndex = -1;
	private int resolutionIndex = -1;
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
				updateNeeded |= newValue != aspectRatioIndex;
				aspectRatioIndex = newValue;
				storage.SetResolutionList(newValue);
			}
			else if (setting == PersistedSettings.Setting.RESOLUTION)
			{
				updateNeeded |= newValue != resolutionIndex;
				resolutionIndex = newValue;
			}
		};
	}

	/// <summary>
	/// The restored choice is applied at start, so a script that sets the resolution in its own
	/// Start afterwards (ResolutionChanger's lower resolution) is not undone.
	/// </summary>
	void Start()
	{
		Update();
	}

	/// <summary>
	/// Applies the chosen resolution once per change, after all of a frame's changes; setting the
	/// same value again (RestoreSettings) applies nothing.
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
