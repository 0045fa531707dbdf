/*
 * Drives the title screen. The start button runs two coroutines in parallel: one plays the
 * prologue text, the other fades out the menu and loads scene 1 in the background with activation
 * held back. Once the prologue finishes, Ready is set. After that, any key sets AllowNextScene in
 * Update, and the loading routine then lets the new scene activate. The scene switches only when
 * both the load and the prologue are done and a key has been pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.SceneManagement;
public class TitleUIComp : MonoBehaviour {

	bool Started = false;
	bool AllowNextScene = false;
	bool Ready = false;
	public UI2DSprite BlackOut;
	public UIPanel MenuPanel;
	public UILabel LoadingText;
	public UISprite FillBar;

	public UIPanel SynopsisPanel;
	public UILabel StartNotify;
	// Use this for initialization
	void Start () {
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
	}
	
	// Update is called once per frame
	void Update () {
		if ( AllowNextScene == false )
		{
			// Key presses before the prologue finishes are ignored, so they cannot skip it.
			if ( Ready && Input.anyKeyDown ) AllowNextScene = true;
				
		}
	}

	//Evnet Method

	public void QuitGame()
	{
		Application.Quit();
	}

	public void StartBtn()
	{
		// The Started flag makes later clicks do nothing, which prevents the coroutines from
		// starting twice.
		if ( Started ) return;
		Started = true;
		StartCoroutine( PrologueSeq() );
		StartCoroutine( StartRoutine() );
	}

	IEnumerator PrologueSeq()
	{
		//Tween In
		TweenAlpha Tween = SynopsisPanel.GetComponent<TweenAlpha>();
		//Get all widgets in prologue panel
		List<UIWidget> widgets = new List<UIWidget>();
		List<TweenAlpha> prologuetweens = new List<TweenAlpha>();
		Color transparent = new Color(1,1,1,0);

		// Every child of the synopsis panel needs a UIWidget and a TweenAlpha. Each child is made
		// transparent first, so it stays hidden until its turn.
		for ( int index = 0; index < SynopsisPanel.transform.childCount; index++ )
		{
			UIWidget targetW = SynopsisPanel.transform.GetChild(index).GetComponent<UIWidget>();
			targetW.color = transparent;
			widgets.Add( targetW );
			prologuetweens.Add( targetW.GetComponent<TweenAlpha>() );
		}

		Tween.PlayForward();
		yield return new WaitForSeconds( Tween.duration );

		//Show one by one
		float delay_per_panel = 5f;

		for ( int i = 0; i < prologuetweens.Count; i++ )
		{
			prologuetweens[i].ResetToBeginning();
			prologuetweens[i].PlayForward();
			// Each entry stays up for its tween duration plus five seconds. Every entry except the
			// last then fades out, so the final one stays visible under the start prompt.
			yield return new WaitForSeconds(prologuetweens[i].duration);
			yield return new WaitForSeconds(delay_per_panel);
			if ( i < prologuetweens.Count - 1 ) prologuetweens[i].PlayReverse();
		}

		StartNotify.GetComponent<TweenAlpha>().ResetToBeginning();
		StartNotify.GetComponent<TweenAlpha>().PlayForward();

		Ready = true;
	}

	IEnumerator StartRoutine()
	{
		yield return new WaitForEndOfFrame();
		LoadingText.GetComponent<TweenAlpha>().PlayForward();
		//Fade Out
		BlackOut.GetComponent<TweenAlpha>().PlayReverse();
		//HideMenu
		MenuPanel.GetComponent<TweenAlpha>().PlayReverse();
		// Disabling the menu colliders stops the menu buttons from being clicked while the menu
		// fades away.
		foreach ( BoxCollider2D B in MenuPanel.GetComponentsInChildren< BoxCollider2D >() ) B.enabled = false;
		//Fade in Done Load Level
		yield return new WaitForSeconds( 3.00f );

		AsyncOperation SceneLoadingOp = SceneManager.LoadSceneAsync( 1 );

		// With activation held back, Unity reports load progress only up to 0.9. The loop below
		// waits for that value instead of waiting for the load to finish.
		SceneLoadingOp.allowSceneActivation = false;

		while ( SceneLoadingOp.progress < 0.9f )
		{
			FillBar.fillAmount = SceneLoadingOp.progress;
			yield return new WaitForEndOfFrame();
		}
		
		FillBar.fillAmount = 1f;
		LoadingText.GetComponent<TweenAlpha>().PlayReverse();

		yield return new WaitForSeconds( 0.25f );

		// This holds the loaded scene until the player presses a key after the prologue ends.
		while ( AllowNextScene == false )
		{
			yield return new WaitForEndOfFrame();
		}

		SceneLoadingOp.allowSceneActivation = true;
	}
}
