/*
 * A bile projectile. Fire launches it along its facing with a slight upward tilt and makes its
 * collider solid. On its first collision it damages and poisons the player if the player was hit.
 * It then leaves its particle trail behind, spawns a splash effect and destroys itself.
 */
using UnityEngine;

public class HydraProjectile : MonoBehaviour {
    public ParticleSystem ParticleObject;
    public int Damage;
    Rigidbody RB;
    public float ForceMult = 10;
    public AudioClip BileHit;

    public GameObject BileHitObject;

    bool fired;

    // Use this for initialization
    void Start() {
      
    }
    public void Fire(float Force) {
        RB = GetComponent<Rigidbody>();
        ForceMult = Force;
        // Adding 0.15 up to the forward vector raises the launch slightly; the Force argument
        // overwrites the ForceMult field.
        RB.AddForce((transform.forward + Vector3.up*0.15f) * ForceMult);
        GetComponent<Collider>().isTrigger = false;
    }
    private void OnCollisionEnter(Collision collision) {
        if (collision.collider.tag == "Player") {
            GM_Backend.PlayerComp.DamageHP(Damage);
            GM_Backend.PlayerComp.AddBleed(50, 10, 1, "poison");
        }
        // Stopping emission without clearing, then unparenting, keeps particles already in the air
        // visible after the projectile is destroyed.
        ParticleObject.Stop(false, ParticleSystemStopBehavior.StopEmitting);
        ParticleObject.transform.parent = null;
        Instantiate(BileHitObject, transform.position, Quaternion.FromToRotation(transform.position, transform.position + collision.GetContact(0).normal));
        Destroy(ParticleObject, 3f);
        Destroy(gameObject);
    }

   
}
