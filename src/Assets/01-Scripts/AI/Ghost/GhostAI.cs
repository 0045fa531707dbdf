/*
 * Runs a ghost enemy that stays faint while it stalks the player, turns opaque to strike, and then
 * flees to a random nearby point before stalking again. Start gives the ghost its own copy of its
 * material, so the fades in CloakToggle change only this ghost. BasicPattern calls VCloakToggle
 * whenever the visibility it wants differs from CurrentlyCloaked, and that flag flips only when a
 * fade finishes.
 */
using ZallaRex.Utility;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class GhostAI : ZombieAI
{
    #region ___CLOAKING___
    /// <summary>
    /// Fade lengths in ticks. CloakToggle multiplies them by GlobalTick to get seconds.
    /// </summary>
    public uint CloakTick = 10;
    public uint DecloakTick = 5;
    public uint DeathDecloakTick = 25;

    Material GhostMat, GhostMatInstance;
    SkinnedMeshRenderer[] Renderers;

    /// <summary>
    /// Set only when a fade completes, so during a fade it still holds the previous state.
    /// </summary>
    bool CurrentlyCloaked = true;

    Coroutine CloakRoutine;
    #endregion

    #region ___RUNNING___
    /// <summary>
    /// While set, BasicPattern ignores the player and steers to RunAwayLocation until it is within
    /// one unit of it.
    /// </summary>
    bool RunningAway;
    Vector3 RunAwayLocation;
    #endregion

    public override void Start()
    {
        Renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        
        // Copies the first renderer's material and shares that copy across every child renderer,
        // so color and mode changes affect this ghost and no other object that uses the original.
        GhostMat = GetComponentInChildren<SkinnedMeshRenderer>().material;
        GhostMatInstance = new Material(GhostMat);

        foreach (SkinnedMeshRenderer skinnedMeshRenderer in Renderers)
            skinnedMeshRenderer.material = GhostMatInstance;

        base.Start();
    }

    public override void Death(bool DestroyObject = false)
    {
        // Only a body left in the scene gets the slow DeathDecloakTick fade back to full opacity.
        if (!DestroyObject)
            VCloakToggle(false, DeathDecloakTick);

        base.Death(DestroyObject);
    }

    public override void DamageHP(int value, Vector3 HitPosition, Vector3 Normal, string Joint = "", float HitForceMult = 1)
    {
        base.DamageHP(value, HitPosition, Normal, Joint, HitForceMult);
    }

    public override IEnumerator BasicPattern()
    {
        yield return StartCoroutine(WaitPComp());

        bool RunTrigger = false;

        while (true)
        {
            if (RunningAway)
            {
                if (!CurrentlyCloaked)
                    VCloakToggle(true, CloakTick);

                float Dist = Vector3.Distance(RunAwayLocation, transform.position);
                NAgent.SetDestination(RunAwayLocation);

                if (Dist < 1f)
                    RunningAway = false;

                yield return new WaitForEndOfFrame();
            }
            else
            {
                // Both points are flattened to y = 0, so height differences don't count toward the
                // attack range.
                Vector3 Targ1 = new Vector3(PlayerObj.transform.position.x, 0, PlayerObj.transform.position.z);
                Vector3 Targ2 = new Vector3(transform.position.x, 0, transform.position.z);

                TrackTargDist = Vector3.Distance(Targ1, Targ2);

                //Attack
                if (TrackTargDist <= AttackStartDist)
                {
                    if (!isAttackLocked())
                    {
                        if (CurrentlyCloaked)
                            VCloakToggle(false, DecloakTick);

                        if (AC_Attack.Length > 0)
                            CAudio.PlayOneShot(AC_Attack[Random.Range(0, AC_Attack.Length)]);

                        RunTrigger = false;
                        yield return StartCoroutine(BasicAttack());

                        // After the swing, the ghost switches to running and picks a flee point
                        // offset along world Z and X by -15 to 14 units. Integer Random.Range
                        // excludes 15. The point is snapped to the navmesh within 50 units on area
                        // mask 1.
                        RunningAway = true;
                        CAnim.SetBool("isRunning", true);
                        NAgent.speed = RunSpeed;
                        NavMesh.SamplePosition(transform.position + Random.Range(-15, 15) * Vector3.forward + Random.Range(-15, 15) * Vector3.left, out NavMeshHit RandomLocation, 50, 1);
                        RunAwayLocation = RandomLocation.position;
                    }
                }

                //Approach
                else
                {
                    if (!CurrentlyCloaked)
                        VCloakToggle(true, CloakTick);

                    CAnim.SetBool("isMoving", true);

                    if (NAgent.enabled && !RunningAway)
                        NAgent.SetDestination(PlayerObj.transform.position);

                    // RunTrigger latches. Once the player gets past Detection_RunStart, the ghost
                    // runs until its next attack clears it.
                    if (RunTrigger)
                    {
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

                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    #region ___CLOAK_TOGGLE___
    /// <summary>
    /// If a routine is stored, it is stopped. If none is stored, a request for the state already
    /// reached is ignored.
    /// </summary>
    public void VCloakToggle(bool Cloak, uint Ticks)
    {
        if (CloakRoutine != null)
            StopCoroutine(CloakRoutine);
        else if (CurrentlyCloaked == Cloak)
            return;

        StartCoroutine(CloakToggle(Cloak, Ticks));
    }

    public IEnumerator CloakToggle(bool Cloak, uint Ticks)
    {
        // Starts from whatever color is on the material, so a fade can pick up from a
        // half-finished one.
        Color Origin = GhostMatInstance.GetColor("_Color");
        Color TargetColor = Color.white;

        if (Cloak)
        {
            TargetColor.a = 0.2f;

            // These _ZWrite and _Mode values follow the Standard shader's transparent (3) and
            // opaque (0) rendering modes.
            GhostMatInstance.SetInt("_ZWrite", 0);
            GhostMatInstance.SetFloat("_Mode", 3);
        }
        else
        {
            TargetColor.a = 1;

            GhostMatInstance.SetInt("_ZWrite", 1);
            GhostMatInstance.SetFloat("_Mode", 0);
        }

        // Example: with Ticks = 10 and a GlobalTick of 0.1, the fade lasts 1 second. With Ticks =
        // 0 the loop never runs and only the state flag changes.
        float TicksInSecs = GlobalTick * Ticks;

        for (float Timer = 0; Timer < TicksInSecs; Timer += Time.deltaTime)
        {
            // Timer / TicksInSecs stays below 1, so the last color set is just short of
            // TargetColor.
            Color Final = Color.Lerp(Origin, TargetColor, Timer / TicksInSecs);
            GhostMatInstance.SetColor("_Color", Final);

            yield return new WaitForEndOfFrame();
        }

        CurrentlyCloaked = Cloak;
    }
    #endregion
}
