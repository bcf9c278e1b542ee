using UnityEngine;

namespace Audio
{
    /// <summary>
    /// Plays the background music looped on its own AudioSource, made on first use.
    /// </summary>
    public class AudioManager
    {
        private static AudioManager _instance;
        private AudioSource source;

        public static AudioManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AudioManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Whether the music is on.
        /// </summary>
        public bool BackgroundMusicEnable { get; private set; }

        public void SetBackgroundMusicEnable(bool enable)
        {
            // Only the flag changes here; nothing starts or stops playing.
            BackgroundMusicEnable = enable;
        }

        public void PlayBackgoundMusic(string path)
        {
            BackgroundMusicEnable = true;
            if (source == null)
            {
                // The source is made once and reused for every later track.
                source = new GameObject("AudioManager").AddComponent<AudioSource>();
            }
            // A missing path or a non-audio asset leaves the clip null.
            source.clip = Resources.Load(path, typeof(AudioClip)) as AudioClip;
            source.loop = true;
            source.Play();
        }

        public void StopBackgroundMusic()
        {
            BackgroundMusicEnable = false;
            // Before any Play there is no source, so only the flag changes.
            if (source != null)
            {
                source.Stop();
            }
        }
    }
}
