// Stand-in for Unity's coroutine yield types: Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, AsyncOperation.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_Name;
        internal object m_Wait;
        internal double m_Until;
        internal int m_Frame, m_Fixed;
        internal bool m_Done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    // A scene load in progress: progress rises over the frames, isDone once the scene is loaded.
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done, m_Additive;
        internal float m_Progress;
        internal string m_Scene;
        internal AsyncOperation() { }
        public bool isDone { get { return m_Done; } }
        public float progress { get { return m_Progress; } }
    }
}
