/*
 * Walks a cursor along an AimLine's nodes by time, distance or bounce count. The cursor state is
 * the left node index, a 0–1 tween toward the next node, and the interpolated time and distance.
 * Time and distance seeks step node by node in either direction and append events attached to the
 * nodes they pass to a caller's list. They return bit flags for running off either end or crossing
 * invalid nodes, while bounce seeks snap to whole nodes. The getters read the current node or
 * blend it with the next, and IsExpired reports whether the line's generation has moved since this
 * iterator captured it.
 */
using UnityEngine;
using System.Collections.Generic;
 
 
/// <summary>
///  An iterator over a control AimLine. Multiple iterators can be ran over the AimLine simultaneously.
/// </summary>
public class AimLineIterator
{
    /// <summary>
    ///  This is returned when seeking hits the end of the line
    /// </summary>
    public const int k_returnFlags_endOfLine = 1;
    /// <summary>
    /// this is returned if the iterator seeks accross on invalid group of nodes
    /// </summary>
    public const int k_returnFlags_invalid = 2;

    /// <summary>
    /// Shared rather than owned: several iterators can read the same line at once, and every seek
    /// and getter reads its nodes directly instead of caching them.
    /// </summary>
    private AimLine m_aimLine;
    /// <summary>
    /// Node at or before the current position; the position lies between this node and the next,
    /// weighted by m_tween.
    /// </summary>
    private int m_nodeIndex;
    
    /// <summary>
    /// Cursor into the line's event list: while moving forward it is the next event not yet
    /// reported, and after turning backward it is shifted down one to the last event already
    /// passed.
    /// </summary>
    private int m_nextEventIndex;

    /// <summary>
    /// Direction of the last time or distance seek, kept so a reversal can shift m_nextEventIndex
    /// by one.
    /// </summary>
    private bool m_iteratingBackwards;

    /// <summary>
    /// 0 at m_nodeIndex, rising toward 1 at the next node; it is kept at 0 whenever the cursor sits
    /// on the last filled node.
    /// </summary>
    private float m_tween;
    private float m_time;
    private float m_distance;
    /// <summary>
    /// Line generation captured at construction or copy; compared in IsExpired.
    /// </summary>
    private int m_generation;

    
    /// <summary>
    /// Starts on node 0 with time and distance set to zero rather than read from node 0.
    /// </summary>
    public AimLineIterator( AimLine in_aimLine )
    {
        m_aimLine = in_aimLine;
        m_generation = m_aimLine.GetGeneration();
        m_nodeIndex = 0;
        m_nextEventIndex = 0;
        m_tween = 0.0f;
        m_time = 0.0f;
        m_distance = 0.0f;
        m_iteratingBackwards = false;
    }
    
    /// <summary>
    /// Lands exactly on a node, copies that node's time and distance, and takes the event cursor
    /// from the line for that node.
    /// </summary>
    public AimLineIterator( AimLine in_aimLine, int in_nodeIndex )
    {
        m_aimLine = in_aimLine;
        m_generation = m_aimLine.GetGeneration();
        // Clamped only from above, to the last node.
        m_nodeIndex = Mathf.Min( in_nodeIndex, m_aimLine.GetNodeCount() - 1 );
        AimLine.AimLineNode l_node = m_aimLine.GetNodeAtIndex( m_nodeIndex );
        m_distance = l_node.m_distance;
        m_time = l_node.m_time;
        m_tween = 0.0f;
        m_nextEventIndex = m_aimLine.GetIndexOfNextEventForNode( m_nodeIndex, true );
        m_iteratingBackwards = false;
    }
    
    /// <summary>
    /// Copies the whole cursor state so the copy can be seeked independently over the same line,
    /// for example to look ahead without moving the original.
    /// </summary>
    public AimLineIterator( AimLineIterator in_from )
    {
        m_aimLine = in_from.m_aimLine;
        m_generation = in_from.m_generation;
        m_nodeIndex = in_from.m_nodeIndex;
        m_nextEventIndex = in_from.m_nextEventIndex;
        m_tween = in_from.m_tween;
        m_time = in_from.m_time;
        m_distance = in_from.m_distance;
        m_iteratingBackwards = in_from.m_iteratingBackwards;
    }
    
