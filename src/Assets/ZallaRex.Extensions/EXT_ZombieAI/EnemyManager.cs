/*
 * A MonoBehaviour holding inspector-assigned prefabs for five zombie kinds, fixed and variable
 * spawn point arrays, and two wave-data fields. Start, Update and SpawnChunk have empty bodies, so
 * the class itself spawns nothing.
 */
using UnityEngine;

public class EnemyManager : MonoBehaviour
{
    [SerializeField] public GameObject Preafab_Zombie_Runner;
    [SerializeField] public GameObject Preafab_Zombie_Hydra;
    [SerializeField] public GameObject Preafab_Zombie_Ghost;
    [SerializeField] public GameObject Preafab_Zombie_Berserker;
    [SerializeField] public GameObject Preafab_Zombie_Boss;

    [SerializeField] public GameObject[] FixedSpawn;
    [SerializeField] public GameObject[] VariableSpawn;

    EnemyWaveData CurrentWave;
    EnemyWaveData LoadedWave = null;

    void Start()
    {

    }
    
    public void SpawnChunk()
    {

    }
    void Update()
    {
        
    }
}
