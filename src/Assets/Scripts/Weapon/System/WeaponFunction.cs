/*
 * Drives one weapon on top of its WeaponProperties. Public calls (Shoot, AutoFireToggle,
 * BurstFire, Reload, ToggleAim, ChangeToThis, HideThis) start coroutines that set Animator
 * parameters, play sounds and wait on animation states. A gun shot spends a round, then either
 * casts hitscan rays built by ReturnRay from the main camera with a random spread, or throws a
 * rigidbody, and finally starts UnlockFire to hold fire for one round interval. FireLock and the
 * stored coroutine handles are the shared state that keep firing, reloading and switching apart,
 * and Init must run before any of them. The static Player is shared by every instance and is
 * dereferenced by ChangeToThis and Shoot, and static events report aim, fire, reload, change and
 * fire-mode changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZallaRex.Utility;
using ZallaRex.Events;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(WeaponProperties))]
public class WeaponFunction : MonoBehaviour {
    #region Vars
    /// <summary>
    /// Spread radius at the end of the ray per 100 units of MaxRange when the spread fraction is 1;
    /// with MaxRange 200 the offset reaches up to 20 units.
    /// </summary>
    private const float RayVariance = 10.0f;

    #region In td
    public bool PlayFireASInOneShot;

    /// <summary>
    /// When set, Init installs it on the Animator and reads its overrides to replace the Get, Hide
    /// and Reload state names this class waits on.
    /// </summary>
    public AnimatorOverrideController OverrideAnim;
    public MuzzleFlashComponent MuzzleFlash;
    public ParticleSystem CasingParticle;
    public float CasingParticleDelay;

    /// <summary>
    /// One clip is picked at random per shot, melee swing or alt attack.
    /// </summary>
    public AudioClip[] Sound_Firing;
    public AudioClip Sound_Empty;
    public AudioClip Sound_Reload;
    /// <summary>
    /// Init indexes these by clip name for PlayClip(string); two clips with the same name make
    /// Dictionary.Add throw during Init.
    /// </summary>
    public AudioClip[] Sound_Miscs;

    public GameObject[] ResetRotations;

    /// <summary>
    /// Used both as the fire source volume and as the PlayOneShot scale, so the two multiply: 0.5
    /// gives an effective 0.25.
    /// </summary>
    public float VolumeMult = 1f;
    /// <summary>
    /// Written to the ReloadMult animator float when a reload animation starts.
    /// </summary>
    public float ReloadSpeed = 1f;
    /// <summary>
    /// Set as AnimSpeed on each shot; UnlockFire puts it back to 1 after the round interval.
    /// </summary>
    public float ShootAnimSpeed = 1.5f;
    public float AccuracyVariance;
    /// <summary>
    /// Either may be null; EnableObjectsForAim shows one and hides the other.
    /// </summary>
    public GameObject EnableOnAim, EnableOnNotAim;
    #endregion
    [HideInInspector]
    public WeaponProperties Property;
    private Dictionary<string, AudioClip> SoundDict;

    protected Animator CAnim;
    protected AudioSource AS;

    [HideInInspector]
    public AudioSource FireAS;

    /// <summary>
    /// Handles double as busy flags: non-null means the routine is running, and each routine sets
    /// its own handle back to null when it finishes normally.
    /// </summary>
    protected Coroutine ReloadRoutine, AutoFireRoutine, GetOrHideRoutine, UnlockFireRoutine;
    /// <summary>
    /// Supplies the fire audio source, accuracy and kick handling, and receives CurrentWeapon in
    /// ChangeToThis.
    /// </summary>
    public static DJunglePlayer Player;

    /// <summary>
    /// Held while drawing, holstering, reloading or waiting out the round interval; Shoot refuses
    /// or interrupts based on it.
    /// </summary>
    protected bool FireLock;
    [HideInInspector]
    public bool Aimed;
    protected bool Initialized;
    /// <summary>
    /// Read only by Melee.
    /// </summary>
    protected bool AltAttackMode;

    /// <summary>
    /// Default state names waited on by GetOrHide; Init replaces them when OverrideAnim maps clips
    /// with these names.
    /// </summary>
    private string _str_anim_get = "Get";
    private string _str_anim_hide = "Hide";
    private string _str_anim_reload = "Reload";

    #region Cam

    private Camera MainCam;
    private Transform TMainCam;
    #endregion

    #region Events

    public static event WeaponAimed evWAim;
    public static event WeaponFired evWFire;
    public static event WeaponReloaded evWReload;
    public static event WeaponChanged evWChange;
    public static event WeaponFModeChange evWFModeChange;
    #endregion
    #endregion

    #region Ray Calculation
    /// <summary>
    /// Takes the point MaxRange ahead of the camera, offsets it by a random radius in a random
    /// direction across the view, then subtracts the camera position to get a direction about
    /// MaxRange long. Acc is a spread fraction where 0 means no offset, and Acc_MissFactor sets the
    /// lower bound: with Acc 0.4 and factor 0.5 the radius fraction falls between 0.2 and 0.4,
    /// giving a ring rather than a filled disc.
    /// </summary>
    private Vector3 ReturnRay(float Acc){
        Vector3 CamForward = TMainCam.forward;

        Vector3 EndRay = TMainCam.position + (TMainCam.forward * Property.MaxRange);
        Vector3 Ret = EndRay;

        float RngAngle = Random.Range(0f, 360f);
        float StopRange = Property.Acc_MissFactor;
        float RngPercent = Random.Range(Acc * StopRange, Acc);
        float Variance = RayVariance * (Property.MaxRange / 100f) * RngPercent;

        float RngAngle_Sin = Mathf.Sin(RngAngle * Mathf.Deg2Rad);
        float RngAngle_Cos = Mathf.Cos(RngAngle * Mathf.Deg2Rad);

        // The cross product is horizontal and perpendicular to the view, and RotateRound is
        // forward turned 90 degrees toward up, so together they span the plane across the view;
        // looking straight up or down makes the cross product zero.
        Vector3 RotateVector = Vector3.Cross(CamForward, Vector3.up);
        Vector3 RotateRound = Vector3.RotateTowards(CamForward, Vector3.up, Mathf.PI * 0.5f, 1f);

        Ret = EndRay + (Variance * RngAngle_Cos * RotateVector) + (Variance * RngAngle_Sin * RotateRound);

        // The Ray constructor normalises this, and ProjectileThrow normalises it explicitly.
        Ret = Ret - TMainCam.position;

        return Ret;
    }
    #endregion

    private void Start() {
        Init();
    }
    /// <summary>
    /// Guarded by Initialized, so the calls from Start, ChangeToThis and HideThis set up only once.
    /// Camera.main must exist here, or reading its transform throws.
    /// </summary>
    public void Init() {
        if (Initialized) return;
        // Property.Init refills magazine and reserve, so the Initialized guard also keeps
        // re-equipping from refilling ammo.
        Property = GetComponent<WeaponProperties>();
        Property.Init();

        CAnim = GetComponent<Animator>();
        AS = GetComponent<AudioSource>();

        SoundDict = new Dictionary<string, AudioClip>();
        MainCam = Camera.main;
        TMainCam = MainCam.transform;
        
        foreach (AudioClip C in Sound_Miscs) SoundDict.Add(C.name, C);
        Initialized = true;

        if(OverrideAnim != null) {
            CAnim.runtimeAnimatorController = OverrideAnim;

            // GetOverrides fills the list with (original, override) pairs; matching on the
            // original clip name picks up whatever clip replaces Get, Hide or Reload.
            List<KeyValuePair<AnimationClip, AnimationClip>> animationClipPairs = new List<KeyValuePair<AnimationClip, AnimationClip>>();
            OverrideAnim.GetOverrides(animationClipPairs);

            foreach(KeyValuePair<AnimationClip, AnimationClip> P in animationClipPairs) {
                switch (P.Key.name) {
                    case "Reload": _str_anim_reload = P.Value.name; break;
                    case "Get": _str_anim_get = P.Value.name; break;
                    case "Hide": _str_anim_hide = P.Value.name; break;
                }
            }
        }
    }
    #region Get, Hide

    /// <summary>
    /// Fire stays locked until GetOrHide(1) ends; the object and Animator are re-enabled first
    /// because HideThis disables them and a coroutine cannot start on an inactive object.
    /// </summary>
    public void ChangeToThis() {
        FireLock = true;
        Init();

        Player.CurrentWeapon = this;
        gameObject.SetActive(true); CAnim.enabled = true;
        GetOrHideRoutine = StartCoroutine(GetOrHide(1)); evWFModeChange?.Invoke(Property);
    }
    /// <summary>
    /// Cancels any reload and any draw or holster in progress, then plays the hide animation;
    /// GetOrHide(2) deactivates the object when it ends.
    /// </summary>
    public void HideThis() {
        FireLock = true;
        if (ReloadRoutine != null) StopCoroutine(ReloadRoutine);
        ReloadRoutine = null;

        Init();
        if (GetOrHideRoutine != null) StopCoroutine(GetOrHideRoutine);
        GetOrHideRoutine = StartCoroutine(GetOrHide(2));
    }
    /// <summary>
    /// Mode 1 draws and mode 2 holsters, sent as the GetOrHide integer with GetTime or HideTime as
    /// playback speed. After a fixed 0.35 s it polls until the matching clip stops; a draw then
    /// resets the parameters to 0 and speed 1, and a holster deactivates the object. The lines
    /// after SetActive(false) still run before the next yield, so FireLock clears in both cases.
    /// </summary>
    public IEnumerator GetOrHide(int GetOrHide) {
        CAnim.SetInteger("GetOrHide", GetOrHide);
        CAnim.SetFloat("AnimSpeed", GetOrHide == 1 ? Property.GetTime : Property.HideTime);

        if(GetOrHide == 1) {
            yield return new WaitForEndOfFrame();
            evWChange?.Invoke(Property);
        }
        yield return new WaitForSeconds(0.35f);

        while (CAnim.IsClipPlaying(GetOrHide == 1 ? _str_anim_get : _str_anim_hide)) yield return new WaitForEndOfFrame();
        if(GetOrHide == 1) { CAnim.SetInteger("GetOrHide", 0); CAnim.SetFloat("AnimSpeed", 1f); }
        if(GetOrHide == 2) { gameObject.SetActive(false); CAnim.enabled = false; }

        FireLock = false;
        GetOrHideRoutine = null;
    }
    #endregion
    #region PlayerState Fix
    /// <summary>
    /// Running sets Running and Moving, Walking sets only Moving, Standing clears both; any other
    /// value leaves the parameters unchanged.
    /// </summary>
    public void SetFromPlayerStat(DJunglePlayer.PlayerMovementStat Stat) {
        switch (Stat) {
            case DJunglePlayer.PlayerMovementStat.Running:
                CAnim.SetBool("Running", true);
                CAnim.SetBool("Moving", true);
                break;
            case DJunglePlayer.PlayerMovementStat.Walking:
                CAnim.SetBool("Running", false);
                CAnim.SetBool("Moving", true);
                break;
            case DJunglePlayer.PlayerMovementStat.Standing:
                CAnim.SetBool("Running", false);
                CAnim.SetBool("Moving", false);
                break;
            default: break;
        }
    }
    #endregion

    private void Update() {
    }
    /// <summary>
    /// True starts AutoFire unless it is already running; false stops it, which also ends a burst
    /// early.
    /// </summary>
    public void AutoFireToggle(bool Fire = true) {
        if (Fire) { if (AutoFireRoutine == null) AutoFireRoutine = StartCoroutine(AutoFire()); } 
        else { if (AutoFireRoutine != null) {StopCoroutine(AutoFireRoutine); AutoFireRoutine = null; } }
    }
    /// <summary>
    /// In Burst mode AutoFire ends itself after ShotCount shots; in other modes it runs until
    /// AutoFireToggle(false) or the magazine empties.
    /// </summary>
    public void BurstFire() { if (AutoFireRoutine == null) AutoFireRoutine = StartCoroutine(AutoFire()); }
    /// <summary>
    /// ov 0 flips the aim state, 1 forces aiming and any other value forces not aiming.
    /// </summary>
    public void ToggleAim(int ov = 0){
        if (ov == 0) Aimed = !Aimed;
        else Aimed = ov == 1 ? true : false;

        PlayerCameraControl.Instance.Zoom(Aimed);
        CAnim.SetBool("Aimed", Aimed);

        // The aim-only objects switch once any HoldStat hold from a shot has ended, not right
        // away.
        StartCoroutine(WaitAndToggleAimObj());
        evWAim?.Invoke(Aimed, Property.HideCross);
    }
    /// <summary>
    /// Aimed is read once at the start, so a toggle during the wait does not change which set this
    /// instance shows; each ToggleAim starts another instance.
    /// </summary>
    public IEnumerator WaitAndToggleAimObj() {
        if (Aimed) { while (CAnim.GetBool("HoldStat")) yield return new WaitForEndOfFrame(); EnableObjectsForAim(true); yield break; }
        while (CAnim.GetBool("HoldStat")) yield return new WaitForEndOfFrame();
        EnableObjectsForAim(false);
    }

    //Reload things
    #region Reload/Aim

    public void Reload() {
        // Returns without effect when the reserve is empty or the magazine is full, and also when
        // a reload is already running.
        if (!Property.ReloadCheck()) return;
        if (ReloadRoutine != null) return;
        ReloadRoutine =StartCoroutine(Reload(0.01f));
    }
    /// <summary>
    /// Holds HoldStat and FireLock for 1 / RoundsPerSecond seconds (0.2 s at 5 rounds per second),
    /// then sets AnimSpeed to 1 and releases fire. A RoundsPerSecond of 0 makes the wait infinite.
    /// </summary>
    public IEnumerator UnlockFire() {
        CAnim.SetBool("HoldStat", true);
        FireLock = true;

        float FireDelay = 1f / Property.RoundsPerSecond;

        yield return new WaitForSeconds(FireDelay);

        CAnim.SetBool("HoldStat", false);
        CAnim.SetFloat("AnimSpeed", 1f);

        FireLock = false;
        UnlockFireRoutine = null;
    }
    /// <summary>
    /// Locks fire, waits Delay, then drives the Animator. Magazine mode moves rounds with
    /// Property.Reload only after a reload state has been entered and left; OneByOne mode starts
    /// the animation and waits while CurrentAmmo is raised elsewhere, never adding rounds itself.
    /// </summary>
    public IEnumerator Reload(float Delay = 0.1f) {
        if (Aimed) EnableObjectsForAim(false);
        FireLock = true;

        yield return new WaitForSeconds(Delay);

        CAnim.SetBool("Reload", true);

        AnimatorStateInfo State = CAnim.GetCurrentAnimatorStateInfo(0);

        // Any of these four state names on layer 0 counts as the reload animation.
        System.Predicate<AnimatorStateInfo> IsReloadPlaying = state => state.IsName("Reload") || state.IsName("ReloadStart") ||
        state.IsName("ReloadEnd") || state.IsName("ReloadState");
        IsReloadPlaying(State);

        if(Property.RMode == WeaponProperties.WeaponReloadMode.Magazine) {
            while (!IsReloadPlaying(State)) { yield return new WaitForEndOfFrame(); State = CAnim.GetCurrentAnimatorStateInfo(0); }
            CAnim.SetFloat("ReloadMult", ReloadSpeed);
            while (IsReloadPlaying(State)) {
                yield return new WaitForEndOfFrame(); State = CAnim.GetCurrentAnimatorStateInfo(0);
                if(State.length < State.normalizedTime)break;
            }
            CAnim.SetBool("Reload", false);

            // The magazine fills only after the animation, so a reload stopped by HideThis moves
            // no rounds.
            Property.Reload();
            evWReload?.Invoke(Property);
        }
        if(Property.RMode == WeaponProperties.WeaponReloadMode.OneByOne) {
            CAnim.SetFloat("ReloadMult", ReloadSpeed);

            if (Property.AnimatorAmmoCount) CAnim.SetInteger("ReloadCurrent", Property.CurrentAmmo);
            // Target count is the magazine size, plus one when rounds remain and NoPlusOne is off,
            // capped by what the reserve can supply, and one lower without AnimatorAmmoCount. With
            // AnimatorAmmoCount on, size 6, 2 loaded and reserve 10 give 7; reserve 3 gives 2 + 3
            // = 5.
            int ReloadClamp = Property.MagAmmoSize;
            if (Property.CurrentAmmo > 0 && !Property.NoPlusOne) ReloadClamp++;
            if(Property.CurrentReserveAmmo < ReloadClamp - Property.CurrentAmmo) ReloadClamp = Property.CurrentAmmo + Property.CurrentReserveAmmo;
            if (!Property.AnimatorAmmoCount) ReloadClamp--;

            CAnim.SetBool("Reload", true);
            CAnim.SetTrigger("ReloadTrigger");

            // Shoot can stop this routine during this wait when a OneByOne weapon has rounds
            // loaded.
            while (Property.CurrentAmmo < ReloadClamp) {
                yield return new WaitForEndOfFrame();
            }
            CAnim.SetBool("Reload", false);
            CAnim.SetBool("HoldStat", false);

        }

        if (Aimed) EnableObjectsForAim(true);

        ReloadRoutine = null;
        FireLock = false;
    }

    public void EnableObjectsForAim(bool toggle){
        if(EnableOnAim != null){
            EnableOnAim.SetActive(toggle);
        }
        if(EnableOnNotAim != null){
            EnableOnNotAim.SetActive(!toggle);
        }
    }
    #endregion
    /// <summary>
    /// Fires at once, then every 1 / RoundsPerSecond seconds while the magazine holds rounds; melee
    /// weapons loop regardless of ammo. Shots that Shoot refuses still count toward a burst.
    /// </summary>
    public IEnumerator AutoFire(){
        float FireDelay = 1f / Property.RoundsPerSecond;
        int Counter = 0;

        while(Property.CurrentAmmo > 0 || Property.Type == WeaponProperties.WeaponType.Melee){
            Shoot();
            Counter++;
            yield return new WaitForSeconds(FireDelay);

            // Checked after the wait, so a burst of 3 ends one interval after the third shot; a
            // ShotCount of 0 or less never matches and runs until the magazine empties.
            if (Property.CurrentFMode == WeaponProperties.WeaponFireMode.Burst && Counter == Property.ShotCount) break;
        }
        AutoFireRoutine = null;
    }
    #region Misc functions
    /// <summary>
    /// Reached through SendMessage from WeaponProperties.Reload in OneByOne mode, once per loaded
    /// round.
    /// </summary>
    public void InvokeReloadEv() { evWReload.Invoke(Property); }
    /// <summary>
    /// Names not found in Sound_Miscs are ignored.
    /// </summary>
    public void PlayClip(string Name){
        if (SoundDict.ContainsKey(Name))
        AS.PlayOneShot(SoundDict[Name]);
    }
    /// <summary>
    /// An out-of-range index throws, unlike the name overload.
    /// </summary>
    public void PlayClip(int Index){AS.PlayOneShot(Sound_Miscs[Index]);}

    #endregion
    /// <summary>
    /// While fire is locked or a reload runs, magazine weapons refuse; a OneByOne weapon with
    /// rounds loaded fires only when the reload alone is blocking, and that reload is cancelled. A
    /// gun shot then spends a round, plays sound and effects, sends rays or a throw, applies kick
    /// and starts UnlockFire; the shot that empties the magazine may start a reload.
    /// </summary>
    public void Shoot(){
        if(FireLock || ReloadRoutine != null){
            if (Property.RMode == WeaponProperties.WeaponReloadMode.Magazine) return;
            if (Property.RMode == WeaponProperties.WeaponReloadMode.OneByOne && (Property.CurrentAmmo > 0)) {
                if (!FireLock) {
                    if (ReloadRoutine != null) { StopCoroutine(ReloadRoutine); ReloadRoutine = null; }
                    CAnim.SetBool("HoldStat", false);
                    CAnim.SetBool("Reload", false);
                }
                else return;
            }
        }

        CAnim.SetFloat("AnimSpeed", ShootAnimSpeed);

        if (Property.Type != WeaponProperties.WeaponType.Melee){
            // Chosen by rounds before the shot: 2 or more play Shoot, exactly 1 plays LastShot, 0
            // plays neither and reaches the empty click.
            if (Property.CurrentAmmo > 1 ) CAnim.SetTrigger("Shoot");
            else if (Property.CurrentAmmo > 0) CAnim.SetTrigger("LastShot");

            if (!Property.Fire()) {
                //Play Empty Sound
                if (ReloadRoutine != null) return;
                AudioClip EClip = Sound_Empty;
                AS.PlayOneShot(EClip);
                return;
            }

            #region FireType Init
            AudioClip FireClip = Util.SelectRandom(Sound_Firing);

            if (FireAS == null) FireAS = Player.FireAS;
            
            // Pitch varies per shot between 0.90 and 1.05.
            FireAS.volume = VolumeMult; FireAS.pitch = 0.95f + Random.Range(-0.05f, 0.1f);
            FireAS.PlayOneShot(FireClip, VolumeMult);

            if(CasingParticle != null) CasingParticle.Play();
            if (MuzzleFlash != null) MuzzleFlash.Use();


            // Turns ActualAcc on a 0 to 100 scale into a spread fraction: 75 gives 0.25, 100 gives
            // no spread.
            float Acc = 100f - Player.ActualAcc; Acc /= 100;
            
            // Each of these methods raises evWFire itself.
            if (Property.Type == WeaponProperties.WeaponType.OneShot) { OneShot(Acc); }
            if (Property.Type == WeaponProperties.WeaponType.MultiShot) { MultiShot(Acc); }
            if (Property.Type == WeaponProperties.WeaponType.Throw) { ProjectileThrow(Acc); }
            #endregion
            #region Kickback

            // Adds twice PlayerKick to the player's accuracy jitter and kicks the camera by a
            // fixed vector with random y and z parts, scaled by PlayerKick times CameraKickMult.
            Player.AddAccJitter(Property.PlayerKick * 2f);
            PlayerCameraControl.Instance.Kick(new Vector3(-1f, Random.Range(-0.25f, 0.25f), Random.Range(0f, 0.15f)), 
                Property.PlayerKick * Property.CameraKickMult);
            #endregion

            UnlockFireRoutine = StartCoroutine(UnlockFire());


            // When reserve remains, the reload starts after 0.5 s.
            if (Property.CurrentAmmo <= 0){
                AudioClip EClip = Sound_Empty;
                AS.PlayOneShot(EClip); 

                if(Property.ReloadCheck()) {
                    if (ReloadRoutine != null) return;
                    ReloadRoutine = StartCoroutine(Reload(0.5f));
                    return;
                }
            }
        }
        else
        {
            // This branch plays only the swing animation and sound; it does not call Melee. Using
            // Play with a set clip cuts off the previous swing sound.
            CAnim.SetTrigger("Shoot");
            AudioClip FireClip = Util.SelectRandom(Sound_Firing);
            FireAS = Player.FireAS;
            FireAS.clip = FireClip;
            FireAS.Play();
            UnlockFireRoutine = StartCoroutine(UnlockFire());
        }
    }

    /// <summary>
    /// Spawns ThrowObject one unit in front of the camera along the normalised spread direction and
    /// pushes it with a force of 500; ThrowObject needs a Rigidbody. An ExplosiveFunction on it
    /// gets Damage(0), which is BaseDamage, plus MaxRange and EnemyKick.
    /// </summary>
    private void ProjectileThrow(float Acc)
    {
        var Ray = ReturnRay(Acc);
        Ray.Normalize();
        evWFire?.Invoke(Property);
        var Current = Instantiate(Property.ThrowObject);

        var Explosive = Current.GetComponent<ExplosiveFunction>();
        if(Explosive != null){
            Explosive.Damage = Property.Damage(0f);
            Explosive.MaxDist = Property.MaxRange;
            Explosive.Kick = Property.EnemyKick;
        }

        Current.transform.position = Camera.main.transform.position + Ray;
        Current.transform.forward = Ray;

        Current.GetComponent<Rigidbody>().AddForce(Ray * 500f);
    }

    /// <summary>
    /// Sweeps a box with half-extents 0.15, 0.15 and 1 forward from the camera up to MaxRange
    /// against the Joints layer. Each character is hit once, through the first of its joints in the
    /// returned array, even when several joints are caught. Damage is BaseDamage with no distance
    /// falloff, and both damage and kick are doubled when AltAttackMode is set.
    /// </summary>
    public void Melee()
    {
        var camera = Camera.main;
        var hits = Physics.BoxCastAll(camera.transform.position, new Vector3(0.15f, 0.15f, 1f),
            camera.transform.forward, Quaternion.Euler(camera.transform.rotation.eulerAngles),
            Property.MaxRange, 1 << LayerMask.NameToLayer("Joints"));

        if(hits.Length != 0)
        {
            List<GameObject> HitObjects = new List<GameObject>();
            for(int i = 0; i < hits.Length; i++)
            {
                var hit = hits[i];
                var joint = hit.collider.gameObject.GetComponent<ZallaRexCJoint>();
                float AltMul = AltAttackMode ? 2 : 1;
                if (!HitObjects.Contains(joint.CBaseParent.gameObject))
                {
                    HitObjects.Add(joint.CBaseParent.gameObject);
                    joint.Hit(joint.transform.position, hit.normal * -1f,
                        (int)(Property.BaseDamage * AltMul), Property.EnemyKick * AltMul);
                }
            }
            HitObjects.Clear(); HitObjects = null;
        }
    }
    /// <summary>
    /// The flag is cleared right after Melee returns, so only this call deals double damage and
    /// kick.
    /// </summary>
    public virtual void AltMelee(){
        AltAttackMode = true;
        Melee();
        AltAttackMode = false;
    }
    public void AltMelee_Initiate(){

    }
    /// <summary>
    /// Moves to the first allowed mode in FMode: Auto tries Single then Burst, Burst tries Auto
    /// then Single, Single tries Burst then Auto. A weapon with one allowed mode stays put, and
    /// evWFModeChange is raised only on an actual change.
    /// </summary>
    public virtual void SwitchFireMode() {
        bool HasBeenSwitched = true;

        switch (Property.CurrentFMode) {
            case WeaponProperties.WeaponFireMode.Auto:
                if (Property.FMode.HasFlag(WeaponProperties.WeaponFireMode.Single)) 
                    Property.CurrentFMode = WeaponProperties.WeaponFireMode.Single;
                else if (Property.FMode.HasFlag(WeaponProperties.WeaponFireMode.Burst))
                    Property.CurrentFMode = WeaponProperties.WeaponFireMode.Burst;
                else HasBeenSwitched = false;
                break;
            case WeaponProperties.WeaponFireMode.Burst:
                if (Property.FMode.HasFlag(WeaponProperties.WeaponFireMode.Auto)) 
                    Property.CurrentFMode = WeaponProperties.WeaponFireMode.Auto;
                else if(Property.FMode.HasFlag(WeaponProperties.WeaponFireMode.Single)) 
                    Property.CurrentFMode = WeaponProperties.WeaponFireMode.Single;
                else HasBeenSwitched = false;
                break;
            case WeaponProperties.WeaponFireMode.Single:
                if (Property.FMode.HasFlag(WeaponProperties.WeaponFireMode.Burst))
                    Property.CurrentFMode = WeaponProperties.WeaponFireMode.Burst;
                else if (Property.FMode.HasFlag(WeaponProperties.WeaponFireMode.Auto)) 
                    Property.CurrentFMode = WeaponProperties.WeaponFireMode.Auto;
                else HasBeenSwitched = false;
                break;
        }
        if (HasBeenSwitched) evWFModeChange?.Invoke(Property);
    }
    /// <summary>
    /// Ignored while a round interval runs; otherwise plays the Alt trigger and a firing sound and
    /// starts a new interval without spending ammo.
    /// </summary>
    public virtual void AltAttack(){
        if (UnlockFireRoutine != null) return;
        CAnim.SetTrigger("Alt");
        AudioClip FireClip = Util.SelectRandom(Sound_Firing);
        FireAS = Player.FireAS;
        FireAS.clip = FireClip;
        FireAS.Play();
        UnlockFireRoutine = StartCoroutine(UnlockFire());
    }

    /// <summary>
    /// One evWFire per trigger pull, then ShotCount rays, each with its own random spread.
    /// </summary>
    private void MultiShot(float Acc)
    {
        evWFire?.Invoke(Property);
        for (int i = 0; i < Property.ShotCount; i++){
            Ray Ray = new Ray(Camera.main.transform.position, ReturnRay(Acc));
            Hitscan(Ray);
        }
    }
    private void OneShot(float Acc)
    {
        evWFire?.Invoke(Property);
        var Ray = new Ray(Camera.main.transform.position, ReturnRay(Acc));
        Hitscan(Ray);
    }

    /// <summary>
    /// Tries the Joints layer first. Penetration level n shortens the range to MaxRange / (n + 1)
    /// and scales damage by 1 - n / (Penetration + 1) on top of distance falloff. With Penetration
    /// 2, follow-up rays reach a half and a third of MaxRange and deal 2/3 and 1/3 damage. With no
    /// joint hit, the Ground layer gets a bullet hole and ricochet; if that misses and a muzzle
    /// flash exists, a trail runs from it to MaxRange along the ray.
    /// </summary>
    private void Hitscan(Ray R, int PenetrationCnt = 0)
    {
        float DistMult = 1f;
        if(PenetrationCnt > 0) DistMult = 1f / (PenetrationCnt + 1);
        if (Physics.Raycast(R, out var Hit, Property.MaxRange * DistMult,
            1 << LayerMask.NameToLayer("Joints")))
        {
            var HitObj = Hit.collider.gameObject;
            var CJoint = HitObj.GetComponent<ZallaRexCJoint>();

            // Falloff uses the distance from this weapon to the hit object's origin, not to the
            // hit point.
            float Distance = Vector3.Distance(transform.position, HitObj.transform.position);
            // Joints not tagged Enemy stop the ray with no damage and no ground effect.
            if (HitObj.tag == "Enemy")
            {
                int Dmg = Property.Damage(Distance);
                float DmgMult = 1f;
                if (PenetrationCnt > 0) DmgMult = 1f - ((float)PenetrationCnt / (float)(Property.Penetration + 1));

                Dmg = (int)((float)Dmg * DmgMult);
                if (Dmg > 0 && CJoint != null)
                {
                    CJoint.Hit(Hit.point, R.direction, Dmg, Property.EnemyKick);
                    if (Property.Penetration > 0 && PenetrationCnt < Property.Penetration)
                    {
                        int PenetrationCntNew = PenetrationCnt + 1;
                        // The follow-up ray starts 0.1 units past the hit so it does not hit the
                        // same point again.
                        Ray NewRay = new Ray(Hit.point + (R.direction.normalized * 0.1f), R.direction);
                        Hitscan(NewRay, PenetrationCntNew);
                    }
                }
            }
        }
        else{
            if(Physics.Raycast(R, out var HitG, Property.MaxRange, 1 << LayerMask.NameToLayer("Ground"))) {
                // Ground effects are skipped when no shared resource set is available.
                if(GM_Backend.SResource != null) {
                    var SRes = GM_Backend.SResource;
                    var DecalRes = SRes.GetDecal("Bullet Hole");
                    // Dirt is the default; only Mat_Metal selects another ricochet, and the other
                    // material tags keep dirt.
                    string RicochetResName = "Ricochet_Dirt";

                    switch (HitG.collider.tag) {
                        case "Mat_Metal": RicochetResName = "Ricochet_Metal"; break;
                        case "Mat_Dirt": break;
                        case "Mat_Stone": break;
                        case "Mat_Wood": break;
                        default: break;
                    }

                    var RicochetRes = (GameObject)SRes.GetObject(RicochetResName);

                    // The decal gets a random spin, and the ricochet effect faces out of the
                    // surface.
                    ch.sycoforge.Decal.EasyDecal.Project(DecalRes, HitG.point, HitG.normal, Random.Range(0f, 360f));
                    var Ric = Instantiate(RicochetRes);
                    Ric.transform.forward = HitG.normal;
                    Ric.transform.position = HitG.point;
                }
            }
            else if (MuzzleFlash != null) Player.UseBulletEffect(MuzzleFlash.transform.position, TMainCam.position + R.direction * Property.MaxRange);
        }
    }
}
