/// <summary>
/// ZallaRex.Extensions
/// -> Zombie AI
/// </summary>
using System.Collections;
using System.Collections.Generic;
using ZallaRex.Utility;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Assertions.Must;

/// <summary>
/// Zombie enemy built on CharacterBase. Start launches BasicPattern, a chase-and-attack loop, and
/// Reposition, which warps the zombie when it is stuck or far away. Start also maps joint keys to
/// hit-collider objects with damage multipliers. Damage paths drive hit reactions, knockback and,
/// via ExplosionDamage, gibbing, while Death hands the body to ragdoll physics. PlayerObj and
/// PGrabbed are static, so every zombie shares them.
/// </summary>
public class ZombieAI : CharacterBase
{
    public int AtkDamage;
    /// <summary>
    /// BasicPattern attacks at or below this 3D distance. AttackApply lands hits up to 1.25 times
    /// it on the flattened XZ distance: with the default 0.25, that is 0.3125.
    /// </summary>
    public float AttackStartDist = 0.25f;

    public AnimatorOverrideController AnimatorOverride;

    /// <summary>
    /// User-configurable values
    /// </summary>
    public float WalkSpeed = 1.5f;
    public float RunSpeed = 2.5f;
    /// <summary>
    /// When the player is farther than this while the zombie walks, BasicPattern latches running on
    /// until the next attack starts.
    /// </summary>
    public float Detection_RunStart = 30f;

    // Joints
    [HideInInspector] public Dictionary <string, GameObject> Joints;

    /// <summary>
    /// Joint Multipliers
    /// Determining base damage multipliers for joints.
    /// </summary>
    public float JMult_Critical = 2f;
    public float JMult_Normal = 1.0f;
    public float JMult_Low = 0.75f;
    public float JMult_VeryLow = 0.5f;


    public Collider Joint_Pelvis;
    public Collider Joint_Body;
    public Collider Joint_Head;
    public Collider Joint_Right_Hip;
    public Collider Joint_Right_Leg;
    public Collider Joint_Right_Shoulder;
    public Collider Joint_Right_Arm;
    public Collider Joint_Left_Hip;
    public Collider Joint_Left_Leg;
    public Collider Joint_Left_Shoulder;
    public Collider Joint_Left_Arm;

    public GameObject atkTrig;

    /// <summary>
    /// Counts blood bursts in the last 0.25 seconds. Each burst adds one and ResetParticleCount
    /// removes it later, so at most 5 bursts overlap.
    /// </summary>
    private int ParticleCount = 0;

    /// <summary>
    /// True while the agent heads to a short random point ahead rather than straight at the player.
    /// </summary>
    protected bool RandomMove = false;
    /// <summary>
    /// Set when a hit applies knockback and cleared when KnockBack ends. While it is set, further
    /// hits deal damage without knocking the zombie back.
    /// </summary>
    protected bool SuperArmor = false;

    protected Vector3 RandomMovePos;
    protected Vector3 PreviousMovePos;
    /// <summary>
    /// A running average of the distance moved per second, updated by Reposition.
    /// </summary>
    protected float MoveWeight = 0;

    /// <summary>
    /// Only a positive value makes BasicAttack call AttackApply. At the default -1, the attack
    /// animation plays without this class dealing damage.
    /// </summary>
    public float Override_AttackTimer = -1f;

    public bool DummyMode = false;

    /// <summary>
    /// Filled once by WaitPComp and then reused by every zombie.
    /// </summary>
    protected static DJunglePlayer PlayerObj;
    /// <summary>
    /// Static, so only one zombie at a time can grab the player. GrabbedPlayer clears it 5 seconds
    /// after a grab.
    /// </summary>
    private static bool PGrabbed = false;
    /// <summary>
    /// BasicPattern writes the 3D distance here and AttackApply the flattened one, so its value
    /// depends on which ran last.
    /// </summary>
    protected float TrackTargDist;

    public bool LockPlayerMovementOnAttack = false;

    /// <summary>
    /// Fetches the agent lazily, so Warp works even if NAgent has not been assigned yet.
    /// </summary>
    public void Warp(Vector3 Pos)
    {
        if (NAgent == null) NAgent = GetComponent<NavMeshAgent>();
        NAgent.Warp(Pos);
    }
    
