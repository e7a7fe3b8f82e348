/*
 * Lets collisions and aim-line traveller hits damage this object only after a set number of hits
 * by a raging bird. Once that number is reached, any hit that passes the filters damages it.
 * m_currentNumHits counts only the hits that requested damage. The decrease itself goes through
 * the HealthController queue.
 */
using UnityEngine;

[RequireComponent(typeof(HealthController))]
public class RageOnlyHealthAffector : RoomBehaviour, IAimLineTravellerCollision
{
    private const int k_damageAmount = 1;

    [Tooltip("About of rage hits required. These will always need to happen first, before any non rage hits")]
    public int m_rageHitsRequired = 1;
    public InteractionRestricter m_interactionRestricter;

    private HealthController m_healthController = null;
    private int m_currentNumHits = 0;

    protected sealed override void OnRoomAwake()
    {
        m_healthController = GetComponent<HealthController>();
    }

    private void OnCollisionEnter(Collision in_collision)
    {
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        ResolveCollision(in_collision);
    }

    private void ResolveCollision(Collision in_collision)
    {
        // This path checks only the health-ignore mask. It has no rage-ignore mask check and no
        // option for static objects.
        if (LayerUtils.IsLayerInMask(in_collision.gameObject.layer, LayerMaskConstants.k_healthCollisionIgnore))
        {
            return;
        }

        if (AimLineTraveller.HasCollisionBeenHandledByAimLineTraveller(in_collision, false))
        {
            return;
        }

        if (m_interactionRestricter != null)
        {
            if (m_interactionRestricter.ShouldInteract(in_collision.gameObject.tag) == false)
            {
                return;
            }
        }

        var simpleCollData = new SimpleCollisionData(
            Maybe<Vector3>.Some(in_collision.contacts[0].point),
            Maybe<Vector3>.Some(in_collision.contacts[0].normal),
            in_collision.collider.transform.position,
            in_collision.rigidbody != null ? in_collision.rigidbody.velocity : Vector3.zero,
            in_collision.rigidbody != null ? in_collision.rigidbody.velocity : Vector3.zero,
            in_collision.collider.gameObject);

        // The bird is null when the other object has no BirdController, so such hits only count
        // once the threshold is met.
        BirdController bird = in_collision.gameObject.GetComponent<BirdController>();
        DecreaseHealthOnCollision(simpleCollData, bird);
    }

    public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
    {
        if (LayerUtils.IsLayerInMask(in_traveller.gameObject.layer, LayerMaskConstants.k_healthCollisionIgnore))
        {
            return;
        }

        if (m_interactionRestricter != null)
        {
            if (m_interactionRestricter.ShouldInteract(in_traveller.gameObject.tag) == false)
            {
                return;
            }
        }

        // The bird is looked up on the traveller itself.
        BirdController bird = in_traveller.gameObject.GetComponent<BirdController>();
        DecreaseHealthOnCollision(in_data, bird);
    }

    private void DecreaseHealthOnCollision(SimpleCollisionData in_collisionData, BirdController in_collidingBirdController)
    {
        if (m_healthController != null)
        {
            // We can decrease if:
            // - Hitting it during rage.
            // - Have done the minimum required hits
            if ((in_collidingBirdController != null && in_collidingBirdController.IsRaging() && m_currentNumHits < m_rageHitsRequired) || m_currentNumHits >= m_rageHitsRequired)
            {
                m_healthController.RequestHealthDecrease(
                    k_damageAmount,
                    HealthAffectorInfo.CreateCollisionInfo(in_collisionData));
                // The count keeps rising after the threshold.
                m_currentNumHits++;
            }
        }
    }
}
