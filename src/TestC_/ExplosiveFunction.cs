/*
 * Drives a thrown explosive. In timed mode it detonates after Timer seconds. In collision mode it
 * detonates on enemy joint triggers or on any non-player contact. In either mode it also detonates
 * once it moves farther than MaxDist from where it started. Explode shakes the camera by player
 * distance, projects a scorch decal, and plays the effect and sound. It then damages or pushes
 * everything within MaxRange on the enemy, joint and player layers. Triggered lets Explode run
 * once. TriggerPulse then flashes the light for about 0.1 s, detaches the particle effect and
 * destroys the explosive.
 */
using UnityEngine;
using System.Collections;
using System;
using ch.sycoforge.Decal;
using UnityEngine.AI;
public class ExplosiveFunction : MonoBehaviour {
    public int Damage;
    public float MaxRange;
    public float EffectiveRange;
    public float MaxDist;
    public float Kick;
    public Collider TriggerCollider;
    public AudioClip ExplosionSound;

    public Light ExplosiveLight;
    Vector3 InitialPosition;
    public ParticleSystem ExplosionEffect;


    [HideInInspector]
    public bool Triggered = false;

    void Start() {
        // The start position is the reference point for the MaxDist check in Update.
        InitialPosition = transform.position;
        if (TriggerCond == TriggerCondition.Timed) {
            StartCoroutine(TimedExplosion());
        }
    }
    IEnumerator TimedExplosion() {
        yield return new WaitForSeconds(Timer);
        // Zero vectors tell Explode to use the explosive's own position and an upward normal.
        Explode(Vector3.zero, Vector3.zero);
    }

    public enum TriggerCondition {
        Timed,
        Collision
    }

    public TriggerCondition TriggerCond = TriggerCondition.Collision;
    public float Timer = 3;

    void Update() {
        // This range cap applies in both trigger modes; it is checked every frame, but Explode
        // returns at once after the first detonation.
        if (Vector3.Distance(InitialPosition, transform.position) > MaxDist) {
            Explode(Vector3.zero, Vector3.zero);
        }
    }

    private void OnTriggerEnter(Collider other) {
        if(Triggered == true) {
            return;
        }
        // Only enemy-tagged colliders on the Joints layer start a collision-mode detonation; the
        // normal points from the explosive toward the nearest point on that collider.
        if(other.gameObject.layer == LayerMask.NameToLayer("Joints") && other.gameObject.tag == "Enemy" && TriggerCond != TriggerCondition.Timed) {
            Debug.Log("Trigger Explosion");
            Vector3 contact = other.ClosestPoint(transform.position);
            Vector3 normal = contact - transform.position;
            normal.Normalize();
            Explode(normal, contact);
        }
    }

    private void OnCollisionEnter(Collision collision) {
        

        // Any contact with a non-player object, including the ground, detonates a collision-mode
        // explosive; the first contact supplies the normal and point.
        if(collision.gameObject.tag != "Player" && TriggerCond != TriggerCondition.Timed) {
            Vector3 normal = collision.GetContact(0).normal;
            Vector3 contact = collision.GetContact(0).point;

            Explode(normal, contact);
        }
    }

    public void Trigger(Collider Other) {

    }
    

    IEnumerator TriggerPulse() {
        // This local Timer shadows the fuse-length field, so the field keeps its value.
        float Timer = 0;
        ExplosiveLight.enabled = true;
        while (Timer < 0.1f) {
            yield return new WaitForEndOfFrame();
            Timer += Time.deltaTime;
            // Each frame removes 5% of the remaining range, so the light shrinks geometrically
            // rather than reaching zero.
            ExplosiveLight.range = Mathf.Lerp(ExplosiveLight.range, 0, 0.05f);
        }
        ExplosiveLight.enabled = false;
        Triggered = false;

        // Unparenting keeps the explosion particles alive when this object is destroyed on the
        // next line.
        ExplosionEffect.transform.parent = null;
        Destroy(gameObject);
    }

