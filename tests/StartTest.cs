using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("StartTestLast", "Game.Tests")]

/// <summary>
/// The start as the host plays it: a new player's first level, its fail and retry, the win, the box, the Map, on
/// to PigIsland's first level played from its card, and the next challenge that its ticket starts. It runs last, since
/// the boot loads the economy data that the other tests build their scenes without (and the boot runs once a process:
/// its first-run flags are static).
/// </summary>
public class StartTest : EngineTest
{
    [Fact]
    public void ANewPlayersFirstLevelIsWonAfterARetryAndRecordedBeforeTheMap()
    {
        try
        {
            Program.Main(new[] { "8500" });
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
        // The tutorial challenge ended on its outcome panel; PI_Level1's loot block dropped the next ticket, which started the next
        // challenge on the Map, and its first level, of one room, was played and scored.
        SocialChallengeSystem challenge = SocialChallengeSystem.GetInstance();
        Assert.Equal("SC_Medium_1", challenge.GetChallengeId());
        Assert.StartsWith("SC_Rm1_", challenge.GetCurrentLevelInfo().LevelName);
        Assert.True(challenge.GetParticipant(LocalUserSystem.GetInstance().GetAccountId().GetValue()).LevelScores[0] > 0);
    }
}

public class StartTestLast : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> in_collections)
    {
        return in_collections.OrderBy(c => c.DisplayName.Contains(nameof(StartTest)));
    }
}
