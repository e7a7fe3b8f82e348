using UnityEngine;
using Xunit;

/// <summary>The social ticket as the start earns it: Level_1's first room with the host's loot block (example/SocialTicket.cs), the map pieces on.</summary>
public class SocialTicketTests : LevelPlayTest
{
    static SocialTicketTests()
    {
        foreach (var prefab in SocialTicket.k_prefabs) k_prefabs[prefab.Key] = prefab.Value;
    }

    public SocialTicketTests()
    {
        InventoryEconomyMetadata.Load();
        LootDropEconomyMetadata.Load();
        GameObject.Find("MilenorInitSystem").AddComponent<OnlineStorageSystem>();
        AppSingleton<MilenorInitSystem>.GetInstance().Init(() => { });
        AppSingleton<LocalUserSystem>.GetInstance().LoginAuto(() => { }, null, null);
        EngineLoop.RunUntil(() => AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().HasValue(), 100);
        Build(new[] { "StagingInventory StagingInventory", "Storage PlayerInventory LevelProgressSystem AdaptiveDifficultySystem MapPiecesSystem" });
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
    }

    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        if (in_component is HealthStorage) LevelScene.Inspect(in_component);
        SocialTicket.Inspect(in_component);
    }

    [Fact]
    public void TheBrokenLootBlockOfTheDroppingLevelDropsTheTicketIntoTheLevelsInventory()
    {
        EngineLoop.Tick(0.02f);
        MapPiecesSystem.GetInstance().InitialiseForLevel(LevelsListSystem.GetInstance().GetLevelInfoForLevelName("Level_1"));
        LootDropEconomyMetadata.InitialiseMapPieceDropProbability(0);
        GameObject block = Build(SocialTicket.k_rooms["Level_1_Room1"], m_room.transform);
        EngineLoop.Tick(0.02f);

        Hit(block, 2);
        Assert.Equal(0, StagingInventory.GetInstance().GetStorage().GetAmount(InventoryItemType.SOCIAL_CURRENCY));
        Hit(block, 2);
        Assert.True(block == null);
        Assert.Equal(1, StagingInventory.GetInstance().GetStorage().GetAmount(InventoryItemType.SOCIAL_CURRENCY));
    }

    /// <summary>
    /// As the start leaves its player once a challenge has spent its ticket (Level_3 the highest unlocked level on BirdIsland,
    /// PI_Level2 on PigIsland): the map pieces drop the next ticket in those levels, whose room's loot block drops it.
    /// </summary>
    [Fact]
    public void TheNextTicketDropsFromTheLootBlockOfEachIslandsHighestUnlockedLevel()
    {
        LevelProgressSystem.LevelProgressSaveData save = new LevelProgressSystem.LevelProgressSaveData();
        save.Reset();
        save.SetUnlockedLevelsCount("BirdIsland", 3);
        save.SetUnlockedLevelsCount("PigIsland", 2);
        LevelProgressSystem.GetInstance().OnPullSuccess(JsonUtils.SerialiseDataToJson(save));
        EngineLoop.Tick(0.02f);
        foreach (string level in new[] { "Level_3", "PI_Level2" })
        {
            StagingInventory.GetInstance().GetStorage().Reset();
            MapPiecesSystem.GetInstance().InitialiseForLevel(LevelsListSystem.GetInstance().GetLevelInfoForLevelName(level));
            LootDropEconomyMetadata.InitialiseMapPieceDropProbability(0);
            GameObject block = Build(SocialTicket.k_rooms[level + "_Room1"], m_room.transform);
            EngineLoop.Tick(0.02f);

            Hit(block, 2);
            Hit(block, 2);
            Assert.Equal(1, StagingInventory.GetInstance().GetStorage().GetAmount(InventoryItemType.SOCIAL_CURRENCY));
        }
    }

    /// <summary>Level_1 replayed from the Map: the level drops no map piece, so the block's loot comes from Economy/LootDrops.</summary>
    [Fact]
    public void OnceTheLevelDropsNoMapPieceTheBrokenLootBlockDropsItsCoin()
    {
        EngineLoop.Tick(0.02f);
        LootDropEconomyMetadata.InitialiseMapPieceDropProbability(0);
        GameObject block = Build(SocialTicket.k_rooms["Level_1_Room1"], m_room.transform);
        EngineLoop.Tick(0.02f);

        Hit(block, 2);
        Hit(block, 2);
        Assert.True(block == null);
        Assert.Equal(0, StagingInventory.GetInstance().GetStorage().GetAmount(InventoryItemType.SOCIAL_CURRENCY));
        Assert.Equal(1, StagingInventory.GetInstance().GetStorage().GetAmount(InventoryItemType.GRIND_CURRENCY));
    }
}
