// Stand-in for Unity's rendering parts (UnityEngine) as plain values: Camera (with its projection to the
// screen), Light, Material, renderers, ParticleSystem (playing for its duration; a playing system whose collision
// module sends messages reports one collision where a ray along its forward, else straight down, meets a collider).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;

        public static Camera main
        {
            get
            {
                foreach (var c in Engine.Live<Camera>()) if (c.m_Enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            float f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f), aspect = (float)Screen.width / Screen.height;
            float z = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3((local.x / z * f / aspect + 1f) / 2f * Screen.width, (local.y / z * f + 1f) / 2f * Screen.height, local.z);
        }
    }

    public enum LightType { Spot, Directional, Point }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float range = 10f, intensity = 1f, spotAngle = 30f;
        public Color color = Color.white;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub, unlike Unity, whose Shader.Find returns null
        /// when no shader of that name is found.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Color GetColor(string name) { return colors.TryGetValue(name, out var c) ? c : Color.white; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out var f) ? f : 0f; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetInt(string name, int value) { floats[name] = value; }
        public bool HasProperty(string name) { return colors.ContainsKey(name) || floats.ContainsKey(name); }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        /// <summary>
        /// In this stub sharedMaterial and material are one and the same object, unlike Unity,
        /// where reading material gives the renderer its own copy of the shared material.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        public Vector3[] positions = new Vector3[0];
        public int positionCount { get { return positions.Length; } set { Array.Resize(ref positions, value); } }
        public void SetPositions(Vector3[] positions) { this.positions = (Vector3[])positions.Clone(); }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Vector3 velocity { get; internal set; }
        public Component colliderComponent { get; internal set; }
    }

    public class ParticleSystem : Component
    {
        public float duration = 1f, startLifetime = 1f;
        public bool loop, playOnAwake = true, collisionEnabled, sendCollisionMessages;
        [NonSerialized] bool m_Touched, m_Emitting, m_Collided;
        [NonSerialized] float m_PlayedAt, m_StoppedAt = float.NegativeInfinity;
        [NonSerialized] int m_PlayFrame;
        [NonSerialized] readonly List<ParticleCollisionEvent> m_Events = new List<ParticleCollisionEvent>();

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public float startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
            public bool playOnAwake { get { return ps.playOnAwake; } set { ps.playOnAwake = value; } }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem ps;
            internal CollisionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.collisionEnabled; } set { ps.collisionEnabled = value; } }
            public bool sendCollisionMessages { get { return ps.sendCollisionMessages; } set { ps.sendCollisionMessages = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public CollisionModule collision { get { return new CollisionModule(this); } }

        public bool isEmitting
        {
            get
            {
                if (!m_Emitting) return false;
                if (loop || Time.time - m_PlayedAt < duration) return true;
                m_Emitting = false;
                m_StoppedAt = m_PlayedAt + duration;
                return false;
            }
        }
        public bool isPlaying { get { return isEmitting; } }
        public bool isStopped { get { return !isEmitting && Time.time - m_StoppedAt >= startLifetime; } }
        public bool IsAlive() { return !isStopped; }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            m_Touched = m_Emitting = true;
            m_Collided = false;
            m_PlayedAt = Time.time;
            m_PlayFrame = Time.frameCount;
            if (withChildren) foreach (var child in Children()) child.Play(false);
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmittingAndClear); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            m_Touched = true;
            if (isEmitting) m_StoppedAt = Time.time;
            m_Emitting = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) m_StoppedAt = float.NegativeInfinity;
            if (withChildren) foreach (var child in Children()) child.Stop(false, stopBehavior);
        }

        IEnumerable<ParticleSystem> Children()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) if (ps != this) yield return ps;
        }

        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            foreach (var e in m_Events) if (e.colliderComponent != null && e.colliderComponent.gameObject == go) collisionEvents.Add(e);
            return collisionEvents.Count;
        }

        /// <summary>
        /// Unlike Unity, which simulates each particle, this stub raises at most one collision per
        /// Play. It comes from one raycast, no sooner than the frame after Play.
        /// </summary>
        void Tick()
        {
            if (!m_Touched && playOnAwake) Play(false);
            m_Touched = true;
            if (m_Collided || !collisionEnabled || !sendCollisionMessages || !isEmitting || Time.frameCount == m_PlayFrame) return;
            m_Collided = true;
            var hit = Cast(transform.forward) ?? Cast(Vector3.down);
            if (hit == null) return;
            var h = hit.Value;
            m_Events.Add(new ParticleCollisionEvent { intersection = h.point, normal = h.normal, colliderComponent = h.collider, velocity = transform.forward });
            gameObject.SendMessage("OnParticleCollision", h.collider.gameObject);
            if (h.collider != null && h.collider.gameObject.activeInHierarchy) h.collider.gameObject.SendMessage("OnParticleCollision", gameObject);
        }

        RaycastHit? Cast(Vector3 direction)
        {
            RaycastHit? best = null;
            foreach (var h in Physics.RaycastAll(new Ray(transform.position, direction), 100f, Physics.DefaultRaycastLayers))
                if (!h.collider.isTrigger && h.collider.transform.root != transform.root && (best == null || h.distance < best.Value.distance)) best = h;
            return best;
        }

        internal static void Step()
        {
            foreach (var ps in Engine.Live<ParticleSystem>()) ps.Tick();
        }
    }
}
