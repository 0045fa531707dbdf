/*
 * A lobbed projectile. Fire turns it to face the player horizontally and adds forward and upward
 * force, both scaled by Force. After firing it counts every collision with a non-enemy object as a
 * bounce. It damages the player only on a contact faster than threshold_magnitute. It spawns
 * HitParticle and destroys itself on such a hit or on the fifth counted bounce.
 */
using UnityEngine;

public class KingProjectile : MonoBehaviour {

    public int Damage;
    public float forward_force = 250f, upward_force = 50f;
    public GameObject HitParticle;

    Rigidbody RB;
    bool fired;

    public float threshold_magnitute = 7.5f;

    int bouncecount;
    // Use this for initialization
    void Start() {

    }
    public void Fire(float Force) {
        transform.LookAt(GM_Backend.PlayerObject.transform);
        // Only the yaw is kept, so aiming at the player's pivot never pitches the throw; the
        // upward_force term supplies the arc.
        transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
        RB = GetComponent<Rigidbody>();
        RB.AddForce(transform.forward * Force * forward_force + Vector3.up * Force * upward_force);
        GetComponent<Collider>().isTrigger = false;
        fired = true;
    }
    private void OnCollisionEnter(Collision collision) {
        // Collisions before Fire and collisions with enemies are ignored and do not count as
        // bounces.
        if (!fired || collision.collider.tag == "Enemy") {
            return;
        }
        bool Hit = false;

        bouncecount++;

        Debug.Log(RB.velocity.magnitude);
        // A slow contact with the player, such as a roll, causes no damage and only counts as a
        // bounce.
        if (RB.velocity.magnitude > threshold_magnitute &&  collision.collider.tag == "Player") {
            GM_Backend.PlayerComp.DamageHP(Damage);
            Hit = true;
        }
        // The non-short-circuit | evaluates both sides; bouncecount > 4 ends the projectile on its
        // fifth counted collision.
        if(bouncecount > 4 | Hit) {
            Instantiate(HitParticle, transform.position, Quaternion.Euler(0, 0, 0));
            Destroy(gameObject);
        }

    }
}
