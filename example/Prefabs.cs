// The example's prefabs, as the Unity project's prefab assets would hold them: zombies, weapons, projectiles,
// effects, decals, pick-ups, and the two resources that GM_Backend loads (Rsc_RscMan, Rsc_GameManager).
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityStandardAssets.Utility;
using static Example.Build;

namespace Example
{
    public static class Prefabs
    {
        /// <summary>
        /// These stay null until Make runs. Scenes reads Runner through King, AmmoBox, BulletEffect
        /// and Grenade when it builds the game scenes.
        /// </summary>
        public static GameObject Runner, Ghost, Hydra, Berserker, King, AmmoBox, BulletEffect, Grenade;
        public static GameObject[] CrateWeapons;
        /// <summary>
        /// Make sets these controllers first, before any zombie or weapon is built, because Zombie
        /// and Weapon read them. Weapons built later by Scenes.Player rely on them as well.
        /// </summary>
        static RuntimeAnimatorController ZombieAnim, GunAnim, ShotgunAnim;

        /// <summary> Builds every prefab and registers the two resources. </summary>
        public static void Make()
        {
            // The footstep events sit at the same fractions of each loop. Walk fires at 0.25 and
            // 0.75 of its 1 s clip, and Run fires at 0.15 and 0.45 of its 0.6 s clip, which is
            // also a quarter and three quarters.
            var walk = Clip("Walk", 1f, true, "0.25:FootL", "0.75:FootR");
            var run = Clip("Run", 0.6f, true, "0.15:FootL", "0.45:FootR");
            // Each state after Idle carries the animator condition that selects it. Idle keeps
            // State's empty default condition.
            ZombieAnim = Controller("Zombie",
                State("Idle", Clip("Idle", 2f, true)), State("Attack", Clip("Attack", 1f, false, "0.5:Hit"), "Attack"),
                State("Hit", Clip("HitReact", 0.3f), "Hit"), State("Stunned", Clip("Stunned", 0.5f), "isStunned"),
                State("Rage", Clip("Rage", 1.25f), "Rage"), State("ThrowRock", Clip("ThrowRock", 1.25f), "ThrowRock"),
                State("Run", run, "isRunning"), State("Walk", walk, "isMoving"));
            GunAnim = Controller("Gun", State("Idle", Clip("Idle", 1f, true)), State("Reload", Clip("Reload", 2f), "Reload"));
            // The shotgun's reload state loops a 0.5 s clip with a Reload event at 0.4 s. Weapon
            // gives this controller to any weapon whose reload mode is OneByOne.
            ShotgunAnim = Controller("Shotgun", State("Idle", Clip("Idle", 1f, true)), State("ReloadState", Clip("ReloadShell", 0.5f, true, "0.4:Reload"), "Reload"));

            // Decal already returns a prefab, so these arrays hold prefabs without another Prefab
            // call.
            var decals = new[] { Decal("Bullet Hole"), Decal("ScorchDecal") };
            var blood = new[] { Decal("Blood Decal 1"), Decal("Blood Decal 2") };
            var bloodParticle = Effect("Blood Particle", 0.5f);
            // Add finds the ParticleSystem that Effect created, so this only turns on collision
            // and its messages for that same system.
            Add<ParticleSystem>(bloodParticle, p => { p.collisionEnabled = true; p.sendCollisionMessages = true; });
            // With Probability 1 the component is given both blood decals as candidates on every
            // particle collision it handles.
            Add<DecalSpawnAtParticleCollision>(bloodParticle, d => { d.Decal = blood; d.Probability = 1f; });

            BulletEffect = Prefab(Effect("Bullet Trail", 0.2f));
            AmmoBox = Prefab(MakeAmmoBox());
            // The hand grenade explodes on a timer, for 150 damage in a 7 m radius. Explosive sets
            // its effective range to 7 / 3, about 2.33 m.
            Grenade = Prefab(Explosive("Hand Grenade", ExplosiveFunction.TriggerCondition.Timed, 150, 7f, 1000f));
            // Zombie's numbers are, in order: hp, attack damage, attack reach, walk speed, run
            // speed and run-start distance. The Runner has 100 hp, deals 10, reaches 1.5 m and
            // starts running within 15 m.
            Runner = Prefab(Zombie<ZombieAI>("Zombie_Runner", 100, 10, 1.5f, 1.5f, 3.5f, 15f, z => z.LockPlayerMovementOnAttack = true));
            Ghost = Prefab(Zombie<GhostAI>("Zombie_Ghost", 80, 15, 1.5f, 1.5f, 4f, 15f));
            // The Hydra's 12 m reach matches its ranged attack: it fires the bile prefab set by
            // the extra action.
            Hydra = Prefab(Zombie<HydraAI>("Zombie_Hydra", 150, 5, 12f, 1.2f, 3f, 30f, z => z.Projectile = HydraBile()));
            // Rages and Crowned run as the extra step, after Zombie has filled in the shared
            // fields.
            Berserker = Prefab(Zombie<BerserkerAI>("Zombie_Berserker", 400, 20, 2f, 1.2f, 5f, 25f, Rages));
            King = Prefab(Zombie<KingAI>("Zombie_King", 3000, 40, 3f, 1.5f, 4f, 20f, Crowned));

            // The variants start from Rifle and then override fields. The AK-47 trades Rifle's 34
            // damage at 10 rounds per second for 40 damage at 8.
            CrateWeapons = new[]
            {
                Pickup(Weapon("M4A1", Rifle)), Pickup(Weapon("M870", Shotgun)), Pickup(Weapon("AWP", Sniper)), Pickup(Weapon("M79", Launcher)),
                Pickup(Weapon("AK-47", w => { Rifle(w); w.BaseDamage = 40; w.RoundsPerSecond = 8; })),
                Pickup(Weapon("MP5", w => { Rifle(w); w.BaseDamage = 25; w.RoundsPerSecond = 13; w.MaxRange = 60; })),
                Pickup(Weapon("M249", w => { Rifle(w); w.MagAmmoSize = 100; w.MaxAmmo = 300; w.Acc_Moving = 40; }))
            };

            var rsc = Obj("Rsc_RscMan");
            // The ResourceManager's arrays and fields are filled with prefabs built here and with
            // the zombie and weapon prefabs made above.
            Add<ResourceManager>(rsc, r =>
            {
                // The blood particle is wrapped as a prefab only now, after its collision settings
                // were applied.
                r.BloodDecal = blood; r.BigBloodDecal = Decal("Big Blood Decal"); r.BloodParticle = Prefab(bloodParticle);
                r.BloodExplosion = Prefab(Effect("Blood Explosion", 1f, "gore_explode")); r.Decals = decals;
                r.Objects = new[] { Prefab(Effect("Ricochet_Dirt", 0.3f, "ricochet_dirt1", "ricochet_dirt2")), Prefab(Effect("Ricochet_Metal", 0.3f, "ricochet_metal1")) };
                // Ricochet_Metal is the same prefab as the second entry in Objects, not a separate
                // copy.
                r.Ricochet_Metal = r.Objects[1]; r.Weapons = CrateWeapons;
                r.Zombie_Basic = Runner; r.Zombie_Ghost = Ghost; r.Zombie_Hydra = Hydra; r.Zombie_Berserker = Berserker; r.Zombie_Boss = King;
                r.BulletImpact = Sounds("bullet_impact1", "bullet_impact2", "bullet_impact3"); r.Sounds = Sounds("ui_click", "pickup");
            });
            Host.Resource("Rsc_RscMan", rsc);
            // Add returns the GameManager component, so .gameObject hands its object to
            // Host.Resource.
            Host.Resource("Rsc_GameManager", Add<GameManager>(Obj("Rsc_GameManager")).gameObject);
        }

