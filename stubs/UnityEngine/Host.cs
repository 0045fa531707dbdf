// Stand-in for the Unity player itself (UnityEngine): the few members that the host program needs and Unity
// lacks: register scenes and resources, mark prefabs as assets, run frames, set input, read what was heard.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        public const float FrameTime = 1f / 30f;
        public static readonly List<string> Errors = new List<string>();
        public static readonly List<string> Heard = new List<string>();
        public static bool QuitRequested;
        public static Action<string> Output;

        public static void Scene(int index, string name, Action build) { SceneManager.Scenes[index] = Tuple.Create(name, build); }

        /// <summary> Registers an asset under a Resources path; a GameObject given here becomes an asset. </summary>
        public static void Resource(string path, Object asset)
        {
            if (asset is GameObject g) Asset(g);
            Resources.Assets[path] = asset;
        }

        /// <summary> Marks a prefab (and its children) as an asset: it gets no messages and is not in any scene. </summary>
        public static T Asset<T>(T prefab) where T : Object
        {
            var g = prefab as GameObject ?? (prefab as Component)?.gameObject;
            if (g != null) Engine.MarkAsset(g);
            return prefab;
        }

        /// <summary> Builds objects as a scene holds them: their Awake waits until the build is done. </summary>
        public static void Build(Action build)
        {
            Engine.Building++;
            try { build(); }
            finally { Engine.EndBuild(); }
        }

        public static void Frame() { Engine.Frame(); }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        public static KeyCode Key(string name)
        {
            if (Input.Buttons.TryGetValue(name, out var k)) return k;
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        /// <summary> A key, button or mouse button down for the next frame only. </summary>
        public static void Press(string name) { var k = Key(name); Input.Pressed.Add(k); Input.OneFrame.Add(k); }
        public static void Hold(string name) { var k = Key(name); Input.Held.Add(k); Input.Pressed.Add(k); }
        public static void Release(string name) { var k = Key(name); Input.Held.Remove(k); Input.Released.Add(k); }
        /// <summary> Holds an axis at a value until set again. </summary>
        public static void Axis(string name, float value) { Input.Axes[name] = value; }
        /// <summary> Sets an axis for the next frame only (mouse movement). </summary>
        public static void AxisOnce(string name, float value) { Input.FrameAxes[name] = value; }

        internal static void Hear(string what) { Heard.Add(what); }

        internal static void Write(string kind, object message) { Output?.Invoke(kind + ": " + message); }

        internal static void Exception(Exception ex)
        {
            Errors.Add(ex.ToString());
            Console.Error.WriteLine(ex);
        }
    }
}
