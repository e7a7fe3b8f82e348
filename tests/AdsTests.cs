/*
 * Loads the inventory economy data and builds the online systems, the player inventory and the ads
 * system, then checks that with no reward ad ready the failure callback runs, the success callback
 * does not, and no energy is paid.
 */
using Xunit;

public class AdsTests : MetaTest
{
    [Fact]
    public void WithNoAdReadyTheRewardFailsAndPaysNothing()
    {
        InventoryEconomyMetadata.Load();
        CreateOnlineSystems();
        Create("PlayerInventory", typeof(PlayerInventory));
        Create("AdsSystem", typeof(AdsSystem));
        // The empty callback is enough here because the energy amount is read only after this call
        // has returned.
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
        AdsSystem ads = AppSingleton<AdsSystem>.GetInstance();
        int energy = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY);

        Assert.False(ads.IsRewardAdReady(AdsSystem.RewardAdPlacements.EXTRA_ENERGY));
        bool succeeded = false, failed = false;
        ads.ShowRewardAd(AdsSystem.RewardAdPlacements.EXTRA_ENERGY, new Payout(InventoryItemType.ENERGY, 1), () => succeeded = true, () => failed = true);
        // Both flags are checked straight after ShowRewardAd returns, so the failure callback must
        // have run before that call returned.
        Assert.True(failed);
        Assert.False(succeeded);
        Assert.Equal(energy, AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY));
        Assert.False(ads.TryShowNews(AdsSystem.NewsfeedPlacements.PAUSE));
    }
}
