// Stand-in for Unity's scene and resource loading (UnityEngine, UnityEngine.SceneManagement): scenes and
// resources that the host registers (Host.Scene, Host.Resource); loading a scene destroys the last one's objects.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal int m_Scene, m_Frames;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation = true;
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        public static Object Load(string path) { return Assets.TryGetValue(path, out var o) ? o : null; }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool IsValid() { return name != null; }
    }

    public static class SceneManager
    {
        internal static readonly SortedDictionary<int, Tuple<string, Action>> Scenes = new SortedDictionary<int, Tuple<string, Action>>();
        static readonly List<AsyncOperation> Loading = new List<AsyncOperation>();
        static int pending = -1;
        static Scene active;

        public static Scene GetActiveScene() { return active; }

        static int Index(string name)
        {
            foreach (var s in Scenes) if (s.Value.Item1 == name) return s.Key;
            throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (!Scenes.ContainsKey(sceneBuildIndex)) throw new ArgumentException("Scene with build index " + sceneBuildIndex + " couldn't be loaded.");
            pending = sceneBuildIndex;
        }
        public static void LoadScene(string sceneName) { LoadScene(Index(sceneName)); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (!Scenes.ContainsKey(sceneBuildIndex)) throw new ArgumentException("Scene with build index " + sceneBuildIndex + " couldn't be loaded.");
            var op = new AsyncOperation { m_Scene = sceneBuildIndex };
            Loading.Add(op);
            return op;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(Index(sceneName)); }

        internal static void BeginFrame()
        {
            foreach (var op in Loading.ToArray())
            {
                // Progress rises by a fixed 0.15 per BeginFrame and is capped at 0.9, so a load
                // with activation allowed finishes on its sixth frame. Unity's progress follows
                // the actual loading instead.
                op.progress = Math.Min(0.9f, ++op.m_Frames * 0.15f);
                if (op.progress < 0.9f || !op.allowSceneActivation) continue;
                Loading.Remove(op);
                Load(op.m_Scene);
                op.progress = 1f;
                op.isDone = true;
            }
            if (pending >= 0)
            {
                int index = pending;
                pending = -1;
                Load(index);
            }
        }

        static void Load(int index)
        {
            foreach (var g in Engine.Objects.ToArray())
                if (!g.m_Destroyed && !g.m_Asset && g.m_Transform.m_Parent == null) Engine.DestroyNow(g);
            Engine.Objects.RemoveAll(g => g.m_Destroyed);
            Engine.Behaviours.RemoveAll(b => b.m_Destroyed);
            Engine.Destroys.Clear();
            active = new Scene { name = Scenes[index].Item1, buildIndex = index };
            Engine.Building++;
            try { Scenes[index].Item2(); }
            finally { Engine.EndBuild(); }
        }
    }
}
