/*
 * Finds the nearest bird inside a forward-facing arc each time GetClosestBird is called. Every
 * call rebuilds the candidate list from the launcher system's spent launchables, plus its current
 * launchable if there is one. The result is stored in m_currentClosestBird and then returned.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class BirdDetector : RoomBehaviour
{
    LineRenderer m_lineRenderer;

    [Range(0.0f, 360.0f)]
    [Tooltip("The angle at the centre of the arc, defines the max angle at which birds will be spotted")]
    public float m_detectionArcAngle = 180.0f;
    
    [Tooltip("The distance the detection area extends out from the origin point")]
    public float m_detectionDistance = 10f;

    /// <summary>
    /// Reset to None at the start of each calculation, so it only ever holds a bird found by the
    /// most recent GetClosestBird call.
    /// </summary>
    Maybe<GameObject> m_currentClosestBird = Maybe<GameObject>.None();

    List<GameObject> m_birdsInRange = new List<GameObject>();

    protected sealed override void OnRoomAwake()
    {
        m_lineRenderer = gameObject.GetComponent<LineRenderer>();
        m_lineRenderer.enabled = false;
    }

    void CalculateClosestBird()
    {
        // The list is rebuilt on every call, so birds launched or spent since the last call are
        // picked up.
        m_birdsInRange.Clear();
        m_birdsInRange.AddRange(SceneSingleton<LauncherSystem>.GetInstance().GetSpentLaunchables());
        Maybe<GameObject> currentLaunchable = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable();
        if(currentLaunchable.HasValue())
        {
            m_birdsInRange.Add(currentLaunchable.GetValue());
        }

        Vector3 investigatorPosition = transform.position;
        Vector3 investigatorForward = transform.forward;

        m_currentClosestBird = Maybe<GameObject>.None();

        // Starts at the detection distance and shrinks to each accepted bird's distance, so one
        // test enforces both the range limit and the closest-so-far rule. A later bird at exactly
        // the same distance replaces an earlier one.
        float closestBirdMagnitude = m_detectionDistance;
        for(int i = 0; i < m_birdsInRange.Count; ++i)
        {
            Vector3 udVectorToBird = (m_birdsInRange[i].transform.position - investigatorPosition);
            float vectorToBirdMagnitude  = Mathf.Abs(udVectorToBird.magnitude);

            //first check if we're in the distance limit.
            if(vectorToBirdMagnitude <= closestBirdMagnitude)
            {
                // find the angle between the bird vector and the direction the investigator is facing.
                float dotProductWithFwd = Vector3.Dot(udVectorToBird.normalized, investigatorForward);
                // Acos of the dot product of two unit vectors gives 0 to 180 degrees. With the
                // default 180-degree arc, the test below accepts up to 90 degrees, that is
                // anything level with or ahead of the facing direction.
                float AngleToBirdRad = Mathf.Abs(Mathf.Acos(dotProductWithFwd));
                // convert to angle
                float AngleToBird = Mathf.Rad2Deg * AngleToBirdRad;

                //if we're within the forward viewing angle of the investigator, check if we are the closest bird to the investigator.
                if (AngleToBird <= m_detectionArcAngle / 2.0f)
                {
                    m_currentClosestBird = Maybe<GameObject>.Some(m_birdsInRange[i]);
                    closestBirdMagnitude = vectorToBirdMagnitude;
                }
            }
        }
    }

    public Maybe<GameObject> GetClosestBird()
    {
        // Each call runs a full scan, so asking twice in a frame recomputes the result.
        CalculateClosestBird();
        return m_currentClosestBird;
    }
}
