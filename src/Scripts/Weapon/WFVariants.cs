/*
 * A WeaponFunction whose SwitchFireMode does nothing, so it keeps its starting fire mode.
 * RotateGun turns RotatingSight's local yaw from its current value to Angle over RTime seconds,
 * step by step each frame, keeping pitch and roll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WFVariant_Sniper : WeaponFunction
{
    public AudioClip SightSwitch;
    public GameObject RotatingSight;

    [HideInInspector]
    public bool CloseAim;

    private Coroutine RotateGunRoutine;
    public override void SwitchFireMode() {
        return;
    }
    private IEnumerator RotateGun(float Angle, float RTime)
    {
        float Timer = 0f;
        Vector3 PrevEuler = RotatingSight.transform.localRotation.eulerAngles;
        float PrevAngle = RotatingSight.transform.localRotation.eulerAngles.y;
        float Per = 0f;

        while (Timer < RTime)
        {
            yield return new WaitForEndOfFrame();
            // Lerp clamps Per to 1, so the last frame lands exactly on Angle.
            Timer += Time.deltaTime; Per = Timer / RTime;

            float TargetAngle = Mathf.Lerp(PrevAngle, Angle, Per);

            RotatingSight.transform.localRotation = Quaternion.Euler(PrevEuler.x, TargetAngle, PrevEuler.z);
        }
        RotateGunRoutine = null;
    }
}
