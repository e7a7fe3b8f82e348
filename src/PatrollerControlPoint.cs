/*
 * Keeps a control point placed on its parent CurvySpline at a 0-to-1 position, and carries a list
 * of patroller commands.
 */
using System;
using UnityEngine;

public class PatrollerControlPoint : RoomBehaviour
{
    [Tooltip("The position of the control point on the spline")]
    [Range(0.0f, 1.0f)]
    public float m_DistanceFromSplineOrigin;
    [Tooltip("The list of commands for the patroller")]
    public PatrollerController.CommandData[] m_commands;

    private CurvySpline m_spline;

    protected sealed override void OnRoomAwake()
    {
        // Outside play mode m_spline stays null, so the position is never updated.
        if (Application.isPlaying)
        {
            m_spline = transform.parent.GetComponent<CurvySpline>();
        }
    }

    protected sealed override void OnRoomUpdate()
    {
        if ((m_spline != null) && m_spline.IsInitialized)
        {
            transform.position = m_spline.Interpolate(m_DistanceFromSplineOrigin);
        }
    }
}
