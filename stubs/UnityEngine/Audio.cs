// Stand-in for Unity audio (state only): AudioClip, AudioSource, AudioListener.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal float m_Length = 0f; // blank: no samples
    }

    // Playing from Play until the clip's length passes (or Stop, when looping); one-shots count while they last.
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        [NonSerialized] bool m_Playing;
        [NonSerialized] double m_Start, m_OneShotEnd;

        public bool isPlaying { get { return m_Playing && (loop || Time.s_Time < m_Start + Length(clip)) || Time.s_Time < m_OneShotEnd; } }
        public void Play() { m_Playing = true; m_Start = Time.s_Time; }
        public void Stop() { m_Playing = false; m_OneShotEnd = 0; }
        public void PlayOneShot(AudioClip clip) { m_OneShotEnd = Math.Max(m_OneShotEnd, Time.s_Time + Length(clip)); }
        static float Length(AudioClip c) { return (object)c == null ? 0f : c.m_Length; }
    }

    public sealed class AudioListener : Behaviour { }
}
