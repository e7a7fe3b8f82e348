/*
 * Tests mystery-box prize drawing and the box board that the win sequence requests. The
 * constructor loads the economy tables, builds the online systems, level list and player storage,
 * then pulls the private saves, so every test starts from a pulled inventory. The first test draws
 * prizes from a Level_1 generator before and after giving the player an item. The second test
 * loads the Level_1 scene and builds the board under a camera and marker. It then drives taps
 * through the engine loop and checks which box opens, that the key is spent and that the coins are
 * awarded.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MysteryBoxTests : MetaTest
{
    public MysteryBoxTests()
    {
        // The economy tables are loaded before any of the systems that read them are created.
        InventoryEconomyMetadata.Load();
        LevelEconomyMetadata.Load();
        MysteryBoxEconomyMetadata.Load();
        CreateOnlineSystems();
        Create("GameEventSystem", typeof(GameEventSystem));
        Create("LevelsListSystem", typeof(LevelsListSystem));
        Create("Storage", typeof(PlayerInventory), typeof(LevelProgressSystem));
        // Pulls the private saves into the storage objects just created; the callback is empty, so
        // nothing here waits on it.
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
    }

    /// <summary>
    /// Looks up Level_1 through LevelsListSystem and draws in_count prizes from one generator, so
    /// the draws are one generator's sequence, not one draw each from fresh generators.
    /// </summary>
    private static InventoryEconomyMetadata.Resource[] Draw(int in_count)
    {
        MysteryBoxEconomyMetadata.Generator generator = MysteryBoxEconomyMetadata.CreateGeneratorForLevel(
            AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName("Level_1"));
        // Range only counts the draws; its value i is unused.
        return Enumerable.Range(0, in_count).Select(i => generator.GenerateNextPrize()).ToArray();
    }

    [Fact]
    public void ABoxPrizeComesFromTheLevelsSetAndAPowerupOnlyOnceThePlayerHasSeenIt()
    {
        // Thirty draws from a freshly pulled inventory: each must be grind currency from 10 to 20,
        // and InRange includes both bounds.
        InventoryEconomyMetadata.Resource[] prizes = Draw(30);
        Assert.All(prizes, in_prize => Assert.Equal(InventoryItemType.GRIND_CURRENCY, in_prize.Type));
        Assert.All(prizes, in_prize => Assert.InRange(in_prize.Amount, 10, 20));

        // Once the player holds the aimline power-up, a new generator may offer it; Contains needs
        // at least one of the 30 draws to be that type.
        AppSingleton<PlayerInventory>.GetInstance().AddItem(InventoryItemType.POWERUP_AIMLINE);
        Assert.Contains(InventoryItemType.POWERUP_AIMLINE, Draw(30).Select(in_prize => in_prize.Type));
    }

    /// <summary>The board as the Level scene holds it (example/MysteryBoxBoard.cs), its marker on the main camera.</summary>
    [Fact]
    public void TheBoardThatTheWinRequestsOpensTheBoxTappedOnceItsBoxesBounceAndAwardsItsCoins()
    {
        UnityEngine.SceneManagement.SceneManager.LoadSceneNow("Level_1");
        UnlockEconomyMetadata.Load();
        GoldChestEconomyMetadata.Load();
        // One delegate lets both the level scene and the board adjust each component as SceneTree
        // builds it; it serves both the prefabs and the board objects.
        System.Action<Component> inspect = c => { LevelScene.Inspect(c); MysteryBoxBoard.Inspect(c); };
        // Merges the two prefab tables into one dictionary; ToDictionary throws if they share a
        // key.
        SceneTree.ProvidePrefabs(LevelScene.k_prefabs.Concat(MysteryBoxBoard.k_prefabs).ToDictionary(p => p.Key, p => p.Value), inspect);
        Create("Resources", typeof(SceneLoadSystem), typeof(TaggedResourceLoadSystem), typeof(LocalisationSystem), typeof(GoldChestCeremonySystem), typeof(DiffInventory));
        // Pulled again now that the Resources object's systems exist.
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
        AppSingleton<TaggedResourceLoadSystem>.GetInstance().DetermineTags("English");
        AppSingleton<LocalisationSystem>.GetInstance().LoadLocalisedText();
        Create("Level", typeof(InputSystem), typeof(PopupManager), typeof(CutsceneManager), typeof(WinSequenceController));
        Camera camera = Create("MainCamera", typeof(Camera)).GetComponent<Camera>();
        camera.tag = "MainCamera";
        // The marker is a child of the camera, placed 10 units along the camera's local z.
        SceneTree.Build(new[] { "BoxPositionMarker" }, camera.transform).transform.localPosition = new Vector3(0, 0, 10);
        SceneTree.Build(MysteryBoxBoard.k_objects, null, inspect);
        // Two frames of 0.1 s let the built objects start before the key is added.
        EngineLoop.RunFrames(2, 0.1f);
        InventoryStorage storage = AppSingleton<PlayerInventory>.GetInstance().GetStorage();
        // A single key: opening a box spends it, so the count below goes from 1 to 0.
        storage.AddItem(InventoryItemType.KEYS, 1);

        CutsceneManager.GetInstance().Request(CutsceneManager.Name.MYSTERY_BOX_SEQUENCE);
        EngineLoop.RunFrames(2, 0.1f);
        // The three boxes must hold three distinct prizes; the middle one, boxes[1], is the one
        // tapped, and it must hold grind currency.
        MysteryBoxController[] boxes = MysteryBoxSystem.GetInstance().GetComponentsInChildren<MysteryBoxController>();
        Assert.Equal(3, boxes.Select(b => b.GetPrize()).Distinct().Count());
        MysteryBoxController box = boxes[1];
        Assert.Equal(InventoryItemType.GRIND_CURRENCY, box.GetItemType());
        // True only while every box's Animator is in its Play state on layer 0 and running at a
        // speed above zero.
        System.Func<bool> bouncing = () => boxes.All(b => b.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Play") && b.GetComponent<Animator>().speed > 0);
        System.Action tap = () =>
        {
            // A tap is a Began touch, then an Ended touch, at the box's screen position, each held
            // for one 0.1 s tick; the touches are then cleared so later ticks see no finger.
            foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
            {
                Input.SetTouches(new Touch { fingerId = 0, phase = phase, position = camera.WorldToScreenPoint(box.transform.position) });
                EngineLoop.Tick(0.1f);
            }
            Input.SetTouches();
        };

        // While the board comes in, its boxes stand still and a tap opens none; once they bounce, the board takes the pick.
        Assert.False(bouncing());
        tap();
        Assert.False(box.IsOpen());
        Assert.Equal(1, storage.GetAmount(InventoryItemType.KEYS));
        // Allows up to 100 frames of 0.1 s for the boxes to start bouncing; RunUntil returns
        // whether the condition came true.
        Assert.True(EngineLoop.RunUntil(bouncing, 100, 0.1f));
        tap();

        Assert.True(box.IsOpen());
        Assert.False(boxes[0].IsOpen());
        Assert.Equal(0, storage.GetAmount(InventoryItemType.KEYS));
        // The grind currency in storage must come to equal the tapped box's prize amount within
        // 200 frames.
        Assert.True(EngineLoop.RunUntil(() => storage.GetAmount(InventoryItemType.GRIND_CURRENCY) == box.GetPrize().m_amount, 200));
    }
}
