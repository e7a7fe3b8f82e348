/*
 * Makes a pig react when a BirdController comes near it. Entering proximity plays a fright and
 * leaving plays a taunt. Each reaction plays at most once every 2 s.
 */
using UnityEngine;

public class PigProximityAnimationTrigger : ProximityDetectionTrigger {

    const float k_destructableFinalObjectiveTriggerColliderToNearRatio = 5.0f;
    const float k_destructableFinalObjectiveTriggerNearToRangeRatio = 2.0f;
    const float k_retriggerDelay = 2f;

    PigViewController m_pigViewController;

    float m_allowedTauntTriggerTime;
    float m_allowedFrightTriggerTime;

    protected sealed override void OnRoomStart()
    {
        CapsuleCollider cap = transform.parent.GetComponent<CapsuleCollider>();
        // The near radius is 5 capsule radii and the range radius is twice that. For example, a
        // capsule radius of 0.4 gives 2 and 4.
        float collRadius = cap.radius * 5f;
        float nearTriggerRadius = collRadius * 2f;

        SetNearTriggerRadius(collRadius);
        SetRangeTriggerRadius(nearTriggerRadius);

        m_pigViewController = GetComponentInParent<PigViewController>();

        OnObjectEntersProximity += new ObjectEntersProximity(PlayScaredAnim);
        OnObjectLeavesProximity += new ObjectLeavesProximity(PlayTauntAnim);

        m_trackEntries = true;

        m_TriggerType = typeof(BirdController);
    }

    protected sealed override void OnObjectDestroy()
    {
        // Removing new delegates for the same methods unsubscribes the ones added in OnRoomStart.
        OnObjectEntersProximity -= new ObjectEntersProximity(PlayScaredAnim);
        OnObjectLeavesProximity -= new ObjectLeavesProximity(PlayTauntAnim);
    }

    void PlayScaredAnim()
    {
        // The time fields start at 0, so the first reaction plays at once. Later repeats within 2
        // s are dropped, not queued.
        if (Time.time > m_allowedFrightTriggerTime)
        {
            m_pigViewController.ShowFright();
            m_allowedFrightTriggerTime = Time.time + k_retriggerDelay;
        }
    }

    void PlayTauntAnim()
    {
        if (Time.time > m_allowedTauntTriggerTime)
        {
            m_pigViewController.ShowTaunt();
            m_allowedTauntTriggerTime = Time.time + k_retriggerDelay;
        }
    }
}