        /// <summary>
        /// Every decal carries EasyDecal plus RegisterGameDecal and comes back already wrapped as a
        /// prefab.
        /// </summary>
        static GameObject Decal(string name)
        {
            var g = Obj(name);
            Add<ch.sycoforge.Decal.EasyDecal>(g);
            Add<RegisterGameDecal>(g);
            return Prefab(g);
        }

        static GameObject MakeAmmoBox()
        {
            var g = Obj("Ammo Box");
            var mat = Mat(new Color(0.3f, 0.4f, 0.2f));
            // The emission colour is set through the "_EmissionColor" shader property key. Only
            // the colour is set here; no emission keyword is switched on.
            mat.SetColor("_EmissionColor", new Color(0.2f, 0.2f, 0f));
            // The visible mesh is a child raised 0.25 m. DJungleAmmoItem gets it as its only
            // renderer.
            var mesh = Add<MeshRenderer>(Obj("Box Mesh", g, 0, 0.25f));
            // The trigger is centred 0.5 m up and 1 m tall, so it spans from the ground to 1 m and
            // is 1.5 m wide on both sides.
            Add<BoxCollider>(g, c => { c.isTrigger = true; c.center = new Vector3(0, 0.5f, 0); c.size = new Vector3(1.5f, 1f, 1.5f); });
            Add<DJungleAmmoItem>(g, a => { a.BoxMat = mat; a.Renderers = new[] { mesh }; });
            return g;
        }

