/*
 * Passes objects in a trigger volume to the parent Fan. Rigidbodies that stay inside are pushed
 * and aim-line steps inside are bent, except for objects on the character-warping layer.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class FanTrigger : RoomBehaviour, IAimLineTrigger
{
    private Fan                 m_fan;

    protected sealed override void OnRoomAwake()
    {
        m_fan = transform.parent.GetComponent<Fan>();
    }

    void OnTriggerStay(Collider in_collider)
    {
        
        // Bodies are pushed only while this trigger's room is the active one.
        if(!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
            return;

        if (LayerUtils.IsSameLayer(in_collider.gameObject.layer, LayerConstant.CHARACTER_WARPING))
        {
            return;
        }
        
        m_fan.TryAffectVelocity(in_collider);
    }

    public bool OnAimLineTimeInside(GameObject in_object, AimLineGenerator.GenerationStep in_prev, 
                                    AimLineGenerator.GenerationStep out_new, AimLineGenerator.InteractionHistory out_history)
    {
        // With no Fan on the parent, the step is reported as unaffected.
        if (m_fan == null)
        {
            return false;
        }
        
        if (LayerUtils.IsSameLayer(in_object.layer, LayerConstant.CHARACTER_WARPING))
        {
            return false;
        }
        
        return m_fan.TryAffectVelocity(out_new, out_history);
    }

    public bool OnAimLineEnter(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
    {
        // Entry and exit change nothing; the whole effect happens in OnAimLineTimeInside.
        return false;
    }

    public bool OnAimLineExit(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
    {
        return false;
    }

    public bool TriggerShouldCreateAimLineInteractionHistory()
    {
        return false;
    }
}
