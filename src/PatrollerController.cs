/*
 * Moves the object along a Curvy spline each room update, driven by a small state machine that
 * alternates walking with timed waits. While walking, UpdateFSM first takes at most one queued
 * command (wait, idle or reverse) and only moves on frames with no command. Commands come from
 * control points the patroller passes near, from obstacle checks ahead on the spline, from a
 * reversal at a spline end, and from hits by collisions, aim line travellers or ice explosions.
 * Wait states end once Time.time passes m_waitTimer, which ChangeState derives from
 * m_requestedWaitTimer, so that field must be set before entering a wait state. Setup waits until
 * the spline reports it is initialised.
 */
using Curvy;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AnimationDurationUtils = AnimationDuration.Beagle.AnimationDurationUtils;

/// <summary>
/// The object this script is attached to will walk along a 3D spline (it'll keep rotating to face the spline points)
/// It can also have multiple different commands in control points to make it wait in a certain position or transform the spline into something else.
/// </summary>

public class PatrollerController : RoomBehaviour, IAimLineTravellerCollision, IStickInterrupt, IIceExplosionResponder
{
	/// <summary>
	/// WAIT_FOR_ANIMATION and IDLE run the same code in UpdateFSM; entering IDLE also plays the
	/// idling animation. NONE is held only until OnRoomStart's first ChangeState.
	/// </summary>
	private enum State
	{
		NONE = -1,
		WALK,
		WAIT_FOR_ANIMATION,
		IDLE,
		STOP,
	}

	/// <summary>
	/// The integer values are passed to MoveBy as the travel sign and multiplied by
	/// k_predictionSphereDistance, so they must stay -1 and 1.
	/// </summary>
	public enum Direction
	{
		ANTI_CLOCKWISE = -1,
		CLOCKWISE = 1,
	}

	/// <summary>
	/// UPDATE_FACE_DIRECTION adds a 180 degree turn when walking anti-clockwise;
	/// UPDATE_DONT_FACE_DIRECTION keeps the raw spline orientation either way.
	/// </summary>
	public enum RotationPolicy
	{
		DONT_UPDATE,
		UPDATE_FACE_DIRECTION,
		UPDATE_DONT_FACE_DIRECTION
	}

	public enum Command
	{
		WAIT_FOR_ANIMATION,
		IDLE,
		CHANGE_DIRECTION,
	}	

	/// <summary>
	/// m_value is a wait in seconds for WAIT_FOR_ANIMATION and IDLE; CHANGE_DIRECTION ignores it.
	/// </summary>
	[Serializable]
	public class CommandData
	{
		public Command m_command;
		public float   m_value;
		public CommandData(Command in_command, float in_value)
		{
			m_command = in_command;
			m_value = in_value;
		}
	}

	private const String                    k_predictionSphereName                               = "DebugForecastSphere";
	private const float                     k_predictionSphereRadius                             = 0.6f;
	/// <summary>
	/// How far along the spline, in the current direction, the obstacle sphere is centred.
	/// </summary>
	private const float                     k_predictionSphereDistance                           = 1f;
	/// <summary>
	/// Distance along the spline within which a control point counts as reached and its commands
	/// are queued.
	/// </summary>
	private const float                     k_closeControlPointThreshold                         = 0.2f;
												          
	[Header("- Spline"					  )]		    
	[Tooltip("The spline the patroller has to follow")]   
	public CurvySpline                      m_spline                                             = null;
	[Tooltip("Starting position of the patroller on the spline")]
	[Range(0f, 1f)]							    
	public float                            m_initialPosition                                    = 0;
	[Tooltip("The way how the patroller follows the spline")]
	public CurvyClamping 					m_clamping;

	[Header("- Wait timers"				  )]		    
	[Tooltip("The timer duration for the starting delay")]
	public float                            m_waitOnStartDuration                                = 0;
	/// <summary>
	/// OnRoomStart raises this to at least the turn animation length; it is also the turn tween
	/// duration and the pause before an obstacle, not just at PingPong ends.
	/// </summary>
	[Tooltip("Wait duration when it reaches a terminal point (PINGPONG only)")]
	public float                            m_waitOnTerminalPoint                                = 0;
	/// <summary>
	/// OnRoomStart raises this to at least the hit animation length.
	/// </summary>
	[Tooltip("Wait duration when it is hit by an object")]
	public float                            m_waitAfterHitDuration								 = 0;

