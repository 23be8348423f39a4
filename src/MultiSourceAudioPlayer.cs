/*
 * Plays one clip over a pool of AudioSources so that overlapping plays don't cut each other off.
 * Create builds a holder object under the parent, named after the clip, with one source per
 * channel, each loaded with that clip. Play searches round-robin, starting from the channel after
 * the last one used, for a source that is not playing.
 */
using UnityEngine;

internal class MultiSourceAudioPlayer : MonoBehaviour
{
    private AudioSource[] sources;
    private int nextChannel;

    public static MultiSourceAudioPlayer Create(Transform parent, PoolSounds clip, int channels = 16)
    {
        GameObject holder = new GameObject(clip.ToString());
        holder.transform.SetParent(parent);
        MultiSourceAudioPlayer player = holder.AddComponent<MultiSourceAudioPlayer>();
        player.sources = new AudioSource[channels];
        for (int i = 0; i < channels; i++)
        {
            player.sources[i] = player.CreateAudioSource(clip);
        }
        return player;
    }

    private AudioSource CreateAudioSource(PoolSounds clip)
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = IceEngine.SoundManager.Instance.GetAudioClip(clip);
        return source;
    }

    public void Play(float volume = 1f)
    {
        bool freeChannelFound = false;
        for (int i = 0; i < sources.Length; i++)
        {
            // Example: with 4 channels and nextChannel 3, if channel 3 is busy and 0 is idle, the
            // sound plays on 0 and nextChannel becomes 1.
            int channel = (nextChannel + i) % sources.Length;
            if (!sources[channel].isPlaying)
            {
                freeChannelFound = true;
                nextChannel = channel;
                break;
            }
        }

        // When every channel is busy the sound is dropped, not queued; with zero channels the loop
        // never runs and Play returns here.
        if (!freeChannelFound)
        {
            return;
        }

        sources[nextChannel].volume = volume;
        sources[nextChannel].Play();
        nextChannel = (nextChannel + 1) % sources.Length;
    }
}