    /// <summary>
    /// Snaps Pos to the nearest navmesh point within 1000 units, using area mask 1, the first
    /// navmesh area only. The bool result of SamplePosition is ignored and Hit.position is returned
    /// as is.
    /// </summary>
    public Vector3 CastPosition(Vector3 Pos)
    {
        if (NAgent == null) NAgent = GetComponent<NavMeshAgent>();
        NavMeshHit Hit;
        NavMesh.SamplePosition(Pos, out Hit, 1000, 1);
        return Hit.position;
    }

    /// <summary>
    /// Checks run in order. Exactly "Head" gives 2.0. A key containing Hip or Shoulder, or equal to
    /// Pelvis or Body, gives 1.0. Leg or Arm gives 0.75, and anything else 0.5. For example,
    /// "RShoulder" gives 1.0 and "LLeg" gives 0.75.
    /// </summary>
    public float GetJointMult(string Key)
    {
        if (Key == "Head") return JMult_Critical;
        if (Key.Contains("Hip") || Key.Contains("Shoulder") || Key == "Pelvis" || Key == "Body") return JMult_Normal;
        if (Key.Contains("Leg") || Key.Contains("Arm")) return JMult_Low;
        return JMult_VeryLow;
    }

    /// <summary>
    /// Start Call
    /// </summary>
    public override void Start()
    {
        base.Start();
        CurrentPattern = StartCoroutine(BasicPattern());

        // if Override is not null
        if (AnimatorOverride != null) CAnim.runtimeAnimatorController = AnimatorOverride;


        // Joint chunk
        if (Joints == null)
        {
            // Cols and CK are parallel: CK[i] is the key under which Cols[i] is registered, and
            // every entry must be assigned.
            Collider[] Cols =
            {
                Joint_Pelvis,
                Joint_Body,
                Joint_Head,
                Joint_Right_Hip,
                Joint_Right_Leg,
                Joint_Right_Shoulder,
                Joint_Right_Arm,
                Joint_Left_Hip,
                Joint_Left_Leg,
                Joint_Left_Shoulder,
                Joint_Left_Arm
            };
            string[] CK =
            {
                "Pelvis",
                "Body",
                "Head",
                "RHip",
                "RLeg",
                "RShoulder",
                "RArm",
                "LHip",
                "LLeg",
                "LShoulder",
                "LArm"
            };
            Joints = new Dictionary<string, GameObject>();

            // Extra ZallaRexCJoint children go into the map under their own JointKey. The eleven
            // fixed colliders are skipped here because Setup_CJoint adds them below, and adding a
            // key twice would throw.
            ZallaRexCJoint[] JList = GetComponentsInChildren<ZallaRexCJoint>();
            if (JList.Length > 0)
            {
                foreach (ZallaRexCJoint J in JList)
                {
                    var G = J.gameObject;
                    var y = System.Array.Exists(Cols, o => { return o.gameObject == G; });
                    if (y) continue;
                    Joints.Add(J.JointKey, G);
                }
            }

            // Add Components
            System.Action<string, Collider> Setup_CJoint = (key, col) =>
            {
                GameObject G = col.gameObject;
                ZallaRexCJoint CJ = col.GetComponent<ZallaRexCJoint>();
                // A collider without a joint component gets a new one marked non-destructable, so
                // explosions never gib it. An existing component keeps its own Destructable
                // setting.
                if (CJ == null)
                {
                    CJ = G.AddComponent<ZallaRexCJoint>();
                    CJ.Destructable = false;
                }
                else CJ = col.GetComponent<ZallaRexCJoint>();

                CJ.CBaseParent = this;
                CJ.JointKey = key;
                // The multiplier comes from the key, so "Head" gives JMult_Critical and "RLeg"
                // gives JMult_Low.
                CJ.ParentDamageMult = GetJointMult(key);
                CJ.Recharge();
                Joints.Add(key, col.gameObject);
            };

            // Because the map is built only while Joints is null, running this again cannot add
            // duplicate keys.
            for (int i = 0; i < Cols.Length; i++)
            {
                Setup_CJoint(CK[i], Cols[i]);
            }
        }


        // Repositioning
        RepositionRoutine = StartCoroutine(Reposition());

        // Ragdolls
        ToggleRagdoll(false);
    }

