using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Loads and builds the wheel economy information
/// </summary>
public static class WoFEconomyMetadata
{
	// NOTE: Be cautious about using probabilities as a percentage, as values are relative.
	// E.g. if EASY is { 5, 20, 25, 45, 5 }, that's only =100% becuase the numbers add up to 100
	// There can't be a 5% chance of the first item unless other item probabilities add to 95.
	// The metadata json uses if for readability, but it's technically redundant.
	// Example: 45% junk chance => { 5, 20, 25, 45, 5 }; OR { 5, 20, 25, 495, 5 }

	private class ProbabilityMetadata
	{
		public Data[] wheelOfFortune;

		public class Data
		{
			public string[] wheelOutcomes;
			public float[] easyWheelProbabilities;
			public float[] normalWheelProbabilities;
			public float[] hardWheelProbabilities;
		}
	}


	private class UnlockMetadata
	{
		public Data WoFUnlocks;

		public class Data
		{
			public string[] outcomeId;
			public int[] levelUnlock;
		}
	}


	private const string k_version = "2.1";
	private const string k_JSONMetadataFilename = "Economy/WheelOfFortune";
	private const string k_unlockVersion = "2.4";
	private const string k_unlockJsonMetaFilePath = "Economy/WheelUnlocks";

	private const string k_noneOutcome = "None";
	private const string k_windOutcome = "Crosswinds";
	private const string k_tntDropOutcome = "TNT";
	private const string k_randomDropOutcome = "Box";


	private static ProbabilityMetadata m_probabilityMetadata;
	private static Dictionary<WoFOutcome.OutcomeType, int> m_unlockMetadata;


	public static void Load()
	{
		m_probabilityMetadata = EconomyDataUtils.LoadFile<ProbabilityMetadata>(k_JSONMetadataFilename, k_version).GetValue();
		LoadUnlockData();
	}


	private static void LoadUnlockData()
	{
		var unlockMetadata = EconomyDataUtils.LoadFile<UnlockMetadata>(k_unlockJsonMetaFilePath, k_unlockVersion);
		var unlockData = unlockMetadata.GetValue();

		// Reused across reloads so Load can be called again without stale entries.
		if (m_unlockMetadata == null)
		{
			m_unlockMetadata = new Dictionary<WoFOutcome.OutcomeType, int>();
		}
		else
		{
			m_unlockMetadata.Clear();
		}

		// Cache this info
		Maybe<LevelsListSystem.LevelInfo> highestUnlockLevel = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelOfAnyIsland();
		// Assumes the highest unlocked level is present; GetValue is called without checking the
		// Maybe.
		int highestLevelIndex = highestUnlockLevel.GetValue().AbsoluteLevelIndex;

		// outcomeId and levelUnlock are parallel arrays indexed together, so levelUnlock must be
		// at least as long as outcomeId.
		for (int i = 0; i < unlockData.WoFUnlocks.outcomeId.Length; i++)
		{
			WoFOutcome.OutcomeType type = ConvertStringToOutcomeType(unlockData.WoFUnlocks.outcomeId[i]);

			// The first entry for a type wins; later duplicates are logged and ignored, including
			// for the seen flag.
			if (!m_unlockMetadata.ContainsKey(type))
			{
				m_unlockMetadata.Add(type, unlockData.WoFUnlocks.levelUnlock[i]);

				// Outcomes already unlocked at load are marked as seen, so reaching a level equal
				// to the unlock value counts as unlocked.
				if (highestLevelIndex >= unlockData.WoFUnlocks.levelUnlock[i])
				{
					AppSingleton<WoFDataSystem>.GetInstance().SetHasSeen(type);
				}
			}
			else
			{
				LogUtils.ErrorLog(string.Format("WoFEconomyData::LoadUnlockData - duplicate key found: {0}", type));
			}
		}
	}


	public class LevelOutcomes
	{
		public WoFOutcome.OutcomeType[] m_types;
		public float[] m_weights;
	} // class LevelOutcomes



