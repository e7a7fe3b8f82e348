/*
 * Acts as the target type that aim-line prediction searches for near a final objective. Every
 * aim-line callback returns false, so the trigger never changes a generated line.
 */
using UnityEngine;

public class FinalObjectiveNearTrigger : RoomBehaviour, IAimLineTrigger
{

    public bool OnAimLineEnter(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
    {
        return false;
    }
    public bool OnAimLineExit(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
    {
        return false;
    }
    public bool OnAimLineTimeInside(GameObject in_object, AimLineGenerator.GenerationStep in_prev, AimLineGenerator.GenerationStep out_new, AimLineGenerator.InteractionHistory out_history)
    {
        return false;
    }
    /// <summary>
    /// Returning false means this trigger never asks for interaction history to be recorded.
    /// </summary>
    public bool TriggerShouldCreateAimLineInteractionHistory()
    {
        return false;
    }
}
