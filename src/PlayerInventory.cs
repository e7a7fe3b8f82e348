/*
 * Owns the player's persistent inventory and adds game rules on top of an InventoryStorage, which
 * does the storing, syncing and backups. Every online-storage callback is passed straight to that
 * storage. Each frame, Update lets the storage update and then credits regenerating items based on
 * the minutes since each type's last add. The same timing feeds the time-until-full queries and
 * the energy-full local notification, which is built when the notification system raises its
 * pre-schedule event. A separate bitmask records which item types the player has seen; adding
 * items and level-progress unlocks set it, and Reset rebuilds it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerInventory : AppSingleton<PlayerInventory>, IOnlineStorage
{
	public class Command
	{
		/// <summary>
		/// A null item name makes the command grant nothing.
		/// </summary>
		public string InventoryItem = null;
	}

	// key the inventory is stored under
	private const string k_playerInventoryStorageKey = "Inventory";

	/// <summary>
	/// OnAwake turns on backups for this storage under the same key used for online storage.
	/// </summary>
	private InventoryStorage m_inventory = new InventoryStorage();

    // bitmask to track which items has player seen
    uint m_hasSeenMask;

    public void ExecuteCommand( Command in_command )
    {
		if( in_command.InventoryItem != null )
		{
			// Tops the item up to exactly one. An amount of 0 adds 1, an amount of -2 adds 3, and
			// any amount of 1 or more adds nothing.
			InventoryItemType itemType = InventoryItemTypeUtils.Convert( in_command.InventoryItem );
			int storageAmount = GetStorage().GetAmount( itemType );
			if( storageAmount < 1 )
			{
				GetStorage().AddItem( itemType, 1 - storageAmount, false, false, false );
			}
		}
    }

	/// <summary>
	/// Key that PlayerInventory will save itself under
	/// </summary>
	public string GetStorageKey()
	{
		return k_playerInventoryStorageKey;
	}

    public override void OnAwake()
    {
		m_inventory.EnableBackups( k_playerInventoryStorageKey );
    }

    /// <summary>
    /// Hooks the energy notification into each pre-schedule pass, and OnRelease removes the hook.
    /// </summary>
    void Start()
    {
        // subscribe to local notification generation
        AppSingleton<NotificationSystem>.GetInstance().OnPreNotificationSchedule += CreateEnergyFullNotification;
    }

	public InventoryStorage GetStorage ()
	{
		return m_inventory;
	}

	/// <summary>
	/// Are there enough items of type in_type to afford in_cost?
	/// </summary>
	public bool CanAfford( int in_cost, InventoryItemType in_type )
    {
		// Having exactly the cost counts as affordable, so 5 items cover a cost of 5.
		return (m_inventory.GetAmount( in_type ) - in_cost) >= 0;
    }

    public int AddItem( InventoryItemType in_itemType, int in_amountToAdd = 1, bool in_overrideLimit = false )
    {
        // The type is marked as seen before the storage is asked to add anything.
        SetHasSeenReward( in_itemType );
		return m_inventory.AddItem( in_itemType, in_amountToAdd, in_overrideLimit );
    }

	/// <summary>
	/// Remove the given amount of premium currency from the wallet.
	/// If there is not enough in the wallet, display the store for the player.
	/// </summary>
	/// <returns>true if there was enough from the wallet, false otherwise</returns>
    public bool TrySpendPremiumCurrency( int in_cost, string in_purchaseReference )
    {
		if (InventoryStorageUtils.TryRemoveItem(m_inventory, InventoryItemType.PREMIUM_CURRENCY, in_cost))
		{
			AppSingleton<AudioSystem>.GetInstance().Play( "PremiumPurchase" );
            return true;
        }

        // show the store if we failed to spend
        StorefrontUISystem storeFront = SceneSingleton<StorefrontUISystem>.GetInstance();
        if(storeFront != null)
        {
			AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
			storeFront.ShowStore();
        }
        else
        {
        }
        return false;
    }

	/// <summary>
	/// Returns the current number of premium currency.
	/// </summary>
	/// <returns>The in premium wallet.</returns>
	public int GetPremiumWallet()
	{
		return m_inventory.GetAmount(InventoryItemType.PREMIUM_CURRENCY);
	}

	/// <summary>
	/// Pull from server
	/// </summary>
	public void Pull( System.Action in_completeDelegate )
	{
		m_inventory.Pull( in_completeDelegate );
	}

	public void OnResolvedPublic( string in_data )
	{
		m_inventory.OnResolvedPublic( in_data );
	}

	public void OnResolvedPrivate( string in_data )
	{
		m_inventory.OnResolvedPrivate( in_data );
	}

	public void OnPushedPublic()
	{
		m_inventory.OnPushedPublic();
	}

	public void OnPushedPrivate()
	{
		m_inventory.OnPushedPrivate();
	}

	public void OnPullSuccess( string in_local )
	{
		m_inventory.OnPullSuccess( in_local );
	}

    public void Save()
    {
		m_inventory.Save();
    }

	public void Reset ()
	{
		// Restores the starting amounts and saves them. It then rebuilds the seen mask from level
		// progress alone, so seen flags set earlier by AddItem are lost.
		m_inventory.Reset();
		m_inventory.AddStartingAmounts();
		m_inventory.Save();

        m_hasSeenMask = 0;

        InitHasSeen();
	}

    // update energy & other materials
    void Update()
    {
		m_inventory.Update();

		int generatedTypeCount = InventoryItemTypeUtils.GetNumberOfTypes();
		// The index is cast straight to an item type, so this walks the types whose values run
		// from 0 to GetNumberOfTypes() - 1.
		for( int typeIndex = 0; typeIndex < generatedTypeCount; typeIndex++ )
		{
			InventoryItemType itemType = (InventoryItemType)typeIndex;
	        float minPerItem = InventoryEconomyMetadata.GetGenerationRatePerMin( itemType );
	        if(minPerItem > 0)
	        {
				Maybe<DateTime> lastGeneratedAt = m_inventory.GetLastAddedTime( itemType );
				DateTime timeNow = AppSingleton<ServerTime>.GetInstance().GetServerDateTime();
				// With no recorded add time, now is used, which gives zero elapsed minutes and
				// adds nothing.
				TimeSpan timeBetween = timeNow - lastGeneratedAt.GetValueOrDefault( timeNow );

				// Only whole items are credited. At 0.2 items per minute, 12 minutes gives
				// floor(2.4) = 2.
				int numToAdd = Mathf.FloorToInt( (float)timeBetween.TotalMinutes * minPerItem );
				if(numToAdd > 0)
				{
					m_inventory.AddItem( itemType, numToAdd );

                    if(itemType == InventoryItemType.ENERGY)
                    {
                        // Energy granted by the timer is reported to analytics, with the amount
                        // sent as text.
                        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.ENERGY_TIMER_AWARDED, numToAdd.ToString());
                    }
				}
	        }
		}
    }

    // return how long (in minutes) until N amounted items will be full
    public float GetTimeTilItemFull(InventoryItemType in_type)
    {
        int space = m_inventory.GetSpace(in_type);
        // No space left means the item is already full, so the answer is 0.
        if (space == 0)
        {
            return 0;
        }

        // Inverts the rate into minutes per item, so 0.2 items per minute gives 5.
        float minPerItem = 1 / InventoryEconomyMetadata.GetGenerationRatePerMin(in_type);
        DateTime timeNow = AppSingleton<ServerTime>.GetInstance().GetServerDateTime();
        DateTime lastGeneratedAt = m_inventory.GetLastAddedTime(in_type).GetValueOrDefault(timeNow);
        TimeSpan timeBetween = timeNow - lastGeneratedAt;

        float totalMins = space * minPerItem;
        // Minutes needed for all missing items, less the time since the last add. With 3 free
        // slots at 5 minutes each and 2 minutes elapsed, the result is 13.
        return totalMins - (float)timeBetween.TotalMinutes;
    }

    // return how long (in minutes) until N amounted items are generated
    public float GetTimeTilItemGenerated( InventoryItemType in_type )
    {
        float minPerItem = 1 / InventoryEconomyMetadata.GetGenerationRatePerMin(in_type);
        DateTime timeNow = AppSingleton<ServerTime>.GetInstance().GetServerDateTime();
        DateTime lastGeneratedAt = m_inventory.GetLastAddedTime(in_type).GetValueOrDefault(timeNow);
        TimeSpan timeBetween = timeNow - lastGeneratedAt;

        // Minutes until the next single item. With 5 minutes per item and 2 elapsed, 3 remain.
        float timeRemaining = minPerItem - ( float )timeBetween.TotalMinutes;
        return timeRemaining;
    }

    // generate a local notification 
    void CreateEnergyFullNotification()
    {
        // schedule local notifications
        if (m_inventory.GetLimit(InventoryItemType.ENERGY) == int.MaxValue)
        {
            return;
        }

        int space = m_inventory.GetSpace(InventoryItemType.ENERGY);
        if (space == 0)
        {
            return; ;
        }
        
        float mins = GetTimeTilItemFull(InventoryItemType.ENERGY);
        // Only a future moment is scheduled. The delay is added to the device's UTC clock,
        // although the minutes were measured against server time.
        if (mins > 0)
        {
            DateTime futureTime = DateTime.UtcNow.AddMinutes(mins);
            AppSingleton<NotificationSystem>.GetInstance().CreateLocalNotification(futureTime, LocalNotificationSystem.NotificationTypes.ENERGY_FULL, default(KeyValuePair<string, string>), string.Empty, true);
        }
    }

	/// <summary>
	/// For each type with a duration, removes one item once at least that many minutes have passed
	/// since the last add. It removes at most one per type per call, and types without a duration
	/// are left alone.
	/// </summary>
	public void UpdateAutoConsume()
	{
		int consumeableTypeCount = InventoryItemTypeUtils.GetNumberOfTypes();
		for ( int typeIndex = 0; typeIndex < consumeableTypeCount; ++typeIndex )
		{
			InventoryItemType itemType = (InventoryItemType)typeIndex;
            int duration = InventoryEconomyMetadata.GetDurationMins(itemType);
            if (duration > 0)
            {
                Maybe<DateTime> lastGeneratedAt = m_inventory.GetLastAddedTime(itemType);
                DateTime timeNow = AppSingleton<ServerTime>.GetInstance().GetServerDateTime();
                TimeSpan timeBetween = timeNow - lastGeneratedAt.GetValueOrDefault(timeNow);

                if (timeBetween.TotalMinutes >= duration)
                {
                    m_inventory.RemoveItem(itemType, 1);
                }
            }
		}
	}

	public string SolveConflictPublic( string in_localValue, string in_remoteValue )
	{
		// Public-data conflicts always resolve to an empty string, and only private data is merged
		// by the storage.
		return string.Empty;
	}

	public string SolveConflictPrivate( string in_localValue, string in_remoteValue )
	{
		return m_inventory.SolveConflict( in_localValue, in_remoteValue );
	}

    // release all event references
    public override void OnRelease()
    {
        // Checks for a live notification system before unsubscribing from it.
        if (AppSingleton<NotificationSystem>.GetInstance() != null)
        {
            AppSingleton<NotificationSystem>.GetInstance().OnPreNotificationSchedule -= CreateEnergyFullNotification;
        }
    }

    public void OnLevelComplete(LevelsListSystem.LevelInfo in_levelInfo )
    {
        InitHasSeen( in_levelInfo );
    }

    // based on level progress, show items player has seen already
    public void InitHasSeen(LevelsListSystem.LevelInfo in_levelInfo = null)
    {
        // Walks every enum value by count and casts the index, so values are assumed to run from 0
        // upward.
        int elemCount = System.Enum.GetValues(typeof(InventoryItemType)).Length;

        InventoryItemType itemType = InventoryItemType.POWERUP_AIMLINE;
        Dictionary<string, int> levelProgress = AppSingleton<LevelProgressSystem>.GetInstance().GetProgress();
        for (int index = 0; index < elemCount; index++ )
        {
            itemType = (InventoryItemType)index;

            // powerups and powerup buffs are items that get unlocked using level progression
            bool isPowerup = InventoryItemTypeUtils.IsPowerUpType(itemType);
            bool isPowerupBuff = InventoryItemTypeUtils.IsPowerUpBuffType(itemType);
            bool isSpecificReward = (isPowerup == true) || (isPowerupBuff == true);
            if (isSpecificReward == true)
            {
                Dictionary<string, int> levelUnlockList = UnlockEconomyMetadata.GetUnlockInfo(itemType);
                foreach (KeyValuePair<string, int> unlockEntry in levelUnlockList)
                {
                    int numberOfLevelsComplete = DictionaryUtils.GetValueOrDefault(levelProgress, unlockEntry.Key, 0);
                    if (in_levelInfo != null && in_levelInfo.IslandName == unlockEntry.Key)
                    {
                        // Progress from the level just completed is merged in for its own island,
                        // and the larger count is kept.
                        numberOfLevelsComplete = Mathf.Max( numberOfLevelsComplete, in_levelInfo.ProgressNumber );
                    }

                    // The test is strictly greater: with an unlock value of 3, the item counts as
                    // seen once 4 levels on that island are done. One island meeting its threshold
                    // is enough.
                    if (numberOfLevelsComplete > unlockEntry.Value)
                    {
                        SetHasSeenReward(itemType);
                        break;
                    }
                }
            }
            else // all other rewards are automatically discovered before game start
            {
                SetHasSeenReward(itemType);
            }
        }
    }

    // return whether player has seen the reward
    public bool HasSeenReward(InventoryItemType in_itemType)
    {
        // Tests the bit at the item's enum value. A C# int shift uses its count modulo 32, so only
        // values 0 to 31 map to distinct bits.
        return ((m_hasSeenMask & (1 << (int)in_itemType)) == 0 ? false : true);
    }

    // set the player as having seen the reward
    void SetHasSeenReward(InventoryItemType in_itemType)
    {
        // Sets the bit with OR, so marking a type that is already seen changes nothing.
        m_hasSeenMask = m_hasSeenMask | (uint)(1 << (int)in_itemType);
    }

	/// <summary>
	/// Converting saved data between versions is handed entirely to the storage.
	/// </summary>
	public string ConvertVersion( int in_from, int in_to, string in_toConvert )
	{
		return m_inventory.ConvertVersion( in_from, in_to, in_toConvert );
	}
}