    public void DummieToggle(bool dummie)
    {
        DummyMode = dummie;
        // Turning dummy mode on halts the running pattern, clears the movement animator flags and
        // stops the agent.
        if (dummie)
        {
            if (CurrentPattern != null)
            {
                StopCoroutine(CurrentPattern);
                CAnim.SetBool("isRunning", false);
                CAnim.SetBool("isMoving", false);

                NAgent.isStopped = true;
            }
        }
        else
        {
            if (CurrentPattern == null)
            {
                NAgent.isStopped = false;
                CurrentPattern = StartCoroutine(BasicPattern());
            }
        }
    }
    
    /// <summary>
    /// True hands limbs to physics with non-kinematic bodies and solid colliders; false reverses
    /// it. Every mapped joint object must have a Collider, because that component is read without a
    /// check.
    /// </summary>
    public virtual void ToggleRagdoll(bool enable = false)
    {
        if (Joints == null) return;
        if (Joints.Count == 0) return;
        foreach (GameObject obj in Joints.Values)
        {
            if (obj.GetComponent<Rigidbody>() != null) obj.GetComponent<Rigidbody>().isKinematic = !enable;
            obj.GetComponent<Collider>().isTrigger = !enable;
        }
    }

    /// <summary>
    /// Runs only once per life. It stops both behaviour coroutines and disables the animator and
    /// agent so they cannot fight the ragdoll, then turns the root colliders into triggers.
    /// </summary>
    public override void Death(Vector3 HitPosition, Vector3 HitDirection, float Force, string Joint = "")
    {
        if (Dead) return;

        StopCoroutine(RepositionRoutine);
        StopCoroutine(CurrentPattern);
        
        // Animation, Properties
        if (CAnim != null) CAnim.enabled = false;
        if (NAgent != null)
        {
            NAgent.velocity = Vector3.zero;
            NAgent.enabled = false;
        }

        // Ragdolls
        ToggleRagdoll(true);
        Collider[] cols = GetComponents<Collider>();
        foreach (var col in cols)
        {
            col.isTrigger = true;
        }

        // Only a named joint triggers impulses. With Force 1 and a unit direction, the hit joint
        // gets 3500 at the hit point and every other joint body gets 1000. Callers passing no
        // joint get no push here.
        if (Joint.Length > 0)
        {
            foreach (string joint in Joints.Keys)
            {
                var joint_go = Joints[joint].GetComponent<Rigidbody>();

                if (joint_go != null)
                {
                    if (joint == Joint)
                    {
                        joint_go.AddForceAtPosition(HitDirection * Force * 3500, HitPosition);
                    }
                    else
                    {
                        joint_go.AddForce(HitDirection * Force * 1000);
                    }
                }
            }
        }
        
        // Code stuff
        Death(false);
    }

