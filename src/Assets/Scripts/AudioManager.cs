/*
 * Plays background music and one-shot music effects through two AudioSources, reached mostly
 * through the lazily found Instance. Fight music runs as a playlist: NextFightBGM starts a track
 * plus a polling coroutine that calls NextFightBGM again once the track ends. The handle kept in
 * CR_BGMEnum lets PlayME and BossBGM end that chain. Effects played through PlayME fade the music
 * down first unless told not to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public float BGMRegularVolume = 0.6f;
    public AudioSource BGMSource, MESource;
    public AudioClip[] BGM_Fight;
    public AudioClip BGM_Boss;
    public AudioClip[] BGM_Resupply;
    public AudioClip[] ME;
    /// <summary>
    /// -1 means no fight track has played yet; the first NextFightBGM picks a random start, and
    /// later calls step through the array in order, wrapping to 0.
    /// </summary>
    private int _index_fight_bgm = -1;
    private static AudioManager _Instance;
    public static AudioManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = FindObjectOfType<AudioManager>();
            }
            return _Instance;
        }
    }
    public Coroutine CR_BGMEnum;
    void Start()
    {
        if (Instance == null)
        {
            _Instance = this;
        }
        BGMSource.volume = BGMRegularVolume;
    }

    public void PlayME(string name, bool DoFade = true)
    {
        // Finds the first clip in ME whose name matches; with no match nothing plays and the music
        // is not faded.
        AudioClip AC = System.Array.Find(ME, m => m.name == name);
        if (AC != null)
        {
            PlayME(AC, DoFade);
        }
    }

    public void PlayME(AudioClip AC, bool DoFade = true)
    {
        //No check required, SFX audio source doesn't loop :)
        if (DoFade)
        {
            StartCoroutine(FadeOutBGM());
        }
        MESource.clip = AC;
        MESource.Play();
        //Stop bgm enumerator
        if (this.CR_BGMEnum != null)
        {
            // Without this, the poll would start the next fight track at full volume once the
            // faded one ends.
            StopCoroutine(this.CR_BGMEnum);
        }
    }

    public void vFadeOutBGM(float duration = 0.5f)
    {
        StartCoroutine(this.FadeOutBGM(duration));
    }

    public void ResupplyBGM()
    {
        BGMSource.volume = BGMRegularVolume;
        BGMSource.clip = this.BGM_Resupply[UnityEngine.Random.Range(0, BGM_Resupply.Length)];
        BGMSource.Play();
    }

    public void BossBGM()
    {
        if (this.CR_BGMEnum != null)
        {
            StopCoroutine(this.CR_BGMEnum);
        }
        // With the default regular volume of 0.6, the boss track plays at 0.75.
        BGMSource.volume = BGMRegularVolume * 1.25f;
        BGMSource.clip = BGM_Boss;
        BGMSource.loop = true;
        BGMSource.Play();
    }

    public void NextFightBGM()
    {
        if (this._index_fight_bgm == -1)
        {
            this._index_fight_bgm = UnityEngine.Random.Range(0, this.BGM_Fight.Length);
        }
        else
        {
            this._index_fight_bgm++;
            if (this._index_fight_bgm >= this.BGM_Fight.Length)
            {
                this._index_fight_bgm = 0;
            }
        }
        BGMSource.volume = BGMRegularVolume;
        BGMSource.clip = BGM_Fight[_index_fight_bgm];
        BGMSource.Play();
        //Start enumerator
        this.CR_BGMEnum = StartCoroutine(this.BGMEnumerate());
    }

    private IEnumerator BGMEnumerate()
    {
        // Checks once a second, so the next track starts up to a second after this one ends; a
        // looping source never stops playing, so it never advances.
        while (BGMSource.isPlaying)
        {
            yield return new WaitForSeconds(1f);
        }
        this.CR_BGMEnum = null;
        this.NextFightBGM();
    }

    private IEnumerator FadeOutBGM(float fadeduration = 0.5f)
    {
        float timer = 0f;
        while (timer < fadeduration)
        {
            // The fade always starts from BGMRegularVolume, not the current volume; over 0.5 s, at
            // 0.25 s the volume is half of it, 0.3 by default.
            BGMSource.volume = Mathf.Lerp(BGMRegularVolume, 0f, timer / fadeduration);
            yield return new WaitForEndOfFrame();
            timer += Time.deltaTime;
        }
    }

    private IEnumerator FadeInBGM(float fadeduration = 0.5f)
    {
        float timer = 0f;
        while (timer < fadeduration)
        {
            BGMSource.volume = Mathf.Lerp(0f, BGMRegularVolume, timer / fadeduration);
            yield return new WaitForEndOfFrame();
            timer += Time.deltaTime;
        }
    }
}
