// The example's scene-building helpers: what the Unity editor would hold as objects, components and
// inspector values, written in code. Art is a blank placeholder: a clip is a name and a length, a material a colour.
using System;
using System.Linq;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Each helper returns the object or component it made, so calls nest: Label builds through
    /// Widget, and Widget builds through Obj and Add.
    /// </summary>
    static class Build
    {
        /// <summary>
        /// The parent is set with worldPositionStays false, so x, y and z are an offset in the
        /// parent's space. With no parent they are a world position. Tag and layer are set only
        /// when given, and the layer is looked up by its name.
        /// </summary>
        public static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0, string tag = null, string layer = null)
        {
            var g = new GameObject(name);
            if (parent != null) g.transform.SetParent(parent.transform, false);
            g.transform.localPosition = new Vector3(x, y, z);
            if (tag != null) g.tag = tag;
            if (layer != null) g.layer = LayerMask.NameToLayer(layer);
            return g;
        }

        public static T Add<T>(GameObject g, Action<T> set = null) where T : Component
        {
            // A component of type T already on the object is reused, so a second Add of the same
            // type configures that instance instead of adding another. For example, Prefabs turns
            // on collision messages on the ParticleSystem that Effect already added.
            var c = g.GetComponent<T>() ?? g.AddComponent<T>();
            set?.Invoke(c);
            return c;
        }

        public static AudioClip Sound(string name, float length = 0.5f) => new AudioClip { name = name, length = length };
        /// <summary>
        /// Each clip made here gets Sound's default length of 0.5 s.
        /// </summary>
        public static AudioClip[] Sounds(params string[] names) => names.Select(n => Sound(n)).ToArray();

        /// <summary> An animation clip; events as "time:Function" or "time:Function:Parameter". </summary>
        public static AnimationClip Clip(string name, float length, bool loop = false, params string[] events) => new AnimationClip
        {
            name = name, length = length, isLooping = loop,
            events = events.Select(e => e.Split(':')).Select(p => new AnimationEvent
            {
                time = float.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture), functionName = p[1], stringParameter = p.Length > 2 ? p[2] : ""
            }).ToArray()
        };

        public static AnimatorState State(string name, AnimationClip clip, string condition = "") => new AnimatorState { name = name, clip = clip, condition = condition };
        public static RuntimeAnimatorController Controller(string name, params AnimatorState[] states) => new RuntimeAnimatorController { name = name, states = states };
        /// <summary>
        /// The controller goes onto the object's Animator, whether it is new or already there. A
        /// second call replaces the controller set by the first.
        /// </summary>
        public static Animator Animator(GameObject g, RuntimeAnimatorController controller) => Add<Animator>(g, a => a.runtimeAnimatorController = controller);

        public static Material Mat(Color color)
        {
            var m = new Material(Shader.Find("Standard"));
            m.color = color;
            return m;
        }

        /// <summary>
        /// Particle lifetime is tied to duration, so a 0.5 s system emits particles that live 0.5
        /// s. playOnAwake false leaves the system idle until something plays it.
        /// </summary>
        public static ParticleSystem Particles(GameObject g, float duration = 0.5f, bool loop = false, bool playOnAwake = true) =>
            Add<ParticleSystem>(g, p => { p.duration = duration; p.startLifetime = duration; p.loop = loop; p.playOnAwake = playOnAwake; });

        /// <summary> A short-lived effect prefab that cleans itself up once its particles end. </summary>
        public static GameObject Effect(string name, float duration = 0.5f, params string[] sounds)
        {
            // PlayRandomSound is added only when at least one sound name is given, and each name
            // becomes a 0.5 s clip.
            var g = Obj(name);
            Particles(g, duration);
            Add<UnityStandardAssets.Utility.ParticleSystemDestroyer>(g);
            if (sounds.Length > 0) Add<PlayRandomSound>(g, s => s.Sounds = Sounds(sounds));
            return g;
        }

        public static Light Light(GameObject parent, string name, float range, bool on, LightType type = LightType.Point) =>
            Add<Light>(Obj(name, parent), l => { l.range = range; l.enabled = on; l.type = type; });

        public static T Widget<T>(GameObject parent, string name, float alpha = 1f, float x = 0, float y = 0) where T : UIWidget
        {
            // Only the widget's own alpha is set here. Program.Alpha multiplies it by every panel
            // above it, so a widget under a panel with alpha 0 counts as hidden.
            var w = Add<T>(Obj(name, parent, x, y));
            w.alpha = alpha;
            return w;
        }

        public static UILabel Label(GameObject parent, string name, string text, float alpha = 1f)
        {
            var l = Widget<UILabel>(parent, name, alpha);
            l.text = text;
            return l;
        }

        /// <summary>
        /// Tweens are added disabled with their endpoints set, so nothing fades until other code
        /// enables them. A second FadeTween on the same object overwrites the first one's settings,
        /// because Add reuses the component.
        /// </summary>
        public static TweenAlpha FadeTween(Component c, float from, float to, float duration = 0.5f) =>
            Add<TweenAlpha>(c.gameObject, t => { t.from = from; t.to = to; t.duration = duration; t.enabled = false; });

        public static TweenColor ColorTween(Component c, Color from, Color to, float duration = 0.5f) =>
            Add<TweenColor>(c.gameObject, t => { t.from = from; t.to = to; t.duration = duration; t.enabled = false; });

        /// <summary>
        /// The alpha lands on the panel, not on its widgets. A panel made with 0 hides every label
        /// inside it for Program.Look.
        /// </summary>
        public static UIPanel Panel(GameObject parent, string name, float alpha = 1f) => Add<UIPanel>(Obj(name, parent), p => p.alpha = alpha);

        /// <summary> Prefabs are built while a build is open and become assets when it closes. </summary>
        public static GameObject Prefab(GameObject g) => Host.Asset(g);
    }
}
