/*
 * Each room update turns the object to face its velocity, or levels its pitch when it moves
 * slowly, then clears any physics spin.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(Rigidbody))]
public class FaceDirection : RoomBehaviour
{
    private Rigidbody m_rigidBody;
    private Collider m_collider;

    protected override sealed void OnRoomAwake()
    {
        m_rigidBody = GetComponent<Rigidbody>();
        m_collider = GetComponent<Collider>();
    }

    protected override sealed void OnRoomUpdate()
    {
        // 0.0625 is 0.25 squared, so slower motion keeps its heading.
        if (m_rigidBody.velocity.sqrMagnitude >= 0.0625f)
        {
            transform.forward = m_rigidBody.velocity.normalized;
        }
        else
        {
            // Rotating about the collider centre by minus the pitch angle removes the x tilt
            // without moving the collider's centre.
            transform.RotateAround(m_collider.bounds.center, transform.right, -transform.rotation.eulerAngles.x);
        }

        m_rigidBody.angularVelocity = Vector3.zero;
    }
}
