/*
 * Loads per-bird speed tables from versioned economy JSON into a list indexed by bird enum value,
 * and looks up one entry by bird, difficulty and level. Each bird's array is flat. It holds one
 * block per difficulty, and each block has max rank + 1 entries. A failed load logs an error and
 * leaves the list and the loaded flag as they were.
 */
using System.Collections.Generic;

public class SpeedEconomyMetadata
{
    const string k_periodicVersion = "1.6";
    const string k_JSONMetadataFilenamePeriodic = "Economy/PeriodicDifficulty"; //Metadata filename

    static List<SpeedValues[]> m_data = new List<SpeedValues[]>();
    static bool m_isLoaded = false;

    class SpeedMetaData //This will be used to load up the Speed JSON
    {
        public Container birdSpeeds;

        public class Container
        {
            public SpeedValues[] Bomb;
            public SpeedValues[] Red;
            public SpeedValues[] Chuck;
            public SpeedValues[] Terence;
        }
    }

    public struct SpeedValues
    {
        public float launchSpeedPercentage;
        public float maxSpeed;
        public float rageSpeedPercentage;
        public float powerLevel;
        public int moves;
        public int reviveMoves;
    }

    public static void Load()
    {
        Maybe<SpeedMetaData> maybeMetaData = EconomyDataUtils.LoadFile<SpeedMetaData>(k_JSONMetadataFilenamePeriodic, k_periodicVersion);
        if (maybeMetaData.HasValue())
        {
            // Once set, the flag is never cleared, even if a later load fails.
            m_isLoaded = true;
            // Clearing first keeps a reload from appending a second copy of each bird.
            m_data.Clear();
            SpeedMetaData metaData = maybeMetaData.GetValue();
            // The list position matches the enum value only while each value from 0 to 3 hits a
            // case. The default branch adds nothing.
            int numBirds = 4;
            for (int i = 0; i < numBirds; ++i)
            {
                switch ((BirdTypes.Birds)i)
                {
                    case BirdTypes.Birds.BOMB:
                        m_data.Add(metaData.birdSpeeds.Bomb);
                        break;
                    case BirdTypes.Birds.RED:
                        m_data.Add(metaData.birdSpeeds.Red);
                        break;
                    case BirdTypes.Birds.CHUCK:
                        m_data.Add(metaData.birdSpeeds.Chuck);
                        break;
                    case BirdTypes.Birds.TERENCE:
                        m_data.Add(metaData.birdSpeeds.Terence);
                        break;
                    default:
                        LogUtils.ErrorLog("SpeedEconomyMetadata: This bird name isn't handled!");
                        break;
                }
            }
        }
        else
        {
            LogUtils.ErrorLog("SpeedEconomyMetadata: Couldn't load any Speed data");
        }
    }

    public static Maybe<SpeedValues> GetSpeedValues(BirdTypes.Birds in_bird, AdaptiveDifficultySystem.Difficulty in_difficulty, int in_level)
    {
        // For example, with max rank 4 each difficulty block holds 5 entries, so difficulty 2 and
        // level 3 read index 13. None is returned only for an empty list. An out-of-range index
        // throws instead.
        return m_data.Count == 0 ? Maybe<SpeedValues>.None() : Maybe<SpeedValues>.Some(m_data[(int)in_bird][(int)in_difficulty * (BirdXPEconomyMetadata.GetMaxRank(in_bird) + 1) + in_level]);
    }

    public static bool IsLoaded()
    {
        return m_isLoaded;
    }
}
