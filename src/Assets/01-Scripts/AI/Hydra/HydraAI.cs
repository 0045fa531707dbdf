/*
 * Drives a hydra enemy that shoots a projectile with each attack, wanders in short random hops
 * between chase steps, and lunges at fixed intervals even when out of range. BasicPattern advances
 * TotalTick once per GlobalTick wait or per attack. The counter's value modulo 50, 20 and 200
 * schedules idle sounds, surprise attacks, wander hops and the counter's wrap.
 */
using ZallaRex.Utility;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class HydraAI : ZombieAI
{
    public GameObject Projectile;

    /// <summary>
    /// This method is not an iterator, so the projectile spawns the moment it is called, and the
    /// base attack's enumerator is handed back for the caller to run. Targets within one unit get
    /// no projectile.
    /// </summary>
    public override IEnumerator BasicAttack(uint Ticks = 1)
    {
        if (TrackTargDist > 1f)
        {
            GameObject Temp = Instantiate(Projectile, transform.position + (Vector3.up * 0.25f) + (transform.forward * 2.5f), transform.rotation);
            HydraProjectile HP = Temp.GetComponent<HydraProjectile>();
            // Fire strength scales with distance: 8 units gives 800.
            HP.Fire(TrackTargDist * 100f);
        }

        return base.BasicAttack(Ticks);
    }

    public override IEnumerator BasicPattern()
    {
        yield return StartCoroutine(WaitPComp());
        bool RunTrigger = false;

        int TotalTick = 0;

        while (true)
        {
            // Full 3D distance, height included.
            TrackTargDist = Vector3.Distance(PlayerObj.transform.position, transform.position);

            //Attack
            if (TrackTargDist <= AttackStartDist)
            {
                if (AC_Attack.Length > 0)
                    CAudio.PlayOneShot(AC_Attack[Random.Range(0, AC_Attack.Length)]);

                RunTrigger = false;
                yield return StartCoroutine(BasicAttack(4));
                TotalTick++;
            }

            //Approach
            else
            {
                CAnim.SetBool("isMoving", true);

                // The idle sound plays on each multiple of 50, including 0. At 50 the surprise
                // attack below also fires in the same pass, after which TotalTick is 51.
                if (TotalTick % 50 == 0)
                    CAudio.PlayOneShot(AC_Idle.SelectRandom());

                // At 200 the counter resets to 0, so the surprise attack is skipped that pass,
                // because it needs TotalTick above 0.
                if (TotalTick >= 200) 
                    TotalTick = 0;

                //Jump scare
                if (TotalTick % 50 == 0 && TotalTick > 0)
                {
                    if (AC_Attack.Length > 0)
                        CAudio.PlayOneShot(AC_Attack[Random.Range(0, AC_Attack.Length)]);

                    RunTrigger = false;
                    yield return StartCoroutine(BasicAttack(4));
                    TotalTick++;
                }

                //Otherwise
                else
                {
                    if (NAgent.enabled)
                    {
                        // Every 20 ticks, if no hop is in progress, picks a point one unit ahead,
                        // nudged up to 0.25 sideways along the cross of forward and up, and
                        // snapped to the navmesh.
                        if (TotalTick % 20 == 0 && !RandomMove)
                        {
                            NavMesh.SamplePosition(transform.position + transform.forward + Vector3.Cross(transform.forward, transform.up) * Random.Range(-0.25f, 0.25f), out NavMeshHit RandomLocation, 50, 1);

                            RandomMove = true;
                            RandomMovePos = RandomLocation.position;
                            NAgent.SetDestination(CastPosition(RandomMovePos));
                        }
                        
                        if (RandomMove)
                        {
                            // Within 0.5 units the hop ends and the chase resumes. With no path,
                            // the hop target is requested again.
                            if (Vector3.Distance(RandomMovePos, transform.position) < 0.5f)
                            {
                                RandomMove = false;
                                NAgent.SetDestination(PlayerObj.transform.position);
                            }
                            else if (!NAgent.hasPath)
                            {
                                NAgent.SetDestination(RandomMovePos);
                            }
                        }

                        // A stuck agent drops back to chasing the player even in the middle of a
                        // hop.
                        if (!RandomMove || IsStuck())
                        {
                            NAgent.SetDestination(PlayerObj.transform.position);
                        }
                    }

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
                    yield return new WaitForSeconds(GlobalTick);
                    TotalTick++;
                }
            }
        }
    }
}
