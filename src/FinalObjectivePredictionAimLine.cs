/*
 * Runs a RealTimePredictor for the travelling object each update and reports near and
 * no-longer-near states for a final objective to ObjectiveSystem. It finds a target by predicting
 * into a FinalObjectiveNearTrigger, then follows the parent trigger's origin link. The target is
 * accepted only if the traveller has the origin's triggering component, passes the origin's check,
 * and no ban is set. After 2 seconds near, it predicts toward the origin itself and drops the
 * state if that misses while the object is slow or moving away. Dropping sets a ban, which lifts
 * when a near prediction misses.
 */
using System;
using UnityEngine;
[RequireComponent(typeof(RealTimePredictor))]
[RequireComponent(typeof(AimLine))]
public class FinalObjectivePredictionAimLine : RoomBehaviour
{
    [Tooltip("Which time channel this predictor should obey, given that the prediction will be stopped while the channel is")]
    public Time.Channel m_timeChannelToObey = Time.Channel.GAME_UNSCALED;

    private RealTimePredictor m_predictor;
    private GameObject m_foundObjectiveObject;
    /// <summary>
    /// Unscaled seconds since the current target was found; reset to zero on each new find.
    /// </summary>
    private float       m_nearConditionDuration;
    /// <summary>
    /// Set when a near state is dropped. It blocks finding a target again until a frame where
    /// PredictNearTrigger returns false.
    /// </summary>
    private bool        m_banned;

    private AimLineGenerator.ExtentParameters   m_nearTriggerExtents = FinalObjectiveConstants.k_nearTriggerExtents;
    private AimLineGenerator.ExtentParameters   m_finalObjectiveOriginExtents = FinalObjectiveConstants.k_finalObjectiveOriginExtents;

    protected sealed override void OnRoomAwake()
    {
        m_predictor = GetComponent<RealTimePredictor>();
        m_predictor.SetTargetType(typeof(FinalObjectiveNearTrigger));
    }

    private void OnDisable()
    {
        CommonDisable();
    }

    protected sealed override void OnObjectDestroy()
    {
        CommonDisable();
    }

    /// <summary>
    /// Reports no-longer-near for any held target, so ObjectiveSystem is not left holding a near
    /// state after this component is disabled or destroyed.
    /// </summary>
    private void CommonDisable()
    {
        if (m_foundObjectiveObject != null)
        {
            ObjectiveSystem sys = AppSingleton<ObjectiveSystem>.GetInstance();
            if (sys != null)
            {
                sys.OnObjectNoLongerNearFinalObjective(m_predictor.GetTravellingObject(), this, m_foundObjectiveObject);
            }
            m_foundObjectiveObject = null;
        }
    }

