/*
 * Holds an array of named spawn chunks with per-type enemy counts, and saves or loads itself
 * through DataSerialize.
 */
using UnityEngine;
using ZallaRex.Utility;

public class EnemyWaveData
{
    public struct EnemySpawnChunk
    {
        public string ChunkName;
        public int cnt_Runners;
        public int cnt_Hydras;
        public int cnt_Ghosts;
        public int cnt_Berserksrs;
    }
    public EnemySpawnChunk[] waves;

    public void Save(string path)
    {
        DataSerialize.SaveData(this, path);
    }
    public void Load(string path)
    {
        EnemyWaveData dat = (EnemyWaveData)DataSerialize.LoadData(path);
        // A null load result leaves waves unchanged.
        if (dat != null)
        {
            waves = dat.waves;
            return;
        }
    }
}
