/*
 * Drives a shielded toy whose yaw depends on its State. TIMED sweeps back and forth in fixed
 * segments; REACT faces the closest detected bird, or sweeps when none is seen; LOOKAT faces the
 * launcher's current launchable; BLOCK holds still. Outside LOOKAT the bird detector switches the
 * toy between braced and relaxed animations, and it relaxes only after no bird has been seen for a
 * short delay. Brace and relax animation lengths lengthen the pause before the next sweep segment.
 * Health changes fire hit or destruction animations, an ice explosion freezes the toy, and stick
 * interruptions switch it to BLOCK and back.
 */
using System;
using UnityEngine;
using AnimationDurationUtils = AnimationDuration.Beagle.AnimationDurationUtils;

public class ShieldedToy : RoomBehaviour, IStickInterrupt, IIceExplosionResponder
{
	private const string k_detectorName = "Detector";
	private const string k_meshName = "Mesh";
	private const string k_shieldName = "Shield";
	private const string k_hitTriggerName = "ToHit";
	private const string k_upTriggerName = "ToBraced";
	private const string k_downTriggerName = "ToRelaxed";
	private const string k_destroyedTriggerName = "ToDestroyed";
	private const string k_shuffleTriggerName = "ToShuffle";
	private const string k_idleTriggerName = "ToIdle";
	/// <summary>
	/// Degrees of remaining turn above which LookAtPoint plays the shuffle animation.
	/// </summary>
	private const float k_shuffleAngleThreshold = 1;
	/// <summary>
	/// Seconds with no bird seen before the toy relaxes.
	/// </summary>
	private const float k_shieldDropDelay = 0.1f;
	public enum State
	{
		TIMED,
		REACT,
		LOOKAT,
		BLOCK
	}

	[Header("Behaviour")]
	[Tooltip("Defines the behaviour of the toy and how it interacts with birds")]
	public State m_currentState = State.LOOKAT;

	[Header("Bird Look-at")]
	[Tooltip("The speed at which the toy will rotate to face a bird")]
	public float m_lookAtSpeed = 50;
	[Tooltip("Dictates whether - when in React mode - the toy will return to its initial direction after losing sight of a tracked bird")]
	public bool m_returnToStartOnLost = true;

	[Header("Rotation")]
	[Tooltip("The total angle in degrees which the toy will rotate through - 360 will allow it completely free rotation")]
	[Range(0,360)]
	public float m_totalAngleRotation = 90;
	[Tooltip("The number of segments on each side of the starting position - doubled to give total segments")]
	public int m_segmentsPerSide = 3;
	[Tooltip("The speed at which the toy will rotate between points")]
	public float m_timedRotationSpeed = 30;
	[Tooltip("The time for which the toy will wait at each point before rotating through the next segment")]
	public float m_timeDelayBetweenRotations = 3;

	[Header("Direction Change")]
	[Tooltip("The minimum time after which the toy can change rotation direction - randomised between this and maximum below")]
	public float m_minTimeChangeDirection = 5;
	[Tooltip("The maximum time after which the toy can change rotation direction - randomised between this and minimum above")]
	public float m_maxTimeChangeDirection = 10;
	[Tooltip("Whether the toy should change direction after a random amount of time, between min and max specified below")]
	public bool m_shouldRandomlyChangeDirection;

	[Header("Animation")]
	[Tooltip("The name of the animation for moving to the braced state. Used for timing.")]
	public string m_relaxToBraceAnimName;
	[Tooltip("The name of the animation for moving to the relaxed state. Used for timing.")]
	public string m_braceToRelaxAnimName;
	[Tooltip("The name of the animation for destruction during braced state. Used for timing.")]
	public string m_braceDestructionAnimName;
	[Tooltip("The name of the animation for destruction during relaxed state. Used for timing.")]
	public string m_relaxDestructionAnimName;

	// Private variables
	private BirdDetector	m_detector;

	private Animator		m_animator;
	private HealthStorage	m_healthStorage;
	private DestroyHealthResponder m_destroyHealthResponder;
	private Shield			m_shield;

	/// <summary>
	/// Limits and angles are yaw offsets in degrees from m_startRotation.y, not absolute yaw.
	/// </summary>
	private float m_minAngle;
	private float m_maxAngle;
	private float m_segmentSize;
	private float m_currentAngle;
	private float m_targetAngle;
	/// <summary>
	/// The pause before the next sweep segment. The brace and relax animations can also raise it to
	/// their length.
	/// </summary>
	private float m_delayTimer;
	private float m_shieldDropDelayTimer;
	/// <summary>
	/// Counts down once to the next allowed random direction flip. At zero it stays there until
	/// AssignNewTarget or DecideNewBehaviour picks a new time.
	/// </summary>
	private float m_directionTimer;

