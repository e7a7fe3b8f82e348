/*
 * Tracks each bird's XP rank and the XP still needed for its next rank, keyed by bird id string,
 * and syncs that dictionary to private online storage as JSON. Pull loads saved data or, when none
 * exists, seeds ranks from level progress and unlocks. AwardBirdXP turns XP into rank-ups using
 * thresholds from BirdXPEconomyMetadata, then saves. SolveConflictPrivate merges local and remote
 * copies bird by bird. Display rank, display delta and pending award points sit beside the real
 * rank, and GetTotalXpToBeAwarded sums the pending points over all birds.
 */
using System.Collections.Generic;
using UnityEngine;

public class BirdXPSystem : AppSingleton<BirdXPSystem>, IOnlineStorage
{
	private const string k_storageKey = "BirdXP";
	private const int k_existingUserLevel = 1;
	private const int k_redUnlockLevel = 1;

	private Dictionary<string, XpData> m_privateBirdsXp = new Dictionary<string, XpData>( );

	public class XpData
	{
		public int 		m_currRank = 0;
		/// <summary>
		/// XP still needed to reach the next rank; it counts down as XP is awarded and is refilled
		/// from the threshold table on each rank-up.
		/// </summary>
		public int 		m_nextRankDelta = 1;
		public int		m_displayRank = 1;
		public int 		m_displayDelta = 0;
		public int		m_pointToBeAwarded = 0;

		public XpData()
		{
		}

		/// <summary>
		/// Real and display rank both start at in_rank; CreateXPData passes that rank's threshold
		/// as in_delta, so nothing is yet earned toward the next rank.
		/// </summary>
		public XpData(int in_rank, int in_delta)
		{
			m_currRank = in_rank;
			m_displayRank = m_currRank;
			m_nextRankDelta = in_delta;
			m_displayDelta = 0;
			m_pointToBeAwarded = 0;
		}
	}

	public string GetStorageKey( )
	{
		return k_storageKey;
	}

	public void Pull( System.Action in_completeDelegate )
	{
		// Each callback updates state before invoking the completion delegate, so the caller sees
		// loaded or seeded data either way.
		AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate(
			k_storageKey,
			( string data ) => { OnPullSuccess( data ); in_completeDelegate.Invoke( ); },
			( ) => { OnNoDataFound(); in_completeDelegate.Invoke( ); }
			);

	}
	
	void OnNoDataFound()
	{
		// Players past the first level on some island get Red at rank 1; other players get no Red
		// entry here.
		if(AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelCountOfAnyIsland() > k_existingUserLevel)
		{
			CreateXPData(BirdTypes.Birds.RED, k_redUnlockLevel);
		}
		if(UnlockEconomyMetadata.IsUnlocked(UnlockEconomyMetadata.Unlockable.BOMB))
		{
			CreateXPData(BirdTypes.Birds.BOMB, 1);
		}
		if(UnlockEconomyMetadata.IsUnlocked(UnlockEconomyMetadata.Unlockable.CHUCK))
		{
			CreateXPData(BirdTypes.Birds.CHUCK, 1);
		}
		if(UnlockEconomyMetadata.IsUnlocked(UnlockEconomyMetadata.Unlockable.TERENCE))
		{
			CreateXPData(BirdTypes.Birds.TERENCE, 1);
		}
		// The seeded result is saved even when no bird qualified.
		Save();
	}

	void CreateXPData(BirdTypes.Birds in_bird, int in_rank = 0)
	{
		string birdId = BirdTypes.GetBirdTypeAsString(in_bird);
		int threshold = BirdXPEconomyMetadata.GetRankThreshold(in_bird, in_rank);
		XpData prevData = DictionaryUtils.GetValueOrDefault( m_privateBirdsXp, birdId, null);

		// An existing entry is only replaced when its rank is lower, so seeding never lowers
		// progress; a replacement discards the old delta and pending points.
		if( prevData == null || prevData.m_currRank < in_rank )
		{
			DictionaryUtils.AddOrUpdate(m_privateBirdsXp,birdId,new XpData(in_rank, threshold));
		}
	}

	public void Save()
	{
		string data = JsonUtils.SerialiseDataToJson(m_privateBirdsXp);
		AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate(k_storageKey, data);
	}

	public void Reset()
	{
		if (m_privateBirdsXp != null)
		{
			m_privateBirdsXp.Clear();
		}
		else
		{
			m_privateBirdsXp = new Dictionary<string, XpData>();
		}
		Save();
	}

	public void OnResolvedPublic( string in_data )
	{

	}

