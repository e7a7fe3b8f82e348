using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for drop generators. It advances every active LuckyDrop, plays impact sounds, and
/// runs the one-shot drop-complete callback.
/// </summary>
public abstract class LuckyDropGenerator : MonoBehaviour
{
	protected const float k_dropTweenTime = 1.55f; 
	protected const float k_dropInterval = 0.15f; 

	protected Time.Channel m_timeChannel = Time.Channel.GAME_UNSCALED;

	protected List<LuckyDrop> m_droppingObjects = new List<LuckyDrop>();
	int m_droppedCount = 0;
	protected event Action OnDropCompleteAction = () => {};   

	const string k_dropComplete = "OnDropComplete";

	void Awake()
	{
		Reset();
		OnAwake();
	}

	public void Reset()
	{
		// OnReset runs before the drops are ended and the pending OnDropComplete invoke is
		// cancelled.
		OnReset();
        m_droppedCount = 0;
		ResetDroppingObjects();
		CancelInvoke(k_dropComplete);
		OnDropCompleteAction = () => {};
	}

	/// <summary>
	/// Debug clear method. 
	/// </summary>
	/// <remarks>Normally you should NOT modify this method just use OnReset or OnCompleteDrop instead.</remarks>
	public void Debug_Clear ()
	{
		CancelInvoke(k_dropComplete);
		OnDropCompleteAction = () => {};
	}

	protected void CompleteDrop()
	{
		OnCompleteDrop();	// virtual call	

		OnDropCompleteAction();
		// The callback is cleared after it runs, so listeners fire only once per drop.
		OnDropCompleteAction = () => {};
	}

	private void ResetDroppingObjects()
	{
		for( int i = 0; i < m_droppingObjects.Count; ++i )
		{
			m_droppingObjects[i].EndDrop();
		}

		m_droppingObjects.Clear();
	}

	// virtual methods -------------------------------------------------
	protected virtual void OnAwake()
	{
	}

	protected virtual void OnReset()
	{
	}
	
	protected virtual void OnCompleteDrop()
	{
	}

	protected LuckyDropLocation[] FilterLocationsByType(LuckyDropLocation[] in_locationArray, LuckyDropType in_type)
	{
		return Array.FindAll(in_locationArray, location => location.IsTypeAllowed(in_type));
	}

	protected LuckyDropLocation[] FilterLocationsByAlreadyInUse(LuckyDropLocation[] in_locationArray)
	{
		List<LuckyDropLocation> filteredList = new List<LuckyDropLocation>();
		LuckyDrop[] drops = m_droppingObjects.ToArray();
		for (int i = 0; i < in_locationArray.Length; i++)
		{
			// A location is dropped from the result while any active drop already uses it, so two
			// items never spawn at the same place.
			if (!Array.Exists(drops, drop => drop.IsDropLocationOccupied(in_locationArray[i])))
			{
				filteredList.Add(in_locationArray[i]);
			}
		}
		return filteredList.ToArray();
	}

	void Update ()
	{
		float dt = Time.getDeltaTime(m_timeChannel);

		// use temporary list for drops to handle case: some objects might be removed during update cycle, eg, boxes broken by some bird
		List<LuckyDrop> dropsInProgress = new List<LuckyDrop>();
		for (int i = 0; i < m_droppingObjects.Count; i++)
		{
			LuckyDrop drop = m_droppingObjects[i];
			
			bool hasCurrentDropEnded = drop.Update(dt);
			if (hasCurrentDropEnded && !drop.PlayedSound)
			{
				m_droppedCount++;
				// The final-impact sound plays only when no other drop in the list is still
				// waiting to land.
				if (m_droppingObjects.Exists(other => other != drop && !other.PlayedSound))
				{
					AppSingleton< AudioSystem >.GetInstance().Play( "WoFImpact" ); 
				}
				else
				{
					AppSingleton< AudioSystem >.GetInstance().Play( "WoFFinalImpact" );
					//if the TNT drop has hit first, play the TNT sound
					switch (drop.DropType)
					{
					case LuckyDropType.TNT:
						AppSingleton< AudioSystem >.GetInstance().Play( "TNTDropImpact" );
						break;
					case LuckyDropType.RANDOM:
					case LuckyDropType.TOY_CRATE:
						AppSingleton< AudioSystem >.GetInstance().Play( "RandomDropImpact" );
						break;
					default:
						break;
					};
				}
				drop.PlayedSound = true;
			}
			if (drop.Active)
			{
				dropsInProgress.Add(drop);
			}
		}
		m_droppingObjects = dropsInProgress;
	}

	public class RoomData
	{
		public DropTypeData[] Locations { get { return m_locations; }
											set {m_locations = value;}}
		/// <summary>
		/// By default there are 5 entries, and all of them are null until assigned.
		/// </summary>
		DropTypeData[] m_locations = new DropTypeData[5];

		public class DropTypeData
		{
			public int Count 
			{ 
				get { return m_count; } 
				set {m_count = value;}
			}
			int m_count = 0;

			public int Weight 
			{ 
				get { return m_weight; } 
				set {m_weight = value;}
			}
			int m_weight = 0;
		}
	}
}
