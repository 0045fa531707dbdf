/*
 * Runs the enemy waves: it builds a queue of enemy chunks per wave, spawns them around the player
 * on the navmesh, counts kills from CharacterBase death events, and runs a timed resupply phase
 * between waves. Control goes from ReadyNextWave to AdvanceWave to SpawnRoutine, then from the
 * death handler to WaveComplete and back to ReadyNextWave, with _zm_Wave rising by one each pass.
 * Waves 1 to TotalWaves are regular; the wave after them holds only the boss, and clearing it
 * calls YouWin.
 */
using ZallaRex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using System.Threading.Tasks;
using ZallaRex.Events;
using ZallaRex.Utility;

public class ESpawner:MonoBehaviour
{
    public float BeforeWaveDelay = 5f, SpawnDelay;
    public int TotalWaves = 3, ChunkSize_Minimum = 5, ChunkSize_Maximum=8;
    public static ESpawner Instance;
    public GameObject _Z_Runner, _Z_Ghost, _Z_Hydra, _Z_Berserker, _Z_Boss, _I_AMMOBOX;
    public Transform Dead_Zombies;
    private DJunglePlayer _P_Component;
    //Zombie manager tasks
    private int _zm_Difficulty, _zm_Total, _zm_Remaining, _zm_Wave, BGMMode;
    private List<ZombieAI> _List_Z_AIs;
    private List<GameObject[]> _SpawnQueue;
    public static event EnemyNumberUpdate ENumberUpdate;
    public static event WaveReady WReady;
    public static event WaveFinished WFinish;
    public static event ResupplyTimer RTimer;
    private List<GameObject> _AmmoBoxes;
    private List<WeaponCrate> _W_Boxes;

    private static GameManager GM;

    /// <summary>
    /// Public static flag; during a resupply countdown above 5 seconds it cuts the wait to 5 and is
    /// then cleared.
    /// </summary>
    public static bool Skip = false;
    void Start()
    {
        this._List_Z_AIs = new List<ZombieAI>();
        this._SpawnQueue = new List<GameObject[]>();
        this._AmmoBoxes = new List<GameObject>();
        this._W_Boxes = new List<WeaponCrate>(FindObjectsOfType<WeaponCrate>());
        CharacterBase.SpawnEv += CharacterBase_SpawnEv;
        CharacterBase.DeathEv += CharacterBase_DeathEv;
        //Find player component
#pragma warning disable
        this._P_Component = GameObject.FindObjectOfType<DJunglePlayer>();
        ESpawner.Instance = this;
        StartCoroutine(ReadyNextWave());
    }

    void OnDestroy()
    {
        CharacterBase.SpawnEv -= CharacterBase_SpawnEv;
        CharacterBase.DeathEv -= CharacterBase_DeathEv;
    }

