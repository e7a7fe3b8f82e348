/*
 * Marks an object that a sticky bird can attach to and tracks every object currently attached in a
 * list. Each attach or detach raises an event wired in OnRoomStart to the Defer and UnDefer
 * methods of child DeferredResponse components, and unwired on destroy. IStickInterrupt components
 * on the same object are told true on every attach and false when the last attached object leaves.
 * For the aim line generator, collisions are claimed while the sticky power-up is active. When
 * that power-up will stick next, the predicted path stops here at a junction.
 */
using UnityEngine;
using System.Collections.Generic;

public class Stickable : RoomBehaviour, IAimLineCollision, IAimLineObservedCollision
{
	public delegate void StickDeferredDelegate(DeferredResponse.AffectedBy in_type);

	List<GameObject> m_stuckObjects = new List<GameObject>();

	/// <summary>
	/// Starting with an empty delegate lets both events be raised with no subscribers and no null
	/// check.
	/// </summary>
	public event StickDeferredDelegate OnStickDeferred = delegate(DeferredResponse.AffectedBy a){};
	public event StickDeferredDelegate OnUnStickDeferred = delegate(DeferredResponse.AffectedBy a){};

	protected sealed override void OnRoomStart()
	{
		DeferredResponse[] responses = GetComponentsInChildren<DeferredResponse>();
		for(int i = 0; i < responses.Length; ++i)
		{
			OnStickDeferred += responses[i].Defer;
			OnUnStickDeferred += responses[i].UnDefer;
		}
	}

	void NotifyInterrupts(bool in_hasStuck)
	{
		IStickInterrupt[] stickInterrupts = GetComponents<IStickInterrupt>();
		if(stickInterrupts != null)
		{
			for(int i = 0; i < stickInterrupts.Length; ++i)
			{
				//Only valid combination is a stickable and an interruptable trigger
				stickInterrupts[i].OnStuckInterruption(in_hasStuck);
			}
		}
	}

	public void OnStickyAttached(GameObject in_stuckObject)
	{
		m_stuckObjects.Add(in_stuckObject);
		OnStickDeferred(DeferredResponse.AffectedBy.STICKY);
		// Sent on every attach, including when something is already stuck.
		NotifyInterrupts(true);
	}

	public void OnStickyDetached(GameObject in_stuckObject)
	{
		// Detaching an object that was never attached does nothing.
		if(m_stuckObjects.Contains(in_stuckObject))
		{
			// List.Remove drops one occurrence, so an object attached twice needs two detaches
			// before IsStuck turns false.
			m_stuckObjects.Remove(in_stuckObject);
			OnUnStickDeferred(DeferredResponse.AffectedBy.STICKY);

			if(!IsStuck())
				NotifyInterrupts(false);
		}
	}

	bool IsStuck()
	{
		return m_stuckObjects.Count > 0;
	}

	public bool OnAimLineCollision(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
	{
		PowerUpSystem powerupSyst = SceneSingleton<PowerUpSystem>.GetInstance();
		if(powerupSyst != null)
		{
			Maybe<InventoryItemType> itemType = powerupSyst.GetActivePowerUpType();
			if(itemType.HasValue() && itemType.GetValue() == InventoryItemType.POWERUP_STICKY)
			{
				// The path only ends here while nothing is attached to this object yet.
				if(!IsStuck())
				{
					StickyPowerUp sticky = powerupSyst.GetActivePowerUp().GetValue() as StickyPowerUp;
					if(sticky != null && sticky.WillStickNextCollision())
					{
						// Moving 0.1 along the travel direction clears the surface, and zero
						// velocity with a JUNCTION terminus ends the predicted segment at the
						// stick point.
						out_new.m_position += out_new.m_velocity.normalized * 0.1f; //slight Hack to push it outside the sticking surface so no more collisions calls come
						out_new.m_terminus = AimLine.TerminusType.JUNCTION;
						out_new.m_velocity = Vector3.zero;
						out_new.m_rebound = true;
					}
				}

				// True for every collision while sticky is the active power-up, whether or not a
				// junction was made; false otherwise.
				return true;
			}
		}

		return false;
	}

	public bool OnAimLineObservedCollision(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
	{
		return OnAimLineCollision(in_hit, in_object, out_history, out_new);
	}

	public bool CollisionShouldCreateAimLineInteractionHistory()
	{
		PowerUpSystem powerupSyst = SceneSingleton<PowerUpSystem>.GetInstance();
		if(powerupSyst != null)
		{
			Maybe<InventoryItemType> itemType = SceneSingleton<PowerUpSystem>.GetInstance().GetActivePowerUpType();
			if(itemType.HasValue() && itemType.GetValue() == InventoryItemType.POWERUP_STICKY)
			{
				return true;
			}
		}

		return false;
	}

	public bool ObservedCollisionShouldCreateAimLineInteractionHistory()
	{
		// Unlike the unobserved variant, this does not check the system instance for null.
		Maybe<InventoryItemType> itemType = SceneSingleton<PowerUpSystem>.GetInstance().GetActivePowerUpType();
		if(itemType.HasValue() && itemType.GetValue() == InventoryItemType.POWERUP_STICKY)
		{
			return true;
		}

		return false;
	}

	protected sealed override void OnObjectDestroy()
	{
		DeferredResponse[] responses = GetComponentsInChildren<DeferredResponse>();
		for(int i = 0; i < responses.Length; ++i)
		{
			// Unsubscribes the same child responses found in OnRoomStart; responses added or
			// removed since then are not matched.
			OnStickDeferred -= responses[i].Defer;
			OnUnStickDeferred -= responses[i].UnDefer;
		}
	}
}
