/*
 * Tests objective counting in a room built by LevelPlayTest, with the level HUD from k_hud and
 * target blocks from k_target. The constructor builds the localisation and resource systems and
 * the HUD, then logs ObjectiveSystem's room and level completion events into m_events. Inspect
 * adds an icon pool to each room, points sprites at an atlas and sets each destroy notifier to the
 * NORMAL kind. StartRoom places the targets, loads the level's first room into ObjectiveSystem and
 * starts room 1. The tests then hit targets and tick the loop so the HUD icons can land.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// A room's objective: targets that report their destruction, ObjectiveSystem counting them for the room and the
/// level, and the level HUD's objective counter that an icon flies into for each.
/// </summary>
public class ObjectiveTests : LevelPlayTest
{
    /// <summary>
    /// Each line gives an object's name followed by its components; the leading spaces set its
    /// depth under the lines above.
    /// </summary>
    private static readonly string[] k_hud =
    {
        "LevelHUD UILevelHUDController", " LevelHUDCanvas RectTransform Canvas", "  PremiumHUDBar RectTransform", "  ScoreHUD RectTransform",
        "  ObjHUDRoot RectTransform ObjectiveHUDController", "   ObjImage RectTransform Image UISpriteSetter GleamAnimator", "   Flash RectTransform Image",
        "   Count RectTransform TextMeshProUGUI",
    };
    /// <summary>
    /// The first word is the block's name and the rest are its components; the tutorial test swaps
    /// Wood for WoodBlock.
    /// </summary>
    private const string k_target = "Wood BoxCollider HealthStorage HealthController CollisionHealthAffector ObjectDisplayName DestroyObjectiveProgressEvent";

    static ObjectiveTests()
    {
        // TryAdd leaves an existing entry in place, because the static table may already hold this
        // key.
        k_prefabs.TryAdd("Pools/HUDIcon", new[] { "HUDIcon RectTransform Image PooledGameObject" });
    }

    private readonly ObjectiveSystem m_objectives;
    private readonly List<string> m_events = new List<string>();

    public ObjectiveTests()
    {
        Build(new[] { "LocalisationSystem LocalisationSystem", "TaggedResourceLoadSystem TaggedResourceLoadSystem" });
        Build(k_hud);
        // One tick lets the built objects start before ObjectiveSystem's instance is read.
        EngineLoop.Tick(0.02f);
        m_objectives = ObjectiveSystem.GetInstance();
        // Events are logged as strings so the tests can compare the order of room and level
        // completion.
        m_objectives.OnRoomComplete += r => m_events.Add("room " + r);
        m_objectives.OnObjectiveComplete += () => m_events.Add("level");
    }

    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        switch (in_component)
        {
            case RoomPoolsManager room:
                // Copies the room's existing initialisers and appends the HUD icon pool of four,
                // so the flying icons have pooled objects to use.
                List<PoolsManagerComponent.PoolInitialiser> pools = new List<PoolsManagerComponent.PoolInitialiser>(room.m_poolsManagerComponent.m_poolInitialisers);
                pools.Add(new PoolsManagerComponent.PoolInitialiser { m_name = "ObjectiveHUDIcons", m_size = 4, m_population = new[] { Prefab("Pools/HUDIcon") } });
                room.m_poolsManagerComponent.m_poolInitialisers = pools.ToArray();
                break;
            case UISpriteSetter sprite:
                sprite.m_atlasFilePath = "TransitionUIBirdIsland/TransitionUIBirdIsland";
                break;
            case DestroyObjectiveProgressEvent notifier:
                // The third test changes one block to RAMPAGE after it is built, to show that this
                // kind is not counted.
                notifier.m_objectiveNotificationType = ObjectiveProgressNotifier.ObjectiveAffectType.NORMAL;
                break;
        }
    }

    private string Counter()
    {
        // Reads the HUD counter, such as "1/2"; Find returns null if no active object is named
        // Count, and the call then throws.
        return GameObject.Find("Count").GetComponent<TMPro.TMP_Text>().text;
    }

    private GameObject[] StartRoom(params int[] in_health)
    {
        GameObject[] targets = new GameObject[in_health.Length];
        // Places the targets 3 units apart on x at z 6, each with the given health; StartRoom(3,
        // 1) gives one target needing three damage and one needing one.
        for (int i = 0; i < in_health.Length; i++) targets[i] = Block(k_target, new Vector3(3 * i, 0.5f, 6), in_health[i]);
        EngineLoop.Tick(0.02f);
        m_objectives.InitLevelLoad(new List<string> { k_level + "_Room1" });
        m_objectives.StartRoomObjective(1);
        m_objectives.RefreshObjectiveObjects();
        return targets;
    }

    [Fact]
    public void DestroyingTheRoomsTargetsFliesEachIntoTheHUDCounterAndCompletesTheRoomAndTheLevel()
    {
        GameObject[] targets = StartRoom(1, 1);
        // With two targets of health 1, the counter starts at 0/2 and progress rises by 0.5 for
        // each target.
        Assert.Equal("0/2", Counter());

        Hit(targets[0], 1);
        Assert.Equal(0.5f, m_objectives.GetObjectiveProgress());
        // Progress is already 0.5 right after the hit, but the icon is still flying, so the
        // ceremonies are not complete; the counter changes only once the icon lands within the 40
        // frames of 0.02 s.
        Assert.False(UILevelHUDController.GetInstance().AreAllCollectionCeremoniesComplete());
        EngineLoop.RunFrames(40, 0.02f);
        Assert.Equal("1/2", Counter());
        Assert.Empty(m_events);

        Hit(targets[1], 1);
        EngineLoop.RunFrames(40, 0.02f);
        Assert.Equal("2/2", Counter());
        Assert.True(UILevelHUDController.GetInstance().AreAllCollectionCeremoniesComplete());
        // Room completion is raised before level completion.
        Assert.Equal(new[] { "room 1", "level" }, m_events);
        Assert.True(m_objectives.IsObjectiveComplete());
    }

    [Fact]
    public void TheSecondTargetsIconStillFliesAfterTheFirstHasLandedSoTheRoomWaitsForIt()
    {
        GameObject[] targets = StartRoom(1, 1);
        Hit(targets[0], 1);
        EngineLoop.RunFrames(40, 0.02f);
        Assert.True(UILevelHUDController.GetInstance().AreAllCollectionCeremoniesComplete());

        // The first icon has landed, so the second hit starts a new flight; the counter stays at
        // 1/2 and the ceremonies are incomplete until it lands.
        Hit(targets[1], 1);
        Assert.False(UILevelHUDController.GetInstance().AreAllCollectionCeremoniesComplete());
        Assert.Equal("1/2", Counter());
    }

    [Fact]
    public void OnlyDestructionByANotifierOfTheRoomsKindCountsAndNothingCountsOnceTheRoomIsDone()
    {
        // Built before StartRoom so that it exists when the objects are refreshed, then switched
        // to RAMPAGE, which the room does not count.
        GameObject wrongKind = Block(k_target, new Vector3(-3, 0.5f, 6), 1);
        wrongKind.GetComponent<DestroyObjectiveProgressEvent>().m_objectiveNotificationType = ObjectiveProgressNotifier.ObjectiveAffectType.RAMPAGE;
        GameObject[] targets = StartRoom(3, 1);

        Hit(wrongKind, 1);
        // Neither hit counts: the wrong kind is ignored, and 1 damage leaves targets[0], with 3
        // health, standing.
        Hit(targets[0], 1);
        Assert.Equal(0f, m_objectives.GetCompletedRoomTargets());

        // Two more damage destroys targets[0], and targets[1] brings the room to 2 of 2.
        Hit(targets[0], 2);
        Hit(targets[1], 1);
        Assert.Equal(new[] { "room 1", "level" }, m_events);
        // Forcing an already completed room complete changes neither the count nor the events.
        m_objectives.DebugCompleteCurrentRoom();
        Assert.Equal(2f, m_objectives.GetCompletedRoomTargets());
        Assert.Equal(new[] { "room 1", "level" }, m_events);
    }

    /// <summary>The first level's last tutorial, begun with room 3, ends with the room's block (named as the host's rooms hold it) destroyed, not on its first bird.</summary>
    [Fact]
    public void TheRoom3TutorialCompletesWhenTheRoomsTargetIsDestroyed()
    {
        Build(new[] { "OnlineStorageSystem OnlineStorageSystem TutorialSystem" });
        TutorialSystem tutorials = TutorialSystem.GetInstance();
        // Pulls the tutorial state through the online storage built on the same object, with an
        // empty callback.
        tutorials.Pull(() => { });
        GameObject block = Block(k_target.Replace("Wood ", "WoodBlock "), new Vector3(0, 0.5f, 6), 1);
        EngineLoop.Tick(0.02f);
        // Room 3 of Level_1 beginning, followed by bird selection becoming ready, starts the final
        // part of the initial tutorial.
        GameEventSystem.GetInstance().TriggerEvent("RoomGameplayBegins_Level_1_Room3");
        GameEventSystem.GetInstance().TriggerEvent("BirdSelectReady");
        Assert.True(tutorials.IsTutorialRunning(TutorialSystem.k_initialTutorialFinalPart));

        Hit(block, 1);
        Assert.True(tutorials.HasTutorialCompleted(TutorialSystem.k_initialTutorialFinalPart));
    }

    [Fact]
    public void TheLevelTargetCountsOnlyTheRoomsFromTheStartRoomAndARoomLeftWithMoreToDoDoesNotWin()
    {
        List<string> rooms = new List<string> { k_level + "_Room1", k_level + "_Room2" };
        // Counting from start room 2 leaves only Room2's single target; counting from the start
        // gives 3, so Room1 holds 2.
        m_objectives.InitLevelLoad(rooms, 2);
        Assert.Equal(1f, m_objectives.GetRemainingObjectiveTargets());

        m_objectives.InitLevelLoad(rooms);
        Assert.Equal(3f, m_objectives.GetRemainingObjectiveTargets());
        m_objectives.StartRoomObjective(1);
        Assert.Equal(2, m_objectives.GetRemainingRooms());
        // Completing room 1 raises only the room event; Room2 remains, so the objective is not
        // complete and the next objective is DESTROY.
        m_objectives.DebugCompleteCurrentRoom();
        Assert.Equal(new[] { "room 1" }, m_events);
        Assert.False(m_objectives.IsObjectiveComplete());
        Assert.True(m_objectives.GetNextObjective().HasValue());
        Assert.Equal(ObjectiveUtils.ObjectiveTypes.DESTROY, m_objectives.GetNextObjective().GetValue().ObjectiveType);
    }
}
