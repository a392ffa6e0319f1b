// Stand-in for Unity rendering (state only): Renderer, Material, Texture, Texture2D, Mesh, MeshFilter, SkinnedMeshRenderer, TrailRenderer, Font, ParticleSystem, Camera.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { internal Texture() { } }
    public sealed class Texture2D : Texture { internal Texture2D() { } }
    public sealed class Mesh : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        internal Material() { m_Name = "Default-Material"; }
        public Material(Material source)
        {
            m_Name = source.m_Name;
            m_Props = new Dictionary<string, object>(source.m_Props);
            renderQueue = source.renderQueue;
        }
        T Get<T>(string key, T fallback) { object v; return m_Props.TryGetValue(key, out v) ? (T)v : fallback; }

        public Color color { get { return Get("_Color", new Color(1f, 1f, 1f)); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return Get("_MainTex offset", Vector2.zero); } set { SetTextureOffset("_MainTex", value); } }
        public int renderQueue { get; set; } = 2000;
        public void SetColor(string propertyName, Color color) { m_Props[propertyName] = color; }
        public void SetTexture(string propertyName, Texture texture) { m_Props[propertyName] = texture; }
        public void SetTextureOffset(string propertyName, Vector2 offset) { m_Props[propertyName + " offset"] = offset; }
        public void SetTextureScale(string propertyName, Vector2 scale) { m_Props[propertyName + " scale"] = scale; }
    }

    public sealed class Font : Object
    {
        readonly Material m_Material = new Material();
        public Material material { get { return m_Material; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material m_Shared;
        [NonSerialized] bool m_Own;

        /// <summary>
        /// Visible here whenever the renderer is enabled and its object is active in the hierarchy,
        /// with no camera involved, unlike Unity, where isVisible means some camera renders it.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        public Material sharedMaterial { get { return m_Shared; } set { m_Shared = value; m_Own = false; } }
        // This renderer's own copy of its material, made at first use, as Unity does.
        public Material material
        {
            get
            {
                if (!m_Own) { m_Shared = m_Shared == null ? new Material() : new Material(m_Shared); m_Shared.m_Name += " (Instance)"; m_Own = true; }
                return m_Shared;
            }
            set { m_Shared = value; m_Own = true; }
        }
    }

    public sealed class MeshFilter : Component
    {
        /// <summary>
        /// Returns whatever was set, null by default and never a copy, unlike Unity, whose getter
        /// hands back an instantiated mesh and creates one when none is assigned.
        /// </summary>
        public Mesh mesh { get; set; }
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
        public Mesh sharedMesh;
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    // Playing from Play to Stop (with its children); stopped once no particle is left (Clear, or startLifetime after Stop).
    public sealed class ParticleSystem : Component
    {
        public float startLifetime = 5f;
        [NonSerialized] bool m_Playing, m_Alive;
        [NonSerialized] double m_StopTime;

        public bool isPlaying { get { return m_Playing; } }
        public bool isStopped { get { return !m_Playing && (!m_Alive || Time.s_Time >= m_StopTime + startLifetime); } }
        public void Play() { foreach (ParticleSystem p in Family(true)) { p.m_Playing = true; p.m_Alive = true; } }
        public void Stop() { foreach (ParticleSystem p in Family(true)) if (p.m_Playing) { p.m_Playing = false; p.m_StopTime = Time.s_Time; } }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Family(withChildren)) p.m_Alive = false; }

        List<ParticleSystem> Family(bool withChildren)
        {
            List<ParticleSystem> r = new List<ParticleSystem> { this };
            if (withChildren)
                foreach (Transform c in transform.m_Children)
                    foreach (ParticleSystem p in c.m_GameObject.GetComponents<ParticleSystem>()) r.AddRange(p.Family(true));
            return r;
        }
    }

    // A perspective camera (60 degree vertical field of view) over the whole screen.
    public sealed class Camera : Behaviour
    {
        static readonly float s_Tan = (float)Math.Tan(30.0 * Math.PI / 180.0);
        const float Near = 0.3f;

        public static Camera main
        {
            get { foreach (Camera c in allCameras) if (c.CompareTag("MainCamera")) return c; return null; }
        }
        public static Camera[] allCameras
        {
            get { return Array.FindAll(Array.ConvertAll(FindObjectsOfType(typeof(Camera)), o => (Camera)o), c => c.enabled); }
        }
        /// <summary>
        /// Always the whole screen width here, since this camera has no viewport rect, where
        /// Unity's pixelWidth follows the camera's rect.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        float Aspect { get { return (float)pixelWidth / pixelHeight; } }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = s_Tan * position.z, w = h * Aspect;
            return transform.position + transform.rotation * new Vector3((position.x * 2f - 1f) * w, (position.y * 2f - 1f) * h, position.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = s_Tan * l.z, w = h * Aspect;
            return new Vector3((l.x / w + 1f) / 2f, (l.y / h + 1f) / 2f, l.z);
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, Near));
            return new Ray(near, near - transform.position);
        }
    }
}
