/*
 * Bends an aim line's predicted path while it passes through this object, pushing the step's
 * velocity along the object's forward axis like a fan; entering and exiting do nothing.
 */
using UnityEngine;

public class FanAimlineTrigger : MonoBehaviour, IAimLineTrigger {

	public float m_acceleration;

	public bool OnAimLineTimeInside( GameObject in_object, AimLineGenerator.GenerationStep in_prev, AimLineGenerator.GenerationStep out_new, AimLineGenerator.InteractionHistory out_history ) {
		float dt = out_new.m_step.m_time;
		// The velocity change is acceleration × forward × step time. For example, an acceleration
		// of 5 with a 0.02 step adds 0.1 along forward.
		out_new.m_velocity += m_acceleration * transform.forward * dt;
		return true;
	}

	public bool OnAimLineEnter( RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new ) {
		return false;
	}
	
	
	public bool OnAimLineExit( RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new ) {
		return false;
	}
	
	public bool TriggerShouldCreateAimLineInteractionHistory() {
		return false;
	}
}
