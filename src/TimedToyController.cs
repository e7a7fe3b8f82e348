/*
 * Runs a toy through a repeating timed cycle and announces each phase through events that other
 * components, such as Shouter, subscribe to. After a start delay it loops through activation,
 * active, deactivation and inactive. Each phase ends when Time.time passes a deadline that
 * ChangeState sets on entry. ChangeState also fires the phase's event, sets animator triggers,
 * plays optional sounds and invalidates the aim line. Being stuck pauses the cycle and resumes it
 * later. An ice explosion freezes the cycle permanently. When health drops to zero, the
 * destruction animation plays and destruction is delayed for its length.
 */
using UnityEngine;
using AnimationDurationUtils = AnimationDuration.Beagle.AnimationDurationUtils;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(AimLineInvalidator))]
public class TimedToyController : RoomBehaviour, IStickInterrupt, IIceExplosionResponder
{
    private const string k_activatingAnimTrigger = "ToActivate";
    private const string k_deactivatingAnimTrigger = "ToIdle";
    private const string k_destructionAnimTrigger = "ToDestroyed";

    /// <summary>
    /// Each event starts with an empty handler, so Invoke works without any subscriber.
    /// </summary>
    public delegate void ChangeStateDelegate();
    public event ChangeStateDelegate OnActivation = delegate { };
    public event ChangeStateDelegate OnActivated = delegate { };
    public event ChangeStateDelegate OnDeactivation = delegate { };
    public event ChangeStateDelegate OnDeactivated = delegate { };

	[Tooltip("Time duration for activation state")]
	public float m_activationTime = 2.0f;
	[Tooltip("Time duration for active state")]
	public float m_activeTime	  = 2.0f;
	[Tooltip("Time duration for deactivation state")]
	public float m_deactivationTime = 2.0f;
	[Tooltip("Time duration for inactive state")]
	public float m_inactiveTime	  = 2.0f;
	[Tooltip("Time delay for first activation")]
	public float m_startDelayTime	  = 2.0f;
    [Range(0.0f, 360.0f)]
    [Tooltip("The angular range (in degrees) within which the toy can choose a random direction to face")]
    public float m_angularRange = 90.0f;
    [Tooltip("The sub-object that will actually rotate. If none then moves the first child")]
    public Transform m_rotationObject;

    /// <summary>
    /// Holds the Euler angles captured at start; RevertRotation restores them when deactivation
    /// begins.
    /// </summary>
    private Vector3 m_originalRotationDirection;

    [Header(" - Sounds")]
    [Tooltip("The name of the sound to play while activating - can be empty")]
    public string m_activatingSound;
    [Tooltip("The name of the sound to play while deactivating - can be empty")]
    public string m_deactivatingSound;
    [Tooltip("The name of the animation to play while dying - can be empty")]
    public string m_destructionAnimName;

    private AimLineInvalidator m_animLineInvalidator;

    private bool m_isFrozen = false;
  
    private Animator m_animator;
    private HealthStorage m_healthStorage;
    private DestroyHealthResponder m_destroyHealthResponder;
    /// <summary>
    /// Only filled when a DestroyObjectiveProgressEvent is present; otherwise it stays empty and no
    /// ceremony runs.
    /// </summary>
    private Maybe<ObjectiveCeremonyController> m_objectiveCeremonyController;

    private enum State
    {
        NONE = -1,
        WARMUP,
        WAIT_ACTIVATION,
        ACTIVATION,
        ACTIVE,
        DEACTIVATION,
        INACTIVE,
        PAUSED
    }

    private State m_currentState = State.NONE;
    private State m_prevState = State.NONE;
	/// <summary>
	/// An absolute deadline in Time.time, not a duration; it starts at float.MinValue so any
	/// comparison passes before a state sets it.
	/// </summary>
	private float m_stateLifetimeTimer = float.MinValue;

    protected sealed override void OnRoomStart()
    {
        if (m_rotationObject == null)
        {
            // With no rotation object assigned, the toy's own transform is the one rotated and
            // reverted.
            m_rotationObject = transform;
        }

        m_animLineInvalidator = GetComponent<AimLineInvalidator>();

        m_animator = GetComponentInChildren<Animator>(); // The child has the animation component
        m_originalRotationDirection = m_rotationObject.localRotation.eulerAngles;

        // Entering WARMUP sets the first deadline to now plus m_startDelayTime.
        ChangeState(State.WARMUP);

        m_healthStorage = GetComponent<HealthStorage>();
        m_healthStorage.OnHealthChanged += HandleOnHealthChanged;

        m_destroyHealthResponder = GetComponent<DestroyHealthResponder>();
        if (GetComponent<DestroyObjectiveProgressEvent>() != null)
        {
            m_objectiveCeremonyController = GetComponent<ObjectiveCeremonyController>().ToMaybe();
        }
    }

