// Stand-in for the Unity player's core: object registry, messages by name, lifecycle, coroutines, invokes, destruction, logging.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> Invokes = new List<Invocation>();
        internal static readonly List<KeyValuePair<Object, double>> Doomed = new List<KeyValuePair<Object, double>>();
        internal static int FrameCount, FixedSteps;
        internal enum Phase { Fixed, Update, EndOfFrame }

        internal sealed class Invocation { internal MonoBehaviour m_Owner; internal string m_Name; internal double m_At; internal float m_Rate; }
        internal sealed class Msg { internal MethodInfo m_None, m_One; internal Type m_OneType; }
        static readonly Dictionary<Type, Dictionary<string, Msg>> s_Msgs = new Dictionary<Type, Dictionary<string, Msg>>();

        // The most derived methods of that name (any access level) taking no argument and one argument.
        internal static Msg Method(Type type, string name)
        {
            Dictionary<string, Msg> d;
            if (!s_Msgs.TryGetValue(type, out d)) s_Msgs[type] = d = new Dictionary<string, Msg>();
            Msg m;
            if (d.TryGetValue(name, out m)) return m;
            m = new Msg();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = mi.GetParameters();
                    if (ps.Length == 0 && m.m_None == null) m.m_None = mi;
                    else if (ps.Length == 1 && m.m_One == null) { m.m_One = mi; m.m_OneType = ps[0].ParameterType; }
                }
            return d[name] = m;
        }

        // Calls the named method on the behaviour; an exception is logged. False when it has no such method.
        internal static bool Send(MonoBehaviour b, string name, object arg = null, bool hasArg = false)
        {
            Msg m = Method(b.GetType(), name);
            MethodInfo mi = m.m_None;
            object[] args = null;
            if (hasArg && m.m_One != null && (arg == null ? !m.m_OneType.IsValueType : m.m_OneType.IsInstanceOfType(arg))) { mi = m.m_One; args = new object[] { arg }; }
            if (mi == null) return false;
            try
            {
                IEnumerator e = mi.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null) as IEnumerator;
                if (e != null) b.StartCoroutine(e);
            }
            catch (Exception ex) { LogException(ex); }
            return true;
        }

        internal static void Pass(string name)
        {
            foreach (MonoBehaviour b in Behaviours.ToArray())
                if (b.m_On && b.m_Started && !b.m_Destroyed) Send(b, name);
        }

        internal static void RunStarts()
        {
            for (List<MonoBehaviour> due; (due = Behaviours.FindAll(b => b.m_On && !b.m_Started)).Count > 0;)
                foreach (MonoBehaviour b in due)
                    if (b.m_On && !b.m_Started && !b.m_Destroyed) { b.m_Started = true; Send(b, "Start"); }
        }

        // Brings the behaviours of an object and its children in line with their activity: Awake, OnEnable, OnDisable.
        internal static void Refresh(GameObject g)
        {
            if (g.m_Prefab || g.m_Destroyed) return;
            foreach (Component c in g.m_Components.ToArray()) { MonoBehaviour b = c as MonoBehaviour; if ((object)b != null) Refresh(b); }
            foreach (Transform t in g.transform.m_Children.ToArray()) Refresh(t.m_GameObject);
        }
        internal static void Refresh(MonoBehaviour b)
        {
            GameObject g = b.m_GameObject;
            if (b.m_Destroyed || g.m_Prefab) return;
            bool act = g.activeInHierarchy;
            if (act && !b.m_Awoken)
            {
                b.m_Awoken = true;
                Send(b, "Awake");
                act = g.activeInHierarchy && !b.m_Destroyed;
            }
            bool on = act && b.m_Enabled;
            if (on != b.m_On) { b.m_On = on; Send(b, on ? "OnEnable" : "OnDisable"); }
            if (!act) StopAll(b);
        }

        // Takes objects out of the scene at once: OnDisable, OnDestroy, then gone.
        internal static void DestroyNow(Object o)
        {
            if (o.m_Destroyed) return;
            GameObject g = o as GameObject;
            Component comp = o as Component;
            if ((object)g == null && (object)comp == null) { o.m_Destroyed = true; return; }
            if (comp is Transform) { Debug.LogError("Can't destroy Transform component. Destroy the GameObject instead."); return; }
            List<GameObject> all = new List<GameObject>();
            List<MonoBehaviour> bs = new List<MonoBehaviour>();
            if ((object)g != null) Collect(g, all);
            foreach (GameObject x in all) foreach (Component c in x.m_Components) if (c is MonoBehaviour) bs.Add((MonoBehaviour)c);
            if (comp is MonoBehaviour) bs.Add((MonoBehaviour)comp);
            foreach (MonoBehaviour b in bs) if (b.m_On) { b.m_On = false; Send(b, "OnDisable"); }
            foreach (MonoBehaviour b in bs) if (b.m_Awoken && !b.m_Destroyed) { b.m_Awoken = false; Send(b, "OnDestroy"); }
            if ((object)comp != null) { comp.m_GameObject.m_Components.Remove(comp); Kill(comp); return; }
            Transform p = g.transform.m_Parent;
            if ((object)p != null) p.m_Children.Remove(g.transform);
            foreach (GameObject x in all)
            {
                x.m_Destroyed = true;
                Objects.Remove(x);
                foreach (Component c in x.m_Components) Kill(c);
            }
        }
        static void Collect(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (Transform t in g.transform.m_Children) Collect(t.m_GameObject, all);
        }
        static void Kill(Component c)
        {
            c.m_Destroyed = true;
            MonoBehaviour b = c as MonoBehaviour;
            if ((object)b == null) return;
            b.m_On = false;
            Behaviours.Remove(b);
            StopAll(b);
            Invokes.RemoveAll(i => ReferenceEquals(i.m_Owner, b));
        }

        // Takes a hierarchy out of the scene silently, as (part of) an asset.
        internal static void MakeAsset(GameObject g)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(g, all);
            foreach (GameObject x in all)
            {
                x.m_Prefab = true;
                Objects.Remove(x);
                foreach (Component c in x.m_Components)
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if ((object)b == null) continue;
                    b.m_On = false;
                    Behaviours.Remove(b);
                    StopAll(b);
                    Invokes.RemoveAll(i => ReferenceEquals(i.m_Owner, b));
                }
            }
        }

        internal static void RunDestroys()
        {
            for (List<KeyValuePair<Object, double>> due; (due = Doomed.FindAll(d => d.Value <= Time.s_Time + 1e-9)).Count > 0;)
            {
                Doomed.RemoveAll(d => d.Value <= Time.s_Time + 1e-9);
                foreach (KeyValuePair<Object, double> d in due) DestroyNow(d.Key);
            }
        }

        internal static void RunInvokes()
        {
            foreach (Invocation i in Invokes.ToArray())
            {
                if (i.m_At > Time.s_Time + 1e-9 || i.m_Owner.m_Destroyed) continue;
                if (i.m_Rate < 0f) Invokes.Remove(i); else i.m_At += i.m_Rate;
                if (!Send(i.m_Owner, i.m_Name)) Debug.LogError("Trying to Invoke method: " + i.m_Owner.GetType().Name + "." + i.m_Name + " couldn't be called.");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine, m_Name = name };
            Coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.m_Frame = FrameCount;
            c.m_Fixed = FixedSteps;
            bool more;
            try { more = c.m_Routine.MoveNext(); }
            catch (Exception ex) { LogException(ex); more = false; }
            if (!more || c.m_Done) { End(c); return; }
            c.m_Wait = c.m_Routine.Current;
            WaitForSeconds w = c.m_Wait as WaitForSeconds;
            if (w != null) c.m_Until = Time.s_Time + w.m_Seconds;
        }

        internal static void End(Coroutine c) { c.m_Done = true; Coroutines.Remove(c); }
        internal static void StopAll(MonoBehaviour b)
        {
            foreach (Coroutine c in Coroutines.ToArray()) if (ReferenceEquals(c.m_Owner, b)) End(c);
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            object y = c.m_Wait;
            if (c.m_Done) return false;
            if (phase == Phase.Fixed) return y is WaitForFixedUpdate && FixedSteps > c.m_Fixed;
            if (phase == Phase.EndOfFrame) return y is WaitForEndOfFrame;
            if (y is WaitForFixedUpdate || y is WaitForEndOfFrame) return false;
            if (y is Coroutine) return ((Coroutine)y).m_Done;
            if (c.m_Frame >= FrameCount) return false;
            if (y is WWW) return ((WWW)y).isDone;
            if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
            if (y is WaitForSeconds) return Time.s_Time >= c.m_Until - 1e-6;
            return true;
        }

        internal static void RunCoroutines(Phase phase)
        {
            foreach (Coroutine c in Coroutines.ToArray()) if (Ready(c, phase)) Step(c);
        }

        static bool s_InCallback;
        /// <summary>
        /// Each message is also written to standard output and added to Host.Log, prefixed with its
        /// type unless it is a plain log.
        /// </summary>
        internal static void Log(string condition, string stackTrace, LogType type)
        {
            string line = type == LogType.Log ? condition : type + ": " + condition;
            lock (Host.Log) Host.Log.Add(line);
            Console.WriteLine(type == LogType.Exception ? line + "\n" + stackTrace : line);
            Application.LogCallback cb = Application.s_LogCallback;
            if (cb == null || s_InCallback) return;
            s_InCallback = true;
            try { cb(condition, stackTrace ?? new System.Diagnostics.StackTrace(2, true).ToString(), type); }
            finally { s_InCallback = false; }
        }
        internal static void LogException(Exception e)
        {
            // Messages reach scripts through reflection here, unlike Unity's native calls. So the
            // trace is cut before the first reflection frame, where one is found.
            string trace = e.StackTrace ?? "";
            int cut = trace.IndexOf("\n   at InvokeStub_");
            if (cut < 0) cut = trace.IndexOf("\n   at System.Reflection.");
            Log(e.GetType().Name + ": " + e.Message, cut < 0 ? trace : trace.Substring(0, cut), LogType.Exception);
        }
    }
}
