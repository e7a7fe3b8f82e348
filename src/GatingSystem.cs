/*
 * Decides when a level is blocked until a given bird is unlocked. It uses JSON metadata that maps
 * each bird to the island and level that unlock it, and maps each island's level progress numbers
 * to the bird that gates them. TryGateLevel checks a level against this data and the player's
 * progress. If the level is gated, it asks the GatingCanvas UI to show the needed bird, and the
 * confirm callback switches to the unlock island, reloads the scene and sets a flag that
 * OnDirectionComplete later clears along with the stored target.
 * TryShowGatingUnlockOnLevelComplete shows which bird opened gates after a level is won.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GatingSystem : AppSingleton<GatingSystem>
{
    private class Metadata
    {
        public class BirdUnlockInfo
        {
            public string IslandName = string.Empty;
            public int LevelNumber;
        }

        public Dictionary<string, BirdUnlockInfo> BirdUnlocks;
        /// <summary>
        /// Maps an island name to a second map, from level progress number as a string to the name
        /// of the bird that gates that level.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Gates;
    }

    private const string k_JSONMetadataFilename = "Map/Gating";
    private const int k_numLevelsOffsetForUnlockPrompt = 2;

    /// <summary>
    /// Static, so it is shared by every instance and replaced whenever LoadMetadata runs.
    /// </summary>
    private static Metadata m_metadata;

    private LevelsListSystem.LevelInfo m_gatingLevelInfo;    

    private bool m_isCurrentlyDirectingPlayer;

    public override void OnAwake()
    {
        LoadMetadata();
    }

    public static void LoadMetadata()
    {
        m_metadata = JsonUtils.ParseJsonFileFromAssetBundle<Metadata>(k_JSONMetadataFilename, JsonUtils.LoadType.DOWNLOAD).GetValue();
    }

    private Maybe<string> TryGetGatingBird(LevelsListSystem.LevelInfo in_levelInfo)
    {
        // The island must have a Gates entry, since the indexer throws otherwise. Levels are
        // looked up by the text of their progress number, so progress 12 uses the key "12".
        var islandGates = m_metadata.Gates[in_levelInfo.IslandName];
        return DictionaryUtils.TryGetValue(islandGates, in_levelInfo.ProgressNumber.ToString());
    }

    public Maybe<string> GetBirdForLevel(int in_levelIndex)
    {
        if (m_metadata != null && m_metadata.BirdUnlocks != null)
        {
            // Matches on level number alone, ignoring the island, and returns the first match in
            // dictionary enumeration order.
            foreach (var birdUnlockData in m_metadata.BirdUnlocks)
            {
                if (birdUnlockData.Value.LevelNumber == in_levelIndex)
                {
                    return Maybe<string>.Some(birdUnlockData.Key);                
                }
            }
        }

        return Maybe<string>.None();
    }

    public bool TryGateLevel(LevelsListSystem.LevelInfo in_levelInfo)
    {
        Maybe<string> gatingBirdOption = TryGetGatingBird(in_levelInfo);
        if(!gatingBirdOption.HasValue())
        {
            return false;
        }

        string gatingBirdName = gatingBirdOption.GetValue();
        var birdUnlockInfo = m_metadata.BirdUnlocks[gatingBirdName];

        // An island with no unlocked level comes back as null, and the gate then stays in place.
        var highestProgressLevel = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(birdUnlockInfo.IslandName).GetValueOrDefault(null);
        // The gate is lifted once the player has unlocked the bird's unlock level, or any level
        // past it, on that island.
        if(highestProgressLevel != null && highestProgressLevel.ProgressNumber >= birdUnlockInfo.LevelNumber)
        {
            return false;            
        }

        // Stored so that GetCurrentGatingLevel can report where the player is being sent.
        m_gatingLevelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForProgressNumber(birdUnlockInfo.IslandName, birdUnlockInfo.LevelNumber);

        //NOTE: this can jumble responsiblity boundaries across dialogue and gating. 
        //For dialogue to work we will never need this directly with an out param, but I am letting this out as it is easier for now
        var gatingCanvasObj = GameObject.Find("GatingCanvas");
        var gatingUIComponent = gatingCanvasObj.GetComponentInChildren<UIGatingController>();
        gatingUIComponent.ShowBirdNeeded(BirdTypes.GetBirdTypeFromString(gatingBirdName), () => 
        {
            AppSingleton<MapDataSystem>.GetInstance().SetCurrentIsland(birdUnlockInfo.IslandName);
            AppSingleton<SceneLoadSystem>.GetInstance().ReloadScene();
            // The flag is set only when the player confirms in the UI, not when the prompt opens.
            m_isCurrentlyDirectingPlayer = true;
        });

        return true;
    }

    public void TryShowGatingUnlockOnLevelComplete(LevelsListSystem.LevelInfo in_completedLevel, System.Action in_onDismiss)
    {
        //NOTE: Currently only suporting unlocks from 2 levels ago so gating pops up once
        int levelToSearchForUnlock = Mathf.Max(1, in_completedLevel.ProgressNumber - k_numLevelsOffsetForUnlockPrompt);

        var unlockedBirdKey = m_metadata.BirdUnlocks
                                .FirstOrDefault(x => x.Value.IslandName == in_completedLevel.IslandName && x.Value.LevelNumber == levelToSearchForUnlock).Key;

        if(string.IsNullOrEmpty(unlockedBirdKey))
        {
            // When nothing is shown, in_onDismiss is called here straight away. Otherwise it is
            // handed to the UI.
            in_onDismiss();
            return;
        }

        var levelsGatedByUnlock = new List<string>();
        foreach(var gateData in m_metadata.Gates)
        {
            if(gateData.Value.ContainsValue(unlockedBirdKey))
            {
                // Collects the names of islands whose gates include this bird. An empty list means
                // the unlock opens no gate, and nothing is shown.
                levelsGatedByUnlock.Add(gateData.Key);
            }
        }

        if(levelsGatedByUnlock.Count <= 0)
        {
            in_onDismiss();
            return;
        }

        var gatingCanvasObj = GameObject.Find("GatingCanvas");
        var gatingUIComponent = gatingCanvasObj.GetComponentInChildren<UIGatingController>();
        gatingUIComponent.ShowLevelsUnlocked(BirdTypes.GetBirdTypeFromString(unlockedBirdKey), in_onDismiss);
    }

    public bool IsCurrentlyDirectingPlayer()
    {
        return m_isCurrentlyDirectingPlayer;
    }

    public LevelsListSystem.LevelInfo GetCurrentGatingLevel()
    {
        return m_gatingLevelInfo;
    }

    public void OnDirectionComplete()
    {
        m_isCurrentlyDirectingPlayer = false;
        // Clears both the flag and the target so that a later TryGateLevel starts fresh.
        m_gatingLevelInfo = null;
    }
}
