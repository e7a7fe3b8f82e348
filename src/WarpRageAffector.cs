/// <summary>
/// Declares no members of its own; everything comes from RoomBehaviour.
/// </summary>
public class WarpRageAffector : RoomBehaviour
{
}
