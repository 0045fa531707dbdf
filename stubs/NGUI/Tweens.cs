// Stand-in for NGUI (Tasharen): only the members the game calls, doing their work plainly.
using UnityEngine;

/// <summary> Tweens the alpha of the widget on this object, or else of the panel on it. </summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	[System.NonSerialized] UIWidget mWidget;
	[System.NonSerialized] UIPanel mPanel;

	protected override void OnUpdate( float factor )
	{
		float alpha = Mathf.Lerp( from, to, factor );
		if ( mWidget == null ) mWidget = GetComponent<UIWidget>();
		if ( mWidget != null ) { mWidget.alpha = alpha; return; }
		if ( mPanel == null ) mPanel = GetComponent<UIPanel>();
		if ( mPanel != null ) mPanel.alpha = alpha;
	}
}

/// <summary> Tweens the color of the widget on this object. </summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	[System.NonSerialized] UIWidget mWidget;

	protected override void OnUpdate( float factor )
	{
		if ( mWidget == null ) mWidget = GetComponent<UIWidget>();
		if ( mWidget != null ) mWidget.color = Color.Lerp( from, to, factor );
	}
}

/// <summary> Tweens the local scale of this object. </summary>
public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate( float factor )
	{
		transform.localScale = Vector3.Lerp( from, to, factor );
	}
}

/// <summary> Plays the tweens of a target object (this one when none is set), forward or in reverse. </summary>
public class UIPlayTween : MonoBehaviour
{
	public GameObject tweenTarget;
	public int tweenGroup = 0;
	public bool includeChildren = false;
	public bool resetOnPlay = false;

	public void Play( bool forward )
	{
		GameObject target = tweenTarget != null ? tweenTarget : gameObject;
		// NGUI's default: a disabled target is not played.
		if ( !target.activeInHierarchy ) return;

		UITweener[] tweens = includeChildren ? target.GetComponentsInChildren<UITweener>() : target.GetComponents<UITweener>();
		foreach ( UITweener tw in tweens )
		{
			if ( tw.tweenGroup != tweenGroup ) continue;
			tw.Play( forward );
			if ( resetOnPlay ) tw.ResetToBeginning();
		}
	}
}
