/*
 * A weapon pickup: interacting hands Reward to the player's DJunglePlayer with 0, sets
 * ESpawner.Skip and destroys the pickup, and its child light shows while the player is in reach.
 */
using UnityEngine;

public class DJungleItem : PInteractable {
    public GameObject Reward;
    Light IndicationLight;
    public override void Start() {
        base.Start();
        IndicationLight = GetComponentInChildren<Light>();
        IndicationLight.enabled = false;
    }

    public override void Interact() {
        GM_Backend.PlayerObject.GetComponent<DJunglePlayer>().AddWeapon(Reward, 0);
        ESpawner.Skip = true;
        Destroy(gameObject);
    }

    public override void InteractivityToggle(bool Toggle) {
        IndicationLight.enabled = Toggle;
    }
}
