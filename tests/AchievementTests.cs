using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// AchievementSystem over AndroidAchievementPlatform and the Android stand-in, where calls reach nothing: the platform
/// is never authenticated, so each achievement the system reports ends in the platform's "not authenticated" warning.
/// The warnings count which achievements AchievementsConfig gets reported; the progress sent is not observable here.
/// </summary>
public class AchievementTests : MetaTest
{
    private const string k_refused = "Cannot update achievements, user is not authenticated";

    public AchievementTests()
    {
        LevelEconomyMetadata.Load();
        CreateOnlineSystems();
        Create("GameEventSystem", typeof(GameEventSystem));
        Create("LevelsListSystem", typeof(LevelsListSystem));
        Create("AnalyticsStorageSystem", typeof(AnalyticsStorageSystem));
        Create("LevelProgressSystem", typeof(LevelProgressSystem));
        bool pulled = false;
        AppSingleton<LevelProgressSystem>.GetInstance().Pull(() => pulled = true);
        Assert.True(pulled);
        Create("AchievementSystem", typeof(AchievementSystem));
    }

    /// <summary>Runs the sync as entering the map does and counts the reports the platform refused.</summary>
    private static int SyncAndCountReports()
    {
        TextWriter previous = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            AppSingleton<AchievementSystem>.GetInstance().SyncProgressionAchievements();
        }
        finally
        {
            Console.SetOut(previous);
        }
        return log.ToString().Split(k_refused).Length - 1;
    }

    [Fact]
    public void CompletingALevelThenSyncingReportsTheLevelAchievementsWhichTheUnauthenticatedPlatformRefuses()
    {
        LevelProgressSystem progress = AppSingleton<LevelProgressSystem>.GetInstance();
        LevelsListSystem.LevelInfo level = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName("Level_1");
        SceneManager.LoadSceneNow("Level_1");
        Create("SceneLoadSystem", typeof(SceneLoadSystem));
        Create("LevelScoreSystem", typeof(LevelScoreSystem));
        progress.OnLevelStarted(level);
        SceneSingleton<LevelScoreSystem>.GetInstance().AddScore(new LevelScoreSystem.ScoreEffects { Score = 5500 }, Vector3.zero, false);
        progress.OnLevelCompleted(level);
        Assert.Equal(2, progress.GetUnlockedLevelsCount("BirdIsland"));

        Assert.False(AppSingleton<AchievementSystem>.GetInstance().IsAuthenticated());
        // Bird island, pig island and both islands' level counts; no three-star report, and no power-up one at count 0.
        Assert.Equal(3, SyncAndCountReports());
    }

    [Fact]
    public void AnEventAchievementIsReportedOnlyOnceItsEventHasBeenCounted()
    {
        Assert.Equal(3, SyncAndCountReports());
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.POWERUP_USED);
        Assert.Equal(4, SyncAndCountReports());
    }
}
