/*
 * Receives an aim-line raycast hit together with the history and step to fill in, and reports as a
 * bool whether this collision creates history.
 */
using UnityEngine;

public interface IAimLineCollision
{
	bool OnAimLineCollision( RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new );
	bool CollisionShouldCreateAimLineInteractionHistory();
}
