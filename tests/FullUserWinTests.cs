/*
 * The constructor runs before each test. It loads the economy metadata, creates the online
 * systems, signs in automatically as a full user and pulls private storage. The test then loads
 * Level_1 with the Level-scene and mystery-box tables, streams the first room, and builds the
 * camera and the UI roots with their children. It pushes the score to rank 1, requests the win
 * cutscene, presses through the leaderboard and bird XP panels, and waits until the board gives
 * three distinct prizes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A full user's win in Level_1 as the Level scene holds it (example/LevelScene.cs, example/MysteryBoxBoard.cs): the win sequence, its gift, the board.</summary>
public class FullUserWinTests : MetaTest
{
    public FullUserWinTests()
    {
        // All the economy tables are loaded before any system is created.
        foreach (System.Action load in new System.Action[] { GeneralEconomyMetadata.Load, InventoryEconomyMetadata.Load, LevelEconomyMetadata.Load, MysteryBoxEconomyMetadata.Load,
                                                             UnlockEconomyMetadata.Load, GoldChestEconomyMetadata.Load, SocialXPEconomyMetadata.Load, BirdXPEconomyMetadata.Load })
        {
            load();
        }
        CreateOnlineSystems();
        // A player who connected in an earlier session signs in as a full user.
        PlayerPrefs.SetInt("LastSessionFullUser", 1);
        AppSingleton<LocalUserSystem>.GetInstance().LoginAuto(() => { }, null, null);
        Create("GameEventSystem", typeof(GameEventSystem));
        Create("LevelsListSystem", typeof(LevelsListSystem));
        // All the storage components sit on one object, created after login and before the private
        // pull.
        Create("Storage", typeof(PlayerInventory), typeof(LevelProgressSystem), typeof(PlayerXP), typeof(BirdXPSystem), typeof(DigimarcStateSystem), typeof(MiscellaneousStorage));
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
    }

    [Fact]
    public void TheLastBirdHoldsOutItsGiftAndTheSequenceGoesOnToTheBoard()
    {
        UnityEngine.SceneManagement.SceneManager.LoadSceneNow("Level_1");
        // The same inspector is used for the prefabs, the rooms and the objects, so every built
        // component gets both hosts' settings.
        System.Action<Component> inspect = c => { LevelScene.Inspect(c); MysteryBoxBoard.Inspect(c); };
        // ToDictionary throws on a duplicate key, so the two prefab tables must not share a path.
        SceneTree.ProvidePrefabs(LevelScene.k_prefabs.Concat(MysteryBoxBoard.k_prefabs).ToDictionary(p => p.Key, p => p.Value), inspect);
        Create("Resources", typeof(SceneLoadSystem), typeof(TaggedResourceLoadSystem), typeof(LocalisationSystem), typeof(GoldChestCeremonySystem), typeof(DiffInventory));
        AppSingleton<TaggedResourceLoadSystem>.GetInstance().DetermineTags("English");
        AppSingleton<LocalisationSystem>.GetInstance().LoadLocalisedText();
        Create("Level", typeof(InputSystem), typeof(PopupManager), typeof(CutsceneManager), typeof(FingerSystem), typeof(StagingInventory), typeof(LevelScoreSystem), typeof(LauncherSystem));
        // The level's first room, streamed in as the host builds a room scene.
        EngineLoop.SceneBuilder = in_name => SceneTree.Build(LevelScene.k_room.Select(l => l.Replace("{scene}", in_name)).ToArray(), null, inspect);
        Create("SegmentContainer");
        Create("Rooms", typeof(TimeScaleSystem), typeof(RoomStreamingSystem), typeof(RoomSystemManager));
        // One tick lets the created systems start before they are initialised.
        EngineLoop.Tick(0.02f);
        int rooms = RoomStreamingSystem.GetInstance().InitialiseSegments(AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName("Level_1")).Count;
        RoomSystemManager.GetInstance().InitialiseWithConfig(LevelConfigUtil.Load("Level_1"));
        RoomStreamingSystem.GetInstance().StartStreaming(rooms, 1);
        // RunUntil returns false if the first room never becomes active within its limit, and the
        // assert then fails.
        Assert.True(EngineLoop.RunUntil(() => RoomSystemManager.GetInstance().IsActiveRoom(0), 20));
        Camera camera = Create("MainCamera", typeof(Camera)).GetComponent<Camera>();
        // Camera.main in Unity looks up the camera by this tag.
        camera.tag = "MainCamera";
        // The marker is a child of the camera, 10 units in front of it.
        SceneTree.Build(new[] { "BoxPositionMarker" }, camera.transform).transform.localPosition = new Vector3(0, 0, 10);
        foreach (string root in new[] { "TurnsIndicatorRoot", "FingerCanvas", "WinSequenceController", "BirdXpCanvas" })
        {
            // For the root "FingerCanvas", SkipWhile drops lines until one equals "FingerCanvas"
            // or starts with "FingerCanvas ". TakeWhile keeps that line (index 0) and the
            // space-led lines after it, stopping at the next unindented line, so each root is
            // built with only its own children.
            SceneTree.Build(LevelScene.k_objects.SkipWhile(l => !l.StartsWith(root + " ") && l != root).TakeWhile((l, i) => i == 0 || l.StartsWith(" ")).ToArray(), null, inspect);
        }
        SceneTree.Build(MysteryBoxBoard.k_objects, null, inspect);
        GameObject bird = Object.Instantiate(Resources.Load<GameObject>("Birds/Red"));
        LauncherSystem.GetInstance().LoadLaunchable(bird);
        EngineLoop.RunFrames(5, 0.05f);

        // The level's score reaches its first rank.
        LevelScoreSystem.GeneralScoreData rage = LevelScoreSystem.GetInstance().GetGeneralScoreData("RageScores");
        while (LevelScoreSystem.GetInstance().GetCurrentRank() < 1) LevelScoreSystem.GetInstance().AddScore(rage.General, Vector3.zero, false);

        CutsceneManager.GetInstance().Request(CutsceneManager.Name.WIN_SEQUENCE);
        Transform next = GameObject.Find("LeaderboardCanvas").transform.Find("NextButton");
        // Waits in 0.05 s steps until the NextButton's x scale reaches full size.
        Assert.True(EngineLoop.RunUntil(() => next.localScale.x >= 1f, 300, 0.05f));
        Assert.NotNull(GameObject.Find("Gift(Clone)"));
        // The two Next buttons pressed once shown, each calling the handler that the host wires to it (LevelScene.k_buttons), then the board deals its three boxes their prizes.
        WinSequenceController.GetInstance().OnNextPressed();
        UIBirdXpPanelController xp = Object.FindObjectOfType<UIBirdXpPanelController>();
        UnityEngine.UI.Button xpNext = xp.transform.Find("NextButton").GetComponent<UnityEngine.UI.Button>();
        // The press is made only once the button is active in the hierarchy, interactable and
        // fully scaled.
        Assert.True(EngineLoop.RunUntil(() => xpNext.gameObject.activeInHierarchy && xpNext.interactable && xpNext.transform.localScale.x >= 1f, 300, 0.05f));
        xp.OnClickNext();
        // A distinct count of 3 means at least three boxes hold pairwise different prizes.
        Assert.True(EngineLoop.RunUntil(() => MysteryBoxSystem.GetInstance().GetComponentsInChildren<MysteryBoxController>().Select(b => b.GetPrize()).Distinct().Count() == 3, 600, 0.05f));
    }
}
