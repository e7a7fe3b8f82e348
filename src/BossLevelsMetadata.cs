/*
 * Holds the level numbers that count as boss levels for each of two islands, read from a
 * downloaded JSON asset whose name is the metadata path with the version appended. Load must run
 * before IsBossLevel, since both lists start empty and every query returns false until then. A
 * parse that yields no value leaves the previous lists in place.
 */
using System.Collections.Generic;

public static class BossLevelsMetadata 
{
    private static readonly string k_metadataFile = "Economy/BossUnlock";
    private const string k_version = "1.0";
    private const string k_birdIslandName = "BirdIsland";
    private const string k_pigIslandName = "PigIsland";
    /// <summary>
    /// Mirrors the layout of the parsed JSON, with one array of level numbers per island inside
    /// bossUnlock.
    /// </summary>
    public class BossLevelMetadata
    {
        public BossUnlock bossUnlock;

        public class BossUnlock
        {
            public int[] BirdIsland;
            public int[] PigIsland;
        }
    }

    private static List<int> m_birdIslandBossLevels = new List<int>();
    private static List<int> m_pigIslandBossLevels = new List<int>();

    public static void Load()
    {
        Maybe<BossLevelMetadata> maybeBossLevelMetadata = JsonUtils.ParseJsonFileFromAssetBundle<BossLevelMetadata>(k_metadataFile + k_version, JsonUtils.LoadType.DOWNLOAD);
        if (maybeBossLevelMetadata.HasValue())
        {
            var bossLevelMetetadata = maybeBossLevelMetadata.GetValue();

            m_birdIslandBossLevels = new List<int>(bossLevelMetetadata.bossUnlock.BirdIsland);
            m_pigIslandBossLevels = new List<int>(bossLevelMetetadata.bossUnlock.PigIsland);
        }
    }

    /// <summary>
    /// Compares the island name with the two constants by exact, case-sensitive string matching;
    /// any other name is logged as an error and treated as not a boss level.
    /// </summary>
    public static bool IsBossLevel(string in_islandName, int in_levelNum)
    {
        switch (in_islandName)
        {
            case k_birdIslandName:
                return m_birdIslandBossLevels.Contains(in_levelNum);

            case k_pigIslandName:
                return m_pigIslandBossLevels.Contains(in_levelNum);

            default:
                LogUtils.ErrorLog("BossLevelsMetaData::IsBossLevel :: unknown island name = " + in_islandName);
                return false;

        }
    }


}
