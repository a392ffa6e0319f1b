// Stand-in for UnityEngine.Resources and TextAsset: host-registered prefabs, files under Resources/, else blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal string m_Text;
        public string text { get { return m_Text; } }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        /// <summary>
        /// For a path with nothing registered or cached, this stub still returns a new blank
        /// GameObject, component or other object (only TextAsset gives null), where Unity's
        /// Resources.Load returns null for a missing asset.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance;
            Object o;
            if (Host.Prefabs.TryGetValue(path, out o)) return Fit(o, type);
            string key = path + "|" + type.FullName;
            if (s_Cache.TryGetValue(key, out o) && o) return o;
            string name = path.Substring(path.LastIndexOf('/') + 1), file = FindFile(path);
            if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
                o = new TextAsset { m_Name = name, m_Text = File.ReadAllText(file) };
            else if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject g = new GameObject(name);
                Engine.MakeAsset(g);
                if (typeof(Component).IsAssignableFrom(type) && type != typeof(Transform) && !type.IsAbstract) g.AddComponent(type);
                o = Fit(g, type);
            }
            else if (typeof(Object).IsAssignableFrom(type) && type != typeof(TextAsset))
            {
                o = (Object)Activator.CreateInstance(type == typeof(Texture) ? typeof(Texture2D) : type, true);
                o.m_Name = name;
            }
            s_Cache[key] = o;
            return o;
        }

        static Object Fit(Object o, Type type)
        {
            if (type.IsInstanceOfType(o)) return o;
            GameObject g = o as GameObject;
            return (object)g != null && typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : null;
        }

        // The file Resources/<path>.<any extension> under GAME_RESOURCES_PATH, or under the nearest ancestor folder holding Resources/.
        static string FindFile(string path)
        {
            string root = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
            if (string.IsNullOrEmpty(root)) root = Holder(Directory.GetCurrentDirectory()) ?? Holder(AppContext.BaseDirectory);
            if (root == null) return null;
            string res = Directory.Exists(Path.Combine(root, "Resources")) ? Path.Combine(root, "Resources") : root;
            string dir = Path.Combine(res, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
                if (!f.EndsWith(".meta")) return f;
            return null;
        }
        static string Holder(string dir)
        {
            for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Resources"))) return d.FullName;
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            s_Cache.Clear();
            // Finished at once after only emptying this stub's cache, where Unity's call runs
            // asynchronously and frees unused assets.
            return new AsyncOperation { m_Done = true, m_Progress = 1f };
        }
    }
}
