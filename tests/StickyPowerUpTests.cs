/*
 * Checks two sides of the Sticky power-up: buying a pack from the purchase panel, and spending an
 * applied one when the bird is launched. The static constructor registers the prefab once for the
 * class, and the instance constructor loads the bird before each test.
 */
using UnityEngine;
using Xunit;

/// <summary>The Sticky power-up's pack and spending (its shot at the room's stickable block: RoomPowersTests).</summary>
public class StickyPowerUpTests : PowerUpHudTest
{
    static StickyPowerUpTests()
    {
        // TryAdd keeps any entry already stored under this key by another test class instead of
        // failing on the duplicate.
        k_prefabs.TryAdd("PowerUps/StickyPowerUp", LevelPowers.k_prefabs["PowerUps/StickyPowerUp"]);
    }

    private readonly GameObject m_bird;

    public StickyPowerUpTests()
    {
        m_bird = LoadBird("Red", "", " Bird_mesh MeshRenderer");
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
        // With 10 premium currency in hand, the asserts below pin the pack's numbers: a size of 3
        // and a cost of 4, leaving 6.
        storage.AddItem(InventoryItemType.PREMIUM_CURRENCY, 10);
        // As the bar's selection controller opens the panel for a power-up the player has none of.
        InventoryItemType sticky = InventoryItemType.POWERUP_STICKY;
        // The pack's size and cost come from the economy data loaded above; the two lambdas are
        // callbacks the test does not check.
        UIPowerupPurchasePanelController.GetInstance().Init(sticky, InventoryEconomyMetadata.GetPackSize(sticky), InventoryEconomyMetadata.GetPackCost(sticky), r => false, r => { });
        Assert.Equal("x 3", UIPowerupPurchasePanelController.GetInstance().transform.Find("MainPanel/PackSizeLabel").GetComponent<TMPro.TMP_Text>().text);

        UIPowerupPurchasePanelController.GetInstance().OnGetPressed();
        Assert.Equal(3, storage.GetAmount(sticky));
        Assert.Equal(6, storage.GetAmount(InventoryItemType.PREMIUM_CURRENCY));
    }

    [Fact]
    public void TheLaunchSpendsTheAppliedPowerUpAndTheHudListShowsTheNewCount()
    {
        // The count goes into the staging inventory, the one the launch spends from; RefreshList
        // makes the HUD list read it before the first check.
        StagingInventory.GetInstance().GetStorage().AddItem(InventoryItemType.POWERUP_STICKY, 2);
        UIPowerupSelectionController.GetInstance().RefreshList();
        Assert.Equal(2, HudCount(InventoryItemType.POWERUP_STICKY));

        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_STICKY);
        Shoot(m_bird);
        Assert.Equal(1, StagingInventory.GetInstance().GetStorage().GetAmount(InventoryItemType.POWERUP_STICKY));
        Assert.Equal(1, HudCount(InventoryItemType.POWERUP_STICKY));
    }
}
