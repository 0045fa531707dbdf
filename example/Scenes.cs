// The example's scenes, as the Unity scenes would hold them: 0 Title, 1 Game, 2 TestMap.
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityStandardAssets.Characters.FirstPerson;
using static Example.Build;

namespace Example
{
    public static class Scenes
    {
        /// <summary>
        /// The flag makes Register safe to call more than once: later calls return at once.
        /// </summary>
        static bool registered;

        /// <summary> Registers the resources and the three scenes with the player (once). </summary>
        public static void Register()
        {
            if (registered) return;
            registered = true;
            // Make is handed over before the scenes, whose builders read the prefab fields it
            // fills.
            Host.Build(Prefabs.Make);
            Host.Scene(0, "Title", Title);
            Host.Scene(1, "Game", Game);
            Host.Scene(2, "TestMap", TestMap);
        }

        /// <summary>
        /// Builds the title UI and fills TitleUIComp's fields. Every fading widget gets a disabled
        /// tween for TitleUIComp to start.
        /// </summary>
        static void Title()
        {
            var root = Obj("UI Root");
            var title = Add<TitleUIComp>(root);
            title.BlackOut = Widget<UI2DSprite>(root, "BlackOut");
            FadeTween(title.BlackOut, 0f, 1f, 1f);
            title.MenuPanel = Panel(root, "Menu");
            FadeTween(title.MenuPanel, 0f, 1f, 1f);
            // Each button is a label with a 2D collider and a UIButton that calls the named method
            // on TitleUIComp. The command "click Start" finds it by its object name.
            foreach (var (name, method) in new[] { ("Start", "StartBtn"), ("Quit", "QuitGame") })
            {
                var button = Label(title.MenuPanel.gameObject, name, name).gameObject;
                Add<BoxCollider2D>(button);
                Add<UIButton>(button).onClick.Add(new EventDelegate(title, method));
            }
            // The synopsis panel starts at alpha 0, so its lines are hidden until it fades in,
            // even though each line also has its own tween.
            title.SynopsisPanel = Panel(root, "Synopsis", 0f);
            FadeTween(title.SynopsisPanel, 0f, 1f, 1f);
            // Every line is named "Synopsis Line", starts at alpha 0 and gets its own 1 s fade-in.
            foreach (var line in new[] { "2031. The jungle outbreak spread faster than anyone feared.", "You are the last of the recovery team.", "Hold the clearing until the King comes." })
                FadeTween(Label(title.SynopsisPanel.gameObject, "Synopsis Line", line, 0f), 0f, 1f, 1f);
            title.LoadingText = Label(root, "Loading Text", "Loading...", 0f);
            FadeTween(title.LoadingText, 0f, 1f, 0.5f);
            title.FillBar = Widget<UISprite>(root, "Fill Bar");
            // The fill bar starts empty, and Look prints it as a percentage.
            title.FillBar.fillAmount = 0f;
            title.StartNotify = Label(root, "Start Notify", "Press any key to start", 0f);
            FadeTween(title.StartNotify, 0f, 1f, 0.5f);
        }

        static void Game()
        {
            var player = World();
            var spawner = Add<ESpawner>(Obj("Spawner"), s =>
            {
                // The spawner waits 5 s before each wave, spaces spawns 2 s apart and runs 3
                // waves.
                s.BeforeWaveDelay = 5; s.SpawnDelay = 2; s.TotalWaves = 3;
                s._Z_Runner = Prefabs.Runner; s._Z_Ghost = Prefabs.Ghost; s._Z_Hydra = Prefabs.Hydra; s._Z_Berserker = Prefabs.Berserker; s._Z_Boss = Prefabs.King;
                // Dead_Zombies is an empty object that the spawner uses as a parent transform.
                s._I_AMMOBOX = Prefabs.AmmoBox; s.Dead_Zombies = Obj("Dead Zombies").transform;
            });
            // The two weapon crates stand at world positions (8, 12) and (-12, 8).
            foreach (var (x, z) in new[] { (8f, 12f), (-12f, 8f) })
            {
                var crate = Obj("Weapon Crate", null, x, 0, z);
                Add<BoxCollider>(crate, c => { c.center = new Vector3(0, 0.5f, 0); c.size = Vector3.one; });
                var sparkle = Particles(Obj("Crate Sparkle", crate, 0, 1f), 1f, true);
                // Each crate shows its weapon 1.2 m above its origin, with a lit 4 m light and
                // looping sparkles.
                Add<WeaponCrate>(crate, w => { w._Particle = sparkle; w.WeaponPosition = Obj("Weapon Position", crate, 0, 1.2f).transform; w._Lights = new[] { Light(crate, "Crate Light", 4, true) }; });
            }
        }