    /// <summary>
    /// Relative seek: adding 0.5 to a time of 1.2 seeks to 1.7, and a negative amount seeks
    /// backward.
    /// </summary>
    public int AddTime( float in_amount, List< AimLine.AimLineEvent > out_events = null )
    {
        return SeekTime( m_time + in_amount, out_events );
    }
    
    public int AddDistance( float in_amount, List< AimLine.AimLineEvent > out_events = null  )
    {
        return SeekDistance( m_distance + in_amount, out_events );
    }
    
    /// <summary>
    /// Add (or subtract) the current number of bounces by in_amount
    /// </summary>
    public int AddBounces( int in_amount )
    {
        // Counted from the current node's bounce count, not from the partially travelled segment.
        return SeekBounce( m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_bounceCount + in_amount );
    }
    
    private bool NodeIndexWithinRange() // Sanity check to make sure we aren't seeking out of bounds.
    {
        return m_aimLine == null ? false : m_nodeIndex >= 0 && m_nodeIndex < m_aimLine.GetNodeCount();
    }
    
    /// <summary>
    /// Seeks the Iterator to the given time location on the path
    /// </summary>
    public int SeekTime( float in_newValue, List< AimLine.AimLineEvent > out_events = null )
    {
        // Flags are ORed together, so one seek can return both endOfLine and invalid (value 3).
        int l_returnFlags = 0;

        bool l_newIterating = in_newValue < m_time;
        // On turning backward, the cursor steps down so that it points at the last event already
        // reported.
        if( l_newIterating && !m_iteratingBackwards ) { m_nextEventIndex--; }
        else if( !l_newIterating && m_iteratingBackwards )
        {
            // On turning forward, the cursor steps back up. If a backward pass had left it at -1,
            // it lands on 0, so event 0 is reported here and skipped, because the forward loop
            // reports events only when it steps onto a new node.
            m_nextEventIndex++; if( m_nextEventIndex == 0 && m_aimLine.GetEventCount() > 0 ) { if( out_events != null ) { out_events.Add( m_aimLine.GetEventAtIndex( m_nextEventIndex ) ); } m_nextEventIndex++; }
        }
        m_iteratingBackwards = l_newIterating;
        // Backward pass: each node whose time is past the target is left, and its events are
        // reported before stepping back, so events arrive in reverse order.
        while( m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_time > in_newValue )
        {
            // Target lies before the first node, so the cursor clamps to node 0, reports that
            // node's remaining events and flags endOfLine.
            if( m_nodeIndex == 0 )
            {
                m_tween = 0.0f;
                m_time = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_time;
                m_distance = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_distance;
                while( m_nextEventIndex >= 0 && m_aimLine.GetEventAtIndex( m_nextEventIndex ).m_nodeIndex == m_nodeIndex )
                {
                    if( out_events != null ) { out_events.Add( m_aimLine.GetEventAtIndex( m_nextEventIndex ) ); }
                    m_nextEventIndex--;
                }
                if( !m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_valid )
                {
                    l_returnFlags |= k_returnFlags_invalid;
                }
                l_returnFlags |= k_returnFlags_endOfLine;
                return l_returnFlags;
            }
            while( m_nextEventIndex >= 0 && m_nextEventIndex >= 0 && m_aimLine.GetEventAtIndex( m_nextEventIndex ).m_nodeIndex == m_nodeIndex )
            {
                if( out_events != null ) { out_events.Add( m_aimLine.GetEventAtIndex( m_nextEventIndex ) ); }
                m_nextEventIndex--;
            }
            m_nodeIndex--;
            if( !m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_valid )
            {
                l_returnFlags |= k_returnFlags_invalid;
            }
        }
        // Forward pass, which stops before GetInsertionPoint(), the end of the filled nodes. A
        // node whose time equals the target is stepped onto, and its events are reported.
        while( m_aimLine.GetInsertionPoint() > m_nodeIndex + 1 && m_aimLine.GetNodeAtIndex( m_nodeIndex + 1 ).m_time <= in_newValue )
        {
            m_nodeIndex++;
            while( m_nextEventIndex < m_aimLine.GetEventCount() && m_aimLine.GetEventAtIndex( m_nextEventIndex ).m_nodeIndex == m_nodeIndex )
            {
                if( out_events != null ) { out_events.Add( m_aimLine.GetEventAtIndex( m_nextEventIndex ) ); }
                m_nextEventIndex++;
            }
            if( !m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_valid )
            {
                l_returnFlags |= k_returnFlags_invalid;
            }
        }
        // On the last filled node there is no next node to blend toward. The cursor snaps to it,
        // and endOfLine is set only if the target lay beyond it.
        if( m_nodeIndex == m_aimLine.GetInsertionPoint() - 1 )
        {
            m_tween = 0.0f;
            m_time = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_time;
            m_distance = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_distance; 
            if( !m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_valid ) { l_returnFlags |= k_returnFlags_invalid; }
            if( m_time < in_newValue ) { l_returnFlags |= k_returnFlags_endOfLine; }    
            return l_returnFlags;    
        }
        float l_leftTime = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_time;
        float l_rightTime = m_aimLine.GetNodeAtIndex( m_nodeIndex + 1 ).m_time;
        float l_leftDistance = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_distance;
        float l_rightDistance = m_aimLine.GetNodeAtIndex( m_nodeIndex + 1 ).m_distance;
        // Example: left time 1.0, right time 1.5, target 1.2 gives tween 0.4, and distances 2 and
        // 4 then blend to 2.8.
        m_tween = ( in_newValue - l_leftTime ) / ( l_rightTime - l_leftTime );
        m_time = in_newValue;
        m_distance = l_leftDistance * ( 1.0f - m_tween ) + l_rightDistance * m_tween;
        // The next node is checked only once the cursor has actually left the left node; exactly
        // on it, nothing is flagged here.
        if( m_tween > 0.0f && !m_aimLine.GetNodeAtIndex( m_nodeIndex + 1 ).m_valid )
        {
            l_returnFlags |= k_returnFlags_invalid;
        }
        return l_returnFlags;
    }
    
