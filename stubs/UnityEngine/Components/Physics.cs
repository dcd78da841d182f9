// Stand-in for Unity physics (Collider and its shapes, CharacterController, Rigidbody, Physics, RaycastHit, Collision):
// plain state; no forces, collisions or drag: each frame, after Update, a non-kinematic body moves by its velocity (gravity
// added to that when it uses gravity). OverlapSphere and SphereCastAll answer from the enabled colliders of active objects
// on the mask's layers (triggers too, as Unity's default) by their bounds; every other query answers "no hit" (false, or
// an empty array). Triggers: then the player loop checks the enabled colliders of active objects, one of each pair a
// trigger, for overlapping bounds (pairs and layers set ignored excepted); a pair newly overlapping sends
// OnTriggerEnter(other collider) to both objects, a pair no longer overlapping OnTriggerExit (none when one was disabled,
// deactivated or destroyed, as in Unity).
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Collider kinds differ only in the offset and size they report, which bounds turns into a
    /// world box. Physics runs its two real queries and the trigger step over the scene's enabled
    /// colliders. SimulateTriggers keeps the pairs it found touching in s_touching so that the next
    /// call can compare them. Clear resets that set along with the ignore lists.
    /// </summary>
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        // World-space box of the shape (offset and size; rotation and scale are not applied).
        public Bounds bounds => new Bounds(transform.position + ShapeCenter, ShapeSize);

        internal virtual Vector3 ShapeCenter => Vector3.zero;
        internal virtual Vector3 ShapeSize => Vector3.zero;
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        internal override Vector3 ShapeCenter => m_Center;
        internal override Vector3 ShapeSize => m_Size;
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;

        public float radius { get => m_Radius; set => m_Radius = value; }
        internal override Vector3 ShapeCenter => m_Center;
        internal override Vector3 ShapeSize => Vector3.one * (2f * m_Radius);
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        internal override Vector3 ShapeCenter => m_Center;
        internal override Vector3 ShapeSize => new Vector3(2f * m_Radius, Mathf.Max(m_Height, 2f * m_Radius), 2f * m_Radius);
    }

    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        // Nothing blocks the move: the object goes the whole way.
        public CollisionFlags Move(Vector3 motion) { transform.position = transform.position + motion; return CollisionFlags.None; }
    }

    public class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_Drag;
        [SerializeField] bool m_IsKinematic;
        [SerializeField] bool m_UseGravity = true;
        Vector3 m_Velocity;

        public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public float drag { get => m_Drag; set => m_Drag = value; }
        public float mass { get => m_Mass; set => m_Mass = value; }
        /// <summary>
        /// Unlike Unity, where a force or torque changes a non-kinematic body's motion, AddForce
        /// and AddTorque do nothing here. Only a velocity that is set directly, plus gravity, moves
        /// a body.
        /// </summary>
        public void AddForce(Vector3 force) { }
        public void AddTorque(Vector3 torque) { }
    }

    public struct RaycastHit
    {
        Collider m_Collider;
        Vector3 m_Point;
        float m_Distance;
        internal RaycastHit(Collider collider, Vector3 point, float distance) { m_Collider = collider; m_Point = point; m_Distance = distance; }

        public Collider collider => m_Collider;
        public Vector3 point => m_Point;
        public float distance => m_Distance;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        { hitInfo = default; return false; }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layermask = -5)
            => new RaycastHit[0];
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = -5)
        { hitInfo = default; return false; }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        { hitInfo = default; return false; }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        { hitInfo = default; return false; }
        // A hit's distance is where along the cast the sphere comes nearest the collider's centre.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask))
            {
                float t = Mathf.Clamp(Vector3.Dot(c.bounds.center - origin, direction), 0f, maxDistance);
                Vector3 point = origin + direction * t;
                if (c.bounds.SqrDistance(point) <= radius * radius) hits.Add(new RaycastHit(c, point, t));
            }
            return hits.ToArray();
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            var found = new List<Collider>();
            foreach (Collider c in Colliders(layerMask)) if (c.bounds.SqrDistance(position) <= radius * radius) found.Add(c);
            return found.ToArray();
        }

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (GameObject go in StandIn.Engine.SceneObjects())
                if (go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                    foreach (Component c in go.m_components)
                        if (c is Collider col && col.enabled && !col.m_destroyed) yield return col;
        }
        static readonly HashSet<(Object, Object)> s_ignored = new HashSet<(Object, Object)>();
        static readonly HashSet<(int, int)> s_ignoredLayers = new HashSet<(int, int)>();
        static HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        { if (ignore) { s_ignoredLayers.Add((layer1, layer2)); s_ignoredLayers.Add((layer2, layer1)); } else { s_ignoredLayers.Remove((layer1, layer2)); s_ignoredLayers.Remove((layer2, layer1)); } }
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 is null || collider2 is null) return;
            if (ignore) { s_ignored.Add((collider1, collider2)); s_ignored.Add((collider2, collider1)); }
            else { s_ignored.Remove((collider1, collider2)); s_ignored.Remove((collider2, collider1)); }
        }

        internal static void Clear() { s_ignored.Clear(); s_ignoredLayers.Clear(); s_touching.Clear(); }

        // The player loop's physics step over the scene's objects: bodies move, then triggers.
        internal static void SimulateTriggers()
        {
            foreach (GameObject go in StandIn.Engine.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.m_components)
                        if (c is Rigidbody body && !body.isKinematic && !body.m_destroyed)
                        {
                            if (body.useGravity) body.velocity += gravity * Time.deltaTime;
                            body.transform.position += body.velocity * Time.deltaTime;
                        }
            // Unlike Unity, which sends trigger messages only when one of the pair has a
            // Rigidbody, any trigger here reports against any collider. OnTriggerStay is never
            // sent, while Unity sends it on each physics step that a pair keeps touching.
            var colliders = new HashSet<Collider>(Colliders(~0));
            var touching = new HashSet<(Collider, Collider)>();
            foreach (Collider a in colliders)
                if (a.isTrigger)
                    foreach (Collider b in colliders)
                        if (b != a && !(b.isTrigger && touching.Contains((b, a))) && b.gameObject != a.gameObject && !s_ignored.Contains((a, b))
                            && !s_ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer)) && a.bounds.Intersects(b.bounds))
                            touching.Add((a, b));
            foreach (var p in touching) if (!s_touching.Contains(p) && !s_touching.Contains((p.Item2, p.Item1))) Send(p, "OnTriggerEnter");
            foreach (var p in s_touching)
                if (!touching.Contains(p) && !touching.Contains((p.Item2, p.Item1)) && colliders.Contains(p.Item1) && colliders.Contains(p.Item2)) Send(p, "OnTriggerExit");
            s_touching = touching;
        }

        static void Send((Collider, Collider) pair, string message)
        {
            if (!pair.Item1.m_destroyed) StandIn.Engine.SendMessage(pair.Item1.gameObject, message, pair.Item2, true, false);
            if (!pair.Item2.m_destroyed) StandIn.Engine.SendMessage(pair.Item2.gameObject, message, pair.Item1, true, false);
        }
    }
}
