/*
 * The base class for objects the player can use. Entering its trigger makes it the player's
 * CurrentInteraction and calls InteractivityToggle(true). Leaving the trigger clears it only if it
 * is still current. Every instance listens to the static DJunglePlayer.PInteract event and runs
 * Interact only when the event names that instance.
 */
using UnityEngine;
using ZallaRex.Events;
public class PInteractable : MonoBehaviour {
    DJunglePlayer Player;
    public virtual void Start() {
        // Subclasses that override Start must call base.Start, as DJungleItem does, or Player
        // stays null in the trigger handlers.
        Player = GM_Backend.PlayerObject.GetComponent<DJunglePlayer>();
    }

    private void Awake() {
        // Subscribing in Awake and unsubscribing in OnDestroy keeps the static event from calling
        // destroyed instances.
        DJunglePlayer.PInteract += Player_PInteract;
    }
    private void OnDestroy() {
        DJunglePlayer.PInteract -= Player_PInteract;
    }
    private void Player_PInteract(PInteractable InteractionObject) {
        if (InteractionObject == this) {
            Interact();
        }
    }
    public virtual void Interact() {

    }
    public virtual void InteractivityToggle(bool Toggle) {

    }
    private void OnTriggerEnter(Collider other) {
        if (other.tag != "Player") return;
        if (GM_Backend.PlayerObject == null) return;
        Player.CurrentInteraction = this;
        InteractivityToggle(true);
    }
    private void OnTriggerExit(Collider other) {
        if (other.tag != "Player") return;
        if (GM_Backend.PlayerObject == null) return;
        // This check avoids clearing a different interactable that became current while triggers
        // overlapped.
        if (Player.CurrentInteraction == this) {
            Player.CurrentInteraction = null;
        }
        InteractivityToggle(false);
    }
}
