/*
 * Implements IAimLineTrigger with all four members just returning false. It never alters the
 * generation steps or interaction history passed to it.
 */
using UnityEngine;

public class PigProximityNearTrigger : RoomBehaviour, IAimLineTrigger {

    public bool OnAimLineEnter(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new) {
        return false;
    }

    public bool OnAimLineExit(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new) {
        return false;
    }

    public bool OnAimLineTimeInside(GameObject in_object, AimLineGenerator.GenerationStep in_prev, AimLineGenerator.GenerationStep out_new, AimLineGenerator.InteractionHistory out_history) {
        return false;
    }

    public bool TriggerShouldCreateAimLineInteractionHistory() {
        return false;
    }
}
