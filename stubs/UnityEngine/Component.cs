// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: component access, enabling, coroutines, invokes.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        /// <summary>
        /// Any string is stored as the tag. In Unity, setting a tag that is not defined in the tag
        /// manager fails with an error instead.
        /// </summary>
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T GetComponent<T>() where T : Component { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() where T : Component { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return m_GameObject.GetComponentInChildren<T>(); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, null, options); }

        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                // Only MonoBehaviours react to this flag, and other behaviours just store it. So a
                // disabled AudioSource keeps reporting isPlaying here, while Unity stops its
                // playback.
                MonoBehaviour b = this as MonoBehaviour;
                if ((object)b != null) Engine.Refresh(b);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_On, m_Started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName)
        {
            System.Reflection.MethodInfo m = Engine.Method(GetType(), methodName).m_None;
            IEnumerator e = m != null ? m.Invoke(this, null) as IEnumerator : null;
            if (e == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return Engine.StartCoroutine(this, e, methodName);
        }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Engine.Coroutines.ToArray()) if (c.m_Owner == (object)this && c.m_Name == methodName) Engine.End(c);
        }
        public void StopAllCoroutines() { Engine.StopAll(this); }

        public void Invoke(string methodName, float time) { Engine.Invokes.Add(new Engine.Invocation { m_Owner = this, m_Name = methodName, m_At = Time.s_Time + time, m_Rate = -1f }); }
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.Invokes.Add(new Engine.Invocation { m_Owner = this, m_Name = methodName, m_At = Time.s_Time + time, m_Rate = repeatRate });
        }
    }
}
