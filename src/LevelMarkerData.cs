using UnityEngine;

/// <summary>
/// A component that identfies a node as a level marker and holds data relative to that level marker.
/// </summary>
public class LevelMarkerData : MonoBehaviour
{
    /// <summary>
    /// A level marker can be three different states:
    /// - Locked : not available to player
    /// - Unlocked : available for play
    /// - Missing : this marker is here to display an available level marker that is not within the
    ///             visual range for who knows why, but that the player can select.
    /// </summary>
    public enum State
    {
        LOCKED,
        UNLOCKED,
        MISSING
    };

    /// <summary>
    /// The default is LOCKED, the first enum value, until someone sets a state.
    /// </summary>
    State m_state;
    int   m_segmentNumber;
    /// <summary>
    /// The name fields start empty rather than null.
    /// </summary>
    string m_segmentName = string.Empty;
    string m_levelName = string.Empty;
    
    public string SegmentName
    {
        get { return m_segmentName; }
        set { m_segmentName = value; }
    }

    public int SegmentNumber
    {
        get { return m_segmentNumber; }
        set { m_segmentNumber = value; }
    }

    public string LevelName
    {
        get { return m_levelName; }
        set { m_levelName = value; }
    }

    public State CurrentState
    {
        get { return m_state; }
        set { m_state = value; }
    }

} // End of Class
