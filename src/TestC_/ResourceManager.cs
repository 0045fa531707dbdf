/*
 * Holds prefab, decal and audio references and serves them by object name. Start builds name-keyed
 * dictionaries for sounds, decals and objects. Get checks the dictionary first and falls back to a
 * linear search of the array, caching any item it finds. GetAudio, GetObject and GetDecal each
 * wrap Get for one array and dictionary pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourceManager : MonoBehaviour
{
    public GameObject[] BloodDecal;
    public GameObject BigBloodDecal;
    public GameObject BloodParticle;
    public GameObject BloodExplosion;
    public GameObject[] Decals;
    public GameObject[] Objects;
    public GameObject[] Weapons;
    

    public GameObject Zombie_Basic;
    public GameObject Zombie_Hydra;
    public GameObject Zombie_Ghost;
    public GameObject Zombie_Berserker;

    public GameObject Zombie_Boss;
    

    public GameObject Ricochet_Metal;


    public AudioClip[] BulletImpact;
    public AudioClip[] Sounds;
    [HideInInspector] public Dictionary<string, UnityEngine.Object> SoundDict;
    [HideInInspector] public Dictionary<string, UnityEngine.Object> DecalDict;
    [HideInInspector] public Dictionary<string, UnityEngine.Object> ObjectDict;

    void Start() {
        SoundDict = new Dictionary<string, UnityEngine.Object>();
        DecalDict = new Dictionary<string, UnityEngine.Object>();
        ObjectDict = new Dictionary<string, UnityEngine.Object>();

        Action<UnityEngine.Object[], Dictionary<string, UnityEngine.Object>> PreloadArray = (array, target) => {
            foreach (UnityEngine.Object o in array) {
                // Dictionary.Add throws on a duplicate key, so each array needs unique object
                // names; an empty array slot also throws when its name is read.
                target.Add(o.name, o);
            }
        };
        PreloadArray(Sounds, SoundDict);
        PreloadArray(Decals, DecalDict);
        PreloadArray(Objects, ObjectDict);
    }

    public T Get<T>(string Key, T[] array, Dictionary<string, T> dict) where T:UnityEngine.Object {
        Func<T> FindObject = () => {
            T obj = Array.Find(array, o => o.name == Key);
            if (obj == null) {
                // A name that is in neither the dictionary nor the array throws
                // KeyNotFoundException instead of returning null.
                throw new KeyNotFoundException("Requsetd Object | " + Key + " doesn't exist.");
            }
            // Caching the found item means the next lookup for the same key is served from the
            // dictionary.
            dict.Add(obj.name, obj);
            return obj;
        };

        if (dict != null) {
            if (dict.ContainsKey(Key)) {
                return dict[Key];
            }
            else {
                return FindObject();
            }
        }
        else {
            // A lookup made before Start runs lands here; the new dictionary exists only for this
            // call, so the caller's field stays null.
            dict = new Dictionary<string, T>();
            return FindObject();
        }
    }

    public AudioClip GetAudio(string Key) {
        // T is inferred as UnityEngine.Object from the dictionary type, with the AudioClip array
        // passed covariantly, so the result needs this cast.
        return (AudioClip)Get(Key, Sounds, SoundDict);
    }
    public UnityEngine.Object GetObject(string Key) {
        return Get(Key, Objects, ObjectDict);
    }
    public GameObject GetDecal(string Key) {
        return (GameObject)Get(Key, Decals, DecalDict);
    }


   

    void Update()
    {
        
    }
}
