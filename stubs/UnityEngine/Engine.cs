// Stand-in for Unity's player loop (UnityEngine): object registry, messages by reflection, the frame,
// coroutines, the serializer behind Instantiate, Destroy, and a SynchronizationContext of the frame loop.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        internal static readonly List<Tuple<Object, double>> Destroys = new List<Tuple<Object, double>>();
        internal static int Building;
        static long Suspensions;
        static readonly List<GameObject> Deferred = new List<GameObject>();
        static readonly FrameContext Context = new FrameContext();
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        #region Registry
        internal static void Register(GameObject g)
        {
            Objects.Add(g);
            if (Building > 0) Deferred.Add(g);
        }

        internal static IEnumerable<Object> Find(Type type)
        {
            int count = Objects.Count;
            for (int i = 0; i < count && i < Objects.Count; i++)
            {
                var g = Objects[i];
                if (g.m_Destroyed || g.m_Asset || !g.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { yield return g; continue; }
                var list = g.m_Components;
                for (int j = 0; j < list.Count; j++) if (type.IsInstanceOfType(list[j]) && !list[j].m_Destroyed) yield return list[j];
            }
        }

        internal static IEnumerable<T> Live<T>() where T : Component
        {
            foreach (T c in Find(typeof(T))) yield return c;
        }

        internal static void MarkAsset(GameObject g)
        {
            g.m_Asset = true;
            Objects.Remove(g);
            foreach (var c in g.m_Components) c.m_Asset = true;
            Behaviours.RemoveAll(b => b.m_GameObject == g);
            foreach (var t in g.m_Transform.m_Children) MarkAsset(t.gameObject);
        }
        #endregion

        #region Messages
        static readonly Dictionary<string, MethodInfo> MethodCache = new Dictionary<string, MethodInfo>();

        internal static MethodInfo Method(Type type, string name, Type arg)
        {
            string key = type.FullName + ":" + name + ":" + (arg == null ? "" : arg.FullName);
            if (MethodCache.TryGetValue(key, out var cached)) return cached;
            MethodInfo one = null, none = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && one == null && none == null; t = t.BaseType)
                foreach (var m in t.GetMethods(Any))
                {
                    if (m.Name != name || m.IsGenericMethod) continue;
                    var ps = m.GetParameters();
                    if (arg != null && ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(arg) && one == null) one = m;
                    if (ps.Length == 0 && none == null) none = m;
                }
            var found = arg != null ? one ?? none : none;
            MethodCache[key] = found;
            return found;
        }

        internal static void Call(MonoBehaviour b, string name, object arg = null)
        {
            var m = Method(b.GetType(), name, arg == null ? null : arg.GetType());
            if (m == null) return;
            try
            {
                var result = m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
                // An Awake that returns an IEnumerator is run as a coroutine here, like Start; in
                // Unity, Awake cannot act as a coroutine.
                if (result is IEnumerator e && (name == "Start" || name == "Awake" || name == "OnEnable")) StartCoroutine(b, e);
            }
            catch (TargetInvocationException ex) { Host.Exception(ex.InnerException); }
        }

        internal static void Send(GameObject g, string name, object arg, bool hasArg)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.m_Components.ToArray())
                if (c is MonoBehaviour b && !b.m_Destroyed) Call(b, name, hasArg ? arg : null);
        }
        #endregion

        #region Lifecycle
        internal static void Added(Component c)
        {
            if (c is MonoBehaviour b) Track(b);
            if (Building == 0 && !c.m_GameObject.m_Asset && c.m_GameObject.activeInHierarchy) Wake(c);
        }

        /// <summary> Enlists a new behaviour for the frame, with its Update (if any) bound once. </summary>
        static void Track(MonoBehaviour b)
        {
            var m = Method(b.GetType(), "Update", null);
            if (m != null && m.ReturnType == typeof(void)) b.m_Update = (Action)Delegate.CreateDelegate(typeof(Action), b, m);
            Behaviours.Add(b);
        }

        static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b) || b.m_Awoken || b.m_Destroyed || b.m_Asset) return;
            b.m_Awoken = true;
            Call(b, "Awake");
            if (b.m_Enabled && b.m_GameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (was == now || g.m_Asset) return;
            Walk(g, now, true);
        }

        static void Walk(GameObject g, bool now, bool root)
        {
            if (!root && !g.m_ActiveSelf) return;
            foreach (var c in g.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour b)) continue;
                if (now)
                {
                    if (Building > 0) continue;
                    if (!b.m_Awoken) Wake(b);
                    else if (b.m_Enabled) Call(b, "OnEnable");
                }
                else
                {
                    foreach (var r in b.m_Routines) r.m_Done = true;
                    b.m_Routines.Clear();
                    if (b.m_Awoken && b.m_Enabled) Call(b, "OnDisable");
                }
            }
            foreach (var t in g.m_Transform.m_Children.ToArray()) Walk(t.gameObject, now, false);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour m) || !m.m_Awoken || !b.m_GameObject.activeInHierarchy) return;
            Call(m, b.m_Enabled ? "OnEnable" : "OnDisable");
        }

        internal static void EndBuild()
        {
            if (--Building > 0) return;
            var list = Deferred.ToArray();
            Deferred.Clear();
            foreach (var g in list)
                if (!g.m_Destroyed && !g.m_Asset && g.activeInHierarchy)
                    foreach (var c in g.m_Components.ToArray()) Wake(c);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_Destroyed) return;
            if (o is GameObject g)
            {
                foreach (var t in g.m_Transform.m_Children.ToArray()) DestroyNow(t.gameObject);
                foreach (var c in g.m_Components.ToArray()) DestroyComponent(c);
                if (g.m_Transform.m_Parent != null) g.m_Transform.m_Parent.m_Children.Remove(g.m_Transform);
                g.m_Destroyed = true;
            }
            else if (o is Component c)
            {
                // Destroying a Transform destroys its whole GameObject here; Unity refuses to
                // destroy a Transform and logs an error instead.
                if (c is Transform) { DestroyNow(c.m_GameObject); return; }
                DestroyComponent(c);
                c.m_GameObject.m_Components.Remove(c);
            }
            else o.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour b)
            {
                foreach (var r in b.m_Routines) r.m_Done = true;
                b.m_Routines.Clear();
                if (b.m_Awoken)
                {
                    if (b.m_Enabled && b.m_GameObject.activeInHierarchy) Call(b, "OnDisable");
                    Call(b, "OnDestroy");
                }
            }
            c.m_Destroyed = true;
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Frame = Time.frameCount };
            c.m_Stack.Push(routine);
            owner.m_Routines.Add(c);
            Routines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.m_EndOfFrame = false;
            c.m_WaitFor = null;
            c.m_ResumeAt = 0;
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0) { Finish(c); return; }
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Host.Exception(ex); Finish(c); return; }
                if (!moved) { c.m_Stack.Pop(); continue; }
                c.m_Seq = ++Suspensions;
                switch (top.Current)
                {
                    case WaitForSeconds w: c.m_ResumeAt = Time.Now + w.m_Seconds; break;
                    case WaitForEndOfFrame _: c.m_EndOfFrame = true; break;
                    case Coroutine other: if (other.m_Done) continue; c.m_WaitFor = other; break;
                    case IEnumerator nested: c.m_Stack.Push(nested); continue;
                    default: c.m_ResumeAt = -1; break;
                }
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Owner.m_Routines.Remove(c);
        }

        /// <summary> Resumes the coroutines that are due, in the order in which they were suspended. </summary>
        static void RunRoutines(bool endOfFrame)
        {
            int frame = Time.frameCount;
            var due = new List<Coroutine>();
            foreach (var c in Routines)
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy) { Finish(c); continue; }
                if (c.m_EndOfFrame != endOfFrame) continue;
                if (!endOfFrame)
                {
                    if (c.m_Frame == frame && c.m_ResumeAt <= 0 && c.m_WaitFor == null) continue;
                    if (c.m_WaitFor != null && !c.m_WaitFor.m_Done) continue;
                    if (c.m_ResumeAt > 0 && Time.Now < c.m_ResumeAt - 1e-6) continue;
                }
                due.Add(c);
            }
            due.Sort((a, b) => a.m_Seq.CompareTo(b.m_Seq));
            foreach (var c in due)
            {
                if (c.m_Done) continue;
                c.m_Frame = frame;
                Step(c);
            }
            Routines.RemoveAll(r => r.m_Done);
        }
        #endregion

        #region Frame
        internal static void Frame()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try
            {
                Time.Advance();
                Input.BeginFrame();
                SceneManager.BeginFrame();
                Physics.Step();
                foreach (var b in Behaviours.ToArray())
                {
                    if (b.m_Started || b.m_Destroyed || !b.m_Awoken || !b.isActiveAndEnabled) continue;
                    b.m_Started = true;
                    Call(b, "Start");
                }
                int count = Behaviours.Count;
                for (int i = 0; i < count; i++)
                {
                    var b = Behaviours[i];
                    if (b.m_Update == null || !b.m_Started || b.m_Destroyed || !b.isActiveAndEnabled) continue;
                    try { b.m_Update(); }
                    catch (Exception ex) { Host.Exception(ex); }
                }
                Context.Run();
                RunRoutines(false);
                NavMeshAgent.Step();
                Animator.Step();
                ParticleSystem.Step();
                RunRoutines(true);
                foreach (var d in Destroys.ToArray())
                {
                    if (d.Item2 > Time.Now + 1e-6) continue;
                    Destroys.Remove(d);
                    DestroyNow(d.Item1);
                }
                Objects.RemoveAll(g => g.m_Destroyed);
                Behaviours.RemoveAll(b => b.m_Destroyed);
                Input.EndFrame();
            }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        /// <summary> Posted continuations run on the loop; while an async void method awaits, a frame waits a
        /// little for it, as Unity's real-time frames would. </summary>
        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> queue = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();
            readonly SemaphoreSlim posted = new SemaphoreSlim(0);
            int pending;
            public override void Post(SendOrPostCallback d, object state) { queue.Enqueue(Tuple.Create(d, state)); posted.Release(); }
            /// <summary>
            /// Runs the callback at once on the calling thread, even off the frame loop; Unity's
            /// context runs a Send from another thread on the main thread and waits for it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) { d(state); }
            public override SynchronizationContext CreateCopy() { return this; }
            public override void OperationStarted() { Interlocked.Increment(ref pending); }
            public override void OperationCompleted() { Interlocked.Decrement(ref pending); }
            internal void Run()
            {
                if (queue.IsEmpty && Volatile.Read(ref pending) > 0) posted.Wait(200);
                int n = queue.Count;
                while (n-- > 0 && queue.TryDequeue(out var item))
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception ex) { Host.Exception(ex); }
                }
            }
        }
        #endregion

        #region Serializer
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Tuple<Vector3, Quaternion> pose)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.m_GameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            Building++;
            GameObject root;
            try
            {
                root = CloneObject(source, map);
                foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
                var rt = root.m_Transform;
                rt.m_LocalPosition = source.m_Transform.m_LocalPosition;
                rt.m_LocalRotation = source.m_Transform.m_LocalRotation;
                if (parent != null && !worldSpace) { rt.m_Parent = parent; parent.m_Children.Add(rt); }
                else
                {
                    if (pose == null) { rt.position = source.m_Transform.position; rt.rotation = source.m_Transform.rotation; }
                    else { rt.position = pose.Item1; rt.rotation = pose.Item2; }
                    if (parent != null) rt.SetParent(parent, true);
                }
                root.name = source.name + "(Clone)";
            }
            finally { if (Building == 1) Deferred.Clear(); EndBuild(); }
            if (Building == 0) WakeTree(root);
            return map[original];
        }

        static IEnumerable<GameObject> Tree(GameObject g)
        {
            yield return g;
            foreach (var t in g.m_Transform.m_Children.ToArray()) foreach (var c in Tree(t.gameObject)) yield return c;
        }

        static void WakeTree(GameObject g)
        {
            foreach (var o in Tree(g))
                if (!o.m_Destroyed && o.activeInHierarchy)
                    foreach (var c in o.m_Components.ToArray()) Wake(c);
        }

        static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            g.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = g;
            map[src.m_Transform] = g.m_Transform;
            g.m_Transform.m_LocalPosition = src.m_Transform.m_LocalPosition;
            g.m_Transform.m_LocalRotation = src.m_Transform.m_LocalRotation;
            g.m_Transform.localScale = src.m_Transform.localScale;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                g.Attach(copy);
                map[c] = copy;
                if (copy is MonoBehaviour mb) Track(mb);
            }
            foreach (var t in src.m_Transform.m_Children)
            {
                var child = CloneObject(t.gameObject, map);
                child.m_Transform.m_Parent = g.m_Transform;
                g.m_Transform.m_Children.Add(child.m_Transform);
            }
            return g;
        }

        static bool EngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(Any))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!EngineType(t) && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!EngineType(t) && !Serializable(f.FieldType)) continue;
                    yield return f;
                }
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Plain(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Plain(t.GetGenericArguments()[0]);
            return Plain(t);
        }

        static bool Plain(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && EngineType(t)) || (t.IsSerializable && !t.IsArray && !t.IsGenericType && t.IsClass && !EngineType(t) && !typeof(IEnumerable).IsAssignableFrom(t))
                || (t.IsValueType && t.IsSerializable);
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Serialized(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, map));
                    return copy;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || (type.IsValueType && EngineType(type))) return v;
            if (type.IsSerializable && !(v is IEnumerable))
            {
                var copy = Activator.CreateInstance(type, true);
                CopyFields(v, copy, map);
                return copy;
            }
            return EngineType(type) ? v : null;
        }

        internal static void SerializedDefaults(Component c)
        {
            if (EngineType(c.GetType())) return;
            foreach (var f in Serialized(c.GetType()))
            {
                if (f.GetValue(c) != null) continue;
                if (f.FieldType == typeof(string)) f.SetValue(c, "");
                else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsGenericType) f.SetValue(c, Activator.CreateInstance(f.FieldType));
            }
        }
        #endregion
    }
}
