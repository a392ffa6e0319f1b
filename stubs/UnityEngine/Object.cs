// Stand-in for UnityEngine.Object: named engine objects, destroyed-means-null comparison, Destroy, Instantiate, Find.
#pragma warning disable SYSLIB0050 // Unity's serialization rules read the [Serializable]/[NonSerialized] flags
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get { Component c = this as Component; return c != null && (object)c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name; }
            set { Component c = this as Component; if (c != null && (object)c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
        }

        static bool Dead(Object o) { return (object)o == null || o.m_Destroyed; }
        public static implicit operator bool(Object o) { return !Dead(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool an = Dead(a), bn = Dead(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null) return;
            GameObject g = obj as GameObject ?? (obj is Component ? ((Component)obj).m_GameObject : null);
            if ((object)g != null && g.m_Prefab) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            Engine.Doomed.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + t));
        }
        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target is Component ? ((Component)target).m_GameObject : null);
            if ((object)g != null) g.transform.root.m_GameObject.m_Keep = true;
        }

        public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

        public static Object[] FindObjectsOfType(Type type) { return Find(type, false).ToArray(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Find(typeof(T), false).ConvertAll(o => (T)o).ToArray(); }
        public static Object FindObjectOfType(Type type) { List<Object> l = Find(type, true); return l.Count > 0 ? l[0] : null; }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        // Active scene objects (and their components) of the type, in creation order.
        static List<Object> Find(Type type, bool first)
        {
            List<Object> r = new List<Object>();
            foreach (GameObject g in Engine.Objects)
            {
                if (g.m_Destroyed || !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) r.Add(g);
                foreach (Component c in g.m_Components) if (type.IsInstanceOfType(c)) r.Add(c);
                if (first && r.Count > 0) break;
            }
            return r;
        }

        // Copies a GameObject hierarchy (or a component's), remapping references into the copied hierarchy.
        static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Component oc = original as Component;
            GameObject src = (object)oc != null ? oc.m_GameObject : original as GameObject;
            if ((object)src == null)
            {
                // A plain engine object is copied with MemberwiseClone, so its arrays, lists and
                // class fields stay shared with the original, unlike Unity, which deep-copies
                // serialized fields when instantiating.
                Object o = (Object)original.MemberwiseClone();
                o.m_Destroyed = false;
                o.m_Name = original.m_Name + "(Clone)";
                return o;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> pairs = new List<Component>();
            GameObject root = CloneTree(src, null, map, pairs);
            foreach (Component c in pairs) CopyFields(c, (Component)map[c], map);
            root.m_Name = src.m_Name + "(Clone)";
            root.transform.position = place ? position : src.transform.position;
            root.transform.rotation = place ? rotation : src.transform.rotation;
            Engine.Refresh(root);
            return (object)oc != null ? (Object)map[oc] : root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> pairs)
        {
            GameObject g = new GameObject(src.m_Name);
            g.m_ActiveSelf = src.m_ActiveSelf;
            g.m_Tag = src.m_Tag;
            Transform st = src.transform, t = g.transform;
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            if ((object)parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); }
            map[src] = g; map[st] = t;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform) continue;
                Component n = g.Attach(c.GetType());
                Behaviour b = c as Behaviour;
                if ((object)b != null) ((Behaviour)n).m_Enabled = b.m_Enabled;
                map[c] = n;
                pairs.Add(c);
            }
            foreach (Transform ch in st.m_Children) CloneTree(ch.m_GameObject, t, map, pairs);
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    // Every instance field not marked [NonSerialized] is copied, including private
                    // fields without [SerializeField], which Unity's Instantiate does not copy.
                    if ((f.Attributes & System.Reflection.FieldAttributes.NotSerialized) != 0) continue;
                    object v;
                    if (Copy(f.GetValue(src), map, out v)) f.SetValue(dst, v);
                }
        }

        // Unity-serializable values are copied (engine objects remapped); others keep the fresh instance's value.
        static bool Copy(object v, Dictionary<object, object> map, out object r)
        {
            r = v;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            Object o = v as Object;
            if ((object)o != null) { object m; if (map.TryGetValue(o, out m)) r = m; return true; }
            if (map.TryGetValue(v, out r)) return true;
            Type t = v.GetType();
            object e;
            Array a = v as Array;
            if (a != null)
            {
                Array n = (Array)a.Clone();
                map[v] = r = n;
                for (int i = 0; i < n.Length; i++) if (Copy(a.GetValue(i), map, out e)) n.SetValue(e, i);
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l = (IList)Activator.CreateInstance(t);
                map[v] = r = l;
                foreach (object x in (IList)v) l.Add(Copy(x, map, out e) ? e : x);
                return true;
            }
            if ((t.Attributes & System.Reflection.TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System")))
            {
                object n = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                // Each source object maps to one copy, so two fields that share an object still
                // share the copy; Unity's plain serialization gives each field its own copy.
                map[v] = r = n;
                for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                    foreach (System.Reflection.FieldInfo f in b.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                        if ((f.Attributes & System.Reflection.FieldAttributes.NotSerialized) == 0 && Copy(f.GetValue(v), map, out e)) f.SetValue(n, e);
                return true;
            }
            r = null;
            return false;
        }
    }
}
