/*
 * Shows a muzzle flash on demand: Use plays the particle system and turns the light on at its
 * starting range, then shrinks the range to zero over LightStay seconds and switches it off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MuzzleFlashComponent : MonoBehaviour
{
    private float LightRange;
    public float LightStay = 0.1f;

    ParticleSystem LocalParticle;
    Light CurrentLight;

    Coroutine CurrentRoutine;

    void Start()
    {
        LocalParticle = GetComponent<ParticleSystem>();
        CurrentLight = GetComponent<Light>();
        if (CurrentLight != null)
        {
            LightRange = CurrentLight.range;
        }
    }

    public void Use()
    {
        // A new shot restarts the flash, so an earlier fade cannot switch the light off partway
        // through the new one.
        if (CurrentRoutine != null)
        {
            StopCoroutine(CurrentRoutine);
        }
        CurrentRoutine = StartCoroutine(Trigger());
    }

    private IEnumerator Trigger()
    {
        LocalParticle.Play();
        CurrentLight.enabled = true;
        CurrentLight.range = LightRange;
        for (float Timer = 0; Timer < LightStay; Timer += Time.deltaTime)
        {
            CurrentLight.range = Mathf.Lerp(LightRange, 0, Timer / LightStay);
            yield return new WaitForEndOfFrame();
        }
        CurrentLight.enabled = false;
    }

    void Update()
    {

    }
}
