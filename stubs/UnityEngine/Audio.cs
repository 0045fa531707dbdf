// Stand-in for Unity's audio (UnityEngine): clips are a name and a length; sources play them for that long;
// every play is recorded (Host.Heard) so that the host can show what was heard. Filters are plain values.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
        public int samples, channels = 1, frequency = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop;
        [NonSerialized] float m_StartedAt = -1f;

        public bool isPlaying
        {
            get
            {
                if (clip == null || m_StartedAt < 0f || !isActiveAndEnabled) return false;
                return loop || Time.unscaledTime - m_StartedAt < clip.length / Math.Max(Math.Abs(pitch), 0.01f);
            }
        }
        public void Play()
        {
            if (clip == null) return;
            m_StartedAt = Time.unscaledTime;
            Host.Hear(clip.name);
        }
        public void Stop() { m_StartedAt = -1f; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        /// <summary>
        /// volumeScale is ignored; only the clip's name is recorded.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            Host.Hear(clip.name);
        }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        /// <summary>
        /// Unity plays this from a temporary GameObject placed at the position; here nothing is
        /// created and only the name is recorded.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { if (clip != null) Host.Hear(clip.name); }
    }

    public class AudioReverbFilter : Behaviour
    {
        public float diffusion = 100f, reverbLevel = -10000f;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }
}
