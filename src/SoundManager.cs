using UnityEngine;

namespace IceEngine
{
    /// <summary>
    /// Plays menu sounds and the looping music on the persistent root object. The PoolSounds
    /// overloads are in SoundManagerExtensions.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        private static SoundManager instance;

        /// <summary>
        /// Looping background music; none unless one is assigned.
        /// </summary>
        public AudioClip music;

        private AudioSource menuSource, musicSource;

        public static SoundManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<SoundManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// 0..1; applied to the music by RefreshVolume.
        /// </summary>
        public float MusicVolume { get; set; } = 1f;

        void Awake()
        {
            menuSource = gameObject.AddComponent<AudioSource>();
            menuSource.playOnAwake = false;
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.playOnAwake = false;
            musicSource.loop = true;
            musicSource.clip = music;
            RefreshVolume();
            ResumeMusic();
        }

        /// <summary>
        /// With interrupt the clip replaces a menu sound still playing; without it the clip is
        /// skipped while one plays.
        /// </summary>
        public void PlayMenuSound(AudioClip clip, bool interrupt)
        {
            if (clip == null || (!interrupt && menuSource.isPlaying))
            {
                return;
            }
            menuSource.clip = clip;
            menuSource.Play();
        }

        public void StopMusic()
        {
            musicSource.Stop();
        }

        public void ResumeMusic()
        {
            if (musicSource.clip != null && !musicSource.isPlaying)
            {
                musicSource.Play();
            }
        }

        public void RefreshVolume()
        {
            musicSource.volume = MusicVolume;
        }
    }
}
