/*
 * Drives in-app purchases through IAPSystem against the payment service's test catalogue, starting
 * from a profile whose premium wallet the asserts take to be 10 before any sale. FetchCatalogue
 * and Buy attach handlers to IAPSystem's static events, make one request and detach them again.
 * Outcomes collect in m_fails and m_bought for the asserts.
 */
using System.Collections.Generic;
using Xunit;

public class StoreTests : MetaTest
{
    private readonly List<IAPSystem.PurchaseFailUserMessageType> m_fails = new List<IAPSystem.PurchaseFailUserMessageType>();
    private readonly List<string> m_bought = new List<string>();

    public StoreTests()
    {
        InventoryEconomyMetadata.Load();
        IAPEconomyMetadata.Load();
        CreateOnlineSystems();
        Create("PlayerInventory", typeof(PlayerInventory));
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
        // Both products are in the service's catalogue, yet the first test expects the fetched
        // catalogue to hold premium_pack alone.
        Rcs.ServicePayment.Catalog.Add(new Rcs.Payment.Product("premium_pack", "Pack", "0.99"));
        Rcs.ServicePayment.Catalog.Add(new Rcs.Payment.Product("retired_pack", "Old", "0.99"));
    }

    private List<Purchasable> FetchCatalogue()
    {
        List<Purchasable> catalogue = null;
        System.Action<List<Purchasable>> onFetched = in_list => catalogue = in_list;
        // Because the handler is detached straight after the request, only a result reported
        // before RequestCatalogue returns is seen; otherwise null is returned.
        IAPSystem.OnCatalogueFetchSuccess += onFetched;
        AppSingleton<IAPSystem>.GetInstance().RequestCatalogue();
        IAPSystem.OnCatalogueFetchSuccess -= onFetched;
        return catalogue;
    }

    private void Buy(Purchasable in_purchasable)
    {
        System.Action<string, IAPSystem.PurchaseFailUserMessageType> onFail = (in_error, in_type) => m_fails.Add(in_type);
        System.Action<Purchasable> onBought = in_bought => m_bought.Add(in_bought.GetId());
        IAPSystem.OnPurchaseFail += onFail;
        IAPSystem.OnPurchaseSuccess += onBought;
        AppSingleton<IAPSystem>.GetInstance().RequestPurchase(in_purchasable);
        IAPSystem.OnPurchaseFail -= onFail;
        IAPSystem.OnPurchaseSuccess -= onBought;
    }

    [Fact]
    public void UnpaidPurchaseFailsAndApprovedOnePaysOutOverTheLimits()
    {
        List<Purchasable> catalogue = FetchCatalogue();
        Purchasable pack = Assert.Single(catalogue);
        Assert.Equal("premium_pack", pack.GetId());
        PlayerInventory inventory = AppSingleton<PlayerInventory>.GetInstance();
        IAPSystem iap = AppSingleton<IAPSystem>.GetInstance();

        // Payments are not approved yet, so this first attempt fails with PAYMENT_ERROR and leaves
        // the pending purchase in FAIL.
        Buy(pack);
        Assert.Equal(new[] { IAPSystem.PurchaseFailUserMessageType.PAYMENT_ERROR }, m_fails);
        Assert.Equal(IAPSystem.PendingPurchaseState.FAIL, iap.GetPendingPurchaseState());
        Assert.Equal(10, inventory.GetPremiumWallet());

        Rcs.ServicePayment.PaymentsApproved = true;
        // The FAIL still pending from the attempt above makes this one fail as BUSY, until
        // ResetPendingPurchase clears it.
        Buy(pack);
        Assert.Equal(IAPSystem.PurchaseFailUserMessageType.BUSY, m_fails[1]);
        iap.ResetPendingPurchase();
        Buy(pack);
        Assert.Equal(new[] { "premium_pack" }, m_bought);
        Assert.Equal(IAPSystem.PendingPurchaseState.SUCCESS, iap.GetPendingPurchaseState());
        // The wallet's 10 plus the pack's 50 gives 60, and energy reads 15 after the same payout.
        Assert.Equal(60, inventory.GetPremiumWallet());
        Assert.Equal(15, inventory.GetStorage().GetAmount(InventoryItemType.ENERGY));

        // What was paid for is spent in full, the part over the limit included.
        Assert.True(inventory.TrySpendPremiumCurrency(55, "test"));
        Assert.Equal(5, inventory.GetPremiumWallet());
    }

    [Fact]
    public void ProductTheStoreDoesNotSellFailsAsProductError()
    {
        Rcs.ServicePayment.PaymentsApproved = true;
        Purchasable pack = FetchCatalogue()[0];
        // Clearing the service's catalogue after the fetch leaves the client holding a product the
        // store no longer sells.
        Rcs.ServicePayment.Catalog.Clear();
        Buy(pack);
        Assert.Equal(new[] { IAPSystem.PurchaseFailUserMessageType.PRODUCT_ERROR }, m_fails);
        Assert.Equal(10, AppSingleton<PlayerInventory>.GetInstance().GetPremiumWallet());
    }
}
