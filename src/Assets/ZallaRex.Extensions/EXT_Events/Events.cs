/// <summary>
/// ZallaRex.Extensions
/// -> Events
/// </summary>
using UnityEngine;

namespace ZallaRex.Events
{
    // Weapon
    public delegate void WeaponAimed(bool Aim, bool HideCross);
    /// <summary>
    /// WeaponFired, WeaponReloaded, WeaponChanged and WeaponFModeChange share one signature, so one
    /// handler taking a WeaponProperties can be added to any of them.
    /// </summary>
    public delegate void WeaponFired(WeaponProperties WProp);
    public delegate void WeaponReloaded(WeaponProperties WProp);
    public delegate void WeaponChanged(WeaponProperties WProp);
    public delegate void WeaponFModeChange(WeaponProperties WProp);

    // Waves
    public delegate void EnemyNumberUpdate(int Remaining);
    /// <summary>
    /// Carries the wave number, a MaxZ count and the boss flag; UIWavePanel.ShowWave takes Wave and
    /// isBoss but not MaxZ.
    /// </summary>
    public delegate void WaveReady(int Wave, int MaxZ, bool isBoss);
    /// <summary>
    /// Has no parameters, the same shape as UIWavePanel.WaveComplete, which can be added to it
    /// directly.
    /// </summary>
    public delegate void WaveFinished();
    public delegate void ResupplyTimer(int Seconds);
    public delegate void ObjectiveReg(GameObject Objective);

    // Player
    public delegate void PlayerSyringeStat(float SyringePercentage);
    public delegate void PlayerScreenEffect(string EffectName, bool Toggle);
    public delegate void PlayerInteracts(PInteractable InteractionObject);
    /// <summary>
    /// Pairs the weapon with the Slot it is obtained into.
    /// </summary>
    public delegate void WeaponObtain(WeaponProperties WProp, int Slot);
    public delegate void PWeaponChange(int Slot, int Index);
}
