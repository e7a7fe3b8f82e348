/*
 * Launches objects along the ramp's backward axis at a speed clamped to m_minSpeed through
 * m_maxSpeed, turns gravity off while they are inside the trigger and back on when they leave, and
 * starts birds flying on exit. The same rules are applied three ways: to live rigidbodies through
 * Unity trigger callbacks, to predicted aim-line steps through IAimLineTrigger, and to objects
 * travelling an aim line through IAimLineTravellerTrigger. Start must compute the ramp direction
 * and normal before any of these run. Objects whose aim-line travel ended inside the trigger are
 * recorded in m_doubleEntryRestricter, which OnTriggerEnter consults first.
 */
using UnityEngine;

public class RampTriggerController : MonoBehaviour, IAimLineTravellerTrigger, IAimLineTrigger
{
    // Settings
    [Range(1, 10), Tooltip("The minimum speed of the object when it leaves the ramp")] 
    public float m_minSpeed = 10;
    [Range(1, 20), Tooltip("The maximum speed of the object when it leaves the ramp")]
    public float m_maxSpeed = 20;

    // Data
    private Vector3 m_rampDir,
                    m_rampNormal;

    /// <summary>
    /// Written by OnAimLineTravellerInsideTriggerAtEnd and checked by OnTriggerEnter.
    /// </summary>
    private RepeatActionRestricter m_doubleEntryRestricter = new RepeatActionRestricter();

    #region AimLine
    /// <summary>
    /// A fall of more than 0.01 in the normalized velocity's y between two grounded steps counts as
    /// leaving the ramp surface.
    /// </summary>
    private static float k_aimLineNormalizedVelocityYDeltaFlightThreshold = -0.01f;
    #endregion

    private void Start()
    {
        // Rotating Vector3.back by the ramp's rotation gives the ramp's local -Z, the launch
        // direction.
        m_rampDir = Quaternion.Euler(this.transform.eulerAngles) * Vector3.back;
        // Forward crossed with right is the ramp's up axis; for an unrotated ramp, (0,0,1) ×
        // (1,0,0) gives (0,1,0).
        m_rampNormal = Vector3.Cross(this.transform.forward, this.transform.right);
    }

    private Vector3 CalculateBoost(Vector3 in_initialVelocity)
    {
        // The incoming direction is discarded and only its speed is kept within limits; with the
        // defaults, a speed of 5 becomes 10 and a speed of 25 becomes 20.
        return m_rampDir * Mathf.Clamp(in_initialVelocity.magnitude, m_minSpeed, m_maxSpeed);      
    }

    private void OnTriggerEnter(Collider in_collision)
    {
        if (!m_doubleEntryRestricter.CheckAction(in_collision.gameObject))
        {
            return;
        }

        // Objects travelling an aim line are handled by OnAimLineTravellerEnter instead.
        if (AimLineTraveller.IsGameObjectAimLineTravelling(in_collision.gameObject))
        {
            return;
        }

        Vector3 toRamp = this.transform.position - in_collision.transform.position;
        // Only objects on the upper side of the ramp plane are boosted; an object 1 unit above an
        // unrotated ramp gives a dot of 1 and passes, while one below gives a negative dot and is
        // ignored.
        if (Vector3.Dot(-toRamp, m_rampNormal) <= 0)
        {
            return;
        }

        GameObject otherObject = in_collision.gameObject;
        if (AimLineTraveller.IsGameObjectAimLineTravelling(otherObject))
        {
            return;
        }

        Rigidbody rigidbody = otherObject.GetComponent<Rigidbody>();
        if (rigidbody != null)
        {
            rigidbody.useGravity = false;
            // With gravity off, the boosted velocity carries the object along the ramp until
            // OnTriggerExit turns gravity back on.
            rigidbody.velocity = this.CalculateBoost(rigidbody.velocity);
        }

        this.OnEnterRamp(otherObject);

        VelocityChangedEvent velocityChangedEvent = otherObject.GetComponent<VelocityChangedEvent>();
        if (velocityChangedEvent != null)
        {
            velocityChangedEvent.NotifyVelocityChanged(rigidbody.velocity);
        }
    }