	public void OnResolvedPrivate( string in_data )
	{
		// Empty resolved data keeps the current in-memory dictionary.
		if (!string.IsNullOrEmpty(in_data))
		{
			OnPullSuccess( in_data );
		}
	}

	public void OnPushedPublic()
	{
	}

	public void OnPushedPrivate()
	{
	}

	public void OnPullSuccess( string in_data )
	{
		Dictionary<string, XpData> parsedData = JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, XpData>>(in_data).GetValueOrDefault();
		// Replaces the in-memory dictionary outright rather than merging into it.
		m_privateBirdsXp = parsedData;
	}

	public string SolveConflictPrivate( string in_localValue, string in_remoteValue )
	{
		// If either side is empty the other is returned unchanged, without parsing.
		if( string.IsNullOrEmpty( in_remoteValue ) )
		{
			return in_localValue;
		}
		
		if( string.IsNullOrEmpty( in_localValue ) )
		{
			return in_remoteValue;
		}

		Dictionary<string, XpData> localParsedData = 
			JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, XpData>>(in_localValue).GetValueOrDefault();
		Dictionary<string, XpData> remoteParsedData = 
			JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, XpData>>(in_remoteValue).GetValueOrDefault();

		//Loop over local data and compare with remote data finding the side with further progress
		foreach (string birdName in localParsedData.Keys)
		{
			if(!remoteParsedData.ContainsKey(birdName))
			{
				continue;
			}
			// Rank and remaining delta are taken together from the side with further progress:
			// the higher rank, or at equal rank the smaller remaining delta.
			XpData localXp = localParsedData[birdName];
			XpData remoteXp = remoteParsedData[birdName];
			// Example: local rank 2 with delta 40 against remote rank 2 with delta 15 takes the
			// remote pair; remote rank 1 never beats local rank 2 whatever its delta.
			if (remoteXp.m_currRank > localXp.m_currRank || (remoteXp.m_currRank == localXp.m_currRank && remoteXp.m_nextRankDelta < localXp.m_nextRankDelta))
			{
				localXp.m_currRank = remoteXp.m_currRank;
				localXp.m_nextRankDelta = remoteXp.m_nextRankDelta;
			}

			BirdTypes.Birds convertedName =  BirdTypes.GetBirdTypeFromString(birdName);
			// Display delta is the XP already earned within the current rank: a threshold of 100
			// with 30 remaining gives 70.
			localParsedData[birdName].m_displayDelta = GetDeltaXPToNextBirdRank(convertedName, localParsedData[birdName].m_currRank) 
				- localParsedData[birdName].m_nextRankDelta;
			localParsedData[birdName].m_displayRank = localParsedData[birdName].m_currRank;
			// After the merge the display rank matches the real rank and pending points are
			// cleared.
			localParsedData[birdName].m_pointToBeAwarded = 0;
		}	

		//If remote contains birds that are not in local then add them
		foreach (string birdName in remoteParsedData.Keys)
		{
			if(!localParsedData.ContainsKey(birdName))
			{
				// Remote-only birds are copied as they are, without recomputing their display
				// fields.
				localParsedData.Add(birdName, remoteParsedData[birdName]);	
			}
		}

		//Serialize the data back to Json
		return JsonUtils.SerialiseDataToJson(localParsedData);
	}

	public string SolveConflictPublic( string in_localValue, string in_remoteValue )
	{
		return string.Empty;
	}

	public string ConvertVersion( int in_from, int in_to, string in_toConvert )
	{
		// Data is returned unchanged for any version pair.
		return in_toConvert;
	}

	//Access Methods
	public Dictionary<string, XpData> BirdXpData
	{
		get { return m_privateBirdsXp; }
		set { m_privateBirdsXp = value; }
	}

	/// <summary>
	/// Missing birds read as rank 0 here and in the display rank getter, while both delta getters
	/// default to 1.
	/// </summary>
	public int GetBirdCurrentRank(BirdTypes.Birds in_bird)
	{
		string birdName = BirdTypes.GetBirdTypeAsString(in_bird);
		if(m_privateBirdsXp.ContainsKey(birdName))
		{
			return  m_privateBirdsXp[birdName].m_currRank;
		}
		return 0;
	}

	public int GetBirdCurrentDelta(BirdTypes.Birds in_bird)
	{
		string birdName = BirdTypes.GetBirdTypeAsString(in_bird);
		if(m_privateBirdsXp.ContainsKey(birdName))
		{
			return m_privateBirdsXp[birdName].m_nextRankDelta;
		}
		return 1;
	}