    void Explode(Vector3 ColVec, Vector3 ContactPoint) {
        if (Triggered) {
            return;
        }
        Action<Vector3,Vector3> LayDecal = (normal, point) => {
            // The lambda ignores its point argument and projects at the explosive's own position,
            // oriented by the given normal.
            ch.sycoforge.Decal.EasyDecal.Project(GM_Backend.SResource.GetDecal("ScorchDecal"), transform.position, normal);
        };
        Vector3 SpawnPosition = ContactPoint == Vector3.zero ? transform.position : ContactPoint;
        Vector3 CollisionVec = ColVec == Vector3.zero ? Vector3.up : ColVec;



        float Distance = Vector3.Distance(GM_Backend.PlayerObject.transform.position, transform.position);
        // Shake has two parts: 0.2 within five times MaxRange, plus up to 0.8 that falls linearly
        // to zero at MaxRange. For example, MaxRange 10 with the player at 5 gives 0.2 + 0.5 * 0.8
        // = 0.6, or 9 after the times-15 scale.
        float ShakeVal = (Distance > MaxRange * 5 ? 0 : 0.2f) + (Distance > MaxRange ? 0 : (1 - Distance / MaxRange) * 0.8f);
        PlayerCameraControl.Instance.Shake(ShakeVal * 15);
        LayDecal(CollisionVec, SpawnPosition);


        // Assumes a Rigidbody is attached; zeroing its velocity holds the explosive in place
        // during the pulse before it is destroyed.
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        ExplosionEffect.gameObject.SetActive(true);
        ExplosionEffect.Play();
        if (ExplosionSound != null) {
            AudioSource.PlayClipAtPoint(ExplosionSound, transform.position);
        }

        // Set before the damage loop, so Update, the trigger handler and any later Explode call
        // all return early from here on.
        Triggered = true;
        // The mask joins three named layers, and each collider is then sorted by tag; colliders
        // whose tag matches none of the branches are left untouched.
        Collider[] colliders = Physics.OverlapSphere(transform.position, MaxRange, 1 << LayerMask.NameToLayer("EnemyLayer") | 1 << LayerMask.NameToLayer("Joints") | 1 << LayerMask.NameToLayer("PlayerLayer"));
        bool AddForce = false;
        foreach (Collider col in colliders) {
            AddForce = false;
            // Distance is measured to the collider's transform position, not to its nearest
            // surface point.
            float Dist = Vector3.Distance(transform.position, col.transform.position);
            if (col.tag == "Enemy") {
                float Multiplier = 1f;
                // Damage is full up to EffectiveRange, then half the remaining fraction to
                // MaxRange, clamped at zero. For example, Damage 100, EffectiveRange 4, MaxRange
                // 10 and Dist 6 give (1 - 0.6) * 0.5 = 0.2, which is 20 damage.
                if (Dist > EffectiveRange) {
                    Multiplier = (1 - (Dist / MaxRange)) * .5f;
                }
                if (Multiplier < 0) {
                    Multiplier = 0;
                }
                // The int cast truncates, so 19.9 becomes 19.
                int FinalDamage = (int)(Multiplier * Damage);

                ZombieAI zBehavior = col.GetComponent<ZombieAI>();
                if (zBehavior != null) {
                    Vector3 Force = col.ClosestPoint(transform.position) - transform.position;
                    Force.Normalize();
                    float Multiply = 1 - (Dist / MaxRange);
                    // The agent is only moved while it is enabled; the push is 1 - Dist/MaxRange
                    // units away from the blast.
                    if (zBehavior.GetComponent<NavMeshAgent>().enabled) {
                        zBehavior.GetComponent<NavMeshAgent>().Move(Force * Multiply);
                    }
                    zBehavior.ExplosionDamage(FinalDamage, transform.position, col.ClosestPoint(transform.position) + Vector3.up * 0.15f, Kick);
                }
                else {
                    // Enemy-tagged colliders without a ZombieAI get a physics explosion force
                    // instead.
                    AddForce = true;
                }
            }
            else if (col.tag == "Shootable") {
                AddForce = true;
            }
            else if (col.tag == "Player") {
                DJunglePlayer player = GM_Backend.PlayerComp;
                float Multiplier = 1f;
                if (Dist > EffectiveRange) {
                    Multiplier = (1 - (Dist / MaxRange)) * .5f;
                }
                if (Multiplier < 0) {
                    Multiplier = 0;
                }
                // The player takes a quarter of the enemy falloff. With the numbers above, that is
                // 0.2 * 0.25 = 0.05, giving 5 damage and a knockback of length 0.1.
                Multiplier *= 0.25f;
                int FinalDamage = (int)(Multiplier * Damage);
                player.DamageHP(FinalDamage);
                Vector3 dir = col.ClosestPoint(transform.position) - transform.position;
                dir.Normalize();
                player.KnockBack(dir * Multiplier * 2f, 0.5f);
            }
            if (AddForce) {
                Rigidbody rb;
                if((rb = col.attachedRigidbody) != null) {
                    // The explosion force has a strength of 300 times Kick, centred on the
                    // explosive, and falls off over MaxRange.
                    rb.AddExplosionForce(300 * Kick, transform.position, MaxRange);
                }
            }
        }


        // Destruction is left to the pulse coroutine, so the light can flash first.
        StartCoroutine(TriggerPulse());
    }
}
