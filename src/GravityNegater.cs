using UnityEngine;

/** Controls an object's gravity. Disables it if it's not on a (very slanted) plane. Enables it when it's in the air (or sliding down at great speed) */
[RequireComponent(typeof(Rigidbody))]
public class GravityNegater : RoomBehaviour
{
    // The plane is a threshold. If angle is over the max, we consider it an outlier (a wall or something negative) case. Not a slopy plane.
    // Under the slope min, no need to disable gravity. It's an extremely small angle that would allow it to slide down very slowly
    private const float k_slopeAngleMax = 30.0f;
    /// <summary>
    /// Angles at or below 0.1 degrees and at or above 30 degrees keep gravity on.
    /// </summary>
    private const float k_slopeAngleMin = 0.1f;

    Rigidbody m_rigidBody;

    protected sealed override void OnRoomAwake()
    {
        m_rigidBody = GetComponent<Rigidbody>();
    }

    protected sealed override void OnRoomUpdate()
    {
        // Vector3.up is passed as the normal, so the angle is computed from fixed vectors and does
        // not depend on the surface the body rests on.
        float angle = CalculateAngle(Vector3.up);
        if (angle > k_slopeAngleMin && angle < k_slopeAngleMax)
        {
            m_rigidBody.useGravity = false;
        }
        else
        {
            m_rigidBody.useGravity = true;
        }
    }

    // We calculate the angle of the plane to determine if it needs to disable the gravity of our object.
    float CalculateAngle(Vector3 in_normal)
    {
        // The cross product of a normal with itself is zero, so for an up normal the slope vector
        // is zero and Vector3.Angle returns 0.
        Vector3 perpendicularVector = Vector3.Cross(in_normal, Vector3.up);
        Vector3 slopeVector = Vector3.Cross(perpendicularVector, in_normal).normalized;
        float angle = Vector3.Angle(Vector3.forward, slopeVector);
        return angle;
    }

}
