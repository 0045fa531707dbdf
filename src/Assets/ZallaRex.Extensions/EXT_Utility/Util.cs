/// <summary>
/// ZallaRex.Extensions
/// -> Utility
/// </summary>
using System.Collections.Generic;
using UnityEngine;

namespace ZallaRex.Utility
{
    public static class Util
    {
        /// <summary> Random element of the array, default when empty. </summary>
        public static T SelectRandom<T>(this T[] Array)
        {
            if (Array.Length == 0) return default(T);
            return Array[Random.Range(0, Array.Length)];
        }

        /// <summary> Random element of the list, default when empty. </summary>
        public static T SelectRandom<T>(this List<T> List)
        {
            if (List.Count == 0) return default(T);
            return List[Random.Range(0, List.Count)];
        }

        /// <summary> The current clip has that name and has not finished. </summary>
        public static bool IsClipPlaying(this Animator Anim, string Name)
        {
            AnimatorClipInfo[] Clips = Anim.GetCurrentAnimatorClipInfo(0);
            return Clips.Length > 0 && Clips[0].clip.name == Name && Anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f;
        }

        /// <summary> The current state has that name and has not finished. </summary>
        public static bool IsAnimationPlaying(this Animator Anim, string Name)
        {
            AnimatorStateInfo State = Anim.GetCurrentAnimatorStateInfo(0);
            return State.IsName(Name) && State.normalizedTime < 1f;
        }
    }
}