	[Header("- Testing"					  )]		    
	[Tooltip("Check it if you want to show the prediction sphere")]
	public bool                             m_showPredictionSphere								 = false;

	bool                                    m_initialized                                        = false;
	State                                   m_currentState                                       = State.NONE;
	State                                   m_prevState                                       	 = State.NONE;
	bool                                    m_shouldUpdate                                       = true;
	float                                   m_normLinearPosition;
	/// <summary>
	/// Absolute Time.time at which the current wait state ends.
	/// </summary>
	float                                   m_waitTimer                                          = float.MinValue;
	/// <summary>
	/// Duration used by the next ChangeState into a wait state; read only when that state is
	/// entered.
	/// </summary>
	float                                   m_requestedWaitTimer                                 = float.MinValue;
	GameObject                              m_predictionSphere                                   = null;
	/// <summary>
	/// FIFO of pending commands; ProcessCommand takes one per WALK frame, and that frame does not
	/// move the patroller.
	/// </summary>
	Queue<CommandData>	                    m_commandsList                                       = new Queue<CommandData>();

    [Tooltip("Name of TurnRight180 Animation")]
    public string m_turnRight180Name;
    [Tooltip("Name of HitFront Animation")]
    public string m_hitFrontName;

    PatrollerControlPoint[]                 m_controlPoints                                      = null;
	BaseWalkerViewController				m_viewController                                     = null;
	/// <summary>
	/// Control points currently within range; stops their commands being queued every frame while
	/// the patroller lingers, and dropping them once out of range lets them fire on the next pass.
	/// </summary>
	HashSet<PatrollerControlPoint>		    m_closeControlPoints                                 = new HashSet<PatrollerControlPoint>();
	DestroyHealthResponder                  m_destroyHealthResponder                             = null;

	#region Walk behaviour
	[Header("- \"Walk\" behaviour"		  )]		    
	[Range(0f, 50f)]							    
	[Tooltip("The speed of the patroller")]   
	public float                            m_speed                                              = 1f;
	[Tooltip("The starting direction of the patroller")]
	public Direction                        m_direction                                          = Direction.CLOCKWISE;
	[Tooltip("The policy to use to update the rotation of the controlled object")]
	public RotationPolicy                   m_rotationUpdatePolicy                               = RotationPolicy.UPDATE_FACE_DIRECTION;
	[Tooltip("Whether the controller should check for obstacles along the path")]
	public bool 							m_obstaclesCheck                                     = true;
	#endregion

	protected sealed override void OnRoomAwake()
	{
		m_viewController = GetComponentInChildren<BaseWalkerViewController>();
		// Overrides the inspector value, so the debug sphere child is always deactivated here.
		m_showPredictionSphere = false;
		Maybe<GameObject> predictionSphereMaybe = GameObjectUtils.FindChildByName(gameObject, k_predictionSphereName);
		if (predictionSphereMaybe.HasValue())
		{
			m_predictionSphere = predictionSphereMaybe.GetValue();
			m_predictionSphere.SetActive(m_obstaclesCheck && m_showPredictionSphere);
		}
	}

	/// <summary>
	/// The first walk begins only after m_waitOnStartDuration, because the start is a
	/// WAIT_FOR_ANIMATION state using that duration.
	/// </summary>
	protected sealed override void OnRoomStart()
	{
		m_requestedWaitTimer = m_waitOnStartDuration;
		ChangeState(State.WAIT_FOR_ANIMATION);
        // For example, a 1.2 s turn animation and an m_waitOnTerminalPoint of 0.5 give a 1.2 s
        // wait, so walking does not resume mid-turn.
        if (!string.IsNullOrEmpty(m_turnRight180Name))
        {
            m_waitOnTerminalPoint = Mathf.Max(m_waitOnTerminalPoint, AnimationDurationUtils.GetDurationByName(m_turnRight180Name));
        }
        if (!string.IsNullOrEmpty(m_hitFrontName))
        {
            m_waitAfterHitDuration = Mathf.Max(m_waitAfterHitDuration, AnimationDurationUtils.GetDurationByName(m_hitFrontName));
        }
        m_destroyHealthResponder = GetComponent<DestroyHealthResponder>();
        if(m_destroyHealthResponder != null)
        {
            m_destroyHealthResponder.OnDelayedDestructionTriggeredEvent += OnDyingAnimationPlaying;
        }

	}

