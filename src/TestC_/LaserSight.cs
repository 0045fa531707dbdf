/*
 * Draws a laser sight along this object's forward axis. The hit distance comes from a raycast from
 * the main camera position in this object's forward direction, up to 200 units on RayLayer. On a
 * hit, the line stops at that distance and an impact particle plays just short of the hit point.
 * Otherwise the line runs the full 200 units and the particle stops emitting.
 */
using UnityEngine;

public class LaserSight : MonoBehaviour {
    LineRenderer Line;
    public ParticleSystem LaserHit;
    public LayerMask RayLayer;

    Camera MainC;
    // Use this for initialization
    void Start() {
        Line = GetComponent<LineRenderer>();
        MainC = Camera.main;
    }

    // Update is called once per frame
    void Update() {
        RaycastHit RH;
        if (Physics.Raycast(new Ray(MainC.transform.position, transform.forward), out RH, 200, RayLayer)) {
            Vector3 from = Vector3.zero;
            // Both points lie on the local z axis, matching transform.forward when the
            // LineRenderer draws in local space.
            Vector3 to = new Vector3(0, 0, RH.distance);
            Vector3[] positions = new Vector3[] { from, to };
            Line.SetPositions(positions);
            if (!LaserHit.isPlaying) {
                LaserHit.Play();
            }
            // Pulling the particle back 0.05 along forward keeps it from sitting inside the hit
            // surface.
            LaserHit.transform.position = RH.point - transform.forward * 0.05f;
            
        }
        else {
            Vector3[] positions = new Vector3[] { Vector3.zero, Vector3.forward * 200 };
            Line.SetPositions(positions);
            LaserHit.Stop(false, ParticleSystemStopBehavior.StopEmitting);
        }
        
    }
}
