// Stand-in for Unity's Post Processing Stack v2 (com.unity.postprocessing): only the members the game calls,
// doing their work plainly. A volume holds a profile, a profile holds effect settings, each setting holds
// parameters with their values; these are a renderer's settings only, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
	/// <summary> A parameter of an effect: its value, and whether the profile overrides it. </summary>
	[Serializable]
	public class ParameterOverride<T>
	{
		public bool overrideState;
		public T value;

		/// <summary> Sets the value and marks it overridden. </summary>
		public virtual void Override( T x )
		{
			overrideState = true;
			value = x;
		}
	}

	[Serializable]
	public sealed class FloatParameter : ParameterOverride<float> { }

	[Serializable]
	public sealed class ColorParameter : ParameterOverride<Color> { }

	/// <summary> The settings of one effect in a profile. </summary>
	[Serializable]
	public class PostProcessEffectSettings
	{
		/// <summary> Whether the effect is used. </summary>
		public bool active = true;
	}

	[Serializable]
	public sealed class ColorGrading : PostProcessEffectSettings
	{
		public ColorParameter colorFilter = new ColorParameter { value = Color.white };
	}

	[Serializable]
	public sealed class DepthOfField : PostProcessEffectSettings
	{
		public FloatParameter focusDistance = new FloatParameter { value = 10f };
	}

	[Serializable]
	public sealed class Grain : PostProcessEffectSettings
	{
		public FloatParameter size = new FloatParameter { value = 1f };
	}

	[Serializable]
	public sealed class Vignette : PostProcessEffectSettings
	{
		public FloatParameter intensity = new FloatParameter { value = 0f };
		public ColorParameter color = new ColorParameter { value = Color.black };
	}

	/// <summary> A set of effect settings, at most one of each type. </summary>
	public sealed class PostProcessProfile : Object
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

		/// <summary> Adds new settings of type T with their default values and returns them. </summary>
		public T AddSettings<T>() where T : PostProcessEffectSettings, new()
		{
			if ( HasSettings<T>() )
				throw new InvalidOperationException( "An effect of type " + typeof( T ).Name + " already exists in the profile" );
			T effect = new T();
			settings.Add( effect );
			return effect;
		}

		public bool HasSettings<T>() where T : PostProcessEffectSettings
		{
			T found;
			return TryGetSettings( out found );
		}

		/// <summary> Gets the settings of type T when the profile holds them. </summary>
		public bool TryGetSettings<T>( out T outSetting ) where T : PostProcessEffectSettings
		{
			foreach ( PostProcessEffectSettings s in settings )
			{
				if ( s is T t )
				{
					outSetting = t;
					return true;
				}
			}
			outSetting = null;
			return false;
		}
	}

	/// <summary> A volume of post-processing on a camera, using one profile. </summary>
	public sealed class PostProcessVolume : MonoBehaviour
	{
		public PostProcessProfile profile;
	}
}