	public int GetBirdDisplayRank(BirdTypes.Birds in_bird)
	{
		string birdName = BirdTypes.GetBirdTypeAsString(in_bird);
		if(m_privateBirdsXp.ContainsKey(birdName))
		{
			return  m_privateBirdsXp[birdName].m_displayRank;
		}
		return 0;
	}

	public int GetBirdDisplayDelta(BirdTypes.Birds in_bird)
	{
		string birdName = BirdTypes.GetBirdTypeAsString(in_bird);
		if(m_privateBirdsXp.ContainsKey(birdName))
		{
			return m_privateBirdsXp[birdName].m_displayDelta;
		}
		return 1;
	}

	public int GetBirdPointsToBeAwarded(BirdTypes.Birds in_bird)
	{
		string birdName = BirdTypes.GetBirdTypeAsString(in_bird);
		if(m_privateBirdsXp.ContainsKey(birdName))
		{
			return m_privateBirdsXp[birdName].m_pointToBeAwarded;
		}
		return 0;
	}

	public void AwardBirdXP(BirdTypes.Birds in_bird, int in_xpReward)
	{
		string birdName = BirdTypes.GetBirdTypeAsString(in_bird);
		if(!m_privateBirdsXp.ContainsKey(birdName))
		{
			// A bird with no entry is created at rank 0, with rank 0's threshold as its delta.
			CreateXPData(in_bird);
		}

		// A bird at max rank gains nothing: no analytics event, no pending points and no save.
		if(m_privateBirdsXp[birdName].m_currRank >= BirdXPEconomyMetadata.GetMaxRank(in_bird))
		{
			return;
		}

		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.BIRD_XP_GAINED, new string[] { birdName, in_xpReward.ToString() } ) ;

		// Pending points grow by the full reward before the loop consumes it.
		m_privateBirdsXp[birdName].m_pointToBeAwarded += in_xpReward;
		while (in_xpReward > 0)
		{
			// Example: delta 30 and reward 50 leave 20; the rank rises and the delta becomes the
			// new rank's threshold, say 100; the next pass gives 20-100 < 0, so the delta drops to
			// 80 and the loop ends.
			int delta = in_xpReward - m_privateBirdsXp[birdName].m_nextRankDelta;
			if (delta >= 0)
			{
				//next rank hit				
				m_privateBirdsXp[birdName].m_currRank++;
				// Cleared before the max-rank check so a bird at the last rank keeps a delta of 0.
				m_privateBirdsXp[birdName].m_nextRankDelta = 0;
				AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.BIRD_XP_LEVEL_UP, new string[] { birdName, m_privateBirdsXp[birdName].m_currRank.ToString() } ) ;

				//Determine whether we have progressed past the last rank
				if(m_privateBirdsXp[birdName].m_currRank >= BirdXPEconomyMetadata.GetMaxRank(in_bird))
				{
					// Zero ends the loop, and XP beyond the last rank is dropped.
					delta = 0; //Break out of loop
				}
				else
				{
					m_privateBirdsXp[birdName].m_nextRankDelta =  GetDeltaXPToNextBirdRank(in_bird, m_privateBirdsXp[birdName].m_currRank);	
				}

			}
			else
			{
				//delta the xp
				m_privateBirdsXp[birdName].m_nextRankDelta -= in_xpReward;	
			}
			
			//Loop will continue until all the delta XP to next rank has been consumed
			//or no more ranks are available
			in_xpReward = delta;
		}

		Save();
	}

	public int GetDeltaXPToNextBirdRank(BirdTypes.Birds in_bird, int in_rank)
	{
		// The threshold stored for a rank is used as the XP needed to go from that rank to the
		// next one, not as a running total.
		return BirdXPEconomyMetadata.GetRankThreshold(in_bird,in_rank);
	}


	public int GetTotalXpForRank(BirdTypes.Birds in_bird, int in_rank)
	{
		int total = 0;
		// Sums the deltas of ranks 0 to in_rank-1: with deltas 10, 20 and 30, rank 3 totals 60; a
		// rank of 0 or below gives 0.
		for (int index = 0; index < in_rank; index++)
		{
			total += GetDeltaXPToNextBirdRank(in_bird, index);
		}
		return total;
	}

	public int GetTotalXpToBeAwarded()
	{
		int totalXp = 0;
		foreach (string birdName in m_privateBirdsXp.Keys)
		{
			totalXp += m_privateBirdsXp[birdName].m_pointToBeAwarded;
		}

		return totalXp;
	}
}
