// Stands in for UnityEngine.AudioSource and AudioListener: silent playback that lasts the clip's
// length in scaled time.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        [System.NonSerialized] double startedAt = -1;

        public bool isPlaying
        {
            get
            {
                if (startedAt < 0 || clip == null || !isActiveAndEnabled) return false;
                return loop || Time.timeAsDouble - startedAt < clip.length;
            }
        }

        /// <summary>Host side: told of every sound that starts.</summary>
        public static System.Action<AudioSource> Started;

        public void Play()
        {
            startedAt = isActiveAndEnabled ? Time.timeAsDouble : -1;
            if (startedAt >= 0 && clip != null) Started?.Invoke(this);
        }
        public void Stop() { startedAt = -1; }

        internal override void EngineEnable() { if (playOnAwake && clip != null) Play(); }
        internal override void EngineDisable() { Stop(); }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }
}