        static void TestMap()
        {
            World();
            // The test map object sits at z 20, so its children are offset from there.
            var map = Obj("Test Map Function", null, 0, 0, 20);
            // The zombie spawn point ends up at world z 25.
            Add<TestMapFunction>(map, t => t.ZombieSpawnPosition = Obj("Zombie Spawn Position", map, 0, 0, 5));
            // The hidden spawns are tagged spawn_hidden and land at world (-15, 30), (15, 30) and
            // (0, 45).
            foreach (var (x, z) in new[] { (-15f, 10f), (15f, 10f), (0f, 25f) }) Obj("Hidden Spawn", map, x, 0, z, "spawn_hidden");
        }

        /// <summary> What the game and test maps share: ground, player, HUD, music. </summary>
        static DJunglePlayer World()
        {
            // The ground is tagged Mat_Dirt and sits on the Ground layer, which the sniper laser's
            // ray mask includes.
            Add<TerrainCollider>(Obj("Ground", tag: "Mat_Dirt", layer: "Ground"));
            var music = Obj("Audio Manager");
            Add<AudioManager>(music, a =>
            {
                // The music source does not loop, and the clip lengths below are in seconds.
                a.BGMSource = Add<AudioSource>(Obj("BGM", music), s => s.loop = false);
                a.MESource = Add<AudioSource>(Obj("ME", music));
                a.BGM_Fight = new[] { Sound("bgm_fight_jungle", 90f), Sound("bgm_fight_swarm", 90f), Sound("bgm_fight_hunt", 90f) };
                a.BGM_Boss = Sound("bgm_boss_king", 120f);
                a.BGM_Resupply = new[] { Sound("bgm_resupply_calm", 60f), Sound("bgm_resupply_camp", 60f) };
                a.ME = new[] { Sound("WaveComplete", 4f) };
            });
            var player = Player();
            HUD();
            return player;
        }

