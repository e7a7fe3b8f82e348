using UnityEngine;

/// <summary>
/// Used for triggering a Spookable object in the event that the object
/// should be spooked when your pawn enters a certain area.
/// </summary>
[RequireComponent (typeof(Collider))]
public class SpookableTrigger : RoomBehaviour
{
	/// <summary>
	/// Spookable is looked up on the parent, so this trigger must be a child of the spooked object.
	/// </summary>
	private Spookable  	m_spookable;

	protected sealed override void OnRoomStart()
	{
		m_spookable = transform.parent.GetComponent<Spookable>();
	}

    void OnTriggerEnter(Collider in_collider)
    {
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        // Spooking is suppressed during deferred time.
        if (!SceneSingleton<TimeScaleSystem>.GetInstance().IsDeferredTimeEnabled())
        {
            m_spookable.TryFlee(in_collider);
        }
    }
}
