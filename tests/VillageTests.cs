/*
 * Exercises the village buildings through app-level singletons. The constructor loads the economy
 * metadata, creates the online, event, localisation, level-list and storage systems, and pulls
 * online storage before any test runs. Each test gets the building system from CreateVillage and
 * checks one of these: unlocking and building, collecting a power-up, tokens that shorten
 * generation time, state saved across a new storage system, the map's signs and button, tutorial
 * handling, and merging two saved snapshots.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class VillageTests : MetaTest
{
    /// <summary>
    /// The four storage components share one object named "Storage" and exist before the online
    /// pull runs. The pull's callback is empty because the test continues whatever the pull
    /// reports.
    /// </summary>
    public VillageTests()
    {
        InventoryEconomyMetadata.Load();
        BuildingsEconomyMetadata.Load();
        CreateOnlineSystems();
        Create("GameEventSystem", typeof(GameEventSystem));
        Create("TransitionSystem", typeof(TransitionSystem));
        Create("TaggedResourceLoadSystem", typeof(TaggedResourceLoadSystem));
        Create("LocalisationSystem", typeof(LocalisationSystem));
        Create("LevelsListSystem", typeof(LevelsListSystem));
        Create("Storage", typeof(PlayerInventory), typeof(LevelProgressSystem), typeof(TutorialSystem), typeof(VillageStorageSystem));
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
    }

    /// <summary>The village scene's building system, started as the scene starts it.</summary>
    private static VillageBuildingSystem CreateVillage()
    {
        Create("VillageBuildingSystem", typeof(VillageBuildingSystem));
        // One 0.02 s tick lets the newly created component run its startup before the singleton is
        // fetched and queried.
        EngineLoop.Tick(0.02f);
        return SceneSingleton<VillageBuildingSystem>.GetInstance();
    }

    private static InventoryStorage Inventory()
    {
        // Fetched anew on each call, so it always reads the current player inventory's storage.
        return AppSingleton<PlayerInventory>.GetInstance().GetStorage();
    }

    [Fact]
    public void ABuildingUnlockedAtItsLevelIsBuiltCollectedFromAndFoundSavedNextSession()
    {
        VillageBuildingSystem village = CreateVillage();
        Assert.Equal(VillageBuilding.State.UNLOCKED, village.GetBuildingState(VillageBuilding.Type.AIMLINE));
        Assert.Equal(VillageBuilding.State.LOCKED, village.GetBuildingState(VillageBuilding.Type.WARP));
        // An unlocked building that is not yet built has nothing to collect.
        Assert.False(village.Collect(VillageBuilding.Type.AIMLINE));

        village.NotifyBuildingBuilt(VillageBuilding.Type.AIMLINE);
        // The first collect after building gives one power-up, and the second fails until the
        // 60-minute generation time passes again.
        Assert.True(village.Collect(VillageBuilding.Type.AIMLINE));
        Assert.Equal(1, Inventory().GetAmount(InventoryItemType.POWERUP_AIMLINE));
        Assert.False(village.Collect(VillageBuilding.Type.AIMLINE));
        Assert.Equal(60, village.GetBuildingGenerationTime(VillageBuilding.Type.AIMLINE));

        // Two tokens of 30 minutes each cut the whole hour and are used up.
        Inventory().AddItem(InventoryItemType.AIMLINE_BUILDING_CURRENCY, 2);
        // The tokens are consumed as soon as they are added: 2 × 30 = 60 minutes, the full
        // generation time, so the building becomes ready at once.
        Assert.Equal(0, Inventory().GetAmount(InventoryItemType.AIMLINE_BUILDING_CURRENCY));
        Assert.True(village.IsBuildingReadyToCollect(VillageBuilding.Type.AIMLINE));

        // Object.Destroy takes effect at frame end, so the tick runs before a fresh storage system
        // is created and pulled, and that system must read the saved BUILT state.
        Object.Destroy(village.gameObject);
        Object.Destroy(AppSingleton<VillageStorageSystem>.GetInstance().gameObject);
        EngineLoop.Tick(0.02f);
        Create("VillageStorageSystem", typeof(VillageStorageSystem));
        AppSingleton<VillageStorageSystem>.GetInstance().Pull(() => { });
        Assert.Equal(VillageBuilding.State.BUILT, AppSingleton<VillageStorageSystem>.GetInstance().GetStoredBuildings()[VillageBuilding.Type.AIMLINE].BuildingState);
    }

    [Fact]
    public void TheMapsVillageRaisesTheBuiltBuildingWhoseCollectButtonGivesItsPowerUp()
    {
        // Prefabs and localised text are provided so the built map can show the sign and info
        // text.
        SceneTree.ProvidePrefabs(MapScreens.k_prefabs, MapScreens.Inspect);
        AppSingleton<LocalisationSystem>.GetInstance().LoadLocalisedText();
        // The Map's village building system starts before the segment that holds the village streams in.
        CreateVillage();
        SceneTree.Build(MapScreens.k_objects.Concat(MapScreens.k_village).ToArray(), null, MapScreens.Inspect);
        // 50 frames of 0.05 s, 2.5 s in all, give the village segment time to stream in.
        EngineLoop.RunFrames(50, 0.05f);
        VillageBuildingController building = Assert.Single(Object.FindObjectsOfType<VillageBuildingController>());
        Assert.Equal(VillageBuilding.Type.STICKY, building.BuildingType);
        Assert.Equal("0", GameObject.Find("sticky_info").GetComponentInChildren<TMPro.TMP_Text>().text);
        // The built building's sign shows its stock, not its lock.
        Transform sign = GameObject.Find(VillageUtils.GetSignNodeForBuildingType(VillageBuilding.Type.STICKY)).GetComponentInChildren<UIBuildingSignController>().transform;
        Assert.False(sign.Find("Icon").gameObject.activeSelf);
        Assert.True(sign.Find("Amount").gameObject.activeSelf);

        // The call-to-action button's onClick is invoked directly, as a tap would trigger it, and
        // it yields one sticky power-up.
        building.GetComponentInChildren<UICallToActionController>().transform.Find("CallToActionButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal(1, Inventory().GetAmount(InventoryItemType.POWERUP_STICKY));
    }

    [Fact]
    public void ABuildingBelowThePlayersLevelIsBuiltAtOnceButOneAtItsLevelKeepsItsTutorial()
    {
        VillageBuildingSystem village = CreateVillage();
        // Without any action from the test, STICKY starts out built and ready to collect.
        Assert.Equal(VillageBuilding.State.BUILT, village.GetBuildingState(VillageBuilding.Type.STICKY));
        Assert.True(village.IsBuildingReadyToCollect(VillageBuilding.Type.STICKY));
        // Built exactly at its level, the aimline building keeps its tutorial to show.
        village.NotifyBuildingBuilt(VillageBuilding.Type.AIMLINE);
        // The state update runs after the build notice, and the aimline tutorial must still be
        // incomplete.
        village.UpdateBuildingsState();
        Assert.False(AppSingleton<TutorialSystem>.GetInstance().HasTutorialCompleted(TutorialSystem.k_aimlinePowerUpTokenTutorial));
    }

    [Fact]
    public void ConflictTakesEachBuildingFromTheSideCollectedLast()
    {
        VillageStorageSystem storage = AppSingleton<VillageStorageSystem>.GetInstance();
        string older = "[{\"BuildingType\":0,\"BuildingState\":2,\"LastCollectTime\":100,\"MinutesTilNextCollect\":60}]";
        string newer = "[{\"BuildingType\":0,\"BuildingState\":2,\"LastCollectTime\":200,\"MinutesTilNextCollect\":60},"
            + "{\"BuildingType\":1,\"BuildingState\":1,\"LastCollectTime\":0,\"MinutesTilNextCollect\":0}]";
        // The merged string is applied as a pull result. AIMLINE takes the newer LastCollectTime
        // of 200 over 100, and STICKY, present only on the newer side, comes through UNLOCKED.
        storage.OnPullSuccess(storage.SolveConflictPrivate(older, newer));
        Assert.Equal(200, storage.GetStoredBuildings()[VillageBuilding.Type.AIMLINE].Serialise().LastCollectTime);
        Assert.Equal(VillageBuilding.State.UNLOCKED, storage.GetStoredBuildings()[VillageBuilding.Type.STICKY].BuildingState);
        // These cases check which side's string is returned when one side is "NONE".
        Assert.Equal("NONE", storage.SolveConflictPrivate("NONE", string.Empty));
        Assert.Equal(older, storage.SolveConflictPrivate(older, "NONE"));
    }
}
