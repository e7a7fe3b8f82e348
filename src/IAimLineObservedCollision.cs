using UnityEngine;

/// <summary>
/// The observed-collision form of the aim-line hit hook: it takes the same hit, object, history and
/// step arguments, plus a bool saying whether history is created.
/// </summary>
public interface IAimLineObservedCollision
{
	bool OnAimLineObservedCollision( RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new );
	bool ObservedCollisionShouldCreateAimLineInteractionHistory();
}
