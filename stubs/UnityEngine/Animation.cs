// Stand-in for Unity's Animator (UnityEngine): parameters and a controller of states, each a clip entered by a
// trigger or a bool turning true, left when that bool turns false or a non-looping clip ends; clip events are
// sent to the Animator's object by SendMessage as the clip passes them. Nothing is posed or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>
        /// Both are plain fields that any code can set here; in Unity, length and isLooping are
        /// read-only, taken from the clip's keys and its loop setting.
        /// </summary>
        public float length = 1f;
        public bool isLooping;
        public AnimationEvent[] events = new AnimationEvent[0];
    }

    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName = "";
        public string stringParameter = "";
    }

    /// <summary> One state of a controller: its clip, and the trigger or bool parameter that enters it. </summary>
    [Serializable]
    public class AnimatorState
    {
        public string name = "";
        public AnimationClip clip;
        public string condition = "";
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary> The states; the first is the default state. </summary>
        public AnimatorState[] states = new AnimatorState[0];
        internal virtual AnimatorState[] States { get { return states; } }
        internal virtual AnimationClip Clip(AnimatorState s) { return s.clip; }
        public AnimationClip[] animationClips
        {
            get { var list = new List<AnimationClip>(); foreach (var s in States) if (s.clip != null) list.Add(s.clip); return list.ToArray(); }
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        readonly List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public AnimationClip this[AnimationClip original]
        {
            get { foreach (var p in overrides) if (p.Key == original) return p.Value; return null; }
            set { overrides.RemoveAll(p => p.Key == original); overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(original, value)); }
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (var clip in runtimeAnimatorController.animationClips) overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(clip, this[clip]));
        }

        internal override AnimatorState[] States { get { return runtimeAnimatorController.States; } }
        internal override AnimationClip Clip(AnimatorState s) { return this[s.clip] ?? runtimeAnimatorController.Clip(s); }
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
        public bool loop { get; internal set; }
        /// <summary>
        /// Fixed at 1 here, whatever speed the Animator or the state plays at; in Unity it gives
        /// the state's playback speed.
        /// </summary>
        public float speed { get { return 1f; } }
        public bool IsName(string name) { return m_Name == name || (m_Name != null && name.EndsWith("." + m_Name)); }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController m_Controller;
        [NonSerialized] readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        [NonSerialized] readonly HashSet<string> m_Triggers = new HashSet<string>(), m_Rose = new HashSet<string>();
        [NonSerialized] AnimatorState m_State;
        [NonSerialized] float m_Time;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; m_State = null; m_Time = 0; }
        }

        public float speed = 1f;

        /// <summary>
        /// Any name is stored here, even one that no controller defines; Unity's setters ignore an
        /// undefined parameter and log a warning, and its getters also warn while giving the
        /// default that these getters give silently.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            if (value && !GetBool(name)) m_Rose.Add(name);
            m_Params[name] = value;
        }
        public bool GetBool(string name) { return m_Params.TryGetValue(name, out var v) && v is bool b && b; }
        public void SetFloat(string name, float value) { m_Params[name] = value; }
        public float GetFloat(string name) { return m_Params.TryGetValue(name, out var v) && v is float f ? f : 0f; }
        public void SetInteger(string name, int value) { m_Params[name] = value; }
        public int GetInteger(string name) { return m_Params.TryGetValue(name, out var v) && v is int i ? i : 0; }
        public void SetTrigger(string name) { m_Triggers.Add(name); }
        public void ResetTrigger(string name) { m_Triggers.Remove(name); }

        AnimatorState Current
        {
            get
            {
                if (m_State == null && m_Controller != null && m_Controller.States.Length > 0) m_State = m_Controller.States[0];
                return m_State;
            }
        }
        AnimationClip CurrentClip { get { return Current == null ? null : m_Controller.Clip(Current); } }

        /// <summary>
        /// layerIndex is ignored because there is a single layer, so every index gives the same
        /// state; Unity reads the layer it is given.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var clip = CurrentClip;
            float length = clip == null ? 0f : clip.length;
            return new AnimatorStateInfo
            {
                m_Name = Current?.name, length = length, loop = clip != null && clip.isLooping,
                normalizedTime = length > 0 ? m_Time / length : 1f
            };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = CurrentClip;
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = clip, weight = 1f } };
        }

        void Enter(AnimatorState s) { m_State = s; m_Time = 0; }

        void Tick(float dt)
        {
            var current = Current;
            if (current == null) return;
            var states = m_Controller.States;
            foreach (var s in states)
            {
                if (s.condition.Length == 0) continue;
                if (m_Triggers.Remove(s.condition)) { Enter(s); break; }
                if (s != m_State && GetBool(s.condition) && (m_Rose.Contains(s.condition) || m_State == states[0])) { Enter(s); break; }
            }
            m_Rose.Clear();
            if (m_State != states[0] && m_Params.TryGetValue(m_State.condition, out var p) && p is bool on && !on) Enter(states[0]);

            var clip = CurrentClip;
            if (clip == null) return;
            float before = m_Time, length = Math.Max(clip.length, 1e-4f);
            m_Time += dt * speed;
            foreach (var e in clip.events)
            {
                float t = e.time;
                if (clip.isLooping) t += (float)Math.Ceiling((before - e.time) / length) * length;
                for (; t < m_Time && t >= before; t += length)
                {
                    if (string.IsNullOrEmpty(e.stringParameter)) gameObject.SendMessage(e.functionName);
                    else gameObject.SendMessage(e.functionName, e.stringParameter);
                    if (!clip.isLooping || m_State == null || CurrentClip != clip) break;
                }
            }
            if (!clip.isLooping && m_Time >= clip.length && CurrentClip == clip) Enter(states[0]);
        }

        internal static void Step()
        {
            foreach (var a in Engine.Live<Animator>())
                if (a.m_Enabled && a.m_Controller != null) a.Tick(Time.deltaTime);
        }
    }
}
