/*
 * Tests SalesProgressSystem's event-started sales and its merge of two saved states. The
 * constructor loads the inventory and IAP economy data and creates the online systems and the
 * GameEventSystem whose events start sales. CreatePulledSales creates the sales system, ticks once
 * so it starts, and pulls its saved state. The first test follows one sale from its event to its
 * purchase limit and through a fresh instance. The second feeds hand-written JSON to the conflict
 * solver and reads back the merged result.
 */
using UnityEngine;
using Xunit;

public class SalesTests : MetaTest
{
    public SalesTests()
    {
        InventoryEconomyMetadata.Load();
        IAPEconomyMetadata.Load();
        CreateOnlineSystems();
        Create("GameEventSystem", typeof(GameEventSystem));
    }

    private static SalesProgressSystem CreatePulledSales()
    {
        Create("SalesProgressSystem", typeof(SalesProgressSystem));
        EngineLoop.Tick(0.02f);
        SalesProgressSystem sales = AppSingleton<SalesProgressSystem>.GetInstance();
        bool pulled = false;
        // The flag must be set before Pull returns; the assertion that follows fails if the pull
        // completes asynchronously.
        sales.Pull(() => pulled = true);
        Assert.True(pulled);
        return sales;
    }

    [Fact]
    public void AnEventStartsItsSaleUntilBoughtUpToTheLimitAndTheCountIsSaved()
    {
        SalesProgressSystem sales = CreatePulledSales();
        // An unrelated event lists no sale.
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("SomethingElse");
        Assert.False(sales.IsSaleListed("level_sale"));

        // The level-unlock event starts level_sale, which then becomes the sale that IAP metadata
        // offers.
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("UniversalHighestLevelUnlocked_1");
        Assert.True(sales.ShouldSaleBeActive("level_sale"));
        Assert.Equal("level_sale", IAPEconomyMetadata.GetAvailableSaleID().GetValue());
        double expiry = sales.GetExpiryTimeForEventSale("level_sale").GetValue();
        // The clock may tick over a second between the start and the reading.
        Assert.InRange(expiry - AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp(), 24 * 3600 - 2, 24 * 3600);

        // Buying a different product leaves the sale's count untouched.
        sales.InformSalePurchase("premium_pack");
        Assert.True(sales.ShouldSaleBeActive("level_sale"));
        sales.InformSalePurchase("level_sale");
        // One purchase of level_sale is enough to end it here.
        Assert.False(sales.ShouldSaleBeActive("level_sale"));

        // Destroy takes effect at the end of the frame, so the tick clears the old instance before
        // a new one is created.
        Object.Destroy(sales.gameObject);
        EngineLoop.Tick(0.02f);
        SalesProgressSystem next = CreatePulledSales();
        Assert.True(next.IsSaleListed("level_sale"));
        // The new instance reads back the saved purchase and keeps the sale listed but inactive.
        Assert.False(next.ShouldSaleBeActive("level_sale"));
        // A tracked sale keeps another event from starting a second one.
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("UniversalHighestLevelUnlocked_1");
        // The expiry read first is unchanged, so the repeated event did not restart the sale.
        Assert.Equal(expiry, next.GetExpiryTimeForEventSale("level_sale").GetValue());
    }

    [Fact]
    public void ConflictKeepsEachSidesSalesOfBothKindsWithTheHigherCountAndLaterWindow()
    {
        SalesProgressSystem sales = CreatePulledSales();
        string local = "{\"m_eventSalesProgress\":{\"level_sale\":{\"TimesPurchased\":1,\"PurchaseLimit\":3,\"StartTime\":0,\"ProjectedExpiryTime\":100}},"
            + "\"m_timedSalesProgress\":{}}";
        string remote = "{\"m_eventSalesProgress\":{\"level_sale\":{\"TimesPurchased\":2,\"PurchaseLimit\":-1,\"StartTime\":50,\"ProjectedExpiryTime\":200}},"
            + "\"m_timedSalesProgress\":{\"week_sale\":{\"TimesPurchased\":1,\"PurchaseLimit\":2,\"StartTime\":0,\"ProjectedExpiryTime\":9999999999}}}";

        // Merging level_sale takes the remote's 2 purchases and its later expiry of 200 over the
        // local 1 and 100; week_sale, known only remotely, is kept.
        sales.OnPullSuccess(sales.SolveConflictPrivate(local, remote));
        Assert.True(sales.IsSaleListed("week_sale"));
        Assert.True(sales.ShouldSaleBeActive("week_sale"));
        Assert.Equal(200, sales.GetExpiryTimeForEventSale("level_sale").GetValue());
        // Merged from the remote side only: no event sale turns into a timed one.
        sales.OnPullSuccess(sales.SolveConflictPrivate(remote, local));
        Assert.True(sales.ShouldSaleBeActive("week_sale"));
        Assert.Equal(200, sales.GetExpiryTimeForEventSale("level_sale").GetValue());

        // A side that does not parse leaves the local string returned unchanged.
        Assert.Equal(local, sales.SolveConflictPrivate(local, "not json"));
    }
}
