/*
 * Drives the first-person player: each frame Update reads input to fire, aim, reload, switch
 * weapons, toggle the flashlight, interact, throw grenades and use the syringe. Weapons are child
 * objects under each WeaponSlots entry, and WeaponsInSlot mirrors them per slot so that
 * CurrentWeapSlot and CurrentWeapIndex can address a weapon. Weapon changes go through
 * ChangeWeaponSlot into WeaponSwapRoutine, and grenade and syringe routines hide the weapon and
 * play a separate hand animator before AllWeaponsToggle restores it. Firing accuracy is AccBase,
 * chosen from movement state and aim, minus an AccJitter that decays over time. Static events
 * report interaction, syringe cooldown, screen effects, weapon pickup and weapon changes to
 * listeners.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using ZallaRex.Events;
using ZallaRex.Utility;

using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityStandardAssets.Characters.FirstPerson;

public class DJunglePlayer : CharacterBase
{
    #region Variables
    [Space(15)]
    public PostProcessProfile PProfileNormal;
    public PostProcessProfile PProfileDead;
    [Space(15)]
    public ParticleSystem BulletEffect;

    /// <summary> Player Weapon Level Increment. Default value of 3. </summary>
    public int CurrentPWeaponLv = 3;

    [HideInInspector]
    public List<List<WeaponFunction>> WeaponsInSlot;
    [HideInInspector]
    public PlayerMovementStat MoveStat;

    [HideInInspector]
    public int GrenadeCount = 5;
    public float SyringeTimer = 15;
    public float FlashLightBattery = 20;
    private float CurrentFlashLightBattery;
    private float CurrentSyringeTimer;

    [HideInInspector]
    public float AccBase;
    [HideInInspector]
    public float AccJitter;
    [HideInInspector]
    public float ActualAcc { get { return AccBase - AccJitter; } }

    /// <summary>
    /// Slot/index pair used by the Q key; ChangeWeaponSlot overwrites it at the start of every
    /// call, even a call it then rejects.
    /// </summary>
    private KeyValuePair<int,int> PreviousWeapon = new KeyValuePair<int,int>(2,0);
    public WeaponFunction CurrentWeapon;
    public WeaponFunction Grenade;
    public AudioSource FireAS;

    [HideInInspector]
    public PInteractable CurrentInteraction;
    public int CurrentWeapSlot = 1;
    public int CurrentWeapIndex = 0;
    private bool SyringeAvailable = true;
    private bool LockedUp;
    /// <summary>
    /// Guards against starting a second low-health breathing loop while one is running.
    /// </summary>
    private bool LoHealth;

    public GameObject
        WeaponHolder,
        LockingObject,
        GrenadeHand,
        GrenadeObject,
        SyringeHand,
        FlashLight;
    public GameObject[] WeaponSlots;

    private CharacterController CController;
    private FirstPersonController FPController;
    
    private Light _comp_f_light_light;

    /// <summary>
    /// Non-null while a grenade throw is running, which blocks the G key from starting another.
    /// </summary>
    private Coroutine _CR_GThrow;
    private Coroutine _CR_SyringeUse;
    private Coroutine _CR_FLightOn;
    private Coroutine _CR_FLightOff;

    private Vector3 LastPos;

    public static event PlayerInteracts PInteract;
    public static event PlayerSyringeStat PSyringeStat;
    public static event PlayerScreenEffect PScreenFX;
    public static event WeaponObtain WObt;
    public static event PWeaponChange PWPChange;

    #endregion

    /// <summary>
    /// Ignored once the player is dead.
    /// </summary>
    public void KnockBack(Vector3 Amount, float duration)
    {
        if (!Dead)
            StartCoroutine(CharacterMoveRoutine(Amount, duration));
    }

    /// <summary>
    /// Disabling this component stops Update, so no further input is read.
    /// </summary>
    public void YouWin() {
        FPController.enabled = false;
        this.enabled = false;
        MoveStat = PlayerMovementStat.Standing;
    }

    /// <summary>
    /// Pushes the controller by MoveVec each frame, scaled linearly from 1 down to 0 over duration;
    /// with duration 0.5, after 0.25 s the scale is 0.5. The per-frame push is not multiplied by
    /// deltaTime, so the total distance depends on how many frames pass. The timer only advances
    /// while timeScale is exactly 1, so slow motion or pause freezes the push.
    /// </summary>
    private IEnumerator CharacterMoveRoutine(Vector3 MoveVec, float duration)
    {
        if (!CController.enabled) yield break;
        float timer = duration;
        float scale = 1;
        while(timer > 0)
        {
            if(Time.timeScale == 1) {          
                scale = timer / duration;
                CController.Move(MoveVec * scale);
                yield return new WaitForEndOfFrame();
                timer -= Time.deltaTime;
            } else {
                yield return new WaitForEndOfFrame();
            }
        }    
    }

    /// <summary>
    /// Looks up the clip in AC_Custom by name; Array.Find yields null when no clip matches.
    /// </summary>
    public override void PlayClip(string name) => CAudio.PlayOneShot(Array.Find(AC_Custom, (c) => c.name == name));

    #region General
    public override void Start()
    {
        //If this is a new game, clear everything.
        GM_Backend.PlayerDead = false;

        GM_Backend.PlayerObject = gameObject;
        WeaponFunction.Player = this;
        effects_list = new List<string>();
        CController = GetComponent<CharacterController>();
        FPController = GetComponent<FirstPersonController>();
        CAudio = GetComponent<AudioSource>();
        CurrentHP = _maxhp;
        _comp_f_light_light = FlashLight.GetComponent<Light>();
        LastPos = transform.position;

        WeaponsInSlot = new List<List<WeaponFunction>>();
        CurrentFlashLightBattery = FlashLightBattery;

        // The first child found in slot order becomes the current weapon. This holds even when
        // that child has no WeaponFunction, which leaves CurrentWeapon null and leads to melee
        // mode below.
        bool FirstGun = false;
        int CWGunSlot = -1;

        //Initialize, Add All
        for (int i = 0; i < WeaponSlots.Length; i++)
        {
            WeaponsInSlot.Add(new List<WeaponFunction>());
            int _childCount = WeaponSlots[i].transform.childCount;

            //If there's any Gun object in the slot
            if (_childCount > 0)
            {               
                //Forced object activation for bypass of script start function
                for (int j = 0; j < _childCount; j++)
                {
                    // The child is activated so Init can run; only children that have a
                    // WeaponFunction are deactivated again.
                    WeaponSlots[i].transform.GetChild(j).gameObject.SetActive(true);

                    WeaponFunction _weap_child = WeaponSlots[i].transform.GetChild(j).GetComponent<WeaponFunction>();
                    if (_weap_child != null) 
                    {
                        _weap_child.Init();
                        WeaponSlots[i].transform.GetChild(j).gameObject.SetActive(false);
                    }

                    WeaponsInSlot[i].Add(_weap_child);
                    if (!FirstGun) 
                    {
                        FirstGun = true;
                        CurrentWeapon = _weap_child;
                        CurrentWeapSlot = CWGunSlot = i;
                        CurrentWeapIndex = j;
                    }
                }
            }           
        }

        MainUI.Instance.Init();

        // With no starting weapon the UI switches to melee mode and the slot toggling below is
        // skipped.
        if(CurrentWeapon == null) {
            AccJitter = 0;
            MainUI.Instance.MeleeMode();
            return;
        }

        // Shows only the slot that holds the starting weapon.
        if (CWGunSlot != -1) 
            SlotExplicitToggle(CWGunSlot);

        if (!CurrentWeapon.gameObject.activeSelf)
            CurrentWeapon.gameObject.SetActive(true);

        CurrentWeapon.ChangeToThis();
    }

    #region Health
    /// <summary>
    /// After the base class applies the damage, a pain clip from AC_Pain plays along with one voice
    /// line. The first time HP drops below 50, that voice line is a low-HP clip and the breathing
    /// loop starts. LoHealth then stays true until that loop sees HP of 50 or more.
    /// </summary>
    public override void DamageHP(int value)
    {
        base.DamageHP(value);
        if (value > 0 && CurrentHP > 0)
        {
            CAudio.PlayOneShot(Util.SelectRandom(AC_Pain));
            if (!LoHealth && CurrentHP < 50)
            {
                LoHealth = true;
                string[] HardBreath = { "pl_vo_ent_lowhp01", "pl_vo_ent_lowhp02", "pl_vo_ent_lowhp03" };
                PlayClip(Util.SelectRandom(HardBreath));
                StartCoroutine(CR_LowHealthBreath());
            } else {
                //Painful sound
                string[] _vox_pain = { "pl_vo_pain01", "pl_vo_pain02", "pl_vo_pain03" };
                PlayClip(Util.SelectRandom(_vox_pain));
            }
        }
    }

    /// <summary>
    /// Returns true if anything was given: a grenade, up to a count of 5, or ammo for any weapon.
    /// </summary>
    public bool AmmoBoxGet()
    {
        bool returnValue = false;

        string[] _SE_ammo = new string[]{ "ammo_pickup_01", "ammo_pickup_02" };

        if (GrenadeCount < 5)
        {
            GrenadeCount++;
            MainUI.Instance.GrenadeCountUpdate(GrenadeCount);
            returnValue = true;

        }

        foreach (List<WeaponFunction> L in WeaponsInSlot)
        {
            foreach (WeaponFunction W in L)
            {
                WeaponProperties _wProp = W.Property;

                //If this weapon is not a stock full
                int CalculatedMagOverflow = _wProp.MagAmmoSize - _wProp.CurrentAmmo;
                if (!_wProp.NoPlusOne && _wProp.CurrentAmmo > _wProp.MagAmmoSize)
                {
                    CalculatedMagOverflow++;
                }

                // Refills whenever the reserve differs from the cap or the magazine is not exactly
                // full, so a reserve above the cap is also brought down to it.
                if (_wProp.CurrentReserveAmmo != _wProp.MaxAmmo + CalculatedMagOverflow
                    || _wProp.CurrentAmmo != _wProp.MagAmmoSize)
                {
                    PlayClip(Util.SelectRandom(_SE_ammo));

                    //Refill All Ammo
                    returnValue = true;
                    // Each box adds two magazines' worth to the reserve, clamped to the cap; the
                    // pickup sound plays once per weapon refilled.
                    int AddAmmoAmt = _wProp.MagAmmoSize * 2;
                    _wProp.CurrentReserveAmmo += AddAmmoAmt;
                    if (_wProp.CurrentReserveAmmo > _wProp.MaxAmmo + CalculatedMagOverflow)
                    {
                        _wProp.CurrentReserveAmmo = _wProp.MaxAmmo + CalculatedMagOverflow;
                    }

                    // Only a weapon active in the hierarchy gets the reload event raised.
                    if(W.gameObject.activeInHierarchy)
                        W.InvokeReloadEv();
                }
            }
        }

        return returnValue;
    }

    /// <summary>
    /// Plays a random painful breath every 1.25 s while HP is between 1 and 49.
    /// </summary>
    private IEnumerator CR_LowHealthBreath()
    {
        while (CurrentHP < 50 && CurrentHP > 0)
        {
            string[] _vox_pain = { "pl_vo_painful01", "pl_vo_painful02", "pl_vo_painful03", "pl_vo_painful04", "pl_vo_painful05" };
            PlayClip(Util.SelectRandom(_vox_pain));
            yield return new WaitForSeconds(1.25f);
        }

        // If the loop ends because HP reached 0, LoHealth stays true.
        if (CurrentHP >= 50)
            LoHealth = false;
    }

    #endregion

    #region Syringe

    /// <summary>
    /// Starts the cooldown, applies a heal over time through AddHeal, turns on the syringe screen
    /// effect and starts SyringeUnlock.
    /// </summary>
    public void SyringeApplied()
    {
        SyringeAvailable = false;
        CurrentSyringeTimer = SyringeTimer;
        AddHeal(100, 2, 1);
        PScreenFX?.Invoke("Syringe", false);
        PlayClip("Syringe");

        _CR_SyringeUse = StartCoroutine(SyringeUnlock());
    }

    /// <summary>
    /// Does nothing while the cooldown runs or at full HP. It waits until the weapon has hidden
    /// itself, triggers the syringe hand, then waits one GlobalTick before polling the "Heal" state
    /// so the trigger has taken effect.
    /// </summary>
    private IEnumerator SyringeRoutine()
    {
        if (!SyringeAvailable || CurrentHP >= _maxhp) yield break;

        CurrentWeapon.HideThis();
        while (CurrentWeapon.gameObject.activeSelf) yield return new WaitForEndOfFrame();

        SyringeHand.SetActive(true);
        Animator SyringeAnim = SyringeHand.GetComponent<Animator>();
        SyringeAnim.SetTrigger("Shoot");
        yield return new WaitForSeconds(GlobalTick);

        while (SyringeAnim.IsAnimationPlaying("Heal"))
            yield return new WaitForEndOfFrame();

        SyringeHand.SetActive(false);
        AllWeaponsToggle(true);
    }

    /// <summary>
    /// Reports cooldown progress from 0 to 1 through PSyringeStat. With SyringeTimer 15 and 6 s
    /// remaining it reports 0.6. At the end it reports exactly 1 and re-enables the syringe.
    /// </summary>
    private IEnumerator SyringeUnlock()
    {
        SyringeAvailable = false;
        PSyringeStat?.Invoke(0);

        while (CurrentSyringeTimer > 0)
        {
            yield return new WaitForEndOfFrame();
            float value = 1 - (CurrentSyringeTimer / SyringeTimer);
            PSyringeStat?.Invoke(value);
            CurrentSyringeTimer -= Time.deltaTime;
        }

        PSyringeStat?.Invoke(1f);
        SyringeAvailable = true;
        _CR_SyringeUse = null;
    }

    #endregion

    #region WEAPONS

    /// <summary>
    /// Instantiates G under the slot's transform, keeping G's local position, then initialises it
    /// and raises WObt. It then hides the copy, appends it to the slot list and switches to it as
    /// the last index.
    /// </summary>
    public bool AddWeapon(GameObject G, int Slot = 0)
    {
        //Checks duplications
        if (WeaponsInSlot[Slot].Contains(G.GetComponent<WeaponFunction>())) return false;

        GameObject ins = Instantiate(G, WeaponSlots[Slot].transform);
        ins.transform.localPosition = G.transform.localPosition;
        WeaponFunction ins_func = ins.GetComponent<WeaponFunction>();
        ins_func.Init();
        WObt?.Invoke(ins_func.Property, Slot);

        ins.SetActive(false);

        WeaponsInSlot[Slot].Add(ins_func);
        ChangeWeaponSlot(Slot, WeaponsInSlot[Slot].Count - 1);
        return true;
    }

    /// <summary>
    /// False hides every slot object. True shows only the current slot's object, reactivates
    /// CurrentWeapon and calls ChangeToThis on the entry at the current slot and index.
    /// </summary>
    public void AllWeaponsToggle(bool Toggle)
    {
        //Weapon hide.
        if (!Toggle)
        {
            foreach (GameObject g in WeaponSlots)
                g.SetActive(false);
        }
        else
        {
            WeaponSlots[CurrentWeapSlot].SetActive(true);
            if (WeaponsInSlot[CurrentWeapSlot][CurrentWeapIndex] != null)
            {
                CurrentWeapon.gameObject.SetActive(true);
                WeaponsInSlot[CurrentWeapSlot][CurrentWeapIndex].ChangeToThis();
            }
        }
    }

    /// <summary>
    /// Rebuilds WeaponsInSlot from the slot children in hierarchy order. Inactive children are
    /// activated briefly and then restored. Unlike Start, this neither calls Init nor changes the
    /// current weapon.
    /// </summary>
    public void RefreshWeaponSlots()
    {
        foreach (List<WeaponFunction> wpl in WeaponsInSlot)
            wpl.Clear();

        WeaponsInSlot.Clear();

        for (int i = 0; i < WeaponSlots.Length; i++)
        {
            WeaponsInSlot.Add(new List<WeaponFunction>());
            if (WeaponSlots[i].transform.childCount > 0)
            {
                for (int j = 0; j < WeaponSlots[i].transform.childCount; j++)
                {
                    GameObject _weap_child = WeaponSlots[i].transform.GetChild(j).gameObject;
                    bool tmp = _weap_child.activeSelf;

                    if (!tmp)
                        _weap_child.SetActive(true);

                    WeaponFunction _weap = _weap_child.GetComponent<WeaponFunction>();
                    WeaponsInSlot[i].Add(_weap);
                    if (!tmp)
                        _weap_child.SetActive(false);

                    Debug.Log(_weap_child.name);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Passes false to the base so the player object is kept, then hides the camera's first child,
    /// disables the collider and movement, hides all weapon slots and starts the camera sequence.
    /// </summary>
    public override void Death(bool DestroyObject = false)
    {
        base.Death(false);
        // Player Camera
        Camera.main.transform.GetChild(0).gameObject.SetActive(false);

        GetComponent<Collider>().enabled = false;
        GetComponent<FirstPersonController>().enabled = false;
        foreach (GameObject g in WeaponSlots)
            g.SetActive(false);

        StartCoroutine(AfterDeath());
    }

    /// <summary>
    /// Waits a frame, then unparents the main camera, places it 0.8 above the player and hands it
    /// to physics with a random torque and an upward push. After 5 s it freezes the physics and
    /// eases the camera to 40 units above while looking at the player. It then eases to 175 above
    /// while rolling 270 degrees about z. The main camera needs a Rigidbody and a Collider.
    /// </summary>
    public IEnumerator AfterDeath()
    {
        yield return new WaitForEndOfFrame();
        Camera mc = Camera.main;

        AudioManager.Instance.vFadeOutBGM(10f);
        mc.transform.parent = null;
        mc.transform.position = transform.position + (Vector3.up * 0.8f);
        mc.GetComponent<Rigidbody>().isKinematic = false;
        mc.GetComponent<Collider>().isTrigger = false;

        yield return new WaitForEndOfFrame();
        mc.GetComponent<Rigidbody>().AddTorque(new Vector3(
            UnityEngine.Random.Range(-30, 30),
            0,
            UnityEngine.Random.Range(-300, 300)
        ));
        mc.GetComponent<Rigidbody>().AddForce(Vector3.up * 100);
        yield return new WaitForSeconds(5f);
        Vector3 Targetpos = transform.position + (Vector3.up * 40f);
        mc.transform.GetComponent<Rigidbody>().isKinematic = true;
        mc.transform.GetComponent<Rigidbody>().useGravity = false;
        mc.transform.GetComponent<Rigidbody>().velocity = Vector3.zero;

        mc.GetComponent<Collider>().isTrigger = true;

        while(Vector3.Distance(mc.transform.position, Targetpos) > 1)
        {
            // A fixed fraction per frame moves the camera 1.5% of the remaining distance each
            // frame, so the loop ends once it is within 1 unit.
            mc.transform.position = Vector3.Lerp(mc.transform.position, Targetpos, 0.015f);
            mc.transform.LookAt(transform);
            yield return new WaitForEndOfFrame();
        }

        Targetpos = transform.position + (Vector3.up * 175f);
        Quaternion TargetRot = Quaternion.Euler(mc.transform.rotation.eulerAngles.x, mc.transform.rotation.eulerAngles.y, mc.transform.rotation.eulerAngles.z + 270);

        while (Vector3.Distance(mc.transform.position, Targetpos) > 1)
        {
            mc.transform.position = Vector3.Lerp(mc.transform.position, Targetpos, 0.025f);
            mc.transform.rotation = Quaternion.Lerp(mc.transform.rotation, TargetRot, 0.025f);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Empty, so the player is never despawned.
    /// </summary>
    public override IEnumerator Despawn(uint Ticks) { yield break; }

    /// <summary> Throws a Grenade. </summary>
    public IEnumerator ThrowGrenade()
    {
        CurrentWeapon.HideThis();
        GrenadeCount--;
        MainUI.Instance.GrenadeCountUpdate(GrenadeCount);
        while (CurrentWeapon.gameObject.activeSelf) yield return new WaitForEndOfFrame();

        GrenadeHand.SetActive(true);
        Animator Anim = GrenadeHand.GetComponent<Animator>();
        Anim.SetTrigger("Shoot");
        // Waits one GlobalTick so the Shoot trigger has moved the animator into "Throw" before
        // polling it.
        yield return new WaitForSeconds(GlobalTick);

        while (Anim.IsAnimationPlaying("Throw")) 
            yield return new WaitForEndOfFrame();

        GrenadeHand.SetActive(false);
        AllWeaponsToggle(true);
        _CR_GThrow = null;
    }

    /// <summary>
    /// Creates the grenade one unit in front of the camera with a random rotation. The force
    /// (forward*10 + up*1.5)*45 comes to 450 along the camera's forward plus 67.5 upward, with a
    /// random spin.
    /// </summary>
    public void SpawnGrenade()
    {
        GameObject grenade = Instantiate(GrenadeObject);
        Rigidbody r_body = grenade.GetComponent<Rigidbody>();

        grenade.transform.position = Camera.main.transform.position + Camera.main.transform.forward;
        grenade.transform.Rotate(new Vector3(
            UnityEngine.Random.Range(0, 360),
            UnityEngine.Random.Range(0, 360),
            UnityEngine.Random.Range(0, 360)
        ));

        r_body.AddForce(((Camera.main.transform.forward * 10) + Vector3.up * 1.5f) * 45);
        r_body.AddTorque(new Vector3(
            UnityEngine.Random.Range(0,360), 
            UnityEngine.Random.Range(0,360),
            UnityEngine.Random.Range(0,360)
        ));
    }
    #endregion

    private void Update()
    {
        // All input is ignored while dead or while the game is paused with timeScale 0.
        if (Dead || Time.timeScale == 0) return;

        if (CurrentWeapon != null)
        {
            if (Input.GetButtonDown("Aim"))
            {
                if (CurrentWeapon.Property.Type != WeaponProperties.WeaponType.Melee)
                {
                    WToggleAim();
                } else
                {
                    WAltAttack();
                }
            }

            // Semi and burst weapons fire once per press, and not while running; reload and
            // fire-mode switching are blocked while running as well.
            if (CurrentWeapon.gameObject.activeInHierarchy && MoveStat != PlayerMovementStat.Running)
            {
                if (CurrentWeapon.Property.CurrentFMode != WeaponProperties.WeaponFireMode.Auto)
                {
                    if (Input.GetButtonDown("Fire1"))
                    {
                        if (CurrentWeapon.Property.CurrentFMode == WeaponProperties.WeaponFireMode.Burst)
                            CurrentWeapon.BurstFire();
                        else
                            CurrentWeapon.Shoot();
                    }
                }

                if (Input.GetKeyDown(KeyCode.R))
                {
                    CurrentWeapon.Reload();
                }

                if (Input.GetMouseButtonDown(2))
                {
                    CurrentWeapon.SwitchFireMode();
                }
            }
        }
        // Auto fire follows the held button every frame and is forced off while running, so it
        // resumes when the player stops sprinting.
        if (CurrentWeapon != null && CurrentWeapon.gameObject.activeInHierarchy && CurrentWeapon.Property.CurrentFMode == WeaponProperties.WeaponFireMode.Auto)
        {
            bool tmp = Input.GetButton("Fire1");
            if (tmp)
                tmp = tmp && (MoveStat != PlayerMovementStat.Running);

            CurrentWeapon.AutoFireToggle(tmp);
        }

        // The movement state only changes while some key is held. Running needs Sprint and an
        // unlocked sprint, which aiming locks. Standing is set only when no key is held and speed
        // is under GlobalTick; otherwise the previous state is kept.
        if (Input.anyKey)
        {
            if (CController.velocity.magnitude > 1)
            {
                MoveStat = (Input.GetButton("Sprint") && !FPController.mod_LockSprint) ? PlayerMovementStat.Running : PlayerMovementStat.Walking;
                UpdateAccuracy();
            }

            if (Input.GetKeyDown(KeyCode.Alpha1)) WeapSlotCycle(0);
            if (Input.GetKeyDown(KeyCode.Alpha2)) WeapSlotCycle(1);
            if (Input.GetKeyDown(KeyCode.Alpha3)) WeapSlotCycle(2);

            // ChangeWeaponSlot stores the current pair before switching, so repeated Q presses
            // alternate between two weapons.
            if (Input.GetKeyDown(KeyCode.Q))
                ChangeWeaponSlot(PreviousWeapon.Key, PreviousWeapon.Value);

            if (Input.GetKeyDown(KeyCode.F))
                FLightToggle();

            if (Input.GetKeyDown(KeyCode.E) && CurrentInteraction != null)
                PInteract(CurrentInteraction);

            if (Input.GetKeyDown(KeyCode.G) && _CR_GThrow == null && GrenadeCount > 0)
                _CR_GThrow = StartCoroutine(ThrowGrenade());

            if (Input.GetKeyDown(KeyCode.T) && SyringeAvailable)
                StartCoroutine(SyringeRoutine());

            // Editor-only key that deals 15 damage and kicks the camera in a random direction.
            if (Application.isEditor && Input.GetKeyDown(KeyCode.Y)) {
                DamageHP(15);
                PlayerCameraControl.Instance.Kick(new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)), UnityEngine.Random.Range(15f, 20f));
            }
           
        } else if (CController.velocity.magnitude < GlobalTick) {
            MoveStat = PlayerMovementStat.Standing;
            UpdateAccuracy();
        }

        if (CurrentWeapon != null)
        {
            CurrentWeapon.SetFromPlayerStat(MoveStat);
        }

        // Jitter decays at 100 per second, so 20 points clear in 0.2 s.
        if(AccJitter > 0) {
            AccJitter -= Time.deltaTime * 100;
            if (AccJitter < 0) AccJitter = 0;
        }
    }

    #region LIGHT
    /// <summary>
    /// Flips the flashlight's Light component on or off.
    /// </summary>
    void FLightToggle()
    {
        if (!_comp_f_light_light.enabled)
        {
            _comp_f_light_light.enabled = true;
        }
        else
        {
            _comp_f_light_light.enabled = false;
        }
    }
    #endregion

    #region WEAPONS

    /// <summary>
    /// Aiming locks sprint, and accuracy is recomputed at once for the new aim state.
    /// </summary>
    void WToggleAim()
    {
        CurrentWeapon.ToggleAim(0);
        FPController.mod_LockSprint = CurrentWeapon.Aimed;
        UpdateAccuracy();
    }

    void WAltAttack() {
        CurrentWeapon.AltAttack();
    }

    #endregion

    #region EFFECTS
    /// <summary> To be used when the player is shooting. Hook this with the Weapon's function. </summary>
    public void UseBulletEffect(Vector3 MuzzlePos, Vector3 Pos)
    {
        GameObject SPEffectIns = Instantiate(BulletEffect.gameObject);
        SPEffectIns.SetActive(true);
        SPEffectIns.transform.position = MuzzlePos;
        SPEffectIns.transform.LookAt(Pos);
        SPEffectIns.GetComponent<ParticleSystem>().Play();
    }
    #endregion

    #region Locomotion

    /// <summary> Cycles the weapon between slot number. Used when you press alphanumeric keys. Integer index will default to 0 </summary>
    public void WeapSlotCycle(int SlotNumber)
    {
        if (SlotNumber == CurrentWeapSlot) 
            ChangeWeaponSlot(SlotNumber, CurrentWeapIndex + 1);        
        else
            ChangeWeaponSlot(SlotNumber, 0);
    }

    /// <summary> Cycles the weapon between slot number with integer index </summary>
    public void ChangeWeaponSlot(int SlotNumber, int Index)
    {
        // Allow reset with wrong input
        PreviousWeapon = new KeyValuePair<int, int>(CurrentWeapSlot, CurrentWeapIndex);

        if (SlotNumber < 0 || SlotNumber >= WeaponSlots.Length 
            || Index < 0 || WeaponsInSlot[SlotNumber].Count == 0) 
            return;
        if (Index >= WeaponsInSlot[SlotNumber].Count) Index = 0;
        if (SlotNumber == CurrentWeapSlot && Index == CurrentWeapIndex) return;

        CurrentWeapSlot = SlotNumber;
        CurrentWeapIndex = Index;

        PWPChange?.Invoke(SlotNumber, Index);

        CurrentWeapon.HideThis();
        StartCoroutine(WeaponSwapRoutine(CurrentWeapon, WeaponsInSlot[SlotNumber][Index], SlotNumber));
    }

    /// <summary>
    /// Activates the given slot object and deactivates every other.
    /// </summary>
    public void SlotExplicitToggle(int Slot)
    {
        for (int i = 0; i < WeaponSlots.Length; i++)
        {
            if (i == Slot)
                WeaponSlots[i].SetActive(true);
            else
                WeaponSlots[i].SetActive(false);
        }
    }

    /// <summary>
    /// Calls ToggleAim(2) on A and waits until A has deactivated itself, then shows B's slot.
    /// CurrentWeapIndex is taken from IndexOf(B), which is -1 if B is not in that slot's list.
    /// Finally B is activated, made current and given ToggleAim(2).
    /// </summary>
    public IEnumerator WeaponSwapRoutine(WeaponFunction A, WeaponFunction B, int Slot = -1)
    {
        if (A != null)
        {
            A.ToggleAim(2);

            while (A.gameObject.activeSelf) yield return new WaitForEndOfFrame();
        }

        if (Slot != -1)
        {
            SlotExplicitToggle(Slot);
            CurrentWeapSlot = Slot;
            CurrentWeapIndex = WeaponsInSlot[Slot].IndexOf(B);
        }

        B.gameObject.SetActive(true);

        while (!B.gameObject.activeSelf) yield return new WaitForEndOfFrame();

        B.ChangeToThis();
        B.ToggleAim(2);
    }

    /// <summary> Locks the Player's movement. WARNING : Use in Pairs! </summary>
    public void LockMovement(bool Toggle, GameObject LockingObject)
    {
        if (Dead) return;

        if (Toggle)
        {
            if (this.LockingObject != LockingObject)
            {
                this.LockingObject = LockingObject;

                FPController.mod_CantMove = true;
                PScreenFX?.Invoke("Grab", true);
                StartCoroutine(TurnTo(LockingObject));
            }
        } else
        {
            if(this.LockingObject == LockingObject)
            {
                FPController.mod_CantMove = false;
                FPController.mod_CantLook = false;
                this.LockingObject = null;
                PScreenFX?.Invoke("Grab", false);
            }
        }
    }

    /// <summary>
    /// Finds the yaw that faces a point 1.8 units above G, keeps only that y angle, restores the
    /// old rotation and blends toward the new one over 0.5 s while look input is blocked.
    /// </summary>
    private IEnumerator TurnTo(GameObject G)
    {
        FPController.mod_CantLook = true;
        Quaternion PreviousRot = transform.rotation;
        transform.LookAt(G.transform.position + Vector3.up * 1.8f, Vector3.up);

        Quaternion TargetRot = Quaternion.Euler(0f, transform.rotation.eulerAngles.y, 0f);
        transform.localRotation = PreviousRot;

        for(float timer = 0; timer < 0.5f; timer += Time.deltaTime)
        {
            transform.localRotation = Quaternion.Lerp(PreviousRot, TargetRot, timer / 0.5f);
            yield return new WaitForEndOfFrame();
        }

        FPController.mod_CantLook = false;
    }
    #endregion

    #region Effects

    /// <summary>
    /// Both overloads replace the effect name with "poison" whatever is passed and turn on the
    /// poison screen effect; EffectRoutine turns it off when a "poison" routine ends.
    /// </summary>
    public override void AddBleed(uint Tick_Max, uint Tick_Loop, float Percentile, string effect = "")
    {
        PScreenFX?.Invoke("poison", true);
        base.AddBleed(Tick_Max, Tick_Loop, Percentile, "poison");
    }

    public override void AddBleed(uint Tick_Max, uint Tick_Loop, int Points, string effect = "")
    {
        PScreenFX?.Invoke("poison", true);
        base.AddBleed(Tick_Max, Tick_Loop, Points, "poison");
    }

    public override IEnumerator EffectRoutine(uint Ticks, Action<uint> Effect, string effect = "")
    {
        yield return base.EffectRoutine(Ticks, Effect, effect);
        if(effect == "poison")
            PScreenFX?.Invoke("poison", false);
    }
    #endregion

    /// <summary>
    /// Returns mod_CantMove unchanged, so true means movement is currently blocked.
    /// </summary>
    public bool CanMove() => FPController.mod_CantMove;

    #region Accuracy
    /// <summary>
    /// Aiming overrides the base from the movement state, except that aiming while walking averages
    /// the two. With Acc_Moving 60 and Acc_Aim 90 that gives 75. Aiming while running or standing
    /// uses Acc_Aim.
    /// </summary>
    public void UpdateAccuracy()
    {
        if (CurrentWeapon == null) return;
        if (CurrentWeapon.Property == null) return;

        switch (MoveStat)
        {
            case PlayerMovementStat.Standing:
                AccBase = CurrentWeapon.Property.Acc_Normal;
                break;
            case PlayerMovementStat.Walking:
            case PlayerMovementStat.Running:
                AccBase = CurrentWeapon.Property.Acc_Moving;
                break;
        }

        if (CurrentWeapon.Aimed) {
            if (MoveStat == PlayerMovementStat.Walking) {
                AccBase = (CurrentWeapon.Property.Acc_Moving + CurrentWeapon.Property.Acc_Aim) / 2;
                return;
            }
            AccBase = CurrentWeapon.Property.Acc_Aim;
        }
    }

    /// <summary>
    /// Added jitter lowers ActualAcc until Update decays it back to zero.
    /// </summary>
    public void AddAccJitter(float Amount) {
        AccJitter += Amount;
    }
    #endregion

    /// <summary>
    /// Running blocks firing, reloading and fire-mode changes; each frame the state is passed to
    /// the weapon through SetFromPlayerStat.
    /// </summary>
    public enum PlayerMovementStat
    {
        Standing,
        Walking,
        Running
    }
}
