using UnityEngine;

/// <summary>
/// Lets a hit object reshape the aim line. It gets the hit, the distance fraction, the previous and
/// new steps and a radius, and separately says whether rebounds create history.
/// </summary>
public interface IAimLineRebounder
{
	bool ModifyAimLineForCollision( RaycastHit in_hit, GameObject in_object, float in_distanceFraction, AimLineGenerator.InteractionHistory out_history, AimLine in_aimLine,
									AimLineGenerator.GenerationStep in_prev, AimLineGenerator.GenerationStep out_new, float in_radius );
	bool RebounderShouldCreateAimLineInteractionHistory();
}