    /// <summary>
    /// Seeks the Iterator to the given distance location on the path
    /// </summary>
    public int SeekDistance( float in_newValue,  List< AimLine.AimLineEvent > out_events = null )
    {
        int l_returnFlags = 0;

        // Same steps as SeekTime, with distance as the key and time interpolated from it.
        bool l_newIterating = in_newValue < m_distance;
        if( l_newIterating && !m_iteratingBackwards ) 
        { 
            m_nextEventIndex--; 
        }
        else if( !l_newIterating && m_iteratingBackwards )
        {
            m_nextEventIndex++; if( m_nextEventIndex == 0 && m_aimLine.GetEventCount() > 0 ) { if( out_events != null ) { out_events.Add( m_aimLine.GetEventAtIndex( m_nextEventIndex ) ); } m_nextEventIndex++; }
        }
        m_iteratingBackwards = l_newIterating;
        while( m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_distance > in_newValue )
        {
            if( m_nodeIndex == 0 )
            {
                m_tween = 0.0f;
                m_time = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_time;
                m_distance = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_distance;
                while( m_nextEventIndex >= 0 && m_aimLine.GetEventAtIndex( m_nextEventIndex ).m_nodeIndex == m_nodeIndex )
                {
                    if( out_events != null ) { out_events.Add( m_aimLine.GetEventAtIndex( m_nextEventIndex ) ); }
                    m_nextEventIndex--;
                }
                if( !m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_valid )
                {
                    l_returnFlags |= k_returnFlags_invalid;
                }
                l_returnFlags |= k_returnFlags_endOfLine;
                return l_returnFlags;
            }
            while( m_nextEventIndex >= 0 && m_nextEventIndex >= 0 && m_aimLine.GetEventAtIndex( m_nextEventIndex ).m_nodeIndex == m_nodeIndex )
            {
                if( out_events != null ) { out_events.Add( m_aimLine.GetEventAtIndex( m_nextEventIndex ) ); }
                m_nextEventIndex--;
            }
            m_nodeIndex--;
            if( !m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_valid )
            {
                l_returnFlags |= k_returnFlags_invalid;
            }
        }
        while( m_aimLine.GetInsertionPoint() > m_nodeIndex + 1 && m_aimLine.GetNodeAtIndex( m_nodeIndex + 1 ).m_distance <= in_newValue )
        {
            m_nodeIndex++;
            while( m_nextEventIndex < m_aimLine.GetEventCount() && m_aimLine.GetEventAtIndex( m_nextEventIndex ).m_nodeIndex == m_nodeIndex )
            {
                if( out_events != null ) { out_events.Add( m_aimLine.GetEventAtIndex( m_nextEventIndex ) ); }
                m_nextEventIndex++;
            }
            if( !m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_valid )
            {
                l_returnFlags |= k_returnFlags_invalid;
            }
        }
        if( m_nodeIndex == m_aimLine.GetInsertionPoint() - 1 )
        {
            m_tween = 0.0f;
            m_time = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_time;
            m_distance = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_distance;  
            if( !m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_valid ) { l_returnFlags |= k_returnFlags_invalid; }
            if( m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_distance < in_newValue ) { l_returnFlags |= k_returnFlags_endOfLine; }    
            return l_returnFlags;    
        }
        float l_leftDistance = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_distance;
        float l_nextDistance = m_aimLine.GetNodeAtIndex( m_nodeIndex + 1 ).m_distance;
        float l_leftTime = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_time;
        float l_nextTime = m_aimLine.GetNodeAtIndex( m_nodeIndex + 1 ).m_time;
        // Example: left distance 2, next distance 4, target 3 gives tween 0.5, and times 1.0 and
        // 1.5 then blend to 1.25.
        m_tween = ( in_newValue - l_leftDistance ) / ( l_nextDistance - l_leftDistance );
        m_distance = in_newValue;
        m_time = l_leftTime * ( 1.0f - m_tween ) + l_nextTime * m_tween;
        if( m_tween > 0.0f && !m_aimLine.GetNodeAtIndex( m_nodeIndex + 1 ).m_valid ) 
        { 
            l_returnFlags |= k_returnFlags_invalid; 
        }
        return l_returnFlags;
    
    }
    
