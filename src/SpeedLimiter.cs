using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(VelocityChangedEvent))]
public class SpeedLimiter : RoomBehaviour
{
	private	float			m_maxSpeed;
	private	float			m_maxSpeedSqrd;
	private VelocityChangedEvent	m_velocityChangedEvent;
	private Rigidbody			m_rigidBody;
	private bool				m_ignoreVelocityChanged = false;

	protected sealed override void OnRoomStart()
	{
		m_velocityChangedEvent = GetComponent<VelocityChangedEvent>();
		m_rigidBody = GetComponent<Rigidbody>();
		m_velocityChangedEvent.OnVelocityChanged += OnVelocityChanged;	
	}

	private void OnVelocityChanged(Vector3 in_velocity)
	{
		if(m_ignoreVelocityChanged == true)
		{
			return;
		}

		if(in_velocity.sqrMagnitude > m_maxSpeedSqrd)
		{
			// Uses the body's current direction at the cap speed, not the direction of the
			// reported velocity.
			Vector3 limitedVelocity = m_rigidBody.velocity.normalized * m_maxSpeed;

			// applying new velocity to rigid body to complete limiting, this will also trigger the OnVelocityChanged event so we ignore it
			m_rigidBody.velocity = limitedVelocity;

			// making sure others who rely on this event get informed
			m_ignoreVelocityChanged = true;
			m_velocityChangedEvent.NotifyVelocityChanged(limitedVelocity);
			m_ignoreVelocityChanged = false;
		}
	}

	/// <summary>
	/// The square is cached so the check can skip a square root; until this is called the limit is
	/// 0.
	/// </summary>
	public void SetMaxSpeed(float in_speed)
	{
		m_maxSpeed = in_speed;
		m_maxSpeedSqrd = m_maxSpeed * m_maxSpeed;
	}

	public float GetCurrentMaxSpeed()
	{
		return( m_maxSpeed );
	}
}
