/*
 * Holds at most one FinalObjectiveTrigger from ObjectiveSystem for this final objective target. It
 * requests one when a single room target remains, or from the start when m_alwaysRequestTrigger is
 * set, but only while active and only when the room's objective type matches GetObjectiveType.
 * Each update moves the trigger onto this object. The trigger is released on destroy, on pool
 * release, or when progress is notified on this target. Subclasses choose the objective type, the
 * component an incoming object must carry (BirdController by default) and an extra qualification
 * check.
 */
using System;
using UnityEngine;

public abstract class FinalObjectiveOrigin : RoomBehaviour
{
    /// <summary>
    /// An inactive origin never requests a trigger. This is cleared after progress on this target
    /// when m_deactivateOnProgressNotified is set.
    /// </summary>
    private bool                m_active = true;
    private FinalObjectiveTrigger m_trigger;

    public bool                 m_alwaysRequestTrigger;
    /// <summary>
    /// Passed to the trigger's Init as its range radius, alongside m_nearRadius as the near radius.
    /// The prediction aim line also measures distance against m_nearRadius.
    /// </summary>
    public float                m_rangeRadius               = 4.0f;
    public float                m_nearRadius                = 1.0f;
    public bool                 m_deactivateOnProgressNotified = true;

    public abstract ObjectiveUtils.ObjectiveTypes GetObjectiveType();

    // RoomBehaviour
    protected sealed override void OnRoomStart()
    {
        AppSingleton<ObjectiveSystem>.GetInstance().OnObjectiveWillProgress += OnObjectiveWillProgress;

        ObjectiveProgressNotifier notifier = GetComponent<ObjectiveProgressNotifier>();
        if (notifier != null)
            notifier.OnProgressNotified += OnProgressNotifiedOnThisObjectiveTarget;

        // request trigger at start for stationary FOOs
        if (m_alwaysRequestTrigger)
            RequestTrigger(true);
    }

    protected sealed override void OnObjectDestroy()
    {
        ObjectiveSystem sys = AppSingleton<ObjectiveSystem>.GetInstance();
        if (sys != null)
        {
            RequestTrigger(false);
            AppSingleton<ObjectiveSystem>.GetInstance().OnObjectiveWillProgress -= OnObjectiveWillProgress;
        }
    }

    private void OnPoolRelease()
    {
        ObjectiveSystem sys = AppSingleton<ObjectiveSystem>.GetInstance();
        if (sys != null)
        {
            RequestTrigger(false);
            AppSingleton<ObjectiveSystem>.GetInstance().OnObjectiveWillProgress -= OnObjectiveWillProgress;
        }
    }
    // end Roombehavior

    /**
     * Event Trigger
    **/
    private void OnObjectiveWillProgress(int in_current, int in_target)
    {
        // if just one left
        if (in_current == in_target - 1)
        {
            // Example: with a target of 5, the event for current 4 means only one target is left,
            // so the trigger gets primed here.
            OnSingleObjectiveTargetRemains();
        }
    }

    private void OnSingleObjectiveTargetRemains()
    {
        if (!m_alwaysRequestTrigger && IsActive())
        {
            // prime the trigger
            RequestTrigger(true);
        }
    }

    private void RequestTrigger(bool in_request)
    {
        
        if (in_request)
        {
            // The null check stops repeated requests (OnRoomUpdate asks every frame while one
            // target remains) from taking a second trigger. A null reply from the system leaves
            // m_trigger null, so the next update tries again.
            if(m_trigger == null && AppSingleton<ObjectiveSystem>.GetInstance().GetCurrentRoomObjectiveType() == GetObjectiveType())
            {
                GameObject triggerRef = AppSingleton<ObjectiveSystem>.GetInstance().RequestFinalObjectiveTrigger(gameObject);
                if (triggerRef != null)
                {
                    m_trigger = triggerRef.GetComponent<FinalObjectiveTrigger>();
                    m_trigger.Init(gameObject, GetTriggeringType(), m_nearRadius, m_rangeRadius);
                }
            }

        }
        else
        {
            if (m_trigger != null)
            {
                // The trigger is reset before it goes back to the system. The field is then
                // cleared so a later request can fetch a new one.
                m_trigger.PerformReset();
                AppSingleton<ObjectiveSystem>.GetInstance().ReleaseFinalObjectiveTrigger(gameObject);
                m_trigger = null;
            }
        }
    }

    public virtual Type GetTriggeringType()
    {
        return typeof(BirdController);
    }

    private void OnProgressNotifiedOnThisObjectiveTarget(int in_progressedBy, string in_targetDisplayNameKey, Vector3 in_position)
    {
        if(m_trigger != null)
        {
            // The origin link is cut and the colliders are disabled before release, so the
            // returned trigger no longer points at a target that has already progressed.
            m_trigger.SetOriginLink(null);
            m_trigger.DisableTrigger();
            AppSingleton<ObjectiveSystem>.GetInstance().ReleaseFinalObjectiveTrigger(gameObject);
            m_trigger = null;
        }

        if (IsActive() && m_deactivateOnProgressNotified)
            SetActive(false);

    }

    /**
     * VIRTUALS
    **/
    public virtual bool IsIncomingObjectQualifiedToCompleteObjective(GameObject in_object)
    {
        return true;
    }
    public void SetActive(bool in_active)
    {
        m_active = in_active;
    }

    public bool IsActive()
    {
        return m_active;
    }

    // unity Lifecycle
    protected sealed override void OnRoomUpdate()
    {
        // if true, move with us
        if (m_trigger != null)
        {
            // Copying position and rotation every frame keeps the trigger on an origin that moves.
            m_trigger.transform.position = gameObject.transform.position;
            m_trigger.transform.rotation = gameObject.transform.rotation;
        }
        else if (IsActive() && (m_alwaysRequestTrigger || AppSingleton<ObjectiveSystem>.GetInstance().GetRemainingObjectiveTargets() == 1.0f))
        {
            // Also covers the case where no trigger was obtained when the will-progress event
            // fired, for example because the system returned none.
            RequestTrigger(true);
        }
    }

    public FinalObjectiveTrigger GetFinalObjectiveTrigger()
    {
        return m_trigger;
    }
}