    /// <summary>
    /// Seeks the Iterator to the given bounce location on the path
    /// </summary>
    public int SeekBounce( int in_bounce )
    {
        int l_returnFlags = 0;

        // Bounce seeking snaps to whole nodes, resetting the tween and event cursor; it reports no
        // events or invalid stretches.
        int l_leftBounce = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_bounceCount;
        // Forward: advance until a node with at least the requested bounces or the last filled
        // node is reached; endOfLine means even that node has fewer.
        if( l_leftBounce < in_bounce )
        {
            while( m_nodeIndex < m_aimLine.GetInsertionPoint() - 1 && m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_bounceCount < in_bounce )
            {
                m_nodeIndex++;
            }
            AimLine.AimLineNode l_node = m_aimLine.GetNodeAtIndex( m_nodeIndex );
            if( l_node.m_bounceCount < in_bounce ) { l_returnFlags |= k_returnFlags_endOfLine; }
            m_time = l_node.m_time;
            m_distance = l_node.m_distance;
            m_tween = 0.0f;
            // The event cursor is re-derived from the line rather than stepped, so a bounce seek
            // reports no events.
            m_nextEventIndex = m_aimLine.GetIndexOfNextEventForNode( m_nodeIndex, false );
            m_iteratingBackwards = false;
            return l_returnFlags;
        }
        // Backward: step down while the previous node still has enough bounces, ending on the
        // first node of that run; with counts 0,1,1,2 and target 1 from node 3, it stops on node
        // 1.
        while( m_nodeIndex > 0 && m_aimLine.GetNodeAtIndex( m_nodeIndex - 1 ).m_bounceCount >= in_bounce )
        {
            m_nodeIndex--;
        }
        AimLine.AimLineNode l_alternateNode = m_aimLine.GetNodeAtIndex( m_nodeIndex );
        // Flagged when the node reached has more bounces than requested, so no node with exactly
        // that count was found before it.
        if( l_alternateNode.m_bounceCount > in_bounce ) { l_returnFlags |= k_returnFlags_endOfLine; }
        m_time = l_alternateNode.m_time;
        m_distance = l_alternateNode.m_distance;
        m_tween = 0.0f;
        m_nextEventIndex = m_aimLine.GetIndexOfNextEventForNode( m_nodeIndex, false );
        m_iteratingBackwards = false;
        return l_returnFlags;    

    }
    
