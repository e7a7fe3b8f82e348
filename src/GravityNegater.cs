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
    Vector3 m_groundNormal = Vector3.up;

    void OnCollisionStay(Collision collision)
    {
        if (collision.contacts.Length > 0)
        {
            m_groundNormal = collision.contacts[0].normal;
        }
    }

    void OnCollisionExit(Collision collision)
    {
        m_groundNormal = Vector3.up;
    }

    protected sealed override void OnRoomAwake()
    {
        m_rigidBody = GetComponent<Rigidbody>();
    }

    protected sealed override void OnRoomUpdate()
    {
        // The normal of the surface the body last touched is passed, so the angle depends on the
        // surface the body rests on.
        float angle = CalculateAngle(m_groundNormal);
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
