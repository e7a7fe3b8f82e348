/// <summary>
/// Marks a component as a room system: RoomSystemManager finds it under a room's "RoomSystems"
/// container and hands it out only while that room is loaded (GetCurrentRoomSystem,
/// GetOccupyingRoomSystem).
/// </summary>
public interface IRoomSystem
{
}
