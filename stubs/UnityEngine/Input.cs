// Stand-in for Unity's Input (UnityEngine): keys, buttons and axes read from a state that the host sets
// (Host.Press/Hold/Release/Axis). Buttons as the project's input settings define them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keys and axes come from sets the host fills: BeginFrame turns pending presses and releases
    /// into this frame's down and up sets, and EndFrame queues the release of one-frame presses.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        internal static readonly Dictionary<string, KeyCode> Buttons = new Dictionary<string, KeyCode>
        {
            { "Fire1", KeyCode.Mouse0 }, { "Aim", KeyCode.Mouse1 }, { "Sprint", KeyCode.LeftShift },
            { "Jump", KeyCode.Space }, { "Submit", KeyCode.Return }, { "Cancel", KeyCode.Escape }
        };
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Pressed = new HashSet<KeyCode>(), Released = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>(), Up = new HashSet<KeyCode>(), OneFrame = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>(), FrameAxes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> Current = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> CurrentFrameAxes = new Dictionary<string, float>();

        internal static void BeginFrame()
        {
            Down.Clear(); Up.Clear(); CurrentFrameAxes.Clear();
            foreach (var k in Released) { if (Current.Remove(k)) Up.Add(k); }
            foreach (var k in Pressed) { if (Current.Add(k)) Down.Add(k); }
            Pressed.Clear(); Released.Clear();
            foreach (var a in FrameAxes) CurrentFrameAxes[a.Key] = a.Value;
            FrameAxes.Clear();
        }

        internal static void EndFrame()
        {
            foreach (var k in OneFrame) if (!Held.Contains(k)) Released.Add(k);
            OneFrame.Clear();
        }

        static KeyCode Button(string name)
        {
            if (Buttons.TryGetValue(name, out var k)) return k;
            throw new ArgumentException("Input Button " + name + " is not setup.");
        }

        public static bool GetKey(KeyCode key) { return Current.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return Up.Contains(key); }
        public static bool GetButton(string buttonName) { return GetKey(Button(buttonName)); }
        public static bool GetButtonDown(string buttonName) { return GetKeyDown(Button(buttonName)); }
        public static bool GetButtonUp(string buttonName) { return GetKeyUp(Button(buttonName)); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        /// <summary> Any key held; the Horizontal and Vertical axes are keys in the project's input settings. </summary>
        public static bool anyKey { get { return Current.Count > 0 || GetAxis("Horizontal") != 0f || GetAxis("Vertical") != 0f; } }
        public static bool anyKeyDown { get { return Down.Count > 0; } }

        /// <summary>
        /// An axis missing from both tables gives 0 in this stub, where Unity throws an
        /// ArgumentException; no smoothing is applied, so GetAxisRaw equals GetAxis, unlike Unity.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            if (CurrentFrameAxes.TryGetValue(axisName, out var v)) return v;
            return Axes.TryGetValue(axisName, out v) ? v : 0f;
        }
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
    }
}