    public override void DamageHP(int value, Vector3 HitPosition, Vector3 Normal, string Joint = "",
        float HitForceMult = 1f)
    {
        base.DamageHP(value, HitPosition, Normal, Joint, HitForceMult);

        float PainAudioVolume = 0.35f;
        AudioClip HitSound = GM_Backend.SResource.BulletImpact.SelectRandom();
        // On a grabbing zombie, any hit releases the player's movement lock.
        if (LockPlayerMovementOnAttack) GM_Backend.PlayerComp.LockMovement(false, this.gameObject);

        // Particles, sound and hit animation run only while fewer than 5 bursts are active. The
        // decal and knockback below run on every hit.
        if (ParticleCount < 5)
        {
            ParticleCount++;

            // The burst sits one unit behind the hit point along the normal, rotated so its up
            // axis follows the normal and then turned 90 degrees in yaw.
            var InverseHitNormal = Normal.normalized;
            var rot = Quaternion.FromToRotation(Vector3.up, InverseHitNormal).eulerAngles;
            rot.y += 90;

            var g = Instantiate(GM_Backend.SResource.BloodParticle);
            g.transform.position = HitPosition - InverseHitNormal;
            g.transform.rotation = Quaternion.Euler(rot);

            // Pain sound plays only for the first two bursts in the window, so rapid fire does not
            // stack it.
            if (ParticleCount <= 2) CAudio.PlayOneShot(HitSound, PainAudioVolume);


            if (CAnim != null)
            {
                CAnim.SetTrigger("Hit");
                int AnimHitArea = 0;

                // Measures the hit's fraction down from the top of the body. With CharacterHeight
                // 2, a hit 1.6 above the feet gives 0.2, which is area 0 (upper); a hit at 0.5
                // gives 0.75, which is area 2 (lower).
                float hit_dist = 1.0f - (HitPosition.y - transform.position.y) / CharacterHeight;
                float hit_angle = Vector3.Angle(transform.forward, Normal);
                float hit_x = Mathf.Sin(hit_angle);
                float hit_y = Mathf.Cos(hit_angle) + 1;
                Vector3 hit_Vec = new Vector3(hit_x, hit_y);

                if (hit_dist < 0.25f) AnimHitArea = 0;
                else if (hit_dist < 0.6f) AnimHitArea = 1;
                else AnimHitArea = 2;

                CAnim.SetFloat("HitX", hit_x);
                CAnim.SetFloat("HitY", hit_y);
                CAnim.SetInteger("HitArea", AnimHitArea);

                // Integer division sets the threshold. With _maxhp 100, a value of 26 or more
                // sends 1, meaning a heavy hit.
                CAnim.SetInteger("Damage", value > (int)_maxhp / 4 ? 1 : 0);
            }

            StartCoroutine( ResetParticleCount() );
        }

        CDecalProj(Vector3.up, GM_Backend.SResource.BloodDecal[0]);

        if (!SuperArmor && !Dead)
        {
            // The displacement is (-Normal + up * GlobalTick) * HitForceMult * GlobalTick.
            // NAgent.Move applies it directly after velocity is cleared.
            var KB = (-Normal + Vector3.up * GlobalTick) * HitForceMult;
            KB *= GlobalTick;
            NAgent.velocity = Vector3.zero;
            NAgent.Move(KB);

            // SuperArmor stays set until this 0.05 second stagger ends, blocking knockback from
            // hits inside that window.
            StartCoroutine(KnockBack(0.05f, HitForceMult / 10f));
            SuperArmor = true;
        }
    }

    public override void DamageHP(int value)
    {
        base.DamageHP(value);
        if (ParticleCount <= 1)
        {
            // Pain clip plays only while at most one blood burst is active.
            CAudio.PlayOneShot(AC_Pain.SelectRandom());
        }

    }

    public virtual IEnumerator KnockBack(float StaggerDuration = 0.5f, float KnockBack = 0.1f)
    {
        CAnim.SetBool("isStunned", true);
        yield return new WaitForSeconds(StaggerDuration);

        CAnim.SetBool("isStunned", false);
        SuperArmor = false;
    }

    public IEnumerator ResetParticleCount()
    {
        yield return new WaitForSeconds(0.25f);
        if (ParticleCount > 0) ParticleCount--;
    }



    /// <summary>
    /// Each second, MoveWeight becomes half its old value plus half the distance moved. A zombie
    /// that stays still drops from 1.0 to 0.5 and warps, and one moving at a steady speed settles
    /// at that speed, so steady movement of 0.5 units per second or less warps too. Being more than
    /// 80 away from the player also warps it to the navmesh point halfway toward the player.
    /// </summary>
    public virtual IEnumerator Reposition()
    {
        float TimeTick = 1;
        float DistTick = 0;
        float DistTargetTick;
        MoveWeight = 1.0f;
        PreviousMovePos = transform.position;

        // Waits until the player component exists, because the loop reads PlayerObj every tick.
        yield return StartCoroutine(WaitPComp());

        while (true)
        {
            PreviousMovePos = transform.position;
            yield return new WaitForSeconds(TimeTick);

            DistTick = Vector3.Distance(PreviousMovePos, transform.position);
            DistTargetTick = Vector3.Distance(transform.position, PlayerObj.transform.position);
            MoveWeight = MoveWeight * 0.5f + DistTick * 0.5f;

            if (MoveWeight <= 0.5f || DistTargetTick > 80f)
            {
                var TargetPos = PlayerObj.transform.position - transform.position;
                Warp(CastPosition(transform.position + TargetPos * 0.5f));
            }
        }
    }

