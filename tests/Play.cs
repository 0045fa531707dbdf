using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary> Plays the example's scenes through the stand-in, as a player at the example's prompt would. </summary>
static class Play
{
    public static void Scene(int index)
    {
        Scenes.Register();
        Time.timeScale = 1f;
        ESpawner.Skip = false;
        // ZombieAI's grab flag is static and may outlive the last test's scene
        typeof(ZombieAI).GetField("PGrabbed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        Random.InitState(1);
        Host.Axis("Horizontal", 0);
        Host.Axis("Vertical", 0);
        foreach (var button in new[] { "Fire1", "Aim", "Sprint" }) Host.Release(button);
        SceneManager.LoadScene(index);
        Host.Frame();
        Host.Errors.Clear();
        Host.Heard.Clear();
    }

    /// <summary> The game scene with its waves held back, for what needs a quiet clearing. </summary>
    public static DJunglePlayer Quiet()
    {
        Scene(1);
        One<ESpawner>().StopAllCoroutines();
        Wait(1.5f);
        return Player;
    }

    public static void Do(string command) => Program.Command(command.Split(' '));
    public static void Wait(float seconds) => Host.Run(seconds);
    public static T One<T>() where T : Object => Object.FindObjectOfType<T>();
    public static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();
    public static DJunglePlayer Player => One<DJunglePlayer>();
    public static WeaponProperties Gun => Player.CurrentWeapon.Property;
    public static bool Heard(string clip) => Host.Heard.Contains(clip);
    public static string Label(string name) => All<UILabel>().First(l => l.name == name).text;

    /// <summary> A zombie placed in front of the player, standing still once started. </summary>
    public static ZombieAI Zombie(GameObject prefab, float z, float x = 0f, bool still = true)
    {
        var zombie = Object.Instantiate(prefab, new Vector3(x, 0, z), Quaternion.Euler(0, 180, 0)).GetComponent<ZombieAI>();
        Host.Frame();
        if (still) { zombie.DummieToggle(true); zombie.StopCoroutine(zombie.RepositionRoutine); }
        return zombie;
    }

    /// <summary> Kills each zombie of the wave as it comes, until the wave panel shows it cleared. </summary>
    public static void ClearWave()
    {
        for (int i = 0; i < 60 && One<UIWavePanel>().Label_Wave.text != "WAVE CLEARED"; i++)
        {
            foreach (var z in All<ZombieAI>().Where(z => !z.Dead && z.CurrentHP > 0)) Kill(z);
            Wait(0.5f);
        }
    }

    public static void Kill(ZombieAI z) => z.DamageHP(100000, z.transform.position + Vector3.up, Vector3.forward, "Body");
}
