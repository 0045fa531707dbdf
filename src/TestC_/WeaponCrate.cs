/*
 * A weapon crate that shows a locked or unlocked state through light colours and a particle
 * effect. UnlockAndGetWeapon raises the player's weapon level. While that level still indexes the
 * resource manager's Weapons array, it unlocks the crate and spawns that weapon prefab at
 * WeaponPosition. LockToggle(true) removes the displayed weapon.
 */
using UnityEngine;

public class WeaponCrate : MonoBehaviour {
    public Transform WeaponPosition;
    public Light[] _Lights;
    public ParticleSystem _Particle;

    public Color LockColor = new Color(1, 0, 0);
    public Color UnlockedColor = new Color(0, 1, 0);

    [HideInInspector]
    public GameObject WeaponReward;

    GameObject _CurrentSpawnedWeap;

    /// <summary>
    /// Being static, this value is shared by every crate and mirrors the player's level after the
    /// most recent unlock.
    /// </summary>
    static int CurrentPlayerWeaponLevel;

    // Use this for initialization
    void Start() {
        // This replaces any inspector-assigned _Particle with the first ParticleSystem found on
        // this object or its children.
        _Particle = GetComponentInChildren<ParticleSystem>();
        LockToggle(true);
    }

    public void UnlockAndGetWeapon() {
        // The level rises even when no weapon is left. For example, with three weapons, level 2
        // becomes 3, nothing spawns, and the crate keeps its current state.
        GM_Backend.PlayerComp.CurrentPWeaponLv++;
        CurrentPlayerWeaponLevel = GM_Backend.PlayerComp.CurrentPWeaponLv;
        if(CurrentPlayerWeaponLevel < GM_Backend.SResource.Weapons.Length) {
            WeaponReward = GM_Backend.SResource.Weapons[CurrentPlayerWeaponLevel];
            LockToggle(false);
            _CurrentSpawnedWeap = Instantiate(WeaponReward, WeaponPosition);
            // Resetting the local pose puts the weapon exactly on WeaponPosition at unit scale,
            // whatever pose the prefab was saved with.
            _CurrentSpawnedWeap.transform.localPosition = Vector3.zero;
            _CurrentSpawnedWeap.transform.localScale = Vector3.one;
            _CurrentSpawnedWeap.transform.localRotation = Quaternion.Euler(0, 0, 0);
        }
    }

    public void LockToggle(bool locked) {
        foreach (Light l in _Lights) {
            l.color = locked ? LockColor : UnlockedColor;
        }
        if (locked) {
            _Particle.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            if(_CurrentSpawnedWeap != null) {
                Destroy(_CurrentSpawnedWeap);
            }
        }
        else {
            _Particle.Play();
        }
    }

    // Update is called once per frame
    void Update() {

    }
}
