using UnityEngine;
using Xunit;

/// <summary>The Sticky power-up: the shot bird clings to the stickable block it hits, whose health waits until it lets go.</summary>
public class StickyPowerUpTests : PowerUpHudTest
{
    private const string k_stickyWood = "Wood BoxCollider HealthStorage HealthController CollisionHealthAffector Stickable";

    static StickyPowerUpTests()
    {
        k_prefabs.TryAdd("PowerUps/StickyPowerUp", new[] { "StickyPowerUp SphereCollider StickyPowerUp" });
    }

    private readonly GameObject m_bird;

    public StickyPowerUpTests()
    {
        m_bird = LoadBird("Red", "", " Bird_mesh MeshRenderer");
    }

    private StickyPowerUp Sticky()
    {
        return (StickyPowerUp)PowerUpSystem.GetInstance().GetActivePowerUp().GetValue();
    }

    /// <summary>The player's drag from the screen centre, released.</summary>
    private static void Drag(float in_x, float in_y)
    {
        Input.SetTouches(Touch(TouchPhase.Began, 960, 540));
        EngineLoop.Tick(0.02f);
        Input.SetTouches(Touch(TouchPhase.Moved, 960 + in_x, 540 + in_y));
        EngineLoop.RunFrames(5, 0.02f);
        Input.SetTouches(Touch(TouchPhase.Ended, 960 + in_x, 540 + in_y));
        EngineLoop.Tick(0.02f);
        Input.SetTouches();
    }

    [Fact]
    public void AStickyBirdShotAtABlockSticksToItScoresAndTheBlocksDamageWaitsUntilItLeaves()
    {
        GameObject block = Block(k_stickyWood, new Vector3(0, 0.5f, 6));
        block.GetComponent<BoxCollider>().size = new Vector3(2, 3, 2);
        EngineLoop.Tick(0.02f);
        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_STICKY);
        Shoot(m_bird);
        EngineLoop.RunUntil(() => m_bird.GetComponent<BirdController>().IsInStuckState(), 200);

        Assert.True(m_bird.GetComponent<BirdController>().IsInStuckState());
        Assert.Same(block, Sticky().GetObjectStuckTo());
        Assert.Equal(100, LevelScoreSystem.GetInstance().Score);
        // The bird's own impact waits while it clings.
        EngineLoop.RunFrames(10, 0.02f);
        Assert.Equal(3, block.GetComponent<HealthStorage>().GetHealth());

        // Launched off again, away from the block, with its only stick, the power-up is spent and the block takes the waiting hit.
        Drag(0, 200);
        EngineLoop.RunFrames(3, 0.02f);
        Assert.False(PowerUpSystem.GetInstance().IsPowerUpActive());
        Assert.Equal(1, block.GetComponent<HealthStorage>().GetHealth());
    }

    [Fact]
    public void APackFromThePurchasePanelCostsItsPriceAndGrantsItsSize()
    {
        InventoryEconomyMetadata.Load();
        Build(new[] { "OnlineStorageSystem OnlineStorageSystem", "LocalisationSystem LocalisationSystem" });
        AppSingleton<LocalisationSystem>.GetInstance().LoadLocalisedText();
        AppSingleton<LocalUserSystem>.GetInstance().LoginAuto(() => { }, null, null);
        EngineLoop.RunFrames(10, 0.02f);
        InventoryStorage storage = AppSingleton<PlayerInventory>.GetInstance().GetStorage();
        storage.AddItem(InventoryItemType.PREMIUM_CURRENCY, 10);
        // As the bar's selection controller opens the panel for a power-up the player has none of.
        InventoryItemType sticky = InventoryItemType.POWERUP_STICKY;
        UIPowerupPurchasePanelController.GetInstance().Init(sticky, InventoryEconomyMetadata.GetPackSize(sticky), InventoryEconomyMetadata.GetPackCost(sticky), r => false, r => { });
        Assert.Equal("x 3", UIPowerupPurchasePanelController.GetInstance().transform.Find("MainPanel/PackSizeLabel").GetComponent<TMPro.TMP_Text>().text);

        UIPowerupPurchasePanelController.GetInstance().OnGetPressed();
        Assert.Equal(3, storage.GetAmount(sticky));
        Assert.Equal(6, storage.GetAmount(InventoryItemType.PREMIUM_CURRENCY));
    }

    [Fact]
    public void TheLaunchSpendsTheAppliedPowerUpAndTheHudListShowsTheNewCount()
    {
        StagingInventory.GetInstance().GetStorage().AddItem(InventoryItemType.POWERUP_STICKY, 2);
        UIPowerupSelectionController.GetInstance().RefreshList();
        Assert.Equal(2, HudCount(InventoryItemType.POWERUP_STICKY));

        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_STICKY);
        Shoot(m_bird);
        Assert.Equal(1, StagingInventory.GetInstance().GetStorage().GetAmount(InventoryItemType.POWERUP_STICKY));
        Assert.Equal(1, HudCount(InventoryItemType.POWERUP_STICKY));
    }
}
