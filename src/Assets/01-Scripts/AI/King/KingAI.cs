/*
 * Drives a boss enemy that chases the player, throws rocks from range, shakes the camera with
 * nearby footsteps, and enrages after taking enough damage. Rage starts on. A landed hit in
 * AttackApply calms it, and damage past 300 in total restarts it. While raged, BasicPattern forces
 * running. BasicPattern counts ticks per GlobalTick wait, checking for a throw every 50 ticks and
 * playing idle audio every 20.
 */
using ZallaRex.Utility;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class KingAI : ZombieAI
{
    public AudioClip[] AC_Raged;

    public AudioSource FoleyAC;
    public AudioSource FootAC;

    public ParticleSystem FootParticle;
    public GameObject Rock;
    public Transform ThrowHand;

    bool Raged = true;
    int RageMeter = 0;

    public override void PlayClip(string name)
    {
        // Looks up a custom clip by exact name and plays it on the foley source rather than on
        // CAudio.
        var clips = System.Array.Find(AC_Custom, n => n.name == name);
        FoleyAC.PlayOneShot(clips);
    }

    public override void FootStep()
    {
        var Arr = AC_Foot.SelectRandom();
        FootAC.clip = Arr;
        FootAC.Play();

        // Within 20 units the effect falls off linearly. At 5 units val is 0.75, giving a kick of
        // 0.375 and a shake of about 1.31.
        if (TrackTargDist < 20)
        {
            var val = 1-(TrackTargDist/20);
            PlayerCameraControl.Instance.Kick(Vector3.right, val * 0.5f);
            PlayerCameraControl.Instance.Shake(val * 1.75f);
        }
    }

    public override bool AttackApply(int Damage)
    {
        var val = base.AttackApply(Damage);

        if (val)
        {
            // Knockback points along the king's facing, tilted up by GlobalTick and normalized.
            // Landing a hit also calms the rage.
            var forward = transform.forward + Vector3.up * GlobalTick;
            forward.Normalize();

            PlayerObj.KnockBack(forward, 0.5f);
            Raged = false;
        }

        return val;
    }

    public override IEnumerator KnockBack(float StaggerDuration = 0.5F, float KnockBack = 0.1F)
    {
        // Empty, so incoming knockback never staggers or moves the king.
        yield break;
    }

    public override void DamageHP(int value, Vector3 HitPosition, Vector3 Normal, string Joint = "", float HitForceMult = 1)
    {
        base.DamageHP(value, HitPosition, Normal, Joint, HitForceMult);

        // RageMeter is never reset here, so once it passes 300, any hit taken after a calming
        // attack enrages the king again.
        RageMeter += value;

        if (RageMeter > 300 && !Raged)
        {
            Raged = true;
            CAudio.PlayOneShot(AC_Raged.SelectRandom());
        }
    }

    public override IEnumerator BasicPattern()
    {
        yield return StartCoroutine(WaitPComp());
        bool RunTrigger = false;

        int tick = 0;

        while (true)
        {
            TrackTargDist = Vector3.Distance(PlayerObj.transform.position, transform.position);

            if (tick % 50 == 0)
            {
                // Advanced here so the throw check can't repeat while the attack branch keeps
                // running, since that branch doesn't advance tick.
                tick++;
                var dir = PlayerObj.transform.position - transform.position;
                dir.Normalize();

                var ang = Vector3.Angle(dir, PlayerObj.transform.forward);
                Debug.Log(ang);

                // Throws only when farther than 10 units and when a ray along the king's own
                // facing, as long as the player's distance, hits nothing on Default or Ground.
                if (ang < 180 && TrackTargDist > 10)
                {
                    FootParticle.Stop(false, ParticleSystemStopBehavior.StopEmitting);

                    Ray Chk = new Ray(transform.position + Vector3.up * 0.5f, transform.forward);
                    LayerMask mask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ground");

                    if(!Physics.Raycast(Chk, TrackTargDist, mask))
                    {
                        NAgent.isStopped = true;
                        CAnim.SetBool("isMoving", false);
                        CAnim.SetBool("isRunning", false);

                        CAnim.SetTrigger("ThrowRock");

                        // The rock rides the hand during a 1.25-second wind-up while the king
                        // turns to face the player. It is then detached and placed 5 units ahead
                        // and 3 units up.
                        var _rock = Instantiate(Rock, ThrowHand);
                        _rock.transform.localPosition = Vector3.zero;

                        var _rock_comp = _rock.GetComponent<KingProjectile>();

                        float t = 1.25f;
                        while (t > 0)
                        {
                            transform.LookAt(PlayerObj.transform, Vector3.up);
                            t -= Time.deltaTime;
                            yield return new WaitForEndOfFrame();
                        }
                        
                        _rock.transform.parent = null;
                        _rock.transform.forward = transform.forward;
                        _rock.transform.position = transform.position + transform.forward * 5 + Vector3.up * 3;

                        // Distance is measured again after the wind-up. Throw strength is 0.75 per
                        // unit, so 20 units gives 15.
                        TrackTargDist = Vector3.Distance(PlayerObj.transform.position, transform.position);
                        _rock_comp.Fire(TrackTargDist * 0.75f);
                        NAgent.isStopped = false;
                    }
                }
            }


            //Attack
            if (TrackTargDist <= AttackStartDist)
            {
                FootParticle.Stop(false, ParticleSystemStopBehavior.StopEmitting);

                CAudio.PlayOneShot(AC_Attack.SelectRandom());

                RunTrigger = false;
                yield return StartCoroutine(BasicAttack(4));
            }

            //Approach
            else
            {
                if(!CAnim.GetBool("isMoving"))
                {
                    CAnim.SetBool("isMoving", true);
                }

                // Foot particles are stopped for attacks and throws, and they restart once the
                // king is approaching again.
                if(FootParticle.isStopped)
                {
                    FootParticle.Play();
                }

                if (tick % 20 == 0)
                {
                    // Assigns the idle clip to CAudio and plays it, replacing whatever CAudio was
                    // playing.
                    CAudio.clip = AC_Idle.SelectRandom();
                    CAudio.Play();
                }

                // Wraps only once tick passes 200, so 201 goes to 0.
                if (tick > 200)
                    tick = 0;

                if (NAgent.enabled)
                {
                    NAgent.SetDestination(PlayerObj.transform.position);
                }

                // Rage forces running and also sets the latch, so calming the king later doesn't
                // drop it back to walking until its next attack clears RunTrigger.
                if (RunTrigger || Raged)
                {
                    if(!RunTrigger)
                    {
                        RunTrigger = true;
                    }
                    CAnim.SetBool("isRunning", true);
                    NAgent.speed = RunSpeed;
                }
                else
                {
                    CAnim.SetBool("isRunning", false);
                    NAgent.speed = WalkSpeed;

                    if (TrackTargDist > Detection_RunStart)
                    {
                        RunTrigger = true;
                    }
                }

                yield return new WaitForSeconds(GlobalTick);
                tick++;
            }
        }
    }
}
