/*
 * Keeps app-wide map state: a reward list that callers append to, read and clear, and the name of
 * the island the map shows. The island is resolved lazily on first read from the last played level
 * and falls back to "BirdIsland". Both setters report the chosen island to analytics before
 * storing it.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapDataSystem : AppSingleton<MapDataSystem>
{
	private string m_currentIsland = string.Empty;
	private List<InventoryEconomyMetadata.Resource> m_zapparRewards = new List<InventoryEconomyMetadata.Resource>();

	public void AddZapparRewards(List<InventoryEconomyMetadata.Resource> in_rewards)
	{
		m_zapparRewards.AddRange(in_rewards);
	}

	public List<InventoryEconomyMetadata.Resource> GetZapparRewards()
	{
		// Returns the stored list itself, so a caller's changes alter the kept rewards, and a
		// later clear also empties the list the caller holds.
		return m_zapparRewards;
	}

	public void ClearZapparRewards()
	{
		m_zapparRewards.Clear();
	}

	public void SwitchCurrentIsland()
	{
		// Any value other than "BirdIsland" flips to "BirdIsland". Reading through
		// GetCurrentIsland means an unset island is resolved before it is toggled.
		string nextIsland = (GetCurrentIsland() == "BirdIsland") ? "PigIsland" : "BirdIsland";

		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.ISLAND_SELECTED, nextIsland);
		m_currentIsland = nextIsland;
	}

	public void SetCurrentIsland(string in_islandName)
	{
		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.ISLAND_SELECTED, in_islandName);
		m_currentIsland = in_islandName;
	}

	public string GetCurrentIsland()
	{
		// An empty name counts as unset, so setting "" makes the next read resolve the island
		// again. Only a saga-map level on an unlocked island is accepted.
		if(string.IsNullOrEmpty(m_currentIsland))
		{
			Maybe<LevelsListSystem.LevelInfo> levelInfo = Maybe<LevelsListSystem.LevelInfo>.None();

			Maybe<string> lastPlayedLevel = AppSingleton<LevelProgressSystem>.GetInstance().GetLastPlayedLevel();

			if(lastPlayedLevel.HasValue())
			{
				levelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoFromLevelName(lastPlayedLevel.GetValue());
			}

			// if not found the last played is island 1 or if anything unexpected happend
			if(levelInfo.HasValue() && levelInfo.GetValue().LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL
				&& AppSingleton<LevelProgressSystem>.GetInstance().IsIslandUnlocked(levelInfo.GetValue().IslandName))
			{
				m_currentIsland = levelInfo.GetValue().IslandName;
			}
			else
			{
				m_currentIsland = "BirdIsland";
			}
		}
		return m_currentIsland;
	}
}
