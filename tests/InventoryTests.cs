/*
 * Tests the player inventory against the economy metadata and the online storage that MetaTest
 * provides. Each test first builds a PlayerInventory and pulls its saved state through
 * CreatePulledInventory. It then acts on the inventory or its InventoryStorage and checks the
 * amounts. SaveData writes the save JSON that OnPullSuccess reads, so a test can set the amounts
 * and the last-added time of energy directly. Other tests feed in conflict results, commands or a
 * DiffInventory, which keeps limits but writes no storage cache.
 */
using System;
using UnityEngine;
using Xunit;

public class InventoryTests : MetaTest
{
    public InventoryTests()
    {
        // The metadata is loaded before any inventory exists, because the starting amounts and
        // limits asserted below come from it.
        InventoryEconomyMetadata.Load();
        CreateOnlineSystems();
    }

    private static PlayerInventory CreatePulledInventory()
    {
        Create("PlayerInventory", typeof(PlayerInventory));
        PlayerInventory inventory = AppSingleton<PlayerInventory>.GetInstance();
        // PullAllPrivate must call back before it returns; if it did not, the flag stays false and
        // the assert fails the test.
        bool pulled = false;
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => pulled = true);
        Assert.True(pulled);
        return inventory;
    }

    private static string SaveData(string in_amounts, DateTime in_lastAdded)
    {
        // The round-trip "o" format writes the full timestamp, so the refill can measure the time
        // since this moment.
        string time = in_lastAdded.ToString("o");
        // in_amounts goes in unescaped, so callers pass JSON pairs that are already quoted, such
        // as "ENERGY":2. Only ENERGY gets a last-added time.
        return "{\"m_amounts\":{" + in_amounts + "},\"m_lastAddedTimes\":{\"ENERGY\":\"" + time + "\"}}";
    }

    [Fact]
    public void NewPlayerGetsStartingAmountsSpendsAndFindsThemSavedNextSession()
    {
        PlayerInventory inventory = CreatePulledInventory();
        InventoryStorage storage = inventory.GetStorage();
        Assert.Equal(10, inventory.GetPremiumWallet());
        Assert.Equal(5, storage.GetAmount(InventoryItemType.ENERGY));

        Assert.True(inventory.TrySpendPremiumCurrency(4, "test"));
        // KEYS starts at 0 with a limit of 3. AddItem returns what actually fitted: all 2 here,
        // then only 1 of the next 5.
        Assert.Equal(2, inventory.AddItem(InventoryItemType.KEYS, 2));
        Assert.Equal(1, inventory.AddItem(InventoryItemType.KEYS, 5));
        EngineLoop.Tick(0.02f);

        UnityEngine.Object.Destroy(inventory.gameObject);
        EngineLoop.Tick(0.02f);
        PlayerInventory next = CreatePulledInventory();
        // A new instance proves that the values below come from storage and not from the old
        // object: 10 - 4 = 6 premium, 2 + 1 = 3 keys.
        Assert.NotSame(inventory, next);
        Assert.Equal(6, next.GetPremiumWallet());
        Assert.Equal(3, next.GetStorage().GetAmount(InventoryItemType.KEYS));
        Assert.Equal(5, next.GetStorage().GetAmount(InventoryItemType.ENERGY));
    }

    [Fact]
    public void EnergyRefillsWithTimeUpToItsLimit()
    {
        PlayerInventory inventory = CreatePulledInventory();
        inventory.OnPullSuccess(SaveData("\"ENERGY\":2", DateTime.UtcNow.AddMinutes(-12)));
        // From 2 energy, 12 minutes at 0.2 a minute gives 4.4, and the last 0.6 needs 3 more
        // minutes. That is the 15-minute fill less the 12 already passed, compared to one decimal
        // place.
        Assert.Equal(15f - 12f, inventory.GetTimeTilItemFull(InventoryItemType.ENERGY), 1);

        EngineLoop.Tick(0.02f);
        // 12 minutes at 0.2 a minute is 2.4: two are added.
        Assert.Equal(4, inventory.GetStorage().GetAmount(InventoryItemType.ENERGY));
        // The leftover 0.4 makes no whole unit, so a second tick must not count the same 12
        // minutes again.
        EngineLoop.Tick(0.02f);
        Assert.Equal(4, inventory.GetStorage().GetAmount(InventoryItemType.ENERGY));

        // Five hours at 0.2 a minute would give 60 energy, but the amount stops at the limit of 5
        // and the time left to full drops to 0.
        inventory.OnPullSuccess(SaveData("\"ENERGY\":1", DateTime.UtcNow.AddHours(-5)));
        EngineLoop.Tick(0.02f);
        Assert.Equal(5, inventory.GetStorage().GetAmount(InventoryItemType.ENERGY));
        Assert.Equal(0f, inventory.GetTimeTilItemFull(InventoryItemType.ENERGY));
    }

    [Fact]
    public void SpendingFailsWithoutEnoughAndLeavesTheWallet()
    {
        PlayerInventory inventory = CreatePulledInventory();
        Assert.True(inventory.CanAfford(10, InventoryItemType.PREMIUM_CURRENCY));
        Assert.False(inventory.CanAfford(11, InventoryItemType.PREMIUM_CURRENCY));
        Assert.False(inventory.TrySpendPremiumCurrency(11, "test"));
        // A zero spend is refused as well, and neither refusal touches the wallet.
        Assert.False(inventory.TrySpendPremiumCurrency(0, "test"));
        Assert.Equal(10, inventory.GetPremiumWallet());
        // Spending the whole wallet is allowed and leaves exactly 0.
        Assert.True(inventory.TrySpendPremiumCurrency(10, "test"));
        Assert.Equal(0, inventory.GetPremiumWallet());
    }

    [Fact]
    public void LimitsCutGainsUnlessOverriddenAndRemovalStopsAtZero()
    {
        InventoryStorage storage = CreatePulledInventory().GetStorage();
        int updates = 0;
        storage.OnInventoryUpdated += (in_type, in_old, in_new) => updates++;

        // Energy already sits at its limit of 5, so a plain add fits nothing and raises no update.
        Assert.Equal(0, storage.AddItem(InventoryItemType.ENERGY, 3));
        // The override flag lets the add go past the limit, to 8.
        Assert.Equal(3, storage.AddItem(InventoryItemType.ENERGY, 3, true));
        Assert.Equal(8, storage.GetAmount(InventoryItemType.ENERGY));
        // The space is 0, not -3, while the amount is over the limit.
        Assert.Equal(0, storage.GetSpace(InventoryItemType.ENERGY));
        Assert.Equal(1, updates);

        // RemoveItem returns what it really took: 8 of the 20 asked, stopping at zero.
        Assert.Equal(8, storage.RemoveItem(InventoryItemType.ENERGY, 20));
        Assert.Equal(0, storage.GetAmount(InventoryItemType.ENERGY));
        // Without the override, a new gain is cut at the limit again: 9 asked, 5 added.
        Assert.Equal(5, storage.AddItem(InventoryItemType.ENERGY, 9));
        Assert.Equal(5, storage.GetAmount(InventoryItemType.ENERGY));
    }

    [Fact]
    public void WithheldGainsShowOnlyWhenReleased()
    {
        InventoryStorage storage = CreatePulledInventory().GetStorage();
        // The withheld gain counts in the real amount at once but not in the display amount.
        storage.AddItem(InventoryItemType.GRIND_CURRENCY, 20, in_withholdFromDisplay: true);
        Assert.Equal(20, storage.GetAmount(InventoryItemType.GRIND_CURRENCY));
        Assert.Equal(0, storage.GetDisplayAmount(InventoryItemType.GRIND_CURRENCY));

        storage.AddItemToDisplay(InventoryItemType.GRIND_CURRENCY, 15);
        Assert.Equal(15, storage.GetDisplayAmount(InventoryItemType.GRIND_CURRENCY));
        // The display release stops at the real amount: 15 + 15 shows 20.
        storage.AddItemToDisplay(InventoryItemType.GRIND_CURRENCY, 15);
        Assert.Equal(20, storage.GetDisplayAmount(InventoryItemType.GRIND_CURRENCY));
    }

    [Fact]
    public void ConflictKeepsRemoteBaseAndAddsBothSidesChanges()
    {
        PlayerInventory inventory = CreatePulledInventory();
        string remote = "{\"m_amounts\":{\"ENERGY\":4,\"PREMIUM_CURRENCY\":30},\"m_deltaAmounts\":{\"ENERGY\":1},\"m_protectedDeltaAmounts\":{\"PREMIUM_CURRENCY\":5}}";
        string local = "{\"m_amounts\":{\"ENERGY\":0,\"PREMIUM_CURRENCY\":99},\"m_deltaAmounts\":{\"ENERGY\":3,\"PREMIUM_CURRENCY\":-8}}";

        // The merged string goes through the normal pull path. The local base of 99 premium and 0
        // energy is dropped in favour of the remote base.
        inventory.OnPullSuccess(inventory.SolveConflictPrivate(local, remote));
        // Energy: 4 + 1 + 3 capped at the limit of 5. Premium: delta -8 first takes the protected +5.
        Assert.Equal(5, inventory.GetStorage().GetAmount(InventoryItemType.ENERGY));
        Assert.Equal(27, inventory.GetPremiumWallet());

        // If one side does not parse, the other side comes back unchanged as the result.
        Assert.Equal(remote, inventory.SolveConflictPrivate("not json", remote));
        Assert.Equal(local, inventory.SolveConflictPrivate(local, "not json"));
    }

    [Fact]
    public void CommandTopsAnItemUpToOne()
    {
        PlayerInventory inventory = CreatePulledInventory();
        inventory.ExecuteCommand(new PlayerInventory.Command { InventoryItem = "Keys" });
        // The second "Keys" command adds nothing, because the item already holds one.
        inventory.ExecuteCommand(new PlayerInventory.Command { InventoryItem = "Keys" });
        inventory.ExecuteCommand(new PlayerInventory.Command { InventoryItem = "Premium" });
        Assert.Equal(1, inventory.GetStorage().GetAmount(InventoryItemType.KEYS));
        // "Premium" leaves the wallet at 10, since it already holds more than one.
        Assert.Equal(10, inventory.GetPremiumWallet());
    }

    [Fact]
    public void DiffInventoryKeepsLimitsAndSavesNothing()
    {
        Create("DiffInventory", typeof(DiffInventory));
        DiffInventory diff = AppSingleton<DiffInventory>.GetInstance();
        // The limit of 3 for keys applies here too: 4 asked, 3 added.
        Assert.Equal(3, diff.AddItem(InventoryItemType.KEYS, 4));
        Assert.Equal(3, diff.GetAmount(InventoryItemType.KEYS));
        diff.Reset();
        Assert.Equal(0, diff.GetAmount(InventoryItemType.KEYS));
        // No storage cache file is found anywhere under the data directory.
        Assert.Empty(System.IO.Directory.GetFiles(m_dataDir, "*OnlineStorageCache*", System.IO.SearchOption.AllDirectories));
    }
}
