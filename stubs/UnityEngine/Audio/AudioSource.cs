// Part of the Unity engine stand-in: AudioClip and AudioSource hold data and keep play time in game time
// (Time.time); no sound is played.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        /// <summary>
        /// The channels and stream arguments are ignored here, so the clip keeps no channel count,
        /// unlike Unity's AudioClip, which reports it through channels.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        float m_Volume = 1f, m_Pitch = 1f;
        bool m_Playing, m_Paused;
        float m_Position;   // play position when stopped or paused, or when play last (re)started
        float m_StartClock; // Time.time when play last (re)started

        public AudioClip clip { get; set; }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float pitch { get { return m_Pitch; } set { Rebase(); m_Pitch = value; } }

        float Elapsed { get { return m_Position + (m_Playing && !m_Paused ? (Time.time - m_StartClock) * m_Pitch : 0f); } }
        float Length { get { return clip != null ? clip.length : 0f; } }

        public bool isPlaying { get { return m_Playing && !m_Paused && clip != null && (loop ? Length > 0f : Elapsed < Length); } }

        public float time
        {
            get
            {
                float t = Elapsed, len = Length;
                if (len <= 0f) return 0f;
                return loop ? t % len : Mathf.Min(t, len);
            }
            set { m_Position = Mathf.Max(0f, value); m_StartClock = Time.time; }
        }

        public void Play()
        {
            if (clip == null) return;
            if (m_Playing) m_Position = 0f;
            m_Playing = true; m_Paused = false; m_StartClock = Time.time;
        }

        public void Stop() { m_Playing = false; m_Paused = false; m_Position = 0f; }
        public void Pause() { if (m_Playing && !m_Paused) { Rebase(); m_Paused = true; } }
        public void UnPause() { if (m_Paused) { m_Paused = false; m_StartClock = Time.time; } }

        void Rebase() { m_Position = Elapsed; m_StartClock = Time.time; }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { Stop(); }
    }
}
