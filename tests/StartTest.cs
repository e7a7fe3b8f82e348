using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("StartTestLast", "Game.Tests")]

/// <summary>
/// The start as the host plays it: a new player's first level, its fail and retry, the win, the box, the Map, and on
/// to PigIsland's first level played from its card. It runs last, since the boot loads the economy data that the
/// other tests build their scenes without (and the boot runs once a process: its first-run flags are static).
/// </summary>
public class StartTest : EngineTest
{
    [Fact]
    public void ANewPlayersFirstLevelIsWonAfterARetryAndRecordedBeforeTheMap()
    {
        try
        {
            Program.Main(new[] { "8000" });
        }
        finally
        {
            Resources.PrefabProvider = null;
        }
        LevelsListSystem.LevelInfo level1 = LevelsListSystem.GetInstance().GetLevelInfoForLevelName("Level_1");
        Assert.True(LevelProgressSystem.GetInstance().GetHighestRankForLevel(level1) >= 1);
        Assert.Equal("Level_3", LevelProgressSystem.GetInstance().GetHighestUnlockedLevelInfo("BirdIsland").GetValue().LevelName);
        Assert.True(TutorialSystem.GetInstance().HasTutorialCompleted(TutorialSystem.k_initialTutorialFinalPart));
        // After the island switch, PigIsland's first level was played from its card and won.
        Assert.True(LevelProgressSystem.GetInstance().GetHighestRankForLevel(LevelsListSystem.GetInstance().GetLevelInfoForLevelName("PI_Level1")) >= 1);
        Assert.Equal("PI_Level2", LevelProgressSystem.GetInstance().GetHighestUnlockedLevelInfo("PigIsland").GetValue().LevelName);
        // The win's key was spent on the box's prize.
        Assert.Equal(0, PlayerInventory.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS));
    }
}

public class StartTestLast : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> in_collections)
    {
        return in_collections.OrderBy(c => c.DisplayName.Contains(nameof(StartTest)));
    }
}