    private void OnTriggerExit(Collider in_collider)
    {
        GameObject otherObject = in_collider.gameObject;
        if (AimLineTraveller.IsGameObjectAimLineTravelling(otherObject))
        {
            return;
        }

        this.OnExitRamp(otherObject);
    }

    public bool OnAimLineEnter(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
    {
        // The same upper-side test as OnTriggerEnter, applied to the predicted step's position.
        Vector3 toRamp = this.transform.position - out_new.m_position;
        if (Vector3.Dot(-toRamp, m_rampNormal) <= 0)
        {
            return false;
        }

        out_new.m_velocity = this.CalculateBoost(out_new.m_velocity);
        return true;
    }

    public bool OnAimLineExit(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
    {
        // Leaving the trigger marks the predicted step airborne, matching gravity being restored
        // in OnExitRamp.
        out_new.m_airborne = true;
        return true;
    }

    public bool OnAimLineTimeInside(GameObject in_object, AimLineGenerator.GenerationStep in_prev, AimLineGenerator.GenerationStep out_new, AimLineGenerator.InteractionHistory out_history)
    {
        if (!in_prev.m_airborne && !out_new.m_airborne)
        {
            // For example, a previous normalized y of 0.5 and a new one of 0.4 give -0.1, which is
            // below the threshold, so the step is rolled back to the previous state, marked
            // airborne and given zero time, and the object takes off from the previous point.
            if (out_new.m_velocity.normalized.y - in_prev.m_velocity.normalized.y < k_aimLineNormalizedVelocityYDeltaFlightThreshold)
            {
                out_new.m_position = in_prev.m_position;
                out_new.m_velocity = in_prev.m_velocity;
                out_new.m_airborne = true;
                out_new.m_rebound = in_prev.m_rebound;
                out_new.m_terminus = in_prev.m_terminus;
                out_new.m_step.SetTimeWithSpeed(0, 0);
                return true;
            }
        }
        return false;
    }

    public bool TriggerShouldCreateAimLineInteractionHistory()
    {
        return false;
    }

    public bool OnAimLineTravellerEnter(AimLineTraveller in_traveller, SimpleCollisionData in_data)
    {
        this.OnEnterRamp(in_traveller.gameObject);

        VelocityChangedEvent velocityChangedEvent = in_traveller.gameObject.GetComponent<VelocityChangedEvent>();
        if (velocityChangedEvent != null)
        {
            velocityChangedEvent.NotifyVelocityChanged(in_traveller.GetCurrentTravellingVelocity());
        }
        return false;
    }

    public bool OnAimLineTravellerExit(AimLineTraveller in_traveller, SimpleCollisionData in_data)
    {
        this.OnExitRamp(in_traveller.gameObject);
        return false;
    }

    public bool OnAimLineTravellerTimeInside(AimLineTraveller in_traveller, float in_time)
    {
        return false;
    }

    public void OnAimLineTravellerInsideTriggerAtEnd(AimLineTraveller in_traveller)
    {
        // Records the traveller with a value of 1, so a later physics entry by the same object is
        // checked against this record in OnTriggerEnter.
        m_doubleEntryRestricter.RecordAction(in_traveller.gameObject, 1);
    }

    private void OnEnterRamp(GameObject in_object)
    {
        Rigidbody rigidbody = in_object.GetComponent<Rigidbody>();
        if (rigidbody != null)
        {
            rigidbody.useGravity = false;
        }
    }

    private void OnExitRamp(GameObject in_object)
    {
        Rigidbody rigidbody = in_object.GetComponent<Rigidbody>();
        if (rigidbody != null)
        {
            rigidbody.useGravity = true;
        }

        // Start flying if we are a bird launched by the ramp
        if (in_object.GetComponent<BirdController>() != null)
        {
            in_object.GetComponent<BirdController>().StartFlying();
        }
    }
}
