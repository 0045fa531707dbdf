// Stand-in for Unity's small static services (UnityEngine): Time, Debug, Application, Cursor, Screen and the
// inspector attributes, plus one type each in UnityEngine.UI and UnityEngine.Assertions.Must for their usings.
using System;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary> Game time kept in double, so that waits stay exact in a long session. </summary>
        internal static double Now;
        public static float time { get { return (float)Now; } }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get { return Host.FrameTime; } }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = Host.FrameTime * timeScale;
            Now += (double)Host.FrameTime * timeScale;
            unscaledTime += Host.FrameTime;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Host.Write("log", message); }
        public static void LogWarning(object message) { Host.Write("warning", message); }
        public static void LogError(object message) { Host.Errors.Add(message + ""); Host.Write("error", message); }
        public static void LogException(Exception exception) { Host.Exception(exception); }
    }

    public static class Application
    {
        /// <summary>
        /// isEditor is fixed at false here, whereas Unity reports true while the game runs inside
        /// the Editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static void Quit() { Host.QuitRequested = true; }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState = CursorLockMode.None;
        public static bool visible = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Screen size is a settable field fixed at 1920 by 1080 here; in Unity width and height
        /// are read-only and give the real window size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : PropertyAttribute
    {
        public readonly float height;
        public SpaceAttribute() { height = 8; }
        public SpaceAttribute(float height) { this.height = height; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { }
}

namespace UnityEngine.Assertions.Must
{
    public static class MustExtensions { }
}
