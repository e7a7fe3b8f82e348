/*
 * Drives a wandering creature as a small state machine: each update it moves forward, rotates, or
 * counts down a wait or stun. When the decision interval elapses, it randomly picks moving or
 * turning, may toggle between walk and run speed, and may pause. Three child trigger pods report
 * leaving the roaming zones or hitting an obstacle, and late update turns those flags into a turn
 * whose angle range depends on which pods fired. Collisions stun it, while ice explosions, stick
 * interruptions and the death event make it immobile.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoamerController : RoomBehaviour, IStickInterrupt, IIceExplosionResponder
{
    [Tooltip("The minimum time that the roamer should wait when making a decision")]
    [Range(0f, 10f)]
    public float m_minWaitTime;
    [Tooltip("The maximum time that the roamer should wait when making a decision")]
    [Range(0f, 10f)]
    public float m_maxWaitTime = 1.0f;
    [Tooltip("The percentage chance that the roamer should change speed when making a decision")]
    [Range(0f, 100f)]
    public float m_speedChangeChancePercentage;
    [Tooltip("The percentage chance that the roamer should wait when making a decision")]
    [Range(0f, 100f)]
    public float m_waitChancePercentage = 1.0f;
    [Tooltip("The roamers' walking speed")]
    [Range(0f, 10f)]
    public float m_walkSpeed = 1.0f;
    [Tooltip("The roamers' running speed")]
    [Range(0f, 10f)]
    public float m_runSpeed = 1.0f;
    [Tooltip("The minimum time between decisions")]
    [Range(0f, 20f)]
    public float m_minNewDecisionTimer = 5.0f;
    [Tooltip("The maximum time between decisions")]
    [Range(0f, 20f)]
    public float m_maxNewDecisionTimer = 10.0f;
    [Tooltip("The zones that the roamer should stay in. To join zones together they must overlap")]
    public List<Collider> m_inclusiveRoamingZones = new List<Collider>();
    [Tooltip("The speed that the roamer should turn at")]
    [Range(0f, 1000f)]
    public float m_rotateSpeed = 1.0f;
    [Tooltip("The maximum angle the roamer should turn to the right")]
    [Range(0f, 180f)]
    public float m_maxSideTurnAngle = 135.0f;
    [Tooltip("The minimum angle the roamer should turn to the right")]
    [Range(0f, 180f)]
    public float m_minSideTurnAngle = 45.0f;
    [Tooltip("The maximum angle the roamer should turn to the reverse direction")]
    [Range(0f, 360f)]
    public float m_maxReverseTurnAngle = 270.0f;
    [Tooltip("The minimum angle the roamer should turn to the reverse direction")]
    [Range(0f, 360f)]
    public float m_minReverseTurnAngle = 90.0f;
    [Tooltip("The minimum angle the roamer should turn to when it hits an obstacle")]
    [Range(0f, 360f)]
    public float m_minCentreHitTurnAngle = 90.0f;
    [Tooltip("The maximum angle the roamer should turn to when it hits an obstacle")]
    [Range(0f, 360f)]
    public float m_maxCentreHitTurnAngle = 270.0f;
    [Tooltip("The minimum angle the roamer should turn to when it makes the decision to turn")]
    [Range(0f, 360f)]
    public float m_minRandomTurnAngle = 0.0f;
    [Tooltip("The maximum angle the roamer should turn to when it makes the decision to turn")]
    [Range(0f, 360f)]
    public float m_maxRandomTurnAngle = 360.0f;
    [Tooltip("The time that the roamer is to be stunned for when hit")]
    [Range(0f, 20f)]
    public float m_stunTime = 1.0f;
    const string REL_PATH_LEFT_TRIGGER_POD = "LeftTrigger";
    const string REL_PATH_RIGHT_TRIGGER_POD = "RightTrigger";
    const string REL_PATH_CENTRE_TRIGGER_POD = "CentreTrigger";

    /// <summary>
    /// UpdateState picks from these two with equal chance; waiting comes only from the separate
    /// wait roll.
    /// </summary>
    RoamerState[] m_randomStateChoices = {
        RoamerState.MOVING,
        RoamerState.ROTATING
    };

    /// <summary>
    /// Seconds the current state lasts before UpdateState decides again. It is set by
    /// SetNewTimeToDecision, or by ChangeState for waiting and stunned.
    /// </summary>
    float m_timeToNextDecision = 0.0f;
    /// <summary>
    /// Advanced every frame in every state, including rotating and immobile, and reset when a
    /// decision or a turn completes.
    /// </summary>
    float m_timeSinceLastDecision = 0.0f;
    float m_moveSpeed = 0.0f;
    /// <summary>
    /// Set through the public pod methods and cleared only when Rotate finishes a turn in a clear
    /// position.
    /// </summary>
    bool m_leftPodExited = false;
    bool m_rightPodExited = false;
    bool m_centrePodHit = false;
    /// <summary>
    /// Remaining degrees to turn, kept as a positive size after PickNewDirection; the sign lives in
    /// m_turnDirection (1 or -1).
    /// </summary>
    float m_turnAngle = 0.0f;
    int m_turnDirection = 0;

    SidePodTrigger m_leftSidePod = null;
    SidePodTrigger m_rightSidePod = null;
    CentrePodTrigger m_centrePod = null;

    
    BaseWalkerViewController m_viewController = null;
    DestroyHealthResponder m_destroyHealthResponder = null;

    RoamerState m_roamerState = RoamerState.WAITING;

    protected sealed override void OnRoomAwake()
    {
        m_moveSpeed = m_walkSpeed;
        m_viewController = GetComponentInChildren<BaseWalkerViewController>();

        // The three pods must be direct children with these names, or FindChild returns null and
        // these lines throw.
        m_leftSidePod = transform.FindChild(REL_PATH_LEFT_TRIGGER_POD).GetComponent<SidePodTrigger>();
        // The left pod gets RIGHT; SidePodTrigger maps a RIGHT pod to LeftSidePodExit and a LEFT
        // pod to RightSidePodExit.
        m_leftSidePod.SetTurnDirection(SidePodTrigger.Direction.RIGHT);

        m_rightSidePod = transform.FindChild(REL_PATH_RIGHT_TRIGGER_POD).GetComponent<SidePodTrigger>();
        m_rightSidePod.SetTurnDirection(SidePodTrigger.Direction.LEFT);

        m_centrePod = transform.FindChild(REL_PATH_CENTRE_TRIGGER_POD).GetComponent<CentrePodTrigger>();

        if (m_inclusiveRoamingZones != null)
        {
            for (int i = 0; i < m_inclusiveRoamingZones.Count; ++i)
            {
                // Zones are forced to be triggers so the pods receive OnTriggerEnter and
                // OnTriggerExit from them; null entries are skipped.
                if (m_inclusiveRoamingZones[i] != null && !m_inclusiveRoamingZones[i].isTrigger)
                {
                    m_inclusiveRoamingZones[i].isTrigger = true;
                    LogUtils.WarningLog("Roamer Zone " + m_inclusiveRoamingZones[i].name + " is not set to a trigger");
                }
            }
        }

        m_destroyHealthResponder = GetComponent<DestroyHealthResponder>();
        if(m_destroyHealthResponder != null)
        {
            // Unsubscribed again in OnObjectDestroy.
            m_destroyHealthResponder.OnDelayedDestructionTriggeredEvent += OnDyingAnimationPlaying;
        }
    }

    protected sealed override void OnRoomStart()
    {
        // The initial state is WAITING, so the change to MOVING here is not skipped by the
        // same-state check.
        StartWalking();
        SetNewTimeToDecision();
    }

    void ChangeState(RoamerState in_newState)
    {
        // Re-entering the current state is ignored and its timer is not redrawn.
        if(m_roamerState == in_newState)
        {
            return;
        }

        m_roamerState = in_newState;

        // Only waiting and stunned set their own timers here. Moving and rotating rely on the
        // caller, and immobile needs none because its update does nothing.
        switch(m_roamerState)
        {
            case RoamerState.WAITING:
                m_timeSinceLastDecision = 0f;
                m_timeToNextDecision = Random.Range(m_minWaitTime, m_maxWaitTime);
                break;
            case RoamerState.STUNNED:
                m_timeSinceLastDecision = 0f;
                m_timeToNextDecision = m_stunTime;
                break;
        }
    }

    protected sealed override void OnObjectDestroy()
    {
        if (m_destroyHealthResponder != null)
        {
            m_destroyHealthResponder.OnDelayedDestructionTriggeredEvent -= OnDyingAnimationPlaying;
        }
    }


    //an event triggered by the dying health responder.
    void OnDyingAnimationPlaying()
    {
        ChangeState(RoamerState.IMMOBILE);
        // Moves the dying roamer onto the ghost layer for the rest of its death animation.
        this.gameObject.layer = LayerUtils.LayerConstantToLayer(LayerConstant.GHOST);
    }

    protected sealed override void OnRoomUpdate ()
    {
        switch (m_roamerState)
        {
            case RoamerState.WAITING:
                {
                    UpdateState();
                    break;
                }
            case RoamerState.MOVING:
                {
                    // Frame time is capped at 1/15 s, so a 0.2 s hitch moves the roamer as if only
                    // about 0.067 s had passed.
                    transform.position += transform.forward.normalized * m_moveSpeed * Mathf.Min(Time.getDeltaTime(Time.Channel.GAME), 1.0f/15.0f);
                    UpdateState();
                    break;
                }
            case RoamerState.ROTATING:
                {
                    Rotate();
                    break;
                }
            case RoamerState.STUNNED:
                {
                    UpdateState();
                    break;
                }
        }


        // Uses the uncapped delta time, unlike movement and rotation.
        m_timeSinceLastDecision += Time.getDeltaTime(Time.Channel.GAME);
    }

    // Chooses a relative random state to decide what to do next.
    void UpdateState()
    {
        // Stunned reaches here too, so once m_stunTime has elapsed the roamer picks moving or
        // rotating like any other decision.
        if (m_timeSinceLastDecision >= m_timeToNextDecision)
        {
            int index = Random.Range(0, m_randomStateChoices.Length);
            // Choosing ROTATING here picks a turn angle from the random turn range.
            if (m_randomStateChoices[index] == RoamerState.ROTATING)
            {
                // If the drawn angle is exactly zero, PickNewDirection returns without changing
                // state, and the current state carries on.
                PickNewDirection(m_minRandomTurnAngle, m_maxRandomTurnAngle);
            }
            else
            {
                ChangeState(m_randomStateChoices[index]);
            }

            //See if changing move speed and do so
            if (Random.Range(0, 100.0f) <= m_speedChangeChancePercentage)
            {
                // Toggles between the two speeds; any speed other than the walk speed counts as
                // running.
                if (m_moveSpeed == m_walkSpeed)
                {
                    StartRunning();
                }
                else
                {
                    StartWalking();
                }
            }

            // The new interval is drawn before the wait roll, so a wait time set by StartWaiting
            // is kept.
            SetNewTimeToDecision();
            m_timeSinceLastDecision = 0.0f;

            //See if waiting
            if (Random.Range(0, 100.0f) <= m_waitChancePercentage)
            {
                StartWaiting();
            }
        }
    }

    // Chooses a random number of seconds between the specified range to wait for a decision.
    void SetNewTimeToDecision()
    {
        m_timeToNextDecision = Random.Range(m_minNewDecisionTimer, m_maxNewDecisionTimer);
    }

    // Sets the state to matching the walking state
    void StartWalking()
    {
        if(m_viewController != null)
        {
            m_viewController.ShowWalkingAnimation();
        }

        m_moveSpeed = m_walkSpeed;
        ChangeState(RoamerState.MOVING);
    }

    // Sets the state to matching the running state
    void StartRunning()
    {
        if (m_viewController != null)
        {
            m_viewController.ShowFleeingAnimation();
        }

        m_moveSpeed = m_runSpeed;
        ChangeState(RoamerState.MOVING);
    }

    // Sets the state to matching the waiting state
    void StartWaiting()
    {
        if (m_viewController != null)
        {
            m_viewController.ShowIdlingAnimation();
        }

        ChangeState(RoamerState.WAITING);
    }

    // Determines a random number of degrees to turn as well as a direction to turn. 
    // If no rotation occurs, won't pick a new direction.
    void PickNewDirection(float in_minAngle, float in_maxAngle, bool in_anticlockwise = false)
    {
        // Example: a random turn of 300 becomes direction -1 and 60 degrees after the reflex
        // check. An anticlockwise 90 becomes -90, which the reflex check ignores, and then 90 with
        // direction -1.
        m_turnAngle = Random.Range(in_minAngle, in_maxAngle);

        m_turnDirection = 1;
        if (in_anticlockwise)
        {
            m_turnDirection = -1;
            m_turnAngle = -m_turnAngle;
        }

        CheckForReflexAngle();
        // The direction is in m_turnDirection; Rotate counts the angle down by its size.
        m_turnAngle = Mathf.Abs(m_turnAngle);

        // A zero turn leaves state and pod flags untouched, so late update tries again next frame
        // while a flag is still set.
        if (m_turnAngle == 0.0f)
        {
            return;
        }

        if (m_viewController != null)
        {
            m_viewController.ShowIdlingAnimation();
        }

        ChangeState(RoamerState.ROTATING);
        m_timeSinceLastDecision = 0.0f;
    }

    protected sealed override void OnRoomLateUpdate ()
    {
        // Only waiting or moving roamers react here; a roamer that is rotating, stunned or
        // immobile keeps its current turn or timer.
        if (m_roamerState == RoamerState.WAITING || m_roamerState == RoamerState.MOVING )
        {
            // Checks run in priority order. Both side pods out gives a reverse turn. Left only
            // turns in the positive direction, and right only turns in the negative direction. A
            // centre hit counts only when neither side pod is out.
            if (m_leftPodExited && m_rightPodExited)
            {
                PickNewDirection(m_minReverseTurnAngle, m_maxReverseTurnAngle);
            }
            else if (m_leftPodExited && !m_rightPodExited)
            {
                PickNewDirection(m_minSideTurnAngle, m_maxSideTurnAngle);
            }
            else if (!m_leftPodExited && m_rightPodExited)
            {
                PickNewDirection(m_minSideTurnAngle, m_maxSideTurnAngle, true);
            }
            else if (m_centrePodHit)
            {
                PickNewDirection(m_minCentreHitTurnAngle, m_maxCentreHitTurnAngle);
            }
        }
    }

    // Prevent the roamer from taking the long way round. If the calculated turn angle is more than 180 degrees
    // then it will revert to turning back by a lesser degree up to 180 in the opposite direction.
    void CheckForReflexAngle()
    {
        // Example: 250 degrees becomes 110 degrees with direction -1. Negative angles from
        // anticlockwise turns pass through unchanged.
        if(m_turnAngle > 180.0f)
        {
            m_turnDirection = -1;
            m_turnAngle = 360.0f - m_turnAngle;
        }
    }

    public void LeftSidePodExit()
    {
        m_leftPodExited = true;
    }

    public void RightSidePodExit()
    {
        m_rightPodExited = true;
    }

    public void OnCentrePodHit()
    {
        m_centrePodHit = true;
    }

    // Rotates by m_RotateSpeed until it reaches m_TurnAngle by which point 
    // it won't be oriented in a position that intersects the roaming zones.
    void Rotate()
    {
        // Example: a speed of 90 with a 0.02 s frame turns 1.8 degrees, while a 0.5 s frame is
        // capped at 1/15 s, which gives 6 degrees.
        float rotation = m_rotateSpeed * m_turnDirection * Mathf.Min(Time.getDeltaTime(Time.Channel.GAME), 1.0f / 15.0f); //cap time so we don't rotate too far.
        // Counts down the magnitude; PickNewDirection stores the angle by its size, so an
        // anticlockwise turn runs its full angle too.
        m_turnAngle -= Mathf.Abs(rotation);
        transform.Rotate(0.0f, rotation, 0.0f);

        if (m_turnAngle <= 0.0f)
        {
            // The turn ends only when both side pods are inside a zone and the centre pod touches
            // nothing. Otherwise the roamer keeps turning the same way past the chosen angle until
            // that holds.
            if (!m_leftSidePod.IsOutwithZones() && !m_rightSidePod.IsOutwithZones() && (m_centrePod.GetNumActiveCollisions() <= 0))
            {
                StartWalking();

                m_turnAngle = 0.0f;
                // Flags are cleared only here, so pod events that arrive during the turn are
                // dropped once the roamer is clear.
                m_leftPodExited = m_rightPodExited = m_centrePodHit = false;
                m_timeSinceLastDecision = 0.0f;
            }
            else if (m_viewController != null)
            {
                if (m_turnDirection > 0)
                {
                    m_viewController.ShowTurningLeftAnimation();
                }
                else
                {
                    m_viewController.ShowTurningRightAnimation();
                }
            }
        }
    }

    void OnCollisionEnter(Collision in_collision)
    {
        // Collisions while this roamer's room is not active are ignored.
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        // Only layers in the roamer collision whitelist cause a stun, and an immobile roamer stays
        // immobile.
        if (m_roamerState != RoamerState.IMMOBILE && LayerUtils.IsLayerInMask(in_collision.collider.gameObject.layer, LayerMaskConstants.k_roamerCollisionWhitelist))
        {
            if (m_viewController != null)
            {
                m_viewController.ShowHitAnimation();
            }

            ChangeState(RoamerState.STUNNED);
        }
    }

    public bool OnIceExplosionResponse()
    {
        // Immobile has no update branch and collisions do not stun it, so the roamer stays frozen
        // until OnStuckInterruption(false) moves it to waiting.
        ChangeState(RoamerState.IMMOBILE);
        if (m_viewController != null)
        {
            m_viewController.ShowHitAnimation();
        }

        return true;
    }

    public void OnStuckInterruption(bool in_hasStuck)
    {
        // Releasing a stick gives a waiting timer from the wait range, after which UpdateState
        // resumes making decisions.
        ChangeState(in_hasStuck ? RoamerState.IMMOBILE : RoamerState.WAITING);
    }

    enum RoamerState
    {
        WAITING,
        MOVING,
        ROTATING,
        STUNNED,
        IMMOBILE,
        COUNT
    }
}