        #region Zombies
        /// <summary>
        /// Builds a zombie from a root object, a Model child and hit colliders. T picks the AI
        /// subclass, and extra runs last, so it can change anything set before it.
        /// </summary>
        static GameObject Zombie<T>(string name, int hp, int damage, float reach, float walk, float run, float runFrom, Action<T> extra = null) where T : ZombieAI
        {
            // The root and every hit collider are tagged Enemy. The root sits on EnemyLayer, and
            // the body-part colliders sit on the Joints layer.
            var root = Obj(name, tag: "Enemy", layer: "EnemyLayer");
            Add<NavMeshAgent>(root, a => { a.radius = 0.4f; a.height = 1.8f; });
            // The capsule matches the agent's 0.4 m radius and 1.8 m height. Its centre at 0.9 m
            // puts its base at the root's origin.
            Add<CapsuleCollider>(root, c => { c.center = new Vector3(0, 0.9f, 0); c.radius = 0.4f; c.height = 1.8f; });
            var ai = Add<T>(root);
            var model = Obj("Model", root, tag: "Enemy");
            Animator(model, ZombieAnim);
            // The Model child holds the Animator, and AnimatorToCBase points back to the AI on the
            // root.
            Add<AnimatorToCBase>(model, a => a.CBase = ai);
            // A single material is shared by every mesh of this zombie. Ghosts get white at alpha
            // 0.2; every other kind is gray.
            var skin = Mat(typeof(T) == typeof(GhostAI) ? new Color(1, 1, 1, 0.2f) : Color.gray);
            // Each mesh is a child of Model named after its part, for example "Head Mesh".
            GameObject Mesh(string part) => Add<SkinnedMeshRenderer>(Obj(part + " Mesh", model), r => r.material = skin).gameObject;
            Mesh("Torso");
            // Every hit collider gets a kinematic Rigidbody. Only limbs get a gib, a blood spurt,
            // a mesh and a ZallaRexCJoint that links them, so Pelvis and Body have no mesh of
            // their own besides Torso.
            Collider Joint(string key, Collider shape, bool limb, float healthMult)
            {
                Add<Rigidbody>(shape.gameObject, r => { r.isKinematic = true; r.mass = 8f; r.drag = 0.5f; });
                if (limb)
                {
                    var gib = Obj(key + " Gib", shape.gameObject);
                    // The gib starts inactive, and its spurt's ParticleSystemDestroyer starts
                    // disabled.
                    gib.SetActive(false);
                    Add<Rigidbody>(gib);
                    Add<SphereCollider>(gib, c => c.radius = 0.1f);
                    var spurt = Obj("Blood Spurt", gib);
                    Particles(spurt, 1f);
                    Add<ParticleSystemDestroyer>(spurt, d => d.enabled = false);
                    Add<ZallaRexCJoint>(shape.gameObject, j => { j.LinkedRenderer = new[] { Mesh(key) }; j.Gib = gib; j.JointMaxHealthMult = healthMult; });
                }
                return shape;
            }
            // Box and Limb parent their colliders to the root, not to Model, at depth 0, tagged
            // Enemy and on the Joints layer.
            Collider Box(string n, float x, float y, Vector3 size) => Add<BoxCollider>(Obj(n, root, x, y, 0, "Enemy", "Joints"), c => c.size = size);
            Collider Limb(string n, float x, float y, float r, float h) => Add<CapsuleCollider>(Obj(n, root, x, y, 0, "Enemy", "Joints"), c => { c.radius = r; c.height = h; });
            ai.Joint_Pelvis = Joint("Pelvis", Box("Pelvis", 0, 0.95f, new Vector3(0.35f, 0.2f, 0.25f)), false, 1);
            ai.Joint_Body = Joint("Body", Box("Body", 0, 1.3f, new Vector3(0.4f, 0.5f, 0.25f)), false, 1);
            // The head is the only limb with a health multiplier of 1. Hips, legs, shoulders and
            // arms use 0.5.
            ai.Joint_Head = Joint("Head", Add<SphereCollider>(Obj("Head", root, 0, 1.68f, 0, "Enemy", "Joints"), c => c.radius = 0.13f), true, 1f);
            foreach (var side in new[] { "R", "L" })
            {
                // The sign mirrors each side: for example, RHip sits at x 0.12 and LHip at x
                // -0.12.
                float x = side == "R" ? 1 : -1;
                var hip = Joint(side + "Hip", Limb(side + "Hip", 0.12f * x, 0.7f, 0.08f, 0.4f), true, 0.5f);
                var leg = Joint(side + "Leg", Limb(side + "Leg", 0.12f * x, 0.3f, 0.07f, 0.45f), true, 0.5f);
                var shoulder = Joint(side + "Shoulder", Limb(side + "Shoulder", 0.28f * x, 1.42f, 0.07f, 0.3f), true, 0.5f);
                var arm = Joint(side + "Arm", Limb(side + "Arm", 0.3f * x, 1.12f, 0.06f, 0.35f), true, 0.5f);
                if (side == "R") { ai.Joint_Right_Hip = hip; ai.Joint_Right_Leg = leg; ai.Joint_Right_Shoulder = shoulder; ai.Joint_Right_Arm = arm; }
                else { ai.Joint_Left_Hip = hip; ai.Joint_Left_Leg = leg; ai.Joint_Left_Shoulder = shoulder; ai.Joint_Left_Arm = arm; }
            }
            // The first seven characters are dropped, so "Zombie_Runner" gives "runner" and sound
            // names such as "runner_idle1". Every call in Make passes the "Zombie_" prefix, and a
            // shorter name would make Substring throw.
            string kind = name.Substring(7).ToLower();
            ai._maxhp = hp; ai.AtkDamage = damage; ai.AttackStartDist = reach; ai.WalkSpeed = walk; ai.RunSpeed = run; ai.Detection_RunStart = runFrom;
            ai.AC_Idle = Sounds(kind + "_idle1", kind + "_idle2"); ai.AC_Attack = Sounds(kind + "_attack1", kind + "_attack2");
            ai.AC_Pain = Sounds(kind + "_pain1", kind + "_pain2"); ai.AC_Death = Sounds(kind + "_death");
            // AC_Custom gets the same "Berserker_Rage" clip for every kind of zombie, not only the
            // Berserker.
            ai.AC_Foot = Sounds(kind + "_step1", kind + "_step2"); ai.AC_Custom = Sounds("Berserker_Rage");
            extra?.Invoke(ai);
            return root;
        }

