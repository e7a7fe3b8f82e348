using UnityEngine;

// Base class for all room level systems
public abstract class RoomSystem : MonoBehaviour, IRoomSystem
{
    // Variables
    private int m_roomIndex = 0;

    public int RoomIndex
    {
        // Subclasses can read the index, but any caller can set it.
        protected get { return m_roomIndex; }
        set { m_roomIndex = value; }
    }

    /// <summary>
    /// Hooks for subclasses; the base does nothing.
    /// </summary>
    public virtual void OnRoomActivate()
    {

    }

    public virtual void OnRoomDeactivate()
    {

    }
}
