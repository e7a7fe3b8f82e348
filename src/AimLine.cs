using System.Collections.Generic;
using UnityEngine;

public class AimLine : MonoBehaviour
{
    public enum Mode
    {
        UNINITIALIZED,
        AIMING,
        TRAVELLING,
        COMPLETE,
        ABANDONED,
    }

    public class AimLineNode
    {
        public float m_time;
        public float m_distance;
        public Vector3 m_position = Vector3.zero;
        public Vector3 m_groundVector = Vector3.up;
        public Vector3 m_velocity = Vector3.zero;
        public int m_bounceCount;
        public bool m_isAirborne;
        public bool m_isBounce;
        public bool m_valid = true;

        public AimLineNode(float in_time,float in_distance,Vector3 in_pos,Vector3 in_ground,Vector3 in_vel, int in_bounceCount, bool in_airborne, bool in_bounce, bool in_valid)
        {
            m_time = in_time;
            m_distance = in_distance;
            m_position = in_pos;
            m_groundVector = in_ground;
            m_velocity = in_vel;
            m_bounceCount = in_bounceCount;
            m_isAirborne = in_airborne;
            m_isBounce = in_bounce;
            m_valid = in_valid;
        }
    }

    public enum TerminusType
    {
        UNTERMINATED,
        REST,
        EXTENT,
        BREAK,
        JUNCTION,
        TARGET,
    }

    public class AimLineEvent
    {
        public enum AimLineEventType
        {
            REBOUND,
            TRIGGER_ENTER,
            TRIGGER_EXIT,
        }

        public int m_nodeIndex;
        public AimLineEventType m_type;
        public bool m_observed;
        public GameObject m_target;
        public SimpleCollisionData m_collision;

        public AimLineEvent(int in_nodeIndex, AimLineEventType in_type, GameObject in_target, SimpleCollisionData in_collision, bool in_observed = false)
        {
            m_nodeIndex = in_nodeIndex;
            m_type = in_type;
            m_target = in_target;
            m_collision = in_collision;
            m_observed = in_observed;
        }
    }

    public delegate void EventChangedDelegate(AimLineEvent in_event, EventModification in_modification);
    public event EventChangedDelegate OnEventChanged = (AimLineEvent a, EventModification b) => { };

    public enum EventModification
    {
        ADDED,
        REMOVED,
        RESET,
        EDITED,
    }

    private TerminusType m_terminusType;
    private Object m_targetObject;
    private Mode m_mode;

    private List<AimLineNode> m_nodes = new List<AimLineNode>();
    private List<AimLineEvent> m_events = new List<AimLineEvent>();
    private Dictionary<AimLineInvalidator, List<int>> m_invalidators = new Dictionary<AimLineInvalidator, List<int>>();
    private int m_insertionPoint;

    private bool m_valid;
    private float m_radius;

    private int m_objectMask;
    private int m_observationMask;
    private int m_checkMask;

    private int m_generation;

    public void Reset()
    {
        for (int i = 0; i < m_events.Count; i++)
        {
            OnEventChanged(null, EventModification.RESET);
        }
        m_nodes.Clear();
        m_events.Clear();
        ClearInvalidators();
        m_insertionPoint = 0;
        m_mode = Mode.AIMING;
        m_valid = true;
        ++m_generation;
    }

    public void SetMode(Mode in_mode)
    {
        m_mode = in_mode;
    }

    public Mode GetMode()
    {
        return m_mode;
    }

    public void AddNodeForGeneratorStep(AimLineGenerator.GenerationStep in_step)
    {
        AimLineNode prevNode = m_insertionPoint > 0 ? m_nodes[m_insertionPoint - 1] : null;
        if (m_nodes.Count > m_insertionPoint)
        {
            AimLineNode nextNode = m_nodes[m_insertionPoint];
            if (prevNode != null)
            {
                nextNode.m_time = prevNode.m_time + in_step.m_step.m_time;
                nextNode.m_distance = prevNode.m_distance + in_step.m_step.m_distance;
                nextNode.m_bounceCount = prevNode.m_bounceCount + (in_step.m_rebound ? 1 : 0);
            }
            else
            {
                nextNode.m_time = in_step.m_step.m_time;
                nextNode.m_distance = in_step.m_step.m_distance;
                nextNode.m_bounceCount = (in_step.m_rebound) ? 1 : 0;
            }
            nextNode.m_position = in_step.m_position;
            nextNode.m_groundVector = in_step.m_airborne ? Vector3.zero : Vector3.up;
            nextNode.m_velocity = in_step.m_velocity;
            nextNode.m_isAirborne = in_step.m_airborne;
            nextNode.m_isBounce = in_step.m_rebound;
        }
        else
        {
            m_nodes.Add(
                new AimLineNode(
                    in_time: prevNode != null ? prevNode.m_time + in_step.m_step.m_time : 0 + in_step.m_step.m_time,
                    in_distance: prevNode != null ? prevNode.m_distance + in_step.m_step.m_distance : 0 + in_step.m_step.m_distance,
                    in_pos: in_step.m_position,
                    in_ground: in_step.m_airborne ? Vector3.zero : Vector3.up,
                    in_vel: in_step.m_velocity,
                    in_bounceCount: prevNode != null ? prevNode.m_bounceCount + (in_step.m_rebound ? 1 : 0) : 0 + (in_step.m_rebound ? 1 : 0),
                    in_airborne: in_step.m_airborne,
                    in_bounce: in_step.m_rebound,
                    in_valid: true)
            );
        }
        in_step.m_nodeLink = m_insertionPoint;
        ++m_insertionPoint;
    }

