/*
 * Tests the wheel-of-fortune data system, which picks one outcome per level from the outcomes
 * available to that level. The constructor loads level economy metadata, creates the online,
 * event, level-list, progress, difficulty and wheel systems, pulls online storage, and loads the
 * wheel's economy metadata last. Spin draws outcomes repeatedly for a named level. Tests cover
 * which levels spin, seen outcomes, forced outcomes, levels without wheel data, the map's wheel
 * rotation and a won prize dropping into a streamed level.
 */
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
        // For each draw the level is looked up again, its available outcomes are requested, and
        // one outcome is generated from them. The result has in_times entries and is empty when
        // in_times is 0.
        return Enumerable.Range(0, in_times).Select(i => wof.GenerateOutcomeForLevel(wof.GetAvailableOutcomes(Level(in_level)))).ToArray();
    }

    [Fact]
    public void TheWheelSpinsOnceOutcomesAreUnlockedAndLandsOnlyOnUnlockedWeightedOutcomes()
    {
        WoFDataSystem wof = AppSingleton<WoFDataSystem>.GetInstance();
        // Level_1 gets no spin and Level_2 does.
        Assert.False(wof.ShouldSpinOnLevel(Level("Level_1")));
        Assert.True(wof.ShouldSpinOnLevel(Level("Level_2")));

        // Level 2 at normal difficulty: TNT holds most weight but unlocks at level 5, so only the box is left.
        Assert.All(Spin("Level_2", 30), in_outcome => Assert.Equal(WoFOutcome.OutcomeType.RANDOM, in_outcome));

        // Completing a spin marks its outcome as seen. After a restart the wheel still spins, and
        // killing the level card clears the current outcome.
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
        // TNT, locked at Level_2, is marked seen, and at least one of 30 draws must then land on
        // it.
        Spin("Level_2", 1);
        AppSingleton<WoFDataSystem>.GetInstance().SetHasSeen(WoFOutcome.OutcomeType.TNT);
        Assert.Contains(WoFOutcome.OutcomeType.TNT, Spin("Level_2", 30));
    }

    [Fact]
    public void AForcedOutcomeWinsOnlyWhenTheWheelHoldsIt()
    {
        WoFDataSystem wof = AppSingleton<WoFDataSystem>.GetInstance();
        // Forcing WIND yields WIND. Forcing TNT, which Level_2's wheel does not hold, falls back
        // to RANDOM. ResetCommands clears a force, so a later spin is RANDOM again.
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
        // OrderBy on an enum sorts by underlying value, so the expected array lists the three
        // outcomes in that order, and Distinct requires that each of them appears in 60 draws.
        WoFOutcome.OutcomeType[] outcomes = Spin("Level_3", 60);
        Assert.Equal(new[] { WoFOutcome.OutcomeType.NONE, WoFOutcome.OutcomeType.WIND, WoFOutcome.OutcomeType.RANDOM },
            outcomes.Distinct().OrderBy(in_outcome => in_outcome).ToArray());
    }

    /// <summary>The level card's wheel as the Map holds it (example/MapScene.cs): its slots give each outcome of Level_2's wheel a place, so it lands on the box.</summary>
    [Fact]
    public void TheMapsWheelLandsLevel2OnTheBoxAndTurnsThatSlotToThePointer()
    {
        Create("Resources", typeof(SceneLoadSystem), typeof(TaggedResourceLoadSystem));
        AppSingleton<TaggedResourceLoadSystem>.GetInstance().DetermineTags("English");
        // The card's wheel, bird and wheel canvas, one level up under the object that holds the controller.
        string[] wheel = MapScene.k_objects.SkipWhile(l => l != "  WheelOfFortune Animator").TakeWhile(l => !l.StartsWith("   WoFRespinCostText")).Append("   WoFRespinCostText TextMeshProUGUI").ToArray();
        // Substring(1) removes one leading indent character from each line so the wheel nests
        // under the new root that holds the WoFController.
        SceneTree.Build(new[] { "LevelCardController WoFController" }.Concat(wheel.Select(l => l.Substring(1))).ToArray(), null, c => { MapScene.Inspect(c); MapScreens.Inspect(c); });
        EngineLoop.Tick(0.1f);
        Object.FindObjectOfType<WoFController>().Init(Level("Level_2"));
        Assert.Equal(WoFOutcome.OutcomeType.RANDOM, AppSingleton<WoFDataSystem>.GetInstance().GetCurrentOutcome().GetValue());
        Transform slots = GameObject.Find("OutcomeNodeMain").transform;
        // Finds the slot whose sprite key marks the random box. First throws if no slot has that
        // key.
        int chosen = Enumerable.Range(0, slots.childCount).First(i => slots.GetChild(i).GetComponentInChildren<UISpriteSetter>().m_spriteKey == "WheelIconRandom");
        // Each slot is 45° from the next, so slot 2, for example, expects a z rotation of 360 − 90
        // = 270°, within a precision of 3.
        Assert.Equal(360 - 45 * chosen, GameObject.Find("Wheel_Position").transform.localEulerAngles.z, 3);
    }

    /// <summary>A level with a wheel as the host streams it in (example/LevelScene.cs's room, example/WheelPrize.cs's drop spot): the box or the TNT that the wheel won drops at the first room's spot.</summary>
    [Theory]
    [InlineData("Level_2", WoFOutcome.OutcomeType.RANDOM)]
    [InlineData("PI_Level2", WoFOutcome.OutcomeType.TNT)]
    public void TheBoxOrTheTntThatTheWheelWonDropsAtTheSpotOfTheLevelsFirstRoom(string in_level, WoFOutcome.OutcomeType in_outcome)
    {
        UnityEngine.SceneManagement.SceneManager.LoadSceneNow(in_level);
        System.Action<Component> inspect = c => { LevelScene.Inspect(c); WheelPrize.Inspect(c); };
        SceneTree.ProvidePrefabs(LevelScene.k_prefabs.Concat(WheelPrize.k_prefabs).ToDictionary(p => p.Key, p => p.Value), inspect);
        // For each room the engine streams, the level's room template is built with {scene}
        // replaced by the room's name, and the wheel-prize objects for that name are built under
        // it.
        EngineLoop.SceneBuilder = in_name =>
        {
            GameObject room = SceneTree.Build(LevelScene.k_room.Select(l => l.Replace("{scene}", in_name)).ToArray(), null, inspect);
            SceneTree.Build(WheelPrize.k_rooms[in_name], room.transform, inspect);
        };
        Create("SceneLoadSystem", typeof(SceneLoadSystem));
        Create("SegmentContainer");
        Create("Level", typeof(TimeScaleSystem), typeof(RoomStreamingSystem), typeof(RoomSystemManager), typeof(LevelScoreSystem), typeof(ObjectiveSystem));
        EngineLoop.Tick(0.02f);
        // The number of segments initialised becomes the room count passed to StartStreaming.
        int rooms = RoomStreamingSystem.GetInstance().InitialiseSegments(Level(in_level)).Count;
        RoomSystemManager.GetInstance().InitialiseWithConfig(LevelConfigUtil.Load(in_level));
        RoomStreamingSystem.GetInstance().StartStreaming(rooms, 1);
        // Up to 20 frames are allowed for the first room to become active.
        Assert.True(EngineLoop.RunUntil(() => RoomSystemManager.GetInstance().IsActiveRoom(0), 20));

        WoFDataSystem wof = AppSingleton<WoFDataSystem>.GetInstance();
        bool landed = false;
        // The handler sets the flag when the outcome's application completes. At 1/30 s per frame,
        // 300 frames allow 10 s.
        wof.OnApplyComplete += () => landed = true;
        wof.SetCurrentOutcome(in_outcome);
        wof.ApplyGeneratedOutcome(true);
        Assert.True(EngineLoop.RunUntil(() => landed, 300, 1f / 30));
        // Single picks the drop spot whose parent is named, for example,
        // "Level_2_Room1_Container". Its first child must be the dropped prize, named after the
        // outcome and sitting at the spot's origin.
        Transform box = Object.FindObjectsOfType<LuckyDropLocation>().Single(in_spot => in_spot.transform.parent.name == in_level + "_Room1_Container").transform.GetChild(0);
        Assert.Equal("Dropped_" + in_outcome, box.name);
        Assert.Equal(Vector3.zero, box.localPosition);
    }
}
