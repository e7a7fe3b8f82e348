/*
 * Fan contract: start it, tune acceleration and wind turn speed, and toggle its sound.
 * TryAffectVelocity comes in two forms, one for a Collider and one for aim-line generation steps.
 */
using UnityEngine;

public interface IFan
{
	void FanStart();
	void SetAcceleration(float in_acceleration);
	void SetWindTurnSpeed(float in_value);
	bool TryAffectVelocity(Collider in_collision);
	bool TryAffectVelocity(AimLineGenerator.GenerationStep out_new, AimLineGenerator.InteractionHistory out_history);
	void ToggleSound(bool in_active);
}
