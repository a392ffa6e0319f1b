// Stand-in for UnityEngine.Animation, AnimationState, AnimationClip, TrackedReference and WrapMode: which clip plays, for how long (no blending).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class TrackedReference
    {
        public static implicit operator bool(TrackedReference r) { return r != null; }
    }

    public sealed class AnimationClip : Object
    {
        internal float m_Length = 1f;
        public float length { get { return m_Length; } }
    }

    public sealed class AnimationState : TrackedReference
    {
        internal readonly List<Transform> m_Mixing = new List<Transform>();
        public AnimationClip clip { get; internal set; }
        public int layer { get; set; }
        public float speed { get; set; } = 1f;
        public float length { get { return clip.length; } }
        public void AddMixingTransform(Transform mix) { m_Mixing.Add(mix); }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        public WrapMode wrapMode;
        [System.NonSerialized] readonly List<AnimationState> m_States = new List<AnimationState>();
        readonly Queue<AnimationState> m_Queue = new Queue<AnimationState>();
        AnimationState m_Playing;
        double m_Start;

        // The state of that clip name; a name not known yet gets a blank 1 s clip.
        public AnimationState this[string name]
        {
            get
            {
                // Unity gives null for a name with no clip; here the state is made and kept.
                AnimationState s = m_States.Find(x => x.clip.name == name);
                if (s == null) m_States.Add(s = new AnimationState { clip = new AnimationClip { m_Name = name } });
                return s;
            }
        }
        public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }

        public bool Play() { return m_States.Count > 0 && Play(m_States[0].clip.name); }
        public bool Play(string animation)
        {
            m_Queue.Clear();
            m_Playing = this[animation];
            m_Start = Time.s_Time;
            // Always true here; Unity gives false when no clip has that name.
            return true;
        }
        /// <summary>
        /// No fade: the clip switches at once, where Unity blends over a fade time.
        /// </summary>
        public void CrossFade(string animation) { Play(animation); }
        public AnimationState PlayQueued(string animation)
        {
            AnimationState s = this[animation];
            if (Current() == null) Play(animation); else m_Queue.Enqueue(s);
            return s;
        }
        public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }
        public void Stop() { m_Queue.Clear(); m_Playing = null; }
        public bool IsPlaying(string name) { AnimationState s = Current(); return s != null && s.clip.name == name; }

        // The playing state at the current time: a clip ends after length / speed unless the wrap mode keeps it on; then the queue goes on.
        AnimationState Current()
        {
            // Only this component's wrapMode counts, as no state has its own wrap mode here,
            // unlike Unity.
            while (m_Playing != null && wrapMode != WrapMode.Loop && wrapMode != WrapMode.PingPong && wrapMode != WrapMode.ClampForever)
            {
                double end = m_Start + (m_Playing.speed == 0f ? double.MaxValue : m_Playing.length / System.Math.Abs(m_Playing.speed));
                if (Time.s_Time < end) break;
                m_Playing = m_Queue.Count > 0 ? m_Queue.Dequeue() : null;
                m_Start = end;
            }
            return m_Playing;
        }
    }
}
