/*
 * Makes a physics object run away from a collider and then settle back to rest. A caller invokes
 * TryFlee, which only acts while IDLE and the restricter accepts the collider's tag. Flee then
 * either throttles the object into EXHAUSTED or moves it to WAITING and starts FleeAsync. After
 * the delay, FleeAsync fixes a direction and a deceleration and sets FLEEING, and OnDeferredUpdate
 * then sets the velocity each tick until EnterIdle restores IDLE. Health changes rescale the flee
 * speed through queued deferred actions, while collisions, stick interruptions, ice explosions and
 * the dying event cut a flee short or stop updates.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// -------------------------------------------------------------------------------------------------
// Spookable pretends to flee external object (collider), healthResponder helps to change the behaviour.
// -------------------------------------------------------------------------------------------------
[RequireComponent(typeof(SpeedData))]
[RequireComponent(typeof(Braking))]
[RequireComponent(typeof(Rigidbody))]
public class Spookable : DeferredResponse, IHealthResponder, IStickInterrupt, IIceExplosionResponder
{
	// Local types.
	public enum State
	{
		/// <summary>
		/// IDLE is the only state in which TryFlee accepts a request; WAITING covers the flee
		/// delay, FLEEING is driven by OnDeferredUpdate, and EXHAUSTED lasts until the invoked
		/// EnterIdle runs.
		/// </summary>
		IDLE,
		WAITING,
		FLEEING,
		EXHAUSTED,
	}

	// Constants.
	private const float k_fleeAngle = 45.0f;
	/// <summary>
	/// Three flees starting within this many seconds make the next request exhaust the object
	/// instead of fleeing.
	/// </summary>
	private const float k_timeFleeing = 5.0f;
	private const int k_maximumNumberFlee = 3;
	private const float k_exhaustedTime = 2.0f;
	private const float k_fleeSpeed = 10f;

	// Public members.
	[Tooltip("Delay before object Flees")]
	public float m_fleeDelay = 0.25f;
	[Tooltip("Scream before fleeing")]
	public string m_fleeingSound;
	[Tooltip("Distance to Flee")]
	public float m_fleeDistance = 5.0f;
	[Tooltip("Value multiplier to change Flee speed on health loss")]
	public float m_healthLossSpeedMultiplier = 1.0f;

	[Header("- Wait timers")]
	[Tooltip("Wait duration when it is hit by an object")]
	public float m_waitAfterHitDuration;

	// Private members.
	private Rigidbody m_rigidBody;
	private Braking m_braking;

	private BaseWalkerViewController m_viewController;

	private DestroyHealthResponder m_destroyHealthResponder;
	public InteractionRestricter m_interactionRestricter;

	/// <summary>
	/// Starts at the constant but is replaced in OnRoomStart by the SpeedData maximum speed.
	/// </summary>
	private float m_fleeSpeed = k_fleeSpeed;

	private Vector3 m_startPosition = Vector3.zero;
	private Vector3 m_direction = Vector3.zero;
	/// <summary>
	/// Holds the start times of recent flees, kept at three entries by Flee.
	/// </summary>
	private List<float> m_timeStamps = new List<float>(k_maximumNumberFlee);
	/// <summary>
	/// Negative deceleration computed in FleeAsync so that the speed reaches zero exactly at
	/// m_fleeDistance.
	/// </summary>
	private float m_acceleration;

	/// <summary>
	/// Holds either the pending FleeAsync or the scheduled EnterIdle, so that a collision can stop
	/// it; FleeAsync clears it when done.
	/// </summary>
	private IEnumerator m_coroutine;
	private State m_currentState;
	/// <summary>
	/// Cleared by the dying event and by ice explosions, and set back to true nowhere in this
	/// class, so fleeing stops for good.
	/// </summary>
	private bool m_shouldUpdate = true;

	//-----------------------------------------------------------------------------
	// Init.
	//-----------------------------------------------------------------------------
	protected sealed override void OnRoomStart()
	{
		m_rigidBody = GetComponent<Rigidbody>();
		m_braking = GetComponent<Braking>();
		m_viewController = GetComponentInChildren<BaseWalkerViewController>();
		m_fleeSpeed = GetComponent<SpeedData>().GetMaxSpeed();
		if(m_viewController != null)
		{
			m_viewController.SetIsFleer(true);
		}
		m_destroyHealthResponder = GetComponent<DestroyHealthResponder>();
		if (m_destroyHealthResponder != null)
		{
			// Paired with the unsubscription in OnDeferredDestroy.
			m_destroyHealthResponder.OnDelayedDestructionTriggeredEvent += OnDyingAnimationPlaying;
		}
	}

	//-----------------------------------------------------------------------------
	// InitDeferredResponse
	//-----------------------------------------------------------------------------
	public override void InitDeferredResponse()
	{
		SetAffectedRules(AffectedBy.TIME);
		SetAffectedRules(AffectedBy.STICKY);
	}

	//-----------------------------------------------------------------------------
	// OnDeferredDestroy.
	//-----------------------------------------------------------------------------
	protected sealed override void OnDeferredDestroy()
	{
		if (m_destroyHealthResponder != null)
		{
			m_destroyHealthResponder.OnDelayedDestructionTriggeredEvent -= OnDyingAnimationPlaying;
		}
	}

	//-----------------------------------------------------------------------------
	// OnHealthIncreased.
	//-----------------------------------------------------------------------------
	public void OnHealthIncreased(float in_healthPercentage)
	{
		m_deferredActions.Enqueue ( () => {
			// Only full health restores the speed, and it goes back to the constant rather than
			// the SpeedData value.
			if(in_healthPercentage >= 100.0f)
			{
				m_fleeSpeed = k_fleeSpeed;
			}
		});
	}

	//-----------------------------------------------------------------------------
	// OnHealthDecreased.
	//-----------------------------------------------------------------------------
	public void OnHealthDecreased(float in_healthPercentage, HealthAffectorInfo in_payload)
	{
		m_deferredActions.Enqueue ( () => {
			// Losses compound: at speed 10 with a multiplier of 0.8, two hits give 8 and then 6.4.
			m_fleeSpeed *= m_healthLossSpeedMultiplier;
		});
	}

	//-----------------------------------------------------------------------------
	// OnDyingAnimationPlaying.
	//-----------------------------------------------------------------------------
	private void OnDyingAnimationPlaying()
	{
		m_shouldUpdate = false;
		gameObject.layer = LayerUtils.LayerConstantToLayer(LayerConstant.GHOST);
	}

	//-----------------------------------------------------------------------------
    // TryFlee.
    //-----------------------------------------------------------------------------
    public bool TryFlee(Collider in_collider)
    {
        if (GetState() == State.IDLE && m_interactionRestricter.ShouldInteract(in_collider.tag))
        {
            Flee(in_collider);
            return true;
        }
		return false;
    }

	//-----------------------------------------------------------------------------
	// Flee.
	// Picks a direction away from the collider on the XZ plane, turned by a random angle,
	// and starts a flee that slows down until the flee distance is reached.
	//-----------------------------------------------------------------------------
	public void Flee( Collider in_collider )
	{
		if(m_shouldUpdate)
		{
			// Fourth request at t=3 after flees at 0, 1 and 2 gives [0,1,2,3], and 2-0 ≤ 5
			// exhausts the object. After flees at 0, 4 and 8, a request at 9 compares 8-0 > 5, so
			// it drops the oldest and flees with [4,8,9]. The newest time is never part of the
			// comparison.
			m_timeStamps.Add(Time.time);
			if(m_timeStamps.Count > k_maximumNumberFlee)
			{
				if(m_timeStamps[2] - m_timeStamps[0] <= k_timeFleeing)
				{
					m_timeStamps.Clear();
					m_currentState = State.EXHAUSTED;
					// EXHAUSTED blocks TryFlee until this delayed EnterIdle sets IDLE.
					Invoke("EnterIdle", k_exhaustedTime);
					return;
				}
				else
				{
					m_timeStamps.RemoveAt(0);
				}
			}
			// Braking would fight the flee velocity; EnterIdle turns it back on.
			m_braking.enabled = false;
			m_currentState = State.WAITING;
			m_coroutine = FleeAsync(in_collider);
			StartCoroutine(m_coroutine);
		}
	}

	//-----------------------------------------------------------------------------
	// EnterIdle.
	//-----------------------------------------------------------------------------
	private void EnterIdle()
	{
		if(m_viewController != null)
		{
			m_viewController.ShowIdlingAnimation();
		}
		// Zeroing both velocities stops any leftover flee or hit motion at the moment of resting.
		m_rigidBody.angularVelocity = Vector3.zero;
		m_rigidBody.velocity = Vector3.zero;
		m_currentState = State.IDLE;
		m_braking.enabled = true;
	}

	//-----------------------------------------------------------------------------
	// OnDeferredUpdate.
	//-----------------------------------------------------------------------------
	protected sealed override void OnDeferredUpdate()
	{
		if ( m_shouldUpdate && IsReadyForExecution() && m_currentState == State.FLEEING )
		{
			float distance = Vector3.Distance( m_startPosition, transform.position );
			// Speed after travelling 'distance' under that deceleration. With speed 10 and
			// distance 5, it is about 7.07 at 2.5 units and 0 at 5. A hit that lowers the speed
			// mid-flee can turn the root's argument negative before the flee distance; it is held
			// at zero, and the branch below enters idle once the speed is spent.
			float velocity = Mathf.Sqrt(Mathf.Max(0.0f, Mathf.Pow(m_fleeSpeed, 2) + 2 * m_acceleration * distance));
			if(distance >= m_fleeDistance || velocity <= 0.0f)
			{
				EnterIdle();
			}
			else
			{
				// m_direction has no vertical part, so this also sets the vertical velocity to
				// zero on every fleeing tick.
				m_rigidBody.velocity = m_direction * velocity;
			}
		}
	}

    //-----------------------------------------------------------------------------
    // OnCollisionEnter.
    //-----------------------------------------------------------------------------
    private void OnCollisionEnter( Collision in_collision )
    {
        // Objects in rooms other than the active one ignore collisions entirely.
        if(!RoomSystemManager.GetInstance().IsActiveRoom ( RoomIndex ) )
        {
            return;
        }

        // Don't pursue analysis if it is the ground.
        if(LayerUtils.IsLayerInMask(in_collision.collider.gameObject.layer, LayerMaskConstants.k_groundLayerMask))
        {
            return;
        }

        if(m_viewController != null)
        {
            m_viewController.ShowHitAnimation();
            // With a view controller, EnterIdle is scheduled twice, once here and once by the
            // coroutine below.
            Invoke("EnterIdle", m_waitAfterHitDuration);
        }
        if ( m_coroutine != null )
        {
            // Stopping a pending FleeAsync keeps it from setting FLEEING after the hit. A flee
            // already in FLEEING keeps being driven until the scheduled EnterIdle runs.
            StopCoroutine( m_coroutine );
        }
        m_coroutine = CoroutineUtils.Schedule( m_waitAfterHitDuration, EnterIdle );
        StartCoroutine(m_coroutine);
    }

	//-----------------------------------------------------------------------------
	// FleeAsync.
	//-----------------------------------------------------------------------------
	private IEnumerator FleeAsync(Collider in_collider)
	{
		// The state stays WAITING during this delay, so TryFlee refuses new requests.
		yield return new WaitForSeconds( m_fleeDelay );
		if(m_viewController != null)
		{
			m_viewController.ShowFleeingAnimation();
		}
		m_rigidBody.velocity = Vector3.zero;
		m_startPosition = transform.position;

		Vector3 myPosition = m_startPosition;
		// Flattening both positions keeps the direction horizontal; if they coincide on the XZ
		// plane, the normalized result is zero and the object does not move.
		myPosition.y = 0.0f;
		Vector3 collisionPosition = in_collider.transform.position;
		collisionPosition.y = 0.0f;
		Vector3 direction = (myPosition - collisionPosition).normalized;

		// Turns the escape direction up to 45 degrees either way about the vertical axis.
		float angle = Random.Range(-k_fleeAngle, k_fleeAngle);

		m_direction = (Quaternion.AngleAxis(angle, Vector3.up) * direction).normalized;

		// From v² = u² + 2as with v = 0 at the flee distance: speed 10 and distance 5 give an
		// acceleration of -10.
		m_acceleration = -(Mathf.Pow(m_fleeSpeed, 2) / (2 * m_fleeDistance));

		m_currentState = State.FLEEING;

		if(!string.IsNullOrEmpty(m_fleeingSound))
		{
			AudioSystem.GetInstance().Play(m_fleeingSound);
		}
		// Clearing the field stops a later collision from stopping a coroutine that has already
		// finished.
		m_coroutine = null;
	}

    //-----------------------------------------------------------------------------
    // GetState.
    //-----------------------------------------------------------------------------
    private State GetState()
    {
        return m_currentState;
    }

    //-----------------------------------------------------------------------------
    // OnIceExplosionResponse.
    //-----------------------------------------------------------------------------
    public bool OnIceExplosionResponse()
    {
        // Returns true after showing the hit animation and disabling all further flee updates.
        if (m_viewController != null)
        {
            m_viewController.ShowHitAnimation();
        }
        m_shouldUpdate = false;
        return true;
    }

    /// <summary>
    /// StopAllCoroutines cancels a pending FleeAsync or scheduled EnterIdle, but not an Invoke.
    /// Only a WAITING object is sent back to idle, so a FLEEING one keeps moving until the flee
    /// distance is reached.
    /// </summary>
    public void OnStuckInterruption(bool in_hasStuck)
    {
        if(in_hasStuck)
        {
			StopAllCoroutines ();
			if (m_currentState == State.WAITING)
			{
				EnterIdle();
			}
        }
    }
}