	private bool m_changeDirectionOnNextSegment;
	private bool m_trackingBird;
	private Vector3 m_startRotation;
	private Vector3 m_activeBirdPos;
	/// <summary>
	/// Starts as BLOCK, so a release with no earlier stick leaves the toy in BLOCK.
	/// </summary>
	private State m_prevState = State.BLOCK;
	private int m_direction = 1;
	private bool m_isFrozen;
	private bool m_isShuffling;

	// Init
	protected sealed override void OnRoomStart()
	{
		m_detector = GameObjectUtils.FindComponentFromChildObject<BirdDetector>(this.gameObject, k_detectorName).GetValue();
		m_animator = GetComponentInChildren<Animator>();
		m_shield = GameObjectUtils.FindComponentFromChildObject<Shield>(this.gameObject, k_shieldName).GetValue();
		m_destroyHealthResponder = GetComponent<DestroyHealthResponder>();
		m_healthStorage = GetComponent<HealthStorage>();

		RecalculateLimits();
		// With the defaults of 90 degrees and 3 segments per side, each segment is 15 degrees and
		// the limits are -45 to 45 around the start.
		m_segmentSize = m_totalAngleRotation / (m_segmentsPerSide * 2);
		m_startRotation = transform.eulerAngles;
		m_activeBirdPos = Vector3.zero;
		// Reseeds the global UnityEngine.Random from the clock, which affects every other user of
		// it. The cast keeps only the low 32 bits of the tick count.
		UnityEngine.Random.seed = (int) DateTime.UtcNow.Ticks;
		m_directionTimer = UnityEngine.Random.Range(m_minTimeChangeDirection, m_maxTimeChangeDirection);

		// LOOKAT toys are braced from the start, and the detector never relaxes them because the
		// spotted and lost checks below skip LOOKAT.
		if(m_currentState == State.LOOKAT)
		{
			ActivateBracedOrRelaxedAnimation(true);
			m_trackingBird = true;
		}

		m_shield.OnShieldHit += OnShieldHit;
		m_healthStorage.OnHealthChanged += HandleOnHealthChanged;
	}

	protected sealed override void OnRoomUpdate()
	{
		// A frozen toy skips timers, detection and rotation entirely, and nothing in this class
		// clears the flag.
		if(m_isFrozen)
		{
			return;
		}
		UpdateTimers();

		Maybe<GameObject> closestBird = m_detector.GetClosestBird();
		if (m_currentState != State.LOOKAT)
		{
			if (closestBird.HasValue())
			{
				if(!m_trackingBird)
				{
					OnBirdSpotted();
					// The drop delay is set only here, when a bird is spotted while none is being
					// tracked.
					m_shieldDropDelayTimer = k_shieldDropDelay;
				}
			}
			else if(m_trackingBird)
			{
				m_shieldDropDelayTimer -= Time.getDeltaTime(Time.Channel.GAME);
				if(m_shieldDropDelayTimer <= 0)
				{
					OnBirdLost();
				}
			}
		}
		switch(m_currentState)
		{
		case State.TIMED:
			FollowRotationPath();
			break;
		case State.LOOKAT:
			Maybe<GameObject> currentLaunchable = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable();
			if (currentLaunchable.HasValue())
			{
				// With no launchable the last position is kept, so the toy keeps facing it. Before
				// any launchable has been seen it faces the world origin.
				m_activeBirdPos = currentLaunchable.GetValue().transform.position;
			}
			LookAtPoint(m_activeBirdPos, m_lookAtSpeed);
			break;
		case State.REACT:
			if (closestBird.HasValue())
			{
				LookAtPoint(closestBird.GetValue().transform.position, m_lookAtSpeed);
			}
			else
			{
				// With no bird in view, REACT falls back to the sweep that DecideNewBehaviour set
				// up when the bird was lost.
				FollowRotationPath();
			}
			break;
		case State.BLOCK:
			// no-op
			break;
		}
	}

	private void HandleOnHealthChanged(float in_healthPercentage)
	{
		if(in_healthPercentage <= 0)
		{
			m_isShuffling = false;
			m_animator.SetTrigger(k_destroyedTriggerName);
			// The destroy delay matches the destruction animation for the current pose: braced
			// while tracking a bird, relaxed otherwise.
			m_destroyHealthResponder.SetDestructionDelay(AnimationDurationUtils.GetDurationByName(m_trackingBird ? m_braceDestructionAnimName : m_relaxDestructionAnimName));
		}
		else
		{
			m_isShuffling = false;
			m_animator.SetTrigger(k_hitTriggerName);
		}
	}

