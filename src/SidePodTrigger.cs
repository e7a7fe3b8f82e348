/*
 * Tracks whether a roamer's side pod is inside any of its roaming zones by counting zone enters
 * and exits. When the count drops to zero, it reports to the parent RoamerController. The
 * direction set by the controller picks which exit method is called, and the controller polls
 * IsOutwithZones to decide when a turn may end.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class SidePodTrigger : RoomBehaviour
{
    public enum Direction
    {
        LEFT,
        RIGHT
    }

    private Direction m_turnDirection;
    /// <summary>
    /// Number of roaming zones the pod currently overlaps; overlapping zones keep it above zero
    /// while the pod crosses from one into the next.
    /// </summary>
    private int m_numZones = 0;
    private RoamerController m_roamerController = null;
    private Collider m_collider;
    private bool m_isOutwithZones = false;


    protected sealed override void OnRoomAwake()
    {
        m_roamerController = GetComponentInParent<RoamerController>();

        m_collider = GetComponent<Collider>();
        // Kept disabled until room start, so no trigger events reach the counter before then.
        m_collider.enabled = false;
    }

    protected sealed override void OnRoomStart()
    {
        m_collider.enabled = true;
    }

    void OnTriggerEnter(Collider in_collider)
    {
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        if(m_roamerController.m_inclusiveRoamingZones.Contains(in_collider))
        {
            ++m_numZones;
            // Entering any zone marks the pod as inside again, but the controller's exit flags
            // stay set until its turn completes.
            m_isOutwithZones = false;
        }
    }

    void OnTriggerExit(Collider in_collider)
    {
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        if (m_roamerController.m_inclusiveRoamingZones.Contains(in_collider))
        {
            --m_numZones;
        }

        // Checked after any trigger exit, not only zone exits, so a non-zone collider leaving
        // while the count is zero reports the exit again.
        if (m_numZones <= 0)
        {
            m_isOutwithZones = true;

            if(m_turnDirection == Direction.LEFT)
            {
                m_roamerController.RightSidePodExit();
            }
            else
            {
                m_roamerController.LeftSidePodExit();
            }
        }
    }

    public bool IsOutwithZones()
    {
        return m_isOutwithZones;
    }

    public void SetTurnDirection(Direction in_turnDirection)
    {
        m_turnDirection = in_turnDirection;
    }
}
