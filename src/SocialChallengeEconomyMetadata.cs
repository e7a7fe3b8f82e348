/*
 * Loads per-level social challenge settings from an economy JSON file into a static map from
 * challenge id to an array of level entries indexed by level index. Load must run before any
 * getter, since the map stays null until then. Each getter reads one field of one level entry, and
 * the tier and time limit come from each challenge's level 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class SocialChallengeEconomyMetadata
{
    private const string k_levelVersion = "2.2";
    private const string k_JSONLevelMetadataFilename = "Economy/SocialChallenges";

    private static Dictionary<string, EconomyMetadata.LevelData[]> m_socialChallengesMetadata = null;

    private class EconomyMetadata
    {
        public class LevelData
        {
            public int roomCount;
            public int timeLimit;
            public int scoreRequirement;
            public int levelCompletedXp;
            public int levelPlayedXp;
            public int extraShotPremiumCost;
            public int lootDropSetId;
            public int treasureSetId;
            public int tier;

            public string challengeId = string.Empty;
            public string mysteryBoxSetId = string.Empty;
        }

        public Dictionary<string, LevelData[]> socialChallenges;
    }

    public static void Load()
    {
        // Replaces any earlier load and keeps only the socialChallenges section.
        m_socialChallengesMetadata = EconomyDataUtils.LoadFile<EconomyMetadata>(k_JSONLevelMetadataFilename, k_levelVersion).GetValue().socialChallenges;
    }

    /// <summary>
    /// Returns all level entries for one challenge id; an id not in the map throws
    /// KeyNotFoundException from the dictionary indexer.
    /// </summary>
    private static EconomyMetadata.LevelData[] GetMetadataForDifficultyTier(string in_socialId)
    {
        return m_socialChallengesMetadata[in_socialId];
    }

    private static EconomyMetadata.LevelData GetMetadataForLevel(string in_socialId, int in_levelIndex)
    {
        EconomyMetadata.LevelData[] difficulty = GetMetadataForDifficultyTier(in_socialId);
        return difficulty[in_levelIndex];
    }

    private static List<string> GetSocialChallengesIds()
    {
        return new List<string>(m_socialChallengesMetadata.Keys);
    }

    public static int GetNumberOfLevels(string in_socialId)
    {
        return GetMetadataForDifficultyTier(in_socialId).Length;
    }

    public static int GetNumberOfRoomForLevel(string in_socialId, int in_levelIndex)
    {
        return GetMetadataForLevel(in_socialId, in_levelIndex).roomCount;
    }

    public static int GetLevelTargetScore(string in_socialId, int in_levelIndex)
    {
        return GetMetadataForLevel(in_socialId, in_levelIndex).scoreRequirement;
    }

    public static string GetLevelMysteryBoxSetId(string in_socialId, int in_levelIndex)
    {
        return GetMetadataForLevel(in_socialId, in_levelIndex).mysteryBoxSetId;
    }

    public static int GetLevelPlayedXpReward(string in_socialId, int in_levelIndex)
    {
        return GetMetadataForLevel(in_socialId, in_levelIndex).levelPlayedXp;
    }

    public static int GetLevelCompletedXpReward(string in_socialId, int in_levelIndex)
    {
        return GetMetadataForLevel(in_socialId, in_levelIndex).levelCompletedXp;
    }

    public static int GetLevelExtraShotCost(string in_socialId, int in_levelIndex)
    {
        return GetMetadataForLevel(in_socialId, in_levelIndex).extraShotPremiumCost;
    }

    public static int GetLevelLootDropsIndex(string in_socialId, int in_levelIndex)
    {
        // Example: a lootDropSetId of 3 in the data gives index 2.
        return GetMetadataForLevel(in_socialId, in_levelIndex).lootDropSetId - 1; // NOTE: inside the DB is 1 based
    }

    public static int GetLevelTresureDropsIndex(string in_socialId, int in_levelIndex)
    {
        return GetMetadataForLevel(in_socialId, in_levelIndex).treasureSetId - 1; // NOTE: inside the DB is 1 based
    }

    // NOTE: for now time limit is the same for all the challenge
    public static int GetSocialChallengeTimeLimit(string in_socialId)
    {
        return GetMetadataForLevel(in_socialId, 0).timeLimit;
    }

    /// <summary>
    /// Keeps the ids whose level-0 tier equals the difficulty's integer value, then picks one
    /// uniformly with Unity's integer Random.Range, whose max is exclusive.
    /// </summary>
    public static string GetRandomSocialChallengeIdFromDifficulty(AdaptiveDifficultySystem.Difficulty in_difficulty)
    {
        List<string> filteredIds = new List<string>();
        List<string> ids = GetSocialChallengesIds();
        for (int i = 0; i < ids.Count; i++)
        {
            string id = ids[i];
            if(m_socialChallengesMetadata[id][0].tier == (int)in_difficulty)
            {
                filteredIds.Add(ids[i]);
            }
        }

        return filteredIds[UnityEngine.Random.Range(0, filteredIds.Count)];
    }
}
