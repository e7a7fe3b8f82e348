/*
 * Red's rage sends him along the aim line with a dust trail. While the rage is active, his
 * velocity is scaled after bounces off objects that carry a CollisionHealthAffector. StartRage
 * sets m_active and OnRageEnded clears it, so the boost applies only between those two calls.
 * OnRoomStart caches the components and needs a child named DustTrail.
 */
using UnityEngine;

[RequireComponent(typeof(AimLineTraveller))]
[RequireComponent(typeof(Rigidbody))]
public class RedRageController : RageController, IPostBouncerCollisionAffector
{
	private AimLineTraveller m_aimLineTraveller;

	private VelocityChangedEvent m_velocityChangedEvent;

	private SpriteTrailEffect m_trailEffect;

	private Rigidbody m_rigidBody;

	private BirdController m_birdController;

	private bool m_active;

	protected sealed override void OnRoomStart()
	{
		m_aimLineTraveller = GetComponent<AimLineTraveller>();
		m_rigidBody = GetComponent<Rigidbody>();
		m_velocityChangedEvent = GetComponent<VelocityChangedEvent>();
		m_birdController = GetComponent<BirdController>();
		m_trailEffect = base.transform.Find("DustTrail").GetComponent<SpriteTrailEffect>();
	}

	public override void InitDeferredResponse()
	{
		SetAffectedRules(DeferredResponse.AffectedBy.TIME, false);
		SetAffectedRules(DeferredResponse.AffectedBy.STICKY, true);
	}

	public override void StartRage(AimLine in_aimLine)
	{
		m_aimLineTraveller.SetAimLine(in_aimLine);
		m_aimLineTraveller.SetIgnoreAimLineInvalidation(m_birdController.ShouldIgnoreAimLineInvalidation());
		m_aimLineTraveller.StartTravelling();
		m_trailEffect.TurnOn(m_rigidBody);
		// VelocityChangedEvent is optional, so listeners hear of the launch velocity only when
		// that component is present.
		if (m_velocityChangedEvent != null)
		{
			m_velocityChangedEvent.NotifyVelocityChanged(in_aimLine.GetInitialVelocity());
		}
		AppSingleton<AudioSystem>.GetInstance().Play(m_launchRageSfxId, 0f, 0);
		AppSingleton<AudioSystem>.GetInstance().Play(m_genericlaunchRageSfxId, 0f, 0);
		m_active = true;
	}

	public override void OnRageActivating()
	{
		AppSingleton<AudioSystem>.GetInstance().Play(m_launchRageBuildUpSfxId, 0f, 0);
		AppSingleton<AudioSystem>.GetInstance().Play(m_launchRageBuildUpVoiceId, 0f, 0);
	}

	public override void OnRageEnded()
	{
		m_trailEffect.TurnOff();
		m_active = false;
	}

	public Vector3 ApplyPostBouncerCollisionEffect(Vector3 in_velocity, SimpleCollisionData in_collision)
	{
		// Hitting an object without a CollisionHealthAffector leaves the velocity unchanged. With
		// one, an active rage multiplies it by the power level. Example: velocity (3, 0, 0) at
		// power level 2 becomes (6, 0, 0).
		return (!(in_collision.GetObject().GetComponent<CollisionHealthAffector>() != null)) ? in_velocity : (m_active ? (in_velocity * m_birdController.GetPowerLevel()) : in_velocity);
	}

	public Vector3 ApplyPostBouncerAimlineCollisionEffect(Vector3 in_velocity, SimpleCollisionData in_collision)
	{
		// Applies the same rule as the bouncer collision, here to the aim line's bounce.
		return (!(in_collision.GetObject().GetComponent<CollisionHealthAffector>() != null)) ? in_velocity : (m_active ? (in_velocity * m_birdController.GetPowerLevel()) : in_velocity);
	}

	public Vector3 ApplyPostBouncerAimlineTravellerCollisionEffect(Vector3 in_velocity, SimpleCollisionData in_collision)
	{
		// Travel along the aim line gets no boost; the velocity passes through as given.
		return in_velocity;
	}
}