    protected sealed override void OnRoomUpdate()
    {
        if (!m_isFrozen)
        {
            float timeNow = Time.time;
            switch(m_currentState)
            {
                case State.WARMUP:
                case State.INACTIVE:
                {
                    // The test is strict, and one shared case covers WARMUP and INACTIVE. With
                    // every time at 2s, a cycle lasts about 8s plus one frame, after a 2s warmup.
                    if (timeNow > m_stateLifetimeTimer)
                    {
                        ChangeState(State.WAIT_ACTIVATION);
                    }
                    break;
                }

                case State.ACTIVE:
                {
                    if (timeNow > m_stateLifetimeTimer)
                    {
                        ChangeState(State.DEACTIVATION);
                    }
                    break;
                }
                // WAIT_ACTIVATION lasts exactly one update before activation starts.
                case State.WAIT_ACTIVATION:
                {
                    // Right now we just activate when we get the command. 
                    ChangeState(State.ACTIVATION);
                    break;
                }
                case State.ACTIVATION:
                {
                    if (timeNow > m_stateLifetimeTimer)
                    {
                        ChangeState(State.ACTIVE);
                    }
                    break;
                }
                case State.DEACTIVATION:
                {
                    if (timeNow > m_stateLifetimeTimer)
                    {
                        ChangeState(State.INACTIVE);
                    }
                    break;
                }

                // Nothing advances while paused. Resuming re-enters the earlier state, which sets
                // a fresh deadline, so the paused time is not counted.
                case State.PAUSED:
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Entry actions run first. Current and previous states are recorded last, so any state can be
    /// re-entered, and entering it repeats its actions.
    /// </summary>
    void ChangeState(State in_newState)
    {
        switch (in_newState)
        {
            case State.WARMUP:
            {
                m_stateLifetimeTimer = Time.time + m_startDelayTime;
                break;
            }
            case State.ACTIVATION:
            {
                OnActivation.Invoke();
                m_animLineInvalidator.Invalidate();
                m_stateLifetimeTimer = Time.time + m_activationTime;
                m_animator.SetTrigger(k_activatingAnimTrigger);
                if (!string.IsNullOrEmpty(m_activatingSound))
                {
                    AppSingleton<AudioSystem>.GetInstance().Play(m_activatingSound, 0.0f);
                }
                break;
            }
            case State.ACTIVE:
            {
                // OnActivated fires when the active phase begins, which is when a Shouter starts
                // shouting.
                m_stateLifetimeTimer = Time.time + m_activeTime;
                OnActivated.Invoke();
                break;
            }
            case State.DEACTIVATION:
            {
                OnDeactivation.Invoke();
                m_animator.SetTrigger(k_deactivatingAnimTrigger);
                m_stateLifetimeTimer = Time.time + m_deactivationTime;

                // The rotation is reset as deactivation starts, not when the toy becomes inactive.
                RevertRotation();
                if (!string.IsNullOrEmpty(m_deactivatingSound))
                {
                    AppSingleton<AudioSystem>.GetInstance().Play(m_deactivatingSound, 0.0f);
                }
                break;
            }
            case State.INACTIVE:
            {
                m_stateLifetimeTimer = Time.time + m_inactiveTime;
                m_animLineInvalidator.Invalidate();
                m_animator.SetTrigger(k_deactivatingAnimTrigger);
                // OnDeactivated fires on entering INACTIVE, after the deactivation phase has run
                // its full time.
                OnDeactivated.Invoke();
                break;
            }
            default:
                break;
        }

        // m_prevState is what OnStuckInterruption later returns to.
        m_prevState = m_currentState;
        m_currentState = in_newState;
    }

    void RevertRotation()
    {
        m_rotationObject.localEulerAngles = m_originalRotationDirection;
    }

    protected sealed override void OnObjectDestroy()
    {
        if (m_healthStorage != null)
        {
            m_healthStorage.OnHealthChanged -= HandleOnHealthChanged;
        }
    }

    public bool OnIceExplosionResponse()
    {
        // Stops OnRoomUpdate from advancing, so the toy stays in its current state for good.
        m_isFrozen = true;
        return true;
    }

    /// <summary>
    /// Example: sticking during ACTIVE pauses the toy and leaves ACTIVE in m_prevState. Unsticking
    /// re-enters ACTIVE, which fires OnActivated again and grants a full m_activeTime.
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
            // A second unstick right after this would re-enter PAUSED, because m_prevState now
            // holds PAUSED.
            ChangeState(m_prevState);
        }
    }

    private void HandleOnHealthChanged(float in_healthPercentage)
    {
        // Reads the fraction from storage rather than the parameter, and does nothing without a
        // destruction animation name.
        if (m_healthStorage.GetHealthAsFraction() <= 0.0f &&
            !string.IsNullOrEmpty(m_destructionAnimName))
        {
            // The destruction is held back for the animation's length so that the animation can
            // play to the end.
            m_destroyHealthResponder.SetDestructionDelay(AnimationDurationUtils.GetDurationByName(m_destructionAnimName));

            if (m_objectiveCeremonyController.HasValue())
            {
                m_objectiveCeremonyController.GetValue().StartPlayerCompleteActionCeremony();
                m_objectiveCeremonyController.GetValue().StartDestroyCeremony();
            }

            m_animator.SetTrigger(k_destructionAnimTrigger);
        }
    }
}
