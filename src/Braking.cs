/*
 * Slows a rigidbody on each room update while braking is allowed. The speed is scaled down by a
 * factor read from a curve, the direction is kept, and the new velocity is written back and
 * announced to velocity listeners.
 */
using UnityEngine;

[RequireComponent(typeof(SpeedData))]
[RequireComponent(typeof(VelocityChangedEvent))]
[RequireComponent(typeof(Rigidbody))]
public class Braking : RoomBehaviour
{
	private const float k_maxBrakingPower = 10.0f;

	[Tooltip("Graph of braking power (y) against speed (x)")]
	public AnimationCurve m_curve;

	private Rigidbody			m_rigidBody;
	private VelocityChangedEvent	m_velocityChangedEvent;
	private BirdController		m_birdController;
	private SpeedData			m_speedData;

	protected sealed override void OnRoomStart()
	{
		m_rigidBody = GetComponent<Rigidbody>();
		m_velocityChangedEvent = GetComponent<VelocityChangedEvent>();
		m_birdController = GetComponent<BirdController>();
		m_speedData = GetComponent<SpeedData>();
	}

	protected sealed override void OnRoomUpdate()
	{
		// Bodies without a BirdController always brake; bodies with one brake only while it
		// reports RUNNING.
		bool shouldBraking = false;

		if(m_birdController == null)
		{
			shouldBraking = true;
		}
		else if(m_birdController.GetGroundState() == BirdController.GroundState.RUNNING)
		{
			shouldBraking = true;
		}

		if (shouldBraking)
		{
			float speed = m_rigidBody.velocity.magnitude;
			Vector3 direction = m_rigidBody.velocity.normalized;

			speed = ApplyBrakeToSpeed(speed, Time.getDeltaTime(Time.Channel.GAME));

			Vector3 newVelocity = direction * speed;

			m_rigidBody.velocity = newVelocity;
			// Announcing after the write lets listeners such as a speed limiter react to the
			// braked velocity.
			m_velocityChangedEvent.NotifyVelocityChanged(newVelocity);
		}
	}

	public float ApplyBrakeToSpeed(float in_initialSpeed, float in_time)
	{
		float percentageTopSpeed = in_initialSpeed / m_speedData.GetMaxSpeed();
		if(percentageTopSpeed > 1.0f)
		{
			percentageTopSpeed = 1.0f;
		}
		else if(float.IsNaN(percentageTopSpeed) == true)
		{
			// A zero speed over a zero max speed yields NaN, which would otherwise be passed to
			// the curve lookup.
			percentageTopSpeed = 0.0f;
		}

		float scalar = m_curve.Evaluate(percentageTopSpeed);

		// For example, max speed 20 and speed 10 give 0.5. If the curve reads 0.2 there, a 0.02 s
		// step gives 10 * (1 - 0.2 * 10 * 0.02) = 9.6. A factor above 1 makes the result negative,
		// which the check below turns into 0.
		float result = in_initialSpeed * (1.0f - (scalar * k_maxBrakingPower * in_time));

		// if the speed is very low, we simply set the magnitude to zero to avoid floating point rubbish
		// these values are fairly arbitrary
		if(result < 0.25f)
		{
			result = 0.0f;
		}

		return result;
	}
}
