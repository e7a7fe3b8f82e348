/*
 * Turns a bullet's StatusEffects into velocity changes on an object with a Rigidbody. Notify
 * applies the impact velocity and one slowdown at once. OnRoomUpdate then reapplies the slowdown
 * every frame while the effect's LifeTime stays positive, and raises VelocityChangedEvent whenever
 * the velocity changed.
 */
using UnityEngine;

public class BulletReaction : RoomBehaviour
{
	private BulletController.StatusEffects m_statusEffect;
	private Rigidbody m_rigidBody;
	private VelocityChangedEvent m_velChangedEvent;

	protected override sealed void OnRoomStart()
	{
		m_rigidBody = GetComponent<Rigidbody>();
		m_velChangedEvent = GetComponent<VelocityChangedEvent>();
	}
	public void Notify(BulletController.StatusEffects in_statusEffect)
	{
		ResolveCollision(in_statusEffect);
	}

	protected override sealed void OnRoomUpdate()
	{
		// Each frame's slowdown compounds. With slowdown 10 the velocity is scaled by 0.9 every
		// frame, so the total loss depends on how many frames fit in the lifetime.
		if(m_statusEffect != null)
		{
			if(m_statusEffect.LifeTime > 0)
			{
				m_statusEffect.LifeTime -= Time.getDeltaTime(Time.Channel.GAME);
				
				// Remains dirty until the lifetime is complete
				if(ApplyStatusEffects())
				{
					if(m_velChangedEvent != null)
					{
						m_velChangedEvent.NotifyVelocityChanged(m_rigidBody.velocity);
					}
				}
			}
		}
	}

	private void ResolveCollision(BulletController.StatusEffects in_statusEffect)
	{
		// A newer hit replaces the stored effect, which restarts the timed slowdown from that
		// bullet's LifeTime.
		m_statusEffect = in_statusEffect;

		bool dirty = false;
		if(m_rigidBody != null)
		{
			// Needs to deal with this immediately
			if(m_statusEffect.ImpactVelocity.sqrMagnitude > 0.0f)
			{
				AimLineTraveller traveller = GetComponent<AimLineTraveller>();
				// Copies the traveller's current velocity into the Rigidbody before interrupting
				// it, so the impact is added to the motion the object actually has rather than to
				// whatever the Rigidbody held.
				if(traveller != null && traveller.IsTravelling())
				{
					// Need to extract the velocity first
					m_rigidBody.velocity = traveller.GetCurrentTravellingVelocity(); 
					traveller.InterruptTravelling();
				}

				m_rigidBody.velocity += m_statusEffect.ImpactVelocity;
				dirty = true;
			}
		}

		// No lifetimes governing these applications, apply straight away
		dirty |= ApplyStatusEffects();

		if(dirty && m_velChangedEvent != null)
		{
			m_velChangedEvent.NotifyVelocityChanged(m_rigidBody.velocity);
		}
	}

	// Apply our slowdown etc
	// Return whether anything is applied
	private bool ApplyStatusEffects()
	{
		bool dirty = false;

		if(m_rigidBody != null)
		{
			if(m_rigidBody.velocity.magnitude > 0.0f)
			{
				Vector3 newVelocity = m_rigidBody.velocity;
				if(m_statusEffect.Slowdown > 0)
				{
					newVelocity = newVelocity * (1.0f - (m_statusEffect.Slowdown / 100.0f));
				}

				// A slowdown of 0 leaves the velocity unchanged, so no change is reported.
				if(newVelocity != m_rigidBody.velocity)
				{
					m_rigidBody.velocity = newVelocity;
					dirty = true;
				}
			}
		}

		return dirty;
	}
}
