/*
 * Fires an auto cannon when a live cannonball reaches this trigger volume, whether it arrives
 * through Unity physics or by travelling along an aim line. Physics enters pass through
 * OnTriggerEnter, which drops them outside the active room, for objects the restricter rejects,
 * and for objects currently on an aim line. Aim-line enters arrive through OnAimLineTravellerEnter
 * instead. Both routes meet in OnObjectEnters, which hands the cannonball to m_cannon. When a
 * traveller is still inside at the end of its aim line, its object is recorded in
 * m_doubleEntryRestricter, the record that OnTriggerEnter checks.
 */
using UnityEngine;

// Trigger for 'auto' cannons. Represents a region of space that, on a cannonball first touching,
// sets the cannon off.
public class CannonActivationTrigger : RoomBehaviour, IAimLineTravellerTrigger, IAimLineTrigger
{
    public Cannon m_cannon;

    /// <summary>
    /// Shared between OnTriggerEnter, which asks it whether an object may act, and
    /// OnAimLineTravellerInsideTriggerAtEnd, which records objects with a frame count.
    /// </summary>
    private RepeatActionRestricter m_doubleEntryRestricter = new RepeatActionRestricter();
	private const int k_doubleImpactPreventionFrames = 2;

	protected sealed override void OnRoomAwake()
    {
        if ( m_cannon == null )
        {
            LogUtils.ErrorLog( "No cannon object connected to CannonNearTrigger" );
        }
    }

    void OnTriggerEnter( Collider in_collider )
    {
        if ( !SceneSingleton< RoomSystemManager >.GetInstance().IsActiveRoom( this.RoomIndex ) )
        {
            return;
        }

        if ( !m_doubleEntryRestricter.CheckAction( in_collider.gameObject ) )
        {
            return;
        }

        if ( AimLineTraveller.IsGameObjectAimLineTravelling( in_collider.gameObject ) )
        {
            // Aim trail enters are handled separately
            // So skip if on an aim line
            return;
        }

        OnObjectEnters( in_collider.gameObject );
    }


    public bool OnAimLineEnter( RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new )
    {
        // Marks the aim line step that enters this trigger as a JUNCTION terminus.
        out_new.m_terminus = AimLine.TerminusType.JUNCTION;
        return true;
    }


    public bool OnAimLineExit( RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new )
    {
        return true;
    }


    public bool OnAimLineTimeInside( GameObject in_object, AimLineGenerator.GenerationStep in_prev, AimLineGenerator.GenerationStep out_new, AimLineGenerator.InteractionHistory out_history )
    {
        return false;
    }


    public bool TriggerShouldCreateAimLineInteractionHistory()
    {
        return false;
    }


    public bool OnAimLineTravellerEnter( AimLineTraveller in_traveller, SimpleCollisionData in_data )
    {
        OnObjectEnters( in_traveller.gameObject );

        // Returns false; no interaction
        return false;
    }


    public bool OnAimLineTravellerExit( AimLineTraveller in_traveller, SimpleCollisionData in_data )
    {
        // Returns false; no interaction
        return false;
    }


    public bool OnAimLineTravellerTimeInside( AimLineTraveller in_traveller, float in_time )
    {
        // Returns false; no interaction
        return false;
    }


    public void OnAimLineTravellerInsideTriggerAtEnd( AimLineTraveller in_traveller )
    {
        // Records the object with a count of 2 here, where CannonNearTrigger records only 1.
        m_doubleEntryRestricter.RecordAction( in_traveller.gameObject, k_doubleImpactPreventionFrames );
    }


    void OnObjectEnters( GameObject in_object )
    {
        Cannonball cannonball = in_object.GetComponent< Cannonball >();

        // Unlike the near trigger, this ignores a disabled Cannonball component, so only enabled
        // cannonballs set the cannon off.
        if ( ( cannonball != null ) && ( cannonball.enabled ) )
        {
            m_cannon.OnCannonballTouchesActivationTrigger( cannonball );
        }
    }
}
