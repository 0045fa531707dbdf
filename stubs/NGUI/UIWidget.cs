// Stand-in for NGUI (Tasharen): only the members the game calls, doing their work plainly.
// Widgets hold what NGUI would draw (color, text, sprite name, fill); nothing is drawn here.
using UnityEngine;

/// <summary> Base of every NGUI widget: a tinted element whose alpha is its color's alpha. </summary>
public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;

	public float alpha
	{
		get { return color.a; }
		set { Color c = color; c.a = value; color = c; }
	}
}

/// <summary> A text widget. </summary>
public class UILabel : UIWidget
{
	public string text = "";
}

/// <summary> A sprite out of an atlas, picked by name, with a fill amount for filled sprites. </summary>
public class UISprite : UIWidget
{
	public string spriteName = "";
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01( value ); }
	}
}

/// <summary> A widget drawing a Unity 2D sprite, with a fill amount for filled sprites. </summary>
public class UI2DSprite : UIWidget
{
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01( value ); }
	}
}

/// <summary> A panel: a group of widgets sharing one alpha. </summary>
public class UIPanel : MonoBehaviour
{
	[SerializeField] float mAlpha = 1f;

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01( value ); }
	}
}
