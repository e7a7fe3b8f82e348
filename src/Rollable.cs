using UnityEngine;
/// <summary>
/// Spins a child rigidbody to match its parent body's travel: each update, the parent's linear
/// velocity is divided by the capsule radius to give an angular velocity. It also sets the parent's
/// speed cap through its SpeedLimiter and reacts to entering a hole.
/// </summary>
public class Rollable : RoomBehaviour
{
	[Range(0, 100)]
	public float m_maxSpeed = 30;

	private Rigidbody m_parentRigidBody;
	private Rigidbody m_rigidBody;
	private Vector3 m_angularVelocity = Vector3.zero;
	private float m_radius;
	private SpeedLimiter m_speedLimiter;

	public delegate void ExitHoleDelegate();

	public event ExitHoleDelegate OnExitHole = delegate () { };

	protected sealed override void OnRoomStart()
	{
		// The object needs a parent with a Rigidbody, plus a CapsuleCollider and a SpeedLimiter on
		// itself or above it, or these lookups fail.
		m_parentRigidBody = transform.parent.GetComponent<Rigidbody>();
		m_rigidBody = GetComponent<Rigidbody>();
		m_radius = GetComponentInParent<CapsuleCollider>().radius;
		m_speedLimiter = GetComponentInParent<SpeedLimiter>();

		m_speedLimiter.SetMaxSpeed(m_maxSpeed);
	}

	protected sealed override void OnObjectDestroy()
	{
		OnExitHole();
	}

	public void EnterHole()
	{
		TransformingRollable transformer = GetComponentInParent<TransformingRollable>();
		if (transformer != null)
		{
			transformer.BecomeBouncer();
		}

		var timeOut = GetComponentInParent<TimedHealthAffector>();
		if(timeOut != null)
		{
			timeOut.enabled = true;
		}
	}

	private float LinearToAngularSpeed(float in_linear)
	{
		return in_linear / m_radius;
	}

	protected sealed override void OnRoomUpdate()
	{
		if(m_parentRigidBody.velocity.sqrMagnitude > 0)
		{
			// For example, radius 0.5 and a parent velocity x of 3 give a z angular velocity of -6
			// rad/s, which rolls the body along +x.
			m_angularVelocity.x = LinearToAngularSpeed(m_parentRigidBody.velocity.z);
			m_angularVelocity.y = LinearToAngularSpeed(m_parentRigidBody.velocity.y);
			m_angularVelocity.z = -LinearToAngularSpeed(m_parentRigidBody.velocity.x);
			m_rigidBody.angularVelocity = m_angularVelocity;
		}
		else
		{
			m_rigidBody.angularVelocity = Vector3.zero;
		}
	}
}