    /// <summary>
    /// m_shouldUpdate is never set back to true in this class, so the dying patroller stays still.
    /// </summary>
    private void OnDyingAnimationPlaying()
    {
        m_shouldUpdate = false;
        gameObject.layer = (int)LayerConstant.UNAIMABLE;
    }

	/// <summary>
	/// Initialise is retried every frame until the spline is ready; the FSM runs only after that.
	/// </summary>
	protected sealed override void OnRoomUpdate()
	{
		if(m_shouldUpdate)
		{
			if (!m_initialized)
				Initialise();

			if (m_initialized)
				UpdateFSM();
		}
	}

	private void UpdateFSM()
	{
		switch (m_currentState)
		{
			case State.WAIT_FOR_ANIMATION:
			case State.IDLE:
				// ---------------------------------------------------------------------------------------------------------
				if (Time.time > m_waitTimer)
				{
					// An obstacle already ahead when a wait ends queues a reversal, which the
					// first WALK frame performs instead of moving.
					if (CheckForObstacles())
					{
						EnqueueCommand(Command.CHANGE_DIRECTION);
					}
						
					ChangeState(State.WALK);
				}
				break;

			// ---------------------------------------------------------------------------------------------------------
			case State.WALK:
				if (!ProcessCommand())
				{
					var prevDirection = m_direction;
					UpdatePosition();
					// MoveBy can flip the direction value it is given; when it does, the
					// about-turn replaces this frame's rotation and obstacle check.
					if(prevDirection != m_direction)
					{
						ShowAboutTurnAnimationAndWait();
					}
					else
					{
						UpdateRotation();
						// An obstacle first causes a pause; when that wait ends, the check in the
						// wait branch finds the same obstacle and queues the reversal.
						if (CheckForObstacles())
						{
							EnqueueCommand(Command.IDLE, m_waitOnTerminalPoint);
						}
					}
						
					// Runs after the move so control points reached this frame queue their
					// commands for the next frame.
					FindCloseControlPoints();
				}
				break;

			case State.STOP:
				break;
		};
	}

	/// <summary>
	/// With a view, the animation, the yaw tween and the wait all last m_waitOnTerminalPoint;
	/// without one the patroller just idles for that time.
	/// </summary>
	private void ShowAboutTurnAnimationAndWait()
	{
		if(m_viewController != null)
		{
			m_viewController.ShowAboutTurnAnimation();
			// For example, a yaw of 90 gives (90 + 179) % 360 = 269.
			float endRotation = (transform.localRotation.eulerAngles.y + 179f) % 360f;
			LerpRotationTo(endRotation);
			EnqueueCommand(Command.WAIT_FOR_ANIMATION, m_waitOnTerminalPoint);
		}
		else
		{
			EnqueueCommand(Command.IDLE, m_waitOnTerminalPoint);
		}		
	}

	private void LerpRotationTo(float in_endValue)
	{
        transform.DOLocalRotate(new Vector3(0f, in_endValue, 0f), m_waitOnTerminalPoint);
    }

	/// <summary>
	/// The queued wait is taken only on a WALK frame, so a hit during a wait takes effect after
	/// that wait ends.
	/// </summary>
	private void ShowHitAnimationAndWait()
	{
		if (m_viewController != null)
		{
			m_viewController.ShowHitAnimation();
			EnqueueCommand(Command.WAIT_FOR_ANIMATION, m_waitAfterHitDuration);
		}
		else
		{
			EnqueueCommand(Command.IDLE, m_waitAfterHitDuration);
		}
	}

	/// <summary>
	/// Records the state being left so OnStuckInterruption can return to it; re-entering a wait
	/// state recomputes m_waitTimer from Time.time, restarting the full wait.
	/// </summary>
	private void ChangeState(State in_nextState)
	{
		switch (in_nextState)
		{
			case State.WAIT_FOR_ANIMATION:
				m_waitTimer = Time.time + m_requestedWaitTimer;
				break;

                case State.IDLE:
				if (m_viewController != null)
					m_viewController.ShowIdlingAnimation();
				m_waitTimer = Time.time + m_requestedWaitTimer;
				break;

			case State.WALK:
				if (m_viewController != null)
					m_viewController.ShowWalkingAnimation();
				break;

			case State.STOP:
				if (m_viewController != null)
					m_viewController.ShowIdlingAnimation();

				break;
		};
		m_prevState = m_currentState;
		m_currentState = in_nextState;
	}

