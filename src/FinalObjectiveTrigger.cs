/*
 * Specialises a ProximityDetectionTrigger for one final objective origin. Init links the origin,
 * sets the component type to detect and the near and range radii, then enables both colliders; a
 * reset unlinks and disables them. Each check pass drops destroyed objects, then estimates
 * horizontal movement since the last pass for each qualifying object inside. An object is marked
 * near when it is inside the near sphere or its path ray hits the near collider. Changes into and
 * out of the near list are reported to ObjectiveSystem.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class FinalObjectiveTrigger : ProximityDetectionTrigger
{
    /*
     * ProximityDetectionTrigger overrides
     */

    public void Init(GameObject in_origin, Type in_triggerType, float in_nearRadius, float in_rangeRadius)
    {
        CacheReferences();

        SetOriginLink(in_origin);

        m_TriggerType = in_triggerType;
        SetNearTriggerRadius(in_nearRadius);
        SetRangeTriggerRadius(in_rangeRadius);

        EnableTrigger();
    }

    public override void OnDetectionTriggerReset()
    {
        SetOriginLink(null);

        DisableTrigger();
    }

    public void SetOriginLink(GameObject in_origin)
    {
        m_originLink = in_origin;
        // Keeps the cached origin component in step with the link; a null link clears both.
        m_origin = (m_originLink == null) ? null : in_origin.GetComponent<FinalObjectiveOrigin>();
    }

    public GameObject GetOriginLink()
    {
        return m_originLink;
    }

    public void EnableTrigger()
    {
        m_rangeTrigger.enabled  = true; 
        m_nearTrigger.enabled   = true;
    }

    public void DisableTrigger()
    {
        m_rangeTrigger.enabled = false;
        m_nearTrigger.enabled = false;
    }

    protected override void CheckForPotentialObjectsOnTarget()
    {
        // purge dead valid objs
        for (int i = m_validObjectsInside.Count - 1; i >= 0; i--)
        {
            // The loop walks backwards so RemoveAt doesn't skip the element that moves into the
            // removed slot.
            if (m_validObjectsInside[i].m_object == null)
            {
                m_validObjectsInside.RemoveAt(i);
            }
        }

        // purge dead near objs
        for (int i = m_nearObjects.Count - 1; i >= 0; i--)
        {
            if (m_nearObjects[i] == null)
            {
                m_nearObjects.RemoveAt(i);
            }
        }

        for (int i = 0; i < m_validObjectsInside.Count; i++)
        {
            // A disqualified object leaves the near list and is reported only if it was in it. Its
            // last position is not updated.
            if (!m_origin.IsIncomingObjectQualifiedToCompleteObjective(m_validObjectsInside[i].m_object))
            {
                if (m_nearObjects.Remove(m_validObjectsInside[i].m_object))
                    AppSingleton<ObjectiveSystem>.GetInstance().OnObjectNoLongerNearFinalObjective(m_validObjectsInside[i].m_object, this, m_originLink);
                continue;
            }

            // Predict incoming object for Near status
            Vector3 currentPos = m_validObjectsInside[i].m_object.transform.position;
            Vector3 lastPos = m_validObjectsInside[i].m_lastPosition;
            // Velocity is the displacement per pass with height removed. Example: moving from
            // (0,5,0) to (1,7,2) gives (1,0,2).
            Vector3 vel = currentPos - lastPos;
            vel.y = 0;

            bool isNear = false;

            // A stationary object is never near, even inside the near sphere, and leaves the near
            // list on this pass.
            bool travelling = vel.sqrMagnitude != 0.0f;
            if (travelling)
            {
                Vector3 _delta = (m_nearTrigger.bounds.center - currentPos);
                if (_delta.magnitude <= m_nearTrigger.radius)
                {
                    isNear = true;
                }
                else
                {
                    Ray ray = new Ray(currentPos, vel.normalized);
                    RaycastHit hit;
                    // check that the path actually intersects the near radius
                    if (m_nearTrigger.Raycast(ray, out hit, m_rangeTrigger.radius))
                    {
                        // The ray length is the range radius, so a path that reaches the near
                        // collider only beyond that distance doesn't count.
                        isNear = true;
                    }
                }
            }

            if (isNear && !m_nearObjects.Contains(m_validObjectsInside[i].m_object))
            {
                m_nearObjects.Add(m_validObjectsInside[i].m_object);
                AppSingleton<ObjectiveSystem>.GetInstance().OnObjectNearFinalObjective(m_validObjectsInside[i].m_object, this, m_originLink);
            }
            else if (!isNear && m_nearObjects.Contains(m_validObjectsInside[i].m_object))
            {
                m_nearObjects.Remove(m_validObjectsInside[i].m_object);
                AppSingleton<ObjectiveSystem>.GetInstance().OnObjectNoLongerNearFinalObjective(m_validObjectsInside[i].m_object, this, m_originLink);
            }

            // Stored so the next pass can compute the displacement.
            m_validObjectsInside[i].m_lastPosition = currentPos;
        }
    }
}