	private void ActivateBracedOrRelaxedAnimation(bool in_braced)
	{
		if(in_braced)
		{
			m_animator.SetTrigger(k_upTriggerName);
			if(!m_isShuffling)
			{
				// Max keeps any longer pause already pending. While the toy is shuffling, the
				// pause is not extended.
				m_delayTimer = Mathf.Max(m_delayTimer, AnimationDurationUtils.GetDurationByName(m_relaxToBraceAnimName));
			}
		}
		else
		{
			m_animator.SetTrigger(k_downTriggerName);
			if(!m_isShuffling)
			{
				m_delayTimer = Mathf.Max(m_delayTimer, AnimationDurationUtils.GetDurationByName(m_braceToRelaxAnimName));
			}
		}
	}

	private void ActivateOrDeactivateShufflingAnimation(bool in_shuffle)
	{
		if(in_shuffle)
		{
			if(!m_isShuffling)
			{
				m_animator.SetTrigger(k_shuffleTriggerName);
				m_isShuffling = true;
			}
		}
		else
		{
			if(m_isShuffling)
			{
				m_animator.SetTrigger(k_idleTriggerName);
				m_isShuffling = false;
			}
		}
	}

	private void FollowRotationPath()
	{
		// While the pause runs, the toy stands still and returns to idle. HasHitTarget is still
		// checked but stays false right after a new target has been assigned.
		if(m_delayTimer <= 0)
		{
			ActivateOrDeactivateShufflingAnimation(true);
			RotateAtConstantSpeed();
		}
		else
		{
			ActivateOrDeactivateShufflingAnimation(false);
		}
		
		if (HasHitTarget())
		{
			AssignNewTarget();
		}
	}

	// Set the next target area to head towards
	private void AssignNewTarget()
	{
		// Worked sweep with 15-degree segments and limits of ±45: the targets go 15, 30, 45. From
		// 45 the next would be 60, past the limit, so the direction flips and the target becomes
		// 30. A boundary flip takes precedence and leaves any pending random flip for a later
		// segment. When the total rotation is 360 the limits are ignored.
		m_delayTimer = m_timeDelayBetweenRotations;
		float newTarget = m_targetAngle + (m_segmentSize * m_direction);
		if((newTarget < m_minAngle || newTarget > m_maxAngle) && m_totalAngleRotation != 360f)
		{
			m_direction *= -1;
		}
		else if(m_changeDirectionOnNextSegment)
		{
			m_direction *= -1;
			m_directionTimer = UnityEngine.Random.Range(m_minTimeChangeDirection, m_maxTimeChangeDirection);
			m_changeDirectionOnNextSegment = false;
		}
		m_targetAngle += m_segmentSize * m_direction;
	}

	// Update all our internal timers
	private void UpdateTimers()
	{
		if(m_directionTimer > 0)
		{
			m_directionTimer -= Time.getDeltaTime(Time.Channel.GAME);
			if(m_directionTimer <= 0)
			{
				// Sets the flag only if random flips are enabled, and the flip itself waits for
				// the next segment boundary.
				m_changeDirectionOnNextSegment = m_shouldRandomlyChangeDirection;
			}
		}

		if(m_delayTimer > 0)
		{
			m_delayTimer -= Time.getDeltaTime(Time.Channel.GAME);
		}
	}

	private void DecideNewBehaviour()
	{
		// Re-derives the angle from the transform, because LookAtPoint rotated it without updating
		// m_currentAngle. The value is wrapped to [-180, 180] relative to the start yaw.
		m_currentAngle = Mathf.DeltaAngle(m_startRotation.y, transform.eulerAngles.y);
		m_directionTimer = UnityEngine.Random.Range(m_minTimeChangeDirection, m_maxTimeChangeDirection);
		m_changeDirectionOnNextSegment = false;
		// OnBirdLost raised the pause to the relax animation length just before this call. This
		// reset replaces that pause, and the first branch below then sets it to the normal delay
		// between rotations.
		m_delayTimer = 0;

		// In this branch the sweep range is recentred on the current angle, and sweeping resumes
		// one segment further on. In the else branch the toy heads back to offset 0: at 20 degrees
		// the direction becomes -1 and the target 0.
		if(m_maxAngle == 360.0f || !m_returnToStartOnLost)
		{
			RecalculateLimits();
			m_targetAngle = m_currentAngle;

			m_direction = 1;
			AssignNewTarget();
		}
		else
		{
			m_targetAngle = 0;
			if (m_currentAngle > 0)
			{
				m_direction = -1;
			}
			else
			{
				m_direction = 1;
			}
		}
	}

