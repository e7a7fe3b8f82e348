using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// A social challenge from its creation on the map to its end: the app-wide systems it talks to as the boot scene
/// holds them, pulled as MilenorSyncSystem pulls them, and the level scene's score system while a level is played.
/// </summary>
public class SocialChallengeTests : MetaTest
{
    public SocialChallengeTests()
    {
        InventoryEconomyMetadata.Load();
        GeneralEconomyMetadata.Load();
        SocialXPEconomyMetadata.Load();
        SocialChallengeEconomyMetadata.Load();
        SocialFakeAccountEconData.Load();
        CreateOnlineSystems();
        Create("GameEventSystem", typeof(GameEventSystem));
        Create("LevelsListSystem", typeof(LevelsListSystem));
        Create("ContentTriggeringSystem", typeof(ContentTriggeringSystem));
        Create("Storage", typeof(PlayerInventory), typeof(LevelProgressSystem), typeof(TutorialSystem),
            typeof(AdaptiveDifficultySystem), typeof(PlayerXP), typeof(SocialChallengeSystem));
    }

    private static SocialChallengeSystem StartSession(bool in_tutorialSeen = true)
    {
        if (in_tutorialSeen)
        {
            AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate("Tutorial", "[\"SocialChallengeTutorialOnShown1\"]");
        }
        EngineLoop.Tick(0.02f);
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
        return AppSingleton<SocialChallengeSystem>.GetInstance();
    }

    private static string Me()
    {
        return AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValue();
    }

    /// <summary>Plays the challenge's current level in its own scene to the given score and completes it.</summary>
    private static LevelsListSystem.LevelInfo Play(SocialChallengeSystem in_challenge, int in_score)
    {
        LevelsListSystem.LevelInfo level = in_challenge.GetCurrentLevelInfo();
        SceneManager.LoadSceneNow(level.LevelName);
        Create("LevelScoreSystem", typeof(LevelScoreSystem));
        SceneSingleton<LevelScoreSystem>.GetInstance().AddScore(new LevelScoreSystem.ScoreEffects { Score = in_score }, Vector3.zero, false);
        in_challenge.OnLevelComplete(level);
        return level;
    }

    [Fact]
    public void ANewChallengeIsPlayedLevelByLevelToItsEndWithItsXP()
    {
        SocialChallengeSystem challenge = StartSession();
        int updates = 0;
        challenge.OnChallengeStateUpdated += () => updates++;
        challenge.CreateNewChallenge();
        Assert.Equal(1, updates);

        // A new player's most recent difficulty is MEDIUM: the one tier-1 challenge, a one-room then a two-room level.
        Assert.Equal("SC_Medium_1", challenge.GetChallengeId());
        Assert.Equal(SocialChallengeSystem.ChallengeState.WAITING_TO_PLAY, challenge.GetChallengeState());
        LevelsListSystem.LevelInfo first = challenge.GetCurrentLevelInfo();
        Assert.StartsWith("SC_Rm1_", first.LevelName);
        Assert.Equal(LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL, first.LevelType);
        Assert.Equal("SC_Medium_1", first.IslandName);
        Assert.Equal(1, AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName("SC_Rm2_Level1").LevelIndex);
        Assert.InRange(challenge.GetRemainingTimeSpan().TotalHours, 23.9, 24.0);

        // The owner and three made-up players named from the names file, each a fifth of the target, rounded to 50.
        Assert.True(challenge.IsLocalUserOwner());
        Assert.Equal(4, challenge.GetParticipantsList().Count);
        Assert.Equal(3, challenge.GetFakeParticipants().Count);
        foreach (string fake in challenge.GetFakeParticipants())
        {
            Assert.Contains(fake, new[] { "Ada", "Bo", "Cy", "Dee", "Eli" });
            int score = challenge.GetParticipant(fake).LevelScores[0];
            Assert.InRange(score, 700, 850);
            Assert.Equal(0, score % 50);
        }
        int others = challenge.GetTeamScoreWithoutLocalPlayer(0);

        // The team is short of 4000 after a low score: wait for the team; the played XP (2) is given.
        Play(challenge, 100);
        Assert.Equal(SocialChallengeSystem.ChallengeState.WAITING_FOR_TEAM, challenge.GetChallengeState());
        Assert.Equal(others + 100, challenge.GetCurrentAccumulativeScore());
        Assert.Equal(2, AppSingleton<PlayerXP>.GetInstance().PointsToBeAwarded);

        // Playing again past the target leaves the rewards waiting; collecting them gives 5 XP and moves on.
        LevelsListSystem.LevelInfo played = Play(challenge, 4000);
        Assert.True(challenge.AreRewardsWaiting());
        challenge.OnRewardsCollected(played);
        Assert.Equal(2 + 2 + 5, AppSingleton<PlayerXP>.GetInstance().PointsToBeAwarded);
        Assert.Equal(1, challenge.GetCurrentLevelIndex());
        Assert.Equal("SC_Rm2_Level1", challenge.GetCurrentLevelInfo().LevelName);
        Assert.Equal(SocialChallengeSystem.ChallengeState.WAITING_TO_PLAY, challenge.GetChallengeState());

        // The last level done and collected completes the challenge.
        played = Play(challenge, 8000);
        challenge.OnRewardsCollected(played);
        Assert.True(challenge.IsChallengeComplete());
        Assert.Equal(2 + 2 + 5 + 3 + 10, AppSingleton<PlayerXP>.GetInstance().PointsToBeAwarded);

        // The challenge, as saved, is there next session.
        Object.Destroy(challenge.gameObject);
        EngineLoop.Tick(0.02f);
        Create("SocialChallengeSystem", typeof(SocialChallengeSystem));
        SocialChallengeSystem next = AppSingleton<SocialChallengeSystem>.GetInstance();
        next.Pull(() => { });
        Assert.NotSame(challenge, next);
        Assert.True(next.IsChallengeComplete());
        Assert.Equal(8000, next.GetParticipant(Me()).LevelScores[1]);
    }
}
