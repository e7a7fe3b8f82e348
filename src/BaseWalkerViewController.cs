/// <summary>
/// View of a walking character: the movement controllers (patroller, roamer, spookable) say what it
/// is doing and the view picks the animation.
/// </summary>
public abstract class BaseWalkerViewController : RoomBehaviour
{
	/// <summary>
	/// Marks a character that runs away when spooked.
	/// </summary>
	public abstract void SetIsFleer(bool in_isFleer);

	public abstract void ShowWalkingAnimation();

	public abstract void ShowIdlingAnimation();

	public abstract void ShowHitAnimation();

	public abstract void ShowTurningLeftAnimation();

	public abstract void ShowTurningRightAnimation();

	public abstract void ShowAboutTurnAnimation();

	public abstract void ShowFleeingAnimation();
}
