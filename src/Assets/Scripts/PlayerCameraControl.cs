/*
 * Drives the player's camera feedback: kicks, shakes, zoom FOV, and low-health and death effects
 * built from post-processing, audio filters and a heartbeat sound. Kicks rotate this object and
 * push the FOV up; ResetKick eases the rotation back and Update eases the FOV toward the current
 * default. CharacterBase HP and death events, filtered to the Player tag, drive LowHealthColor,
 * the nausea kicks and AfterDeath. Start must run before any of these, since it caches the camera,
 * the filters and the volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PlayerCameraControl:MonoBehaviour
{
    public static PlayerCameraControl Instance;
    private static Camera PCamera;
    private static Vector3 CurrentKick, CameraOrigPos;
    private float CameraDefFOV, CameraZoomFOV, CameraCurrentDefFOV, CurrentFOVKick, NauseaFactor, CurrentShake;
    private Coroutine ResetKickRoutine, NauseaRoutine;
    PostProcessVolume ppVolume;
    PostProcessProfile ppProfile;
    AudioReverbFilter AFReverb;
    AudioLowPassFilter AFLowPass;
    AudioSource HeartBeat;
    public void Kick(Vector3 KickDir, float Strength = 1f)
    {
        if (GM_Backend.PlayerDead) { return; }

        if (ResetKickRoutine != null)
        {
            StopCoroutine(ResetKickRoutine);
        }
        // Rotates this transform by Strength degrees around KickDir and widens the FOV by
        // Strength; a new kick stops any pending reset, so the reset delay starts over.
        transform.Rotate(KickDir, Strength);

        PCamera.fieldOfView = (PCamera.fieldOfView + (Strength));
        ResetKickRoutine = StartCoroutine(ResetKick());
    }

    public void Shake(float Strength = 1f)
    {
        if (GM_Backend.PlayerDead) { return; }

        CurrentShake = Strength;
        StartCoroutine(ShakeRoutine());
    }

    private IEnumerator ShakeRoutine()
    {
        // Every 0.025 s the camera moves up to ±0.25 × CurrentShake on each axis from its original
        // local position, and the shake keeps 90% per step; from 1 it falls under 0.01 after 44
        // steps, about 1.1 s.
        while (CurrentShake > 0.01f && PCamera.transform.parent != null)
        {
            PCamera.transform.localPosition = CameraOrigPos + new Vector3(Random.Range(-0.25f, 0.25f) * CurrentShake, Random.Range(-0.25f, 0.25f) * CurrentShake, Random.Range(-0.25f, 0.25f) * CurrentShake);
            yield return new WaitForSeconds(0.025f);
            CurrentShake = Mathf.Lerp(CurrentShake, 0, 0.1f);
        }
        CurrentShake = 0f;
    }

    private IEnumerator ResetKick()
    {
        // Holds the kick for 0.1 s, then moves a quarter of the way back to no rotation each frame
        // for 0.2 s before snapping to it.
        yield return new WaitForSeconds(.1f);
        for (float Timer = 0; Timer < .2f; Timer += Time.deltaTime)
        {
            Quaternion rotation = this.transform.localRotation;
            this.transform.localRotation = Quaternion.Lerp(rotation, Quaternion.Euler(0, 0, 0), .25f);
            yield return new WaitForEndOfFrame();
        }

        this.transform.localRotation = Quaternion.Euler(Vector3.zero);
        ResetKickRoutine = null;
    }

    public IEnumerator Nausea()
    {
        while (true)
        {
            // Integer Random.Range excludes its max, so each axis is -1 or 0; at NauseaFactor 1
            // this kicks by 1.5 every 0.075 s.
            Kick(new Vector3(Random.Range(-1, 1), Random.Range(-1, 1), Random.Range(-1, 1)), NauseaFactor * 1.5f);
            yield return new WaitForSeconds(.1f - NauseaFactor * 0.025f);
        }
    }

    private void Start()
    {
        PCamera = Camera.main;
        CameraDefFOV = PCamera.fieldOfView;
        CameraZoomFOV = CameraDefFOV - 15f;
        CurrentKick = Vector3.zero;
        CameraOrigPos = PCamera.transform.localPosition;
        CameraCurrentDefFOV = CameraDefFOV;
        this.ppVolume = PCamera.GetComponent<PostProcessVolume>();
        this.ppProfile = this.ppVolume.profile;
        this.HeartBeat = this.GetComponent<AudioSource>();
        // The first instance to start is kept as Instance; any later one only logs.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogWarning("There should be only one Camera Control.");
        }
        CharacterBase.HPEv += ZallaRexPlayer_HPEv;
        CharacterBase.DeathEv += ZallaRexPlayer_DeathEv;
        AFReverb = PCamera.GetComponent<AudioReverbFilter>();
        this.AFLowPass = PCamera.GetComponent<AudioLowPassFilter>();
    }

    void OnDestroy()
    {
        CharacterBase.HPEv -= ZallaRexPlayer_HPEv;
        CharacterBase.DeathEv -= ZallaRexPlayer_DeathEv;
    }

    private void ZallaRexPlayer_DeathEv(object Target, bool ObjectDestroyed = false)
    {
        CharacterBase CB = (CharacterBase)Target;
        if (CB.tag != "Player") { return; }
        // Started once; AfterDeathR is never cleared, so later player deaths do not replay it.
        if (AfterDeathR == null)
        {
            AfterDeathR = StartCoroutine(AfterDeath());
        }
    }
    private void ZallaRexPlayer_HPEv(object Target, bool Damage = true)
    {
        CharacterBase CB = (CharacterBase)Target;
        if (CB.tag != "Player") { return; }
        CharacterBase CBase = (CharacterBase)Target;
        if (CBase.Dead) { return; }
        if (CBase.CurrentHP <= CBase._maxhp / 2)
        {
            // f runs from 0 at half HP to 1 at zero HP; with max 100 and 25 HP, f is 0.5, giving
            // volume 0.75 and pitch 1.2.
            float f = 1f - (CBase.CurrentHP / (CBase._maxhp / 2f));
            if (!this.HeartBeat.isPlaying)
            {
                this.HeartBeat.Play();
            }
            this.HeartBeat.volume = 0.5f + 0.5f * f;
            this.HeartBeat.pitch = 0.8f + 0.8f * f;
            this.LowHealthColor(f);
            NauseaFactor = f;
            if (NauseaRoutine == null)
            {
                NauseaRoutine = StartCoroutine(Nausea());
            }
        }
        else
        {
            // Back above half HP, every effect is cleared and the nausea kicks stop.
            this.HeartBeat.Stop();
            this.LowHealthColor(0f);
            //reset Nausea
            if (NauseaRoutine != null)
            {
                StopCoroutine(NauseaRoutine);
                NauseaRoutine = null;
            }
        }
    }

    public void Zoom(bool zoom)
    {
        if (zoom)
        {
            // Only the target changes; Update eases the FOV toward it.
            CameraCurrentDefFOV = CameraZoomFOV;
        }
        else
        {
            CameraCurrentDefFOV = CameraDefFOV;
        }
    }

    private Coroutine AfterDeathR;

    public IEnumerator AfterDeath()
    {
        if (NauseaRoutine != null)
        {
            StopCoroutine(NauseaRoutine);
            NauseaRoutine = null;
        }
        LowHealthColor(1f);
        EarRinging(true, 0.9f);
        // Full effects hold for 5 s, then fade out over the next 5 s.
        yield return new WaitForSeconds(5f);
        float Timer = 0;
        while (Timer < 5f)
        {
            yield return new WaitForEndOfFrame();
            EarRinging(true, 1f - (Timer / 5f));
            HeartBeat.volume = 1f - (Timer / 5f);
            HeartBeat.pitch = 0.8f - (Timer / 5f * 0.8f);
            Timer += Time.deltaTime;
            // LowHealthColor also calls EarRinging, so its value, taken after the timer advances,
            // is the one left set each frame.
            LowHealthColor(1f - Timer / 5f);
        }
        HeartBeat.Stop();
        EarRinging(false, 1f - (Timer / 5f));
    }

    public void EarRinging(bool Toggle, float Factor = 0f)
    {
        AFReverb.enabled = Toggle;
        AFLowPass.enabled = Toggle;
        if (Toggle)
        {
            // va goes from 1/e, about 0.37, at Factor 0 to 1 at Factor 1; Factor 1 gives reverb
            // level 500 and cutoff 0 Hz, and Factor 0.5 a cutoff near 8660 Hz.
            float va = Mathf.Exp(Factor) / Mathf.Exp(1);
            AFReverb.diffusion = Factor * 100f;
            AFReverb.reverbLevel = -8000f + va * 8500f;
            AFLowPass.cutoffFrequency = 22000f - va * 22000f;
        }
    }

    public void LowHealthColor(float Red)
    {
        if (Red > 0)
        {
            EarRinging(true, Red);
        }
        else
        {
            EarRinging(false, 0);
        }
        //color filter
        ColorGrading ppCG;
        // Expects the volume's profile to hold ColorGrading, DepthOfField, Grain and Vignette
        // settings.
        ppVolume.profile.TryGetSettings(out ppCG);
        // Red 0.5 tints toward (1, 0.5, 0.5); at Red 1 the focus distance drops to 2, grain size
        // is 3 and vignette intensity reaches 0.85.
        Color red = new Color(1f, 1f - Red, 1f - Red, 1f);
        if (Red == 0) { red = Color.white; }
        ppCG.colorFilter.Override(red);

        //dof
        DepthOfField ppDOF;
        ppVolume.profile.TryGetSettings(out ppDOF);
        ppDOF.active = Red > 0.1f;
        ppDOF.focusDistance.Override(10 - (Red * 8f));

        //grain
        Grain ppGRAIN;
        ppVolume.profile.TryGetSettings(out ppGRAIN);
        ppGRAIN.active = Red > 0.1f;
        ppGRAIN.size.Override(Red * 3);

        //vignette
        Vignette ppVIG;
        ppVolume.profile.TryGetSettings(out ppVIG);
        Color redv = new Color(Red,0,0,1);
        if (Red > 0) 
        {
            ppVIG.intensity.Override(0.25f + Red * 0.6f);
            ppVIG.color.Override(redv);
        } 
        else 
        {
            ppVIG.intensity.Override(0.25f);
            ppVIG.color.Override(Color.black);
        }
    }

    private void Update()
    {
        // Closes 10% of the remaining gap per frame, which undoes kick FOV changes and applies
        // zoom.
        if (PCamera.fieldOfView != CameraCurrentDefFOV)
        {
            float dsd = PCamera.fieldOfView;
            PCamera.fieldOfView = Mathf.Lerp(dsd, CameraCurrentDefFOV, 0.1f);
        }
    }
}
