using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelProgressTests : MetaTest
{
    private readonly List<string> m_events = new List<string>();

    public LevelProgressTests()
    {
        LevelEconomyMetadata.Load();
        CreateOnlineSystems();
        Create("GameEventSystem", typeof(GameEventSystem));
        Create("LevelsListSystem", typeof(LevelsListSystem));
        AppSingleton<GameEventSystem>.GetInstance().OnEvent += m_events.Add;
    }

    private static LevelProgressSystem CreatePulledProgress()
    {
        Create("LevelProgressSystem", typeof(LevelProgressSystem));
        LevelProgressSystem progress = AppSingleton<LevelProgressSystem>.GetInstance();
        bool pulled = false;
        progress.Pull(() => pulled = true);
        Assert.True(pulled);
        return progress;
    }

    private static LevelsListSystem.LevelInfo Level(string in_name)
    {
        return AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(in_name);
    }

    /// <summary>Plays a level to its end as the level scene does: started, scored, then completed.</summary>
    private static void Play(LevelProgressSystem in_progress, string in_level, int in_score, bool in_completed = true)
    {
        LevelsListSystem.LevelInfo level = Level(in_level);
        SceneManager.LoadSceneNow(in_level);
        Create("SceneLoadSystem", typeof(SceneLoadSystem));
        Create("LevelScoreSystem", typeof(LevelScoreSystem));
        in_progress.OnLevelStarted(level);
        SceneSingleton<LevelScoreSystem>.GetInstance().AddScore(new LevelScoreSystem.ScoreEffects { Score = in_score }, Vector3.zero, false);
        if (in_completed)
        {
            in_progress.OnLevelCompleted(level);
        }
        else
        {
            in_progress.OnLevelFailed(level);
        }
        Object.Destroy(AppSingleton<SceneLoadSystem>.GetInstance().gameObject);
        EngineLoop.Tick(0.02f);
    }

    [Fact]
    public void CompletingALevelUnlocksTheNextKeepsItsRankAndIsPulledBackNextSession()
    {
        LevelProgressSystem progress = CreatePulledProgress();
        Assert.Equal(1, progress.GetUnlockedLevelsCount("BirdIsland"));

        Play(progress, "BI_Level1", 250);
        Assert.Equal(2, progress.GetUnlockedLevelsCount("BirdIsland"));
        Assert.Equal(250, progress.GetHighestScoreForLevel(Level("BI_Level1")));
        Assert.Equal(2, progress.GetHighestRankForLevel(Level("BI_Level1")));
        Assert.Equal("BI_Level2", progress.GetHighestUnlockedLevelInfo("BirdIsland").GetValue().LevelName);
        Assert.Contains("UniversalHighestLevelUnlocked_1", m_events);

        LevelsListSystem.LevelInfo reported = null;
        int prev = -1, curr = -1;
        progress.ConsumeLevelCompleteEvent((in_level, in_result, in_prev, in_curr) => { reported = in_level; prev = in_prev; curr = in_curr; }, () => { });
        Assert.Equal("BI_Level1", reported.LevelName);
        Assert.Equal((1, 2), (prev, curr));

        Object.Destroy(progress.gameObject);
        EngineLoop.Tick(0.02f);
        LevelProgressSystem next = CreatePulledProgress();
        Assert.NotSame(progress, next);
        Assert.Equal(2, next.GetUnlockedLevelsCount("BirdIsland"));
        Assert.Equal(2, next.GetHighestRankForLevel(Level("BI_Level1")));
        Assert.Equal("BI_Level1", next.GetLastPlayedLevel().GetValue());
    }

    [Fact]
    public void ReplaysAndFailuresUnlockNothingAndALowerScoreKeepsTheBestRank()
    {
        LevelProgressSystem progress = CreatePulledProgress();
        Play(progress, "BI_Level1", 350);
        Play(progress, "BI_Level1", 150);
        Assert.Equal(2, progress.GetUnlockedLevelsCount("BirdIsland"));
        Assert.Equal(350, progress.GetHighestScoreForLevel(Level("BI_Level1")));
        Assert.Equal(3, progress.GetHighestRankForLevel(Level("BI_Level1")));
        Assert.False(progress.GetHasRankIncreased());

        Play(progress, "BI_Level2", 500, false);
        Assert.Equal(2, progress.GetUnlockedLevelsCount("BirdIsland"));
        LevelProgressSystem.LevelResult result = LevelProgressSystem.LevelResult.NONE;
        bool failedAgain = false;
        progress.ConsumeLevelCompleteEvent((in_level, in_result, in_prev, in_curr) => result = in_result, () => { });
        progress.ConsumeLevelCompleteEvent((in_level, in_result, in_prev, in_curr) => { }, () => failedAgain = true);
        Assert.Equal(LevelProgressSystem.LevelResult.FAILED, result);
        Assert.True(failedAgain);
    }

    [Fact]
    public void ProgressSkipsMissingSlotsAndStopsAtTheIslandsLastLevel()
    {
        LevelProgressSystem progress = CreatePulledProgress();
        Play(progress, "BI_Level1", 100);
        Play(progress, "BI_Level2", 100);
        // The empty slot after BI_Level2 is passed over: the third playable level is BI_Level3.
        Assert.Equal("BI_Level3", progress.GetHighestUnlockedLevelInfo("BirdIsland").GetValue().LevelName);
        Play(progress, "BI_Level3", 100);
        Assert.Equal(3, progress.GetUnlockedLevelsCount("BirdIsland"));
        Assert.Equal(1 + 1 + 1, progress.CalculateTotalRank());
    }

    [Fact]
    public void LevelsListNumbersLevelsAcrossIslandsAndKeepsTestIslandsApart()
    {
        LevelsListSystem list = AppSingleton<LevelsListSystem>.GetInstance();
        Assert.Equal(new[] { "BirdIsland", "PigIsland" }, list.GetReadOnlyOrderedSagaMapIslandsList());
        Assert.Equal(3, list.GetPlayableLevelsCount("BirdIsland"));
        Assert.Equal(LevelsListSystem.LevelType.MISSING, list.GetReadOnlyLevelsList("BirdIsland")[2].LevelType);

        LevelsListSystem.LevelInfo third = list.GetLevelInfoForProgressNumber("BirdIsland", 3);
        Assert.Equal(("BI_Level3", 3, 3), (third.LevelName, third.LevelIndex, third.AbsoluteLevelIndex));
        // The second island counts on from the first one's four slots.
        Assert.Equal(5, list.GetLevelInfoForLevelName("PI_Level2").AbsoluteLevelIndex);
        Assert.Equal(LevelsListSystem.LevelType.TEST_LEVEL, list.GetLevelInfoForLevelName("TestLevel").LevelType);
        Assert.False(list.CheckLevelExists("NoSuchLevel"));

        // Refreshing reads the lists again without doubling them.
        list.Refresh();
        Assert.Equal(6, list.GetTotalPlayableLevelsAcrossAllIslands());
    }
}
