/*
 * Keeps the in-game HUD in step with gameplay: it subscribes to static events on the weapon,
 * character, player, game manager and spawner classes in Awake and unsubscribes from the same
 * handlers in OnDestroy. Each handler writes straight into NGUI widgets, restarting tweens or
 * coroutines to animate the change. Update redraws the crosshair spread from the player's accuracy
 * every frame, moves the objective marker, and handles the Escape pause toggle. The crosshair
 * mode, the grab-effect flag and the objective target live in fields that both the event handlers
 * and Update read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ZallaRex.Events;

public class MainUI : MonoBehaviour {

	public Camera UICamera;
	public UIWavePanel  WavePanel;

	public UISprite WModeIcon;
	public UI2DSprite SyringeMeter;
	public UI2DSprite Cross_Left, Cross_Right, Cross_Up, Cross_Down;
	public UILabel Label_Health, Label_Ammo_Loaded, Label_Ammo_Remaining, Label_Weapon_Name, Label_Plus_One_Ammo;
	public GameObject GrenadeIcons;
	UILabel Label_Objective_Counter, Label_Objective_Title;

	public GameObject DamageFlash, HealFlash;

	public GameObject ObjectiveMarker, ScreenFX_Grab, ScreenFX_Poison;
	public ParticleSystem ScreenParticle_Poison;

	GameObject ObjectiveLock;

	public GameObject WeaponParent;

	public UIPanel PausePanel;
	public UIPanel[] HideWhenDead;

	Color C_TransparentBack = new Color(0f,0f,0f, 0.5f);
	List< UI2DSprite > _spr_gicons = new List<UI2DSprite>();

	/// <summary>
	/// Only Init assigns this. UpdateObjectiveMarker reads Player.transform once an objective is
	/// registered, so Init has to run before that happens.
	/// </summary>
	static DJunglePlayer Player;
	private static MainUI _Instance;
	/// <summary>
	/// If Awake has not yet stored a reference, the first read searches the scene and keeps the
	/// result.
	/// </summary>
	public	static MainUI Instance
	{
		get
		{
			if ( _Instance == null )
			{
				_Instance = FindObjectOfType<MainUI>();
			}
			return _Instance;
		}
	}

	public Color WarningColor, CautionColor, NormalColor;
	public float WidthValue, HeightValue;


	/// <summary>
	/// The events are static and outlive this component, which is why OnDestroy removes every
	/// handler added here.
	/// </summary>
	void Awake()
	{
		//Update Evnets
		WeaponFunction.evWAim += new WeaponAimed(WeaponFunction_evWAim);
		WeaponFunction.evWFire += new WeaponFired(WeaponFunction_evWFire);
		WeaponFunction.evWReload += new WeaponReloaded(WeaponFunction_evWReload);
		WeaponFunction.evWChange += new WeaponChanged(ZallaRexPlayer_evWChange);
		WeaponFunction.evWFModeChange += new WeaponFModeChange(WeaponFunction_evWFModeChange);

		CharacterBase.HPEv += new CharacterBase.EvHPChange( CharacterBase_HPEv );
		CharacterBase.DeathEv += new CharacterBase.EvDeath(CharacterBase_DeathEv);

		DJunglePlayer.PSyringeStat += new PlayerSyringeStat(ZallaRexPlayer_PSyringeStat);
		DJunglePlayer.PScreenFX += new PlayerScreenEffect(ZallaRexPlayer_PScreenFX);

		GameManager.ObjReg += new ObjectiveReg(GameManager_ObjReg);


		ESpawner.WReady += new WaveReady(ESpawner_WReady);
		ESpawner.ENumberUpdate += new EnemyNumberUpdate(ESpawner_ENumberUpdate);
		ESpawner.WFinish += new WaveFinished(ESpawner_WFinish);
		if ( _Instance == null ) _Instance = this;
	}

	private void ESpawner_WFinish ()
	{
		WavePanel.WaveComplete();
	}

	private void ESpawner_ENumberUpdate ( int Numbers )
	{
	}

	private void ESpawner_WReady ( int Wave, int MaxZ, bool isBoss )
	{
		WavePanel.ShowWave( Wave, isBoss );
	}

	/// <summary>
	/// A non-null object becomes the marker target and its name becomes the title. Null clears the
	/// target and hides the marker. The title label is fetched once from the marker's fourth child
	/// and cached.
	/// </summary>
	private void GameManager_ObjReg ( GameObject G )
	{
		ObjectiveLock = G;
		if ( G != null )
		{
			if ( Label_Objective_Title == null ) 
				Label_Objective_Title = 
					ObjectiveMarker.transform.GetChild(3).GetComponent<UILabel>();

			Label_Objective_Title.text = G.name;

			ObjectiveMarker.SetActive( true );
		}
		else
		{
			ObjectiveMarker.SetActive( false );
		}
	}

	/// <summary>
	/// Removing a new delegate works because it compares equal to the one added in Awake when the
	/// target and method are the same.
	/// </summary>
	void OnDestroy()
	{
		//Update Evnets
		WeaponFunction.evWAim -= new WeaponAimed(WeaponFunction_evWAim);
		WeaponFunction.evWFire -= new WeaponFired(WeaponFunction_evWFire);
		WeaponFunction.evWReload -= new WeaponReloaded(WeaponFunction_evWReload);
		WeaponFunction.evWChange -= new WeaponChanged(ZallaRexPlayer_evWChange);
		WeaponFunction.evWFModeChange -= new WeaponFModeChange(WeaponFunction_evWFModeChange);

		CharacterBase.HPEv -= new CharacterBase.EvHPChange( CharacterBase_HPEv );
		CharacterBase.DeathEv -= new CharacterBase.EvDeath(CharacterBase_DeathEv);

		DJunglePlayer.PSyringeStat -= new PlayerSyringeStat(ZallaRexPlayer_PSyringeStat);
		DJunglePlayer.PScreenFX -= new PlayerScreenEffect(ZallaRexPlayer_PScreenFX);

		GameManager.ObjReg -= new ObjectiveReg(GameManager_ObjReg);

		ESpawner.WReady -= new WaveReady(ESpawner_WReady);
		ESpawner.ENumberUpdate -= new EnemyNumberUpdate(ESpawner_ENumberUpdate);
		ESpawner.WFinish -= new WaveFinished(ESpawner_WFinish);
	}

	public void UpdateFlashLightBar(float value )
	{
	}

	//Grenade Count
	public void GrenadeCountUpdate( int Grenades )
	{
		// The first call caches the first five children of GrenadeIcons, so that object needs at
		// least five children that carry a UI2DSprite.
		if ( _spr_gicons.Count == 0 )
		{
			for ( int x = 0; x < 5; x++ )
			{
				UI2DSprite targetSpr = GrenadeIcons.transform.GetChild(x).GetComponent<UI2DSprite>();
				_spr_gicons.Add( targetSpr );
			}
		}

		for ( int x = 0; x < 5; x++ )
		{
			// Icons below the count are lit and the rest are dimmed. For example, 3 grenades
			// lights icons 0 to 2 and turns icons 3 and 4 half-transparent black.
			_spr_gicons[x].color = Grenades > x ? Color.white : C_TransparentBack;
		}
	}

	//Screen Effect
	private void ZallaRexPlayer_PScreenFX ( string EffectName, bool Toggle = false )
	{
		if ( EffectName == "Syringe" )
		{
			HealFlash.GetComponent<TweenAlpha>().ResetToBeginning();
			HealFlash.GetComponent<TweenAlpha>().PlayForward();
		}
		else if ( EffectName == "Grab" )
		{
			//Gotcha!
			if ( Toggle != PGrabbed )
			{
				// The grab effect only reacts when Toggle differs from PGrabbed, so repeated on or
				// off events do nothing.
				if ( Toggle ) ScreenFX_Grab.SetActive( true );
				TweenAlpha targetA = ScreenFX_Grab.GetComponent<TweenAlpha>();
				TweenScale targetS = ScreenFX_Grab.GetComponent<TweenScale>();
				if ( Toggle == true && PGrabbed == false )
				{
					// A release that is still pending would otherwise deactivate the effect
					// shortly after a new grab starts.
					if ( HideGrabSFXRoutine != null ) 
					{
						StopCoroutine( HideGrabSFXRoutine );
						HideGrabSFXRoutine = null;
					}
					targetA.ResetToBeginning();
					targetS.ResetToBeginning();
					targetA.PlayForward();
					targetS.PlayForward();
					//Toggle Grab FX On 
					PGrabbed = true;
				}
				else if ( ScreenFX_Grab.activeSelf && PGrabbed == true )
				{
					targetA.PlayReverse();
					// The alpha tween fades the effect out, and the object is then deactivated
					// after 0.4 seconds. The routine is stored so that a new grab can cancel it.
					HideGrabSFXRoutine = StartCoroutine( Deactivate( ScreenFX_Grab.gameObject, 0.4f ) );
					PGrabbed = false;
				}
			}
		}
		else if ( EffectName == "poison" )
		{
			// Turning poison on restarts the particles and the fade-in. Turning it off stops new
			// emission, lets existing particles finish, and reverses the fade.
			if ( Toggle )
			{
				ScreenParticle_Poison.Play();
				ScreenFX_Poison.GetComponent<TweenAlpha>().ResetToBeginning();
				ScreenFX_Poison.GetComponent<TweenAlpha>().PlayForward();
			}
			else
			{
				ScreenParticle_Poison.Stop( false, ParticleSystemStopBehavior.StopEmitting );
				ScreenFX_Poison.GetComponent<TweenAlpha>().PlayReverse();
			}
		}
	}

	IEnumerator Deactivate( GameObject G, float Timing )
	{
		yield return new WaitForSeconds( Timing );
		G.SetActive(false);
	}

	bool PGrabbed = false;
	Coroutine ShowWNameRoutine, HideGrabSFXRoutine;


	//WeaponEvent
	private void WeaponFunction_evWFModeChange ( WeaponProperties WProp )
	{
		// The fire mode chooses the icon first. A weapon tagged Explosive or Shotgun then
		// overrides it, whatever its mode.
		WeaponProperties.WeaponFireMode NewFMode = WProp.CurrentFMode;
		switch(NewFMode)
		{
			case WeaponProperties.WeaponFireMode.Burst: WModeIcon.spriteName = "Icon_Burst"; break;
			case WeaponProperties.WeaponFireMode.Single: WModeIcon.spriteName = "Icon_Single"; break;
			case WeaponProperties.WeaponFireMode.Auto: WModeIcon.spriteName = "Icon_Auto"; break;
		} 
		string Tag	= WProp.CustomTag;
		switch( Tag )
		{
			case "Explosive": WModeIcon.spriteName = "Icon_Explosive"; break;
			case "Shotgun"	: WModeIcon.spriteName = "Icon_Shot"; break;
		}
	}

	//Player Event
	private void ZallaRexPlayer_PSyringeStat ( float SyringePercentage )
	{
		SyringeMeter.fillAmount = SyringePercentage;
		// The colour pulse plays only when the meter is exactly full.
		if ( SyringePercentage == 1f )
		{
			SyringeMeter.GetComponent<TweenColor>().ResetToBeginning();
			SyringeMeter.GetComponent<TweenColor>().PlayForward();
		}
	}

	//Event Methods
	public void MeleeMode()
	{
		Label_Ammo_Loaded.text = "-";
		Label_Ammo_Remaining.text = "--";
		ChangeCrossHairMode( CrossHairMode.Hide );
	}

	private void CharacterBase_DeathEv ( object Target, bool ObjDestroyed )
	{
		GameObject Target_Object = ((CharacterBase)Target).gameObject;
		// Non-player deaths are ignored. The player's death fills the labels with the warning
		// colour, hides the crosshair and fades out every HideWhenDead panel.
		if ( Target_Object.tag != "Player" ) return;
		//Overwriting Color Properies
		Label_Health.text = "0";
		Label_Ammo_Loaded.text = "--";
		Label_Ammo_Remaining.text = "ERROR";
		Label_Ammo_Loaded.color = Label_Health.color = Label_Ammo_Remaining.color = WarningColor;
		ChangeCrossHairMode( CrossHairMode.Hide );
		foreach( UIPanel Panel in HideWhenDead )
		{
			Component Pane = (Component) Panel;
			Pane.GetComponent<TweenAlpha>().ResetToBeginning();
			Pane.GetComponent<TweenAlpha>().PlayForward();
		}
	}

	private void CharacterBase_HPEv ( object Target, bool Damage )
	{
		// Once the player is dead, health updates are ignored, so the "0" written by the death
		// handler stays on screen.
		if ( GM_Backend.PlayerDead ) return;
		CharacterBase objT = (CharacterBase) Target;
		if ( objT.gameObject.tag == "Player" )
		{
			if ( Damage == true )
			{
				TweenAlpha damageA = DamageFlash.GetComponent<TweenAlpha>();
				//Play 
				damageA.ResetToBeginning();
				damageA.PlayForward();
			}

			Label_Health.text = objT.CurrentHP.ToString();
		}
	}

	public void Init()
	{
		 Player = GM_Backend.PlayerObject.GetComponent<DJunglePlayer>();
	}

	private void ZallaRexPlayer_evWChange ( WeaponProperties WProp )
	{
		//Name
		ShowWeaponName( WProp.WeaponName );
		int Reserve = WProp.CurrentReserveAmmo;
		Label_Ammo_Remaining.text = Reserve.ToString();

		// When the loaded count is above the magazine size, the extra goes to the +N label. For
		// example, 31 rounds in a 30-round magazine shows 30 and "+1". With 12 rounds, PlusAmmo is
		// -18, and UpdateLoadedAmmo leaves that label empty.
		int AmmoLoaded	= WProp.CurrentAmmo > WProp.MagAmmoSize ? WProp.MagAmmoSize : WProp.CurrentAmmo;
		int PlusAmmo	= WProp.CurrentAmmo - WProp.MagAmmoSize;
		UpdateLoadedAmmo( AmmoLoaded, PlusAmmo );
	}

	//Weapon Event
	private void WeaponFunction_evWReload ( WeaponProperties WProp )
	{
		int Reserve = WProp.CurrentReserveAmmo;
		Label_Ammo_Remaining.text = Reserve.ToString();

		int AmmoLoaded	= WProp.CurrentAmmo > WProp.MagAmmoSize ? WProp.MagAmmoSize : WProp.CurrentAmmo;
		int PlusAmmo	= WProp.CurrentAmmo - WProp.MagAmmoSize;

		UpdateLoadedAmmo( AmmoLoaded, PlusAmmo );
	}

	private void WeaponFunction_evWFire ( WeaponProperties WProp )
	{
		int MagRet	= WProp.CurrentAmmo > WProp.MagAmmoSize ? WProp.MagAmmoSize : WProp.CurrentAmmo;
		int PlusAmmo = WProp.CurrentAmmo - WProp.MagAmmoSize;
		// Negative overflow is zeroed here. UpdateLoadedAmmo already treats any value of zero or
		// below as no bonus round.
		if ( PlusAmmo < 0 ) PlusAmmo = 0;
		UpdateLoadedAmmo( MagRet, PlusAmmo );
	}

	public void UpdateLoadedAmmo ( int CurrentAmmo, int PlusAmmo = 0 )
	{
		//Loaded
		int Loaded	= CurrentAmmo;

		//Colorific
		TweenColor tC = Label_Ammo_Loaded.GetComponent<TweenColor>();
		// Each tween starts from the label's current colour, so it does not jump. An empty
		// magazine fades toward WarningColor. Any other count fades back to NormalColor, but only
		// if the label is not already that colour.
		if ( Loaded <= 0 )
		{
			//Play Warning color
			tC.from	= Label_Ammo_Loaded.color;
			tC.to	= WarningColor;
			tC.ResetToBeginning();
			tC.PlayForward();
		}
		else if ( Label_Ammo_Loaded.color != NormalColor )
		{
			//Play Normal color
			tC.from	= Label_Ammo_Loaded.color;
			tC.to	= NormalColor;
			tC.ResetToBeginning();
			tC.PlayForward();
		}

		if ( PlusAmmo > 0 ) Label_Plus_One_Ammo.text = "+" + PlusAmmo.ToString();
		else Label_Plus_One_Ammo.text = "";

		Label_Ammo_Loaded.text = string.Format( "{0}", Loaded );
	}

	void ShowWeaponName( string name )
	{
		Label_Weapon_Name.text = name;
		// Stopping the previous routine means a quick weapon switch restarts the timer instead of
		// letting the older routine hide the new name early.
		if ( ShowWNameRoutine != null ) StopCoroutine( ShowWNameRoutine );
		ShowWNameRoutine = StartCoroutine( ShowWeaponNameRoutine() );
	}

	IEnumerator ShowWeaponNameRoutine()
	{
		UIPlayTween Tween = Label_Weapon_Name.GetComponent<UIPlayTween>();
		Tween.Play( true );
		// The name fades in, stays visible for a total of 1.25 seconds, then fades out.
		yield return new WaitForSeconds(0.25f );
		yield return new WaitForSeconds( 1.00f );
		Tween.Play( false );
		yield return new WaitForSeconds(0.25f );
	}

	public CrossHairMode CMode;
	private void WeaponFunction_evWAim ( bool Aim, bool Hide )
	{
		if ( Aim )
		{
			// When aiming, the Hide flag hides the crosshair completely. Otherwise aim mode drops
			// the lower arm.
			ChangeCrossHairMode( Hide ? CrossHairMode.Hide : CrossHairMode.Aim );
		}
		else
		{
			ChangeCrossHairMode( CrossHairMode.Normal );
		}
	}

	public enum CrossHairMode
	{
		Aim,
		Normal,
		Hide
	}

	void Update()
	{
		UpdateCrossHairs();
		UpdateObjectiveMarker();


		if ( Input.GetKeyDown( KeyCode.Escape ) && !GM_Backend.PlayerDead ) 
		{
			// The game counts as running while timeScale is above zero. Escape then pauses it: the
			// cursor is unlocked and shown, time is frozen and the pause panel appears. Pressing
			// Escape again reverses all of this. Escape does nothing once the player is dead.
			bool que = Time.timeScale > 0f;
			UnityEngine.Cursor.lockState	= que ? CursorLockMode.None : CursorLockMode.Locked;
			UnityEngine.Cursor.visible		= que ? true : false;
			Time.timeScale					= que ? 0 : 1;
			PausePanel.alpha				= que ? 1 : 0;
			GM_Backend.GamePaused			= que;

		}
		// Y quits only while time is frozen, which in practice means from the pause screen.
		if ( Time.timeScale == 0 && Input.GetKeyDown( KeyCode.Y ) )
		{
			Application.Quit();
		}


	}

	private void UpdateObjectiveMarker ()
	{
		//Marker Activation
		if ( ObjectiveLock == null )
		{
			ObjectiveMarker.SetActive(false);
			return;
		}

		Vector3 TargetPosition = Camera.main.WorldToScreenPoint( ObjectiveLock.transform.position );

		if ( Label_Objective_Counter == null ) Label_Objective_Counter = ObjectiveMarker.transform.GetChild(2).GetComponent<UILabel>();
		//distance
		float SDistance = Vector3.Distance(Player.transform.position, ObjectiveLock.transform.position);
		// The scale grows with distance and is clamped to the range 1 to 2. For example, 50 units
		// gives 1.5, and 250 units gives 3.5, which is clamped to 2.
		float MDistance = SDistance / 100;
		
		MDistance += 1;
		if ( MDistance < 1) MDistance = 1;
		if ( MDistance > 2) MDistance = 2;
		
		//Set Scale --------
		float x_value = ((TargetPosition.x / Screen.width)  * WidthValue)  - WidthValue / 2;
		float y_value = ((TargetPosition.y / Screen.height) * HeightValue) - HeightValue / 2;

		if ( TargetPosition.x < 0 ) x_value = WidthValue / -2;
		else if ( TargetPosition.x > WidthValue ) x_value = WidthValue / 2;
		if ( TargetPosition.y < 0  ) y_value =HeightValue / -2;
		else if ( TargetPosition.y > HeightValue ) y_value = HeightValue / 2;

		Vector3 NewPosition = new Vector3(x_value, y_value, 0);

		// A negative z means the target is behind the camera, so the marker is pinned to the
		// bottom edge.
		if ( TargetPosition.z < 0 ) NewPosition.y = HeightValue / -2;
		ObjectiveMarker.transform.localPosition = NewPosition;
		ObjectiveMarker.transform.localScale	= new Vector3( MDistance, MDistance, MDistance );

		// The distance is rounded to at least three digits and right-aligned to four characters.
		// For example, 42.7 becomes " 043M".
		Label_Objective_Counter.text = string.Format( "{0,4:000}M", SDistance );
	}

	private void UpdateCrossHairs ()
	{
		// Spread is only recomputed while the arms are visible.
		if ( CMode == CrossHairMode.Hide ) return;
		float P_ActualAccuracy	= GM_Backend.PlayerObject.GetComponent<DJunglePlayer>().ActualAcc;
	
		// Lower accuracy pushes the arms outward and makes them more opaque. For example, accuracy
		// 60 gives a ratio of 0.4, an offset of 100 and an alpha of 0.7. Accuracy 100 gives an
		// offset of 0 and an alpha of 0.5.
		float InverseRatioAcc	= (100 - P_ActualAccuracy) / 100f;
		float OffsetValue		= InverseRatioAcc * 250;

		Cross_Left.transform.localPosition		= Vector3.left * OffsetValue;
		Cross_Right.transform.localPosition		= Vector3.right * OffsetValue;
		Cross_Up.transform.localPosition		= Vector3.up * OffsetValue;

		Color color = new Color( 1, 1, 1, 0.5f +(0.5f *InverseRatioAcc));
		Cross_Left.color = Cross_Right.color = Cross_Up.color = color;
		// The lower arm is moved only when it is active, because aim mode disables it.
		if ( Cross_Down.gameObject.activeSelf ) {Cross_Down.transform.localPosition = Vector3.down * OffsetValue; Cross_Down.color = color;}

		//Magical number alert (250)
	}

	/// <summary>
	/// CMode is stored first because UpdateCrossHairs reads it every frame to decide whether to
	/// skip.
	/// </summary>
	void ChangeCrossHairMode( CrossHairMode Mode )
	{
		CMode = Mode;
		switch( Mode )
		{
			case CrossHairMode.Normal:
				Cross_Down.gameObject.SetActive(  true );
				Cross_Up.gameObject.SetActive(    true );
				Cross_Left.gameObject.SetActive(  true );
				Cross_Right.gameObject.SetActive( true );
				break;
			case CrossHairMode.Aim:
				Cross_Down.gameObject.SetActive(  false );
				Cross_Up.gameObject.SetActive(    true );
				Cross_Left.gameObject.SetActive(  true );
				Cross_Right.gameObject.SetActive( true );
				break;
			case CrossHairMode.Hide:
				Cross_Up.gameObject.SetActive(    false );
				Cross_Down.gameObject.SetActive(  false );
				Cross_Left.gameObject.SetActive(  false );
				Cross_Right.gameObject.SetActive( false );
				break;

		}
	}
}
