/*
 * Cycles a pop-up obstacle through timed phases each room update: a start delay, a wait for clear
 * space, rising, staying up, lowering and staying down, then back to waiting for clear space.
 * ChangeState sets the deadline, collider, animator speed, sound and event for each phase, and
 * OnRoomUpdate advances once Time.time passes that deadline. Animator speed is scaled so each
 * animation fills its configured phase time. Ice explosions freeze it permanently, and stick
 * interruptions pause and resume it.
 */
using UnityEngine;
using AnimationDurationUtils = AnimationDuration.Beagle.AnimationDurationUtils;

/// <summary>
/// This object goes through 4 different stages of being active/inactive. 
/// Only the first Idle state that takes into account the starting timer can be interrupted and change to the next stage. The rest are uninterruptible.
/// Idle -> Activation -> Active -> Deactivating -> Idle
/// </summary>

[RequireComponent(typeof(AimLineInvalidator))]
[RequireComponent(typeof(Collider))]
public class PopUpTimedController : RoomBehaviour, IStickInterrupt, IIceExplosionResponder
{
	/// <summary>
	/// WAIT_ACTIVATION has no timer. PAUSED is not handled in OnRoomUpdate, so nothing advances
	/// until it is resumed.
	/// </summary>
	private enum State
	{
		// The idea of this state is to be able to chose a different starting time from the rest of this obstacle. This is why it is complically structured like this.
		NONE = -1,
		WARMUP,
		WAIT_ACTIVATION,
		ACTIVATION,
		ACTIVE,
		DEACTIVATION,
		INACTIVE,
		PAUSED,
	}

	public delegate void ChangeStateDelegate();
	/// <summary>
	/// Starting each event with an empty delegate lets ChangeState invoke them with no null check.
	/// </summary>
	public event ChangeStateDelegate OnActivation	= delegate { };
	public event ChangeStateDelegate OnActivated	= delegate { };
	public event ChangeStateDelegate OnDeactivation = delegate { };
	public event ChangeStateDelegate OnDeactivated  = delegate { };

	private const string k_activatingAnimTrigger     = "ToGoingUp";
	private const string k_deactivatingAnimTrigger   = "ToGoingDown";

	[Tooltip("Time duration for activation state")]
	public float m_activationTime            = 2f;
	[Tooltip("Time duration for active state")]
	public float m_activeTime                = 2f;
	[Tooltip("Time duration for deactivation state")]
	public float m_deactivationTime          = 2f;
	[Tooltip("Time duration for inactive state")]
	public float m_inactiveTime              = 2f;
	[Tooltip("Time delay for first activation")]
	public float m_startDelayTime            = 2f;

	[Header(" - Sounds")]
	[Tooltip("The name of the sound to play while popping up - can be empty")]
	public string m_poppingUpSound;
	[Tooltip("The name of the sound to play while going down - can be empty")]
	public string m_poppingDownSound;
	[Tooltip("The name of the sound to play while visible and idle - can be empty")]
	public string m_activeUpSound;


	State m_currentState = State.NONE;
	State m_prevState    = State.NONE;
	/// <summary>
	/// Absolute Time.time deadline of the current timed phase.
	/// </summary>
	float m_stateLifetimeTimer           = float.MinValue;
	Collider m_collider;
	AimLineInvalidator m_animLineInvalidator;
	bool               m_isFrozen               = false;
	/// <summary>
	/// Clip lengths looked up by name in OnRoomStart, used to scale animator speed.
	/// </summary>
	float              m_activatingAnimDuration = 0f;
	float              m_deactivatingAnimDuration = 0f;
	Animator              m_animator                    = null;

	[Header(" - Animation")]
	[Tooltip("The name of the const in AnimationDuration.cs that holds the duration of the activating anim")]
	public string m_activatingAnimDurationName;
	[Tooltip("The name of the const in AnimationDuration.cs that holds the duration of the deactivating anim")]
	public string m_deactivatingAnimDurationName;

	protected sealed override void OnRoomStart()
	{
		m_collider           = GetComponent<Collider>();
		m_animLineInvalidator = GetComponent<AimLineInvalidator>();
		m_animator = GetComponentInChildren<Animator>();

		// The collider starts disabled; the durations looked up below are first needed in
		// ACTIVATION, which cannot be reached in this frame.
		ChangeState(State.WARMUP);

		m_activatingAnimDuration = AnimationDurationUtils.GetDurationByName(m_activatingAnimDurationName);
		m_deactivatingAnimDuration = AnimationDurationUtils.GetDurationByName(m_deactivatingAnimDurationName);
    }

