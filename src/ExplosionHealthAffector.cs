/*
 * Requests a 1-point health decrease on this object's HealthController for each TNT explosion it
 * receives.
 */
using UnityEngine;

[RequireComponent(typeof(HealthController))]
public class ExplosionHealthAffector : RoomBehaviour, ITNTExplosionResponder
{
    private const int k_damageAmount = 1;

    private HealthController m_healthController = null;

    protected sealed override void OnRoomAwake()
    {
        m_healthController = GetComponent<HealthController>();
    }

    public void OnTNTExplosionResponse(Vector3 in_explosionPoint, float in_explosionForceScalar, float in_explosionRadius, float in_delay)
    {
        if (m_healthController != null)
        {
            // No delay is passed, so the explosion info's delay stays at its default of 0.
            m_healthController.RequestHealthDecrease(
                k_damageAmount,
                HealthAffectorInfo.CreateExplosionInfo(in_explosionPoint, in_explosionForceScalar, in_explosionRadius));
        }
    }
}
