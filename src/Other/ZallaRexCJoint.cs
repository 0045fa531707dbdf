/*
 * Tracks health for one body part of a character and decides what a hit on it does. Hit takes
 * damage off the part and then chooses a path. While the owning CharacterBase lives, a scaled
 * share of the damage goes on to it. Once that character is dead, the hit instead pushes the
 * ragdoll and spawns blood. A part at zero health may be torn off. The removal is announced
 * through a static event that every instance hears, so any part jointed to the removed one drops
 * its joint and hides its linked renderers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZallaRex.Utility;

public class ZallaRexCJoint : MonoBehaviour
{
    /// <summary>
    /// Starts at 0 and is only filled by Recharge, so Destroyed reads true until Recharge has run.
    /// Hit keeps lowering it even after the owner is dead.
    /// </summary>
    [HideInInspector]
    public int JointCurrentHealth;

    public bool Destructable = true;
    public GameObject[] LinkedRenderer;
    public GameObject Gib;

    /// <summary>
    /// Scales the damage passed to the owner while it lives. For example, a Value of 40 with a
    /// multiplier of 1.5 sends 60 to CharacterBase.DamageHP.
    /// </summary>
    public float ParentDamageMult = 1f;
    public float JointMaxHealthMult = 1f;
    public string JointKey = "";

    [HideInInspector]
    public CharacterBase CBaseParent;
    private CharacterJoint ComponentJoint;

    private Rigidbody RBody;
    /// <summary>
    /// Counts blood effects spawned in the last 0.25 seconds. Each spawn adds one and ResetPLimit
    /// takes it back off later.
    /// </summary>
    private int LimitParticle = 0;

    public delegate void JointDestroyed(GameObject DestroyedJoint);
    /// <summary>
    /// Static, so one invocation list is shared by every joint in the scene.
    /// </summary>
    public static event JointDestroyed JDestroyed;

    public bool Destroyed { get { return JointCurrentHealth <= 0; } }

    // Use this for initialization
    void Start()
    {
        RBody = GetComponent<Rigidbody>();
        CBaseParent = GetComponentInParent<CharacterBase>();

        ComponentJoint = GetComponent<CharacterJoint>();
        // Subscribing lets this joint hear when any other joint is removed. OnDestroy
        // unsubscribes, and Destroy(this) in Hit triggers that.
        JDestroyed += ZallaRexCJoint_JDestroyed;
    }

    private void OnDestroy()
    {
        JDestroyed -= ZallaRexCJoint_JDestroyed;
        StopAllCoroutines();
    }

    public void Recharge()
    {
        // Scales from the owner's max HP, not its current HP. For example, _maxhp 200 with a
        // multiplier of 0.5 gives 100.
        JointCurrentHealth = (int)(CBaseParent._maxhp * JointMaxHealthMult);
    }

    private void ZallaRexCJoint_JDestroyed(GameObject DestroyedJoint)
    {
        if (ComponentJoint != null && ComponentJoint.connectedBody != null)
        {
            // Reacts only when the removed object is the body this joint is attached to.
            // Destroying the CharacterJoint lets this part fall free.
            if (ComponentJoint.connectedBody.gameObject == DestroyedJoint)
            {
                Destroy(ComponentJoint);

                foreach (GameObject g in LinkedRenderer)
                {
                    g.SetActive(false);
                }
            }
        }
    }

    IEnumerator ResetPLimit()
    {
        yield return new WaitForSeconds(0.25f);
        LimitParticle--;
    }

    public void Hit(Vector3 WorldPos, Vector3 Direction, int Value, float HitForceMult = 1)
    {
        JointCurrentHealth -= Value;

        if (CBaseParent.Dead)
        {
            // Allows at most two force-and-blood bursts per 0.25-second window, which caps effect
            // spam from rapid hits on a corpse.
            if (LimitParticle < 2)
            {
                if (RBody != null)
                {
                    RBody.AddForceAtPosition(Direction * HitForceMult * 500, WorldPos);
                }

                GameObject BloodFx = Instantiate(GM_Backend.SResource.BloodParticle);
                BloodFx.transform.position = WorldPos;
                BloodFx.transform.forward = Direction;

                AudioSource.PlayClipAtPoint(Util.SelectRandom<AudioClip>(GM_Backend.SResource.BulletImpact), transform.position);

                LimitParticle++;
                StartCoroutine(ResetPLimit());
            }
        }
        else
        {
            // Passes JointKey on so the owner knows which part was hit.
            CBaseParent.DamageHP((int)(Value * ParentDamageMult), WorldPos, Direction, JointKey, HitForceMult);
        }
        if (Destructable)
        {
            bool CheckerJoints = false;
            if (JointCurrentHealth <= 0)
            {
                // Pelvis is never removed. Body is removed only after the owner has died. Every
                // other part is removed as soon as its health reaches zero.
                if (JointKey != "Pelvis")
                {
                    if (JointKey == "Body")
                    {
                        CheckerJoints = CBaseParent.Dead;
                    }
                    else
                    {
                        CheckerJoints = true;
                    }
                }

                if (CheckerJoints)
                {
                    if (LinkedRenderer != null)
                    {
                        if (Gib != null)
                        {
                            Gib.SetActive(true);
                            Gib.transform.GetChild(0).GetComponent<UnityStandardAssets.Utility.ParticleSystemDestroyer>().enabled = true;
                            Gib.GetComponent<Rigidbody>().AddForceAtPosition(Direction * HitForceMult * 10, WorldPos);
                            Gib.transform.parent = null;
                        }

                        // Fires before this part's renderers are hidden, so attached parts detach
                        // in the same call.
                        JDestroyed(gameObject);
                        foreach (GameObject g in LinkedRenderer)
                        {
                            g.SetActive(false);
                        }
                    }
                    else
                    {
                        // Without linked renderers, the part is hidden by shrinking its own
                        // transform to zero.
                        transform.localScale = Vector3.zero;
                    }

                    // Only this component is destroyed, then the object is deactivated. Later hits
                    // on this part therefore stop being handled here.
                    Destroy(this);
                    gameObject.SetActive(false);
                }
            }
        }
    }

}
