/// <summary>
/// Runs a Rotator from the room lifecycle: at room start it receives this transform and begins
/// tween-based rotation, and it is updated every room update.
/// </summary>
public class RoomRotator : RoomBehaviour
{
    public Rotator m_rotator = new Rotator();
    protected sealed override void OnRoomStart()
    {
        m_rotator.RotatorStart(transform);
        m_rotator.InitiateTweenBasedRotation();
    }

    protected sealed override void OnRoomUpdate()
    {
        m_rotator.RotatorUpdate();
    }

    public bool ShouldBeTweenBased()
    {
        return m_rotator.ShouldBeTweenBased();
    }

    public void SetRotationSpeed(float in_speed)
    {
        m_rotator.SetRotationSpeed(in_speed);
    }
}
