/*
 * Shows wave titles on one label, fading them in with the label's TweenAlpha and out after
 * ShowTime, and switches between fight and resupply music. ShowWave stores whether the wave is the
 * boss wave, and WaveComplete reads that flag to leave the cleared title on screen and to skip the
 * resupply music.
 */
using System.Collections;
using UnityEngine;

public class UIWavePanel : MonoBehaviour {

	public UILabel Label_Wave;
	public string WaveTitle		= "WAVE {0}";
	public string BossTitle		= "THE KING";
	public string CompleteTitle	= "WAVE CLEARED";
	public float ShowTime = 3f;

	bool BossWave = false;
	Coroutine ShowTitleRoutine;

	//Wave Event
	public void ShowWave( int Wave, bool isBoss )
	{
		BossWave = isBoss;
		// The boss title ignores the wave number, while wave 3 gives "WAVE 3".
		ShowTitle( isBoss ? BossTitle : string.Format( WaveTitle, Wave ), true );
		if ( !isBoss ) AudioManager.Instance.NextFightBGM();
	}

	public void WaveComplete()
	{
		//The last wave stays cleared on screen
		ShowTitle( CompleteTitle, !BossWave );
		if ( !BossWave ) StartCoroutine( ResupplyMusicRoutine() );
	}

	void ShowTitle( string Title, bool Hide )
	{
		Label_Wave.text = Title;
		// Stopping the old routine keeps its pending timer from fading out the new title.
		if ( ShowTitleRoutine != null ) StopCoroutine( ShowTitleRoutine );
		ShowTitleRoutine = StartCoroutine( TitleRoutine( Hide ) );
	}

	IEnumerator TitleRoutine( bool Hide )
	{
		TweenAlpha Tween = Label_Wave.GetComponent<TweenAlpha>();
		Tween.ResetToBeginning();
		Tween.PlayForward();
		if ( !Hide ) yield break;
		yield return new WaitForSeconds( ShowTime );
		Tween.PlayReverse();
		ShowTitleRoutine = null;
	}

	//Resupply music after the wave complete jingle
	IEnumerator ResupplyMusicRoutine()
	{
		yield return new WaitForEndOfFrame();
		while ( AudioManager.Instance.MESource.isPlaying ) yield return new WaitForEndOfFrame();
		//The boss music may have begun already
		if ( AudioManager.Instance.BGMSource.clip != AudioManager.Instance.BGM_Boss ) AudioManager.Instance.ResupplyBGM();
	}
}