        /// <summary>
        /// The bile is a trigger sphere with a looping trail that deals 8 damage. It comes back as
        /// a prefab that the Hydra stores as its Projectile.
        /// </summary>
        static GameObject HydraBile()
        {
            var g = Obj("Hydra Bile");
            Add<Rigidbody>(g);
            Add<SphereCollider>(g, c => { c.radius = 0.15f; c.isTrigger = true; });
            var trail = Particles(Obj("Bile Trail", g), 1f, true);
            Add<HydraProjectile>(g, h => { h.Damage = 8; h.ParticleObject = trail; h.BileHit = Sound("bile_hit"); h.BileHitObject = Prefab(Effect("Bile Splash", 0.5f, "bile_splash")); });
            return Prefab(g);
        }

        static void Rages(BerserkerAI b)
        {
            // The glow sits at chest height, 1.3 m. Its particles do not play on awake, and its
            // red light starts off.
            var rage = Obj("Rage Glow", b.gameObject, 0, 1.3f);
            b.PS_Raged = Particles(rage, 1f, true, false);
            Add<Light>(rage, l => { l.color = Color.red; l.range = 4; l.enabled = false; });
            // Both eye objects sit at 1.7 m and both start active.
            b.GO_NotRaged = new[] { Obj("Calm Eyes", b.gameObject, 0, 1.7f) };
            b.GO_Raged = new[] { Obj("Raging Eyes", b.gameObject, 0, 1.7f) };
        }

