// Stand-in for UnityEngine.Application, Time, Debug, Screen, SleepTimeout, Input and SystemInfo.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static LogCallback s_LogCallback;
        internal static string s_LevelName = "";

        public static string loadedLevelName { get { return s_LevelName; } }
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                // Unlike Unity's per-app platform folder, the path comes from
                // GAME_PERSISTENT_DATA_PATH or a folder under the system temp path, created on
                // each read.
                string p = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "game-persistent-data");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static void LoadLevel(string name) { Host.Load(name, false, false); }
        public static void LoadLevel(int index)
        {
            if (index >= 0 && index < Host.Levels.Count) LoadLevel(Host.Levels[index]);
            else Debug.LogError("Level index " + index + " is out of range");
        }
        public static AsyncOperation LoadLevelAsync(string name) { return Host.Load(name, false, true); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Host.Load(name, true, true); }

        public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }

        /// <summary>
        /// Only logged here; no browser is opened.
        /// </summary>
        public static void OpenURL(string url) { Note("OpenURL: " + url); }
        /// <summary>
        /// Records the call and sets a host flag instead of ending the process as Unity does.
        /// </summary>
        public static void Quit() { Note("Quit"); Host.s_Quit = true; }
        static void Note(string line)
        {
            lock (Host.Log) Host.Log.Add(line);
            Console.WriteLine(line);
        }
    }

    public static class Time
    {
        internal static double s_Time, s_FixedTime, s_LevelStart;
        internal static float s_Delta, s_Unscaled;
        internal static bool s_InFixed;
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();

        public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_Delta; } }
        public static float unscaledDeltaTime { get { return s_Unscaled; } }
        /// <summary>
        /// Fixed and read-only here; Unity lets it be set.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static float time { get { return (float)(s_InFixed ? s_FixedTime : s_Time); } }
        public static float timeScale { get; set; } = 1f;
        public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelStart); } }
        public static float realtimeSinceStartup { get { return (float)(s_Clock.Elapsed.TotalSeconds + Host.RealTimeOffset); } }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Log(Text(message), null, LogType.Log); }
        public static void LogWarning(object message) { Engine.Log(Text(message), null, LogType.Warning); }
        public static void LogError(object message) { Engine.Log(Text(message), null, LogType.Error); }
        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed 1280 x 720 whatever the window, unlike Unity.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
        public static bool multiTouchEnabled { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return Read("/sys/devices/virtual/dmi/id/product_name") ?? System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString(); } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceUniqueIdentifier { get { return Read("/etc/machine-id") ?? Environment.MachineName; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
        static string Read(string path)
        {
            try { string s = File.ReadAllText(path).Trim(); return s.Length > 0 ? s : null; }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }
    }
}
