// Stand-in for the Unity engine (not Unity itself): plain physics. Bodies move by their velocity each fixed
// step (no gravity, no collision response); colliders are axis-aligned boxes for queries and triggers.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }
    public enum RigidbodyInterpolation { None, Interpolate }
    public enum CollisionDetectionMode { Continuous }
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; }

        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void MovePosition(Vector3 p) => transform.position = p;

        /// <summary>
        /// With ForceMode.Force the velocity gains force × fixedDeltaTime with no divide by mass,
        /// as if mass were 1; Unity divides by the body's mass.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            linearVelocity += mode == ForceMode.Impulse ? force : force * Time.fixedDeltaTime;
        }

        /// <summary>
        /// linearDamping is never applied here; in Unity it slows the body each step.
        /// </summary>
        internal void Step(float dt)
        {
            if (isKinematic) return;
            Vector3 d = linearVelocity * dt;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) d.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) d.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) d.z = 0f;
            transform.position += d;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Vector3 center { get; set; }

        protected abstract Vector3 LocalSize { get; }

        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 size = Vector3.Scale(new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)), LocalSize);
                return new Bounds(transform.position + transform.rotation * Vector3.Scale(s, center), size);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        protected override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        protected override Vector3 LocalSize => Vector3.one * (radius * 2f);
    }

    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        protected override Vector3 LocalSize => new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f);
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        internal float distance { get; set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;

        private static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        private static IEnumerable<Collider> Colliders() =>
            Engine.SceneObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.m_Components.OfType<Collider>()).Where(c => c.enabled).ToArray();

        private static bool Passes(Collider c, int mask, QueryTriggerInteraction q) =>
            (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Colliders().Where(c => Passes(c, layerMask, queryTriggerInteraction)
                && (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        }

        /// <summary>The nearest box the ray enters (boxes that hold the origin are not hit, as in Unity).</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            bool found = false;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Colliders())
            {
                Bounds b = c.bounds;
                if (!Passes(c, layerMask, queryTriggerInteraction) || b.Contains(origin)) continue;
                float tMin = 0f, tMax = maxDistance;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                    float d = axis == 0 ? dir.x : axis == 1 ? dir.y : dir.z;
                    float lo = axis == 0 ? b.min.x : axis == 1 ? b.min.y : b.min.z;
                    float hi = axis == 0 ? b.max.x : axis == 1 ? b.max.y : b.max.z;
                    if (Mathf.Abs(d) < 1e-8f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                    tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
                    miss = tMin > tMax;
                }
                if (miss || (found && tMin >= hitInfo.distance)) continue;
                found = true;
                hitInfo = new RaycastHit { point = origin + dir * tMin, distance = tMin };
            }
            return found;
        }

        /// <summary>
        /// Empty, since bounds read transforms live; Unity copies transform changes into physics.
        /// </summary>
        public static void SyncTransforms() { }

        /// <summary>One fixed step: bodies move by their velocity, then OnTriggerEnter for overlaps that have just begun.</summary>
        internal static void Simulate(float dt)
        {
            foreach (GameObject go in Engine.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Rigidbody rb in go.m_Components.OfType<Rigidbody>().ToArray()) rb.Step(dt);

            Collider[] all = Colliders().ToArray();
            var touching = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    // Trigger pairs need no Rigidbody here and only OnTriggerEnter is sent; Unity
                    // needs a Rigidbody on one side and also sends Stay and Exit.
                    if ((!a.isTrigger && !b.isTrigger) || a.gameObject == b.gameObject || !a.bounds.Intersects(b.bounds)) continue;
                    touching.Add((a, b));
                    if (!s_Touching.Contains((a, b))) entered.Add((a, b));
                }
            s_Touching = touching;
            foreach (var (a, b) in entered)
            {
                Notify(a.gameObject, b);
                Notify(b.gameObject, a);
            }
        }

        private static void Notify(GameObject go, Collider other)
        {
            if (go == null || other == null || !go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
                Engine.Send(mb, "OnTriggerEnter", other);
        }

        internal static void Reset() => s_Touching.Clear();
    }

    public class Terrain : Behaviour
    {
        public static Terrain activeTerrain => Object.FindFirstObjectByType<Terrain>();

        /// <summary>A flat terrain: its height is 0 above its position everywhere.</summary>
        public float SampleHeight(Vector3 worldPosition) => 0f;
        public Vector3 GetPosition() => transform.position;
    }
}
