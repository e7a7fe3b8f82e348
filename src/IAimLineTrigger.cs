/*
 * Trigger hooks for the aim line as it is generated: enter and exit take the raycast hit, and a
 * flag says whether the trigger creates interaction history.
 */
using UnityEngine;


public interface IAimLineTrigger
{
	bool OnAimLineEnter( RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new );		
	bool OnAimLineExit( RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new );
	/// <summary>
	/// Unlike enter and exit, this gets no RaycastHit; it receives the previous generation step
	/// along with the new one.
	/// </summary>
	bool OnAimLineTimeInside( GameObject in_object, AimLineGenerator.GenerationStep in_prev, AimLineGenerator.GenerationStep out_new, AimLineGenerator.InteractionHistory out_history );
		
	bool TriggerShouldCreateAimLineInteractionHistory();
}