    public Vector3 GetPosition()
    {
        // At or past the last filled node there is no next node, so the node's own position is
        // returned.
        if( m_nodeIndex >= m_aimLine.GetInsertionPoint() - 1 )
        {
            return m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_position;
        }
        return Vector3.Lerp( m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_position, m_aimLine.GetNodeAtIndex( m_nodeIndex + 1 ).m_position, m_tween );
    }
    
    public Vector3 GetVelocity()
    {
        // Velocity is the left node's, not blended toward the next node.
        return m_nodeIndex < m_aimLine.GetNodeCount() ? m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_velocity : Vector3.zero;
    }
    
    public float GetTime()
    {
        return m_time;
    }
    
    public float GetDistance()
    {
        return m_distance;
    }
    
    public int GetBounces()
    {
        return m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_bounceCount;
    }
    
    public int GetNodeIndex()
    {
        return m_nodeIndex;
    }
    
    public int GetDestinationNodeIndex()
    {
        // The node being travelled toward, or the current node when it is the last filled one.
        return m_nodeIndex < m_aimLine.GetInsertionPoint() - 1 ? m_nodeIndex + 1 : m_nodeIndex;
    }
    
    public float GetTweenValue()
    {
        return m_tween;
    }
    
    public bool IsAirborne()
    {
        bool l_airborne = false;
        // On a node, or at the end, only that node counts; between two nodes the segment is
        // airborne if either end is.
        if( m_nodeIndex >= m_aimLine.GetInsertionPoint() - 1 || m_tween == 0.0f )
        {
            l_airborne = m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_isAirborne;
        }
        else
        {
            l_airborne = 
                m_aimLine.GetNodeAtIndex( m_nodeIndex ).m_isAirborne
                | 
                m_aimLine.GetNodeAtIndex( m_nodeIndex + 1).m_isAirborne;
        }
        return l_airborne;
    }
    
    public bool IsValid()
    {
        // CeilToInt maps tween 0 to the current node and any tween above 0 to the next node (0.3
        // becomes 1), matching the check in the seeks.
        int l_checkIndex = m_nodeIndex >= m_aimLine.GetInsertionPoint() - 1 ? m_nodeIndex : m_nodeIndex + Mathf.CeilToInt( m_tween );
        return m_aimLine.IsValid() & m_aimLine.GetNodeAtIndex( l_checkIndex ).m_valid;
    }
    
    public bool IsExpired()
    {
        // True once the line's generation differs from the one captured, meaning the cached node
        // index, event cursor and values came from an earlier state of the line.
        return ( m_generation != m_aimLine.GetGeneration() );
    }
    
    public int GetGeneration()
    {
        return m_generation;
    }

}