    public void AddEvent(AimLineEvent.AimLineEventType in_type, GameObject in_target, SimpleCollisionData in_collision)
    {
        AimLineEvent newEvent = new AimLineEvent((m_insertionPoint - 1), in_type, in_target, in_collision);
        m_events.Add(newEvent);
        OnEventChanged(newEvent, EventModification.ADDED);
    }

    public void AddEvent(AimLineEvent in_event)
    {
        in_event.m_nodeIndex = m_insertionPoint - 1;
        m_events.Add(in_event);
        OnEventChanged(in_event, EventModification.ADDED);
    }

    public bool AddInvalidator(AimLineInvalidator in_invalidator)
    {
        if (m_insertionPoint <= 0) return false;
        List<int> nodes;
        if (!m_invalidators.TryGetValue(in_invalidator, out nodes))
        {
            nodes = new List<int>();
            m_invalidators[ in_invalidator ] = nodes;
            in_invalidator.OnInvalid += OnInvalidated;
        }
        nodes.Add(m_insertionPoint - 1);
        return true;
    }

    public bool FillInvalidatorToInsertionPoint(AimLineInvalidator in_invalidator)
    {
        List<int> nodes;
        if (m_invalidators.TryGetValue(in_invalidator, out nodes))
        {
            for (int i = nodes[nodes.Count - 1] + 1; i < m_insertionPoint; ++i)
            {
                nodes.Add( i );
            }
            return true;
        }
        else
        {
            LogUtils.WarningLog("Trying to fill Invalidator without starting point");
            return false;
        }
    }

    public void SetTerminusType(TerminusType in_type)
    {
        m_terminusType = in_type;
    }

    public TerminusType GetTerminusType()
    {
        return m_terminusType;
    }

    public void SetTerminusObject(Object in_object)
    {
        m_targetObject = in_object;
    }

    public Object GetTerminusObject()
    {
        return m_targetObject;
    }

    public void ClearInvalidators()
    {
        foreach( KeyValuePair<AimLineInvalidator, List<int>> invalidator in m_invalidators )
        {
            invalidator.Key.OnInvalid -= OnInvalidated;
        }
        m_invalidators.Clear();
    }

    public void OnInvalidated(AimLineInvalidator in_invalidator)
    {
        switch (m_mode)
        {
        case Mode.AIMING:
            m_valid = false;
            break;
        case Mode.TRAVELLING:
            {
                List<int> indices;
                if (m_invalidators.TryGetValue(in_invalidator, out indices))
                {
                    for (int i = 0; i < indices.Count; ++i)
                    {
                        if (indices[i] < m_insertionPoint)
                        {
                            m_nodes[indices[i]].m_valid = false;
                        }
                    }
                }
            }
            break;
        case Mode.COMPLETE:
        case Mode.ABANDONED:
            // Aim lines are safely outside of bounds of geometry at this point.
            // This is where VFX can be triggered and we will need to guard against this there.
            break;
        }
    }
    
    public float GetTotalTime()
    {
        int index = m_insertionPoint - 1;
        return index >= 0? m_nodes[index].m_time : 0.0f;
    }

    public float GetTotalDistance()
    {
        int index = m_insertionPoint - 1;
        return index >= 0 ? m_nodes[index].m_distance : 0.0f;
    }

    public int GetNodeCount()
    {
        return m_nodes != null ? m_nodes.Count : 0;
    }

    public int GetEventCount()
    {
        return m_events.Count;
    }

    public void TrimNodesAfterInsertionPoint()
    {
        if( m_insertionPoint < m_nodes.Count)
        {
            m_nodes.RemoveRange(
                index: m_insertionPoint,
                count: m_nodes.Count - m_insertionPoint
            );
        }
    }

    public void RemoveEventsAfterInsertionPoint()
    {
        while(m_events.Count > 0 && m_events[m_events.Count-1].m_nodeIndex >= m_insertionPoint)
        {
            OnEventChanged(m_events[m_events.Count - 1], EventModification.REMOVED);
            m_events.RemoveAt(m_events.Count-1);
        }
    }

    public int RollBackToIndexWithDistanceOffset(int in_index,float in_distance)
    {
        AimLineNode node = m_nodes[in_index];
        float endDistance = node.m_distance + in_distance;
        int best = in_index;
        while(best < m_nodes.Count && m_nodes[best].m_distance < endDistance)
        {
            ++best;
        }
        m_insertionPoint = best;
        RemoveEventsAfterInsertionPoint();
        return best;
    }