	/// <summary>
	/// Returns true whenever a command was dequeued. CHANGE_DIRECTION queues a further wait through
	/// ShowAboutTurnAnimationAndWait, which the next WALK frame takes.
	/// </summary>
	private bool ProcessCommand()
	{
		bool commandProcessed = false;

		if (m_commandsList.Count > 0)
		{
			CommandData commandToProcess = m_commandsList.Dequeue();
			switch (commandToProcess.m_command)
			{
				case Command.WAIT_FOR_ANIMATION:
					m_requestedWaitTimer = commandToProcess.m_value;
					ChangeState(State.WAIT_FOR_ANIMATION);
					break;

				case Command.IDLE:
					m_requestedWaitTimer = commandToProcess.m_value;
					ChangeState(State.IDLE);
					break;

				case Command.CHANGE_DIRECTION:
					ChangeDirection();
					break;
			}
			commandProcessed = true;
		}
		return commandProcessed;
	}

	/// <summary>
	/// float.MinValue marks commands that carry no duration.
	/// </summary>
	private void EnqueueCommand(Command in_command, float in_value = float.MinValue)
	{
		m_commandsList.Enqueue(new CommandData(in_command, in_value));
	}

	/// <summary>
	/// Compares arc lengths rather than TF values, so the threshold is a distance along the spline.
	/// For example, patroller at 10.10 and control point at 10.25 differ by 0.15, under 0.2, so its
	/// commands queue once.
	/// </summary>
	private void FindCloseControlPoints()
	{
		for(int i = 0; i < m_controlPoints.Length; ++i)
		{
			PatrollerControlPoint currentControlPoint = m_controlPoints[i];
			float currentDistanceFromTheOrigin   = m_spline.TFToDistance(m_normLinearPosition);
			float controlPointDistanceFromTheOrigin   = m_spline.TFToDistance(currentControlPoint.m_DistanceFromSplineOrigin);

			if(Mathf.Abs(controlPointDistanceFromTheOrigin - currentDistanceFromTheOrigin) < k_closeControlPointThreshold)
			{
				if (!m_closeControlPoints.Contains(currentControlPoint))
				{
					for(int commandIdx = 0; commandIdx < currentControlPoint.m_commands.Length; ++commandIdx)
					{
						EnqueueCommand(currentControlPoint.m_commands[commandIdx].m_command, currentControlPoint.m_commands[commandIdx].m_value);
					}
					m_closeControlPoints.Add(currentControlPoint);
				}
			}
			else
			{
				m_closeControlPoints.Remove(currentControlPoint);
			}
		}
	}

	/// <summary>
	/// m_initialPosition is a TF value from 0 to 1; control points are taken from the spline
	/// object's children.
	/// </summary>
	private void Initialise()
	{
		if (m_spline.IsInitialized)
		{
			//Finding control points in the spline
			m_controlPoints                  = m_spline.gameObject.GetComponentsInChildren<PatrollerControlPoint>();

			//Setting initial position
			gameObject.transform.position    = m_spline.Interpolate(m_initialPosition);
			m_normLinearPosition			 = m_initialPosition;

			m_initialized                    = true;
		}
	}

	/// <summary>
	/// Aim line travellers are skipped here because OnAimLineTravellerCollision handles them.
	/// </summary>
	private void OnCollisionEnter(Collision in_collision)
	{
		if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
		{
			return;
		}

		if(!AimLineTraveller.IsGameObjectAimLineTravelling(in_collision.gameObject))
		{
			ShowHitAnimationAndWait();
		}
	}

	public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
	{
		ShowHitAnimationAndWait();
	}

	private void UpdatePosition()
	{
		int directionValue = (int)m_direction;
		// The frame time is capped at 0.06666667 s, so at m_speed 3 one long frame moves at most
		// 0.2 along the spline.
		gameObject.transform.position = m_spline.MoveBy(ref m_normLinearPosition, ref directionValue, m_speed * Mathf.Min(Time.getDeltaTime(Time.Channel.GAME), 0.06666667f), m_clamping);
		m_direction = (Direction)directionValue;
	}

