/*
 * At start, loads every pooled sound clip unless sounds are disabled.
 */
using IceEngine;
using UnityEngine;

public class SoundLoader : MonoBehaviour
{
	void Start()
	{
		SoundManagerExtensions.LoadAudioClips();
	}
}