    protected sealed override void OnRoomUpdate()
    {
		if (!m_isFrozen)
		{
			// Time.time is a 32b float which will start to lose resulution after an hour of run time. If a popup misbehaves after an hour, that is probably why
			float currentTime = Time.time;

			switch (m_currentState)
			{
				case State.WARMUP:
				case State.INACTIVE:
					if (currentTime > m_stateLifetimeTimer)
					{
						ChangeState(State.WAIT_ACTIVATION);
					}
					break;

				case State.ACTIVE:
					if (currentTime > m_stateLifetimeTimer)
					{
						ChangeState(State.DEACTIVATION);
					}
					break;

				case State.WAIT_ACTIVATION:
					// Waits, possibly for many frames, while PhysicsUtils reports colliders in a
					// sphere of radius extents.x at the collider's bounds centre.
					var bounds = ColliderUtils.GetBounds(m_collider);
					if (!PhysicsUtils.SphereContainsColliders(gameObject.layer, bounds.center, bounds.extents.x, true, LayerConstant.GROUND, LayerConstant.SLOPE))
					{
						ChangeState(State.ACTIVATION);
					}
					break;

				case State.ACTIVATION:
					if (currentTime > m_stateLifetimeTimer)
					{
						ChangeState(State.ACTIVE);
					}
					break;

				case State.DEACTIVATION:
					if (currentTime > m_stateLifetimeTimer)
					{
						ChangeState(State.INACTIVE);
					}
					break;
			};
		}
    }

	private void ChangeState(State in_newState)
	{
		switch (in_newState)
		{
			case State.WARMUP:
				m_stateLifetimeTimer = Time.time + m_startDelayTime;
				m_collider.enabled = false;
				m_animator.speed = 1f;
				break;

			case State.ACTIVATION:
				OnActivation();
				m_collider.enabled = true;
				m_animLineInvalidator.Invalidate();
				m_animator.SetTrigger(k_activatingAnimTrigger);
				// For example, a 1 s clip over a 2 s m_activationTime plays at speed 0.5, ending
				// as the phase does.
				m_animator.speed = m_activatingAnimDuration / m_activationTime;
				m_stateLifetimeTimer = Time.time + m_activationTime;
				if (!string.IsNullOrEmpty(m_poppingUpSound))
				{
					AppSingleton<AudioSystem>.GetInstance().Play(m_poppingUpSound);
				}
				break;

			case State.ACTIVE:
				m_stateLifetimeTimer = Time.time + m_activeTime;
				m_animator.speed = 1f;
				if (!string.IsNullOrEmpty(m_activeUpSound))
				{
					AppSingleton<AudioSystem>.GetInstance().Play(m_activeUpSound);
				}
				OnActivated();
				break;

			case State.DEACTIVATION:
				OnDeactivation();
				m_animator.SetTrigger(k_deactivatingAnimTrigger);
				m_animator.speed = m_deactivatingAnimDuration / m_deactivationTime;
				m_stateLifetimeTimer = Time.time + m_deactivationTime;
				if (!string.IsNullOrEmpty(m_poppingDownSound))
				{
					AppSingleton<AudioSystem>.GetInstance().Play(m_poppingDownSound);
				}
				break;

			case State.INACTIVE:
				m_stateLifetimeTimer = Time.time + m_inactiveTime;
				m_collider.enabled = false;
				m_animLineInvalidator.Invalidate();
				m_animator.speed = 1f;
				OnDeactivated();
				break;
			// PAUSED only freezes the animator; the deadline and collider are left as they were.
			case State.PAUSED:
				m_animator.speed = 0f;
				break;
		};
		// Saved so OnStuckInterruption can resume the phase that was interrupted.
		m_prevState = m_currentState;
		m_currentState = in_newState;
	}

	/// <summary>
	/// Nothing in this class clears m_isFrozen, and the collider keeps whatever enabled state it
	/// had.
	/// </summary>
	public bool OnIceExplosionResponse()
	{
		m_isFrozen = true;

		if (m_animator != null)
		{
			m_animator.speed = 0f;
		}

		return true;
	}

	/// <summary>
	/// The guard keeps m_prevState on the last real phase when pause is requested twice. Resuming
	/// re-enters that phase through ChangeState, so its timer restarts in full and its trigger,
	/// sound and event fire again.
	/// </summary>
	public void OnStuckInterruption(bool in_hasStuck)
	{
		if (in_hasStuck)
		{
			if (m_currentState != State.PAUSED)
			{
				ChangeState(State.PAUSED);
			}
		}
		else
		{
			ChangeState(m_prevState);
		}
	}
}
