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
}
