using UnityEngine;

/// <summary>
/// The class that handles the collision events for the UnsimulatedCollisionSetupComponent
/// </summary>
public class UnsimulatedCollisionHandler : RoomBehaviour
{
    private HealthStorage m_healthStorage;
    private Rigidbody m_parentRigidBody;
    private AimLineTraveller m_aimlineTraveller;
    private CollisionHealthAffector m_healthAffector;
    private HealthController m_healthContorller;

    /// <summary>
    /// Call this to setup the UnsimulatedCollisionHandler refrences, this is called by the UnsimulatedCollisionSetupComponent when setting up the handler
    /// </summary>
    public void Init(HealthStorage in_healthStorage, CollisionHealthAffector in_healthAffector, HealthController in_healthContorller, Rigidbody in_rigidBody, AimLineTraveller in_aimlineTraveller)
    {
        m_healthStorage = in_healthStorage;
        m_healthAffector = in_healthAffector;
        m_healthContorller = in_healthContorller;
        m_parentRigidBody = in_rigidBody;
        m_aimlineTraveller = in_aimlineTraveller;
    }

    /// <summary>
    /// This is OnTriggerEnter as the colliders are set to trigger mode by UnsimulatedCollisionSetupComponent, if enabled the collider will stop rigidoby colliders from bouncing off of it
    /// and will cause ontrigger events to fire instead of oncollision events
    /// </summary>
    private void OnTriggerEnter(Collider in_collider)
    {
        // Events from rooms that are not active are ignored.
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        //If the object has become simiulated, then exit early so that only SimpleCollisionData get reported
        if (IsSimulated())
        {
            return;
        }

        //Some objects can have the colliders set to trigger mode, unity will not report collision events
        //for them so mimic this behaviour
        if (in_collider.isTrigger)
        {
            return;
        }

        //If the collider is on an object that we want to ignore then exit early.
        if (LayerUtils.IsLayerInMask(in_collider.gameObject.layer, LayerMaskConstants.k_unsimulatedCollisionIgnore))
        {
            return;
        }

        //If we hit a pig then exit early
        if (in_collider.gameObject.GetComponentInParent<BirdController>() != null)
        {
            return;
        }

        //If we hit our own collider then we hit the obscured physx bug in Unity 5.3, this is a bug in Phys-x collision, fixed in Unity 5.4,
        //if this is causing player on player collisions then might be safer to report instance id's as floats
        if (in_collider.gameObject.GetInstanceID() == base.gameObject.transform.parent.gameObject.GetInstanceID())
        {
            return;
        }

        //If the object we hit is the object we are stuck to, but the main colider didn't report a trigger then ignore the event, this is due to
        //some objects (bouncers) having only the simple collider enabled and the main collider disabled, as those objects currently dont have
        //a collidercontroller because they don't even report trigger events, they need to be set to trigger as well as simple and ignored
        //in this situation
        if (base.gameObject.transform.parent != null)
        {
            StickyPowerUp sticky = base.gameObject.transform.parent.GetComponentInChildren<StickyPowerUp>();

            if (sticky != null && sticky.IsStuck() && sticky.GetObjectStuckTo() == in_collider.gameObject)
            {
                return;
            }
        }

        HealthStorage otherHealthStorage = in_collider.gameObject.GetComponent<HealthStorage>();
        CollisionHealthAffector otherHealthAffector = in_collider.gameObject.GetComponent<CollisionHealthAffector>();
        HealthController otherHealthContorller = in_collider.gameObject.GetComponent<HealthController>();
        HealthAffectorInfo healthInfo = HealthAffectorInfo.CreateUnsimulatedCollisionInfo();

        // The lower-health side takes all of its remaining health as damage, which destroys it,
        // and the other side loses 1. When one side lacks any of the three health components, only
        // the side that has them takes the damage.
        if (CanTakeDamage(otherHealthStorage, otherHealthAffector, otherHealthContorller))
        {
            //If the other object can take damage, but has no health then we can't respond so don't
            if (m_healthStorage.GetHealth() > 0)
                m_healthContorller.RequestHealthDecrease(m_healthStorage.GetHealth(), healthInfo);

            if (CanDealDamage(otherHealthStorage, otherHealthAffector, otherHealthContorller))
            {
                otherHealthContorller.RequestHealthDecrease(1, healthInfo);
            }
        }
        else if (CanDealDamage(otherHealthStorage, otherHealthAffector, otherHealthContorller))
        {
            // This side has the higher or equal health, so the other object loses all of its
            // health.
            otherHealthContorller.RequestHealthDecrease(otherHealthStorage.GetHealth(), healthInfo);

            //Do double checks but only take damage if we can still deal damage too as if we can't then we are a bird or something
            if (m_healthStorage != null && m_healthAffector != null && m_healthContorller != null)
            {
                if (m_healthStorage.GetHealth() > 0)
                    m_healthContorller.RequestHealthDecrease(1, healthInfo);
            }
        }
    }

    /// <summary>
    /// Called to determine whether the gameobject is simulated or not, returns false if the object is still using kinematic rigid bodies to move
    /// </summary>
    public bool IsSimulated()
    {
        //If we are travelling
        if (m_aimlineTraveller != null && m_aimlineTraveller.IsTravelling())
        {
            return true;
        }
        //If our rigidbody isn't kinematic anymore
        else if (!m_parentRigidBody.isKinematic)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns if our healthController can deal damage to the object that this handler is in single player mode
    /// </summary>
    public bool CanDealDamage(HealthStorage in_colliderHealthStorage, CollisionHealthAffector in_colliderHealthAffector, HealthController in_colliderHealthContorller)
    {
        return in_colliderHealthStorage != null && in_colliderHealthAffector != null && in_colliderHealthContorller != null && in_colliderHealthStorage.GetHealth() > 0;
    }

    /// <summary>
    /// Returns if our healthController can take damage from the object that this handler is in single player mode
    /// </summary>
    public bool CanTakeDamage(HealthStorage in_colliderHealthStorage, CollisionHealthAffector in_colliderHealthAffector, HealthController in_colliderHealthContorller)
    {
        if (m_healthStorage == null || m_healthAffector == null || m_healthContorller == null)
        {
            return false;
        }

        // A missing component on the other object counts as able to damage us. On equal health
        // this returns false, so the other branch handles that case.
        return in_colliderHealthStorage == null || in_colliderHealthAffector == null || in_colliderHealthContorller == null || m_healthStorage.GetHealth() < in_colliderHealthStorage.GetHealth();
    }
}
