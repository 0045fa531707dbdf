/*
 * Holds one weapon's tuning and live ammo counts and applies the ammo rules: Fire spends one
 * round, ReloadCheck says whether a reload can add rounds, Reload moves rounds from the reserve
 * per magazine or per round, and Damage gives linear distance falloff. Init fills magazine and
 * reserve and starts in Auto when FMode allows it, else Single; WeaponFunction calls it and reads
 * the rest.
 */
using UnityEngine;

public class WeaponProperties : MonoBehaviour
{
    public enum WeaponType { OneShot, MultiShot, Melee, Throw };
    public WeaponType Type;
    [System.Flags]
    public enum WeaponFireMode { Single = 1 << 0, Auto = 1 << 1, Burst = 1 << 2 };
    [EnumFlags]
    public WeaponFireMode FMode;
    [HideInInspector]
    public WeaponFireMode CurrentFMode;

    public enum WeaponReloadMode { Magazine, OneByOne };
    public WeaponReloadMode RMode;

    public bool HideCross;

    public string WeaponName;
    public string SpriteName;
    public bool NoPlusOne;
    public bool AnimatorAmmoCount;

    public float ReloadTime = 1.5f;
    public float GetTime = 1f;
    public float HideTime = 1f;
    public float RoundsPerSecond = 5f;

    public int Penetration = 0;

    public int ShotCount;
    public GameObject ThrowObject;

    #region Ammo

    public int MagAmmoSize;
    public int MaxAmmo;
    [HideInInspector]
    public int CurrentAmmo;
    [HideInInspector]
    public int CurrentReserveAmmo;
    #endregion
    #region Accuracy
    public float Acc_Normal;
    public float Acc_Aim;
    public float Acc_Crouch;
    public float Acc_Moving;
    public float Acc_MissFactor;
    #endregion
    #region Damage
    public int BaseDamage;
    public float MaxRange;

    public float PlayerKick, EnemyKick;
    public float CameraKickMult = 1f;
    #endregion

    #region Events

    private event ZallaRex.Events.WeaponFired WFire;
    private event ZallaRex.Events.WeaponReloaded WReload;
    #endregion

    //Custom tags, points to gun in script: With CustomTag.Contains();
    public string CustomTag;

    /// <summary>
    /// Linear falloff to zero at MaxRange: with BaseDamage 40 and MaxRange 100, a hit at 25 gives
    /// 30, and anything beyond MaxRange gives 0.
    /// </summary>
    public int Damage(float Distance)
    {
        if (Distance > MaxRange) return 0;

        float Multiplier = 1.0f - (Distance / MaxRange);
        return (int)((float)BaseDamage * Multiplier);
    }
    public bool Fire()
    {
        if (CurrentAmmo > 0)
        {
            WFire?.Invoke(this);
            CurrentAmmo--;
            return true;
        }
        return false;
    }

    public bool ReloadCheck() { return (CurrentReserveAmmo > 0 && CurrentAmmo < MagAmmoSize); }

    public void Reload()
    {
        if (RMode == WeaponReloadMode.Magazine && CurrentReserveAmmo > 0) {
            bool ExtraRounds = false;

            int CurrentRequest = 0;
            // A partly loaded magazine is topped up and, unless NoPlusOne, gets one extra round;
            // an empty one asks for a full magazine. Size 30, 10 loaded and reserve 50 end with 31
            // loaded and 29 in reserve.
            if (CurrentAmmo > 0) {
                CurrentRequest = (MagAmmoSize - CurrentAmmo);
                ExtraRounds = !NoPlusOne;
            } else { CurrentRequest = MagAmmoSize; }

            if (CurrentRequest <= CurrentReserveAmmo) {
                CurrentReserveAmmo -= CurrentRequest;
                CurrentAmmo = MagAmmoSize;

                if (CurrentReserveAmmo > 0 & ExtraRounds) { CurrentReserveAmmo--; CurrentAmmo++; }
            }
            else {
                // A reserve smaller than the request is emptied into the magazine, with no extra
                // round.
                CurrentAmmo += CurrentReserveAmmo;
                CurrentReserveAmmo = 0;
            }
        }

        if (RMode == WeaponReloadMode.OneByOne) {
            if(CurrentReserveAmmo > 0) {
                CurrentAmmo++;
                CurrentReserveAmmo--;
                // Has WeaponFunction on the same object raise its reload event for this one round.
                SendMessage("InvokeReloadEv");
            }
        }
    }

    private void Start()
    {
        Init();
    }

    public void Init()
    {
        CurrentAmmo = MagAmmoSize;
        CurrentReserveAmmo = MaxAmmo;

        if (FMode.HasFlag(WeaponFireMode.Auto)) { CurrentFMode = WeaponFireMode.Auto; }
        else { CurrentFMode = WeaponFireMode.Single; }
    }
}
