/*
 * Implements a zombie that builds up rage and then runs and hits harder. Damage taken and each
 * calm walking tick both add to a rage counter, and passing 100 switches rage on. Rage also starts
 * when the player is farther away than Detection_RunStart. Turning rage on plays a sound, light
 * and particles, then runs a short coroutine that freezes movement while BasicPattern waits for it
 * to finish. A successful attack doubles damage while raged, knocks the player back and ends the
 * rage. After that the counter restarts at -100.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZallaRex.Utility;

public class BerserkerAI : ZombieAI
{
    private bool Rage;
    private bool AttackLock;

    /// <summary>
    /// RageToggle sets this to 100 when raging and -100 when calm. Because Start calls
    /// RageToggle(false), rage needs 200 points gathered before it triggers.
    /// </summary>
    private float RageCounter;

    public GameObject[] GO_NotRaged;
    public GameObject[] GO_Raged;
    public ParticleSystem PS_Raged;

    private Light __L_Rage;
    /// <summary>
    /// Fetched lazily from the particle system's GameObject on first use and then cached.
    /// </summary>
    private Light _L_Rage
    {
        get {
            if (__L_Rage == null)
            {
                __L_Rage = PS_Raged.GetComponent<Light>();
            }

            return __L_Rage;
        }
    }

    private Coroutine _CR_Raging;

    public override void Start()
    {
        base.Start();
        RageToggle(false);
    }

    public override void FootStep()
    {
        base.FootStep();

        if (TrackTargDist < 10)
        {
            // Scales with closeness inside 10 units. For example, a distance of 4 gives 0.6, so
            // the kick is 0.3 and the shake 0.45.
            float value = 1f - (TrackTargDist / 10);
            PlayerCameraControl.Instance.Kick(Vector3.right, value * 0.5f);
            PlayerCameraControl.Instance.Shake(value * 0.75f);
        }
    }

    public override void DamageHP(int value, Vector3 HitPosition, Vector3 Normal, string Joint = "", float HitForceMult = 1)
    {
        base.DamageHP(value, HitPosition, Normal, Joint, HitForceMult);
        // Every point of damage adds one rage point. RageAdd ignores it if this hit killed the
        // berserker.
        RageAdd(value);
    }

    public override void Death(bool DestroyObject = false)
    {
        RageToggle(false);
        base.Death(DestroyObject);
    }

    public IEnumerator CR_LockAttack()
    {
        yield return new WaitForSeconds(GlobalTick);
        AttackLock = false;
    }

    /// <summary>
    /// After the stagger, SuperArmor follows the rage state instead of always clearing.
    /// </summary>
    public override IEnumerator KnockBack(float StaggerDuration = 0.5f, float KnockBack = 0.1f)
    {
        CAnim.SetBool("isStunned", true);
        yield return new WaitForSeconds(StaggerDuration);
        CAnim.SetBool("isStunned", false);
        if (!Rage)
        {
            SuperArmor = false;
        }
        else
        {
            SuperArmor = true;
        }
    }

    /// <summary>
    /// Stops the agent and plays the rage animation. While _CR_Raging is non-null for 1.25 seconds,
    /// BasicPattern skips its logic.
    /// </summary>
    private IEnumerator CR_RageAnim()
    {
        CAnim.SetBool("isMoving", false);
        NAgent.ResetPath();
        NAgent.velocity = Vector3.zero;
        CAnim.SetTrigger("Rage");
        yield return new WaitForSeconds(1.25f);
        _CR_Raging = null;
    }

    public override bool AttackApply(int Damage)
    {
        if (AttackLock)
        {
            return false;
        }

        // Blocks a second application until CR_LockAttack clears the lock one GlobalTick later.
        AttackLock = true;
        bool Success = base.AttackApply(Damage * (Rage ? 2 : 1));

        if (Success)
        {
                // A landed hit ends the rage, which resets the counter to -100 and stops the
                // effects.
                RageToggle(false);
                Vector3 KickU = transform.forward + Vector3.up * GlobalTick;
                KickU.Normalize();
                PlayerObj.KnockBack(KickU, 0.5f);
        }

        StartCoroutine(CR_LockAttack());
        return Success;
    }

    private void RageToggle(bool Raged)
    {
        if (Raged)
        {
            // Effects and the freeze animation start only on a calm-to-raged change. A repeat call
            // while raged just resets the counter to 100.
            if (!Rage)
            {
                PlayClip("Berserker_Rage");
                _L_Rage.enabled = true;
                PS_Raged.Play();
                _CR_Raging = StartCoroutine(CR_RageAnim());
            }
        }
        if (!Raged)
        {
            PS_Raged.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            SuperArmor = false;
            _L_Rage.enabled = false;
        }

        Rage = Raged;
        // For example, calm at -100 with no damage taken, the 0.5 per tick from BasicPattern needs
        // 400 ticks, or 40 seconds, to pass 100.
        RageCounter = Raged ? 100 : -100;

        foreach (GameObject g in GO_NotRaged)
        {
            g.SetActive(!Rage);
        }
        foreach (GameObject g in GO_Raged)
        {
            g.SetActive(Rage);
        }
    }

    private void RageAdd(float RageV)
    {
        if (Dead)
        {
            return;
        }

        RageCounter += RageV;
        if (RageCounter > 100)
        {
            RageToggle(true);
        }
    }

    public override IEnumerator BasicPattern()
    {
        yield return StartCoroutine(WaitPComp());

        uint tick = 0;

        for (; ; )
        {
            // Polls once per tick while the rage animation runs, so the zombie stays still.
            if (_CR_Raging != null)
            {
                yield return new WaitForSeconds(GlobalTick);
                continue;
            }

            TrackTargDist = Vector3.Distance(PlayerObj.transform.position, transform.position);
            if (TrackTargDist <= AttackStartDist)
            {
                if (AC_Attack.Length > 0)
                {
                    CAudio.PlayOneShot(AC_Attack[Random.Range(0, AC_Attack.Length)]);
                }
                // Attacks take priority over movement, and `continue` skips the tick and rage
                // increments below.
                yield return StartCoroutine(BasicAttack(5));
                yield return new WaitForSeconds(GlobalTick);
                continue;
            }

            if (tick % 15 == 0)
            {
                CAudio.PlayOneShot(Util.SelectRandom<AudioClip>(AC_Idle));
            }
            // Keeps the tick counter small by wrapping it once it passes 10.
            tick = tick > 10 ? 0 : tick;

            if (NAgent.enabled)
            {
                CAnim.SetBool("isMoving", true);
                NAgent.SetDestination(PlayerObj.transform.position);

                if (Rage)
                {
                    CAnim.SetBool("isRunning", true);
                    NAgent.speed = RunSpeed;
                }
                else
                {
                    CAnim.SetBool("isRunning", false);
                    NAgent.speed = WalkSpeed;

                    // A distant player triggers rage at once, letting the zombie switch to
                    // RunSpeed on the next tick.
                    if (TrackTargDist > Detection_RunStart)
                    {
                        RageToggle(true);
                    }
                }
            }

            tick++;

            // Slow passive build-up applies only while calm, and only on ticks that reach this
            // point, meaning not during rage animation or attacks.
            if (!Rage)
            {
                RageAdd(0.5f);
            }

            yield return new WaitForSeconds(GlobalTick);
        }
    }

}