        static DJunglePlayer Player()
        {
            // The player root holds the controller, collider and DJunglePlayer. The camera child
            // holds view, audio and effects.
            var g = Obj("Player", tag: "Player", layer: "PlayerLayer");
            Add<CharacterController>(g, c => { c.center = new Vector3(0, 0.9f, 0); c.radius = 0.4f; c.height = 1.8f; });
            Add<FirstPersonController>(g, f => f.lookSensitivity = 1f);
            var p = Add<DJunglePlayer>(g);
            p._maxhp = 100;
            p.AC_Pain = Sounds("pl_hurt1", "pl_hurt2");
            p.AC_Death = Sounds("pl_death");
            // Fourteen custom clips are set in a fixed order: low-health voice, pain, painful, the
            // syringe and two ammo pickups.
            p.AC_Custom = Sounds("pl_vo_ent_lowhp01", "pl_vo_ent_lowhp02", "pl_vo_ent_lowhp03", "pl_vo_pain01", "pl_vo_pain02", "pl_vo_pain03",
                "pl_vo_painful01", "pl_vo_painful02", "pl_vo_painful03", "pl_vo_painful04", "pl_vo_painful05", "Syringe", "ammo_pickup_01", "ammo_pickup_02");
            // This reads the ParticleSystem on the Bullet Trail prefab, so Prefabs.Make must have
            // run before this scene is built.
            p.BulletEffect = Prefabs.BulletEffect.GetComponent<ParticleSystem>();
            p.GrenadeObject = Prefabs.Grenade;
            p.FireAS = Add<AudioSource>(Obj("Fire Audio", g));

            // The camera sits at eye height, 1.6 m, and carries the MainCamera tag.
            var cam = Obj("Main Camera", g, 0, 1.6f, 0, "MainCamera");
            Add<Camera>(cam, c => c.fieldOfView = 60);
            Add<AudioSource>(cam, a => { a.clip = Sound("heartbeat", 1f); a.loop = true; });
            var profile = new PostProcessProfile { name = "Normal" };
            // The profile holds four effect settings: colour grading, depth of field, grain and
            // vignette.
            profile.AddSettings<ColorGrading>(); profile.AddSettings<DepthOfField>(); profile.AddSettings<Grain>(); profile.AddSettings<Vignette>();
            Add<PostProcessVolume>(cam, v => v.profile = profile);
            // Both audio filters are added disabled.
            Add<AudioReverbFilter>(cam, f => f.enabled = false);
            Add<AudioLowPassFilter>(cam, f => f.enabled = false);
            Add<Rigidbody>(cam, r => r.isKinematic = true);
            // A kinematic Rigidbody with a 0.2 m trigger sphere gives the camera its own trigger
            // volume.
            Add<SphereCollider>(cam, c => { c.radius = 0.2f; c.isTrigger = true; });
            Add<PlayerCameraControl>(cam);

            p.WeaponHolder = Obj("Weapon Holder", cam);
            p.WeaponSlots = new GameObject[3];
            // All three slots share the same local offset in front of the camera.
            for (int i = 0; i < 3; i++) p.WeaponSlots[i] = Obj("Slot " + (i + 1), p.WeaponHolder, 0.2f, -0.2f, 0.3f);
            // Slot 1 holds the rifle, slot 2 holds the shotgun, sniper and launcher, and slot 3
            // holds the machete. The M79 call builds another Launcher Grenade prefab.
            Prefabs.Weapon("M4A1", Prefabs.Rifle, p.WeaponSlots[0]);
            Prefabs.Weapon("M870", Prefabs.Shotgun, p.WeaponSlots[1]);
            Prefabs.Weapon("AWP", Prefabs.Sniper, p.WeaponSlots[1]);
            Prefabs.Weapon("M79", Prefabs.Launcher, p.WeaponSlots[1]);
            Prefabs.Weapon("Machete", Prefabs.Melee, p.WeaponSlots[2]);

            p.GrenadeHand = Obj("Grenade Hand", p.WeaponHolder);
            // The throw clip fires SpawnGrenade at 0.4 s of its 0.8 s length.
            Animator(p.GrenadeHand, Controller("Grenade Hand", State("Idle", Clip("Idle", 1f, true)), State("Throw", Clip("Throw", 0.8f, false, "0.4:SpawnGrenade"), "Shoot")));
            Add<DSpawnGrenade>(p.GrenadeHand);
            p.GrenadeHand.SetActive(false);
            p.SyringeHand = Obj("Syringe Hand", p.WeaponHolder);
            // At 0.6 s the heal clip fires Send with the parameter "SyringeApplied", and
            // AnimMessageRedirect is pointed at the player object.
            Animator(p.SyringeHand, Controller("Syringe Hand", State("Idle", Clip("Idle", 1f, true)), State("Heal", Clip("Heal", 1f, false, "0.6:Send:SyringeApplied"), "Shoot")));
            Add<AnimMessageRedirect>(p.SyringeHand, r => r.MessageTarget = g);
            // Both hands start inactive.
            p.SyringeHand.SetActive(false);
            // The flashlight is a 30 m spot light on the camera that starts off.
            p.FlashLight = Light(cam, "Flash Light", 30, false, LightType.Spot).gameObject;
            return p;
        }

