/*
 * Exposes a public method that forwards a grenade spawn to the player's DJunglePlayer.
 */
using UnityEngine;

public class DSpawnGrenade : MonoBehaviour
{

    public void SpawnGrenade() {
        GM_Backend.PlayerObject.GetComponent<DJunglePlayer>().SpawnGrenade();
    }
}
