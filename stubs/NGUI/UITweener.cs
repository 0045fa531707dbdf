// Stand-in for NGUI (Tasharen): only the members the game calls, doing their work plainly.
// Tweens run in their own Update, on unscaled time by default as NGUI's do.
using UnityEngine;

namespace AnimationOrTween
{
	/// <summary> Which way a tween is playing. </summary>
	public enum Direction
	{
		Reverse = -1,
		Forward = 1,
	}
}

/// <summary>
/// Base of the tweens: moves a factor between 0 and 1 over 'duration' seconds, forward or in reverse,
/// and applies it each frame. Playing enables the tween; reaching the end of its direction disables it.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public int tweenGroup = 0;

	[System.NonSerialized] float mFactor = 0f;
	[System.NonSerialized] bool mForward = true;

	/// <summary> Where the tween is, 0 at its start and 1 at its end. Setting it applies it. </summary>
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01( value ); Sample( mFactor ); }
	}

	public AnimationOrTween.Direction direction
	{
		get { return mForward ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse; }
	}

	void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float step = duration > 0f ? delta / duration : 1f;

		mFactor = Mathf.Clamp01( mFactor + ( mForward ? step : -step ) );
		Sample( mFactor );

		if ( mForward ? mFactor >= 1f : mFactor <= 0f ) enabled = false;
	}

	/// <summary> Goes back to the start of the current direction: 0 when forward, 1 when in reverse. </summary>
	public void ResetToBeginning()
	{
		mFactor = mForward ? 0f : 1f;
		Sample( mFactor );
	}

	public void PlayForward() { Play( true ); }

	public void PlayReverse() { Play( false ); }

	/// <summary> Plays from where the tween is now, toward its end (forward) or its start (reverse). </summary>
	public void Play( bool forward )
	{
		mForward = forward;
		enabled = true;
	}

	/// <summary> Applies the factor to the target. </summary>
	public void Sample( float factor )
	{
		OnUpdate( Mathf.Clamp01( factor ) );
	}

	protected abstract void OnUpdate( float factor );
}
