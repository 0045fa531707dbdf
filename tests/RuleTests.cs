/*
 * Pins the rules under the jobs: WeaponProperties arithmetic on a bare object from Weapon, then,
 * in the quiet game scene, joint multipliers, penetration, decals, reload timing, fire modes,
 * accuracy, explosions, pickups, healing, rage, wave contents and the decal cap. The expected
 * numbers come from those rules.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary> The rules, branches and error paths that the jobs rest on. </summary>
public class RuleTests
{
    /// <summary>
    /// loaded is set after Init so the test starts from that count. The expected reserves show the
    /// reserve starts at MaxAmmo.
    /// </summary>
    static WeaponProperties Weapon(int mag, int loaded, int reserve, bool noPlusOne = false)
    {
        var w = new GameObject("Weapon").AddComponent<WeaponProperties>();
        w.MagAmmoSize = mag; w.MaxAmmo = reserve; w.NoPlusOne = noPlusOne; w.BaseDamage = 100; w.MaxRange = 50;
        w.Init();
        w.CurrentAmmo = loaded;
        return w;
    }

    [Fact]
    public void DamageFallsOffWithDistanceToNothingPastMaxRange()
    {
        var w = Weapon(30, 30, 90);
        // Damage falls linearly, 100 at 0 to 50 at 25, reaching 0 at the 50 range and staying
        // there.
        Assert.Equal(new[] { 100, 50, 0, 0 }, new[] { w.Damage(0), w.Damage(25), w.Damage(50), w.Damage(80) });
    }

    [Fact]
    public void FireSpendsLoadedRoundsOnly_ReloadNeedsReserveAndRoom()
    {
        var w = Weapon(30, 1, 90);
        // One round allows one Fire. ReloadCheck needs both reserve ammo and room in the magazine.
        Assert.True(w.Fire());
        Assert.False(w.Fire());
        Assert.Equal(0, w.CurrentAmmo);
        Assert.True(w.ReloadCheck());
        Assert.False(Weapon(30, 30, 90).ReloadCheck());
        Assert.False(Weapon(30, 5, 0).ReloadCheck());
    }

    [Theory]
    [InlineData(10, 100, false, 31, 79)]
    [InlineData(10, 100, true, 30, 80)]
    [InlineData(0, 100, false, 30, 70)]
    [InlineData(10, 5, false, 15, 0)]
    public void MagazineReloadChambersOneMoreWhenNotEmpty_ShortReserveLoadsWhatIsLeft(int loaded, int reserve, bool noPlusOne, int after, int left)
    {
        var w = Weapon(30, loaded, reserve, noPlusOne);
        w.Reload();
        Assert.Equal((after, left), (w.CurrentAmmo, w.CurrentReserveAmmo));
    }

    [Fact]
    public void JointsMultiplyDamage_HeadDouble_LimbsLess()
    {
        Quiet();
        var z = Zombie(Example.Prefabs.Berserker, 10);
        // A 10 hit costs 20 on the head, 10 on the body and 7 on the right leg: multipliers of 2,
        // 1 and 0.7.
        foreach (var (joint, taken) in new[] { ("Head", 20), ("Body", 10), ("RLeg", 7) })
        {
            int before = z.CurrentHP;
            var j = z.Joints[joint].GetComponent<ZallaRexCJoint>();
            j.Hit(j.transform.position, Vector3.forward, 10);
            Assert.Equal(taken, before - z.CurrentHP);
        }
    }

    [Fact]
    public void ShotPenetratesToASecondZombieForLessDamage()
    {
        Quiet();
        var near = Zombie(Example.Prefabs.Berserker, 8);
        var far = Zombie(Example.Prefabs.Berserker, 12);
        // Aiming first keeps the shot on line through the Berserker at 8 to the one at 12, which
        // must lose less.
        Do("press Aim"); Wait(0.5f);
        Do("press Fire1");
        Assert.True(400 - near.CurrentHP > 400 - far.CurrentHP);
        Assert.True(far.CurrentHP < 400);
    }

    [Fact]
    public void ShotsAtTheGroundLeaveBulletHolesAndRicochets_ShotgunFiresShotCountPellets()
    {
        Quiet();
        Do("press Alpha2"); Wait(1);
        // Aimed 60 degrees down, the M870 leaves one hole per pellet, a dirt ricochet sounds, and
        // 8 decals are registered.
        Do("turn 0 -60");
        Do("press Fire1");
        Assert.Equal(Gun.ShotCount, All<GameObject>().Count(g => g.name == "Bullet Hole(Clone)"));
        Wait(0.2f);
        Assert.True(Heard("ricochet_dirt1") || Heard("ricochet_dirt2"));
        Assert.Equal(8, GameManager.Decals.Count);
    }

    [Fact]
    public void EmptyMagazineClicksTurnsTheCountRedAndReloadsByItself()
    {
        Quiet();
        // The last round goes and the empty click sounds. The count turns red, and the automatic
        // reload from empty gives 30, leaving 90 of 120.
        Gun.CurrentAmmo = 1;
        Do("press Fire1");
        Assert.True(Heard("m4a1_empty"));
        Wait(0.5f);
        Assert.Equal(Color.red, All<UILabel>().First(l => l.name == "Ammo Loaded").color);
        Wait(2.5f);
        Assert.Equal((30, 90), (Gun.CurrentAmmo, Gun.CurrentReserveAmmo));
    }

    [Fact]
    public void ShotgunLoadsShellsOneByOne_UntilFullOrReserveEmpty_AShotInterrupts()
    {
        Quiet();
        Do("press Alpha2"); Wait(1);
        // Shells go in one by one: 6 after half a second, and it stops at 9 with 28 left, so four
        // came from 32.
        Gun.CurrentAmmo = 5;
        Do("press R");
        Wait(0.5f);
        Assert.Equal(6, Gun.CurrentAmmo);
        Wait(2);
        Assert.Equal((9, 28), (Gun.CurrentAmmo, Gun.CurrentReserveAmmo));
        Gun.CurrentAmmo = 5;
        // A shot interrupts the reload, which doesn't resume. With 2 in reserve, R loads both and
        // empties it.
        Do("press Fire1"); Do("press R"); Wait(1);
        int loaded = Gun.CurrentAmmo;
        Do("press Fire1"); Wait(2);
        Assert.Equal(loaded - 1, Gun.CurrentAmmo);
        Gun.CurrentReserveAmmo = 2;
        Do("press R"); Wait(2);
        Assert.Equal((loaded + 1, 0), (Gun.CurrentAmmo, Gun.CurrentReserveAmmo));
    }

    [Fact]
    public void FireModesCycleOnlyThroughThoseTheWeaponHas()
    {
        Quiet();
        // FMode is a set of flags. With Auto and Single, two presses return to Auto. With Burst
        // alone, the mode stays Burst.
        Gun.FMode = WeaponProperties.WeaponFireMode.Auto | WeaponProperties.WeaponFireMode.Single;
        Do("press Mouse2");
        Do("press Mouse2");
        Assert.Equal(WeaponProperties.WeaponFireMode.Auto, Gun.CurrentFMode);
        Gun.FMode = WeaponProperties.WeaponFireMode.Burst;
        Do("press Mouse2");
        Assert.Equal(WeaponProperties.WeaponFireMode.Burst, Gun.CurrentFMode);
        Do("press Mouse2");
        Assert.Equal(WeaponProperties.WeaponFireMode.Burst, Gun.CurrentFMode);
    }

    [Fact]
    public void AccuracyByMovementAndAim_RunningHoldsFire()
    {
        var p = Quiet();
        // Aiming while walking gives the mean of Acc_Moving and Acc_Aim. Sprinting holds fire, so
        // 30 stay loaded, and once stopped, the shot fires at Acc_Normal.
        Assert.Equal(Gun.Acc_Normal, p.ActualAcc);
        Do("move 0 1"); Wait(0.5f);
        Assert.Equal(Gun.Acc_Moving, p.ActualAcc);
        Do("press Aim"); Wait(0.5f);
        Assert.Equal((Gun.Acc_Moving + Gun.Acc_Aim) / 2, p.ActualAcc);
        Do("press Aim"); Wait(0.5f);
        Do("hold Sprint"); Wait(0.5f);
        Do("press Fire1");
        Assert.Equal(30, Gun.CurrentAmmo);
        Do("release Sprint"); Do("move 0 0"); Wait(0.5f);
        Do("press Fire1");
        Assert.Equal((29, Gun.Acc_Normal), (Gun.CurrentAmmo, p.ActualAcc));
    }

    [Fact]
    public void ExplosionGibsTheNear_FallsOffBeyondItsEffectiveRange()
    {
        var p = Quiet();
        var near = Zombie(Example.Prefabs.Runner, 10.5f);
        var far = Zombie(Example.Prefabs.Berserker, 14);
        var grenade = Object.Instantiate(Example.Prefabs.Grenade, new Vector3(0, 0.1f, 10), Quaternion.identity).GetComponent<ExplosiveFunction>();
        // d is taken at 2.9 seconds, just before the blast. Loss is (1 - d/MaxRange) × 0.5 ×
        // Damage, truncated: d 4, MaxRange 8, Damage 200 gives 350.
        Wait(2.9f);
        float d = Vector3.Distance(grenade.transform.position, far.transform.position);
        Wait(0.3f);
        Assert.False(near.gameObject.activeSelf);
        Assert.Equal(400 - (int)((1 - d / grenade.MaxRange) * 0.5f * grenade.Damage), far.CurrentHP);
        Assert.Equal(100, p.CurrentHP);
    }

    [Fact]
    public void AmmoBoxStaysWhenNothingIsMissing_RefillIsCapped()
    {
        var p = Quiet();
        var box = Object.Instantiate(Example.Prefabs.AmmoBox, new Vector3(0, 0, 2), Quaternion.identity);
        // With nothing missing the box stays. With the reserve at 100 it is used, and the reserve
        // stops at MaxAmmo.
        Do("move 0 1"); Wait(0.6f); Do("move 0 0"); Wait(0.1f);
        Assert.True(box != null);
        Do("move 0 -1"); Wait(0.6f); Do("move 0 0");
        Gun.CurrentReserveAmmo = 100;
        Do("move 0 1"); Wait(0.6f); Do("move 0 0"); Wait(0.1f);
        Assert.True(box == null);
        Assert.Equal(Gun.MaxAmmo, Gun.CurrentReserveAmmo);
    }

    [Fact]
    public void SyringeNotAtFullHealthNorAgainBeforeItsTimer_GrenadeNotAtZero()
    {
        var p = Quiet();
        // At full health T does nothing. A second T before the timer must not play Syringe again.
        // With no grenades, G keeps the weapon out.
        Do("press T"); Wait(1.5f);
        Assert.False(Heard("Syringe"));
        p.DamageHP(40);
        Do("press T"); Wait(5);
        p.DamageHP(40);
        Do("press T"); Wait(2);
        Assert.Single(Host.Heard.Where(h => h == "Syringe"));
        p.GrenadeCount = 0;
        Do("press G"); Wait(1);
        Assert.Equal(0, p.GrenadeCount);
        Assert.True(p.CurrentWeapon.gameObject.activeSelf);
    }

    [Fact]
    public void BelowHalfHealthHeartbeatAndRedScreen_BileHurtsOverTimeWithThePoisonScreen()
    {
        var p = Quiet();
        var cam = One<PlayerCameraControl>();
        // 40 HP, below half, starts the heartbeat and dims green in the filter. Healing to 70
        // stops both, and the poison drains 70 to 65 over 7 seconds.
        p.DamageHP(60);
        Assert.True(cam.GetComponent<AudioSource>().isPlaying);
        cam.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().profile.TryGetSettings(out UnityEngine.Rendering.PostProcessing.ColorGrading grading);
        Assert.True(grading.colorFilter.value.g < 1f);
        p.HealHP(30);
        Assert.False(cam.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(Color.white, grading.colorFilter.value);
        p.AddBleed(50, 10, 1, "poison");
        Wait(2);
        Assert.True(One<MainUI>().ScreenFX_Poison.GetComponent<UIWidget>().alpha > 0.5f);
        Wait(5);
        Assert.Equal(65, p.CurrentHP);
        Assert.True(One<MainUI>().ScreenFX_Poison.GetComponent<UIWidget>().alpha < 0.01f);
    }

    [Fact]
    public void BerserkerRagesAfterEnoughDamage_ShotGrabberLetsGo()
    {
        var p = Quiet();
        var b = (BerserkerAI)Zombie(Example.Prefabs.Berserker, 10);
        var body = b.Joints["Body"].GetComponent<ZallaRexCJoint>();
        // 100 to the body doesn't trigger rage, but 210 in all does. Killing the runner that
        // grabbed the player clears LockingObject.
        body.Hit(body.transform.position, Vector3.forward, 100);
        Assert.False(b.GO_Raged[0].activeSelf);
        body.Hit(body.transform.position, Vector3.forward, 110);
        Assert.True(b.GO_Raged[0].activeSelf);
        var runner = Zombie(Example.Prefabs.Runner, 1.2f, still: false);
        Wait(2);
        Assert.Equal(runner.gameObject, p.LockingObject);
        Kill(runner);
        Assert.Null(p.LockingObject);
    }

    [Fact]
    public void WaveOneGrowsHarderChunkByChunk_NoBoss()
    {
        Scene(1);
        // After 30 seconds all 58 of wave one are out, with no King.
        Wait(30);
        var zombies = All<ZombieAI>();
        Assert.Equal(58, zombies.Length);
        Assert.Empty(zombies.OfType<KingAI>());
        Assert.True(zombies.OfType<BerserkerAI>().Count() >= 2);
        Assert.True(zombies.Count(z => z is GhostAI || z is HydraAI) >= 14);
    }

    [Fact]
    public void NoWaveCompletesAfterThePlayerDied()
    {
        Scene(1);
        // The player dies after the wave begins, so clearing it must not show WAVE CLEARED.
        Wait(7);
        Player.DamageHP(100);
        ClearWave();
        Assert.NotEqual("WAVE CLEARED", One<UIWavePanel>().Label_Wave.text);
    }

    [Fact]
    public void GameManagerKeepsAtMost2048Decals()
    {
        Quiet();
        var first = new GameObject("Decal 0");
        GameManager.RegDecal(first);
        // 2049 are registered. After a frame the count is 2048 and the first one registered is
        // destroyed.
        for (int i = 1; i <= 2048; i++) GameManager.RegDecal(new GameObject("Decal"));
        Host.Frame();
        Assert.Equal(2048, GameManager.Decals.Count);
        Assert.True(first == null);
    }
}