        static void Crowned(KingAI k)
        {
            k.AC_Raged = Sounds("king_roar1", "king_roar2");
            k.FoleyAC = Add<AudioSource>(Obj("Foley", k.gameObject));
            k.FootAC = Add<AudioSource>(Obj("Feet", k.gameObject));
            k.FootParticle = Particles(Obj("Foot Dust", k.gameObject), 1f, true);
            // The throw hand sits 2.5 m up, 0.5 m to the side and 0.3 m forward of the King's
            // root.
            k.ThrowHand = Obj("Throw Hand", k.gameObject, 0.5f, 2.5f, 0.3f).transform;
            var rock = Obj("King Rock");
            Add<Rigidbody>(rock, r => r.mass = 5f);
            Add<SphereCollider>(rock, c => c.radius = 0.4f);
            Add<KingProjectile>(rock, p => { p.Damage = 25; p.HitParticle = Prefab(Effect("Rock Shatter", 0.5f, "rock_break")); });
            // The rock's hard-bounce threshold is 5, against 3 for grenades.
            Add<SoundOnBounce>(rock, s => { s.LightBounce = Sounds("rock_bounce_light"); s.HardBounce = Sounds("rock_bounce_hard"); s.HardBounceThres = 5f; });
            k.Rock = Prefab(rock);
        }
        #endregion

        #region Weapons
        /// <summary>
        /// The fire modes are flags combined with bitwise or, so Rifle weapons allow auto, single
        /// and burst.
        /// </summary>
        public static void Rifle(WeaponProperties w)
        {
            w.Type = WeaponProperties.WeaponType.OneShot; w.FMode = WeaponProperties.WeaponFireMode.Auto | WeaponProperties.WeaponFireMode.Single | WeaponProperties.WeaponFireMode.Burst;
            w.MagAmmoSize = 30; w.MaxAmmo = 120; w.RoundsPerSecond = 10; w.ShotCount = 3; w.Penetration = 1; w.BaseDamage = 34; w.MaxRange = 100;
            w.Acc_Normal = 80; w.Acc_Aim = 95; w.Acc_Moving = 60; w.Acc_Crouch = 85; w.Acc_MissFactor = 0.1f; w.PlayerKick = 1; w.EnemyKick = 1;
        }

        /// <summary>
        /// OneByOne reload is what makes Weapon pick ShotgunAnim. ShotCount 8 gives eight pellets
        /// per shot.
        /// </summary>
        public static void Shotgun(WeaponProperties w)
        {
            w.Type = WeaponProperties.WeaponType.MultiShot; w.FMode = WeaponProperties.WeaponFireMode.Single; w.RMode = WeaponProperties.WeaponReloadMode.OneByOne;
            w.CustomTag = "Shotgun"; w.AnimatorAmmoCount = true; w.MagAmmoSize = 8; w.MaxAmmo = 32; w.RoundsPerSecond = 1.5f; w.ShotCount = 8;
            w.BaseDamage = 20; w.MaxRange = 40; w.Acc_Normal = 60; w.Acc_Aim = 70; w.Acc_Moving = 50; w.Acc_MissFactor = 0.3f; w.PlayerKick = 4; w.EnemyKick = 3;
        }