    public int GetInsertionPoint()
    {
        return m_insertionPoint;
    }

    public AimLineNode GetNodeAtIndex(int in_index)
    {
        return m_nodes[in_index];
    }

    public AimLineEvent GetEventAtIndex(int in_index)
    {
        return m_events[in_index];
    }

    public int GetIndexOfNextEventForNode(int in_nodeIndex,bool in_inclusive)
    {
        for(int i = 0; i < m_events.Count; ++i)
        {
            if(m_events[i].m_nodeIndex >= in_nodeIndex + (in_inclusive ? 0 : 1))
            {
                return i;
            }
        }
        return m_events.Count;
    }

    public void GetNodeZeroEvents(List<AimLineEvent> out_events)
    {
        for(int i = 0; i < m_events.Count && m_events[i].m_nodeIndex == 0; ++i)
        {
            out_events.Add(m_events[i]);
        }
    }

    public float GetTimeAtInsertionPoint()
    {
        return m_insertionPoint > 0 ? m_nodes[m_insertionPoint - 1].m_time : 0.0f;
    }

    public float GetDistanceAtInsertionPoint()
    {
        return m_insertionPoint > 0 ? m_nodes[m_insertionPoint - 1].m_distance : 0.0f;
    }

    public int GetNumBouncesAtInsertionPoint()
    {
        return m_insertionPoint > 0 ? m_nodes[m_insertionPoint - 1].m_bounceCount : 0;
    }

    public float GetSpeedAtInsertionPoint()
    {
        return m_insertionPoint > 0 ? m_nodes[m_insertionPoint - 1].m_velocity.magnitude : 0.0f;
    }

    public Vector3 GetInitialVelocity()
    {
        return m_nodes.Count == 0? Vector3.zero : m_nodes[0].m_velocity;
    }

    public bool IsValid()
    {
        return m_valid;
    }

    public void SetRadius(float in_radius)
    {
        m_radius = in_radius;
    }

    public float GetRadius()
    {
        return m_radius;
    }

    public AimLineIterator CreateIterator()
    {
        return new AimLineIterator(this);
    }

    public void ReduceExtents(AimLineGenerator.ExtentParameters out_extents)
    {
        out_extents.m_maxTime = Mathf.Max(out_extents.m_maxTime - GetTotalTime(), 0.0f);
        out_extents.m_maxDistance = Mathf.Max(out_extents.m_maxDistance - GetTotalDistance(), 0.0f);
        out_extents.m_maxBounces = Mathf.Max(out_extents.m_maxBounces - GetNumBouncesAtInsertionPoint(), 0);
    }

    public int GetObjectMask()
    {
        return m_objectMask;
    }

    public void SetObjectMask(int in_mask)
    {
        m_objectMask = in_mask;
    }

    public int GetObservationMask()
    {
        return m_observationMask;
    }

    public void SetObservationMask(int in_mask)
    {
        m_observationMask = in_mask;
    }

    public int GetCheckMask()
    {
        return m_checkMask;
    }

    public void SetCheckMask(int in_mask)
    {
        m_checkMask = in_mask;
    }

    public void DebugVisualise()
    {
#if !FASTMETRICREBUILD && UNITY_EDITOR
        Vector3 testPosition = AppSingleton<CharacterStateMachine>.GetInstance().GetComponent<Transform>().position;
        const float kTestSize = 0.01f;
        Gizmos.DrawWireCube(testPosition, new Vector3(kTestSize, kTestSize, kTestSize));
        for (int i = 0; i < m_nodes.Count; ++i)
        {
            if (i > 0)
            {
                UnityEditor.Handles.color = m_nodes[i].m_valid ? Color.blue : Color.red;
                UnityEditor.Handles.DrawLine(m_nodes[i].m_position, m_nodes[i - 1].m_position);
            }
            Gizmos.DrawLine(m_nodes[i].m_position,m_nodes[i].m_position + Vector3.up);
        }

        for (int i = 0; i < m_events.Count; ++i)
        {
            Gizmos.color = Color.red;
            if (m_nodes[m_events[i].m_nodeIndex].m_valid)
            {
                Gizmos.DrawIcon(m_nodes[m_events[i].m_nodeIndex].m_position, "MineSymbol");
            }
        }

        if(m_insertionPoint < m_nodes.Count)
        {
            Gizmos.color = m_valid ? Color.white : Color.red;
            Gizmos.DrawIcon(m_nodes[m_insertionPoint].m_position, "MoveToExtents");
        }

        if(m_terminusType == TerminusType.TARGET)
        {
            if(m_targetObject is SimpleCollisionData)
            {
                SimpleCollisionData targetNode = m_targetObject as SimpleCollisionData;
                Gizmos.color = Color.magenta;
                Gizmos.DrawWireSphere(targetNode.m_position, 0.4f);
            }
        }
#endif
    }

    public int GetGeneration()
    {
        return m_generation;
    }
}
