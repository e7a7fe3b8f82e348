using UnityEngine;
using System;

public static class ThemeTypes {

    // Each level belongs to one of these themes
    public enum Theme { BEACH, JUNGLE, MOUNTAIN, SOCIAL, TOWN, COURTYARD, CASTLE, TOTAL };

    public class ThemeBanding {
        public ThemeBanding(Theme in_theme, int in_startIndex) {
            m_theme = in_theme;
            m_startLevelIndexInclusive = in_startIndex;
        }

        public bool Contains(int in_levelIndex) {
            // Both ends are inclusive. The end index is not set by the constructor and stays 0
            // until assigned, so a band starting above 0 matches nothing until then.
            return in_levelIndex >= m_startLevelIndexInclusive && !(in_levelIndex > m_endLevelIndexInclusive);
        }

        // For now we deal with themes by level index
        public int m_startLevelIndexInclusive;
        public int m_endLevelIndexInclusive;

        public Theme m_theme = Theme.TOTAL;
    }

    // --- Functions ---
    public static string GetThemeName(Theme in_theme) {
        int themeIndex = (int)in_theme;
        // Indexed by enum value, so m_themeNames must follow the Theme order. TOTAL is out of
        // range and throws.
        return m_themeNames[(int)in_theme];
    }

    public static Theme GetThemeForName(string in_name) {
        Array themeValues = Enum.GetValues(typeof(Theme));

        for(int valueIndex = 0; valueIndex < themeValues.Length; ++valueIndex) {
            // The match ignores case: "beach" and "Beach" both give BEACH.
            if(string.Equals(((Theme)themeValues.GetValue(valueIndex)).ToString(), in_name, StringComparison.OrdinalIgnoreCase))
                return (Theme)themeValues.GetValue(valueIndex);
        }

        // if we don't have a theme defined then I'm afraid we don't have one to give you...
        return Theme.TOTAL;
    }

    // --- Private Members ---
    // Unfortunate string set we use for determining which theme the level is.
    // this needs to be updated if new themes are added in future.
    private static string[] m_themeNames = {
        "Beach",
        "Jungle",
        "Mountain",
        "Social",
        "Town",
        "Courtyard",
        "Castle"
    };
}
