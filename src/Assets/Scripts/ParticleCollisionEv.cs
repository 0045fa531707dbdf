/*
 * Base for particle-hit reactions: each collision computes a rotation and passes it to the virtual
 * CollisionAction, which does nothing unless overridden.
 */
using UnityEngine;

public class ParticleCollisionEv : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }

    void OnParticleCollision(GameObject other)
    {
        Vector3 Angle = CollidedAngle(other,transform.position);
        CollisionAction(Angle);
    }

    public virtual void CollisionAction(Vector3 Angle)
    {

    }

    public static Vector3 CollidedAngle(GameObject CollidedObject, Vector3 Source)
    {
        var TargetPosition = CollidedObject.transform.position;
        var dir = Source - TargetPosition;
        // Gives the Euler angles that turn up onto the direction from the hit object toward
        // Source; a Source straight above gives (0,0,0).
        var Angle = Quaternion.FromToRotation(Vector3.up,dir.normalized).eulerAngles;
        return Angle;
    }
}