    public virtual IEnumerator BasicAttack(uint Ticks = 1)
    {
        // Returns at once while an attack lock is running.
        if (isAttackLocked()) yield break;

        // LookAt only finds the facing toward the player; the old rotation is restored and then
        // eased toward that target.
        var CacheRot = transform.rotation;
        transform.LookAt(PlayerObj.transform, Vector3.up);
        var TargetAngle = transform.rotation;
        transform.rotation = CacheRot;

        // Six frames with lerp factors from 0 to 0.5, each re-aiming the agent at the player.
        for (int i = 0; i <= 5; i++)
        {
            transform.rotation = Quaternion.Lerp(transform.rotation, TargetAngle, i / 10f);
            if (NAgent.enabled) NAgent.SetDestination(PlayerObj.transform.position);
            yield return new WaitForEndOfFrame();
        }


        if (PlayerObj.GetComponent<CharacterBase>() != null)
        {
            var TrackAngle = Vector3.Angle(transform.position, PlayerObj.transform.position);
            // These are the integer overloads with an exclusive maximum, so AtkX is -1 or 0 and
            // AtkY is 0, 1 or 2.
            var AtkX = Random.Range(-1,1);
            var AtkY = Random.Range(0,3);

            CAnim.SetTrigger("Attack");

            // Setting the direction floats one GlobalTick after the trigger means the attack state
            // has already been entered when they change.
            yield return new WaitForSeconds(GlobalTick);

            CAnim.SetFloat("ToPlayerX", AtkX);
            CAnim.SetFloat("ToPlayerY", AtkY);

            yield return new WaitForSeconds(0.2f);
            if (Override_AttackTimer > 0)
            {
                yield return new WaitForSeconds(Override_AttackTimer);
                AttackApply(AtkDamage);
            }

            // The recovery wait scales with Ticks; BasicPattern passes 4, so the zombie pauses 4 *
            // GlobalTick before acting again.
            yield return new WaitForSeconds(Ticks * GlobalTick);
        }
    }

    /// <summary>
    /// Returns true only when the hit lands: the player is within 1.25 times AttackStartDist on the
    /// XZ plane and the angle check passes. A landed hit kicks the camera, damages the player and
    /// may start a grab.
    /// </summary>
    public virtual bool AttackApply(int Damage)
    {
        if (Dead) return false;

        // [ X, 0, Z ]
        var TargetPosFlat = new Vector3(PlayerObj.transform.position.x, 0, PlayerObj.transform.position.z);
        var ZombiePosFlat = new Vector3(transform.position.x, 0, transform.position.z);
        var Angle = Vector3.Angle(TargetPosFlat, ZombiePosFlat);
        TrackTargDist = Vector3.Distance(TargetPosFlat, ZombiePosFlat);

        if (Mathf.Abs(Angle) <= 120f && TrackTargDist <= AttackStartDist * 1.25f)
        {
            
            PlayerCameraControl.Instance.Kick(
                new Vector3(
                    Random.Range(-1f, 1f),
                    Random.Range(-1f, 1f),
                    Random.Range(-1f, 1f)),
                Random.Range(15f, 20f));
            PlayerObj.DamageHP(Damage);

            // A grab needs this zombie to be a grabber and no grab to be active. The player is
            // released by GrabbedPlayer after 5 seconds, by BasicPattern once farther than 3
            // units, or when the zombie is hit.
            if (LockPlayerMovementOnAttack && !PGrabbed)
            {
                GM_Backend.PlayerComp.LockMovement(true, this.gameObject);
                StartCoroutine(GrabbedPlayer());
                PGrabbed = true;
            }
            return true;
        }
        return false;
    }
    private IEnumerator GrabbedPlayer()
    {
        yield return new WaitForSeconds(5f);
        PGrabbed = false;
    }

