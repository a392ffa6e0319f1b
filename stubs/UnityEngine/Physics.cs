// Stand-in for Unity physics (not simulated): colliders and rigidbodies keep their state; Ray, RaycastHit, Bounds, Rect.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal virtual Vector3 Size { get { return Vector3.zero; } }
        public Bounds bounds { get { return new Bounds(transform.position, Size); } }
    }

    public class BoxCollider : Collider
    {
        internal override Vector3 Size { get { return transform.localScale; } }
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        internal override Vector3 Size { get { Vector3 s = transform.localScale; return new Vector3(2f * radius * s.x, Mathf.Max(2f, 2f * radius) * s.y, 2f * radius * s.z); } }
    }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionZ = 8, FreezeRotationY = 32, FreezeAll = 126 }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime;
            // Velocity changes at once here; Unity applies forces during its next physics step,
            // and this stub never moves the body by its velocity.
            velocity += mode == ForceMode.Force ? force * (dt / mass) : mode == ForceMode.Acceleration ? force * dt : mode == ForceMode.Impulse ? force / mass : force;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Transform transform;
    }

    public static class Physics
    {
        /// <summary>
        /// Always returns no hits in this stub, unlike Unity, which reports every collider along
        /// the ray.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float distance) { return new RaycastHit[0]; }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }
}
