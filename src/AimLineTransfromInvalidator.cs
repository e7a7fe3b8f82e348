using UnityEngine;

/**
 * Invalidates Aim Lines as the object moves.
 *
 * Should be attached to the same object that the Aim Line Generator is attached to.
 */
public class AimLineTransfromInvalidator : AimLineInvalidator
{
    Transform m_transform;

    [Tooltip("Stops checking for transform changes during Deferred Time. Any changes will be picked up when Deferred Time ends")]
    public bool m_suspendDuringDeferredTime;

    //--------------------------------------------------------------------------------

    public override void OnAwake()
    {
        m_transform = transform;
    }

    //--------------------------------------------------------------------------------

    void Update()
    {
        // Movement during deferred time is ignored; hasChanged stays set, so the change is picked
        // up on the first frame after.
        if (m_suspendDuringDeferredTime && SceneSingleton<TimeScaleSystem>.GetInstance().IsDeferredTimeEnabled())
        {
            return;
        }

        if (m_transform.hasChanged)
        {
            Invalidate();
            // The flag is cleared after invalidating so each movement invalidates once and further
            // movement sets it again.
            m_transform.hasChanged = false;
        }
    }
}
