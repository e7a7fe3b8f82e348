/*
 * Chooses, per saga map island, which levels can drop a map piece, stores those choices and their
 * attempt counts in online storage, and merges them when a sync conflicts. Update watches
 * IsMapPiecesGenerationActive: when it turns on, Update rebuilds the drop lists, and when it turns
 * off, Update clears them but keeps the counts. OnLevelFailed feeds attempt counts back into
 * UpdateDropLevelsLists. m_saveData is the shared state: it is keyed by island name, stays null
 * until Pull finishes or a clean creates it, and every change to it is written with Save.
 * InitialiseForLevel must run at level start, because IsDropActiveForCurrentLevel reads the flag
 * it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapPiecesSystem : AppSingleton<MapPiecesSystem>, IOnlineStorage
{
    /// <summary>
    /// Saved state for one island. MapPiecesGenerated survives CleanLevels, so the intro offset in
    /// UpdateDropLevelsLists applies only while it is still 0. AheadAttemptsCount counts failures
    /// on the last unlocked level and gates the first behind level.
    /// </summary>
    public class DroppingLevels
    {
        public int MapPiecesGenerated;
        public int AheadAttemptsCount;

        /// <summary>
        /// Starts as an empty array rather than null, so Length and LINQ queries work on a freshly
        /// created island.
        /// </summary>
        public LevelData[] Levels = new LevelData[0];

        /// <summary>
        /// One chosen dropping level; AttemptsCount counts the failures OnLevelFailed records on
        /// it.
        /// </summary>
        public class LevelData
        {
            public int LevelIndex;
            public int AttemptsCount;

            public LevelData()
            {
            }

            public LevelData(int in_levelIndex)
            {
                LevelIndex = in_levelIndex;
                AttemptsCount = 0;
            }
        }

        public DroppingLevels()
        {
        }

        /// <summary>
        /// Drops the chosen levels and the ahead count but leaves MapPiecesGenerated, which is how
        /// a soft clean keeps counts.
        /// </summary>
        public void CleanLevels()
        {
            AheadAttemptsCount = 0;
            Levels = new LevelData[0];
        }
    }

    /// <summary>
    /// Starts with an empty handler so Invoke needs no null check; it is raised once per
    /// UpdateDropLevelsLists call that adds any level.
    /// </summary>
    public event Action OnListsChanged = () => { };

    private const string k_milenorStorageKey = "MapPieces";
    [Tooltip("Does the invetory allow to store more than one Map Piece per time?")]
    public bool m_allowMultipleMapPieces;

    /// <summary>
    /// Maps island name to its drop state; it is null until Pull resolves or a clean creates it,
    /// and Update checks for that before doing anything.
    /// </summary>
    private Dictionary<string, DroppingLevels> m_saveData;
    /// <summary>
    /// Value of IsMapPiecesGenerationActive at the last Update, used to act only on transitions.
    /// </summary>
    private bool m_enabled;
    private bool m_enabledInLevel;

    public string GetStorageKey()
    {
        return MapPiecesSystem.k_milenorStorageKey;
    }

    public void InitialiseForLevel(LevelsListSystem.LevelInfo in_levelInfo)
    {
        // Captured once here, so later timer or inventory changes do not alter it until the next
        // call or a clean.
        m_enabledInLevel = IsMapPiecesGenerationActive() && IsDroppingLevel(in_levelInfo);
    }

    /// <summary>
    /// A hard clean, or a missing dictionary, starts from an empty map. Otherwise existing islands
    /// keep their MapPiecesGenerated, and islands not in the current saga list are left as they
    /// are. Either way every saga island ends up with an entry, which the lookups elsewhere rely
    /// on.
    /// </summary>
    private void CleanSavedData(bool in_hardClean)
    {
        if (in_hardClean || m_saveData == null)
        {
            m_saveData = new Dictionary<string, DroppingLevels>();
        }

        List<string> list = AppSingleton<LevelsListSystem>.GetInstance().GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND);

        for (int i = 0; i < list.Count; i++)
        {
            if (m_saveData.ContainsKey(list[i]))
            {
                m_saveData[list[i]].CleanLevels();
            }
            else
            {
                m_saveData.Add(list[i], new DroppingLevels());
            }
        }
    }

    /// <summary>
    /// Edge-triggered: work happens only on the frame where the active state flips, not on every
    /// frame.
    /// </summary>
    private void Update()
    {
        if (m_saveData != null)
        {
            bool mapPiecesGenerationActive = IsMapPiecesGenerationActive();
            if (mapPiecesGenerationActive && !m_enabled)
            {
                // NOTE: recalculate the list only if we just entered maps
                UpdateDropLevelsLists(ref m_saveData);
            }
            else if (!mapPiecesGenerationActive && m_enabled)
            {
                // NOTE: reset current loot drops when quitting saga maps but preserve the counts.
                CleanAndSaveData(false);
            }

            m_enabled = mapPiecesGenerationActive;
        }
    }

    /// <summary>
    /// Counts only saga map levels, and only while generation is active. Example: with 7 levels
    /// unlocked on the island, failing the level whose ProgressNumber is 7 raises
    /// AheadAttemptsCount, while failing an earlier level that is in the drop list raises that
    /// level's AttemptsCount. Either change is saved, and then the lists are re-evaluated, since
    /// the new count may reach maxAheadTries or maxBehindTries.
    /// </summary>
    public void OnLevelFailed(LevelsListSystem.LevelInfo in_levelInfo)
    {
        if (in_levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL)
        {
            // NOTE: if not in saga map island, we do not need to run the algorithm
            if (IsMapPiecesGenerationActive())
            {
                DroppingLevels droppingLevels = null;
                bool hasIsland = m_saveData.TryGetValue(in_levelInfo.IslandName, out droppingLevels);

                bool needsSave = false;
                // Compared with ProgressNumber, not LevelIndex, to spot the last unlocked level;
                // an unlocked count of 0 records nothing.
                int skippedIndex = AppSingleton<LevelProgressSystem>.GetInstance().GetUnlockedLevelsCount(in_levelInfo.IslandName);
                if (skippedIndex > 0)
                {
                    if (in_levelInfo.ProgressNumber == skippedIndex)
                    {
                        // NOTE: if the played level is the last unlocked, it counts towards the "ahead" count.
                        droppingLevels.AheadAttemptsCount++;

                        needsSave = true;
                    }
                    else
                    {
                        // Requires exactly one match; the lists hold no duplicate indices, because
                        // both adding paths skip indices already present.
                        DroppingLevels.LevelData[] attemptsToCount = droppingLevels.Levels.Where(level => in_levelInfo.LevelIndex == level.LevelIndex).ToArray();

                        if (attemptsToCount.Length == 1)
                        {
                            attemptsToCount[0].AttemptsCount++;

                            needsSave = true;
                        }
                    }
                }


                if (needsSave)
                {
                    Save();
                }

                // Runs even when nothing was counted, and may call Save again if a level is added.
                UpdateDropLevelsLists(ref m_saveData);
            }
        }
    }

    /// <summary>
    /// For each saga island with an unlocked level, tops the drop list up toward mapPiecesPerIsland
    /// in two steps. Step 1 adds an ahead level past the highest unlocked one. Step 2 adds a behind
    /// level once the earlier attempts are used up. At most two levels are added per island per
    /// call, and listeners and Save run once at the end if anything changed.
    /// </summary>
    public void UpdateDropLevelsLists(ref Dictionary<string, DroppingLevels> inout_dropLevelsLists)
    {
        bool anyListUpdated = false;

        LootDropEconomyMetadata.MapPiecesMetadata.Data metadata = LootDropEconomyMetadata.GetMapPiecesMetadata();
        List<string> mapIslandNames = AppSingleton<LevelsListSystem>.GetInstance().GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND);
        for (int mapIndex = 0; mapIndex < mapIslandNames.Count; mapIndex++)
        {
            string mapName = mapIslandNames[mapIndex];
            Maybe<LevelsListSystem.LevelInfo> highestUnlockedLevelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(mapName);
            if (highestUnlockedLevelInfo.HasValue())
            {
                int levelsCount = AppSingleton<LevelsListSystem>.GetInstance().GetReadOnlyLevelsList(mapName).Count;
                int highestUnlockedLevel = highestUnlockedLevelInfo.GetValue().LevelIndex;

                DroppingLevels droppingLevels = null;
                bool hasIsland = inout_dropLevelsLists.TryGetValue(mapName, out droppingLevels);

                // NOTE: 1) creaing one level ahead
                if (droppingLevels.Levels.Length < metadata.mapPiecesPerIsland)
                {
                    if (!GetAheadLevelIndex(droppingLevels.Levels, highestUnlockedLevel).HasValue())
                    {
                        int defaultOffset = 0;
                        if (droppingLevels.MapPiecesGenerated == 0)
                        {
                            defaultOffset = metadata.mapPieceIntroLevel;
                        }

                        // Unity's integer Random.Range excludes its max. Example: highest unlocked
                        // 10, first piece, mapPieceIntroLevel 3, offsets 1 and 4 give Range(4, 7),
                        // which returns 4 to 6, so the index is 14 to 16 and is then clamped to
                        // the last level. If the clamped index is already stored, nothing is added
                        // in this call.
                        int aheadIndex = highestUnlockedLevel + UnityEngine.Random.Range(defaultOffset + metadata.levelsAheadMinOffset, defaultOffset + metadata.levelsAheadMaxOffset);
                        aheadIndex = Mathf.Clamp(aheadIndex, 0, levelsCount - 1);

                        if (!droppingLevels.Levels.Any(level => level.LevelIndex == aheadIndex))
                        {
                            AddDroppingLevel(droppingLevels, aheadIndex);
                            anyListUpdated = true;
                        }
                    }
                }

                // Re-checked because step 1 may have filled the last slot.
                if (droppingLevels.Levels.Length < metadata.mapPiecesPerIsland)
                {
                    // NOTE: 2) blockers
                    DroppingLevels.LevelData[] blockers = droppingLevels.Levels.Where(level => level.LevelIndex < highestUnlockedLevel).ToArray();
                    if (blockers.Length == 0)
                    {
                        // With no blockers, a behind level is added only after enough failures on
                        // the last unlocked level.
                        if (droppingLevels.AheadAttemptsCount >= metadata.maxAheadTries)
                        {
                            // Example: highest unlocked 10, levelsBehindMaxOffset 5 and
                            // levelsBehindMinOffset 2 pick from indices 5 to 8.
                            Maybe<int> behindLevelToAdd = GetRandomLevelFromFilteredRange(mapName, levelsCount,
                                                          highestUnlockedLevel - metadata.levelsBehindMaxOffset,
                                                          highestUnlockedLevel - metadata.levelsBehindMinOffset,
                                                          droppingLevels.Levels);

                            if (behindLevelToAdd.HasValue())
                            {
                                AddDroppingLevel(droppingLevels, behindLevelToAdd.GetValue());
                                anyListUpdated = true;
                            }
                        }
                    }
                    else
                    {
                        // NOTE: add a behind level if needed too 
                        bool needOneMoreBehindLevel = true;
                        // Another behind level is added only when every existing blocker has
                        // reached maxBehindTries.
                        for (int blockerIndex = 0; blockerIndex < blockers.Length; blockerIndex++)
                        {
                            needOneMoreBehindLevel &= blockers[blockerIndex].AttemptsCount >= metadata.maxBehindTries;
                        }

                        if (needOneMoreBehindLevel)
                        {
                            Maybe<int> behindLevelToAdd = GetRandomLevelFromFilteredRange(mapName, levelsCount,
                                                            highestUnlockedLevel - metadata.levelsBehindMaxOffset,
                                                            highestUnlockedLevel - metadata.levelsBehindMinOffset,
                                                            droppingLevels.Levels);

                            if (behindLevelToAdd.HasValue())
                            {
                                AddDroppingLevel(droppingLevels, behindLevelToAdd.GetValue());
                                anyListUpdated = true;
                            }
                        }
                    }
                }
            }
        }

        if (anyListUpdated)
        {
            OnListsChanged.Invoke();
            Save();
        }
    }

    /// <summary>
    /// Copies the array into a list, appends, and stores a new array. Every addition, ahead or
    /// behind, increments MapPiecesGenerated.
    /// </summary>
    private void AddDroppingLevel(DroppingLevels in_droppingLevels, int in_levelIndex)
    {
        List<DroppingLevels.LevelData> levels = new List<DroppingLevels.LevelData>(in_droppingLevels.Levels);
        levels.Add(new DroppingLevels.LevelData(in_levelIndex));
        in_droppingLevels.Levels = levels.ToArray();

        in_droppingLevels.MapPiecesGenerated++;
    }

    /// <summary>
    /// Returns an index only when exactly one stored level is ahead; zero or several ahead levels
    /// both yield None.
    /// </summary>
    private Maybe<int> GetAheadLevelIndex(DroppingLevels.LevelData[] in_droppingLevels, int in_highestUnlockedLevel)
    {
        DroppingLevels.LevelData[] aheadLevels = in_droppingLevels.Where(level => level.LevelIndex > in_highestUnlockedLevel).ToArray();

        if (aheadLevels.Length == 1)
        {
            return Maybe<int>.Some(aheadLevels[0].LevelIndex);
        }

        return Maybe<int>.None();
    }

    /// <summary>
    /// Clamps both ends into the island, then picks uniformly among indices that are not already
    /// stored and whose level type is SAGA_MAP_LEVEL. Returns None when no index qualifies, for
    /// example when both ends clamp to 0 and level 0 is already stored.
    /// </summary>
    private Maybe<int> GetRandomLevelFromFilteredRange(string in_islandName, int in_levelsCount, int in_minInclusiveIndex, int in_maxInclusiveIndex, DroppingLevels.LevelData[] in_levelsToIgnore)
    {
        in_minInclusiveIndex = Mathf.Clamp(in_minInclusiveIndex, 0, in_levelsCount - 1);
        in_maxInclusiveIndex = Mathf.Clamp(in_maxInclusiveIndex, 0, in_levelsCount - 1);

        LevelsListSystem levelListSystem = AppSingleton<LevelsListSystem>.GetInstance();
        IList<LevelsListSystem.LevelInfo> allLevels = levelListSystem.GetReadOnlyLevelsList(in_islandName);

        List<int> validRange = new List<int>();
        for (int levelIndex = in_minInclusiveIndex; levelIndex <= in_maxInclusiveIndex; levelIndex++)
        {
            if (in_levelsToIgnore.Where(levelData => levelData.LevelIndex == levelIndex).Count() == 0
                && allLevels[levelIndex].LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL)
            {
                validRange.Add(levelIndex);
            }
        }

        if (validRange.Count > 0)
        {
            return Maybe<int>.Some(validRange[UnityEngine.Random.Range(0, validRange.Count)]);
        }
        return Maybe<int>.None();
    }

    /// <summary>
    /// True only when the player inventory exists, map pieces are enabled in metadata, the spawn
    /// timer since the last SOCIAL_CURRENCY addition has run out, and either several pieces may be
    /// held or none is held.
    /// </summary>
    private bool IsMapPiecesGenerationActive()
    {
        if (AppSingleton<PlayerInventory>.GetInstance() == null || !LootDropEconomyMetadata.GetMapPiecesMetadata().mapPiecesActive)
        {
            return false;
        }

        bool isCurrentDropExpired = HasMapPiecesTimerExpired();

        InventoryStorage inventoryStorage = AppSingleton<PlayerInventory>.GetInstance().GetStorage();
        bool isCurencyStorageFull = inventoryStorage.GetAmount(InventoryItemType.SOCIAL_CURRENCY) > 0;

        return isCurrentDropExpired && (m_allowMultipleMapPieces || !isCurencyStorageFull);
    }

    /// <summary>
    /// With no recorded addition, the timer counts as expired. Example: a piece added at time T
    /// with mapPieceSpawnTimer 30 expires at T plus 30 minutes of server time.
    /// </summary>
    private bool HasMapPiecesTimerExpired()
    {
        bool ret = true;

        Maybe<DateTime> tokenLastUpdatedAbsolute = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetLastAddedTime(InventoryItemType.SOCIAL_CURRENCY);
        if (tokenLastUpdatedAbsolute.HasValue())
        {
            DateTime nextToken = tokenLastUpdatedAbsolute.GetValue().AddMinutes(LootDropEconomyMetadata.GetMapPiecesMetadata().mapPieceSpawnTimer);

            DateTime timeNow = AppSingleton<ServerTime>.GetInstance().GetServerDateTime();

            ret = timeNow >= nextToken;
        }

        return ret;
    }

    /// <summary>
    /// Only checks the island's drop list and the metadata switch; the timer and inventory are
    /// covered by IsMapPiecesGenerationActive.
    /// </summary>
    public bool IsDroppingLevel(LevelsListSystem.LevelInfo in_levelInfo)
    {
        if (in_levelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL && LootDropEconomyMetadata.GetMapPiecesMetadata().mapPiecesActive)
        {
            DroppingLevels droppingLevels = null;
            bool hasIsland = m_saveData.TryGetValue(in_levelInfo.IslandName, out droppingLevels);

            return droppingLevels.Levels.Any(level => level.LevelIndex == in_levelInfo.LevelIndex);
        }

        return false;
    }

    /// <summary>
    /// Reads the scene's StagingInventory, not the player inventory. Returns false when the scene
    /// has no StagingInventory, and false once it holds any SOCIAL_CURRENCY.
    /// </summary>
    public bool IsDropActiveForCurrentLevel()
    {
        if (SceneSingleton<StagingInventory>.GetInstance() == null)
        {
            return false;
        }

        InventoryStorage inventoryStorage = SceneSingleton<StagingInventory>.GetInstance().GetStorage();
        bool isMapPieceStorageFull = inventoryStorage.GetAmount(InventoryItemType.SOCIAL_CURRENCY) > 0;

        return m_enabledInLevel && !isMapPieceStorageFull;
    }

    public int GetNumOfDroppingLevels(string in_islandName)
    {
        DroppingLevels droppingLevels = null;
        bool hasIsland = m_saveData.TryGetValue(in_islandName, out droppingLevels);

        return droppingLevels.Levels.Length;
    }

    #region OnlineStorageUtils
    /// <summary>
    /// Both the found and the missing-key callbacks set up m_saveData before running the completion
    /// delegate, so callers can use the system once it fires.
    /// </summary>
    public void Pull(Action in_completeDelegate)
    {
        AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate(MapPiecesSystem.k_milenorStorageKey, delegate (string in_data)
        {
            this.OnPullSuccess(in_data);
            in_completeDelegate();
        }, delegate
        {
            this.OnPullKeyDoesntExist();
            in_completeDelegate();
        });
    }

    public void OnResolvedPublic(string in_data)
    {
        // do nothing
    }

    /// <summary>
    /// Empty resolved data is ignored and the current state is kept.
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
        // do nothing
    }

    public void OnPushedPrivate()
    {
        // do nothing
    }

    /// <summary>
    /// Replaces the whole state with the parsed dictionary and adds empty entries for saga islands
    /// missing from it. Data that cannot be parsed falls back to Reset, which also saves.
    /// </summary>
    public void OnPullSuccess(string in_data)
    {
        Maybe<Dictionary<string, DroppingLevels>> parseData = JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, DroppingLevels>>(in_data);
        if (parseData.HasValue())
        {
            m_saveData = parseData.GetValue();

            List<string> mapIslandNames = AppSingleton<LevelsListSystem>.GetInstance().GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND);
            for (int mapIndex = 0; mapIndex < mapIslandNames.Count; mapIndex++)
            {
                if (!m_saveData.ContainsKey(mapIslandNames[mapIndex]))
                {
                    m_saveData.Add(mapIslandNames[mapIndex], new DroppingLevels());
                }
            }
        }
        else
        {
            LogUtils.WarningLog(GetType() + "::OnPullSuccess: cannot parse data");

            Reset();
        }
    }

    private void OnPullKeyDoesntExist()
    {
        Reset();
    }

    /// <summary>
    /// Serialises the whole dictionary, including islands and counts, under the private key.
    /// </summary>
    public void Save()
    {
        string data = JsonUtils.SerialiseDataToJson(m_saveData, false);
        AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate(MapPiecesSystem.k_milenorStorageKey, data);
    }

    // Unused interface
    public string SolveConflictPublic(string in_localValue, string in_remoteValue)
    {
        return string.Empty;
    }

    /// <summary>
    /// Empty or unparsable inputs yield the other value. Otherwise the result is the union of
    /// islands. An island on only one side is taken from that side. An island on both sides is
    /// taken from the local side when GetResolutionBias for that island name is LOCAL, and from the
    /// remote side otherwise.
    /// </summary>
    public string SolveConflictPrivate(string in_localValue, string in_remoteValue)
    {
        LogUtils.WarningLog(string.Format(GetType() + "::OnPushConflict - Push conflict"));
        if (string.IsNullOrEmpty(in_localValue))
        {
            return in_remoteValue;
        }
        else if (string.IsNullOrEmpty(in_remoteValue))
        {
            return in_localValue;
        }

        Maybe<Dictionary<string, DroppingLevels>> localData = JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, DroppingLevels>>(in_localValue);
        Maybe<Dictionary<string, DroppingLevels>> remoteData = JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, DroppingLevels>>(in_remoteValue);
        if (!localData.HasValue())
        {
            return in_remoteValue;
        }
        else if (!remoteData.HasValue())
        {
            return in_localValue;
        }

        Dictionary<string, DroppingLevels> localDictionary = localData.GetValue();
        Dictionary<string, DroppingLevels> remoteDictionary = remoteData.GetValue();
        Dictionary<string, DroppingLevels> joinedDictionary = new Dictionary<string, DroppingLevels>();

        bool isLocalBetter = true;

        // Pass 0 walks the local islands, and the swap below makes pass 1 walk the remote ones.
        // Islands on both sides are joined in pass 0 and skipped in pass 1, so pass 1 only adds
        // remote-only islands.
        for (int i = 0; i < 2; i++)
        {
            foreach (var pair in localDictionary)
            {
                if (i > 0 && joinedDictionary.ContainsKey(pair.Key))
                {
                    continue;
                }

                DroppingLevels remoteIsland;
                bool foundRemoteIsland = remoteDictionary.TryGetValue(pair.Key, out remoteIsland);
                if (!foundRemoteIsland)
                {
                    joinedDictionary.Add(pair.Key, pair.Value);
                }
                else
                {
                    OnlineStorageSystem.ResolutionBias islandInternalConflict = AppSingleton<OnlineStorageSystem>.GetInstance().GetResolutionBias(pair.Key);
                    if (islandInternalConflict == OnlineStorageSystem.ResolutionBias.LOCAL)
                    {
                        joinedDictionary.Add(pair.Key, isLocalBetter ? pair.Value : remoteIsland);
                    }
                    else
                    {
                        joinedDictionary.Add(pair.Key, isLocalBetter ? remoteIsland : pair.Value);
                    }
                }
            }

            Dictionary<string, DroppingLevels> auxSwap = localDictionary;
            localDictionary = remoteDictionary;
            remoteDictionary = auxSwap;

            // Flipped together with the swap, so that in pass 1, where the local and remote names
            // are reversed, isLocalBetter still points to the true local side.
            isLocalBetter = !isLocalBetter;
        }

        return JsonUtils.SerialiseDataToJson(joinedDictionary, false);
    }

    /// <summary>
    /// Also clears both enabled flags. The next Update that sees generation active therefore
    /// rebuilds the lists, and IsDropActiveForCurrentLevel returns false until InitialiseForLevel
    /// runs again.
    /// </summary>
    public void CleanAndSaveData(bool in_hardClean)
    {
        m_enabled = false;
        m_enabledInLevel = false;
        CleanSavedData(in_hardClean);
        Save();
    }

    /// <summary>
    /// A hard clean: discards all islands and counts, then saves.
    /// </summary>
    public void Reset()
    {
        CleanAndSaveData(true);
    }

    /// <summary>
    /// Returns the stored data unchanged for any version pair.
    /// </summary>
    public string ConvertVersion(int in_from, int in_to, string in_toConvert)
    {
        // do nothing
        return in_toConvert;
    }
    #endregion
}
