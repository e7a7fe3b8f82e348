/*
 * Checks how LevelProgressSystem records finished levels: unlocks, best scores and ranks, the
 * pending level-complete report and what a fresh pull restores. It also checks how
 * LevelsListSystem numbers slots across islands. The constructor sets up the shared systems and
 * records each GameEventSystem event name in m_events. Play then drives one level through the
 * calls the level scene makes (start, score, then complete or fail) against a progress system made
 * by CreatePulledProgress.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelProgressTests : MetaTest
{
    /// <summary>
    /// Every event name triggered on GameEventSystem, in order, so a test can assert that a
    /// progress change announced itself.
    /// </summary>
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
        // The assertion needs Pull to call back before it returns; a pull that finished later
        // would fail here instead of leaving the test reading unloaded progress.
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
        // The score is added in one step, and the stored rank comes from it: in the first test,
        // 5500 yields rank 2.
        SceneSingleton<LevelScoreSystem>.GetInstance().AddScore(new LevelScoreSystem.ScoreEffects { Score = in_score }, Vector3.zero, false);
        if (in_completed)
        {
            in_progress.OnLevelCompleted(level);
        }
        else
        {
            in_progress.OnLevelFailed(level);
        }
        // Unity destroys objects at the end of the frame, so the tick lets the destroy take effect
        // and the next Play can create a new SceneLoadSystem.
        Object.Destroy(AppSingleton<SceneLoadSystem>.GetInstance().gameObject);
        EngineLoop.Tick(0.02f);
    }

    [Fact]
    public void CompletingALevelUnlocksTheNextKeepsItsRankAndIsPulledBackNextSession()
    {
        LevelProgressSystem progress = CreatePulledProgress();
        // A fresh player starts with only the first level unlocked.
        Assert.Equal(1, progress.GetUnlockedLevelsCount("BirdIsland"));

        Play(progress, "Level_1", 5500);
        Assert.Equal(2, progress.GetUnlockedLevelsCount("BirdIsland"));
        Assert.Equal(5500, progress.GetHighestScoreForLevel(Level("Level_1")));
        Assert.Equal(2, progress.GetHighestRankForLevel(Level("Level_1")));
        Assert.Equal("Level_2", progress.GetHighestUnlockedLevelInfo("BirdIsland").GetValue().LevelName);
        // The constructor's handler captured the unlock announcement as an event.
        Assert.Contains("UniversalHighestLevelUnlocked_1", m_events);

        LevelsListSystem.LevelInfo reported = null;
        int prev = -1, curr = -1;
        // The pending report goes to the first callback; the (1, 2) checked below matches the
        // unlocked count before and after this completion.
        progress.ConsumeLevelCompleteEvent((in_level, in_result, in_prev, in_curr) => { reported = in_level; prev = in_prev; curr = in_curr; }, () => { });
        Assert.Equal("Level_1", reported.LevelName);
        Assert.Equal((1, 2), (prev, curr));

        // Destroying the system and ticking ends the session, so the next pull must rebuild
        // unlocks, rank and last played level from saved data; NotSame confirms it is a new
        // instance.
        Object.Destroy(progress.gameObject);
        EngineLoop.Tick(0.02f);
        LevelProgressSystem next = CreatePulledProgress();
        Assert.NotSame(progress, next);
        Assert.Equal(2, next.GetUnlockedLevelsCount("BirdIsland"));
        Assert.Equal(2, next.GetHighestRankForLevel(Level("Level_1")));
        Assert.Equal("Level_1", next.GetLastPlayedLevel().GetValue());
    }

    [Fact]
    public void ReplaysAndFailuresUnlockNothingAndALowerScoreKeepsTheBestRank()
    {
        LevelProgressSystem progress = CreatePulledProgress();
        Play(progress, "Level_1", 9500);
        // The replay scores 1500, below the saved 9500, so the best score and rank 3 stay and no
        // rank increase is flagged.
        Play(progress, "Level_1", 1500);
        Assert.Equal(2, progress.GetUnlockedLevelsCount("BirdIsland"));
        Assert.Equal(9500, progress.GetHighestScoreForLevel(Level("Level_1")));
        Assert.Equal(3, progress.GetHighestRankForLevel(Level("Level_1")));
        Assert.False(progress.GetHasRankIncreased());

        // A failed Level_2 leaves the unlock count at 2, even with a high score.
        Play(progress, "Level_2", 9500, false);
        Assert.Equal(2, progress.GetUnlockedLevelsCount("BirdIsland"));
        LevelProgressSystem.LevelResult result = LevelProgressSystem.LevelResult.NONE;
        bool failedAgain = false;
        progress.ConsumeLevelCompleteEvent((in_level, in_result, in_prev, in_curr) => result = in_result, () => { });
        // The first call consumed the failure report, so this second call takes the other
        // callback, not the level one.
        progress.ConsumeLevelCompleteEvent((in_level, in_result, in_prev, in_curr) => { }, () => failedAgain = true);
        Assert.Equal(LevelProgressSystem.LevelResult.FAILED, result);
        Assert.True(failedAgain);
    }

    [Fact]
    public void ProgressSkipsMissingSlotsAndStopsAtTheIslandsLastLevel()
    {
        LevelProgressSystem progress = CreatePulledProgress();
        Play(progress, "Level_1", 1000);
        Play(progress, "Level_2", 1000);
        // The empty slot after Level_2 is passed over: the third playable level is Level_3.
        Assert.Equal("Level_3", progress.GetHighestUnlockedLevelInfo("BirdIsland").GetValue().LevelName);
        Play(progress, "Level_3", 1000);
        Assert.Equal(3, progress.GetUnlockedLevelsCount("BirdIsland"));
        // Each level scored 1000, which is rank 1 each, so the total over three levels is 3.
        Assert.Equal(1 + 1 + 1, progress.CalculateTotalRank());
    }

    [Fact]
    public void LevelsListNumbersLevelsAcrossIslandsAndKeepsTestIslandsApart()
    {
        LevelsListSystem list = AppSingleton<LevelsListSystem>.GetInstance();
        Assert.Equal(new[] { "BirdIsland", "PigIsland" }, list.GetReadOnlyOrderedSagaMapIslandsList());
        Assert.Equal(3, list.GetPlayableLevelsCount("BirdIsland"));
        // Slot index 2 of BirdIsland is the missing one, so the island has four slots but only
        // three playable levels.
        Assert.Equal(LevelsListSystem.LevelType.MISSING, list.GetReadOnlyLevelsList("BirdIsland")[2].LevelType);

        LevelsListSystem.LevelInfo third = list.GetLevelInfoForProgressNumber("BirdIsland", 3);
        // Progress number 3 skips the missing slot and lands on list position 3, so Level_3's
        // index and absolute index are both 3.
        Assert.Equal(("Level_3", 3, 3), (third.LevelName, third.LevelIndex, third.AbsoluteLevelIndex));
        // The second island counts on from the first one's four slots.
        Assert.Equal(5, list.GetLevelInfoForLevelName("PI_Level2").AbsoluteLevelIndex);
        Assert.Equal(LevelsListSystem.LevelType.TEST_LEVEL, list.GetLevelInfoForLevelName("TestLevel").LevelType);
        Assert.False(list.CheckLevelExists("NoSuchLevel"));

        // Refreshing reads the lists again without doubling them.
        list.Refresh();
        Assert.Equal(6, list.GetTotalPlayableLevelsAcrossAllIslands());
    }
}
