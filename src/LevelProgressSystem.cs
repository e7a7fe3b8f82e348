/*
 * Tracks saga map progress: how many levels each island has unlocked, the best score and rank for
 * each level, the last-played levels and timestamps, and the result of the current level for the
 * map screen to consume. Gameplay calls OnLevelStarted and then OnLevelCompleted or OnLevelFailed.
 * These update the nested LevelProgressSaveData and call Save, which writes the full data under a
 * private key and a smaller PublicSaveData under a public key through OnlineStorageSystem. Pull
 * and OnPullSuccess load stored data, and SolveConflictPrivate merges two stored copies with
 * Combine. m_prevUnlockedLevelsCount keeps the counts from before an unlock, so
 * ConsumeLevelCompleteEvent can report the old and the new progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelProgressSystem : AppSingleton<LevelProgressSystem>, IOnlineStorage
{
	/// <summary>
	/// Outcome of the most recent level. NONE means there is nothing left for
	/// ConsumeLevelCompleteEvent to report.
	/// </summary>
	public enum LevelResult
	{
		NONE = 0,
		COMPLETED,
		FAILED,
		CANCELLED,
	}

	//PUBLIC METHODS
	public string GetStorageKey()
	{
		return k_milenorStorageKey;
	}

	/// <summary>
	/// Starts from default save data (BirdIsland with one level, plus empty score and timestamp
	/// lists for every saga island) until Pull or a resolve replaces it.
	/// </summary>
	public override void OnAwake()
	{
		m_saveData.Reset();
	}

	/// <summary>
	/// Runs the delegate at most once for each first-play cycle. Pull failure and Reset set
	/// m_isFirstPlay and clear m_isFirstPlayConsumed, which arms the delegate again.
	/// </summary>
	public void ConsumeFirstPlayEvent(Action in_delegate)
	{
		if (m_isFirstPlay && !m_isFirstPlayConsumed)
		{
			m_isFirstPlayConsumed = true;
			in_delegate();
		}
	}

	public void ConsumeLevelCompleteEvent(Action<LevelsListSystem.LevelInfo, LevelResult, int, int> in_successDelegate, Action in_failDelegate)
	{
		// Nothing to report when no result is pending or no level was started. Without a
		// last-played name there is no LevelInfo to look up.
		if (m_result == LevelResult.NONE || string.IsNullOrEmpty(m_saveData.LastPlayedLevel) == true)
		{
			in_failDelegate();
			return;
		}

		LevelsListSystem.LevelInfo levelInfo = LevelsListSystem.GetInstance().GetLevelInfoForLevelName(m_saveData.LastPlayedLevel);

		// The result is cleared before the delegate runs, so the same completion is delivered only
		// once, even if the delegate calls back into this system.
		LevelResult levelResult = m_result;
		m_result = LevelResult.NONE;

		int prevProgress = 0;
		// TryGetValue leaves 0 when the island has no recorded previous count. For example, after
		// a first-play pull the dictionary is empty, so progress is reported as 0 to current.
		m_prevUnlockedLevelsCount.TryGetValue(levelInfo.IslandName, out prevProgress);

		int currProgress = m_saveData.GetUnlockedLevelsCount(levelInfo.IslandName);

		in_successDelegate(levelInfo, levelResult, prevProgress, currProgress);

		// After reporting, the current count becomes the baseline. A later call with no new unlock
		// then reports equal previous and current values.
		m_prevUnlockedLevelsCount.AddOrUpdate(levelInfo.IslandName, currProgress);
	}

	/// <summary>
	/// Records the level as last played and clears any stale result, so a result from an earlier
	/// level cannot be consumed for this one.
	/// </summary>
	public void OnLevelStarted(LevelsListSystem.LevelInfo in_levelInfo)
	{
		m_saveData.LastPlayedLevel = in_levelInfo.LevelName;
		m_result = LevelResult.NONE;

		// Only saga map levels get a per-island last-played entry and a timestamp. Other level
		// types update only the global last-played name before the save.
		if (in_levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL)
		{
			m_saveData.SetLastPlayedLevelForIsland(in_levelInfo.IslandName, in_levelInfo.LevelName);
			m_saveData.SetLastPlayedTimestamp(in_levelInfo, Time.unixTimestamp);
		}

		Save();
	}

	/// <summary>
	/// For saga levels, stores a new best score and rank and may unlock the next level on the
	/// island. The result is set to COMPLETED for every level type.
	/// </summary>
	public void OnLevelCompleted(LevelsListSystem.LevelInfo in_levelInfo)
	{
		if (in_levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL)
		{
			int numUnlockedLevels = m_saveData.GetUnlockedLevelsCount(in_levelInfo.IslandName);
			int numPlayableLevels = LevelsListSystem.GetInstance().GetPlayableLevelsCount(in_levelInfo.IslandName);

			// Reset only for saga levels, so for other level types GetHasRankIncreased keeps its
			// earlier value.
			m_hasRankIncreased = false;

			// Only a score strictly higher than the stored best replaces it. The rank is compared
			// against the stored best before that record is overwritten.
			if (LevelScoreSystem.GetInstance().Score > m_saveData.GetHighestScoreForLevel(in_levelInfo))
			{
				int previousRank = GetHighestRankForLevel(in_levelInfo);
				if (previousRank < LevelScoreSystem.GetInstance().GetCurrentRank())
					m_hasRankIncreased = true;
				m_saveData.SetHighestLevelScores(in_levelInfo, LevelScoreSystem.GetInstance().Score, LevelScoreSystem.GetInstance().GetCurrentRank());
			}

			//See if this was a new level to complete on this island
			if (numUnlockedLevels > 0 && numUnlockedLevels < numPlayableLevels && 
				in_levelInfo.ProgressNumber == numUnlockedLevels)
			{
				SetUnlockLevelsCount(in_levelInfo.IslandName, numUnlockedLevels + 1);
			}

			Save();
		}
		m_result = LevelResult.COMPLETED;
	}

	public void OnLevelFailed(LevelsListSystem.LevelInfo in_levelInfo)
	{
		m_result = LevelResult.FAILED;
	}

	public int GetUnlockedLevelsCount(string in_islandName)
	{
		return m_saveData.GetUnlockedLevelsCount(in_islandName);
	}

	/// <summary>
	/// Records the island's count before the change in m_prevUnlockedLevelsCount, then writes the
	/// new count, which the save data clamps to the playable range. The global highest unlocked
	/// level is compared before and after the change.
	/// </summary>
	private void SetUnlockLevelsCount(string in_islandName, int in_amount)
	{
		Maybe<LevelsListSystem.LevelInfo> oldUnlockedLevel = GetHighestUnlockedLevelOfAnyIsland();

		m_prevUnlockedLevelsCount.AddOrUpdate(in_islandName, m_saveData.GetUnlockedLevelsCount(in_islandName));
		m_saveData.SetUnlockedLevelsCount(in_islandName, in_amount);

		Maybe<LevelsListSystem.LevelInfo> newUnlockedLevel = GetHighestUnlockedLevelOfAnyIsland();

		//if a new highest universal index was unlocked, trigger an event
		if (newUnlockedLevel.HasValue() &&
			oldUnlockedLevel.HasValue() &&
			newUnlockedLevel.GetValue().LevelIndex > oldUnlockedLevel.GetValue().LevelIndex)
		{
			GameEventSystem.GetInstance().TriggerEvent("UniversalHighestLevelUnlocked_" + newUnlockedLevel.GetValue().LevelIndex);
		}
	}

	/// <summary>
	/// Returns None for an island with zero or no recorded progress. Otherwise the count is clamped
	/// to the island's playable levels before the lookup, so a stored 12 on a 10-level island
	/// yields progress number 10.
	/// </summary>
	public Maybe<LevelsListSystem.LevelInfo> GetHighestUnlockedLevelInfo(string in_islandName)
	{
		int progress = m_saveData.GetUnlockedLevelsCount(in_islandName);
		if (progress > 0)
		{
			progress = Mathf.Min(progress, LevelsListSystem.GetInstance().GetPlayableLevelsCount(in_islandName));
			return LevelsListSystem.GetInstance().GetLevelInfoForProgressNumber(in_islandName, progress).ToMaybe();
		}

		return Maybe<LevelsListSystem.LevelInfo>.None();
	}

	/// <summary>
	/// Returns the live dictionary held by the save data, not a copy, so changes a caller makes to
	/// it change the saved progress.
	/// </summary>
	public Dictionary<string, int> GetProgress()
	{
		return m_saveData.UnlockedLevelsCount;
	}

	/// <summary>
	/// Picks the saga island with the largest unlocked count from the save data, then maps that
	/// count to a LevelInfo.
	/// </summary>
	public Maybe<LevelsListSystem.LevelInfo> GetHighestUnlockedLevelOfAnyIsland()
	{
		Maybe<KeyValuePair<string, int>> progressStruct = m_saveData.GetHighestProgressOfAnyIsland();

		if (progressStruct.HasValue() == true)
		{
			//clamp to ensure here because a future version of the app could be played backward, where an island had more levels unlocked in the future version
			//causing the hockey stick progress to go rocketting forward, then it'll step back to the previous version of the app which may have less levels
			//meaning this function would ask for invalid levels, this will colapse that down to something reasonable
			int levelProgressNumber = Mathf.Min(progressStruct.GetValue().Value, LevelsListSystem.GetInstance().GetPlayableLevelsCount(progressStruct.GetValue().Key));
			LevelsListSystem.LevelInfo levelInfo = LevelsListSystem.GetInstance().GetLevelInfoForProgressNumber(progressStruct.GetValue().Key, levelProgressNumber);
			return levelInfo.ToMaybe();
		}

		return Maybe<LevelsListSystem.LevelInfo>.None();
	}

	/// <summary>
	/// Returns the raw unlocked count of the furthest saga island without clamping, or 0 when no
	/// saga island has an entry.
	/// </summary>
	public int GetHighestUnlockedLevelCountOfAnyIsland()
	{
		Maybe<KeyValuePair<string, int>> progressStruct = m_saveData.GetHighestProgressOfAnyIsland();

		if (progressStruct.HasValue() == true)
		{
			return progressStruct.GetValue().Value;
		}

		return 0;
	}

	/// <summary>
	/// Walks the ordered saga island list from its end and returns the first island that has at
	/// least one unlocked level.
	/// </summary>
	public Maybe<string> GetNameOfUnlockedIslandWithHighestIndex()
	{
		var IslandList = LevelsListSystem.GetInstance().GetReadOnlyOrderedSagaMapIslandsList();
		for (int i = IslandList.Count - 1; i >= 0; i--)
		{
			if (GetHighestUnlockedLevelInfo(IslandList[i]).HasValue())
			{
				return Maybe<string>.Some(IslandList[i]);
			}
		}

		return Maybe<string>.None();
	}

	public bool GetHasRankIncreased()
	{
		return m_hasRankIncreased;
	}

	/// <summary>
	/// Get the total number of unlocked levels for every sagamap island.
	/// </summary>
	public int GetUnlockedLevelsCountForSagaMapIslands()
	{
		return m_saveData.GetUnlockedLevelsCountForSagaMapIslands();
	}

	/// <summary>
	/// Returns None when the island has no recorded last-played level. Otherwise the lookup result
	/// from LevelsListSystem is passed through unchanged.
	/// </summary>
	public Maybe<LevelsListSystem.LevelInfo> GetLastPlayedLevelInfoForIsland(string in_islandName)
	{
		Maybe<string> maybeLevelName = m_saveData.GetLastPlayedLevelForIsland(in_islandName);
		if (maybeLevelName.HasValue())
		{
			return LevelsListSystem.GetInstance().GetLevelInfoFromLevelName(maybeLevelName.GetValue());
		}

		return Maybe<LevelsListSystem.LevelInfo>.None();
	}

	/// <summary>
	/// An empty name counts as no last-played level. CleanLastPlayedLevel writes that empty value.
	/// </summary>
	public Maybe<string> GetLastPlayedLevel()
	{
		if (!string.IsNullOrEmpty(m_saveData.LastPlayedLevel))
		{
			return m_saveData.LastPlayedLevel.ToMaybe();
		}
		else
		{
			return Maybe<string>.None();
		}
	}

	public void CleanLastPlayedLevel()
	{
		m_saveData.LastPlayedLevel = string.Empty;
		Save();
	}

	public int GetHighestScoreForLevel(LevelsListSystem.LevelInfo in_levelInfo)
	{
		return m_saveData.GetHighestScoreForLevel(in_levelInfo);
	}

	public int GetHighestRankForLevel(LevelsListSystem.LevelInfo in_levelInfo)
	{
		return m_saveData.GetHighestRankForLevel(in_levelInfo);
	}

	public long GetLastPlayedTimestampForLevel(LevelsListSystem.LevelInfo in_levelInfo)
	{
		return m_saveData.GetLastPlayedTimestampForLevel(in_levelInfo);
	}

	public int GetMaxRankLevelCount(string in_islandName)
	{
		return m_saveData.CalculateIslandTotalMaxRank(in_islandName);
	}

	public int CalculateTotalRank()
	{
		return m_saveData.CalculateTotalRank();
	}

    public bool IsIslandUnlocked(string in_islandName)
    {
        return GetUnlockedLevelsCount(in_islandName) > 0;
    }

    /// <summary>
    /// Does nothing if the island already has progress. Otherwise it logs an analytics event,
    /// unlocks the island's first level through SetUnlockLevelsCount (which may raise the universal
    /// unlock event) and saves.
    /// </summary>
    public void UnlockIsland(string in_island)
    {
        if (!IsIslandUnlocked(in_island))
        {
            AnalyticsEventSystem.GetInstance().CreateData(AnalyticMicroEvents.ISLAND_UNLOCKED, new string[] { in_island });
            SetUnlockLevelsCount(in_island, 1);
            Save();
        }
    }

	/// <summary>
	/// On success the pulled data is applied before the caller is told. On failure the first-play
	/// state is armed again and the current in-memory data is kept. The completion delegate runs on
	/// both paths.
	/// </summary>
	public void Pull(Action in_completeDelegate)
	{
		AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate(k_milenorStorageKey,
			(in_data) =>
			{
				OnPullSuccess(in_data);

				in_completeDelegate();
			},
			()=>
			{
				//reset back to first run
				m_isFirstPlay = true;
				m_isFirstPlayConsumed = false;
				in_completeDelegate();
			});
	}

	public void OnResolvedPublic(string in_data)
	{
		//we don't actually need to do anytihng in particular with the data, we need to trigger the fact that the data has been resolved
	}

	/// <summary>
	/// Empty resolved data is ignored, so the current progress stays.
	/// </summary>
	public void OnResolvedPrivate(string in_data)
	{
		if (!string.IsNullOrEmpty(in_data))
		{
			OnPullSuccess(in_data);
		}
	}

	public void OnPushedPublic()
	{
		
	}

	public void OnPushedPrivate()
	{
		
	}

	/// <summary>
	/// Applies pulled JSON, then makes sure every saga island has score and timestamp lists.
	/// SetHighestLevelScores and SetLastPlayedTimestamp index these dictionaries directly by island
	/// name.
	/// </summary>
	public void OnPullSuccess(string in_data)
	{
		Maybe<LevelProgressSaveData> progressData = JsonUtils.ParseJsonFileFromBuffer<LevelProgressSaveData>(in_data);
		// Data that does not parse leaves the current progress unchanged.
		if (progressData.HasValue())
		{
			m_saveData = progressData.GetValue();
		}

		var islandList = LevelsListSystem.GetInstance().GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND);
		for (int islandIndex = 0; islandIndex < islandList.Count; ++islandIndex)
		{
			if (m_saveData.LevelScores.ContainsKey(islandList[islandIndex]) == false)
			{
				m_saveData.LevelScores.Add(islandList[islandIndex], new List<LevelScores>());
			}

			if (m_saveData.LastPlayedTimestamps.ContainsKey(islandList[islandIndex]) == false)
			{
				m_saveData.LastPlayedTimestamps.Add(islandList[islandIndex], new List<long>());
			}
		}

		//cache off the unlocked level counts for knowing when to propagate the progression event
		m_prevUnlockedLevelsCount.Clear();
		// On first play the baseline stays empty, so the first completion reports progress from 0.
		// Otherwise the baseline is copied into a new dictionary so later unlocks do not change
		// it.
		if (!m_isFirstPlay)
		{
			m_prevUnlockedLevelsCount = new Dictionary<string, int>(m_saveData.UnlockedLevelsCount);
		}
	}

	/// <summary>
	/// Writes two copies: the full save data as JSON under the private key, and the public subset
	/// under the public key. ToPublicData also stamps the current server time into that subset.
	/// </summary>
	public void Save()
	{
		string serializedJson = JsonUtils.SerialiseDataToJson(m_saveData);
		AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate(k_milenorStorageKey, serializedJson);

		AppSingleton<OnlineStorageSystem>.GetInstance().SavePublic(k_publicDataStorageKey, m_saveData.ToPublicData());
	}

	//NOTE: we don't actually need to do anything here, as the save data is already in the form that *WE* want it, we don't have any singular complex data
	public string SolveConflictPublic(string in_localValue, string in_remoteValue)
	{
		return JsonUtils.SerialiseDataToJson(m_saveData.PublicData);
	}

	/// <summary>
	/// If only one side parses, that side's string is returned as is. If neither parses, a freshly
	/// reset save is serialized. If both parse, they are merged with local as the first source and
	/// remote as the second, each with its matching bias.
	/// </summary>
	public string SolveConflictPrivate(string in_localValue, string in_remoteValue)
	{
		Maybe<LevelProgressSaveData> maybeLocalData = JsonUtils.ParseJsonFileFromBuffer<LevelProgressSaveData>(in_localValue);
		Maybe<LevelProgressSaveData> maybeRemoteData = JsonUtils.ParseJsonFileFromBuffer<LevelProgressSaveData>(in_remoteValue);

		if (!maybeLocalData.HasValue() && maybeRemoteData.HasValue())
		{
			return in_remoteValue;
		}
		else if (maybeLocalData.HasValue() && !maybeRemoteData.HasValue())
		{
			return in_localValue;
		}
		else if (!maybeLocalData.HasValue() && !maybeRemoteData.HasValue())
		{
			LevelProgressSaveData resetData = new LevelProgressSaveData();
			resetData.Reset();
			return JsonUtils.SerialiseDataToJson(resetData);
		}

		var localData = maybeLocalData.GetValue();
		var remoteData = maybeRemoteData.GetValue();

		LevelProgressSaveData mergedData = LevelProgressSaveData.Combine(localData, remoteData, OnlineStorageSystem.ResolutionBias.LOCAL, OnlineStorageSystem.ResolutionBias.REMOTE);
		string serializedJson = JsonUtils.SerialiseDataToJson(mergedData);

		return serializedJson;
	}

	/// <summary>
	/// Restores the default save data, arms the first-play event again and saves the defaults over
	/// the stored copies.
	/// </summary>
	public void Reset()
	{
		m_saveData.Reset();
		m_isFirstPlay = true;
		m_isFirstPlayConsumed = false;

		Save();
	}

	public bool IsFirstPlay()
	{
		return m_isFirstPlay;
	}

	/// <summary>
	/// Fetches the public progression data of the given accounts under the public key. The
	/// callbacks receive the storage service's raw results.
	/// </summary>
	public void PullOtherAccountData(
		string[] in_hatchIDs,
		Rcs.ServiceStorage.DataByAccountIdGetCallback in_successDelegate,
		Rcs.ServiceStorage.DataGetErrorCallback in_failedDelegate)
	{
		AppSingleton<OnlineStorageSystem>.GetInstance().PullOthersPublic(in_hatchIDs, k_publicDataStorageKey, in_successDelegate, in_failedDelegate);
	}

	/// <summary>
	/// Returns the stored string unchanged for any pair of versions.
	/// </summary>
	public string ConvertVersion(int in_from, int in_to, string in_toConvert)
	{
		return in_toConvert;
	}

	/// <summary>
	/// Conditional on DEBUG, so calls to it are removed from builds without that symbol. Raises the
	/// island's count by in_unlockCount, capped at its playable levels. For example, 3 unlocked
	/// plus 2 on a 10-level island gives 5, and the last-played level becomes progress number 4.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	public void Debug_UnlockNextLevels(string in_island, int in_unlockCount = 1)
	{
		// Sets a pending COMPLETED result, so the next ConsumeLevelCompleteEvent reports the debug
		// unlock like a normal completion.
		m_result = LevelResult.COMPLETED;
		int levelCount = LevelsListSystem.GetInstance().GetPlayableLevelsCount(in_island);
		int progress = GetUnlockedLevelsCount(in_island) + in_unlockCount;
		if (progress > levelCount) progress = levelCount;
		SetUnlockLevelsCount(in_island, progress);

		m_saveData.LastPlayedLevel = LevelsListSystem.GetInstance().GetLevelInfoForProgressNumber(in_island, progress - 1).LevelName;

		Save();

		LevelMarkersSystem markerSystem = LevelMarkersSystem.GetInstance();

		var loadedSegments = MapStreamingSystem.GetInstance().GetLoadedSegmentNames();
		// Unloads and then loads the level markers of every map segment that is currently loaded,
		// after the new progress is saved.
		foreach (var loadedSegment in loadedSegments)
		{
			markerSystem.Unload(loadedSegment);

			markerSystem.Load(loadedSegment);
		}
	}

	/// <summary>
	/// Conditional on DEBUG. Unlocks every playable level of the island, marks the last one as last
	/// played, reloads the markers of loaded segments and passes the highest unlocked level of any
	/// island to PlayerInventory.OnLevelComplete.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	public void Debug_UnlockAllLevels(string in_island)
	{
		m_result = LevelResult.COMPLETED;
		int levelCount = LevelsListSystem.GetInstance().GetPlayableLevelsCount(in_island);
		SetUnlockLevelsCount(in_island, levelCount);

		m_saveData.LastPlayedLevel = LevelsListSystem.GetInstance().GetLevelInfoForProgressNumber(in_island, levelCount).LevelName;

		Save();

		LevelMarkersSystem markerSystem = LevelMarkersSystem.GetInstance();

		var loadedSegments = MapStreamingSystem.GetInstance().GetLoadedSegmentNames();
		foreach (var loadedSegment in loadedSegments)
		{
			markerSystem.Unload(loadedSegment);

			markerSystem.Load(loadedSegment);
		}

		//all levels to be unlocked mean we should force grant the highest unlocked level reward
		PlayerInventory.GetInstance().OnLevelComplete(GetHighestUnlockedLevelOfAnyIsland().GetValue());
	}

	/// <summary>
	/// Serializable progress. Unlock counts and ranks live inside m_publicData and are reached
	/// through forwarding properties. Scores, per-level timestamps and last-played names are held
	/// only in the private part.
	/// </summary>
	public class LevelProgressSaveData
	{
		/// <summary>
		/// The subset written under the public key: unlocked count and rank for each island, and
		/// the epoch of the last save.
		/// </summary>
		public class PublicSaveData
		{
			public PublicSaveData()
			{
			}
			public PublicSaveData(Dictionary<string, int> in_unlockedLevelsCount, Dictionary<string, int> in_unlockedLevelsRanks, long in_lastplayedEpoch)
			{
				m_highestUnlockedLevelRank = in_unlockedLevelsRanks;
				m_unlockedLevelsCount = in_unlockedLevelsCount;
				m_lastPlayedEpoch = in_lastplayedEpoch;
			}
			public Dictionary<string, int> UnlockedLevelsCount { get { return m_unlockedLevelsCount; } set { m_unlockedLevelsCount = value; } }
			public Dictionary<string, int> HighestUnlockedLevelRank { get { return m_highestUnlockedLevelRank; } set { m_highestUnlockedLevelRank = value; } }
			public long LastPlayedEpoch { get { return m_lastPlayedEpoch; } set { m_lastPlayedEpoch = value; } }

			private long m_lastPlayedEpoch;
			private Dictionary<string, int> m_unlockedLevelsCount = new Dictionary<string, int>();
			private Dictionary<string, int> m_highestUnlockedLevelRank = new Dictionary<string, int>();
		}

		/// <summary>
		/// Slot positions in the arrays built by ParsePublicUnlockData. COUNT is the array length,
		/// so each array holds 2 values.
		/// </summary>
		public enum PublicUnlockData
		{
			LEVEL = 0,
			RANK,
			COUNT
		}

		/// <summary>
		/// Builds a new save from two sources, island by island. For each island it keeps the
		/// higher unlock count together with that source's rank, then merges scores and timestamps.
		/// The outer loop runs twice, swapping the sources and their biases between passes. The
		/// second pass adds only islands not already merged, so islands found in just one source
		/// are kept too.
		/// </summary>
		public static LevelProgressSaveData Combine(LevelProgressSaveData in_a, LevelProgressSaveData in_b, OnlineStorageSystem.ResolutionBias in_biasA = OnlineStorageSystem.ResolutionBias.NONE, OnlineStorageSystem.ResolutionBias in_biasB = OnlineStorageSystem.ResolutionBias.NONE)
		{
			LevelProgressSaveData mergedData = new LevelProgressSaveData();

			//first pass through both dictionaries and take the highest bias value into the merged data
			for (int dictPassIndex = 0; dictPassIndex < 2; ++dictPassIndex)
			{
				foreach (var valuePair in in_a.UnlockedLevelsCount)
				{
					// Skips islands that the first pass already merged, so each island is decided
					// once.
					if (dictPassIndex > 0 && mergedData.UnlockedLevelsCount.ContainsKey(valuePair.Key))
					{
						continue;
					}

					// TryGetValue writes 0 when b lacks the island, so a missing island counts as
					// 0 in the comparison below, and a then wins because its count is 0 or more.
					int valueInB = -1;
					in_b.UnlockedLevelsCount.TryGetValue(valuePair.Key, out valueInB);

					LevelProgressSaveData biasData;
					LevelProgressSaveData secondaryData;

					//take highest value and most recent level played
					if (valuePair.Value >= valueInB)
					{
						biasData = in_a;
						secondaryData = in_b;

						mergedData.UnlockedLevelsCount.AddOrUpdate(valuePair.Key, valuePair.Value);
						mergedData.HighestUnlockedLevelRank.AddOrUpdate(valuePair.Key, biasData.HighestUnlockedLevelRank.GetValueOrDefault(valuePair.Key, 1));
						OnlineStorageSystem.GetInstance().SetResolutionBias(valuePair.Key, in_biasA);
					}
					else
					{
						biasData = in_b;
						secondaryData = in_a;

						mergedData.UnlockedLevelsCount.AddOrUpdate(valuePair.Key, valueInB);
						mergedData.HighestUnlockedLevelRank.AddOrUpdate(valuePair.Key, biasData.HighestUnlockedLevelRank.GetValueOrDefault(valuePair.Key, 1));
						OnlineStorageSystem.GetInstance().SetResolutionBias(valuePair.Key, in_biasB);
					}

					//take MRU values for last played level
					string lastPlayedLevel = string.Empty;
					// Takes the winning source's last-played level for the island and falls back
					// to the other source. An empty result is not stored.
					if (!biasData.LastPlayedLevelsForIslands.TryGetValue(valuePair.Key, out lastPlayedLevel))
					{
						secondaryData.LastPlayedLevelsForIslands.TryGetValue(valuePair.Key, out lastPlayedLevel);
					}
					if (!string.IsNullOrEmpty(lastPlayedLevel))
					{
						mergedData.LastPlayedLevelsForIslands.AddOrUpdate(valuePair.Key, lastPlayedLevel);
					}


					//take MAX values for scores/ranks
					List<LevelScores> aScores = null;
					List<LevelScores> bScores = null;
					if (biasData.LevelScores.TryGetValue(valuePair.Key, out aScores) == true)
					{
						if (!secondaryData.LevelScores.TryGetValue(valuePair.Key, out bScores))
						{
							mergedData.LevelScores.AddOrUpdate(valuePair.Key, aScores);
						}
						else
						{
							// Keeps the higher score at each level index. The merged list has the
							// winning source's length, so extra entries in the losing source are
							// dropped. For example, scores [500, 200] and [300, 400, 100] merge to
							// [500, 400].
							List<LevelScores> bestScores = new List<LevelScores>();
							for (int i = 0; i < aScores.Count; ++i)
							{
								bestScores.Add(i >= bScores.Count ? aScores[i] : (aScores[i].m_highestScore > bScores[i].m_highestScore ? aScores[i] : bScores[i]));
							}
							mergedData.LevelScores.AddOrUpdate(valuePair.Key, bestScores);
						}
					}
					else if (secondaryData.LevelScores.TryGetValue(valuePair.Key, out bScores))
					{
						LogUtils.WarningLog("preferred data didn't have Scores array but other did");
						mergedData.LevelScores.AddOrUpdate(valuePair.Key, bScores);
					}

					//merge the last play time stamps
					List<long> aPlayTimestamps = null;
					List<long> bPlayTimestamps = null;
					if (biasData.LastPlayedTimestamps.TryGetValue(valuePair.Key, out aPlayTimestamps) == true)
					{
						if (!secondaryData.LastPlayedTimestamps.TryGetValue(valuePair.Key, out bPlayTimestamps))
						{
							mergedData.LastPlayedTimestamps.AddOrUpdate(valuePair.Key, aPlayTimestamps);
						}
						else
						{
							List<long> bestTimestamps = new List<long>();
							for (int i = 0; i < aPlayTimestamps.Count; ++i)
							{
								long bestTime = 0;
								// Keeps the smaller timestamp at each index. Unplayed slots are
								// padded with Int64.MaxValue, so a real time always beats padding.
								// Beyond the losing list's end, the winning value is used.
								if (i >= bPlayTimestamps.Count || aPlayTimestamps[i] < bPlayTimestamps[i])
								{
									bestTime = aPlayTimestamps[i];
								}
								else
								{
									bestTime = bPlayTimestamps[i];
								}
								bestTimestamps.Add(bestTime);
							}
							mergedData.LastPlayedTimestamps.AddOrUpdate(valuePair.Key, bestTimestamps);
						}
					}
					else if (secondaryData.LastPlayedTimestamps.TryGetValue(valuePair.Key, out bPlayTimestamps))
					{
						LogUtils.WarningLog("preferred data didn't have timestamps array but other did");
						mergedData.LastPlayedTimestamps.AddOrUpdate(valuePair.Key, bPlayTimestamps);
					}
				}

				//swap the sources in order to iterate the second part of this now as well, no point in copy-pasting the whole body
				LevelProgressSaveData tempData = in_a;
				in_a = in_b;
				in_b = tempData;

				OnlineStorageSystem.ResolutionBias tempBias = in_biasA;
				in_biasA = in_biasB;
				in_biasB = tempBias;
			}

			//set last played level to be the MRU out of the two
			if (in_a.LastPlayedLevel != null && in_a.LastPlayedLevel.Length > 0)
			{
				mergedData.LastPlayedLevel = in_a.LastPlayedLevel;
			}
			else if (in_b.LastPlayedLevel != null && in_b.LastPlayedLevel.Length > 0)
			{
				mergedData.LastPlayedLevel = in_b.LastPlayedLevel;
			}

			// An empty merge gets the same starting state as Reset, with one level unlocked on
			// BirdIsland.
			if (mergedData.UnlockedLevelsCount.Count == 0)
			{
				mergedData.UnlockedLevelsCount.Add("BirdIsland", 1);
			}

			//default to the higher value of the last played epoch, when we actually do the resolution between the two we're going to use a custom resolver
			//for merging the actual levels data
			mergedData.PublicData.LastPlayedEpoch = in_a.PublicData.LastPlayedEpoch > in_b.PublicData.LastPlayedEpoch ? in_a.PublicData.LastPlayedEpoch : in_b.PublicData.LastPlayedEpoch;

			return mergedData;
		}

		/// <summary>
		/// Stamps the current server epoch, unlocks the first BirdIsland level, clears ranks,
		/// scores, timestamps and last-played data, and creates empty score and timestamp lists for
		/// every saga island.
		/// </summary>
		public void Reset()
		{
			m_publicData.LastPlayedEpoch = ServerTime.GetServerTimeEpochOrDefault();

			m_publicData.UnlockedLevelsCount.Clear();
			m_publicData.UnlockedLevelsCount.Add("BirdIsland", 1);
			m_publicData.HighestUnlockedLevelRank.Clear();

			m_levelScores.Clear();
			m_lastPlayedTimestamps.Clear();
			var islandList = LevelsListSystem.GetInstance().GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND);
			for (int i = 0; i < islandList.Count; ++i)
			{
				m_levelScores.Add(islandList[i], new List<LevelScores>());
				m_lastPlayedTimestamps.Add(islandList[i], new List<long>());
			}

			m_lastPlayedLevelsForIslands.Clear();
			m_lastPlayedLevel = string.Empty;
		}

		/// <summary>
		/// Writes the score record at the level's index and pads the list with default records when
		/// it is too short. For example, with 2 records and LevelIndex 5, defaults fill indices 2
		/// to 4 and the new record goes at 5. The island must already have a list, or the
		/// dictionary lookup throws.
		/// </summary>
		public void SetHighestLevelScores(LevelsListSystem.LevelInfo in_levelInfo, int in_highestScore, int in_rank)
		{
			if (m_levelScores[in_levelInfo.IslandName].Count <= in_levelInfo.LevelIndex)
			{
				LevelScores newRecord = new LevelScores();
                newRecord.m_highestScore = in_highestScore;
                newRecord.m_highestRank = in_rank;
				for (int i = m_levelScores[in_levelInfo.IslandName].Count; i < in_levelInfo.LevelIndex; ++i)
				{
					m_levelScores[in_levelInfo.IslandName].Add(new LevelScores());
				}
				m_levelScores[in_levelInfo.IslandName].Add(newRecord);
			}
			else
			{
				// LevelScores is a struct, so the indexer returns a copy. The changed copy has to
				// be written back for the list to change.
				LevelScores scores = m_levelScores[in_levelInfo.IslandName][in_levelInfo.LevelIndex];
				scores.m_highestScore = in_highestScore;
				scores.m_highestRank = in_rank;
				m_levelScores[in_levelInfo.IslandName][in_levelInfo.LevelIndex] = scores;
			}

			int progress = UnlockedLevelsCount.GetValueOrDefault(in_levelInfo.IslandName, 0);

			//if rank reported is for the currently unlocked level that this save will NEXT SET TO COMPLETE, update the rank in the public data set
			if (progress == in_levelInfo.ProgressNumber)
			{
				HighestUnlockedLevelRank.AddOrUpdate(in_levelInfo.IslandName, in_rank);
			}
		}

		public void SetLastPlayedTimestamp(LevelsListSystem.LevelInfo in_levelInfo, long in_timestamp)
		{
			// Pads missing earlier slots with Int64.MaxValue before appending. For example, with 1
			// entry and LevelIndex 3, slots 1 and 2 get MaxValue and slot 3 gets the timestamp.
			// The island must already have a list.
			if (m_lastPlayedTimestamps[in_levelInfo.IslandName].Count <= in_levelInfo.LevelIndex)
			{
				for (int i = m_lastPlayedTimestamps[in_levelInfo.IslandName].Count; i < in_levelInfo.LevelIndex; ++i)
				{
					m_lastPlayedTimestamps[in_levelInfo.IslandName].Add(Int64.MaxValue);
				}
				m_lastPlayedTimestamps[in_levelInfo.IslandName].Add(in_timestamp);
			}
			else
			{
				m_lastPlayedTimestamps[in_levelInfo.IslandName][in_levelInfo.LevelIndex] = in_timestamp;
			}
		}

		public void SetUnlockedLevelsCount(string in_islandName, int in_amount)
		{
			// Clamps to the range 0 through the island's playable level count, so debug or merge
			// paths cannot store more levels than exist.
			in_amount = Mathf.Clamp(in_amount, 0, LevelsListSystem.GetInstance().GetPlayableLevelsCount(in_islandName));
			m_publicData.UnlockedLevelsCount.AddOrUpdate(in_islandName, in_amount);
		}

		/// <summary>
		/// Returns 0 when the island has no list or the index is outside it.
		/// </summary>
		public int GetHighestScoreForLevel(LevelsListSystem.LevelInfo in_levelInfo)
		{
			int value = 0;

			List<LevelScores> scores = null;
			if (m_levelScores.TryGetValue(in_levelInfo.IslandName, out scores) == true && scores.IndexWithinRange(in_levelInfo.LevelIndex))
			{
				value = scores[in_levelInfo.LevelIndex].m_highestScore;
			}

			return value;
		}

		public int GetHighestRankForLevel(LevelsListSystem.LevelInfo in_levelInfo)
		{
			int value = 0;

			List<LevelScores> scores = null;
			if (m_levelScores.TryGetValue(in_levelInfo.IslandName, out scores) == true && scores.IndexWithinRange(in_levelInfo.LevelIndex))
			{
				value = scores[in_levelInfo.LevelIndex].m_highestRank;
			}

			return value;
		}

		/// <summary>
		/// Returns Int64.MinValue when no entry exists. A padded slot returns Int64.MaxValue.
		/// </summary>
		public long GetLastPlayedTimestampForLevel(LevelsListSystem.LevelInfo in_levelInfo)
		{
			long value = Int64.MinValue;

			List<long> timestamp = null;
			if (m_lastPlayedTimestamps.TryGetValue(in_levelInfo.IslandName, out timestamp) == true && timestamp.IndexWithinRange(in_levelInfo.LevelIndex))
			{
				value = timestamp[in_levelInfo.LevelIndex];
			}

			return value;
		}

		/// <summary>
		/// Adds up the best ranks of every stored level on every island. Default padding records
		/// add 0.
		/// </summary>
		public int CalculateTotalRank()
		{
			int value = 0;

			Dictionary<string, List<LevelScores>>.ValueCollection list = m_levelScores.Values;
			foreach (List<LevelScores> islandScore in list)
			{
				foreach (LevelScores level in islandScore)
				{
					value += level.m_highestRank;
				}
			}

			return value;
		}

		/// <summary>
		/// Counts the island's levels whose best rank is 3 or more. The island must have a score
		/// list, or the lookup throws.
		/// </summary>
		public int CalculateIslandTotalMaxRank(string in_islandName)
		{
			int value = 0;

			List<LevelScores> islandScore = m_levelScores[in_islandName];
			foreach (LevelScores level in islandScore)
			{
				if (level.m_highestRank >= 3)
				{
					value++;
				}
			}

			return value;
		}

		public int GetUnlockedLevelsCount(string in_islandName)
		{
			return GetUnlockedLevelsCountFromDictionary(in_islandName, m_publicData.UnlockedLevelsCount);
		}

		/// <summary>
		/// Get the total number of unlocked levels for every sagamap island.
		/// </summary>
		public int GetUnlockedLevelsCountForSagaMapIslands()
		{
			int result = 0;
			var islandList = LevelsListSystem.GetInstance().GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND);
			for (int islandIndex = 0; islandIndex < islandList.Count; ++islandIndex)
			{
				result += GetUnlockedLevelsCount(islandList[islandIndex]);
			}
			return result;
		}

		/// <summary>
		/// Islands with no entry count as 0 unlocked levels.
		/// </summary>
		public static int GetUnlockedLevelsCountFromDictionary(string in_islandName, Dictionary<string, int> in_unlockedLevelsCount)
		{
			int result = 0;
			in_unlockedLevelsCount.TryGetValue(in_islandName, out result);
			return result;
		}

		public void SetLastPlayedLevelForIsland(string in_islandName, string in_levelName)
		{
			m_lastPlayedLevelsForIslands.AddOrUpdate(in_islandName, in_levelName);
		}

		public Maybe<string> GetLastPlayedLevelForIsland(string in_islandName)
		{
			string lastPlayedLevel = string.Empty;
			if (m_lastPlayedLevelsForIslands.TryGetValue(in_islandName, out lastPlayedLevel))
			{
				return Maybe<string>.Some(lastPlayedLevel);
			}

			return Maybe<string>.None();
		}

		/// <summary>
		/// Only saga islands are considered. With equal counts, the island enumerated first is
		/// kept, because the comparison is strict. None is returned only when no saga island has an
		/// entry, since stored counts are never negative.
		/// </summary>
		public Maybe<KeyValuePair<string, int>> GetHighestProgressOfAnyIsland()
		{
			KeyValuePair<string, int> progress = new KeyValuePair<string, int>(string.Empty, Int32.MinValue);
			foreach (var value in m_publicData.UnlockedLevelsCount)
			{
				if (LevelsListSystem.GetInstance().GetIslandType(value.Key) != LevelsListSystem.IslandType.SAGA_MAP_ISLAND) continue;
				if (value.Value > progress.Value)
				{
					progress = value;
				}
			}

			if (progress.Value >= 0)
			{
				return Maybe<KeyValuePair<string, int>>.Some(progress);
			}
			return Maybe<KeyValuePair<string, int>>.None();
		}

		/// <summary>
		/// Updates the stored epoch to the current server time before serializing, so each save
		/// records when it was written.
		/// </summary>
		public string ToPublicData()
		{
			m_publicData.LastPlayedEpoch = ServerTime.GetInstance().GetServerTimeUnixStamp();
			return JsonUtils.SerialiseDataToJson(m_publicData);
		}

		/// <summary>
		/// Turns public JSON into island-keyed arrays of [unlocked count, rank], with the slots
		/// given by PublicUnlockData. A missing rank becomes 1.
		/// </summary>
		public static Dictionary<string, int[]> ParsePublicUnlockData(string in_dataBuffer)
		{
			//cast it into the public data format, which is a DIRECT list of parameters described in the rcs server, so its a little duplicated,
			//but that's ok, as its just about getting the state data into our game.
			Maybe<LevelProgressSaveData.PublicSaveData> maybePublicStorageData = JsonUtils.ParseJsonFileFromBuffer<LevelProgressSaveData.PublicSaveData>(in_dataBuffer);
			LevelProgressSaveData.PublicSaveData publicData = maybePublicStorageData.GetValue();

			Dictionary<string, int[]> unlockData = new Dictionary<string, int[]>();

			foreach (var programEntry in publicData.UnlockedLevelsCount)
			{
				unlockData.Add(
					programEntry.Key,
					new int[(int)PublicUnlockData.COUNT] { programEntry.Value, publicData.HighestUnlockedLevelRank.GetValueOrDefault(programEntry.Key, 1) });
			}

			return unlockData;
		}

		/// <summary>
		/// Builds public JSON for one island with the given count and a random rank. Random.Range
		/// with int arguments excludes the upper bound, so the rank is 1, 2 or 3.
		/// </summary>
		public static string Debug_CreateFakePublicData(string in_islandName, int in_levelsCount)
		{
			//rcs format for the profile, we'll force it to a couple of levels on the requested island
			LevelProgressSaveData.PublicSaveData data = new LevelProgressSaveData.PublicSaveData
			{
				UnlockedLevelsCount = new Dictionary<string, int>() { { in_islandName, in_levelsCount } },
				HighestUnlockedLevelRank = new Dictionary<string, int>() { { in_islandName, UnityEngine.Random.Range(1, 4) } }
			};

			return JsonUtils.SerialiseDataToJson(data);
		}
		
		//accesors & mutators for our private variables, just so we can serialize them
		public PublicSaveData PublicData { get { return m_publicData; } set { m_publicData = value; } }
		/// <summary>
		/// Forwards to the public data, so unlock counts and ranks are held in one place and saved
		/// in both the private and the public copies.
		/// </summary>
		public Dictionary<string, int> UnlockedLevelsCount { get { return m_publicData.UnlockedLevelsCount; } set { m_publicData.UnlockedLevelsCount = value; } }
		public Dictionary<string, int> HighestUnlockedLevelRank { get { return m_publicData.HighestUnlockedLevelRank; } set { m_publicData.HighestUnlockedLevelRank = value; } }
		public Dictionary<string, string> LastPlayedLevelsForIslands { get { return m_lastPlayedLevelsForIslands; } set { m_lastPlayedLevelsForIslands = value; } }
		public string LastPlayedLevel { get { return m_lastPlayedLevel; } set { m_lastPlayedLevel = value; } }
		public Dictionary<string, List<LevelScores>> LevelScores { get { return m_levelScores; } set { m_levelScores = value; } }
		public Dictionary<string, List<long>> LastPlayedTimestamps { get { return m_lastPlayedTimestamps; } set { m_lastPlayedTimestamps = value; } }


		private PublicSaveData m_publicData = new PublicSaveData();
		private Dictionary<string, string> m_lastPlayedLevelsForIslands = new Dictionary<string, string>();
		private string m_lastPlayedLevel = string.Empty;
		private Dictionary<string, List<LevelScores>> m_levelScores = new Dictionary<string, List<LevelScores>>();
		private Dictionary<string, List<long>> m_lastPlayedTimestamps = new Dictionary<string, List<long>>();
	}

	/// <summary>
	/// Best score and rank for one level. It is a value type, so list entries are copies until they
	/// are written back.
	/// </summary>
	public struct LevelScores
	{
		public int m_highestScore;
		public int m_highestRank;
	}

	//PRIVATE MEMBERS
	private const string k_milenorStorageKey = "LevelProgress";
	private const string k_publicDataStorageKey = "PublicProgressionData";
	/// <summary>
	/// Pending level outcome, set by OnLevelStarted, OnLevelCompleted, OnLevelFailed and the debug
	/// unlocks, and cleared when ConsumeLevelCompleteEvent reads it.
	/// </summary>
	private LevelResult m_result;
	private bool m_isFirstPlay;
	private bool m_isFirstPlayConsumed;
	private LevelProgressSaveData m_saveData = new LevelProgressSaveData();
	/// <summary>
	/// Unlock counts used as the "before" side of ConsumeLevelCompleteEvent. They are replaced on
	/// pull and updated on each unlock and each consumed completion.
	/// </summary>
	private Dictionary<string, int> m_prevUnlockedLevelsCount = new Dictionary<string, int>();
	/// <summary>
	/// Set by OnLevelCompleted for saga levels when a new best score comes with a higher rank than
	/// the stored one.
	/// </summary>
	private bool m_hasRankIncreased;
}
