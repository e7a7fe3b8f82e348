/*
 * Terence's rage has two stages. While aiming, his collision damage rises and a warp drive effect
 * is requested. On launch he travels the aim line, leaving a cracked trail and a rubble animation
 * that plays only while he runs. m_warpDriveParameters holds the active request so that Clear can
 * release it once. m_raging limits the rubble logic in OnDeferredUpdate to the span between
 * StartRage and OnRageEnded. OnRoomStart caches the components and needs children named
 * CrackedTrail and Rubble.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class TerenceRageController : RageController
{
	/// <summary>
	/// Damage payload set while aiming, by StartRageAiming.
	/// </summary>
	private const int k_damageSent = 5;

	private const string k_crackedTrail = "CrackedTrail";

	private const string k_rubbleAnim = "Rubble";

	[Tooltip("The time the power will run for")]
	public float m_runLength = 3f;

	private WarpDrive m_warpDrive;

	private WarpDrive.InstanceParameters m_warpDriveParameters;

	private AimLineTraveller m_aimLineTraveller;

	private VelocityChangedEvent m_velocityChangedEvent;

	private Rigidbody m_rigidbody;

	private BirdController m_birdController;

	private CollisionDamagePayload m_collisionDamagePayload;

	private SpriteTrailEffect m_crackedTrail;

	private SpriteAnimator m_rubbleAnimation;

	private bool m_raging;

	protected sealed override void OnRoomStart()
	{
		m_warpDrive = GetComponentInChildren<WarpDrive>();
		m_aimLineTraveller = GetComponent<AimLineTraveller>();
		m_velocityChangedEvent = GetComponent<VelocityChangedEvent>();
		m_rigidbody = GetComponent<Rigidbody>();
		m_collisionDamagePayload = GetComponent<CollisionDamagePayload>();
		Transform crackedTrailNode = base.transform.Find("CrackedTrail");
		m_crackedTrail = crackedTrailNode.GetComponent<SpriteTrailEffect>();
		Transform rubbleNode = base.transform.Find("Rubble");
		m_rubbleAnimation = rubbleNode.GetComponent<SpriteAnimator>();
		// The rubble starts stopped, so it shows only once a rage begins.
		m_rubbleAnimation.Stop();
		m_birdController = base.transform.GetComponent<BirdController>();
	}

	public override void StartRage(AimLine in_aimLine)
	{
		m_raging = true;
		m_aimLineTraveller.SetAimLine(in_aimLine);
		m_aimLineTraveller.SetIgnoreAimLineInvalidation(m_birdController.ShouldIgnoreAimLineInvalidation());
		m_aimLineTraveller.StartTravelling();
		if (m_velocityChangedEvent != null)
		{
			m_velocityChangedEvent.NotifyVelocityChanged(in_aimLine.GetInitialVelocity());
		}
		AppSingleton<AudioSystem>.GetInstance().Play(m_launchRageSfxId, 0f, 0);
		AppSingleton<AudioSystem>.GetInstance().Play(m_genericlaunchRageSfxId, 0f, 0);
		// Clearing first keeps the new trail from joining a trail left by an earlier rage.
		m_crackedTrail.ClearTrail();
		m_crackedTrail.TurnOn(m_rigidbody);
		// The third argument is the maximum scale speed; float.MaxValue, its default, sets no cap.
		m_rubbleAnimation.Play(0f, 0f, float.MaxValue);
	}

	public override void InitDeferredResponse()
	{
		SetAffectedRules(DeferredResponse.AffectedBy.TIME, false);
		SetAffectedRules(DeferredResponse.AffectedBy.STICKY, true);
	}

	/// <summary>
	/// Keeps the rubble in step with the bird's state on each deferred update. It restarts when the
	/// bird is RUNNING but the animation isn't playing, and stops when the bird isn't running.
	/// </summary>
	protected sealed override void OnDeferredUpdate()
	{
		if (m_raging)
		{
			if (m_birdController.GetCurrentState() == BirdController.State.RUNNING)
			{
				if (!m_rubbleAnimation.IsPlaying)
				{
					m_rubbleAnimation.Play(0f, 0f, float.MaxValue);
				}
			}
			else if (m_rubbleAnimation.IsPlaying)
			{
				m_rubbleAnimation.Stop();
			}
		}
	}

	/// <summary>
	/// Nulling the parameters after deactivation means a second call does nothing, as does a call
	/// with no active request.
	/// </summary>
	public void Clear()
	{
		if (m_warpDrive != null && m_warpDriveParameters != null)
		{
			m_warpDrive.RequestDeactivation(m_warpDriveParameters);
			m_warpDriveParameters = null;
		}
	}

	public override void CancelRageAiming()
	{
		// Aiming was abandoned, so damage returns to its default and the warp drive request is
		// released.
		m_collisionDamagePayload.SetDefaultDamagePayload();
		Clear();
	}

	public override void StartRageAiming()
	{
		m_collisionDamagePayload.SetDamagePayload(k_damageSent);
		// The returned parameters are kept so that Clear can deactivate this request later.
		m_warpDriveParameters = m_warpDrive.RequestActivation(2, WarpDrive.WarpType.RAGEPOWER, LayerConstant.TERENCE_RAGE, m_runLength, 5);
	}

	public override void OnRageActivating()
	{
		AppSingleton<AudioSystem>.GetInstance().Play(m_launchRageBuildUpSfxId, 0f, 0);
		AppSingleton<AudioSystem>.GetInstance().Play(m_launchRageBuildUpVoiceId, 0f, 0);
	}

	public override void OnRageEnded()
	{
		// Puts damage back to its default, turns off the trail and the rubble, and ends the raging
		// span that OnDeferredUpdate checks.
		m_collisionDamagePayload.SetDefaultDamagePayload();
		m_crackedTrail.TurnOff();
		m_rubbleAnimation.Stop();
		m_raging = false;
	}
}
