using UnityEngine;

/// <summary>
/// Caches one AudioClip per PoolSounds value, loaded from Resources under Sounds/ by the value's
/// name, and extends SoundManager to return or play them. While a PlayerPrefs key marks sounds as
/// disabled, nothing loads, GetAudioClip returns null and PlayMenuSound plays nothing.
/// </summary>
public static class SoundManagerExtensions
{
	static AudioClip[] clips;
	static bool? soundsEnabled;
	static string soundDisabledSettingKey = "SoundDisabled";

	public static void LoadAudioClips()
	{
		if (!SoundsEnabled())
		{
			return;
		}
		var values = System.Enum.GetValues(typeof(PoolSounds));
		clips = new AudioClip[values.Length];
		
		foreach (var value in values)
		{
			string path = "Sounds/" + value;
			// Clips are indexed by the enum's integer value, which fits the array only while
			// values run from 0 to the count minus 1.
			clips[(int) value] = Resources.Load<AudioClip>(path);
			
			if (clips[(int)value] == null)
			{
				Debug.LogError("Couldn't load audio resource " + path);
			}
		}
	}

	public static AudioClip GetAudioClip(this IceEngine.SoundManager manager, PoolSounds clip)
	{
		if (!SoundsEnabled())
		{
			return null;
		}
		EnsureLoad();
		return clips[(int) clip];
	}
	
	public static void PlayMenuSound(this IceEngine.SoundManager manager, PoolSounds clip)
	{
		if (!SoundsEnabled())
		{
			return;
		}
		
		EnsureLoad();
		manager.PlayMenuSound(clips[(int)clip], true);
	}

	/// <summary>
	/// Clips load lazily on first use if LoadAudioClips has not run.
	/// </summary>
	private static void EnsureLoad()
	{
		if (clips == null)
		{
			LoadAudioClips();
		}
	}

	public static void EnableSounds(this IceEngine.SoundManager manager, bool enabled)
	{
		if (!enabled)
		{
			PlayerPrefs.SetInt(soundDisabledSettingKey, 1); 
			if (clips != null)
			{
				for (int i = 0; i < clips.Length; i++)
				{
					Resources.UnloadAsset(clips[i]);
				}
			}
			// Clearing the array makes EnsureLoad reload every clip once sounds are enabled again.
			clips = null;
		}
		else
		{
			PlayerPrefs.DeleteKey(soundDisabledSettingKey);
			EnsureLoad();
		}
		soundsEnabled = enabled;
	}

	private static bool SoundsEnabled()
	{
		if (soundsEnabled == null)
		{
			// The key's presence is read once and cached; afterwards only EnableSounds changes the
			// result.
			soundsEnabled = !PlayerPrefs.HasKey(soundDisabledSettingKey);
		}
		return soundsEnabled.Value;
	}
}