    protected sealed override void OnRoomUpdate()
    {
        if (m_foundObjectiveObject == null)
        {
            if (PredictNearTrigger())
            {
                FinalObjectiveNearTrigger ntrigger = (FinalObjectiveNearTrigger)m_predictor.GetAimLine().GetTerminusObject();
                FinalObjectiveTrigger trigger = ntrigger.transform.parent.GetComponent<FinalObjectiveTrigger>();

                GameObject originLink = trigger.GetOriginLink();
                // m_foundObjectiveObject is null in this branch, so the test passes only when the
                // trigger still links to an origin.
                if (originLink != m_foundObjectiveObject)
                {
                    FinalObjectiveOrigin origin = originLink.GetComponent<FinalObjectiveOrigin>();
                    Type triggeringType = origin.GetTriggeringType();
                    // Looks up the origin's triggering type (BirdController by default) on the
                    // traveller, which filters which objects can count.
                    UnityEngine.Object _target = m_predictor.GetTravellingObject().GetComponent(triggeringType);
                    if (_target != null)
                        if (origin.IsIncomingObjectQualifiedToCompleteObjective(m_predictor.GetTravellingObject()))
                            if(!m_banned)
                            {
                                m_foundObjectiveObject = originLink;
                                m_nearConditionDuration = 0.0f;

                                AppSingleton<ObjectiveSystem>.GetInstance().OnObjectNearFinalObjective(m_predictor.GetTravellingObject(), this, m_foundObjectiveObject);
                            }
                }
            }
            else
            {
                // A missed prediction lifts the ban, and so does a paused frame, since
                // PredictNearTrigger returns false then too. A dropped object can then be found
                // again on a later approach.
                m_banned = false;
            }
        }
        else
        {
            bool distCheck = true;

            // Example: at 60 fps, about 120 frames pass before the origin check below starts.
            m_nearConditionDuration += Time.getDeltaTime(Time.Channel.GAME_UNSCALED);
            if (m_nearConditionDuration >= 2.0f)
            {
                Vector3 travellingVelocity = AimLineTraveller.GetTravellingVelocity(m_predictor.GetTravellingObject());
                bool found = PredictFinalObjectiveOrigin();
                if (!found)
                {
                    // Example: at speed 4 the state drops because the speed is under 5. At speed 8
                    // it drops only if the dot product is negative, meaning the velocity points
                    // away from the origin as seen from this transform.
                    if (travellingVelocity.magnitude < 5.0f || 
                        Vector3.Dot((m_foundObjectiveObject.transform.position - transform.position).normalized, travellingVelocity.normalized) < 0)
                            distCheck = false;
                }
            }
            else if(!PredictNearTrigger() && !IsInsideNearCollider())
            {
                // During the first 2 seconds, the state holds while either the near prediction
                // hits or the object is within the origin's near radius.
                distCheck = false;
            }

            if (!distCheck)
            {
                AppSingleton<ObjectiveSystem>.GetInstance().OnObjectNoLongerNearFinalObjective(m_predictor.GetTravellingObject(), this, m_foundObjectiveObject);

                m_foundObjectiveObject = null;
                // The ban stops the next frame from finding the same target straight away.
                m_banned = true;
            }
        }
    }

    // Helpers
    private bool PredictNearTrigger()
    {
        // When the obeyed channel's delta is zero, for example while paused, no prediction runs
        // and the result counts as a miss.
        if(Time.getDeltaTime(m_timeChannelToObey) > 0.0f)
        {
            // Target type and extents are set on every call because PredictFinalObjectiveOrigin
            // retargets the same predictor.
            m_predictor.SetTargetType(typeof(FinalObjectiveNearTrigger));
            m_predictor.SetExtents(m_nearTriggerExtents);
            m_predictor.Predict();

            return m_predictor.GetAimLine().GetTerminusType() == AimLine.TerminusType.TARGET;
        }
        return false;
    }
    private bool IsInsideNearCollider()
    {
        if (m_foundObjectiveObject == null)
            return false;

        FinalObjectiveOrigin origin = m_foundObjectiveObject.GetComponent<FinalObjectiveOrigin>();
        if(origin == null)
            return false;

        // Distance is measured from this component's transform. Example: 0.8 away from an origin
        // with m_nearRadius 1.0 counts as inside.
        return (transform.position - m_foundObjectiveObject.transform.position).magnitude <= origin.m_nearRadius;
    }

    private bool PredictFinalObjectiveOrigin()
    {
        if (m_foundObjectiveObject == null)
            return false;

        m_predictor.SetTargetType(typeof(FinalObjectiveOrigin));
        m_predictor.SetExtents(m_finalObjectiveOriginExtents);
        m_predictor.Predict();

        if (m_predictor.GetAimLine().GetTerminusType() != AimLine.TerminusType.TARGET)
            return false;

        // ensure predicted object is same
        GameObject fooPredicted = ((MonoBehaviour)m_predictor.GetAimLine().GetTerminusObject()).gameObject;
        // Any FinalObjectiveOrigin can end the line; only the held one counts as found.
        if (fooPredicted != m_foundObjectiveObject)
            return false;

        return true;
    }
}
