/*
 * Keeps each setting as an integer, both in memory and in PlayerPrefs, and broadcasts every change
 * through OnSettingsChange. Awake fills the choice lists and adds the resolution populator and the
 * setter components, several of which subscribe to the event. Start then restores every setting
 * through Set, so those listeners apply the saved or default values. An enumerated setting holds
 * an index into its text list; Increase clamps to that list and GetTextValue reads from it. Static
 * callers reach the instance on ScreenManager's object through GetStatic.
 */
using System;
using System.Collections.Generic;
using IceEngine;
using UnityEngine;


public class PersistedSettings : MonoBehaviour
{
	public enum Setting
	{
		VOLUME,
		SHOW_MESSAGES,
		AIM_ASSIST_LINE,
		CUE_SENSITIVITY,
		RESOLUTION,
		ASPECT_RATIO,
		GRAPHICS,
		FULLSCREEN,
		MUSIC_VOLUME,
		VSYNC,
		LANGUAGE
	}
	
	public delegate void SettingsChanged(Setting setting, int newValue);
	public event SettingsChanged OnSettingsChange;

	private const string playerPrefPrefix = "SETTINGS_";
	private Dictionary<Setting, int> settingsDic = new Dictionary<Setting, int>();
	private Dictionary<Setting, List<string>> enumeratedValues = new Dictionary<Setting, List<string>>();
	private SettingsResolutionPopulator resolutionPopulator;
	private bool isQuitting;

	
	void Awake()
	{
		// The empty handler keeps the event non-null, so Set can invoke it before any listener has
		// subscribed.
		OnSettingsChange += (setting, newValue) => { };
		
		GenerateContent();
		
		// On an active object each added component's Awake runs as it is added, so the listeners
		// subscribe before Start raises the restore events.
		resolutionPopulator = gameObject.AddComponent<SettingsResolutionPopulator>();
		gameObject.AddComponent<SettingSetterVolume>();
		gameObject.AddComponent<SettingSetterAspectRatioAndResolution>();
		gameObject.AddComponent<SettingSetterFullscreen>();
		gameObject.AddComponent<SettingSetterGraphics>();
		gameObject.AddComponent<SettingSetterMusicVolume>();
		gameObject.AddComponent<SettingSetterVsync>();
		gameObject.AddComponent<SettingSetterLanguage>();
	}
	
	void Start()
	{
		RestoreSettings();
	}

	private void GenerateContent()
	{
		enumeratedValues[Setting.GRAPHICS] = new List<string>()
		{
			"#GRAPHICS_LOW".String(),
			"#GRAPHICS_MEDIUM".String(),
			"#GRAPHICS_HIGH".String()
		};
		enumeratedValues[Setting.LANGUAGE] = new List<string>()
		{
			"English".String(),
			"Finnish".String(),
			"Russian".String(),
			"Polish".String(),
			"Swedish".String()
		};
	}

	public void SetEnumeratedContent(Setting setting, List<string> content)
	{
		enumeratedValues[setting] = content;
	}

	/// <summary>
	/// Loads settings from playerprefs, or reverts to default values
	/// </summary>
	public void RestoreSettings()
	{
		Debug.Log("restoring");
		foreach (Setting setting in Enum.GetValues(typeof(Setting)))
		{
			// The key is the prefix plus the enum name, e.g. SETTINGS_VOLUME; a missing key takes
			// the default, and Set then writes it back.
			int value = PlayerPrefs.GetInt(playerPrefPrefix + setting, GetDefaultValue(setting));
			Set(setting, value);
		}
	}

	int GetDefaultValue(Setting s)
	{
		switch (s)
		{
			case Setting.RESOLUTION:
				return resolutionPopulator.GetCurrentResolutionIndex();
			case Setting.ASPECT_RATIO:
				return resolutionPopulator.GetCurrentAspectRatioIndex();
			default:
				return GetDefaultValueStatic(s);
		}
	}

	/// <summary>
	/// The volume defaults use a 0–100 scale. RESOLUTION and ASPECT_RATIO have no entry here, so
	/// they log an error and get 0.
	/// </summary>
	private static int GetDefaultValueStatic(Setting s)
	{
		switch (s)
		{
			case Setting.VOLUME:
				return 50;
			case Setting.SHOW_MESSAGES:
				return 1;
			case Setting.AIM_ASSIST_LINE:
				return 2;
			case Setting.CUE_SENSITIVITY:
				return 1;
			case Setting.GRAPHICS:
				return 2;
			case Setting.FULLSCREEN:
				return 1;
			case Setting.MUSIC_VOLUME:
				return 25;
			case Setting.VSYNC:
				return 1;
			case Setting.LANGUAGE:
				return 0;
			default:
				Debug.LogError("No default value set for " + s);
				return 0;
		}
	}

	public void Set(Setting setting, int value)
	{
		// The value is stored before notifying, so listeners that call Get see the new value; it
		// is persisted last.
		settingsDic[setting] = value;
		OnSettingsChange(setting, value);
		PlayerPrefs.SetInt(playerPrefPrefix + setting, value);
	}
	
	public int Get(Setting setting)
	{
		// Throws KeyNotFoundException for a setting not yet set; RestoreSettings fills every
		// setting.
		return settingsDic[setting];
	}

	public static int GetStatic(Setting setting)
	{
		PersistedSettings settings = ScreenManager.Instance.GetComponent<PersistedSettings>();
		if (settings == null)
		{
			Debug.LogWarning("Couldn't find PersistedSettings component!");
			return GetDefaultValueStatic(setting);
		}
		return settings.Get(setting);
	}

	public void Increase(Setting setting, int amount)
	{
		int value = Get(setting);
		value += amount;
		// The range is 0 to the list's last index, e.g. GRAPHICS at 2 plus 1 is clamped back to 2.
		value = Mathf.Clamp(value, GetMinValue(setting), GetMaxValue(setting));
		Set(setting, value);
	}

	private int GetMaxValue(Setting setting)
	{
		return enumeratedValues[setting].Count - 1;
	}

	private int GetMinValue(Setting setting)
	{
		return 0;
	}

	public string GetTextValue(Setting setting)
	{
		int value = Get(setting);
		try
		{
			// e.g. LANGUAGE 1 yields the second language name. A missing list or an out-of-range
			// index logs a message and returns null.
			return enumeratedValues[setting][value];
		}
		catch (KeyNotFoundException e)
		{
			Debug.Log("Couldn't find " + setting + " from text value dictionary");
			return null;
		}
		catch (ArgumentOutOfRangeException e)
		{
			Debug.Log("Couldn't find text with index " + value + " for " + setting);
			return null;
		}
	}
	
	void OnDestroy()
	{
		// When quitting, OnApplicationQuit runs before OnDestroy, so this restore happens only
		// when the object is destroyed during play.
		if (!isQuitting)
		{
			ScreenManager.Instance.GetComponent<PersistedSettings>().RestoreSettings();
		}
	}

	void OnApplicationQuit()
	{
		isQuitting = true;
	}
}
