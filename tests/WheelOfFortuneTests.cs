using System.Linq;
using UnityEngine;
using Xunit;

public class WheelOfFortuneTests : MetaTest
{
    public WheelOfFortuneTests()
    {
        LevelEconomyMetadata.Load();
        CreateOnlineSystems();
        Create("GameEventSystem", typeof(GameEventSystem));
        Create("LevelsListSystem", typeof(LevelsListSystem));
        Create("Storage", typeof(LevelProgressSystem), typeof(AdaptiveDifficultySystem));
        Create("WoFDataSystem", typeof(WoFDataSystem), typeof(WOFDropGenerator));
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
        WoFEconomyMetadata.Load();
    }

    private static LevelsListSystem.LevelInfo Level(string in_name)
    {
        return AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(in_name);
    }

    private static WoFOutcome.OutcomeType[] Spin(string in_level, int in_times)
    {
        WoFDataSystem wof = AppSingleton<WoFDataSystem>.GetInstance();
        return Enumerable.Range(0, in_times).Select(i => wof.GenerateOutcomeForLevel(wof.GetAvailableOutcomes(Level(in_level)))).ToArray();
    }

    [Fact]
    public void TheWheelSpinsOnceOutcomesAreUnlockedAndLandsOnlyOnUnlockedWeightedOutcomes()
    {
        WoFDataSystem wof = AppSingleton<WoFDataSystem>.GetInstance();
        Assert.False(wof.ShouldSpinOnLevel(Level("Level_1")));
        Assert.True(wof.ShouldSpinOnLevel(Level("Level_2")));

        // Level 2 at normal difficulty: TNT holds most weight but unlocks at level 5, so only the box is left.
        Assert.All(Spin("Level_2", 30), in_outcome => Assert.Equal(WoFOutcome.OutcomeType.RANDOM, in_outcome));

        wof.SetCurrentOutcome(WoFOutcome.OutcomeType.RANDOM);
        wof.OnSpinComplete();
        Assert.True(wof.HasSeen(WoFOutcome.OutcomeType.RANDOM));
        wof.OnRestart();
        Assert.True(wof.WillSpin());
        wof.KillLevelCard();
        Assert.False(wof.GetCurrentOutcome().HasValue());
    }

    [Fact]
    public void AnOutcomeSeenLaterIsDrawnAtItsOwnWeightOnLevelsBelowItsUnlock()
    {
        Spin("Level_2", 1);
        AppSingleton<WoFDataSystem>.GetInstance().SetHasSeen(WoFOutcome.OutcomeType.TNT);
        Assert.Contains(WoFOutcome.OutcomeType.TNT, Spin("Level_2", 30));
    }

    [Fact]
    public void AForcedOutcomeWinsOnlyWhenTheWheelHoldsIt()
    {
        WoFDataSystem wof = AppSingleton<WoFDataSystem>.GetInstance();
        wof.ExecuteCommand(new WoFDataSystem.Command { ForceOutcome = "WIND" });
        Assert.Equal(WoFOutcome.OutcomeType.WIND, Spin("Level_2", 1)[0]);
        wof.ExecuteCommand(new WoFDataSystem.Command { ForceOutcome = "TNT" });
        Assert.Equal(WoFOutcome.OutcomeType.RANDOM, Spin("Level_2", 1)[0]);
        wof.ResetCommands();
        wof.ExecuteCommand(new WoFDataSystem.Command { ForceOutcome = "WIND" });
        wof.ResetCommands();
        Assert.Equal(WoFOutcome.OutcomeType.RANDOM, Spin("Level_2", 1)[0]);
    }

    [Fact]
    public void ALevelWithoutWheelDataDrawsEveryUnlockedOutcomeAlike()
    {
        WoFOutcome.OutcomeType[] outcomes = Spin("Level_3", 60);
        Assert.Equal(new[] { WoFOutcome.OutcomeType.NONE, WoFOutcome.OutcomeType.WIND, WoFOutcome.OutcomeType.RANDOM },
            outcomes.Distinct().OrderBy(in_outcome => in_outcome).ToArray());
    }
}