    /// <summary>
    /// Lethal damage within 2 units of the blast gibs every joint and removes the zombie. Lethal
    /// damage farther out ragdolls it and blasts nearby joints. Non-lethal damage goes through
    /// DamageHP with a normal pointing away from the blast.
    /// </summary>
    public override void ExplosionDamage(int value, Vector3 ExplosionPos, Vector3 HitPos, float HitForceMult = 1f)
    {
        float Dist = Vector3.Distance(ExplosionPos, transform.position);
        Vector3 HitNormal = transform.position - ExplosionPos;
        HitNormal.Normalize();

        // Detaches and enables a joint's gib object and launches it with a random spin. It can
        // also hide the joint's linked renderers and the joint itself; a joint with no gib is left
        // untouched.
        System.Action<ZallaRexCJoint, bool, bool> JointHide = 
            (Joint, Hide_Joint, Hide_Links) =>
        {
            var j = Joint.Gib;
            if (j == null) return;

            j.SetActive(true);
            j.transform.parent = null;
            
            if (j.transform.childCount > 0)
            {
                // Enables the Standard Assets ParticleSystemDestroyer on the gib's first child.
                j.transform.GetChild(0).GetComponent<UnityStandardAssets.Utility.ParticleSystemDestroyer>().enabled = true;
            }

            var rb = j.GetComponent<Rigidbody>();
            var XJointPos = (j.transform.position - transform.position);
            // Launch direction mixes away-from-blast (50), up (40), the joint's offset from the
            // body (15) and random XZ jitter of up to 10.
            var DAngle = HitNormal * 50 + Vector3.up * 40 + XJointPos * 15 + new Vector3(Random.Range(-10, 10), 0, Random.Range(-10, 10));
            var RAngle = new Vector3(Random.Range(0, 360), Random.Range(0, 360), Random.Range(0, 360));
            rb.AddForce(DAngle * 2.5f);
            rb.AddTorque(RAngle * 300);

            if (Hide_Links)
            {
                foreach (var G in Joint.LinkedRenderer)
                {
                    G.SetActive(false);
                }
            }
            if (Hide_Joint) Joint.gameObject.SetActive(false);
        };

        // Strictly greater, so damage exactly equal to CurrentHP takes the non-lethal DamageHP
        // path.
        if (value > CurrentHP)
        {
            if (Dist < 2f)
            {
                foreach (var J in Joints.Values)
                {
                    var CJ = J.GetComponent<ZallaRexCJoint>();
                    if (CJ == null) continue;
                    JointHide(CJ, true, false);
                }
                if (LockPlayerMovementOnAttack)
                {
                    GM_Backend.PlayerComp.LockMovement(false, this.gameObject);
                }

                Instantiate(GM_Backend.SResource.BloodExplosion).transform.position = transform.position + Vector3.up * 0.5f;
                CDecalProj(Vector3.up, GM_Backend.SResource.BigBloodDecal);
                // The object is deactivated before Death(true), so the gibs, already detached, are
                // all that remain visible.
                gameObject.SetActive(false);
                Death(true);
            }
            else
            {
                AudioClip HitSound = GM_Backend.SResource.BulletImpact.SelectRandom();

                // An already dead body only gets a blood burst and an impact sound, with no second
                // death.
                if (Dead)
                {
                    Vector3 o_hitnormal = HitNormal;
                    
                    var rot = Quaternion.FromToRotation(Vector3.up, o_hitnormal).eulerAngles;
                    rot.y += 90;

                    var g = Instantiate(GM_Backend.SResource.BloodParticle);
                    g.transform.position = HitPos - o_hitnormal;
                    g.transform.rotation = Quaternion.Euler(rot);

                    CAudio.PlayOneShot(HitSound, 0.75f);
                }
                else
                {
                    Instantiate(GM_Backend.SResource.BloodExplosion).transform.position = transform.position + Vector3.up * 0.5f;
                    CDecalProj(Vector3.up, GM_Backend.SResource.BigBloodDecal);
                    ToggleRagdoll(true);
                    // No joint name is passed, so Death applies no impulses itself; the loop below
                    // pushes the joint bodies.
                    Death(HitPos, HitNormal, 750);
                }
                
                foreach (var J in Joints.Values)
                {
                    var j = J.GetComponent<ZallaRexCJoint>();
                    // Only joints marked Destructable within 5 units of the blast are gibbed and
                    // have their linked renderers hidden.
                    if (j != null && j.Destructable && Vector3.Distance(ExplosionPos, J.transform.position) < 5f)
                    {
                        JointHide(j, true, true);
                    }
                    if (J.GetComponent<Rigidbody>() != null)
                    {
                        // Every joint body gets (HitNormal + up * 1.5) * 750, so a blast from the
                        // side also throws the body upward.
                        var KB = (HitNormal + Vector3.up * 1.5f) * 750f;
                        J.GetComponent<Rigidbody>().AddForce(KB);
                    }
                }
            }
        }
        else DamageHP(value, HitPos, HitNormal, "", HitForceMult);
    }

