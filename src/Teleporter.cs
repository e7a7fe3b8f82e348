/*
 * Moves its object between the transforms in m_warpLocations whenever a random wait runs out. Each
 * new location is picked either in order or at random, and locations whose surroundings overlap
 * ground or slope colliders are skipped. The update loop counts down only in IDLE. Teleport
 * switches to TELEPORTING and starts zero-length DOTween moves whose completion callback returns
 * to IDLE and rolls the next wait.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Teleporter : RoomBehaviour
{
    public enum TeleporterState
    {
        IDLE,
        TELEPORTING
    }

    public enum TeleportPattern
    {
        SEQUENTIAL,
        RANDOM
    }

    [Tooltip("Locations the teleporter will warp to")]
    public Transform[] m_warpLocations;

    [Tooltip("Minimum time the object will wait before teleporting")]
    [Range(0.5f, 9.9f)]
    public float m_minWaitTime;

    [Tooltip("Maximum time the object will wait before teleporting")]
    [Range(0.5f, 10.0f)]
    public float m_maxWaitTime;

    [Tooltip("The pattern for choosing the next warp location")]
    public TeleportPattern m_pattern;

    private int m_warpIndex;
    /// <summary>
    /// Starts at 0, so the first teleport happens on the first update with a positive delta time.
    /// </summary>
    private float m_currWaitTime;
    private const float k_teleportationTime = 0;

    private Collider m_collider;

    private TeleporterState m_state = TeleporterState.IDLE;

    protected sealed override void OnRoomAwake()
    {
        m_collider = transform.GetComponent<Collider>();
    }

    protected sealed override void OnRoomUpdate()
    {
        switch(m_state)
        {
            case TeleporterState.IDLE:
                // Counts down only while idle; no time is consumed while a move is in flight.
                m_currWaitTime -= Time.getDeltaTime(Time.Channel.GAME);
                if(m_currWaitTime < 0)
                {
                    Teleport(m_pattern);
                }
                break;
            default:
                break;
        }
    }

    private void Teleport(TeleportPattern in_pattern)
    {
        // The current transform is the fallback destination if the pattern matches no case.
        Transform destination = transform;

        switch (in_pattern)
        {
            case TeleportPattern.RANDOM:
                Transform[] validLocations = GetValidLocations();
                if (validLocations.Length == 0)
                {
                    // With no free location, the teleporter stays IDLE and, since the wait is
                    // already negative, tries again on the next update.
                    return;
                }

                // Adds a random offset to the current index and wraps it; with 4 valid locations,
                // index 1 and a roll of 3, the result is 0.
                int i = (m_warpIndex + UnityEngine.Random.Range(0, validLocations.Length)) % validLocations.Length;
                if (i == m_warpIndex)
                {
                    //step so we don't have ot same destination as the warp start
                    ++i;
                }

                // Wraps again so the step past the current index stays within the array.
                m_warpIndex = i % validLocations.Length;
                destination = validLocations[m_warpIndex];
                break;
            case TeleportPattern.SEQUENTIAL:
                destination = GetNextAvailablePosition();
                break;
        }

        m_state = TeleporterState.TELEPORTING;

        transform.DORotate(destination.rotation.eulerAngles, k_teleportationTime);
        // The state returns to IDLE only from this tween's completion callback.
        transform.DOMove(destination.position, k_teleportationTime, false).OnComplete(OnTeleportComplete);
    }

    private void OnTeleportComplete()
    {
        m_state = TeleporterState.IDLE;
        // Each new wait is drawn between the min and max wait times.
        m_currWaitTime = UnityEngine.Random.Range(m_minWaitTime, m_maxWaitTime);
    }

    private Transform[] GetValidLocations()
    {
        List<Transform> valid = new List<Transform>();
        Bounds bounds = m_collider.GetBounds();
        // A location counts as occupied if a sphere of half the collider's z size at it overlaps
        // ground or slope.
        float searchRadius = bounds.size.z * 0.5f;

        for (int i = 0; i < m_warpLocations.Length; ++i)
        {
            if (m_warpLocations[i] == null)
            {
                continue;
            }
            if (!PhysicsUtils.SphereContainsColliders(gameObject.layer, m_warpLocations[i].position, searchRadius, true, LayerConstant.GROUND, LayerConstant.SLOPE))
            {
                valid.Add(m_warpLocations[i]);
            }
        }

        return valid.ToArray();
    }

    private Transform GetNextAvailablePosition()
    {
        int prevIndex = m_warpIndex;
        Bounds bounds = m_collider.GetBounds();
        float searchRadius = bounds.size.z * 0.5f;
        for (int i = 0; i < m_warpLocations.Length; ++i)
        {
            // Starts one past the current index and wraps, testing the current index last; with 3
            // locations and index 2, it checks 0, 1, then 2.
            prevIndex = (prevIndex + 1) % m_warpLocations.Length;
            if (m_warpLocations[prevIndex] == null)
            {
                continue;
            }
            if(!PhysicsUtils.SphereContainsColliders(LayerConstant.DEFAULT, m_warpLocations[prevIndex].position, searchRadius, true, LayerConstant.GROUND, LayerConstant.SLOPE))
            {
                m_warpIndex = prevIndex;
                break;
            }
        }
        // If no location is free, the index is unchanged and the current location is returned.
        return (m_warpLocations[m_warpIndex]);
    }
}