	private void UpdateRotation()
	{
		// ONLY WORKS FOR RIGHT HANDED SPLINES!!!
		if (m_rotationUpdatePolicy != RotationPolicy.DONT_UPDATE)
		{
			gameObject.transform.localRotation = m_spline.GetOrientationFast(m_normLinearPosition);
			if (m_rotationUpdatePolicy == RotationPolicy.UPDATE_FACE_DIRECTION && m_direction == Direction.ANTI_CLOCKWISE)
			{
				// Turning about the object's own up axis makes it face backwards along the spline
				// when walking anti-clockwise.
				gameObject.transform.localRotation = Quaternion.AngleAxis(180f, gameObject.transform.up) * gameObject.transform.localRotation;
			}
		}
	}

	/// <summary>
	/// Tests a sphere k_predictionSphereDistance ahead in the current direction, kept inside the
	/// spline for Clamp and PingPong or wrapped for Loop, and reports colliders other than this
	/// object.
	/// </summary>
	private bool CheckForObstacles()
	{
		if (!m_obstaclesCheck)
		{
			return false;
		}

		float checkDistance = m_spline.TFToDistance(m_normLinearPosition) + ((int)m_direction * k_predictionSphereDistance);
		switch(m_clamping)
		{
			case CurvyClamping.Clamp:
			case CurvyClamping.PingPong:
//--------------------------------------Clamping the prediction sphere---------------------------------
				if (checkDistance - k_predictionSphereRadius <= 0f)
				{
					// Sets checkDistance to the radius; for example -0.7 becomes 0.6, so the
					// sphere just touches the spline start.
					checkDistance -= checkDistance - k_predictionSphereRadius;
				}
				else if(checkDistance + k_predictionSphereRadius >= m_spline.Length)
				{
					// Sets checkDistance to Length minus the radius; on a spline of length 10, 9.8
					// becomes 9.4.
					checkDistance -= checkDistance + k_predictionSphereRadius - m_spline.Length;
				}
//-----------------------------------------------------------------------------------------------------
				break;
			case CurvyClamping.Loop:
//------------------------------------Looping the prediction sphere------------------------------------
				if (checkDistance < 0f)
				{
					// For example, -0.5 on a spline of length 20 wraps to 19.5.
					checkDistance = m_spline.Length + checkDistance;
				}
				else if (checkDistance > m_spline.Length)
				{
					checkDistance -= m_spline.Length;
				}
//-----------------------------------------------------------------------------------------------------
				break;
		};
		Vector3 checkPosition = m_spline.Interpolate(m_spline.DistanceToTF(checkDistance));
		// Lifting by the radius puts the sphere's lowest point at the spline height.
		checkPosition.y += k_predictionSphereRadius;
		
		if (m_predictionSphere != null && m_predictionSphere.activeSelf)
		{
			m_predictionSphere.transform.localScale = Vector3.one * k_predictionSphereRadius *  2F;
			m_predictionSphere.transform.position = checkPosition;
		}

		Collider[] checkedColliders = PhysicsUtils.CollidersInSphere(gameObject.layer, checkPosition, k_predictionSphereRadius, true, LayerConstant.GROUND, LayerConstant.SLOPE);
		// Only colliders on this exact object are excluded, not those on its children.
		return checkedColliders.Any(collider => collider.gameObject != gameObject);
	}

	/// <summary>
	/// Reverses the sign without moving; the turn animation and its wait follow through the queue.
	/// </summary>
	private void ChangeDirection()
	{
		int direction = (int)m_direction;
		direction *= -1;
		m_direction = (Direction)direction;
		ShowAboutTurnAnimationAndWait();
	}

	/// <summary>
	/// Updates stop for good, so the hit wait queued here is never taken.
	/// </summary>
	public bool OnIceExplosionResponse()
	{
		m_shouldUpdate = false;
		ShowHitAnimationAndWait();
		return true;
	}

	/// <summary>
	/// Returning from STOP re-enters the saved state and restarts any wait from its full duration.
	/// Two true calls in a row record STOP as the previous state, so the later false call stays in
	/// STOP.
	/// </summary>
	public void OnStuckInterruption(bool in_hasStuck)
	{
		if (in_hasStuck)
		{
			ChangeState(State.STOP);
		}
		else
		{
			ChangeState(m_prevState);
		}
	}

	protected sealed override void OnObjectDestroy()
	{
		if (m_destroyHealthResponder != null)
		{
			m_destroyHealthResponder.OnDelayedDestructionTriggeredEvent -= OnDyingAnimationPlaying;
		}
	}
}