    /// <summary>
    /// Polls each frame until the backend finds the player component, then caches it statically so
    /// later zombies skip the wait.
    /// </summary>
    public IEnumerator WaitPComp()
    {
        if (PlayerObj == null)
        {
            while (GM_Backend.PlayerComp == null) { yield return new WaitForEndOfFrame(); }
            PlayerObj = GM_Backend.PlayerComp;
        }
        else yield break;
    }
    /// <summary>
    /// Any one condition counts: speed below 0.01, a path with PathComplete status, or no path at
    /// all.
    /// </summary>
    public bool IsStuck()
    {
        return NAgent.velocity.magnitude < 0.01f || NAgent.path.status == NavMeshPathStatus.PathComplete || !NAgent.hasPath;
    }


    /// <summary>
    /// Basic Pattern AI
    /// </summary>
    public virtual IEnumerator BasicPattern()
    {
        yield return StartCoroutine(WaitPComp());

        // Once set, running stays on until an attack resets it.
        bool RunTrigger = false;
        float Timer = 0;
        int SoundTick = 0;

        while (true)
        {
            TrackTargDist = Vector3.Distance(PlayerObj.transform.position, transform.position);
            // The attack branch waits for the whole BasicAttack, including recovery, and does not
            // advance Timer.
            if (TrackTargDist <= AttackStartDist)
            {
                CAudio.clip = AC_Attack.SelectRandom();
                CAudio.Play();

                RunTrigger = false;
                // Attack Pattern Basic
                yield return StartCoroutine( BasicAttack(4) );
            }
            else
            {
                // The grabbing zombie releases the player once more than 3 units separate them.
                if (PGrabbed && PlayerObj.LockingObject == gameObject && TrackTargDist > 3f)
                {
                    PlayerObj.LockMovement(false, gameObject);
                }

                // Pattern Basic
                CAnim.SetBool("isMoving", true);

                // Plays one idle clip each time Timer crosses another 2 seconds. Past 10 seconds
                // both counters reset, so the cycle repeats.
                if ((int)(Timer / 2f) > SoundTick)
                {
                    CAudio.clip = AC_Idle.SelectRandom();
                    CAudio.Play();
                    SoundTick++;
                }

                if (Timer > 10f)
                {
                    Timer = 0;
                    SoundTick = 0;
                }

                if (NAgent.enabled)
                {
                    // During even-numbered seconds of Timer, it picks a point one unit ahead,
                    // offset up to 0.25 sideways, for a wandering approach.
                    if ((int)Timer % 2 == 0 && !RandomMove && !PGrabbed)
                    {
                        NavMeshHit Hit;
                        var RandomOffset = Vector3.Cross(transform.forward, transform.up) * Random.Range(-0.25f, 0.25f);
                        NavMesh.SamplePosition(
                            transform.position + transform.forward + RandomOffset,
                            out Hit, 50f, 1); RandomMove = true;
                        RandomMovePos = Hit.position;
                        NAgent.SetDestination(CastPosition(RandomMovePos));
                    }
                    if (RandomMove)
                    {
                        // Reaching within 0.5 of the point, or a grab being active, ends the
                        // wander and retargets the player.
                        if (Vector3.Distance(RandomMovePos, transform.position) < 0.5f ||
                        PGrabbed)
                        {
                            RandomMove = false;
                            NAgent.SetDestination(PlayerObj.transform.position);
                        }
                        else
                        {
                            if (!NAgent.hasPath) NAgent.SetDestination(RandomMovePos);
                        }
                    }
                    // A stuck agent, or one not wandering, always falls back to chasing the
                    // player.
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

                yield return new WaitForEndOfFrame();
                // Timer advances after the frame ends, so it counts only time spent in the
                // approach branch.
                Timer += Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Coroutine handles kept so Death and DummieToggle can stop the running routines.
    /// </summary>
    public Coroutine CurrentPattern;
    public Coroutine Pattern;
    public Coroutine LockAttackPattern;
    public Coroutine RepositionRoutine;

    /// <summary>
    /// Manage Attack Locks
    /// </summary>
    /// <param name="Seconds">Second Length</param>
    public void LockAttackVoid(float Seconds)
    {
        // Requests made while a lock is running are ignored, so overlapping calls never extend it.
        if (LockAttackPattern == null) LockAttackPattern = StartCoroutine(LockAttack(Seconds));
    }
    public bool isAttackLocked() => LockAttackPattern != null;

    public IEnumerator LockAttack(float Seconds)
    {
        yield return new WaitForSeconds(Seconds);
        // Clearing the handle after the wait is what unlocks isAttackLocked.
        LockAttackPattern = null;
    }
}
