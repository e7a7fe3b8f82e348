/*
 * Turns physics collisions, external collision or trigger reports, aim-line traveller hits and TNT
 * explosions into health-decrease requests on the HealthController on the same object. Each
 * collision path first filters by the other object's layer and by the optional
 * InteractionRestricter tag rule. It then packs what it knows into a SimpleCollisionData and sends
 * it to DecreaseHealthOnCollision. That method takes the damage from a CollisionDamagePayload on
 * the other object, or uses 1. The controller queues the change, so health is not reduced during
 * the call itself.
 */
using UnityEngine;

[RequireComponent(typeof(HealthController))]
public class CollisionHealthAffector : RoomBehaviour, IAimLineTravellerCollision, IExternalCollisionResponder, ITNTExplosionResponder
{
    private const int k_defaultDamageAmount = 1;

    private HealthController m_healthController = null;

    public InteractionRestricter m_interactionRestricter;

    [Tooltip("Does this object take damage when it hits walls/destructables/bouncers?")]
    public bool m_takeDamageOnCollisionWithStaticObjects = false;
    
    protected sealed override void OnRoomAwake()
    {
        m_healthController = GetComponent<HealthController>();
    }

    /// <summary>
    /// An explosion always deals the default 1 damage, and its delay is carried into the affector
    /// info.
    /// </summary>
    public void OnTNTExplosionResponse(Vector3 in_explosionPoint, float in_explosionForceScalar, float in_explosionRadius, float in_delay)
    {
        if (m_healthController != null)
        {
            m_healthController.RequestHealthDecrease(
                k_defaultDamageAmount,
                HealthAffectorInfo.CreateExplosionInfo(in_explosionPoint, in_explosionForceScalar, in_explosionRadius, in_delay));
        }
    }

    private void OnCollisionEnter(Collision in_collision)
    {
        // Only collisions in the active room count. External responses skip this check.
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        ResolveCollision(in_collision);
    }

    public void OnExternalCollisionResponse(Collision in_collision)
    {
        ResolveCollision(in_collision);        
    }

    public void OnExternalTriggerResponse(Collider in_impedingCollider)
    {
        // A trigger has no contact, so the point and normal are None. Both velocities are zero and
        // the position is the other collider's transform.
        var simpleCollData = new SimpleCollisionData(
            Maybe<Vector3>.None(),
            Maybe<Vector3>.None(),
            in_impedingCollider.transform.position,
            Vector3.zero,
            Vector3.zero,
            in_impedingCollider.gameObject);

        ResolveCollisionWithSimpleCollisionData(simpleCollData);
    }

    private void ResolveCollision(Collision in_collision)
    {
        // Objects in the health-ignore mask deal damage only when
        // m_takeDamageOnCollisionWithStaticObjects is set. Objects in the rage-ignore mask never
        // deal damage through this path.
        if (LayerUtils.IsLayerInMask(in_collision.gameObject.layer, LayerMaskConstants.k_healthCollisionIgnore) && !m_takeDamageOnCollisionWithStaticObjects)
        {
            return;
        }

        if (LayerUtils.IsLayerInMask(in_collision.gameObject.layer, LayerMaskConstants.k_rageCollisionIgnore))
        {
            return;
        }

        // Collisions that AimLineTraveller reports as already handled are dropped here.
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

        // Only the first contact supplies the point and normal. The other rigidbody's velocity
        // fills both velocity slots, or zero if it has none.
        var simpleCollData = new SimpleCollisionData(
            Maybe<Vector3>.Some(in_collision.contacts[0].point),
            Maybe<Vector3>.Some(in_collision.contacts[0].normal),
            in_collision.collider.transform.position,
            in_collision.rigidbody != null ? in_collision.rigidbody.velocity : Vector3.zero,
            in_collision.rigidbody != null ? in_collision.rigidbody.velocity : Vector3.zero,
            in_collision.collider.gameObject);

        DecreaseHealthOnCollision(simpleCollData);
    }

    /// <summary>
    /// These are the same filters as ResolveCollision without the AimLineTraveller check, because
    /// there is no Collision to test.
    /// </summary>
    private void ResolveCollisionWithSimpleCollisionData(SimpleCollisionData in_collisionData)
    {
        if (LayerUtils.IsLayerInMask(in_collisionData.GetObject().layer, LayerMaskConstants.k_healthCollisionIgnore) && !m_takeDamageOnCollisionWithStaticObjects)
        {
            return;
        }

        if (LayerUtils.IsLayerInMask(in_collisionData.GetObject().layer, LayerMaskConstants.k_rageCollisionIgnore))
        {
            return;
        }

        if (m_interactionRestricter != null)
        {
            if (m_interactionRestricter.ShouldInteract(in_collisionData.GetObject().tag) == false)
            {
                return;
            }
        }

        DecreaseHealthOnCollision(in_collisionData);
      
    }

    /// <summary>
    /// The filters test the traveller's own layer and tag, and the data the traveller supplies is
    /// passed on unchanged.
    /// </summary>
    public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data) 
    {
        if(LayerUtils.IsLayerInMask(in_traveller.gameObject.layer, LayerMaskConstants.k_healthCollisionIgnore) && !m_takeDamageOnCollisionWithStaticObjects)
        {
            return;
        }

        if (LayerUtils.IsLayerInMask(in_traveller.gameObject.layer, LayerMaskConstants.k_rageCollisionIgnore))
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

        DecreaseHealthOnCollision(in_data);
    }

    /// <summary>
    /// If the other object carries a CollisionDamagePayload set to 3, for example, the queued
    /// decrease is 3. Otherwise it is 1. A missing HealthController makes every path a no-op.
    /// </summary>
    private void DecreaseHealthOnCollision(SimpleCollisionData in_collisionData)
    {
        if (m_healthController != null)
        {
            CollisionDamagePayload damagePayload = null;

            GameObject collidedWithGameObject = in_collisionData.GetObject();
            if (collidedWithGameObject != null)
            {
                damagePayload = collidedWithGameObject.GetComponent<CollisionDamagePayload>();
            }

            m_healthController.RequestHealthDecrease(
                damagePayload != null ? damagePayload.GetDamagePayload() : k_defaultDamageAmount,
                HealthAffectorInfo.CreateCollisionInfo(in_collisionData));
        }
    }

}
