/*
 * Holds a fan's settings and runs its blow/idle cycle and wind physics for whatever MonoBehaviour
 * hosts it. SetMonoBehaviour must come before OnFanStart. OnFanStart finds the child trigger box,
 * squares the threshold speed and may start blowing at once. Blowing and idling are chained
 * coroutines on the host that flip the blowing flag, invalidate the aim line and raise the sound,
 * idle and blowing events. While blowing, bodies and aim-line steps above the threshold speed are
 * turned toward the host's forward direction and pushed along it.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class FanComponent
{
    public delegate void ToggleSoundDelegate(bool in_active);

    private const string k_triggerName = "Trigger";
    private const float k_particleSpeedRatio = 100f;
    private const float k_simulateSkip = 120f;
    private const float k_particleSpeedMin = 10f;
    private const float k_particleSizeToTriggerSizeReduction = 0.75f;

    [Tooltip("Duration fan blows")]
    public float m_blowDuration = 0f;
    [Tooltip("DurationFan is idle")]
    public float m_idleDuration = 1f;
    [Tooltip("Acceleration effect of Fan when travelling anywhere from directly towards to perpendicular")]
    public float m_maxAcceleration = 0f;
    [Tooltip("Acceleration effect of Fan when travelling perfectly inline with fan direction. Acceleration will increase to m_acceleration when travelling exactly into wind.")]
    public float m_minAcceleration = 0f;
    [Tooltip("The threshold speed at which the wind takes effect")]
    [Range(0f, 100f)]
    public float m_thresholdSpeed = 1f;
    [Tooltip("Turns trajectory at this speed when perpendicular to wind, lessening to zero when parallel to wind")]
    public float m_windTurnSpeed = 180f;
    [Tooltip("Start blowing automatically")]
    public bool m_startAutomaticaly = true;
    [Tooltip("Setup Interaction Restrictions")]
    public InteractionRestricter m_interactionRestrictor;
    /// <summary>
    /// Each event starts with an empty handler, so it can be raised with no subscribers.
    /// </summary>
    public event ToggleSoundDelegate OnToggleSoundDelegate = (bool in_active) => { };
    public event System.Action OnEnterIdle = () => { };
    public event System.Action OnStartBlowing = () => { };

    public float MaxAcceleration { get { return m_maxAcceleration; } }
    public float MinAcceleration { get { return m_minAcceleration; } }
    public BoxCollider Trigger { get { return m_trigger; } }

    private AimLineInvalidator m_animLineInvalidator;
    private BoxCollider m_trigger;

    private bool m_isBlowing;
    private bool m_isStarted;
    private float m_thresholdSpeedSquared;
    private MonoBehaviour m_monoBehaviour;

    public void SetMonoBehaviour(MonoBehaviour in_monoBehaviour)
    {
        m_monoBehaviour = in_monoBehaviour;
    }

    public void OnFanStart(Transform in_transform)
    {
        m_trigger = in_transform.Find(k_triggerName).GetComponent<BoxCollider>();
        m_animLineInvalidator = in_transform.GetComponent<AimLineInvalidator>();
        // The threshold is squared once so the velocity checks can compare against sqrMagnitude
        // without a square root. A threshold of 2 becomes 4, so a body moving at 1.5 (squared
        // 2.25) is left alone.
        m_thresholdSpeedSquared = m_thresholdSpeed * m_thresholdSpeed;

        SetAcceleration(m_maxAcceleration);

        if(m_startAutomaticaly)
        {
            StartBlowing();
        }
    }

    public void SetWindTurnSpeed(float in_value)
    {
        m_windTurnSpeed = in_value;
    }

    public void SetAcceleration(float in_acceleration)
    {
        m_maxAcceleration = in_acceleration;
    }

    public void StartBlowing()
    {
        // An acceleration within float.Epsilon of zero never starts the cycle.
        if (m_maxAcceleration < 0f - float.Epsilon || (m_maxAcceleration > float.Epsilon && !m_isStarted))
        {
            if (OnStartBlowing != null)
            {
                OnStartBlowing();
            }

            // StartCoroutine runs BlowAsync up to its first yield straight away, so the blowing
            // flag and the sound are set before this returns.
            m_monoBehaviour.StartCoroutine(BlowAsync());
            m_isStarted = true;
        }
    }

    private Vector3 CalculateVelocity(Vector3 in_startingVelocity, Vector3 in_forceDirection, float in_time)
    {
        if (in_forceDirection.y != 0f)
        {
            //Strip out any height from force to normalise later
            in_forceDirection.y = 0f;
        }

        float dot = Vector3.Dot(in_forceDirection, in_startingVelocity.normalized);
        // 1 - |dot| is 1 across the wind and 0 along or against it, so the turn below is strongest
        // for sideways motion. At 180 degrees per second and a 0.02 s step, a sideways velocity
        // turns 3.6 degrees. Its speed is kept because RotateTowards gets a zero magnitude change.
        float dotInverse = 1.0f - Mathf.Abs(dot);

        //Force towards the direction of the fan
        in_startingVelocity = Vector3.RotateTowards(in_startingVelocity, in_forceDirection, dotInverse * m_windTurnSpeed * in_time * Mathf.Deg2Rad, 0f);
        // This maps dot from -1..1 onto 1..0, using the velocity from before the turn. With a
        // minimum of 2 and a maximum of 10, the push is 2 going with the wind, 6 across it and 10
        // straight into it.
        float dotRevScaled = (1.0f - (dot + 1.0f) * 0.5f);
        float accelerationRange = m_maxAcceleration - m_minAcceleration;
        float extraAcceleration = (accelerationRange) * dotRevScaled;
        float accelerationMax = m_minAcceleration + extraAcceleration;

        //Force away from the direction of the fan
        return in_startingVelocity + accelerationMax * in_forceDirection * in_time; 
    }

    private IEnumerator BlowAsync()
    {
        // Predicted trajectories are rebuilt now that the wind is on; IdleAsync does the same when
        // it turns off.
        m_animLineInvalidator.Invalidate();
        m_isBlowing = true;
        
        if (OnToggleSoundDelegate != null)
        {
            OnToggleSoundDelegate(true);
        }

        // A zero or negative duration blows until something else stops it. Otherwise idle begins
        // after the wait as a new coroutine.
        if (m_blowDuration > 0f)
        {
            yield return new WaitForSeconds(m_blowDuration);
            m_monoBehaviour.StartCoroutine(IdleAsync());
        }
    }

    private IEnumerator IdleAsync()
    {
        m_isStarted = false;
        m_animLineInvalidator.Invalidate();
        m_isBlowing = false;
        OnToggleSoundDelegate(false);
        OnEnterIdle();

        // A zero or negative idle duration leaves the fan idle until StartBlowing is called again.
        if (m_idleDuration > 0f)
        {
            yield return new WaitForSeconds(m_idleDuration);
            StartBlowing();
        }
    }

    public bool TryAffectVelocity(Collider in_collision)
    {
        // Only non-kinematic, non-trigger colliders that have a rigidbody are moved, and only
        // while blowing and when the restrictor accepts the tag.
        if (m_isBlowing && in_collision.attachedRigidbody != null && !in_collision.attachedRigidbody.isKinematic && !in_collision.isTrigger)
        {
            if (m_interactionRestrictor.ShouldInteract(in_collision.tag))
            {
                if (in_collision.attachedRigidbody.velocity.sqrMagnitude > m_thresholdSpeedSquared)
                {
                    Vector3 forceDir = m_monoBehaviour.transform.forward;
                    // The velocity is written directly, using the game time channel's delta as the
                    // step, so the effect builds up over every call made while the body stays
                    // inside.
                    in_collision.attachedRigidbody.velocity = CalculateVelocity(in_collision.attachedRigidbody.velocity, forceDir, Time.getDeltaTime(Time.Channel.GAME));
                    return true;
                }
            }
        }

        return false;
    }

    public bool TryAffectVelocity(AimLineGenerator.GenerationStep out_new, AimLineGenerator.InteractionHistory out_history)
    {
        if (m_isBlowing && out_new.m_velocity.sqrMagnitude > m_thresholdSpeedSquared)
        {
            // Deferred time makes the step count as unaffected.
            if(SceneSingleton<TimeScaleSystem>.GetInstance().IsDeferredTimeEnabled())
            {
                return false;
            }

            Vector3 forceDir = m_monoBehaviour.transform.forward;
            // Uses the prediction step's own duration rather than the frame delta.
            float time = out_new.m_step.m_time;
            out_new.m_velocity = CalculateVelocity(out_new.m_velocity, forceDir, time);
            return true;
        }

        return false;
    }

    public void OnFanDestroy()
    {
        // Turns the sound off on destruction, whether or not the fan is blowing.
        if (OnToggleSoundDelegate != null)
        {
            OnToggleSoundDelegate(false);
        }
    }
}
