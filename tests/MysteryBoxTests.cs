using System.Linq;
using Xunit;

public class MysteryBoxTests : MetaTest
{
    public MysteryBoxTests()
    {
        InventoryEconomyMetadata.Load();
        LevelEconomyMetadata.Load();
        MysteryBoxEconomyMetadata.Load();
        CreateOnlineSystems();
        Create("GameEventSystem", typeof(GameEventSystem));
        Create("LevelsListSystem", typeof(LevelsListSystem));
        Create("Storage", typeof(PlayerInventory), typeof(LevelProgressSystem));
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
    }

    private static InventoryEconomyMetadata.Resource[] Draw(int in_count)
    {
        MysteryBoxEconomyMetadata.Generator generator = MysteryBoxEconomyMetadata.CreateGeneratorForLevel(
            AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName("Level_1"));
        return Enumerable.Range(0, in_count).Select(i => generator.GenerateNextPrize()).ToArray();
    }

    [Fact]
    public void ABoxPrizeComesFromTheLevelsSetAndAPowerupOnlyOnceThePlayerHasSeenIt()
    {
        InventoryEconomyMetadata.Resource[] prizes = Draw(30);
        Assert.All(prizes, in_prize => Assert.Equal(InventoryItemType.GRIND_CURRENCY, in_prize.Type));
        Assert.All(prizes, in_prize => Assert.InRange(in_prize.Amount, 10, 20));

        AppSingleton<PlayerInventory>.GetInstance().AddItem(InventoryItemType.POWERUP_AIMLINE);
        Assert.Contains(InventoryItemType.POWERUP_AIMLINE, Draw(30).Select(in_prize => in_prize.Type));
    }
}