    private void MakeSpawnList()
    {
        if (this._zm_Wave <= this.TotalWaves)
        {
            // Difficulty starts at twice the wave number and rises by one per chunk, so later
            // chunks carry more special enemies; wave 1 has 58 enemies, wave 2 has 61.
            _zm_Difficulty = _zm_Wave * 2;
            _zm_Total = 55 + (_zm_Wave * 3);
            _zm_Remaining = _zm_Total;
            _SpawnQueue.Clear();
            int r = _zm_Total;
            while (r > 0)
            {
                System.Random Randy = new System.Random();
                // The upper bound of Next is exclusive, so chunks hold 5 to 7 enemies by default;
                // the last chunk is cut to what is left.
                int Half = Randy.Next(ChunkSize_Minimum, ChunkSize_Maximum);
                if (Half > r) { Half = r; }
                GameObject[] Temp = new GameObject[Half];
                for (int i = 0; i < Half; i++)
                {
                    int j = Randy.Next(0, 2);
                    // Difficulty 9 and up gives a Berserker then two Ghost or Hydra picks, 6 to 8
                    // gives two picks, 2 to 5 gives one, and the remaining slots are Runners. In
                    // wave 1, chunks 1 to 4 get one special, chunks 5 to 7 two, and later chunks
                    // up to three.
                    if (_zm_Difficulty > 8)
                    {
                        if (i < 3)
                        {
                            if (i == 0)
                                Temp[i] = _Z_Berserker;
                            else if (j == 0)
                                Temp[i] = _Z_Ghost;
                            else
                                Temp[i] = _Z_Hydra;
                        }
                        else
                        {
                            Temp[i] = _Z_Runner;
                        }
                    }
                    else if (_zm_Difficulty > 5)
                    {
                        if (i < 2)
                        {
                            if (j == 0)
                                Temp[i] = _Z_Ghost;
                            else
                                Temp[i] = _Z_Hydra;
                        }
                        else
                        {
                            Temp[i] = _Z_Runner;
                        }
                    }
                    else if (_zm_Difficulty > 1)
                    {
                        if (i == 0)
                        {
                            if (j == 0)
                                Temp[i] = _Z_Ghost;
                            else
                                Temp[i] = _Z_Hydra;
                        }
                        else
                        {
                            Temp[i] = _Z_Runner;
                        }
                    }
                    else
                    {
                        Temp[i] = _Z_Runner;
                    }
                }
                r -= Half;
                _SpawnQueue.Add(Temp);
                _zm_Difficulty++;
            }
        }
        else
        {
            // Past the last regular wave the queue is a single boss, so one kill ends the wave.
            _zm_Total = 1;
            _zm_Remaining = 1;
            _SpawnQueue.Clear();
            _SpawnQueue.Add(new GameObject[] { _Z_Boss });
        }
    }
    private IEnumerator SpawnRoutine()
    {
        if (_zm_Wave > TotalWaves)
        {
            // The boss wave waits 8.5 s more before the usual half SpawnDelay.
            yield return new WaitForSeconds(8.5f);
        }
        yield return new WaitForSeconds(SpawnDelay / 2f);
        while (this._SpawnQueue.Count > 0)
        {
            Vector3 PSpawn;
            NavMeshHit NM_Hit;
            float Angle = UnityEngine.Random.Range(0f, 360f), Radius_Normal = 50, Radius_Far = 75;
            float ThatRadius;

            // Angles within 60 degrees of 0 use the 75-unit radius, all others 50.
            if ((Angle >= 300 && Angle <= 360) || (Angle >= 0 && Angle <= 60))
            {
                ThatRadius = Radius_Far;
            }
            else
            {
                ThatRadius = Radius_Normal;
            }

            Vector3 forward = this._P_Component.transform.forward;
            Vector3 Right = Vector3.Cross(forward, Vector3.up);
            float Radians_X = Mathf.Sin(Angle * Mathf.Deg2Rad), Radians_Y = Mathf.Cos(Angle * Mathf.Deg2Rad);
            // sin weights the player's forward axis and cos the axis from Cross(forward, up); 30
            // degrees at radius 75 gives 37.5 along forward and about 65 along the other.
            Vector3 Final_Vector = (Radians_X * ThatRadius * forward) + (Radians_Y * ThatRadius * Right);

            PSpawn = _P_Component.transform.position + Final_Vector;
            for (int r = 0; r < _SpawnQueue[0].Length; r++)
            {
                // Each enemy samples the navmesh within ThatRadius of a point jittered up to 3
                // units on world X and Z, area mask 1; if sampling fails, that enemy is not
                // spawned.
                if (NavMesh.SamplePosition(PSpawn + (UnityEngine.Random.Range(-3f, 3f) * Vector3.forward) + (UnityEngine.Random.Range(-3f, 3f) * Vector3.right), out NM_Hit, ThatRadius, 1 << 0))
                {
                    Vector3 SpawnPosition = NM_Hit.position; ;
                    Spawn(SpawnPosition, _SpawnQueue[0][r]);
                }
            }
            _SpawnQueue.RemoveAt(0);
            yield return new WaitForSeconds(SpawnDelay);
        }
    }

    private IEnumerator ReadyNextWave()
    {
        if (GM == null)
        {
            GM = Singleton<GM_Backend>.Instance.FrontGM;
        }
        //Lock boxes
        foreach (var WB in _W_Boxes)
        {
            WB.LockToggle(true);
        }
        GM.UnsetObj();
        // Only the first call counts down BeforeWaveDelay; later calls come from WaveComplete,
        // which has already counted down, and go straight to the next wave.
        if (_zm_Wave == 0)
        {
            int Delay = (int)BeforeWaveDelay;
            // This needs _zm_Wave to equal TotalWaves while it is 0, so it fires only when
            // TotalWaves is 0 and the first wave is the boss.
            if (Delay <= 5 && BGMMode != 2 && _zm_Wave == TotalWaves)
            {
                BGMMode = 2;
                while (AudioManager.Instance == null) { yield return new WaitForEndOfFrame(); }
                AudioManager.Instance.BossBGM();
            }
            while (Delay > 0)
            {
                RTimer?.Invoke(Delay);
                yield return new WaitForSeconds(1);
                Delay--;
            }
        }
        this._zm_Wave++;
        AdvanceWave();
    }

