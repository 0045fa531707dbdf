/*
 * Plays each job end to end through the Play helpers: a test loads a scene, or the quiet game
 * scene with its waves stopped, drives input with Do and simulated time with Wait, then asserts on
 * scene objects, HUD labels, heard clips and engine state. Play.Scene resets the static input,
 * time scale, spawner skip flag, grab flag and random seed, runs one frame, then clears
 * Host.Errors and Host.Heard, so each test starts alike. Tests run one at a time because these
 * statics are shared. Checks like z == null rely on Unity's equality, which is true once an object
 * is destroyed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Play;

/// <summary> One test a job (shared/jobs.md), played from the example's scenes as a player would. </summary>
public class JobTests
{
    [Fact]
    public void J01_TitleShowsSynopsisLoadsAndStartsOnAnyKey_QuitEnds()
    {
        Scene(0);
        var title = One<TitleUIComp>();
        Do("click Start");
        // After 4 seconds the first synopsis line has faded in and the third hasn't. The further
        // 21 seconds fill the bar and show the prompt while Title is still active, so only the key
        // press leaves it.
        Wait(4);
        var lines = title.SynopsisPanel.GetComponentsInChildren<UILabel>();
        Assert.True(lines[0].alpha > 0.99f && lines[2].alpha < 0.01f);
        Wait(21);
        Assert.Equal(1f, title.FillBar.fillAmount);
        Assert.True(title.StartNotify.alpha > 0.99f);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Do("press Space");
        Wait(0.5f);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Scene(0);
        Do("click Quit");
        Assert.True(Host.QuitRequested);
        // QuitRequested is static on Host and would leak into the next test that checks it.
        Host.QuitRequested = false;
    }

    [Fact]
    public void J02_WaveSpawnsAroundThePlayer_KillsCountDown_LastKillCompletes()
    {
        Scene(1);
        int remaining = 0;
        // ESpawner's events are static, so the handler is removed at the end, or it would keep
        // writing here during later tests.
        ZallaRex.Events.EnemyNumberUpdate count = n => remaining = n;
        ESpawner.ENumberUpdate += count;
        // 5.5 seconds reaches wave one's label. Two more let its zombies spawn 40 to 80 units from
        // the world origin.
        Wait(5.5f);
        Assert.Equal("WAVE 1", One<UIWavePanel>().Label_Wave.text);
        Wait(2);
        var first = All<ZombieAI>();
        Assert.NotEmpty(first);
        Assert.All(first, z => Assert.InRange(z.transform.position.magnitude, 40f, 80f));
        Kill(first[0]);
        // One kill reports 57 left, matching the 58 zombies the wave-one rule test counts.
        Assert.Equal(57, remaining);
        ClearWave();
        ESpawner.ENumberUpdate -= count;
        Assert.Equal("WAVE CLEARED", One<UIWavePanel>().Label_Wave.text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J03_ResupplyUnlocksACrateObjective_CountsDown_ThenNextWave_BossAfterTheLast()
    {
        Scene(1);
        int seconds = 0;
        bool boss = false;
        ZallaRex.Events.ResupplyTimer timer = t => seconds = t;
        ZallaRex.Events.WaveReady ready = (w, n, b) => boss = b;
        ESpawner.RTimer += timer;
        ESpawner.WReady += ready;
        Wait(5.5f);
        ClearWave();
        Assert.True(Heard("WaveComplete"));
        // Right after the clear, the jingle has played, the resupply countdown starts at 60, and
        // an AK-47 crate is out.
        Assert.Equal(60, seconds);
        Assert.Equal("AK-47(Clone)", One<DJungleItem>().name);
        Wait(1);
        Assert.Equal("Supply", Label("Title"));
        Wait(10);
        // One second plus ten after the clear leaves 60 - 11 = 49.
        Assert.Equal(49, seconds);
        for (int wave = 2; wave <= 4; wave++)
        {
            // Skip is set anew for each wave to cut the countdown short. 6.5 seconds then shows
            // the next label, and the fourth wave is named THE KING and left uncleared.
            ESpawner.Skip = true;
            Wait(6.5f);
            Assert.Equal(wave == 4 ? "THE KING" : "WAVE " + wave, One<UIWavePanel>().Label_Wave.text);
            if (wave < 4) ClearWave();
        }
        ESpawner.RTimer -= timer;
        ESpawner.WReady -= ready;
        // boss keeps the last WaveReady flag, which the fourth wave must raise along with the boss
        // track.
        Assert.True(boss);
        Assert.Equal("bgm_boss_king", One<AudioManager>().BGMSource.clip.name);
    }

    [Fact]
    public void J04_ShotLowersLoadedAmmoAndDamagesTheZombieInSight()
    {
        Quiet();
        // The zombie is held still by Zombie, so the one shot must take 30 to 29 loaded and leave
        // it hurt but alive.
        var z = Zombie(Example.Prefabs.Runner, 10);
        Do("press Fire1");
        Assert.Equal("29", Label("Ammo Loaded"));
        Assert.InRange(z.CurrentHP, 1, 99);
    }

    [Fact]
    public void J05_FireModesCycleWithIcon_BurstFiresShotCount_SniperStaysSingle()
    {
        Quiet();
        // From the starting mode, one press gives Single and a second gives Burst, each with its
        // icon.
        Do("press Mouse2");
        Assert.Equal("Icon_Single", One<MainUI>().WModeIcon.spriteName);
        Do("press Mouse2");
        Assert.Equal(WeaponProperties.WeaponFireMode.Burst, Gun.CurrentFMode);
        Assert.Equal("Icon_Burst", One<MainUI>().WModeIcon.spriteName);
        Do("press Fire1");
        Wait(1);
        // One trigger press in Burst spends ShotCount rounds.
        Assert.Equal(30 - Gun.ShotCount, Gun.CurrentAmmo);
        // Alpha2 twice passes the M870 to the AWP, whose mode stays Single when cycled.
        Do("press Alpha2"); Wait(1); Do("press Alpha2"); Wait(1);
        Do("press Mouse2");
        Assert.Equal("AWP", Gun.WeaponName);
        Assert.Equal(WeaponProperties.WeaponFireMode.Single, Gun.CurrentFMode);
    }

    [Fact]
    public void J06_ReloadRefillsTheMagazinePlusChamberedRound()
    {
        Quiet();
        // Two shots leave 28 loaded. The reload fills the 30 magazine plus one chambered round,
        // taking 3 from a reserve of 120, so the counts are 31 and 117.
        Do("press Fire1"); Wait(0.5f); Do("press Fire1"); Wait(0.5f);
        Do("press R");
        Wait(2.5f);
        Assert.Equal(31, Gun.CurrentAmmo);
        Assert.Equal(117, Gun.CurrentReserveAmmo);
        Assert.Equal("117", Label("Ammo Remaining"));
    }

    [Fact]
    public void J07_AimZoomsShowsAimCrosshairImprovesAccuracyLocksSprint()
    {
        var p = Quiet();
        // ActualAcc is read before aiming because aiming must raise it. The field of view is
        // checked as ranges near 45 and 60 rather than exact values.
        float before = p.ActualAcc;
        Do("press Aim");
        Wait(1);
        Assert.InRange(Camera.main.fieldOfView, 44.5f, 46f);
        Assert.Equal(MainUI.CrossHairMode.Aim, One<MainUI>().CMode);
        Assert.True(p.ActualAcc > before);
        Assert.True(p.GetComponent<UnityStandardAssets.Characters.FirstPerson.FirstPersonController>().mod_LockSprint);
        Do("press Aim");
        Wait(1);
        Assert.Equal(MainUI.CrossHairMode.Normal, One<MainUI>().CMode);
        Assert.InRange(Camera.main.fieldOfView, 59f, 60.5f);
    }

    [Fact]
    public void J08_SlotKeysDrawOtherWeapons_SameKeyCycles_QGoesBack()
    {
        var p = Quiet();
        // Alpha2 draws the M870 (8 loaded), and again the AWP. Q returns to the weapon held
        // before. Afterwards only one slot object is active.
        Do("press Alpha2"); Wait(1);
        Assert.Equal("M870", Gun.WeaponName);
        Assert.Equal("M870", Label("Weapon Name"));
        Assert.Equal("8", Label("Ammo Loaded"));
        Do("press Alpha2"); Wait(1);
        Assert.Equal("AWP", Gun.WeaponName);
        Do("press Q"); Wait(1);
        Assert.Equal("M870", Gun.WeaponName);
        Assert.Single(p.WeaponSlots.Where(s => s.activeSelf));
    }

    [Fact]
    public void J09_LauncherProjectileExplodesOnContact_DamagesZombies_Scorch_Shake()
    {
        var p = Quiet();
        // Three presses step through the M870 and AWP to the M79.
        for (int i = 0; i < 3; i++) { Do("press Alpha2"); Wait(1); }
        Assert.Equal("M79", Gun.WeaponName);
        var z = Zombie(Example.Prefabs.Runner, 5);
        Do("press Fire1");
        Wait(0.6f);
        // The blast 5 units ahead must kill or hurt the zombie and also reach the player at the
        // origin.
        Assert.True(z.Dead || z.CurrentHP < 100);
        Assert.True(Heard("explosion"));
        Assert.Contains(All<GameObject>(), g => g.name == "ScorchDecal(Clone)");
        // Shake moves the camera off the (0, 1.6, 0) local position it holds at rest.
        Assert.NotEqual(new Vector3(0, 1.6f, 0), Camera.main.transform.localPosition);
        Assert.True(p.CurrentHP < 100);
    }

    [Fact]
    public void J10_MeleeHitsZombiesInReach_AltAttackHitsHarder()
    {
        Quiet();
        Do("press Alpha3"); Wait(1);
        Assert.Equal("Machete", Gun.WeaponName);
        // The Berserker at 1.4 units is in reach and starts at 400, so hit is the first blow. 400
        // - hit - CurrentHP isolates the alternate blow, which must be twice that.
        var z = Zombie(Example.Prefabs.Berserker, 1.4f);
        Do("press Fire1"); Wait(0.5f);
        int hit = 400 - z.CurrentHP;
        Assert.True(hit > 0);
        Do("press Aim"); Wait(1);
        Assert.Equal(2 * hit, 400 - hit - z.CurrentHP);
    }

    [Fact]
    public void J11_GrenadeThrownFromHand_ExplodesAfterItsTimer_WeaponBack()
    {
        var p = Quiet();
        Do("press G");
        // The count and the white icons both drop to 4 at once.
        Assert.Equal(4, p.GrenadeCount);
        Assert.Equal(4, One<MainUI>().GrenadeIcons.GetComponentsInChildren<UI2DSprite>().Count(i => i.color == Color.white));
        Wait(0.5f);
        // The weapon is away by 0.5 seconds. The grenade exists by 1.3 seconds and explodes before
        // 4.8, and then the weapon returns.
        Assert.False(p.CurrentWeapon.gameObject.activeSelf);
        Wait(0.8f);
        Assert.Contains(All<GameObject>(), g => g.name == "Hand Grenade(Clone)");
        Wait(3.5f);
        Assert.True(Heard("grenade_bounce_hard"));
        Assert.True(Heard("explosion"));
        Assert.True(p.CurrentWeapon.gameObject.activeSelf);
    }

    [Fact]
    public void J12_SyringeHealsOverTime_MeterRefillsOver15Seconds()
    {
        var p = Quiet();
        // 60 damage leaves 40. Healing reaches 90 by 13 seconds, while the meter, near empty at 2
        // seconds, is full by 18.
        p.DamageHP(60);
        Do("press T");
        Wait(2);
        Assert.True(Heard("Syringe"));
        Assert.True(One<MainUI>().SyringeMeter.fillAmount < 0.2f);
        Wait(11);
        Assert.Equal(90, p.CurrentHP);
        Wait(5);
        Assert.Equal(1f, One<MainUI>().SyringeMeter.fillAmount);
    }

    [Fact]
    public void J13_FlashlightTogglesOnAndOff()
    {
        var p = Quiet();
        var light = p.FlashLight.GetComponent<Light>();
        Do("press F");
        Assert.True(light.enabled);
        Do("press F");
        Assert.False(light.enabled);
    }

    [Fact]
    public void J14_CrateWeaponPickedUpIntoSlotZero_ShortensResupply()
    {
        Scene(1);
        int seconds = 0;
        ZallaRex.Events.ResupplyTimer timer = t => seconds = t;
        ESpawner.RTimer += timer;
        Wait(5.5f);
        ClearWave();
        var p = Player;
        var item = One<DJungleItem>().transform.position;
        var to = item - p.transform.position;
        // Atan2(x, z) is the crate's yaw from +z toward +x, as in Unity. DeltaAngle gives the
        // shortest signed turn, and the invariant culture writes the number with a dot.
        Do("turn " + Mathf.DeltaAngle(p.transform.eulerAngles.y, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg).ToString(System.Globalization.CultureInfo.InvariantCulture));
        Do("move 0 1");
        // Walks frame by frame until an interaction is offered, for at most 150 frames.
        for (int i = 0; i < 150 && p.CurrentInteraction == null; i++) Host.Frame();
        Do("move 0 0");
        Do("press E");
        Wait(2);
        ESpawner.RTimer -= timer;
        // The AK-47 joins slot 0 beside the weapon already there, is drawn, and the crate
        // vanishes. The countdown drops to a few seconds.
        Assert.Equal(2, p.WeaponsInSlot[0].Count);
        Assert.Equal("AK-47", Gun.WeaponName);
        Assert.Null(One<DJungleItem>());
        Assert.InRange(seconds, 1, 5);
    }

    [Fact]
    public void J15_AmmoBoxRefillsReserveAndGrenade_ThenIsGone()
    {
        var p = Quiet();
        // Walking onto the box with the reserve at 10 and one grenade short must add 60 rounds and
        // a grenade, then remove the box.
        Gun.CurrentReserveAmmo = 10;
        p.GrenadeCount = 3;
        Object.Instantiate(Example.Prefabs.AmmoBox, new Vector3(0, 0, 3), Quaternion.identity);
        Do("move 0 1"); Wait(1); Do("move 0 0"); Wait(0.1f);
        Assert.Equal(70, Gun.CurrentReserveAmmo);
        Assert.Equal(4, p.GrenadeCount);
        Assert.Null(One<DJungleAmmoItem>());
    }

    [Fact]
    public void J16_ZombieAttackHurtsThePlayer_FlashPainAndGrab()
    {
        var p = Quiet();
        // Left free to move, the runner attacks within 3 seconds, and the Health label must show
        // the lowered HP.
        Zombie(Example.Prefabs.Runner, 1.2f, still: false);
        Wait(3);
        Assert.True(p.CurrentHP < 100);
        Assert.Equal(p.CurrentHP.ToString(), Label("Health"));
        Assert.True(Heard("pl_hurt1") || Heard("pl_hurt2"));
        Assert.True(One<MainUI>().ScreenFX_Grab.activeSelf);
        Assert.True(p.GetComponent<UnityStandardAssets.Characters.FirstPerson.FirstPersonController>().mod_CantMove);
    }

    [Fact]
    public void J17_DeathShowsErrorHud_CameraFallsAndRisesAway_MusicFades()
    {
        var p = Quiet();
        // HUD shows 0, -- and ERROR at once. Within ten seconds the camera is unparented above y =
        // 10 and the music has faded.
        p.DamageHP(100);
        Assert.Equal(new[] { "0", "--", "ERROR" }, new[] { Label("Health"), Label("Ammo Loaded"), Label("Ammo Remaining") });
        Assert.True(GM_Backend.PlayerDead);
        Wait(10);
        Assert.Null(Camera.main.transform.parent);
        Assert.True(Camera.main.transform.position.y > 10);
        Assert.True(One<AudioManager>().BGMSource.volume < 0.1f);
    }

    [Fact]
    public void J18_EscapePausesAndResumes_YQuitsWhilePaused()
    {
        Quiet();
        Do("press Escape");
        // While paused, Time.time stands still across a second of frames. Y quits only after a
        // third Escape pauses again.
        float t = Time.time;
        Wait(1);
        Assert.Equal(t, Time.time);
        Assert.Equal(1f, One<MainUI>().PausePanel.alpha);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Do("press Escape");
        Wait(1);
        Assert.True(Time.time > t);
        Do("press Escape");
        Do("press Y");
        Assert.True(Host.QuitRequested);
        Host.QuitRequested = false;
    }

    [Fact]
    public void J19_RunnerRunsAtThePlayerAttacksStaggersLosesLimbsRagdolls()
    {
        var p = Quiet();
        var z = Zombie(Example.Prefabs.Runner, 20, still: false);
        Wait(2);
        // Starting at z = 20 facing the origin, the runner covers over 4 units in 2 seconds while
        // running, and it must hurt the player within 5 more.
        Assert.True(z.transform.position.z < 16);
        var anim = z.GetComponentInChildren<Animator>();
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Run"));
        Wait(5);
        Assert.True(p.CurrentHP < 100);
        var arm = z.Joints["RArm"].GetComponent<ZallaRexCJoint>();
        // 60 damage severs the right arm: the arm hides, the gib shows, and the zombie is stunned.
        // Killing it then makes the body a non-kinematic ragdoll.
        arm.Hit(arm.transform.position, Vector3.forward, 60);
        Assert.False(arm.gameObject.activeSelf);
        Assert.True(arm.Gib.activeSelf);
        Assert.True(anim.GetBool("isStunned"));
        Kill(z);
        Assert.False(z.Joints["Body"].GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void J20_GhostShowsItselfToAttack_RunsAway_ShowsWhenDead()
    {
        Quiet();
        var z = Zombie(Example.Prefabs.Ghost, 1.2f, still: false);
        var skin = z.GetComponentInChildren<SkinnedMeshRenderer>().material;
        Assert.True(skin.color.a < 0.3f);
        float shown = 0;
        // Keeps the highest alpha over 40 frames because the ghost is visible only briefly while
        // attacking.
        for (int i = 0; i < 40; i++) { Host.Frame(); shown = Mathf.Max(shown, skin.color.a); }
        Assert.True(shown > 0.9f);
        Wait(3);
        Assert.True(z.transform.position.magnitude > 3);
        Kill(z);
        Wait(3);
        Assert.True(skin.color.a > 0.9f);
    }

    [Fact]
    public void J21_HydraSpitsBileThatHurtsAndPoisons()
    {
        var p = Quiet();
        Zombie(Example.Prefabs.Hydra, 8, still: false);
        Wait(0.2f);
        // Bile is in flight 0.2 seconds after the Hydra appears 8 units ahead. It must hurt within
        // 2 more and show the poison screen.
        Assert.Contains(All<HydraProjectile>(), b => b.name == "Hydra Bile(Clone)");
        Wait(2);
        Assert.True(p.CurrentHP < 100);
        Assert.True(One<MainUI>().ScreenFX_Poison.GetComponent<UIWidget>().alpha > 0.1f);
    }

    [Fact]
    public void J22_BerserkerRagesFromAfar_RunsGlows_HitsDoubleAndKnocksBack()
    {
        var p = Quiet();
        var z = (BerserkerAI)Zombie(Example.Prefabs.Berserker, 60, still: false);
        // From 60 units the Berserker rages within 2.5 seconds. The loop waits up to ten seconds
        // for its first hit, which deals 2 × AtkDamage.
        Wait(2.5f);
        Assert.True(z.PS_Raged.GetComponent<Light>().enabled);
        Assert.True(z.GO_Raged[0].activeSelf);
        for (int i = 0; i < 20 && p.CurrentHP == 100; i++) Wait(0.5f);
        Assert.Equal(100 - 2 * z.AtkDamage, p.CurrentHP);
    }

    [Fact]
    public void J23_KingThrowsRocksThatHurt_DoesNotStagger()
    {
        var p = Quiet();
        // One rock is thrown within 0.5 seconds, and the first hit, awaited up to five seconds,
        // takes 25. A later body hit must not stun.
        var king = Zombie(Example.Prefabs.King, 40, 3, still: false);
        Wait(0.5f);
        Assert.Single(All<KingProjectile>());
        for (int i = 0; i < 10 && p.CurrentHP == 100; i++) Wait(0.5f);
        Assert.Equal(75, p.CurrentHP);
        king.DamageHP(10, king.transform.position + Vector3.up, Vector3.forward, "Body");
        Assert.False(king.GetComponentInChildren<Animator>().GetBool("isStunned"));
    }

    [Fact]
    public void J24_TestMapSpawnsFromHiddenSpots_PAddsABunch_DeadDespawn()
    {
        Scene(2);
        // Steady spawns give 3 or 4 zombies by 3.1 seconds. P adds 6, including the only ghost,
        // and a killed zombie is destroyed by 20.5 seconds.
        Wait(3.1f);
        int constant = All<ZombieAI>().Length;
        Assert.InRange(constant, 3, 4);
        Do("press P");
        Wait(0.1f);
        Assert.Equal(constant + 6, All<ZombieAI>().Length);
        Assert.Single(All<GhostAI>());
        var z = All<ZombieAI>()[0];
        Kill(z);
        Wait(20.5f);
        Assert.True(z == null);
    }

    [Fact]
    public void J25_FightMusicRotates_ResupplyAfterTheJingle()
    {
        Scene(1);
        var music = One<AudioManager>();
        Wait(5.5f);
        var first = music.BGMSource.clip;
        Assert.StartsWith("bgm_fight", first.name);
        music.BGMSource.Stop();
        Wait(1.1f);
        // Once the playing track is stopped, the next entry of the three (wrapping with % 3) must
        // start within 1.1 seconds.
        var next = music.BGM_Fight[(System.Array.IndexOf(music.BGM_Fight, first) + 1) % 3];
        Assert.Equal(next, music.BGMSource.clip);
        ClearWave();
        Assert.Equal("WaveComplete", music.MESource.clip.name);
        Wait(4.5f);
        Assert.StartsWith("bgm_resupply", music.BGMSource.clip.name);
    }

    [Fact]
    public void J26_EffectsMuzzleLightLaserLineBloodDecalsRegistered()
    {
        Quiet();
        var z = Zombie(Example.Prefabs.Runner, 10);
        Do("press Fire1");
        // The muzzle light is read before any frame passes. The blood decal and its GameManager
        // registration follow within half a second.
        Assert.True(Player.CurrentWeapon.MuzzleFlash.GetComponent<Light>().enabled);
        Wait(0.5f);
        Assert.Contains(All<GameObject>(), g => g.name.StartsWith("Blood Decal"));
        Assert.NotEmpty(GameManager.Decals);
        Do("press Alpha2"); Wait(1); Do("press Alpha2"); Wait(1);
        // With the AWP drawn, the laser's end point lands on the zombie 10 units ahead.
        var line = One<LaserSight>().GetComponent<LineRenderer>();
        Assert.InRange(line.GetPosition(1).z, 9, 10.5f);
    }

    [Fact]
    public void J27_ResourcesByName_UnknownNameThrows()
    {
        Quiet();
        var rsc = GM_Backend.SResource;
        Assert.Equal("ui_click", rsc.GetAudio("ui_click").name);
        Assert.Equal("Ricochet_Metal", rsc.GetObject("Ricochet_Metal").name);
        Assert.Equal("ScorchDecal", rsc.GetDecal("ScorchDecal").name);
        // A decal name not present must throw KeyNotFoundException.
        Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => rsc.GetDecal("Graffiti"));
    }

    [Fact]
    public void J28_WaveDataSavedLoadsBack_MissingFileLeavesIt()
    {
        string path = System.IO.Path.GetTempFileName();
        // The loaded waves must equal the saved ones, and loading a path that doesn't exist leaves
        // them as they were. The temp file is deleted only if these asserts pass.
        var saved = new EnemyWaveData { waves = new[] { new EnemyWaveData.EnemySpawnChunk { ChunkName = "A", cnt_Runners = 5, cnt_Ghosts = 1 } } };
        saved.Save(path);
        var loaded = new EnemyWaveData();
        loaded.Load(path);
        Assert.Equal(saved.waves, loaded.waves);
        loaded.Load(path + ".missing");
        Assert.Equal(saved.waves, loaded.waves);
        System.IO.File.Delete(path);
    }

    [Fact]
    public void J29_ThreadedBehaviourTakesTurnsWithItsThreadFrameAfterFrame()
    {
        Quiet();
        var t = new GameObject("Threaded").AddComponent<ThreadedBehaviour>();
        int start = Time.frameCount;
        // One second of Wait is exactly 30 frames, so a frame lost while the behaviour and its
        // thread take turns would show in the count or in Host.Errors.
        Wait(1);
        Assert.Equal(start + 30, Time.frameCount);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J30_ForceReloadSceneBuildsTheSceneAnew()
    {
        var p = Quiet();
        GM_Backend.Instance.ForceReloadScene();
        // One frame performs the reload: the old player now equals null, and a new one exists in
        // Game.
        Host.Frame();
        Assert.True(p == null);
        Assert.NotNull(Player);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J31_KillingTheBossWinsAndStopsThePlayer()
    {
        Scene(1);
        // With TotalWaves at 0 the King arrives within 16 seconds. Killing him disables the player
        // and its controller.
        One<ESpawner>().TotalWaves = 0;
        Wait(16);
        var king = One<KingAI>();
        Kill(king);
        Assert.False(Player.enabled);
        Assert.False(Player.GetComponent<UnityStandardAssets.Characters.FirstPerson.FirstPersonController>().enabled);
        Assert.Equal("WAVE CLEARED", One<UIWavePanel>().Label_Wave.text);
    }
}
