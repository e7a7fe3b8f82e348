using UnityEngine;

public class BirdBounceMomentumController : RoomBehaviour, IAimLineTravellerCollision
{
	public InteractionRestricter m_interactionRestricter;

	private Vector3 m_velocity;
	private Rigidbody m_rigidBody;

	public Vector3 velocity
	{
		get { return m_velocity; }
		set { m_velocity = value; }
	}

	protected sealed override void OnRoomStart()
	{
		m_rigidBody = gameObject.GetComponent<Rigidbody>();
	}

	private bool ShouldIgnoreCollision(GameObject in_otherObject, bool in_forceIgnoreFasterOtherObject)
	{
		// A bird that isn't moving has nothing to bounce with.
		if( m_velocity == Vector3.zero )
		{
			return true;
		}

		if( !m_interactionRestricter.ShouldInteract(in_otherObject.tag) )
		{
			return true;
		}

		// When both birds carry this controller, only the faster one resolves the hit, so the pair
		// is handled once.
		if( !in_forceIgnoreFasterOtherObject )
		{
			BirdBounceMomentumController otherBirdBounceMomentumController = in_otherObject.GetComponent<BirdBounceMomentumController>();
			if( otherBirdBounceMomentumController != null )
			{
				// At equal speed neither side ignores, so both resolve the collision.
				if( otherBirdBounceMomentumController.velocity.sqrMagnitude > m_velocity.sqrMagnitude )
				{
					return true;
				}
			}
		}

		return false;
	}

	public void ResolveCollision(GameObject in_otherObject, Vector3 in_normal, bool in_forceIgnoreFasterOtherObject = false)
	{
        // Can we ignore this collision.
		if( ShouldIgnoreCollision(in_otherObject, in_forceIgnoreFasterOtherObject) )
		{
			return;
		}

        // Get the bounce direction from our actual velocity.
        Vector3 bounceDirection = Vector3.Reflect(m_velocity.normalized, in_normal).normalized;

        // Slow down to match the normal bounce scalar but heading in the new deflected direction.
        m_rigidBody.velocity = bounceDirection * m_velocity.magnitude;

        // See if we need to apply the equal reaction to our partner in crime.
		Rigidbody otherRigidBody = in_otherObject.GetComponent<Rigidbody>();
		if( otherRigidBody != null )
		{
			Vector3 otherBounceDirection;

            // The other body is at rest, so push it away along the opposite of the normal.
            if (otherRigidBody.velocity == Vector3.zero)
            {
                otherBounceDirection = -in_normal.normalized;
            }
            else
            {
                // If the otherRigid seems to be moving away then the chaser has already influenced the object.
                float angle = Vector3.Dot(-in_normal.normalized, otherRigidBody.velocity.normalized);
                if (angle > 0.0f)
                {
                    // The body is already moving away from the contact, so the chaser's velocity
                    // is added to its own instead of reflecting it.
                    otherBounceDirection = (otherRigidBody.velocity + m_velocity).normalized;
                }
                else
                {
                    // Otherwise reflect its own motion off the contact.
                    otherBounceDirection = Vector3.Reflect(otherRigidBody.velocity.normalized, -in_normal).normalized;
                }
            }

            // Assume the full velocity after the collision.
            otherRigidBody.velocity = otherBounceDirection * m_velocity.magnitude;
        }
	}

	public void OnAimLineTravellerCollision(
		AimLineTraveller in_travellerThatHitUs,
		SimpleCollisionData in_data
		)
	{
		Maybe<Vector3> normal = in_data.GetCollisionNormal();
		if( normal.HasValue() )
		{
			BirdBounceMomentumController travellerBirdBounceMomentumController = in_travellerThatHitUs.gameObject.GetComponent<BirdBounceMomentumController>();
			// The traveller's velocity is replaced with the rebound before resolving. Passing true
			// skips the faster-body check, so the traveller always reacts.
			travellerBirdBounceMomentumController.velocity = in_data.GetReboundVelocity();
			travellerBirdBounceMomentumController.ResolveCollision(gameObject, normal.GetValue(), true);
		}
	}

	protected sealed override void OnRoomUpdate()
	{
		// The sample is taken every update, so collision handling uses the speed from before
		// physics altered it on contact.
		m_velocity = m_rigidBody.velocity;
	}

	void OnCollisionEnter(Collision in_collision)
	{
		// Collisions in inactive rooms are dropped.
		if( !SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex) )
		{
			return;
		}

		// With no contacts a zero normal is passed.
		ResolveCollision(in_collision.gameObject, (in_collision.contacts.Length > 0 ? in_collision.contacts[0].normal : Vector3.zero));
	}
}