        /// <summary>
        /// Weapon picks the sniper function, override animations and laser by the name "AWP", not
        /// by anything set here.
        /// </summary>
        public static void Sniper(WeaponProperties w)
        {
            w.Type = WeaponProperties.WeaponType.OneShot; w.FMode = WeaponProperties.WeaponFireMode.Single; w.HideCross = true; w.NoPlusOne = true;
            w.MagAmmoSize = 5; w.MaxAmmo = 30; w.RoundsPerSecond = 1f; w.Penetration = 2; w.BaseDamage = 150; w.MaxRange = 300;
            w.Acc_Normal = 70; w.Acc_Aim = 100; w.Acc_Moving = 30; w.Acc_MissFactor = 0.5f; w.PlayerKick = 5; w.EnemyKick = 4;
        }

        public static void Launcher(WeaponProperties w)
        {
            w.Type = WeaponProperties.WeaponType.Throw; w.FMode = WeaponProperties.WeaponFireMode.Single; w.CustomTag = "Explosive";
            w.MagAmmoSize = 1; w.MaxAmmo = 10; w.RoundsPerSecond = 1f; w.BaseDamage = 200; w.MaxRange = 150;
            w.Acc_Normal = 90; w.Acc_Aim = 95; w.Acc_Moving = 70; w.Acc_MissFactor = 0.5f; w.PlayerKick = 3; w.EnemyKick = 5;
            // Each call builds a new Launcher Grenade prefab that explodes on collision with 0
            // damage and a 6 m radius. Make and Scenes.Player each call it once.
            w.ThrowObject = Prefab(Explosive("Launcher Grenade", ExplosiveFunction.TriggerCondition.Collision, 0, 6f, 0f));
        }

        public static void Melee(WeaponProperties w)
        {
            w.Type = WeaponProperties.WeaponType.Melee; w.FMode = WeaponProperties.WeaponFireMode.Single;
            // No magazine or ammo fields are set, so melee weapons keep whatever defaults
            // WeaponProperties has.
            w.RoundsPerSecond = 2f; w.BaseDamage = 60; w.MaxRange = 2f; w.EnemyKick = 2;
        }

