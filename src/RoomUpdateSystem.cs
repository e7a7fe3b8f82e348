/// <summary>
/// Forwards room activation and deactivation, and Unity's Update and LateUpdate, to subscribed
/// handlers. The per-frame events fire only after ActivateUpdate has been called, and every event
/// starts with an empty handler so it can be raised with no subscribers.
/// </summary>
public class RoomUpdateSystem : RoomSystem
{
    public delegate void RoomNowActiveDelegate();

    public delegate void RoomNowInactiveDelegate();

    public delegate void RoomUpdateDelegate();

    public delegate void RoomLateUpdateDelegate();

    /// <summary>
    /// Once set it stays true, since nothing here clears it.
    /// </summary>
    private bool m_updateActive = false;

    public event RoomNowActiveDelegate OnRoomNowActive = delegate {};

    public event RoomNowActiveDelegate OnRoomNowInactive = delegate {};

    public event RoomUpdateDelegate OnRoomUpdate = delegate { };

    public event RoomUpdateDelegate OnRoomLateUpdate = delegate { };

    public override void OnRoomActivate()
    {
        OnRoomNowActive();
    }

    public override void OnRoomDeactivate()
    {
        OnRoomNowInactive();
    }

    private void Update()
    {
        if (m_updateActive)
        {
            OnRoomUpdate();
        }
    }

    private void LateUpdate()
    {
        if (m_updateActive)
        {
            OnRoomLateUpdate();
        }
    }

    public void ActivateUpdate()
    {
        m_updateActive = true;
    }
}
