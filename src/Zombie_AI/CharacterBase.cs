/*
 * Provides the shared base for game characters: health, death, audio, blood decals and timed
 * damage or heal effects. Start must run first, because it fills HP, caches components and creates
 * the effect list. Damage and healing change CurrentHP and report through static events that are
 * shared by all characters. The first drop to zero or below goes through Death, which marks the
 * character dead exactly once. Timed effects run as coroutines that call DamageHP or HealHP every
 * few ticks of GlobalTick. Trigger callbacks keep a list of nearby non-enemy objects that the
 * decal code projects blood onto.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ch.sycoforge.Decal;
using ZallaRex.Utility;
using UnityEngine.AI;

[RequireComponent(typeof(AudioSource))]
public class CharacterBase : MonoBehaviour
{
    /// <summary>
    /// One tick lasts 0.1 seconds. Coroutine waits and effect or despawn durations are all counted
    /// in these ticks.
    /// </summary>
    [HideInInspector]
    public const float GlobalTick = 0.1f;
    [HideInInspector]
    public float CharacterHeight;
    [HideInInspector]
    public float CharacterRadius;

    public AudioClip[] AC_Idle;
    public AudioClip[] AC_Attack;
    public AudioClip[] AC_Pain;
    public AudioClip[] AC_Death;
    public AudioClip[] AC_Custom;
    public AudioClip[] AC_Foot;

    public int _maxhp;

    [HideInInspector]
    public int CurrentHP;
    [HideInInspector]
    public bool Dead;
    [HideInInspector]
    protected Rigidbody RBody;
    [HideInInspector]
    protected AudioSource CAudio;
    [HideInInspector]
    protected NavMeshAgent NAgent;
    [HideInInspector]
    protected Animator CAnim;
    /// <summary>
    /// Filled by the trigger callbacks with objects inside this character's trigger collider whose
    /// tag is not "Enemy".
    /// </summary>
    protected List<GameObject> SurroundingObjects;
    protected List<string> effects_list;

    public delegate void EvHPChange(object Target, bool Damage = true);
    public delegate void EvSpawn(object Target);
    public delegate void EvDeath(object Target, bool ObjectDestroyed = false);
    public delegate void EvDespawn(object Target);
    public delegate void AddEffect(object Target);
    public delegate void RemoveEffect(object Target);

    public static event EvSpawn SpawnEv;
    public static event EvDeath DeathEv;
    public static event EvHPChange HPEv;
    public static event AddEffect EffectAdded;
    public static event RemoveEffect EffectRemoved;

    private bool HitSound;

    #region Animation Related

    public virtual void FootStep()
    {
        CAudio.PlayOneShot(Util.SelectRandom<AudioClip>(AC_Foot));
    }

    public virtual void PlayClip(string name)
    {
        // Picks the custom clip by asset name and plays it on the main AudioSource, replacing any
        // clip set before.
        AudioClip c = Array.Find<AudioClip>(AC_Custom, n=> {
            return n.name == name;
        });

        CAudio.clip = c;
        CAudio.Play();
    }

    #endregion

    #region Decal Related

    public void CDecalProj(Vector3 direction, GameObject decal)
    {
        // Jitters the origin by up to 0.25 units per axis and picks a random roll from 0 to 360
        // degrees, so repeated splats vary.
        EasyDecal.Project(decal, transform.position + new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f),
                                                                UnityEngine.Random.Range(-0.25f, 0.25f),
                                                                UnityEngine.Random.Range(-0.25f, 0.25f)),
                                                                direction,
                                                                UnityEngine.Random.Range(0.0f, 360.0f));
    }

    public void CDecalProjAll(GameObject decal)
    {
        // A null decal is only logged, and projection still goes ahead.
        if (decal == null)
        {
            Debug.Log("Warning : Decal Is Null");
        }

        int i = 0;
        foreach (GameObject g in SurroundingObjects)
        {
            if (g != null)
            {
                Collider comp = g.GetComponent<Collider>();
                Vector3 ClosestPoint = Vector3.down;

                // For ordinary colliders, the projection direction points from the character's
                // center to the nearest point on that collider.
                if (comp.GetType() != typeof(TerrainCollider))
                {
                    ClosestPoint = g.GetComponent<Collider>().ClosestPoint(transform.position)
                                           - transform.position;
                    CDecalProj(ClosestPoint, decal);
                }
                else
                {
                    RaycastHit hitinfo;
                    // For terrain, the direction stays Vector3.down. Projection happens only if a
                    // Ground-layer surface lies within 10 units below.
                    if (Physics.Raycast(new Ray(transform.position, Vector3.down), out hitinfo, 10.0f, 1 << LayerMask.NameToLayer("Ground")))
                    {
                        CDecalProj(ClosestPoint, decal);
                    }
                }

                i++;
                // The counter rises only for non-null entries, so at most three objects get a
                // decal per call.
                if (i > 2)
                {
                    return;
                }

            }
        }
    }

    #endregion

    #region Damage

    /// <summary>
    /// The plain overload used by bleed effects: it plays no pain sound and calls parameterless
    /// Death. Once Dead is true, further damage takes the else branch, still lowering CurrentHP and
    /// raising HPEv.
    /// </summary>
    public virtual void DamageHP(int value)
    {
        CurrentHP -= value;
        if (CurrentHP <= 0 && !Dead)
        {
            Death();
        }
        else
        {
            if (HPEv != null)
            {
                HPEv(this);
            }

            HitSound = false;
        }
    }

    /// <summary>
    /// The hit-located overload plays a pain clip on non-lethal hits and sends lethal ones to the
    /// positional Death overload, which subclasses can override to use the hit data.
    /// </summary>
    public virtual void DamageHP(int value, Vector3 HitPosition, Vector3 Normal, string Joint = "", float HitForceMult = 1)
    {
        CurrentHP -= value;
        if (CurrentHP <= 0 && !Dead)
        {
            Death(HitPosition, Normal, HitForceMult, Joint);
        }
        else
        {
            if (AC_Pain.Length > 0)
            {
                CAudio.PlayOneShot(Util.SelectRandom<AudioClip>(AC_Pain));
            }

            if (HPEv != null)
            {
                HPEv(this);
            }
        }
    }

    public virtual void ExplosionDamage(int value, Vector3 ExplosionPos, Vector3 HitPos, float HitForceMult = 1)
    {
    }

    /// <summary>
    /// Does nothing when already full, otherwise caps at _maxhp. For example, max 100, current 95
    /// and heal 10 gives 105, which is clamped to 100, and HPEv fires with Damage false.
    /// </summary>
    public virtual void HealHP(int value)
    {
        if (CurrentHP >= _maxhp)
        {
            return;
        }

        CurrentHP += value;
        if (CurrentHP > _maxhp)
        {
            CurrentHP = _maxhp;
        }

        if (HPEv != null)
        {
            HPEv(this, false);
        }
    }

    #endregion

    #region Initialize
    /// <summary>
    /// Components are looked up once here. CAnim may come from a child, and NAgent may be absent.
    /// </summary>
    public virtual void Start()
    {
        //Required
        Singleton<GM_Backend>.Make();

        CurrentHP = _maxhp;

        effects_list = new List<string>();

        RBody = GetComponent<Rigidbody>();
        CAudio = GetComponent<AudioSource>();
        NAgent = GetComponent<NavMeshAgent>();
        CAnim = GetComponentInChildren<Animator>();

        // Falls back to 1.8 only when there is no NavMeshAgent. In that case CharacterRadius stays
        // at its existing value.
        CharacterHeight = 1.8f; //Generic Height
        if (NAgent != null)
        {
            CharacterHeight = NAgent.height;
            CharacterRadius = NAgent.radius;
        }

        SurroundingObjects = new List<GameObject>();

        if (SpawnEv != null)
        {
            SpawnEv(this);
        }

    }
    #endregion

    #region Death

    /// <summary>
    /// The base ignores the hit data and defers to the parameterless Death.
    /// </summary>
    public virtual void Death(Vector3 HitPosition, Vector3 HitDirection, float Force, string Joint = "")
    {
        Death();
    }

    /// <summary>
    /// The Dead guard makes death happen once, so events and sounds never repeat. With
    /// DestroyObject true, DeathEv still fires but no death sound plays.
    /// </summary>
    public virtual void Death(bool DestroyObject = false)
    {
        if (Dead)
        {
            return;
        }

        CurrentHP = 0;
        Dead = true;

        if (DeathEv != null)
        {
            DeathEv(this, DestroyObject);
        }

        if (!DestroyObject)
        {
            if (AC_Death.Length > 0)
            {
                CAudio.PlayOneShot(Util.SelectRandom<AudioClip>(AC_Death));
            }
        }
    }

    /// <summary>
    /// The wait is Ticks × 0.1 seconds, so 50 ticks gives 5 seconds before the GameObject is
    /// destroyed.
    /// </summary>
    public virtual IEnumerator Despawn(uint Ticks)
    {
        yield return new WaitForSeconds(Ticks * GlobalTick);
        Destroy(gameObject);
    }
    #endregion

    #region Effector Base

    /// <summary>
    /// Calls Effect with tick values 0 to Ticks−1, one per GlobalTick, and stops as soon as the
    /// character is dead. On a normal finish the named effect is removed from effects_list.
    /// </summary>
    public virtual IEnumerator EffectRoutine(uint Ticks, Action<uint> Effect, string effect = "")
    {
        uint Tick = 0;
        while (Tick < Ticks)
        {
            if (Effect != null)
            {
                Effect(Tick);
            }

            if (Dead)
            {
                yield break;
            }

            yield return new WaitForSeconds(GlobalTick);
            Tick++;
        }

        if (effect.Length > 0)
        {
            effects_list.Remove(effect);
        }
    }

    #region Bleed
    /// <summary>
    /// Percentile is a percent of _maxhp per pulse. For example, _maxhp 250 and Percentile 4 give
    /// 2.5 × 4 = 10 damage per pulse.
    /// </summary>
    public virtual void AddBleed(uint Tick_Max, uint Tick_Loop, float Percentile, string effect = "")
    {
        if (effect.Length > 0)
        {
            effects_list.Add(effect);
        }
        else
        {
            if (effects_list.Contains(effect))
            {
                return;
            }
        }

        Action<uint> ValueEffect = null;
        ValueEffect = delegate (uint Tick)
        {
            // Tick_Loop must be non-zero, since modulo by zero throws. With Tick_Max 20 and
            // Tick_Loop 5, damage lands on ticks 0, 5, 10 and 15, four pulses over 2 seconds.
            if (Tick % Tick_Loop == 0)
            {
                DamageHP((int)(((float)_maxhp / 100) * Percentile));
            }
        };

        StartCoroutine(EffectRoutine(Tick_Max, ValueEffect, effect));
    }

    /// <summary>
    /// Same scheme as the percentage overload, but deals a fixed number of points per pulse.
    /// </summary>
    public virtual void AddBleed(uint Tick_Max, uint Tick_Loop, int Points, string effect = "")
    {
        if (effect.Length > 0)
        {
            effects_list.Add(effect);
        }
        else
        {
            if (effects_list.Contains(effect))
            {
                return;
            }
        }

        Action<uint> ValueEffect = null;
        ValueEffect = delegate (uint Tick)
        {
            if (Tick % Tick_Loop == 0)
            {
                DamageHP(Points);
            }
        };

        StartCoroutine(EffectRoutine(Tick_Max, ValueEffect, effect));
    }
    #endregion

    #region Heal
    /// <summary>
    /// Heal effects are not recorded in effects_list. Each pulse goes through HealHP, so it stops
    /// adding once HP is full.
    /// </summary>
    public virtual void AddHeal(uint Tick_Max, uint Tick_Loop, float Percentile)
    {
        Action<uint> ValueEffect = null;
        ValueEffect = delegate (uint Tick)
        {
            if (Tick % Tick_Loop == 0)
            {
                HealHP((int)(((float)_maxhp / 100) * Percentile));
            }
        };

        StartCoroutine(EffectRoutine(Tick_Max, ValueEffect));
    }

    public virtual void AddHeal(uint Tick_Max, uint Tick_Loop, int Points)
    {
        Action<uint> ValueEffect = null;
        ValueEffect = delegate (uint Tick)
        {
            if (Tick % Tick_Loop == 0)
            {
                HealHP(Points);
            }
        };

        StartCoroutine(EffectRoutine(Tick_Max, ValueEffect));
    }

    #endregion

    #endregion
    /// <summary>
    /// Creates the list on demand, because this callback does not depend on Start having run.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (SurroundingObjects == null)
        {
            SurroundingObjects = new List<GameObject>();
        }

        // Skips duplicates and anything tagged "Enemy", so blood decals only land on the
        // surroundings.
        if (!SurroundingObjects.Contains(other.gameObject) && other.gameObject.tag != "Enemy")
        {
            SurroundingObjects.Add(other.gameObject);
        }
    }

    /// <summary>
    /// Removes the object once it leaves the trigger, so CDecalProjAll only uses current
    /// neighbours.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (SurroundingObjects == null)
        {
            SurroundingObjects = new List<GameObject>();
        }

        if (SurroundingObjects.Contains(other.gameObject))
        {
            SurroundingObjects.Remove(other.gameObject);
        }
    }

}