        /// <summary> A weapon: properties, function, animator, sounds, muzzle flash. </summary>
        public static GameObject Weapon(string name, Action<WeaponProperties> kind, GameObject parent = null)
        {
            var g = Obj(name, parent);
            // kind runs inside the setter after the name fields, so p.Type is already set when the
            // next line reads it.
            var p = Add<WeaponProperties>(g, w => { w.WeaponName = name; w.SpriteName = name; kind(w); });
            bool melee = p.Type == WeaponProperties.WeaponType.Melee, sniper = name == "AWP";
            // The variable holds either function component, and both share the fields used below.
            var f = sniper ? Add<WFVariant_Sniper>(g) : Add<WeaponFunction>(g);
            string s = name.ToLower();
            f.Sound_Firing = melee ? Sounds(s + "_swing1", s + "_swing2") : Sounds(s + "_fire1", s + "_fire2");
            f.Sound_Empty = Sound(s + "_empty"); f.Sound_Reload = Sound(s + "_reload"); f.Sound_Miscs = Sounds(s + "_draw");
            // Each melee weapon gets its own controller. Its Slash and Stab clips fire Melee and
            // AltMelee events partway through.
            if (melee)
                Animator(g, Controller("Melee", State("Idle", Clip("Idle", 1f, true)), State("Attack", Clip("Slash", 0.5f, false, "0.2:Melee"), "Shoot"),
                    State("AltAttack", Clip("Stab", 0.8f, false, "0.4:AltMelee"), "Alt")));
            else Animator(g, p.RMode == WeaponProperties.WeaponReloadMode.OneByOne ? ShotgunAnim : GunAnim);
            // Non-melee weapons get a flash 0.6 m forward: 0.05 s of particles that do not play on
            // awake, plus a light that starts off.
            if (!melee)
            {
                var flash = Obj("Muzzle Flash", g, 0, 0, 0.6f);
                Particles(flash, 0.05f, false, false);
                Add<Light>(flash, l => { l.range = 5; l.enabled = false; });
                f.MuzzleFlash = Add<MuzzleFlashComponent>(flash);
            }
            if (sniper)
            {
                // The override indexes GunAnim's states by position: 1 is Reload and 0 is Idle.
                // Reordering the states at the top of Make would swap which clip gets replaced.
                var over = new AnimatorOverrideController(GunAnim) { name = "Sniper" };
                over[GunAnim.states[1].clip] = Clip("Sniper_Reload", 3f);
                over[GunAnim.states[0].clip] = Clip("Sniper_Idle", 1f, true);
                f.OverrideAnim = over;
                var laser = Obj("Laser Sight", g, 0.05f, 0, 0.5f);
                Add<LineRenderer>(laser);
                // The laser's ray hits only the Default, Ground and Joints layers, which include
                // the ground and the zombie hit colliders.
                Add<LaserSight>(laser, l => { l.LaserHit = Particles(Obj("Laser Dot", laser), 1f, true, false); l.RayLayer = LayerMask.GetMask("Default", "Ground", "Joints"); });
                // The laser is the object shown when not aiming. The scope overlay is the object
                // shown when aiming, so it starts inactive.
                f.EnableOnNotAim = laser;
                f.EnableOnAim = Obj("Scope Overlay", g);
                f.EnableOnAim.SetActive(false);
            }
            return g;
        }

        /// <summary>
        /// The pickup takes the weapon's name and wraps the weapon as its reward. That is why
        /// Weapon itself never calls Prefab.
        /// </summary>
        static GameObject Pickup(GameObject weapon)
        {
            var g = Obj(weapon.name);
            Add<SphereCollider>(g, c => { c.isTrigger = true; c.radius = 1.5f; });
            // A 1.5 m trigger and a lit 3 m light mark the pickup.
            Light(g, "Indication Light", 3, true);
            Add<DJungleItem>(g, i => i.Reward = Prefab(weapon));
            return Prefab(g);
        }

        static GameObject Explosive(string name, ExplosiveFunction.TriggerCondition trigger, int damage, float radius, float maxDist)
        {
            var g = Obj(name);
            Add<Rigidbody>(g);
            Add<SphereCollider>(g, c => c.radius = 0.08f);
            // The explosion light has a 10 m range and starts off.
            var light = Light(g, "Explosion Light", 10, false);
            var effect = Obj("Explosion", g);
            Particles(effect, 1f, false, false);
            Add<ParticleSystemDestroyer>(effect);
            // The explosion effect is made inactive after its particles and destroyer are added.
            effect.SetActive(false);
            Add<ExplosiveFunction>(g, e =>
            {
                // EffectiveRange is a third of the radius: 7 m gives about 2.33 m, and 6 m gives 2
                // m.
                e.TriggerCond = trigger; e.Damage = damage; e.MaxRange = radius; e.EffectiveRange = radius / 3f; e.MaxDist = maxDist; e.Kick = 2f;
                // The ParticleSystem is fetched from the effect object that Particles set up just
                // above.
                e.ExplosionSound = Sound("explosion", 2f); e.ExplosiveLight = light; e.ExplosionEffect = effect.GetComponent<ParticleSystem>();
            });
            Add<AudioSource>(g);
            Add<SoundOnBounce>(g, s => { s.LightBounce = Sounds("grenade_bounce_light"); s.HardBounce = Sounds("grenade_bounce_hard"); s.HardBounceThres = 3f; });
            return g;
        }
        #endregion
    }
}