	private void RecalculateLimits()
	{
		// The limits are centred on the current angle, so they follow any re-derived value of
		// m_currentAngle.
		float halfRotationAngle = m_totalAngleRotation * 0.5f;
		m_minAngle = m_currentAngle - halfRotationAngle;
		m_maxAngle = m_currentAngle + halfRotationAngle;
	}

	// This function is called when the bird detector detects any bird
	private void OnBirdSpotted()
	{
		ActivateBracedOrRelaxedAnimation(true);
		m_trackingBird = true;
	}

	// This function is called upon bird detector detecting that it has lost all birds
	private void OnBirdLost()
	{
		ActivateBracedOrRelaxedAnimation(false);
		m_trackingBird = false;
		if (m_currentState == State.REACT)
		{
			DecideNewBehaviour();
		}
	}

	private void OnShieldHit(GameObject in_hitObject)
	{
		// Only objects tagged Bird trigger the deflect reaction, and the post-deflect sound
		// follows half a second later.
		if(in_hitObject.tag == "Bird")
		{
			m_animator.SetTrigger(k_hitTriggerName);
			AppSingleton<AudioSystem>.GetInstance().Play("ShieldedDeflect");
			AppSingleton<AudioSystem>.GetInstance().PlayDelayed("ShieldedPostDeflect", 0.5f);
		}
	}

	private void LookAtPoint(Vector3 in_point, float in_speed)
	{
		Vector3 currentPos = transform.position;
		// Weight out y coordinates so we only rotate on the height plane
		currentPos.y = 0;
		in_point.y = 0;

		Quaternion targetRotation = Quaternion.LookRotation(in_point - currentPos);
		// The toy shuffles while it is more than one degree off target. RotateTowards turns at
		// most in_speed degrees per second, so at 50 a 90-degree turn takes 1.8 seconds.
		ActivateOrDeactivateShufflingAnimation(Quaternion.Angle(targetRotation, transform.rotation) > k_shuffleAngleThreshold);
		transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, in_speed * Time.getDeltaTime(Time.Channel.GAME));
	}

	private void RotateAtConstantSpeed()
	{
		// m_direction is +1 or -1. The angle is left unwrapped here so HasHitTarget can compare it
		// directly with the target.
		m_currentAngle += (m_timedRotationSpeed * Time.getDeltaTime(Time.Channel.GAME)) * m_direction;

		// Converts the offset to absolute yaw: a start yaw of 350 plus an offset of 20 gives 10.
		// Pitch and roll are set to 0.
		float newAngle = Mathf.Repeat(m_currentAngle + m_startRotation.y, 360.0f);
		transform.eulerAngles = new Vector3(0, newAngle, 0);
	}

	private bool HasHitTarget()
	{
		// Reaching or passing the target counts as a hit, so overshooting within one frame still
		// ends the segment.
		if (m_direction == 1)
		{
			if ((m_targetAngle - m_currentAngle) <= 0)
			{
				return true;
			}
		}
		else
		{
			if ((m_targetAngle - m_currentAngle) >= 0)
			{
				return true;
			}
		}
		return false;
	}

	protected sealed override void OnObjectDestroy()
	{
		// These fields are null if OnRoomStart never ran, and the checks skip unsubscribing in
		// that case.
		if(m_shield != null)
		{
			m_shield.OnShieldHit -= OnShieldHit;
		}
		if(m_healthStorage != null)
		{
			m_healthStorage.OnHealthChanged -= HandleOnHealthChanged;
		}
	}

	public bool OnIceExplosionResponse()
	{
		m_isFrozen = true;
		if(m_animator != null)
		{
			// A speed of 0 holds the animator on its current pose.
			m_animator.speed = 0;
		}
		return true;
	}

	public void OnStuckInterruption(bool in_hasStuck)
	{
		if(in_hasStuck)
		{
			// If a second stick arrives while already BLOCK, the stored state is kept so release
			// restores the state from before blocking.
			if(m_currentState != State.BLOCK)
			{
				m_prevState = m_currentState;
			}
			m_currentState = State.BLOCK;
		}
		else
		{
			m_currentState = m_prevState;
			// Returning to LOOKAT re-braces the toy, because the detector never braces a LOOKAT
			// toy.
			if(m_currentState == State.LOOKAT && !m_trackingBird)
			{
				ActivateBracedOrRelaxedAnimation(true);
				m_trackingBird = true;
			}
		}
	}
}
