// Not Unity API: the host's side of the player (frame loop, scene hook, prefab registry, reset), for example/ and tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        public static Action<string> OnSceneLoad;
        public static readonly List<string> Log = new List<string>();
        internal static event Action SceneUnloading;
        internal static readonly Dictionary<string, Object> Prefabs = new Dictionary<string, Object>();
        internal static readonly List<string> Levels = new List<string> { "Login" };
        static readonly List<AsyncOperation> s_Loads = new List<AsyncOperation>();
        internal static bool s_Quit;
        /// <summary>Added to Time.realtimeSinceStartup (0 after Reset): stands for real time the host lets pass.</summary>
        public static double RealTimeOffset;

        public static bool QuitRequested { get { return s_Quit; } }

        public static void Reset()
        {
            foreach (GameObject g in Engine.Objects) { g.m_Destroyed = true; foreach (Component c in g.m_Components) c.m_Destroyed = true; }
            Engine.Objects.Clear();
            Engine.Behaviours.Clear();
            foreach (Coroutine c in Engine.Coroutines) c.m_Done = true;
            Engine.Coroutines.Clear();
            Engine.Invokes.Clear();
            Engine.Doomed.Clear();
            Prefabs.Clear();
            Resources.s_Cache.Clear();
            s_Loads.Clear();
            Levels.RemoveRange(1, Levels.Count - 1);
            OnSceneLoad = null;
            Time.s_Time = Time.s_FixedTime = Time.s_LevelStart = 0;
            Time.s_Delta = Time.s_Unscaled = 0f;
            Time.timeScale = 1f;
            Application.s_LevelName = "";
            Application.s_LogCallback = null;
            s_Quit = false;
            RealTimeOffset = 0;
            Input.mousePosition = Vector3.zero;
            lock (Log) Log.Clear();
            PlayerPrefs.Load();
            if (SceneUnloading != null) SceneUnloading();
        }

        public static void Frame(float deltaTime = 0.02f)
        {
            Engine.FrameCount++;
            Time.s_Unscaled = deltaTime;
            Time.s_Delta = deltaTime * Time.timeScale;
            Time.s_Time += Time.s_Delta;
            Engine.RunStarts();
            if (Time.s_Time - Time.s_FixedTime > 1.0 / 3) Time.s_FixedTime = Time.s_Time - 1.0 / 3;
            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-7)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixed = true;
                try { Engine.Pass("FixedUpdate"); } finally { Time.s_InFixed = false; }
                Engine.FixedSteps++;
                Engine.RunCoroutines(Engine.Phase.Fixed);
            }
            Engine.Pass("Update");
            Engine.RunInvokes();
            Engine.RunCoroutines(Engine.Phase.Update);
            Engine.Pass("LateUpdate");
            GUI.s_Labels.Clear();
            // Unity calls OnGUI several times a frame, once for each GUI event such as layout and
            // repaint. Here it runs once per frame, after LateUpdate.
            Engine.Pass("OnGUI");
            Engine.RunCoroutines(Engine.Phase.EndOfFrame);
            Engine.RunDestroys();
            RunLoads();
        }

        public static bool RunUntil(Func<bool> condition, float realSecondsLimit = 20f, float deltaTime = 0.02f)
        {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (s_Quit || sw.Elapsed.TotalSeconds > realSecondsLimit) return false;
                WWW.AwaitAny((int)(deltaTime * 1000));
                Frame(deltaTime);
            }
            return true;
        }

        public static void RegisterPrefab(string path, Object prefab)
        {
            GameObject g = prefab as GameObject ?? (prefab is Component ? ((Component)prefab).m_GameObject : null);
            if ((object)g != null) MakePrefab(g);
            Prefabs[path] = prefab;
        }

        public static GameObject MakePrefab(GameObject go)
        {
            Transform p = go.transform.m_Parent;
            if ((object)p != null) { p.m_Children.Remove(go.transform); go.transform.m_Parent = null; }
            Engine.MakeAsset(go);
            return go;
        }

        internal static AsyncOperation Load(string name, bool additive, bool async)
        {
            AsyncOperation op = new AsyncOperation { m_Scene = name, m_Additive = additive, m_Progress = async ? 0f : 0.9f };
            s_Loads.Add(op);
            return op;
        }

        // The first requested load goes on at each frame's end: 0.3 of progress a frame up to 0.9, then the scene loads.
        static void RunLoads()
        {
            if (s_Loads.Count == 0) return;
            AsyncOperation op = s_Loads[0];
            if (op.m_Progress < 0.9f) { op.m_Progress = Math.Min(0.9f, op.m_Progress + 0.3f); return; }
            string name = op.m_Scene;
            s_Loads.RemoveAt(0);
            if (!op.m_Additive)
            {
                if (SceneUnloading != null) SceneUnloading();
                foreach (GameObject g in Engine.Objects.ToArray())
                    if ((object)g.transform.m_Parent == null && !g.m_Keep) Engine.DestroyNow(g);
                Application.s_LevelName = name;
                Time.s_LevelStart = Time.s_Time;
            }
            if (!Levels.Contains(name)) Levels.Add(name);
            if (OnSceneLoad != null) OnSceneLoad(name);
            op.m_Progress = 1f;
            op.m_Done = true;
            // The index is the position in Levels, which starts with Login and grows in the order
            // scenes first load. It is not Unity's build-settings index.
            int index = Levels.IndexOf(name);
            foreach (MonoBehaviour b in Engine.Behaviours.ToArray())
                if (b.m_On && !b.m_Destroyed) Engine.Send(b, "OnLevelWasLoaded", index, true);
        }
    }
}
