/*
 * Checks that LevelScoreSystem's rank for TestLevel counts the thresholds 1000, 5000 and 9000 that
 * the score has reached, using the general rage score as a fixed step.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The level's rank: how many of its economy score thresholds the score has reached.</summary>
public class LevelRankTests : EngineTest
{
    [Fact]
    public void TheRankCountsTheThresholdsReachedIncludingOneMetExactly()
    {
        SceneManager.LoadSceneNow("TestLevel");
        new GameObject("SceneLoadSystem").AddComponent<SceneLoadSystem>();
        new GameObject("LevelsListSystem").AddComponent<LevelsListSystem>();
        LevelEconomyMetadata.Load();
        LevelScoreSystem score = new GameObject("LevelScoreSystem").AddComponent<LevelScoreSystem>();
        LevelScoreSystem.GeneralScoreData rage = score.GetGeneralScoreData("RageScores");

        Assert.Equal(new[] { 1000, 5000, 9000 }, score.GetRankValues());
        Assert.Equal(0, score.GetCurrentRank());
        // Eighteen additions in all make 9000, so each adds 500. After two, the score is exactly
        // 1000, and that met threshold already counts for rank 1.
        score.AddScore(rage.General, Vector3.zero, false);
        score.AddScore(rage.General, Vector3.zero, false);
        Assert.Equal(1, score.GetCurrentRank());
        for (int i = 0; i < 16; i++) score.AddScore(rage.General, Vector3.zero, false);
        Assert.Equal(9000, score.Score);
        // At 9000 all three thresholds are met.
        Assert.Equal(3, score.GetCurrentRank());
    }
}
