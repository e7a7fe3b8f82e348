using System;
using System.Collections.Generic;
using System.IO;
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
        // The online systems with the message center among them, signed in and initialised after sign-in as MilenorSyncSystem does.
        Create("AudioSystem", typeof(AudioSystem));
        Create("AnalyticsEventSystem", typeof(AnalyticsEventSystem));
        Create("NotificationSystem", typeof(NotificationSystem));
        Create("MilenorInitSystem", typeof(MilenorInitSystem), typeof(LocalUserSystem), typeof(ServerTime),
            typeof(OnlineStorageSystem), typeof(MessageCenter));
        AppSingleton<MilenorInitSystem>.GetInstance().Init(() => { });
        bool loggedIn = false;
        AppSingleton<LocalUserSystem>.GetInstance().LoginAuto(() => loggedIn = true, null, null);
        EngineLoop.RunUntil(() => loggedIn, 100);
        AppSingleton<MilenorInitSystem>.GetInstance().InitPostSession(() => { });
        Create("GameEventSystem", typeof(GameEventSystem));
        Create("LocalisationSystem", typeof(LocalisationSystem));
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
        UnityEngine.Object.Destroy(challenge.gameObject);
        EngineLoop.Tick(0.02f);
        Create("SocialChallengeSystem", typeof(SocialChallengeSystem));
        SocialChallengeSystem next = AppSingleton<SocialChallengeSystem>.GetInstance();
        next.Pull(() => { });
        Assert.NotSame(challenge, next);
        Assert.True(next.IsChallengeComplete());
        Assert.Equal(8000, next.GetParticipant(Me()).LevelScores[1]);
    }

    [Fact]
    public void TheFirstChallengeIsTheTutorialWhoseMadeUpTeamMakesUpTheMissingScore()
    {
        SocialChallengeSystem challenge = StartSession(false);
        challenge.CreateNewChallenge();
        Assert.Equal("SC_Tutorial", challenge.GetChallengeId());
        Assert.Equal("SC_Tutorial_Level1", challenge.GetCurrentLevelInfo().LevelName);
        Assert.Equal("SC_Tutorial", challenge.GetCurrentLevelInfo().IslandName);
        Assert.Equal(1000, challenge.GetCurrentTargetScore());
        Assert.Equal(0, challenge.GetCurrentAccumulativeScore());
        Assert.InRange(challenge.GetRemainingTimeSpan().TotalHours, 47.9, 48.0);

        Play(challenge, 400);
        Assert.Equal(SocialChallengeSystem.ChallengeState.WAITING_FOR_TEAM, challenge.GetChallengeState());
        // The tutorial's command has the made-up players score exactly what the team still lacks.
        challenge.ExecuteCommand(new SocialChallengeSystem.Command { CommandType = new[] { SocialChallengeSystem.Command.Type.CALCULATE_WIN_SCORES } });
        Assert.Equal(1000, challenge.GetCurrentAccumulativeScore());
        Assert.Equal(600, challenge.GetTeamScoreWithoutLocalPlayer(0));
        Assert.True(challenge.AreRewardsWaiting());
    }

    [Fact]
    public void AChallengeAndItsScoreComeBackAfterARestartThoughAMessageArrivesBeforeItsPull()
    {
        SocialChallengeSystem challenge = StartSession(false);
        challenge.CreateNewChallenge();
        Play(challenge, 400);
        AppSingleton<OnlineStorageSystem>.GetInstance().PushPrivate(() => { });

        UnityEngine.Object.Destroy(challenge.gameObject);
        EngineLoop.Tick(0.02f);
        Create("SocialChallengeSystem", typeof(SocialChallengeSystem));
        EngineLoop.Tick(0.02f);
        AppSingleton<MessageCenter>.GetInstance().SendNetworkMessage(Me(), "Me", JSONMessage.MessageType.GIFTING, "{}");
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
        SocialChallengeSystem next = AppSingleton<SocialChallengeSystem>.GetInstance();
        Assert.True(next.IsChallengeActive());
        Assert.Equal(SocialChallengeSystem.ChallengeState.WAITING_FOR_TEAM, next.GetChallengeState());
        Assert.Equal(400, next.GetParticipant(Me()).LevelScores[0]);
    }

    /// <summary>
    /// Loads the challenge screen as the start's scene tables hold it (example/SocialChallengeScene.cs, with the settings
    /// that the Map's power-up bar and the coin ceremony carry there too, and the prefabs that the game loads by path) and
    /// runs it 10 seconds.
    /// </summary>
    private static void OpenChallengeScreen()
    {
        // The power-up bar orders its power-ups by their unlocks, the coin ceremony fills the gold chest: data that the boot loads.
        UnlockEconomyMetadata.Load();
        GoldChestEconomyMetadata.Load();
        // A path that two tables hold is served from the first, as the start serves it.
        Action<Component> inspect = in_c => { MapScene.Inspect(in_c); MysteryBoxBoard.Inspect(in_c); MapScreens.Inspect(in_c); SocialChallengeScene.Inspect(in_c); };
        SceneTree.ProvidePrefabs(new[] { BootScene.k_prefabs, LevelScene.k_prefabs, MapScene.k_prefabs, MysteryBoxBoard.k_prefabs, SocialChallengeScene.k_prefabs }.SelectMany(d => d)
                                 .GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.First().Value), inspect);
        foreach (Type type in new[] { typeof(SceneLoadSystem), typeof(TransitionSystem), typeof(TaggedResourceLoadSystem), typeof(BlurSystem), typeof(AdsSystem), typeof(DebugUIToggleSystem), typeof(MessageBoxSystem), typeof(MapDataSystem), typeof(DiffInventory), typeof(GoldChestCeremonySystem) })
        {
            Create(type.Name, type);
        }
        AppSingleton<LocalisationSystem>.GetInstance().LoadLocalisedText();
        AppSingleton<GoldChestCeremonySystem>.GetInstance().Pull(() => { });
        EngineLoop.SceneBuilder = in_name =>
        {
            if (in_name == "UISocialChallenge")
            {
                foreach (string system in SocialChallengeScene.k_systems)
                {
                    Create(system, typeof(SocialChallengeSystem).Assembly.GetType(system));
                }
                SceneTree.Build(SocialChallengeScene.k_objects, null, inspect);
            }
        };
        SceneManager.LoadSceneNow("UISocialChallenge");
        EngineLoop.RunFrames(100, 0.1f);
    }

    [Fact]
    public void BackWithTheRewardsWaitingTheBoxBoardsThreeKeysOpenItsBoxesAwardTheirPrizesAndCompleteTheChallenge()
    {
        SocialChallengeSystem challenge = StartSession(false);
        challenge.CreateNewChallenge();
        Play(challenge, 1100);
        Assert.True(challenge.AreRewardsWaiting());
        InventoryStorage storage = AppSingleton<PlayerInventory>.GetInstance().GetStorage();
        storage.AddItem(InventoryItemType.SOCIAL_CURRENCY, 1);
        OpenChallengeScreen();

        // The screen passes to the board, which gives three keys; each tap on a bouncing box spends one and opens it.
        MysteryBoxController[] boxes = UnityEngine.Object.FindObjectsOfType<MysteryBoxController>();
        Assert.Equal(3, boxes.Length);
        Assert.Equal(3, storage.GetAmount(InventoryItemType.KEYS));
        Dictionary<InventoryItemType, int> expected = boxes.GroupBy(b => b.GetItemType()).ToDictionary(g => g.Key, g => storage.GetAmount(g.Key) + g.Sum(b => b.GetPrize().m_amount));
        foreach (MysteryBoxController box in boxes)
        {
            Assert.True(EngineLoop.RunUntil(() => box.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Play") && box.GetComponent<Animator>().speed > 0, 200, 0.1f));
            foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
            {
                Input.SetTouches(new Touch { fingerId = 0, phase = phase, position = Camera.main.WorldToScreenPoint(box.transform.position) });
                EngineLoop.Tick(0.1f);
            }
            Input.SetTouches();
            Assert.True(box.IsOpen());
            EngineLoop.RunFrames(40, 0.1f);
        }
        Assert.Equal(0, storage.GetAmount(InventoryItemType.KEYS));

        // The last prize awarded, the board leaves: the rewards collected complete the one-level challenge, whose panel shows the win.
        UIChallengeOutcomePanelController outcome = GameObject.Find("ChallengeOutcomePanel").GetComponent<UIChallengeOutcomePanelController>();
        Assert.True(EngineLoop.RunUntil(outcome.IsShowing, 200, 0.1f));
        Assert.True(challenge.IsChallengeComplete());
        Assert.All(expected, in_prize => Assert.Equal(in_prize.Value, storage.GetAmount(in_prize.Key)));
        Assert.Equal("Congratulations", outcome.transform.Find("TitleText").GetComponent<TMPro.TMP_Text>().text);
    }

    [Fact]
    public void ATeammatesGiftButtonOnTheChallengeScreenSendsThemAGiftAndGreys()
    {
        SocialChallengeSystem challenge = StartSession(false);
        challenge.CreateNewChallenge();
        AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem(InventoryItemType.SOCIAL_CURRENCY, 1);
        GiftingEconomyMetadata.Load();
        Create("GiftingSystem", typeof(GiftingSystem));
        OpenChallengeScreen();

        // The first marker is the local player's; the teammates' gift buttons are shown and may be pressed.
        UnityEngine.UI.Button gift = GameObject.Find("SocialPlayerCanvases").GetComponentsInChildren<UISocialPlayerMarkerController>().Skip(1)
            .Select(m => m.transform.Find("GiftButton").GetComponent<UnityEngine.UI.Button>()).First(b => b.gameObject.activeInHierarchy);
        Assert.True(gift.interactable);
        gift.onClick.Invoke();

        string teammate = Assert.Single(challenge.GetParticipantsList(), challenge.HasGiftBeenSent);
        Assert.NotEqual(Me(), teammate);
        Assert.False(gift.interactable);
        string mailbox = File.ReadAllText(Path.Combine(m_dataDir, "Rcs", "mailbox.json"));
        Assert.Contains(teammate, mailbox);
        Assert.Contains("GIFTING", mailbox);
    }

    [Fact]
    public void TheChallengeScreenShowsTheTutorialChallengeWhosePlayButtonStartsItsFirstLevel()
    {
        SocialChallengeSystem challenge = StartSession(false);
        challenge.CreateNewChallenge();
        AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem(InventoryItemType.SOCIAL_CURRENCY, 1);
        OpenChallengeScreen();
        Assert.True(AppSingleton<TutorialSystem>.GetInstance().HasTutorialCompleted("SocialChallengeTutorialOnShown1"));
        Assert.Equal("1", GameObject.Find("SocialChallengeCountText").GetComponent<TMPro.TMP_Text>().text);
        // The first marker is the local player's: shown with its name, but a player can't gift themselves.
        UISocialPlayerMarkerController mine = GameObject.Find("SocialPlayerCanvases").GetComponentsInChildren<UISocialPlayerMarkerController>().First();
        Assert.True(mine.transform.Find("AvatarBacking").gameObject.activeSelf);
        Assert.False(mine.transform.Find("GiftButton").gameObject.activeSelf);
        Assert.Matches(@"^(2d 00:00:00|1d 23:5\d:\d\d)$", GameObject.Find("TimeRemainingText").GetComponent<TMPro.TMP_Text>().text);

        GameObject.Find("PlayButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "SC_Tutorial_Level1", 200, 0.1f);
        Assert.Equal("SC_Tutorial_Level1", SceneManager.GetActiveScene().name);
        Assert.True(challenge.IsPlayingChallenge());
        Assert.Equal(1, LevelConfigUtil.Load("SC_Tutorial_Level1").GetNumberRooms());
    }

    [Fact]
    public void ATeamThatReachesTheTargetExactlyWaitsAndOnePointPastItHasItsRewardsWaiting()
    {
        SocialChallengeSystem challenge = StartSession();
        challenge.CreateNewChallenge();
        Play(challenge, 4000 - challenge.GetTeamScoreWithoutLocalPlayer(0));
        Assert.Equal(4000, challenge.GetCurrentAccumulativeScore());
        Assert.False(challenge.AreRewardsWaiting());
        Play(challenge, 4001 - challenge.GetTeamScoreWithoutLocalPlayer(0));
        Assert.True(challenge.AreRewardsWaiting());
    }

    [Fact]
    public void AnOverdueChallengeEndsAfterItsGracePeriodAndTellsTheTeam()
    {
        SocialChallengeSystem challenge = StartSession();
        List<string> events = new List<string>();
        AppSingleton<GameEventSystem>.GetInstance().OnEvent += events.Add;
        AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem(InventoryItemType.SOCIAL_CURRENCY, 1);

        // Ten minutes over time, with a friend still in the level: the grace period holds.
        challenge.OnPullSuccess(Saved(-10, SocialChallengeSystem.ChallengeState.WAITING_FOR_TEAM));
        EngineLoop.RunFrames(3, 0.02f);
        Assert.Equal(SocialChallengeSystem.ChallengeState.GRACE_PERIOD, challenge.GetChallengeState());
        Assert.True(challenge.IsChallengeActive());

        // Past the 30 minutes of grace the challenge ends, spends the social currency and tells the friend.
        challenge.OnPullSuccess(Saved(-31, SocialChallengeSystem.ChallengeState.GRACE_PERIOD));
        EngineLoop.RunFrames(2, 0.02f);
        Assert.Equal(SocialChallengeSystem.ChallengeState.INACTIVE, challenge.GetChallengeState());
        Assert.False(challenge.IsChallengeActive());
        Assert.Contains("ChallengeEnded", events);
        Assert.Equal(0, AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.SOCIAL_CURRENCY));
        EngineLoop.RunFrames(100, 0.02f);
        string mailbox = File.ReadAllText(Path.Combine(m_dataDir, "Rcs", "mailbox.json"));
        Assert.Contains("friend", mailbox);
        Assert.Contains("CHALLENGE_ENDED", mailbox);
    }

    /// <summary>A pulled challenge of one level that ended in_minutes ago (negative), the local owner and a friend in the level.</summary>
    private static string Saved(int in_minutes, SocialChallengeSystem.ChallengeState in_state)
    {
        SocialChallengeSaveData saved = new SocialChallengeSaveData();
        saved.PublicData.m_challengeId = "SC_Tutorial";
        saved.PublicData.m_levelsList.Add("SC_Tutorial_Level1");
        saved.PublicData.m_scoreTargets = new[] { 1000 };
        saved.PublicData.m_state = in_state;
        saved.PublicData.m_levelEndTime = DateTime.UtcNow.AddMinutes(in_minutes);
        saved.PublicData.AddNewTeamMember(new SocialChallengeParticipant(Me(), "Me", 1, 1, true));
        saved.PublicData.AddNewTeamMember(new SocialChallengeParticipant("friend", "Friend", 1) { IsInLevel = true });
        return JsonUtils.SerialiseDataToJson(saved, false);
    }
}
