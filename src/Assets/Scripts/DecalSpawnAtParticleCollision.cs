/*
 * Projects a decal from Decal at a particle collision point through EasyDecal, at most one per
 * Delay seconds. Events already used are kept in Processed and removed from each fresh list, so
 * every decal goes to a new event. Once the count passes MaxDecalCount (eleven decals with the
 * default 10), the next collision turns off collision messages and removes this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ch.sycoforge.Decal;
using ZallaRex.Utility;

public class DecalSpawnAtParticleCollision : MonoBehaviour
{
    public float Probability = .1f;
    public int MaxDecalCount = 10;
    private int cnt;
    public GameObject[] Decal;
    public float Delay = .25f;
    ParticleSystem PSystem;
    List<ParticleCollisionEvent> Events, Processed;
    private bool Locked = true;
    Coroutine LockRoutine;
    // Start is called before the first frame update
    void Start()
    {
        PSystem = GetComponent<ParticleSystem>();
        Events = new List<ParticleCollisionEvent>();
        Processed = new List<ParticleCollisionEvent>();
        StartCoroutine(Lock());
    }

    void OnParticleCollision(GameObject other)
    {
        // A pending Lock routine means the last decal is less than Delay seconds old.
        if (LockRoutine != null) { return; }
        if (cnt > MaxDecalCount)
        {
            ParticleSystem.CollisionModule col = PSystem.collision;
            col.sendCollisionMessages = false;
            Destroy(this);
            return;
        }
        PSystem.GetCollisionEvents(other, Events);
        Events.RemoveAll(i => Processed.Contains(i));
        var evn = Events[0];
        EasyDecal.Project(Util.SelectRandom(Decal), evn.intersection, evn.normal, Random.Range(0f, 360f));
        cnt++;
        Processed.Add(evn);
        LockRoutine = StartCoroutine(Lock());
    }

    private IEnumerator Lock()
    {
        yield return new WaitForSeconds(Delay);
        LockRoutine = null;
    }
}
