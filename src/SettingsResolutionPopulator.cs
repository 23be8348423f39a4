/*
 * Builds, from the screen's supported resolutions, one list per aspect ratio along with display
 * names for both settings. Awake publishes the ratio names as the ASPECT_RATIO choices, and
 * SetResolutionList later installs the resolution names of one ratio as the RESOLUTION choices.
 * For a ratio index, the name list and the Resolution list run in parallel, so a ratio index
 * together with a resolution index picks both a name and the Resolution it names.
 * PersistedSettings uses the current-index lookups as defaults.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SettingsResolutionPopulator : MonoBehaviour
{
	/// <summary>
	/// Keys are ratio indices from 0 upward, assigned in order of first appearance.
	/// </summary>
	private Dictionary<int, List<string>> aspectRatioToResolutionNames = new Dictionary<int, List<string>>();
	private Dictionary<int, List<Resolution>> aspectRatioToResolution = new Dictionary<int, List<Resolution>>();
	private PersistedSettings persistedSettings;

	/// <summary>
	/// Groups the screen's resolutions by aspect ratio, and names both for the settings lists.
	/// </summary>
	void Awake()
	{
		persistedSettings = GetComponent<PersistedSettings>();
		List<float> ratios = new List<float>();
		List<string> ratioNames = new List<string>();
		foreach (Resolution res in Screen.resolutions)
		{
			float ratio = (float)res.width / res.height;
			// Ratios within 0.001 share a group: 1366 x 768 (about 1.7786) joins 16:9 (about
			// 1.7778).
			int index = ratios.FindIndex(r => CloseEnough(r, ratio));
			if (index < 0)
			{
				index = ratios.Count;
				ratios.Add(ratio);
				int gcd = Gcd(res.width, res.height);
				// The name comes from the group's first resolution, reduced by the gcd: 1920 x
				// 1080 with gcd 120 gives "16:9".
				ratioNames.Add(res.width / gcd + ":" + res.height / gcd);
				aspectRatioToResolutionNames[index] = new List<string>();
				aspectRatioToResolution[index] = new List<Resolution>();
			}
			aspectRatioToResolutionNames[index].Add(res.width + " x " + res.height);
			aspectRatioToResolution[index].Add(res);
		}
		persistedSettings.SetEnumeratedContent(PersistedSettings.Setting.ASPECT_RATIO, ratioNames);
	}

	private static int Gcd(int a, int b)
	{
		// Euclid's algorithm: Gcd(1920, 1080) goes through (1080, 840), (840, 240), (240, 120) and
		// (120, 0), returning 120.
		return b == 0 ? a : Gcd(b, a % b);
	}

	/// <summary>
	/// An unknown ratio or resolution index logs a warning and returns the current window size.
	/// </summary>
	public Resolution GetResolution(int aspectRatioIndex, int resolutionIndex)
	{
		try
		{
			return aspectRatioToResolution[aspectRatioIndex][resolutionIndex];
		}
		catch (KeyNotFoundException e)
		{
			Debug.LogWarning("Couldn't find aspect ratio with index " + aspectRatioIndex);
			return new Resolution()
			{
				width = Screen.width,
				height = Screen.height
			};
		}
		catch (System.ArgumentOutOfRangeException e)
		{
			Debug.LogWarning("Couldn't find resolution with index " + aspectRatioIndex);
			return new Resolution()
			{
				width = Screen.width,
				height = Screen.height
			};
		}
	}

	/// <summary>
	/// Counts lists in dictionary enumeration order and returns the position of the first list
	/// holding the current width and height; refresh rate is ignored.
	/// </summary>
	public int GetCurrentAspectRatioIndex()
	{
		int index = 0;
		foreach (List<Resolution> list in aspectRatioToResolution.Values)
		{
			foreach (Resolution res in list)
			{
				if (res.width == Screen.currentResolution.width && res.height == Screen.currentResolution.height)
				{
					return index;
				}
			}
			index++;
		}
		Debug.LogWarning("Couldn't find current resolution " + Screen.width + " x " + Screen.height + " (and thus aspect ratio) from the list of resolutions");
		return 0;
	}
	
	/// <summary>
	/// The position of the current screen resolution within the list that holds it (the list
	/// GetCurrentAspectRatioIndex gives), or 0 if no list has it.
	/// </summary>
	public int GetCurrentResolutionIndex()
	{
		foreach (List<Resolution> list in aspectRatioToResolution.Values)
		{
			// The count restarts for each list, so the result is a position within one ratio's
			// list.
			int index = 0;
			foreach (Resolution res in list)
			{
				if (res.width == Screen.currentResolution.width && res.height == Screen.currentResolution.height)
				{
					return index;
				}
				index++;
			}
		}
		Debug.LogWarning("Couldn't find current resolution " + Screen.width + " x " + Screen.height + " from the list of resolutions");
		return 0;
	}

	private bool CloseEnough(float a, float b)
	{
		return Mathf.Abs(a - b) <= 0.001f;
	}

	public void SetResolutionList(int aspectRatioIndex)
	{
		// An index past the last ratio falls back to the first ratio's list.
		if (aspectRatioIndex >= aspectRatioToResolutionNames.Keys.Count)
		{
			aspectRatioIndex = 0;
		}
		persistedSettings.SetEnumeratedContent(PersistedSettings.Setting.RESOLUTION, aspectRatioToResolutionNames[aspectRatioIndex]);
	}
}