        static void HUD()
        {
            var root = Obj("UI Root");
            var ui = Add<MainUI>(root);
            ui.WarningColor = Color.red; ui.CautionColor = Color.yellow; ui.NormalColor = Color.white;
            // The HUD's width and height values are 1920 by 1080, and the crosshair starts in
            // Normal mode.
            ui.WidthValue = 1920; ui.HeightValue = 1080; ui.CMode = MainUI.CrossHairMode.Normal;
            var hud = Panel(root, "HUD");
            // The HUD fades from 1 to 0 over 2 s once enabled, and it is the one object listed in
            // HideWhenDead.
            FadeTween(hud, 1f, 0f, 2f);
            ui.HideWhenDead = new[] { hud };
            var h = hud.gameObject;
            ui.Label_Health = Label(h, "Health", "100");
            ui.Label_Ammo_Loaded = Label(h, "Ammo Loaded", "0");
            // The ammo tween runs from white to white; other code can change its colours.
            ColorTween(ui.Label_Ammo_Loaded, Color.white, Color.white, 0.25f);
            ui.Label_Ammo_Remaining = Label(h, "Ammo Remaining", "0");
            ui.Label_Plus_One_Ammo = Label(h, "Plus One Ammo", "");
            // The weapon name starts hidden and fades in over 0.25 s.
            ui.Label_Weapon_Name = Label(h, "Weapon Name", "", 0f);
            FadeTween(ui.Label_Weapon_Name, 0f, 1f, 0.25f);
            Add<UIPlayTween>(ui.Label_Weapon_Name.gameObject);
            ui.WModeIcon = Widget<UISprite>(h, "Fire Mode Icon");
            ui.SyringeMeter = Widget<UI2DSprite>(h, "Syringe Meter");
            ui.SyringeMeter.fillAmount = 1f;
            // The syringe meter starts full, with a tween from green to white.
            ColorTween(ui.SyringeMeter, Color.green, Color.white, 0.5f);
            ui.Cross_Left = Widget<UI2DSprite>(h, "Cross Left"); ui.Cross_Right = Widget<UI2DSprite>(h, "Cross Right");
            ui.Cross_Up = Widget<UI2DSprite>(h, "Cross Up"); ui.Cross_Down = Widget<UI2DSprite>(h, "Cross Down");
            ui.GrenadeIcons = Obj("Grenade Icons", h);
            // Five grenade icons are created. Look counts the white ones as grenades held.
            for (int i = 0; i < 5; i++) Widget<UI2DSprite>(ui.GrenadeIcons, "Grenade Icon");
            // Both flashes start at alpha 0. Their tweens drop from 0.6 to 0 over 0.5 s.
            ui.DamageFlash = FadeTween(Widget<UI2DSprite>(root, "Damage Flash", 0f), 0.6f, 0f, 0.5f).gameObject;
            ui.HealFlash = FadeTween(Widget<UI2DSprite>(root, "Heal Flash", 0f), 0.6f, 0f, 0.5f).gameObject;
            // The child order Arrow, Icon, Distance, Title matters: Look reads children 2 and 3 as
            // text labels.
            ui.ObjectiveMarker = Obj("Objective Marker", root);
            Widget<UI2DSprite>(ui.ObjectiveMarker, "Arrow");
            Widget<UI2DSprite>(ui.ObjectiveMarker, "Icon");
            Label(ui.ObjectiveMarker, "Distance", "");
            Label(ui.ObjectiveMarker, "Title", "");
            // The marker starts inactive, so Look prints "-" for the objective.
            ui.ObjectiveMarker.SetActive(false);
            var grab = Widget<UI2DSprite>(root, "Grab Screen", 0f);
            FadeTween(grab, 0f, 1f, 0.3f);
            // The grab overlay scales from 1.5 down to 1 while it fades in, both over 0.3 s.
            Add<TweenScale>(grab.gameObject, t => { t.from = Vector3.one * 1.5f; t.to = Vector3.one; t.duration = 0.3f; t.enabled = false; });
            ui.ScreenFX_Grab = grab.gameObject;
            ui.ScreenFX_Grab.SetActive(false);
            ui.ScreenFX_Poison = FadeTween(Widget<UI2DSprite>(root, "Poison Screen", 0f), 0f, 0.7f, 1f).gameObject;
            ui.ScreenParticle_Poison = Particles(Obj("Poison Bubbles", root), 1f, true, false);
            // The pause panel starts at alpha 0. Look reports it as shown once its alpha is above
            // 0.
            ui.PausePanel = Panel(root, "Pause", 0f);
            Label(ui.PausePanel.gameObject, "Paused", "PAUSED - Escape to resume, Y to quit");
            // The wave label starts at alpha 0, and Look prints "-" until it fades in.
            ui.WavePanel = Add<UIWavePanel>(Obj("Wave Panel", root), w => w.Label_Wave = Label(w.gameObject, "Wave Title", "", 0f));
            FadeTween(ui.WavePanel.Label_Wave, 0f, 1f, 0.5f);
        }
    }
}
