// Stand-in for Unity's physics (UnityEngine): plain shapes, rays, overlaps, rigidbodies and contacts, enough for the game's code.
// Every shape has a signed distance (negative inside), a closest point and a support point: rays are sphere-traced,
// overlaps use the deepest support point or alternating projections, bodies are pushed out along the contact normal.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct LayerMask
    {
        public int value;
        /// <summary>
        /// Layer names come from this fixed table, with layers not listed left unnamed; Unity reads
        /// them from the project's tag and layer settings.
        /// </summary>
        static readonly string[] Names = new string[32];
        static LayerMask()
        {
            Names[0] = "Default"; Names[1] = "TransparentFX"; Names[2] = "Ignore Raycast"; Names[4] = "Water"; Names[5] = "UI";
            Names[8] = "Ground"; Names[9] = "Joints"; Names[10] = "EnemyLayer"; Names[11] = "PlayerLayer";
        }
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }
        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName); }
        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? Names[layer] ?? "" : ""; }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    /// <summary> A world-space solid: a capsule (a sphere when a == b), an oriented box, or the half-space below y. </summary>
    internal struct Shape
    {
        internal int kind; // 0 capsule, 1 box, 2 plane
        internal Vector3 a, b, h; // capsule: segment a-b; box: center a, half extents h; plane: height a.y
        internal Quaternion q;
        internal float r;

        internal static Shape Capsule(Vector3 a, Vector3 b, float r) { return new Shape { kind = 0, a = a, b = b, r = r, q = Quaternion.identity }; }
        internal static Shape Box(Vector3 c, Quaternion q, Vector3 h) { return new Shape { kind = 1, a = c, q = q, h = h }; }
        internal static Shape Plane(float y) { return new Shape { kind = 2, a = new Vector3(0f, y, 0f), q = Quaternion.identity }; }

        internal Vector3 Center { get { return kind == 0 ? (a + b) * 0.5f : a; } }
        internal float Radius { get { return kind == 0 ? (b - a).magnitude * 0.5f + r : kind == 1 ? h.magnitude : float.PositiveInfinity; } }

        Vector3 Seg(Vector3 p)
        {
            var ab = b - a;
            float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
        Vector3 Local(Vector3 p) { return Quaternion.Inverse(q) * (p - a); }
        static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
        internal static Vector3 Dir(Vector3 v, Vector3 fallback) { float m = v.magnitude; return m > 1e-9f ? v / m : fallback; }

        internal float Sdf(Vector3 p)
        {
            if (kind == 0) return (p - Seg(p)).magnitude - r;
            if (kind == 2) return p.y - a.y;
            var d = Abs(Local(p)) - h;
            return Vector3.Max(d, Vector3.zero).magnitude + Math.Min(Math.Max(d.x, Math.Max(d.y, d.z)), 0f);
        }

        /// <summary> Outward direction of the surface nearest to p (the distance's gradient). </summary>
        internal Vector3 Normal(Vector3 p)
        {
            if (kind == 0) return Dir(p - Seg(p), Vector3.up);
            if (kind == 2) return Vector3.up;
            var l = Local(p);
            var w = l - Vector3.Min(Vector3.Max(l, -h), h);
            if (w.sqrMagnitude > 1e-6f) return q * w.normalized;
            var d = Abs(l) - h;
            int k = d.x >= d.y && d.x >= d.z ? 0 : d.y >= d.z ? 1 : 2;
            var n = Vector3.zero;
            n[k] = l[k] < 0f ? -1f : 1f;
            return q * n;
        }

        /// <summary> The point of the solid nearest to p (p itself when inside). </summary>
        internal Vector3 Project(Vector3 p)
        {
            if (kind == 2) return p.y > a.y ? new Vector3(p.x, a.y, p.z) : p;
            if (kind == 1) return a + q * Vector3.Min(Vector3.Max(Local(p), -h), h);
            var s = Seg(p);
            var v = p - s;
            float m = v.magnitude;
            return m <= r ? p : s + v * (r / m);
        }

        /// <summary> The point of the solid farthest along d. </summary>
        internal Vector3 Support(Vector3 d)
        {
            if (kind == 2) return a;
            if (kind == 1)
            {
                var l = Quaternion.Inverse(q) * d;
                return a + q * new Vector3(Sign(l.x) * h.x, Sign(l.y) * h.y, Sign(l.z) * h.z);
            }
            float da = Vector3.Dot(a, d), db = Vector3.Dot(b, d);
            var e = Math.Abs(da - db) < 1e-6f ? (a + b) * 0.5f : da > db ? a : b;
            return e + Dir(d, Vector3.zero) * r;
        }
        static float Sign(float f) { return f > 1e-5f ? 1f : f < -1e-5f ? -1f : 0f; }

        /// <summary> Distance along the unit ray to the surface, for a ray starting outside. </summary>
        internal bool Ray(Vector3 o, Vector3 d, float max, out float t)
        {
            t = 0f;
            if (kind == 2)
            {
                if (o.y < a.y || d.y >= 0f) return false;
                t = (o.y - a.y) / -d.y;
                return t <= max;
            }
            var oc = o - Center;
            float R = Radius + 1e-3f, bb = Vector3.Dot(oc, d), disc = bb * bb - (oc.sqrMagnitude - R * R);
            if (disc < 0f || -bb + MathF.Sqrt(disc) < 0f) return false;
            float s0 = Sdf(o);
            if (s0 < 0f || (s0 < 1e-4f && Vector3.Dot(Normal(o), d) >= 0f)) return false;
            float sq = MathF.Sqrt(disc), end = Math.Min(-bb + sq, max);
            t = Math.Max(0f, -bb - sq);
            for (int i = 0; i < 160 && t <= end; i++)
            {
                float s = Sdf(o + d * t);
                if (s < 1e-4f) return true;
                t += s;
            }
            return false;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public Vector3 ClosestPoint(Vector3 position) { return World().Project(position); }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            var s = World();
            if (!s.Ray(ray.origin, ray.direction, maxDistance, out float t)) return false;
            hitInfo = Physics.Hit(this, s, ray.origin + ray.direction * t, t);
            return true;
        }

        internal abstract Shape World();

        /// <summary> World pose of a transform in one walk up the hierarchy (scale ignored). </summary>
        internal static void Pose(Transform t, out Vector3 p, out Quaternion q)
        {
            // p = local position + local rotation * p, q = local rotation * q, up to the root; in plain floats, as it runs often
            float px = 0f, py = 0f, pz = 0f, qx = 0f, qy = 0f, qz = 0f, qw = 1f;
            for (; !ReferenceEquals(t, null); t = t.m_Parent)
            {
                var r = t.m_LocalRotation;
                var l = t.m_LocalPosition;
                float tx = 2f * (r.y * pz - r.z * py), ty = 2f * (r.z * px - r.x * pz), tz = 2f * (r.x * py - r.y * px);
                px += l.x + r.w * tx + r.y * tz - r.z * ty;
                py += l.y + r.w * ty + r.z * tx - r.x * tz;
                pz += l.z + r.w * tz + r.x * ty - r.y * tx;
                float x = r.w * qx + r.x * qw + r.y * qz - r.z * qy, y = r.w * qy - r.x * qz + r.y * qw + r.z * qx;
                float z = r.w * qz + r.x * qy - r.y * qx + r.z * qw, w = r.w * qw - r.x * qx - r.y * qy - r.z * qz;
                qx = x; qy = y; qz = z; qw = w;
            }
            p = new Vector3(px, py, pz);
            q = new Quaternion(qx, qy, qz, qw);
        }
        internal Shape CapsuleAlong(Vector3 center, float radius, float height, Vector3 localAxis, bool worldAxis)
        {
            Pose(transform, out var p, out var q);
            var axis = worldAxis ? localAxis : q * localAxis;
            var c = p + q * center;
            float half = Math.Max(height * 0.5f - radius, 0f);
            return Shape.Capsule(c - axis * half, c + axis * half, radius);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        /// <summary>
        /// Colliders here take only world position and rotation from the hierarchy; unlike Unity,
        /// transform scale does not grow or shrink box, sphere or capsule shapes.
        /// </summary>
        internal override Shape World()
        {
            Pose(transform, out var p, out var q);
            return Shape.Box(p + q * center, q, size * 0.5f);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Shape World() { return CapsuleAlong(center, radius, 0f, Vector3.up, false); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override Shape World()
        {
            return CapsuleAlong(center, radius, height, direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up, false);
        }
    }

    public class TerrainCollider : Collider
    {
        /// <summary>
        /// The terrain is an endless flat floor at the object's height here, while Unity's
        /// TerrainCollider follows the terrain's heightmap.
        /// </summary>
        internal override Shape World() { Pose(transform, out var p, out _); return Shape.Plane(p.y); }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        /// <summary>
        /// stepOffset and skinWidth are stored but Move never reads them; Unity's controller climbs
        /// ledges up to stepOffset and keeps a skin of skinWidth around its capsule.
        /// </summary>
        public float radius = 0.5f, height = 2f, slopeLimit = 45f, stepOffset = 0.3f, skinWidth = 0.08f;
        [NonSerialized] Vector3 m_Velocity;
        [NonSerialized] CollisionFlags m_Flags;

        public Vector3 velocity { get { return m_Velocity; } }
        public bool isGrounded { get { return (m_Flags & CollisionFlags.Below) != 0; } }
        public CollisionFlags collisionFlags { get { return m_Flags; } }
        internal override Shape World() { return CapsuleAlong(center, radius, height, Vector3.up, true); }

        /// <summary> Moves by motion, pushed out of the solid colliders of other objects: slides along walls, stands on ground. </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            m_Flags = CollisionFlags.None;
            if (!enabled || !gameObject.activeInHierarchy) return m_Flags;
            var t = transform;
            var start = t.position;
            var root = t.root;
            var me = World();
            float reach = me.Radius + motion.magnitude + 0.1f;
            var near = new List<Shape>();
            foreach (var c in Physics.Colliders(null))
            {
                if (c.isTrigger || ReferenceEquals(c, this) || ReferenceEquals(c.transform.root, root)) continue;
                var s = c.World();
                if ((s.Center - me.Center).magnitude <= s.Radius + reach) near.Add(s);
            }
            float walkable = Mathf.Cos(slopeLimit * Mathf.Deg2Rad);
            int steps = Mathf.Clamp(Mathf.CeilToInt(motion.magnitude / Math.Max(radius * 0.5f, 0.01f)), 1, 32);
            for (int k = 0; k < steps; k++)
            {
                t.position += motion / steps;
                for (int it = 0; it < 4; it++)
                {
                    bool pushed = false;
                    foreach (var s in near)
                    {
                        float d = Physics.Contact(World(), s, out var n, out _);
                        if (d >= 0f) continue;
                        pushed = true;
                        m_Flags |= n.y > 0.05f ? CollisionFlags.Below : n.y < -0.05f ? CollisionFlags.Above : CollisionFlags.Sides;
                        t.position += n.y >= walkable ? Vector3.up * (-d / n.y) : n * -d;
                    }
                    if (!pushed) break;
                }
            }
            float dt = Time.deltaTime;
            m_Velocity = dt > 0f ? (t.position - start) / dt : Vector3.zero;
            return m_Flags;
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f, sleepThreshold = 0.005f;
        public bool useGravity = true;
        internal bool m_IsKinematic;
        [NonSerialized] internal Vector3 m_Velocity, m_AngularVelocity;
        [NonSerialized] internal bool m_Sleeping;
        [NonSerialized] internal float m_Still;

        public bool isKinematic { get { return m_IsKinematic; } set { if (m_IsKinematic != value) { m_IsKinematic = value; WakeUp(); } } }
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; if (value.sqrMagnitude > 0f) WakeUp(); } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; if (value.sqrMagnitude > 0f) WakeUp(); } }
        /// <summary>
        /// The centre of mass is the transform's position here; Unity derives it from the attached
        /// colliders unless a centre is set explicitly.
        /// </summary>
        public Vector3 worldCenterOfMass { get { return transform.position; } }

        public void Sleep() { m_Sleeping = true; m_Velocity = m_AngularVelocity = Vector3.zero; }
        public bool IsSleeping() { return m_Sleeping; }
        public void WakeUp() { m_Sleeping = false; m_Still = 0f; }

        bool Live { get { return !m_Destroyed && !m_IsKinematic && gameObject.activeInHierarchy; } }
        Vector3 Change(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return f / mass * Time.fixedDeltaTime;
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f / mass;
                default: return f;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!Live || force.sqrMagnitude == 0f) return;
            m_Velocity += Change(force, mode);
            WakeUp();
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
        /// <summary>
        /// Torque goes through the same conversion as force, so mass stands in for the inertia
        /// tensor that Unity divides torque by.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (!Live || torque.sqrMagnitude == 0f) return;
            m_AngularVelocity += Change(torque, mode);
            WakeUp();
        }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        /// <summary> Pushes from explosionPosition at the body's surface point nearest to it, less the farther it is; none beyond the radius. </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            if (!Live) return;
            var at = worldCenterOfMass;
            float best = float.MaxValue;
            foreach (var c in GetComponentsInChildren<Collider>())
            {
                if (!c.enabled || !ReferenceEquals(c.attachedRigidbody, this)) continue;
                var p = c.ClosestPoint(explosionPosition);
                float d = (p - explosionPosition).sqrMagnitude;
                if (d < 1e-10f) { at = worldCenterOfMass; break; }
                if (d < best) { best = d; at = p; }
            }
            float dist = (at - explosionPosition).magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            var dir = Shape.Dir(at - (explosionPosition - Vector3.up * upwardsModifier), Vector3.up);
            AddForceAtPosition(dir * (explosionForce * scale), at, mode);
        }
    }

    public class Joint : Component
    {
        /// <summary>
        /// connectedBody is only stored: the simulation here never reads joints, while Unity's
        /// joints hold the two bodies together.
        /// </summary>
        public Rigidbody connectedBody;
    }

    public class CharacterJoint : Joint { }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        internal Collider m_Collider;
        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                var rb = m_Collider.attachedRigidbody;
                return rb != null ? rb.transform : m_Collider.transform;
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
        public Collider thisCollider, otherCollider;
        public float separation;
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal Vector3 m_RelativeVelocity;
        /// <summary>
        /// Collisions built here carry at most one contact point, and exit collisions none; Unity
        /// can report several contacts per collision.
        /// </summary>
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        public Collider collider { get { return m_Collider; } }
        public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform { get { var rb = rigidbody; return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null; } }
        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
        public int contactCount { get { return m_Contacts.Length; } }
        public ContactPoint[] contacts { get { return (ContactPoint[])m_Contacts.Clone(); } }
        public ContactPoint GetContact(int index) { return m_Contacts[index]; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;
        public static float bounceThreshold = 2f, defaultContactOffset = 0.01f;
        /// <summary>
        /// Every contact here uses these fixed values; Unity takes friction and bounciness from
        /// physic materials, and its default material does not bounce.
        /// </summary>
        const float Bounciness = 0.3f, Friction = 0.5f;

        #region Queries
        /// <summary> The enabled colliders on active objects (and, when asked, the rigidbodies). </summary>
        internal static List<Collider> Colliders(List<Rigidbody> bodies)
        {
            var list = new List<Collider>();
            var objs = Engine.Objects;
            for (int i = 0; i < objs.Count; i++)
            {
                var g = objs[i];
                if (g.m_Destroyed || g.m_Asset || !g.activeInHierarchy) continue;
                foreach (var c in g.m_Components)
                {
                    if (c.m_Destroyed) continue;
                    if (c is Collider col) { if (col.enabled) list.Add(col); }
                    else if (bodies != null && c is Rigidbody rb) bodies.Add(rb);
                }
            }
            return list;
        }

        static bool Hits(Collider c, int layerMask, QueryTriggerInteraction qti)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            return !c.isTrigger || qti == QueryTriggerInteraction.Collide || (qti == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        internal static RaycastHit Hit(Collider c, Shape s, Vector3 point, float distance)
        {
            return new RaycastHit { m_Collider = c, point = point, normal = s.Normal(point), distance = distance };
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            var hits = new List<RaycastHit>();
            var d = direction.normalized;
            if (d.sqrMagnitude == 0f) return hits;
            foreach (var c in Colliders(null))
            {
                if (!Hits(c, layerMask, qti)) continue;
                var s = c.World();
                if (s.Ray(origin, d, maxDistance, out float t)) hits.Add(Hit(c, s, origin + d * t, t));
            }
            return hits;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            foreach (var h in hits) if (hitInfo.m_Collider == null || h.distance < hitInfo.distance) hitInfo = h;
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return Nearest(Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction); }
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction); }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return Cast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction).ToArray(); }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray(); }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            foreach (var c in Colliders(null))
                if (Hits(c, layerMask, queryTriggerInteraction) && c.World().Sdf(position) <= radius) found.Add(c);
            return found.ToArray();
        }

        /// <summary> Every collider that the box meets as it sweeps from center along direction by maxDistance. </summary>
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            var dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return hits.ToArray();
            // The sweep stops at 10000 units whatever maxDistance asks; Unity's BoxCastAll has no
            // such cap.
            float len = Math.Min(maxDistance, 1e4f), boxR = halfExtents.magnitude;
            Func<float, Shape> box = t => Shape.Box(center + dir * t, orientation, halfExtents);
            foreach (var c in Colliders(null))
            {
                if (!Hits(c, layerMask, queryTriggerInteraction)) continue;
                var s = c.World();
                float hitT = -1f;
                if (s.kind == 2)
                {
                    float lift = box(0f).Support(Vector3.down).y - s.a.y;
                    if (lift <= 0f) hitT = 0f;
                    else if (dir.y < 0f && lift / -dir.y <= len) hitT = lift / -dir.y;
                }
                else
                {
                    float tc = Vector3.Dot(s.Center - center, dir), reach = s.Radius + boxR;
                    if ((s.Center - (center + dir * Mathf.Clamp(tc, 0f, len))).magnitude > reach) continue;
                    float from = Math.Max(0f, tc - reach), to = Math.Min(len, tc + reach), prev = -1f;
                    float step = Math.Max(Math.Max(Math.Min(halfExtents.x, Math.Min(halfExtents.y, halfExtents.z)), 0.01f), (to - from) / 2000f);
                    for (float t = from; ; t = Math.Min(t + step, to))
                    {
                        if (Contact(box(t), s, out _, out _) <= 0f) { hitT = t; break; }
                        prev = t;
                        if (t >= to) break;
                    }
                    if (hitT > 0f && prev >= 0f)
                        for (int i = 0; i < 12; i++)
                        {
                            float mid = (prev + hitT) * 0.5f;
                            if (Contact(box(mid), s, out _, out _) <= 0f) hitT = mid; else prev = mid;
                        }
                }
                if (hitT < 0f) continue;
                Contact(box(hitT), s, out var n, out var p);
                if (hitT <= 0f || Vector3.Dot(n, dir) >= 0f) n = -dir;
                hits.Add(new RaycastHit { m_Collider = c, point = p, normal = n, distance = hitT });
            }
            return hits.ToArray();
        }

        /// <summary> Separation of solid A from solid B: negative when they overlap (by that depth); n points from B toward A,
        /// p is on B's surface. The deepest support point of A against B's normal, confirmed by alternating projections. </summary>
        internal static float Contact(Shape A, Shape B, out Vector3 n, out Vector3 p)
        {
            var x = A.Center;
            n = B.Normal(x);
            float best = float.MaxValue;
            var bx = x;
            for (int i = 0; i < 4; i++)
            {
                var y = A.Support(-n);
                float s = B.Sdf(y);
                if (s < best) { best = s; bx = y; }
                var n2 = B.Normal(y);
                if ((n2 - n).sqrMagnitude < 1e-8f) break;
                n = n2;
            }
            if (best > 0f)
            {
                var qa = x;
                for (int i = 0; i < 24; i++)
                {
                    var pb = B.Project(qa);
                    var next = A.Project(pb);
                    var gap = next - pb;
                    float dist = gap.magnitude;
                    if (dist < 1e-5f) { best = Math.Min(B.Sdf(next), 0f); bx = next; break; }
                    if (i == 23 || (next - qa).sqrMagnitude < 1e-12f)
                    {
                        if (dist < best) { n = gap / dist; p = pb; return dist; }
                        break;
                    }
                    qa = next;
                }
            }
            n = B.Normal(bx);
            p = bx - n * best;
            return best;
        }
        #endregion

        #region Simulation
        sealed class Ent
        {
            internal Collider c;
            internal Shape s;
            internal Vector3 bc;
            internal float br;
            internal Transform root;
            internal void Update() { s = c.World(); bc = s.Center; br = s.Radius; }
        }

        struct Pair : IEquatable<Pair>
        {
            internal readonly Collider a, b;
            internal Pair(Collider a, Collider b) { this.a = a; this.b = b; }
            public bool Equals(Pair o) { return (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a)); }
            public override bool Equals(object o) { return o is Pair p && Equals(p); }
            public override int GetHashCode() { return a.GetHashCode() ^ b.GetHashCode(); }
        }

        static readonly HashSet<Pair> Triggers = new HashSet<Pair>(), Contacts = new HashSet<Pair>();
        /// <summary> Broad phase: the step's colliders by cell of their bounding sphere's centre; big ones apart. </summary>
        const float Cell = 4f;
        static readonly Dictionary<(int, int, int), List<Ent>> s_Grid = new Dictionary<(int, int, int), List<Ent>>();
        static readonly List<Ent> s_Big = new List<Ent>();
        static (int, int, int) Key(Vector3 p) { return ((int)Math.Floor(p.x / Cell), (int)Math.Floor(p.y / Cell), (int)Math.Floor(p.z / Cell)); }

        static IEnumerable<Ent> Near(Ent me)
        {
            foreach (var e in s_Big) yield return e;
            float r = me.br + Cell + 1f;
            var lo = Key(me.bc - new Vector3(r, r, r));
            var hi = Key(me.bc + new Vector3(r, r, r));
            for (int x = lo.Item1; x <= hi.Item1; x++)
                for (int y = lo.Item2; y <= hi.Item2; y++)
                    for (int z = lo.Item3; z <= hi.Item3; z++)
                        if (s_Grid.TryGetValue((x, y, z), out var list))
                            for (int i = 0; i < list.Count; i++) yield return list[i];
        }
        static List<Rigidbody> s_Carried;
        static bool s_Sent; // a message was sent this step: objects may have been disabled or destroyed since the snapshot

        static bool Valid(Collider c) { return c != null && c.enabled && c.gameObject.activeInHierarchy; }
        static bool Dynamic(Collider c)
        {
            if (c is CharacterController) return true;
            var rb = c.attachedRigidbody;
            return rb != null && !rb.isKinematic;
        }

        /// <summary> Sends a message to the collider's object and, when different, to its rigidbody's object. </summary>
        static void Send(Collider c, string message, object arg)
        {
            s_Sent = true;
            var g = c.gameObject;
            g.SendMessage(message, arg);
            var rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != g) rb.gameObject.SendMessage(message, arg);
        }

        static Collision Make(Collider self, Collider other, Vector3 point, Vector3 normal, float separation, Vector3 relative)
        {
            var cp = new ContactPoint { point = point, normal = normal, thisCollider = self, otherCollider = other, separation = separation };
            return new Collision { m_Collider = other, m_RelativeVelocity = relative, m_Contacts = separation == float.MaxValue ? new ContactPoint[0] : new[] { cp } };
        }

        static Vector3 VelocityOf(Collider c)
        {
            if (c is CharacterController cc) return cc.velocity;
            var rb = c.attachedRigidbody;
            return rb != null && !rb.isKinematic ? rb.m_Velocity : Vector3.zero;
        }

        internal static void Step()
        {
            // Each call advances the bodies by the frame's deltaTime; Unity integrates physics in
            // fixed steps of fixedDeltaTime instead.
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            var bodies = new List<Rigidbody>();
            var cols = Colliders(bodies);
            Triggers.RemoveWhere(p => !Valid(p.a) || !Valid(p.b) || (!Dynamic(p.a) && !Dynamic(p.b)));
            Contacts.RemoveWhere(p => !Valid(p.a) || !Valid(p.b) || (!Dynamic(p.a) && !Dynamic(p.b)));
            bool any = false;
            foreach (var rb in bodies) any |= !rb.m_IsKinematic && !rb.m_Sleeping;
            foreach (var c in cols) any |= c is CharacterController;
            if (!any) return;

            var ents = new List<Ent>(cols.Count);
            var byCollider = new Dictionary<Collider, Ent>();
            foreach (var c in cols)
            {
                var e = new Ent { c = c, root = c.transform.root };
                e.Update();
                ents.Add(e);
                byCollider[c] = e;
            }
            s_Grid.Clear();
            s_Big.Clear();
            foreach (var e in ents)
            {
                if (e.br > Cell) { s_Big.Add(e); continue; }
                var key = Key(e.bc);
                if (!s_Grid.TryGetValue(key, out var list)) s_Grid[key] = list = new List<Ent>();
                list.Add(e);
            }
            s_Sent = false;
            try
            {
                foreach (var rb in bodies)
                {
                    // Kinematic bodies are skipped, so one moving into a trigger gets no trigger
                    // messages here, though Unity sends them for a kinematic body meeting a
                    // trigger.
                    if (rb.m_IsKinematic || rb.m_Sleeping || rb.m_Destroyed || !rb.gameObject.activeInHierarchy) continue;
                    var mine = new List<Ent>();
                    foreach (var c in rb.GetComponentsInChildren<Collider>())
                        if (byCollider.TryGetValue(c, out var e) && ReferenceEquals(c.attachedRigidbody, rb)) mine.Add(e);
                    Simulate(rb, mine, dt);
                }
                foreach (var e in ents)
                    if (e.c is CharacterController && Valid(e.c)) { e.Update(); Detect(new List<Ent> { e }, null); }
            }
            finally { s_Carried = null; }
        }

        static void Simulate(Rigidbody rb, List<Ent> mine, float dt)
        {
            if (rb.useGravity) rb.m_Velocity += gravity * dt;
            rb.m_Velocity *= Math.Max(0f, 1f - rb.drag * dt);
            rb.m_AngularVelocity *= Math.Max(0f, 1f - rb.angularDrag * dt);
            if (rb.m_AngularVelocity.magnitude > rb.maxAngularVelocity) rb.m_AngularVelocity = rb.m_AngularVelocity.normalized * rb.maxAngularVelocity;
            var carried = s_Carried = new List<Rigidbody>();
            foreach (var d in rb.GetComponentsInChildren<Rigidbody>()) if (!ReferenceEquals(d, rb) && !d.m_IsKinematic) carried.Add(d);
            float size = 0.5f;
            foreach (var e in mine) size = Math.Min(size, e.br);
            int steps = Mathf.Clamp(Mathf.CeilToInt(rb.m_Velocity.magnitude * dt / Math.Max(size * 0.5f, 0.02f)), 1, 8);
            float h = dt / steps;
            for (int k = 0; k < steps; k++)
            {
                var t = rb.transform;
                var rot = t.rotation;
                var w = rb.m_AngularVelocity;
                if (w.sqrMagnitude > 1e-12f) rot = Quaternion.Normalize(Quaternion.AngleAxis(w.magnitude * h * Mathf.Rad2Deg, w) * rot);
                SetPose(rb, carried, t.position + rb.m_Velocity * h, rot);
                foreach (var e in mine) e.Update();
                Detect(mine, rb);
                if (rb.m_Destroyed || rb.m_IsKinematic || !rb.gameObject.activeInHierarchy) return;
            }
            float energy = 0.5f * (rb.m_Velocity.sqrMagnitude + rb.m_AngularVelocity.sqrMagnitude);
            if (energy >= rb.sleepThreshold) rb.m_Still = 0f;
            else if ((rb.m_Still += dt) >= 0.5f) rb.Sleep();
        }

        /// <summary> Moves a body while the dynamic bodies below it in the hierarchy keep their own world poses. </summary>
        static void SetPose(Rigidbody rb, List<Rigidbody> carried, Vector3 position, Quaternion rotation)
        {
            var keep = new Vector3[carried.Count];
            var keepRot = new Quaternion[carried.Count];
            for (int i = 0; i < carried.Count; i++) { keep[i] = carried[i].transform.position; keepRot[i] = carried[i].transform.rotation; }
            rb.transform.position = position;
            rb.transform.rotation = rotation;
            for (int i = 0; i < carried.Count; i++) { carried[i].transform.position = keep[i]; carried[i].transform.rotation = keepRot[i]; }
        }

        /// <summary> Contacts of a mover's colliders (a body's, or a character controller's when rb is null) with all others. </summary>
        static void Detect(List<Ent> mine, Rigidbody rb)
        {
            var triggersNow = new HashSet<Pair>();
            var contactsNow = new HashSet<Pair>();
            foreach (var me in mine)
            {
                foreach (var o in Near(me))
                {
                    if (s_Sent && !Valid(me.c)) break;
                    if (ReferenceEquals(o.root, me.root)) continue;
                    float reach = o.br + me.br + defaultContactOffset;
                    if ((o.bc - me.bc).sqrMagnitude > reach * reach || (s_Sent && !Valid(o.c))) continue;
                    bool trigger = me.c.isTrigger || o.c.isTrigger;
                    if (!trigger && rb == null) continue;
                    float s = Contact(me.s, o.s, out var n, out var p);
                    var pair = new Pair(me.c, o.c);
                    if (trigger)
                    {
                        if (s > 0f) continue;
                        triggersNow.Add(pair);
                        if (Triggers.Add(pair)) { Send(me.c, "OnTriggerEnter", o.c); if (Valid(o.c) && Valid(me.c)) Send(o.c, "OnTriggerEnter", me.c); }
                        continue;
                    }
                    if (s > defaultContactOffset) continue;
                    contactsNow.Add(pair);
                    var other = VelocityOf(o.c);
                    if (Contacts.Add(pair))
                    {
                        var rel = other - rb.m_Velocity;
                        Send(me.c, "OnCollisionEnter", Make(me.c, o.c, p, n, s, rel));
                        if (Valid(o.c) && Valid(me.c)) Send(o.c, "OnCollisionEnter", Make(o.c, me.c, p, -n, s, -rel));
                    }
                    if (s >= 0f || rb.m_Destroyed || rb.m_IsKinematic || !Valid(me.c) || me.c.isTrigger) continue;
                    Resolve(rb, mine, o, s, n, o.c is CharacterController ? Vector3.zero : other);
                }
            }
            // Only Enter and Exit messages are sent here; Unity also sends OnTriggerStay and
            // OnCollisionStay each physics step while the contact lasts.
            Exits(Triggers, triggersNow, mine, "OnTriggerExit", false);
            if (rb != null) Exits(Contacts, contactsNow, mine, "OnCollisionExit", true);
        }

        static void Exits(HashSet<Pair> state, HashSet<Pair> now, List<Ent> mine, string message, bool collision)
        {
            var gone = new List<Pair>();
            foreach (var p in state)
                if (!now.Contains(p) && mine.Exists(e => ReferenceEquals(e.c, p.a) || ReferenceEquals(e.c, p.b))) gone.Add(p);
            foreach (var p in gone)
            {
                state.Remove(p);
                if (!Valid(p.a) || !Valid(p.b)) continue;
                Send(p.a, message, collision ? (object)Make(p.a, p.b, Vector3.zero, Vector3.zero, float.MaxValue, VelocityOf(p.b) - VelocityOf(p.a)) : p.b);
                if (Valid(p.a) && Valid(p.b))
                    Send(p.b, message, collision ? (object)Make(p.b, p.a, Vector3.zero, Vector3.zero, float.MaxValue, VelocityOf(p.a) - VelocityOf(p.b)) : p.a);
            }
        }

        /// <summary> Pushes the body out along the normal, bounces the approaching normal speed and rubs off the sliding one. </summary>
        static void Resolve(Rigidbody rb, List<Ent> mine, Ent o, float s, Vector3 n, Vector3 other)
        {
            var orb = o.c.attachedRigidbody;
            if (orb != null && !orb.m_IsKinematic && orb.m_Sleeping) orb.WakeUp();
            var t = rb.transform;
            SetPose(rb, s_Carried, t.position - n * s, t.rotation);
            foreach (var e in mine) e.Update();
            var rel = rb.m_Velocity - other;
            float vn = Vector3.Dot(rel, n);
            if (vn >= 0f) return;
            float change = -vn * (1f + (-vn > bounceThreshold ? Bounciness : 0f));
            var slide = rel - n * vn;
            float sm = slide.magnitude;
            rb.m_Velocity += n * change;
            if (sm > 1e-6f) rb.m_Velocity -= slide * Math.Min(1f, Friction * change / sm);
            rb.m_AngularVelocity *= 0.8f;
        }
        #endregion
    }
}
