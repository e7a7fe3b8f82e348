using System.Collections.Generic;

/// <summary>
/// Helpers for the Wheel of Fortune outcomes.
/// </summary>
public static class WoFUtils
{
	/// <summary>
	/// NONE is always available. Every other outcome is available once the level reaches its
	/// unlock level in WoFEconomyMetadata, or once the player has seen it.
	/// </summary>
	public static List<WoFOutcome.OutcomeType> GetAvailableOutcomesForLevel(string in_levelName)
	{
		List<WoFOutcome.OutcomeType> outcomes = new List<WoFOutcome.OutcomeType>();
		outcomes.Add(WoFOutcome.OutcomeType.NONE);

		int levelIndex = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(in_levelName).AbsoluteLevelIndex;
		WoFDataSystem wofDataSystem = AppSingleton<WoFDataSystem>.GetInstance();
		WoFOutcome.OutcomeType[] types = { WoFOutcome.OutcomeType.WIND, WoFOutcome.OutcomeType.RANDOM, WoFOutcome.OutcomeType.TNT };
		for (int i = 0; i < types.Length; i++)
		{
			if (wofDataSystem.HasSeen(types[i]) || levelIndex >= WoFEconomyMetadata.GetLevelOutcomeUnlocked(types[i]))
			{
				outcomes.Add(types[i]);
			}
		}
		return outcomes;
	}
}
