// Stand-in for UnityEngine.PlayerPrefs: keyed ints and strings, written to PlayerPrefs.json in persistentDataPath on each change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }
        static Store s_Store;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Store Data { get { if (s_Store == null) Load(); return s_Store; } }

        internal static void Load()
        {
            string f = FilePath;
            s_Store = File.Exists(f) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(f)) ?? new Store() : new Store();
        }
        static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Store)); }

        public static int GetInt(string key) { int v; return Data.Ints.TryGetValue(key, out v) ? v : 0; }
        /// <summary>
        /// The file is written on every set in this stub, while Unity keeps changes in memory until
        /// PlayerPrefs.Save or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Data.Strings.Remove(key); s_Store.Ints[key] = value; Save(); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { string v; return Data.Strings.TryGetValue(key, out v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Data.Ints.Remove(key); s_Store.Strings[key] = value; Save(); }
        public static bool HasKey(string key) { return Data.Ints.ContainsKey(key) || Data.Strings.ContainsKey(key); }
        public static void DeleteKey(string key)
        {
            if (Data.Ints.Remove(key) | Data.Strings.Remove(key)) Save();
        }
    }
}
