// Stand-in for UnityEngine.GameObject: components, activation, tags, SendMessage and the Unity 4 shortcuts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_Prefab, m_Keep;
        internal string m_Tag = "Untagged";
        static readonly Dictionary<string, Type> s_TypesByName = new Dictionary<string, Type>();

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            m_Name = name;
            Attach(typeof(Transform));
            Engine.Objects.Add(this);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        /// <summary>
        /// This is a plain string comparison. Unity logs an error when comparing against a tag that
        /// is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return m_Tag == tag; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Prefab || !m_ActiveSelf) return false;
                Transform p = transform.m_Parent;
                return (object)p == null || p.m_GameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Engine.Refresh(this);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }
        /// <summary>
        /// A tag that is not defined gives an empty array here, and null from
        /// FindGameObjectWithTag. Unity throws a UnityException instead.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.Objects.FindAll(g => !g.m_Destroyed && g.m_Tag == tag && g.activeInHierarchy).ToArray();
        }

        // Creates the component without messages (used for construction, cloning and placeholders).
        internal Component Attach(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            MonoBehaviour b = c as MonoBehaviour;
            if ((object)b != null && !m_Prefab) Engine.Behaviours.Add(b);
            return c;
        }

        internal Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) { Debug.LogError("Can't add component 'Transform' because it already exists"); return null; }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type != null && (object)GetComponent(rc.m_Type) == null) AddComponent(rc.m_Type);
            Component c = Attach(type);
            MonoBehaviour b = c as MonoBehaviour;
            if ((object)b != null) Engine.Refresh(b);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(string className)
        {
            Type t;
            lock (s_TypesByName)
                if (!s_TypesByName.TryGetValue(className, out t))
                {
                    t = typeof(GameObject).Assembly.GetType("UnityEngine." + className);
                    if (t == null)
                        foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            try { t = Array.Find(a.GetTypes(), x => x.Name == className && typeof(Component).IsAssignableFrom(x)); }
                            catch (System.Reflection.ReflectionTypeLoadException) { }
                            if (t != null) break;
                        }
                    s_TypesByName[className] = t;
                }
            if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogError("AddComponent asking for invalid class name '" + className + "'"); return null; }
            return AddComponent(t);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
        public T[] GetComponents<T>() where T : Component
        {
            List<T> r = new List<T>();
            foreach (Component c in m_Components) if (c is T) r.Add((T)c);
            return r.ToArray();
        }
        // Searches this object and its children depth first, skipping inactive objects.
        public T GetComponentInChildren<T>() where T : Component { return (T)InChildren(typeof(T)); }
        internal Component InChildren(Type type)
        {
            if (!m_ActiveSelf) return null;
            Component c = GetComponent(type);
            if ((object)c != null) return c;
            foreach (Transform ch in transform.m_Children)
                if ((object)(c = ch.m_GameObject.InChildren(type)) != null) return c;
            return null;
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool found = false;
            if (activeInHierarchy)
                foreach (Component c in m_Components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if ((object)b != null && !b.m_Destroyed && Engine.Send(b, methodName, value, value != null)) found = true;
                }
            if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }
        public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
    }
}
