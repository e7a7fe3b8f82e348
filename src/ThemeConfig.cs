/// <summary>
/// Maps a level to its visual theme. Bird and test islands share one table and the pig island has
/// another. Each table lists the level index where a theme begins, and the private index overload
/// scans that table to find the range a level falls in. Social challenge levels always get SOCIAL,
/// and any other island logs an error and falls back to BEACH.
/// </summary>
public static class ThemeConfig
{
    /// <summary>
    /// Entries must stay in ascending start order, because the scan stops at the first start above
    /// the index. A theme may appear more than once, as JUNGLE does here.
    /// </summary>
    private static readonly ThemeData[] k_birdIslandThemesStartingIndices = new ThemeData[]
    {
        new ThemeData(ThemeTypes.Theme.BEACH, 0),
        new ThemeData(ThemeTypes.Theme.JUNGLE, 10),
        new ThemeData(ThemeTypes.Theme.MOUNTAIN, 29),
        new ThemeData(ThemeTypes.Theme.JUNGLE, 50),
        new ThemeData(ThemeTypes.Theme.BEACH, 58),
        new ThemeData(ThemeTypes.Theme.JUNGLE, 70),
        new ThemeData(ThemeTypes.Theme.MOUNTAIN, 79)
    };

    private static readonly ThemeData[] k_pigIslandThemesStartingIndices = new ThemeData[]
    {
        new ThemeData(ThemeTypes.Theme.TOWN, 0),
        new ThemeData(ThemeTypes.Theme.COURTYARD, 30),
        new ThemeData(ThemeTypes.Theme.CASTLE, 60)
    };

    private class ThemeData
    {
        public ThemeTypes.Theme m_theme;

        public int m_startingIndex;

        public ThemeData(ThemeTypes.Theme in_theme, int in_startingIndex)
        {
            m_theme = in_theme;
            m_startingIndex = in_startingIndex;
        }
    }

    public static ThemeTypes.Theme GetThemeForLevel(LevelsListSystem.LevelInfo in_levelInfo)
    {
        switch (in_levelInfo.IslandName)
        {
            case "TestIsland":
            case "BirdIsland":
                return GetThemeForLevelIndex(k_birdIslandThemesStartingIndices, in_levelInfo.LevelIndex);
            case "PigIsland":
                return GetThemeForLevelIndex(k_pigIslandThemesStartingIndices, in_levelInfo.LevelIndex);
            case "SocialChallengeLevels":
                return ThemeTypes.Theme.SOCIAL;
            default:
                LogUtils.ErrorLog("ThemeConfig::GetThemeForLevel - No theme for island " + in_levelInfo.IslandName);
                return ThemeTypes.Theme.BEACH;
        }
    }

    /// <summary>
    /// Uses the same island switch as the level-info overload but takes the name and index
    /// separately, so the two switches must be kept in step.
    /// </summary>
    public static ThemeTypes.Theme GetThemeForLevelIndex(string in_islandName, int in_index)
    {
        switch (in_islandName)
        {
            case "TestIsland":
            case "BirdIsland":
                return GetThemeForLevelIndex(k_birdIslandThemesStartingIndices, in_index);
            case "PigIsland":
                return GetThemeForLevelIndex(k_pigIslandThemesStartingIndices, in_index);
            case "SocialChallengeLevels":
                return ThemeTypes.Theme.SOCIAL;
            default:
                LogUtils.ErrorLog("ThemeConfig::GetThemeForLevel - No theme for island " + in_islandName);
                return ThemeTypes.Theme.BEACH;
        }
    }

    /// <summary>
    /// Returns the theme of the last entry whose start is at or below the index. For example, bird
    /// index 55 passes the starts 0, 10, 29 and 50, stops at 58 and returns JUNGLE. Indexes past
    /// the last start get the last entry's theme, and negative indexes get BEACH.
    /// </summary>
    private static ThemeTypes.Theme GetThemeForLevelIndex(ThemeData[] in_themeData, int in_index)
    {
        ThemeTypes.Theme result = ThemeTypes.Theme.BEACH;
        for (int i = 0; i < in_themeData.Length; i++)
        {
            if (in_index < in_themeData[i].m_startingIndex)
            {
                return result;
            }

            result = in_themeData[i].m_theme;
        }

        return result;
    }
}
