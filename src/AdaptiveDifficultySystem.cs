/*
 * Tracks failures per island and per level for saga map levels, and from them sets the difficulty
 * of upcoming levels. All state lives in one SaveData instance, which Pull, OnResolvedPrivate or
 * Reset builds and passes through FillOutData. The level-event methods index into its arrays
 * directly, so they need that to have happened first. OnLevelFailed counts fails on the newest
 * unlocked level. OnLevelCompleted clears the per-level counter and, at the stored index, calls
 * EvaluatePeriodicDifficulty, which moves the difficulty one step, writes it over the next window
 * and saves. SolveConflictPrivate merges local and remote JSON island by island, using the storage
 * system's resolution bias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AdaptiveDifficultySystem : AppSingleton<AdaptiveDifficultySystem>, IOnlineStorage
{    
    /// <summary>
    /// Key under which this data is pulled from and saved to online storage; GetStorageKey returns
    /// the same value.
    /// </summary>
    private const string k_milenorStorageKey = "AdaptDiff";
    
    private const Difficulty k_defaultDifficulty = Difficulty.MEDIUM;

    /// <summary>
    /// The values are consecutive so EvaluatePeriodicDifficulty can step by adding or subtracting 1
    /// and clamp between EASY (0) and HARD (2). UNKNOWN follows HARD as 3 and is returned by
    /// GetMostRecentDifficulty when no data is loaded.
    /// </summary>
    public enum Difficulty
    {
        TUTORIAL = -1,
        EASY = 0,
        MEDIUM = 1,
        HARD = 2,
        UNKNOWN
    }

    /// <summary>
    /// Serialized to JSON as one object. Every dictionary is keyed by island name, and each array
    /// is indexed by a level's LevelIndex within that island.
    /// </summary>
    private class SaveData
    {
        public Dictionary<string, int[]> ConcurrentFailedAttempts = new Dictionary<string, int[]>();
        public Dictionary<string, int[]> FailedAttempts = new Dictionary<string, int[]>();
        public Dictionary<string, Difficulty[]> Difficulties = new Dictionary<string, Difficulty[]>();
        public Dictionary<string, int> NextEvaluationLevel = new Dictionary<string, int>();
        public Difficulty MostRecentDifficulty = Difficulty.MEDIUM;
        /// <summary>
        /// Compared in SolveConflictPrivate to choose which side's MostRecentDifficulty survives a
        /// merge.
        /// </summary>
        public long MostRecentDifficultyTime = 0;
    };

    /// <summary>
    /// Null until a pull or Reset runs. GetMostRecentDifficulty checks for that; the level-event
    /// methods do not.
    /// </summary>
    private SaveData m_saveData = null;

    public string GetStorageKey() 
    {
        return k_milenorStorageKey;
    }
    
    /// <summary>
    /// Brings every saga map island's three arrays to the island's current level count, so later
    /// indexing by LevelIndex stays in range after levels are added or removed. Islands in the
    /// saved data but absent from the list are left untouched.
    /// </summary>
    private void FillOutData(SaveData in_saveData)
    {
        List<string> islandsList = AppSingleton<LevelsListSystem>.GetInstance().GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND);
        for(int i = 0; i < islandsList.Count; i++)
        {
            string currentIsland = islandsList[i];
            int numLevelsInIsland = AppSingleton<LevelsListSystem>.GetInstance().GetReadOnlyLevelsList(currentIsland).Count;

            {
                // Resize failed attempts dictionary entry to be correct length and initialize to 0.
                int[] failedAttemptsInIsland = default(int[]); 
                // An island with no saved entry starts from an empty array, so the resize yields
                // an array filled entirely with the default.
                if (!in_saveData.FailedAttempts.TryGetValue(currentIsland, out failedAttemptsInIsland))
                {
                    failedAttemptsInIsland = new int[0];
                }
                failedAttemptsInIsland = ArrayUtils.Resize(failedAttemptsInIsland, numLevelsInIsland, 0);
                // The resized array is stored back under the island key, replacing the saved one.
                DictionaryUtils.AddOrUpdate(in_saveData.FailedAttempts, currentIsland, failedAttemptsInIsland);
            }

            {
                // Resize concurrent failed attempts dictionary entry to be correct length and initialize to 0.
                int[] concurrentFailedAttemptsInIsland = default(int[]); 
                if (!in_saveData.ConcurrentFailedAttempts.TryGetValue(currentIsland, out concurrentFailedAttemptsInIsland))
                {
                    concurrentFailedAttemptsInIsland = new int[0];
                }
                concurrentFailedAttemptsInIsland = ArrayUtils.Resize(concurrentFailedAttemptsInIsland, numLevelsInIsland, 0);
                DictionaryUtils.AddOrUpdate(in_saveData.ConcurrentFailedAttempts, currentIsland, concurrentFailedAttemptsInIsland);
            }
            
            {
                // Resize difficulties dictionary entry to be correct length and initialize to medium difficulty.
                Difficulty[] difficultiesInIsland = default(Difficulty[]); 
                if (!in_saveData.Difficulties.TryGetValue(currentIsland, out difficultiesInIsland))
                {
                    difficultiesInIsland = new Difficulty[0];
                }
                difficultiesInIsland = ArrayUtils.Resize(difficultiesInIsland, numLevelsInIsland, Difficulty.MEDIUM);
                DictionaryUtils.AddOrUpdate(in_saveData.Difficulties, currentIsland, difficultiesInIsland);
            }

            // If we don't have an start point for our next evaluation. initialize to our first dynamic difficulty evaluation dictated by design.
            if (!in_saveData.NextEvaluationLevel.ContainsKey(currentIsland))
            {
                int evaluationWindow = DifficultyEconomyMetadata.GetPeriodicEvaluationWindow();
                int startLevel = DifficultyEconomyMetadata.GetMesuarementStartLevelIndex();
                // The first evaluation falls on the last level of the first window. Example: start
                // index 3 and window 5 give 3 + 5 - 1 = 7, so completing level index 7 evaluates
                // indices 3 to 7. Existing entries are kept, so a reload does not move the next
                // evaluation point.
                in_saveData.NextEvaluationLevel.Add(currentIsland, startLevel + evaluationWindow - 1);
            }
        }
    }

    /// <summary>
    /// Both arrays are looked up without checks, so the island must have been filled by FillOutData
    /// first.
    /// </summary>
    public void OnLevelFailed(LevelsListSystem.LevelInfo in_levelInfo)
    {
        if (in_levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL)
        {   
            // Only increment if you attempt >most recent< unlocked level
            int mostRecentUnlockedLevelIndex = AppSingleton<LevelProgressSystem>.GetInstance().GetUnlockedLevelsCount(in_levelInfo.IslandName);
            // Only attempts at the newest unlocked level count, so replays of earlier levels leave
            // the counters alone. Example: with 12 unlocked levels, only the level whose
            // ProgressNumber is 12 is counted.
            if (in_levelInfo.ProgressNumber == mostRecentUnlockedLevelIndex)
            {
                int[] fails = m_saveData.FailedAttempts[in_levelInfo.IslandName];
                fails[in_levelInfo.LevelIndex]++;

                int[] concurrentFails = m_saveData.ConcurrentFailedAttempts[in_levelInfo.IslandName];
                concurrentFails[in_levelInfo.LevelIndex]++;
            }
        }
    }

    /// <summary>
    /// Requires loaded data for the island, as both dictionaries are indexed without a check.
    /// </summary>
    public void OnLevelCompleted(LevelsListSystem.LevelInfo in_levelInfo)
    {
        if (in_levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL)
        {
            // Reset concurrency counter
            int[] concurrentFails = m_saveData.ConcurrentFailedAttempts[in_levelInfo.IslandName];
            // Cleared on any completion of a saga level, including replays, while the total in
            // FailedAttempts keeps its value.
            concurrentFails[in_levelInfo.LevelIndex] = 0;
            
            int evaluateAtLevel = m_saveData.NextEvaluationLevel[in_levelInfo.IslandName];
            // Equality is required, so evaluation runs only when that exact level index is
            // completed.
            if (in_levelInfo.LevelIndex == evaluateAtLevel)
            {
                // Evaluate average failure count for last level window and assign new difficulty to next level window
                EvaluatePeriodicDifficulty(in_levelInfo);
            }
        }
    }

    private void EvaluatePeriodicDifficulty(LevelsListSystem.LevelInfo in_levelInfo)
    {
        // The level just completed supplies the base difficulty that is moved up or down.
        Difficulty currentDifficulty = GetLevelDifficulty(in_levelInfo);
        
        Difficulty evaluatedDifficulty = Difficulty.MEDIUM;
        int evaluationWindow = DifficultyEconomyMetadata.GetPeriodicEvaluationWindow();
        
        // Calculate how difficult it was to pass the latest level window.
        float failCount = CalculateFailsPerLevel(in_levelInfo.IslandName, Mathf.Max(in_levelInfo.LevelIndex - (evaluationWindow - 1), 0), in_levelInfo.LevelIndex);

        // If it was hard, lower the difficulty
        float lowerThreshold = DifficultyEconomyMetadata.GetLowerDifficultyFailPerLevelThreshold();
        float upperThreshold = DifficultyEconomyMetadata.GetRaiseDifficultyFailPerLevelThreshold();
        // Many fails above the lowering threshold make play easier, and few fails below the
        // raising threshold make it harder. The lowering check runs first, so it wins if the
        // thresholds overlap.
        if (failCount > lowerThreshold)
        {
            // Clamped at EASY. Example: MEDIUM (1) becomes EASY (0), EASY stays EASY, and a stored
            // TUTORIAL (-1) also becomes EASY.
            evaluatedDifficulty = (Difficulty)Mathf.Max((int)(currentDifficulty) - 1, (int)Difficulty.EASY);
        }
        else if (failCount < upperThreshold)
        {
            // Clamped at HARD. Example: MEDIUM (1) becomes HARD (2), and HARD stays HARD.
            evaluatedDifficulty = (Difficulty)Mathf.Min((int)(currentDifficulty) + 1, (int)Difficulty.HARD);
        }
        else
        {
            evaluatedDifficulty = currentDifficulty;
        }

        // Now increment the difficulty of the next level window
        int levelCount = AppSingleton<LevelsListSystem>.GetInstance().GetPlayableLevelsCount(in_levelInfo.IslandName) - 1;
        int nextWindowStart = Mathf.Min(in_levelInfo.LevelIndex + 1, levelCount);
        // Both ends are clamped to the last playable index, and the range is inclusive, so it
        // spans window + 1 levels. Example: LevelIndex 7, window 5 and 20 playable levels (last
        // index 19) give indices 8 to 13. On the last level of an island, only that level is
        // written.
        int nextWindowEnd = Mathf.Min(in_levelInfo.LevelIndex + 1 + evaluationWindow, levelCount);
        SetDifficultyForLevels(in_levelInfo.IslandName, nextWindowStart, nextWindowEnd, evaluatedDifficulty);        

        // Update evaluation counter
        DictionaryUtils.AddOrUpdate(m_saveData.NextEvaluationLevel, in_levelInfo.IslandName, in_levelInfo.LevelIndex + evaluationWindow);

        m_saveData.MostRecentDifficulty = evaluatedDifficulty;
        // Pushes the whole SaveData, including fail counts recorded since the last save.
        Save();

        // The analytics event is sent only when the difficulty actually changes.
        if (evaluatedDifficulty != currentDifficulty)
        {
            // Emit analytic
            AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.DIFFICULTY_ADJUSTED, currentDifficulty.ToString(), evaluatedDifficulty.ToString(), in_levelInfo.ProgressNumber.ToString(), in_levelInfo.LevelName, in_levelInfo.IslandName);
        }
    }

    /// <summary>
    /// Copies the total fail counts for the inclusive index range into a float array and reduces it
    /// with MathUtils.Median. Totals from FailedAttempts are used, so they keep growing across
    /// replays.
    /// </summary>
    private float CalculateFailsPerLevel(string in_islandName, int in_startIndex, int in_endIndex)
    {
        int levelCount = in_endIndex - in_startIndex + 1;
        int[] fails = m_saveData.FailedAttempts[in_islandName];
        float[] window = new float[levelCount];
        for (int i = 0; i < levelCount; ++i)
        {
            window[i] = fails[in_startIndex + i];
        }

        return MathUtils.Median(window);
    }
    
    /// <summary>
    /// Both ends are inclusive, and the indices must lie within the island's array.
    /// </summary>
    private void SetDifficultyForLevels(string in_islandName, int in_startIndex, int in_endIndex, Difficulty in_difficulty)
    {
        Difficulty[] difficulties = m_saveData.Difficulties[in_islandName];
        for (int i = in_startIndex; i <= in_endIndex; ++i)
        {
            difficulties[i] = in_difficulty;
        }
    }
    
    /// <summary>
    /// Levels that are not saga levels, islands without data and indices past the array all fall
    /// back to MEDIUM.
    /// </summary>
    public Difficulty GetLevelDifficulty(LevelsListSystem.LevelInfo in_levelInfo)
    {
        Difficulty difficulty = Difficulty.MEDIUM;
        Difficulty[] prevEvaluations = null;
        if (in_levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL )
        {
            if( m_saveData.Difficulties.TryGetValue(in_levelInfo.IslandName, out prevEvaluations)
                && in_levelInfo.LevelIndex < prevEvaluations.Length)
            {
                difficulty = prevEvaluations[in_levelInfo.LevelIndex];
            }
        }
        return difficulty;
    }
   
    /// <summary>
    /// Returns UNKNOWN before any data is loaded, so callers can tell a missing value from a real
    /// difficulty.
    /// </summary>
    public Difficulty GetMostRecentDifficulty()
    {
        if (m_saveData != null)
        {
            return m_saveData.MostRecentDifficulty;
        }
        return Difficulty.UNKNOWN;
    }

    /// <summary>
    /// Returns 0 for levels that are not saga levels, for unknown islands and for indices out of
    /// range.
    /// </summary>
    public int GetConcurrentFailedAttempts(LevelsListSystem.LevelInfo in_levelInfo)
    {
        int concurrentFails = 0;
        int[] fails = null;
        
        if (in_levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL && 
            m_saveData.ConcurrentFailedAttempts.TryGetValue(in_levelInfo.IslandName, out fails) && 
            in_levelInfo.LevelIndex < fails.Length)
        {
            concurrentFails = fails[in_levelInfo.LevelIndex];
        }

        return concurrentFails;
    }

    #region milenor
    /// <summary>
    /// Both callbacks fill m_saveData before the completion delegate runs, so callers can index the
    /// data once it fires.
    /// </summary>
    public void Pull(Action in_completeDelegate)
    {
        OnlineStorageSystem.GetInstance().PullPrivate(k_milenorStorageKey,
            (string in_data) =>
            {
                OnPullSuccess(in_data);
                in_completeDelegate.Invoke();
            },
            () =>
            {
                OnPullKeyDoesntExist();
                in_completeDelegate.Invoke();
            });
    }

    public void OnResolvedPublic(string in_data)
    {
    }

    /// <summary>
    /// Null or empty data is ignored and the current state is kept.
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

    public void OnPullSuccess(string in_data)
    {
        Maybe<SaveData> maybeData = JsonUtils.ParseJsonFileFromBuffer<SaveData>(in_data);            
        // JSON that cannot be parsed gives a fresh SaveData. Either way, FillOutData then sizes
        // the arrays.
        m_saveData = maybeData.GetValueOrDefault() ?? new SaveData();
        
        FillOutData(m_saveData);
    }

    private void OnPullKeyDoesntExist()
    {           
        // A missing key starts from fresh defaults, sized by FillOutData.
        m_saveData = new SaveData();
        FillOutData(m_saveData);
    }

    public void Save()
    {
        // Serializes the whole state; this needs m_saveData to have been loaded or reset.
        string serialized = JsonUtils.SerialiseDataToJson(m_saveData, false);
        OnlineStorageSystem.GetInstance().SavePrivate(k_milenorStorageKey, serialized);
    }	

    public string SolveConflictPublic(string in_localValue, string in_remoteValue)
    {
        // No public data is kept, so an empty string is returned.
        return string.Empty;
    }

    public string SolveConflictPrivate(string in_localValue, string in_remoteValue)
    {
        Maybe<SaveData> maybeLocalData = JsonUtils.ParseJsonFileFromBuffer<SaveData>(in_localValue);
        Maybe<SaveData> maybeRemoteData = JsonUtils.ParseJsonFileFromBuffer<SaveData>(in_remoteValue);
            
        // If only one side parses, that side's raw string is returned unchanged.
        if (!maybeLocalData.HasValue() && maybeRemoteData.HasValue())
        {
            return in_remoteValue;
        }

        if (maybeLocalData.HasValue() && !maybeRemoteData.HasValue())
        {
            return in_localValue;
        }

        if (!maybeLocalData.HasValue() && !maybeRemoteData.HasValue())
        {
            // Neither side parses, so default data is returned without being resized per island.
            SaveData defaultData = new SaveData();
            return JsonUtils.SerialiseDataToJson(defaultData, false);
        }
            
        SaveData localData = maybeLocalData.GetValue();
        SaveData remoteData = maybeRemoteData.GetValue();
        SaveData mergedData = new SaveData();            

        SaveData higherLevelData = localData;
        SaveData lowerLevelData = remoteData;
        // Tracks whether higherLevelData currently holds the local side: true on the first pass,
        // false after the swap.
        bool IsHigh = true;
        
        // Only loop this twice since there are two agents accessing this save. Local and remote.
        for (int i = 0; i < 2; ++i)
        {
            // Merge data
            foreach(KeyValuePair<string, int[]> attempt in higherLevelData.ConcurrentFailedAttempts)
            {
                // The branch is empty on purpose. On the second pass the roles are swapped, and
                // islands merged on the first pass are skipped, which also keeps Add from throwing
                // on a duplicate key. Islands present only on the remote side are added on this
                // pass.
                if (i > 0 && mergedData.ConcurrentFailedAttempts.ContainsKey(attempt.Key))
                {
                   // We have processed this island already from the higher level data
                }
                else 
                {
                    int[] otherVal = null;
                    if (!lowerLevelData.ConcurrentFailedAttempts.TryGetValue(attempt.Key, out otherVal))
                    {
                        mergedData.ConcurrentFailedAttempts.Add(attempt.Key, attempt.Value);
                    }
                    else
                    {
                        OnlineStorageSystem.ResolutionBias resolution = OnlineStorageSystem.GetInstance().GetResolutionBias(attempt.Key);
                        if (resolution == OnlineStorageSystem.ResolutionBias.LOCAL)
                        {
                            // IsHigh maps the bias back to a side. On the first pass attempt.Value
                            // is local, so a LOCAL bias keeps it. On the second pass attempt.Value
                            // is remote, so a LOCAL bias picks otherVal. Whole arrays are taken
                            // from one side, not combined level by level.
                            mergedData.ConcurrentFailedAttempts.Add(attempt.Key, IsHigh ? attempt.Value : otherVal);
                        }
                        else
                        {
                            // Any bias other than LOCAL takes the remote side's array.
                            mergedData.ConcurrentFailedAttempts.Add(attempt.Key, IsHigh ? otherVal : attempt.Value);
                        }
                    }
                }
            }     

            foreach(KeyValuePair<string, int[]> attempt in higherLevelData.FailedAttempts)
            {
                if (i > 0 && mergedData.FailedAttempts.ContainsKey(attempt.Key))
                {
                   // We have processed this island already from the higher level data
                }
                else 
                {
                    int[] otherVal = null;
                    if (!lowerLevelData.FailedAttempts.TryGetValue(attempt.Key, out otherVal))
                    {
                        mergedData.FailedAttempts.Add(attempt.Key, attempt.Value);
                    }
                    else
                    {
                        OnlineStorageSystem.ResolutionBias resolution = OnlineStorageSystem.GetInstance().GetResolutionBias(attempt.Key);
                        if (resolution == OnlineStorageSystem.ResolutionBias.LOCAL)
                        {
                            mergedData.FailedAttempts.Add(attempt.Key, IsHigh ? attempt.Value : otherVal);
                        }
                        else
                        {
                            mergedData.FailedAttempts.Add(attempt.Key, IsHigh ? otherVal : attempt.Value);
                        }
                    }
                }
            }     

            foreach(KeyValuePair<string, int> evaluationCounter in higherLevelData.NextEvaluationLevel)
            {
                if (i > 0 && mergedData.NextEvaluationLevel.ContainsKey(evaluationCounter.Key))
                {
                   // We have processed this island already from the higher level data
                }
                else 
                {
                    // The placeholder -1 is overwritten by TryGetValue before it is read.
                    int otherVal = -1;
                    if (!lowerLevelData.NextEvaluationLevel.TryGetValue(evaluationCounter.Key, out otherVal))
                    {
                        // An island counter found only on the current side is copied as is.
                        mergedData.NextEvaluationLevel.Add(evaluationCounter.Key, evaluationCounter.Value);
                    }
                    else
                    {
                        OnlineStorageSystem.ResolutionBias resolution = OnlineStorageSystem.GetInstance().GetResolutionBias(evaluationCounter.Key);
                        if (resolution == OnlineStorageSystem.ResolutionBias.LOCAL)
                        {
                            mergedData.NextEvaluationLevel.Add(evaluationCounter.Key, IsHigh ? evaluationCounter.Value : otherVal);
                        }
                        else
                        {
                            mergedData.NextEvaluationLevel.Add(evaluationCounter.Key, IsHigh ? otherVal : evaluationCounter.Value);
                        }
                    }
                }
            } 

            foreach(KeyValuePair<string, Difficulty[]> difficulty in higherLevelData.Difficulties)
            {
                if (i > 0 && mergedData.Difficulties.ContainsKey(difficulty.Key))
                {
                   // We have processed this island already from the higher level data
                }
                else 
                {
                    Difficulty[] otherVal = null;
                    if (!lowerLevelData.Difficulties.TryGetValue(difficulty.Key, out otherVal))
                    {
                        mergedData.Difficulties.Add(difficulty.Key, difficulty.Value);
                    }
                    else
                    {
                        OnlineStorageSystem.ResolutionBias resolution = OnlineStorageSystem.GetInstance().GetResolutionBias(difficulty.Key);
                        if (resolution == OnlineStorageSystem.ResolutionBias.LOCAL)
                        {
                            mergedData.Difficulties.Add(difficulty.Key, IsHigh ? difficulty.Value : otherVal);
                        }
                        else
                        {
                            mergedData.Difficulties.Add(difficulty.Key, IsHigh ? otherVal : difficulty.Value);
                        }
                    }
                }
            }    

            // After the two swaps, higherLevelData again holds the local side and lowerLevelData
            // the remote side.
            SaveData temp = higherLevelData;
            higherLevelData = lowerLevelData;
            lowerLevelData = temp;
            IsHigh = !IsHigh;
        }
        
        // The later timestamp wins; on a tie the remote side's value is kept.
        if (higherLevelData.MostRecentDifficultyTime > lowerLevelData.MostRecentDifficultyTime)        
        {
            mergedData.MostRecentDifficulty = higherLevelData.MostRecentDifficulty;
            mergedData.MostRecentDifficultyTime = higherLevelData.MostRecentDifficultyTime;
        }
        else
        {
            mergedData.MostRecentDifficulty = lowerLevelData.MostRecentDifficulty;
            mergedData.MostRecentDifficultyTime = lowerLevelData.MostRecentDifficultyTime;
        }
        // The merged arrays keep the lengths of the side each came from, since FillOutData is not
        // applied here.
        return JsonUtils.SerialiseDataToJson(mergedData, false);   

    }

    /// <summary>
    /// Discards all progress, sizes fresh arrays for the current islands and pushes them at once.
    /// </summary>
    public void Reset()
    {                
       m_saveData = new SaveData();
       FillOutData(m_saveData);    
       Save();
    }
    
    /// <summary>
    /// Returns the input unchanged for every version pair.
    /// </summary>
    public string ConvertVersion(int in_from, int in_to, string in_toConvert)
    {
        return in_toConvert;
    }
    #endregion milenor
}
