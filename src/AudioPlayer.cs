/*
 * Plays this object's AudioSource at a fixed quarter volume; Start must run before PlayAudio.
 */
using UnityEngine;

public class AudioPlayer : MonoBehaviour
{
    private AudioSource audioSrc;

    void Start()
    {
        audioSrc = GetComponent<AudioSource>();
    }

    public void PlayAudio()
    {
        audioSrc.volume = 0.25f;
        audioSrc.Play();
    }
}