    private async void AdvanceWave()
    {
        // The list is built on a worker thread; the code after the await resumes through Unity's
        // synchronization context before it touches scene objects.
        await Task.Run(() => MakeSpawnList());
        PlayerItems();
        // Listeners get the wave number, the enemy count and whether this is the boss wave.
        WReady?.Invoke(_zm_Wave, _zm_Remaining, (_zm_Wave > TotalWaves));
        StartCoroutine(SpawnRoutine());
    }

    private void PlayerItems()
    {
        // Tops the list up to 15 boxes at random points within 100 units of the player on X and Z,
        // each snapped to the navmesh within 150.
        while (this._AmmoBoxes.Count < 15)
        {
            NavMeshHit NM;
            NavMesh.SamplePosition(new Vector3(UnityEngine.Random.Range(-100, 100), 0, UnityEngine.Random.Range(-100, 100)) + GM_Backend.PlayerObject.transform.position, out NM, 150, 1);
            GameObject Boxy = Instantiate(this._I_AMMOBOX, NM.position, Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0));
            this._AmmoBoxes.Add(Boxy);
        }
    }

    private void CharacterBase_DeathEv(object Target, bool ObjectDestroyed = false)
    {
        CharacterBase a = (CharacterBase)Target;
        if (a.tag != "Enemy") { return; }
        // Dead enemies are parked under Dead_Zombies and destroyed after 60 seconds.
        a.transform.parent = Dead_Zombies;
        Destroy(a.gameObject, 60);
        this._List_Z_AIs.Remove((ZombieAI)a);
        _zm_Remaining--;
        if (_zm_Remaining <= 0)
        {
            //  round complete
            //  start next round
            StartCoroutine(WaveComplete());
        }
        else
        {
            //  update remaining counter
            ENumberUpdate?.Invoke(_zm_Remaining);
        }
    }

    private IEnumerator WaveComplete()
    {
        // If the player died, nothing follows, not even WFinish, and no further wave starts.
        if (GM_Backend.PlayerDead) { yield break; }

        WFinish?.Invoke();
        if (_zm_Wave > TotalWaves) { _P_Component.YouWin(); yield break; }
        AudioManager.Instance.PlayME("WaveComplete");

        int seconds = 60;

        //Unlock random box and set GPS
        int ind = UnityEngine.Random.Range(0, _W_Boxes.Count);
        WeaponCrate WC = _W_Boxes[ind];
        WC.UnlockAndGetWeapon();
        GM.SetObjective("Supply", WC.transform.position);
        while (seconds > 0)
        {
            if (Skip && seconds > 5)
            {
                seconds = 5;
                Skip = false;
            }
            // Before the boss wave, the music fades over 5 s at 10 seconds left and the boss track
            // starts at 5. The 5-second check runs first, so if Skip jumps straight to 5, the mode
            // becomes 2 and the fade is skipped.
            if (_zm_Wave == TotalWaves)
            {
                if (seconds <= 5 && BGMMode != 2)
                {
                    BGMMode = 2;
                    while (AudioManager.Instance == null) { yield return new WaitForEndOfFrame(); }
                    AudioManager.Instance.BossBGM();
                }
                if (seconds <= 10 && BGMMode == 0)
                {
                    BGMMode = 1;
                    while (AudioManager.Instance == null) { yield return new WaitForEndOfFrame(); }
                    AudioManager.Instance.vFadeOutBGM(5);
                }
            }
            //announce seconds left
            RTimer?.Invoke(seconds);
            yield return new WaitForSeconds(1);
            seconds--;
        }
        StartCoroutine(ReadyNextWave());
    }

    /// <summary>
    /// Subscribed in Start but empty, so spawn events have no effect here.
    /// </summary>
    private void CharacterBase_SpawnEv(object Target)
    {
    }

    private void Spawn(Vector3 Pos, GameObject Prefab)
    {
        Quaternion Rot = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0);
        var NewPrefab = Instantiate(Prefab, Pos, Rot).GetComponent<ZombieAI>();
        this._List_Z_AIs.Add(NewPrefab);
    }

    private void Update()
    {

    }
}
