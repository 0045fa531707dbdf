// Stand-in for Unity's navigation (UnityEngine.AI): the ground plane y = 0 is the NavMesh; an agent walks
// straight to its destination at its speed, facing where it goes.
using System;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public Vector3 normal;
        public float distance;
        public bool hit;
    }

    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; }
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// Ignores areaMask, and the plane y = 0 is the whole NavMesh, so any point within
        /// maxDistance of it vertically succeeds, unlike Unity, which searches the baked NavMesh.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            if (Math.Abs(sourcePosition.y) > maxDistance) return false;
            hit.position = new Vector3(sourcePosition.x, 0f, sourcePosition.z);
            hit.normal = Vector3.up;
            hit.distance = Math.Abs(sourcePosition.y);
            hit.hit = true;
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public float radius = 0.5f;
        public float height = 2f;
        public bool updateRotation = true;
        [NonSerialized] Vector3 m_Destination, m_Velocity;
        [NonSerialized] bool m_HasPath, m_Stopped;
        [NonSerialized] readonly NavMeshPath m_Path = new NavMeshPath();

        static Vector3 OnMesh(Vector3 p) { return new Vector3(p.x, 0f, p.z); }

        public Vector3 destination { get { return m_Destination; } set { SetDestination(value); } }
        public bool SetDestination(Vector3 target)
        {
            m_Destination = OnMesh(target);
            m_HasPath = true;
            m_Path.status = NavMeshPathStatus.PathComplete;
            m_Path.corners = new[] { transform.position, m_Destination };
            return true;
        }
        public bool Warp(Vector3 newPosition)
        {
            transform.position = OnMesh(newPosition);
            ResetPath();
            return true;
        }
        public void Move(Vector3 offset) { transform.position = OnMesh(transform.position + offset); }
        public void ResetPath() { m_HasPath = false; m_Path.corners = new Vector3[0]; }
        public bool isStopped { get { return m_Stopped; } set { m_Stopped = value; } }
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public bool hasPath { get { return m_HasPath; } }
        /// <summary>
        /// Always false here, unlike Unity, where a path may still be computed for several frames
        /// after SetDestination.
        /// </summary>
        public bool pathPending { get { return false; } }
        /// <summary>
        /// Always true here, unlike Unity for an agent off the NavMesh.
        /// </summary>
        public bool isOnNavMesh { get { return true; } }
        public NavMeshPath path { get { return m_Path; } }
        public float remainingDistance { get { return m_HasPath ? Vector3.Distance(OnMesh(transform.position), m_Destination) : 0f; } }

        void Tick(float dt)
        {
            if (!m_HasPath || m_Stopped) { m_Velocity = Vector3.zero; return; }
            var to = m_Destination - OnMesh(transform.position);
            float dist = to.magnitude;
            if (dist <= Math.Max(stoppingDistance, 0.05f)) { m_Velocity = Vector3.zero; ResetPath(); return; }
            var dir = to / dist;
            m_Velocity = dir * speed;
            transform.position = OnMesh(transform.position + dir * Math.Min(speed * dt, dist));
            if (updateRotation) transform.rotation = Quaternion.LookRotation(dir);
        }

        internal static void Step()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            foreach (var a in Engine.Live<NavMeshAgent>()) if (a.m_Enabled) a.Tick(dt);
        }
    }
}
