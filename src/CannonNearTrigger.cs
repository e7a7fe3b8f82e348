/*
 * Tells an auto cannon when a cannonball enters or leaves the region around it, so the cannon can
 * enable the ball for launching and keep it for aiming. Physics events come through OnTriggerEnter
 * and OnTriggerExit, which ignore them outside the active room and for objects currently
 * travelling an aim line. Aim-line travellers report through OnAimLineTravellerEnter and
 * OnAimLineTravellerExit instead. All four routes funnel into OnObjectEnters or OnObjectExits,
 * which forward to m_cannon only objects that carry a Cannonball component.
 * m_doubleEntryRestricter gates physics enters only, and it is fed when a traveller ends its aim
 * line inside the trigger.
 */
using UnityEngine;

// Trigger for 'auto' cannons. Represents a region of space that, on a cannonball entering,
// enables it for launching and stores it for aiming.
public class CannonNearTrigger : RoomBehaviour, IAimLineTravellerTrigger
{
    public Cannon m_cannon;

    /// <summary>
    /// Filled by OnAimLineTravellerInsideTriggerAtEnd and consulted only on enter, never on exit.
    /// </summary>
    private RepeatActionRestricter m_doubleEntryRestricter = new RepeatActionRestricter();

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


    void OnTriggerExit( Collider in_collider )
    {
        if ( !SceneSingleton< RoomSystemManager >.GetInstance().IsActiveRoom( this.RoomIndex ) )
        {
            return;
        }

        // There is no restricter check on exit, so every physics exit outside an aim line reaches
        // the cannon.
        if ( AimLineTraveller.IsGameObjectAimLineTravelling( in_collider.gameObject ) )
        {
            // Aim trail exits are handled separately
            // So skip if on an aim line
            return;
        }

        OnObjectExits( in_collider.gameObject );
    }
    

    public bool OnAimLineEnter( RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new )
    {
        // Returns true without changing the step, unlike the activation trigger, which sets a
        // JUNCTION terminus.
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
        OnObjectExits( in_traveller.gameObject );

        // Returns false; no interaction
        return false;
    }


    public bool OnAimLineTravellerTimeInside( AimLineTraveller in_traveller, float in_time )
    {
        // Returns false; no interaction
        return false;
    }


    void OnObjectEnters( GameObject in_object )
    {
        Cannonball cannonball = in_object.GetComponent< Cannonball >();

        // The Cannonball's enabled flag is not checked here, so disabled cannonballs are still
        // reported to the cannon.
        if ( cannonball != null )
        {
            m_cannon.OnCannonballEntersNearTrigger( cannonball );
        }
    }


    void OnObjectExits( GameObject in_object )
    {
        Cannonball cannonball = in_object.GetComponent< Cannonball >();

        if ( cannonball != null )
        {
            m_cannon.OnCannonballExitsNearTrigger( cannonball );
        }
    }


    public void OnAimLineTravellerInsideTriggerAtEnd( AimLineTraveller in_traveller )
    {
        // Records the object with a count of 1, half the 2 used by CannonActivationTrigger;
        // OnTriggerEnter checks this record before it handles a physics enter.
        m_doubleEntryRestricter.RecordAction( in_traveller.gameObject, 1 );
    }
}