	public static LevelOutcomes GetPossibleLevelOutcomes(
		LevelsListSystem.LevelInfo in_levelInfo,
		AdaptiveDifficultySystem.Difficulty in_difficulty)
	{
		LevelOutcomes levelOutcomes = new LevelOutcomes();
		List<WoFOutcome.OutcomeType> outcomesForLevel = WoFUtils.GetAvailableOutcomesForLevel(in_levelInfo.LevelName);

		// Find the absolute level index to find the corresponding Data.
		int absoluteLevelIndex = in_levelInfo.AbsoluteLevelIndex;
		// Probability data is indexed by absolute level index, one entry per level in file order.
		if (MathUtils.IndexWithinRange(m_probabilityMetadata.wheelOfFortune, absoluteLevelIndex))
		{
			ProbabilityMetadata.Data data = m_probabilityMetadata.wheelOfFortune[absoluteLevelIndex];

			string[] strings = data.wheelOutcomes;
			levelOutcomes.m_types = strings.Select(s => ConvertStringToOutcomeType(s)).ToArray();

			// A difficulty not listed here leaves m_weights null.
			switch (in_difficulty)
			{
				case AdaptiveDifficultySystem.Difficulty.EASY:
					levelOutcomes.m_weights = data.easyWheelProbabilities;
					break;

				case AdaptiveDifficultySystem.Difficulty.MEDIUM:
					levelOutcomes.m_weights = data.normalWheelProbabilities;
					break;

				case AdaptiveDifficultySystem.Difficulty.HARD:
					levelOutcomes.m_weights = data.hardWheelProbabilities;
					break;
			}
			// A copy, so the zeroed weights below do not stay in the loaded metadata.
			levelOutcomes.m_weights = levelOutcomes.m_weights?.ToArray();
		}
		else
		{
			// Fallback gives every outcome available for the level an equal weight of 1.
			LogUtils.WarningLog("No WoF economy data for level index: " + in_levelInfo.LevelIndex);
			levelOutcomes.m_types = outcomesForLevel.ToArray();
			levelOutcomes.m_weights = new float[outcomesForLevel.Count];
			for (int i = 0; i < levelOutcomes.m_weights.Length; i++)
			{
				levelOutcomes.m_weights[i] = 1.0f;
			}
			return levelOutcomes;
		}

		// Calculate Intersection of all available outcomes.
		WoFOutcome.OutcomeType[] intersection = levelOutcomes.m_types.Intersect(outcomesForLevel).ToArray();

		// If one of the level outcomes in the json is not unlocked for this level, 
		// set the weight to 0, and make one of the ones unlocked.
		for (int i = 0; i < levelOutcomes.m_types.Count(); i++)
		{
			if (!intersection.Contains(levelOutcomes.m_types[i]))
			{
				levelOutcomes.m_weights[i] = 0;

				// Change to a different type.
				levelOutcomes.m_types[i] = intersection[UnityEngine.Random.Range(0, intersection.Count())];
			}
		}

		return levelOutcomes;
	}


	/// <summary>
	/// Converts string to OutcomeType based on metadata
	/// </summary>
	private static WoFOutcome.OutcomeType ConvertStringToOutcomeType(string in_string)
	{
		switch (in_string)
		{
			case k_noneOutcome:
				return WoFOutcome.OutcomeType.NONE;
			case k_windOutcome:
				return WoFOutcome.OutcomeType.WIND;
			case k_tntDropOutcome:
				return WoFOutcome.OutcomeType.TNT;
			case k_randomDropOutcome:
				return WoFOutcome.OutcomeType.RANDOM;
			// Unknown strings fall back to NONE so a bad entry still yields a valid type.
			default:
				LogUtils.ErrorLog("No WoF outcome type: " + in_string);
				return WoFOutcome.OutcomeType.NONE;
		}
	}


	public static int GetLevelOutcomeUnlocked(WoFOutcome.OutcomeType in_outcomeType)
	{
		// Throws if the type had no entry in the unlock file.
		return m_unlockMetadata[in_outcomeType];
	}
}
