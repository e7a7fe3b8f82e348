/*
 * Owns the scene's village buildings and applies the game rules to them. Start loads the
 * dictionary from VillageStorageSystem, checks unlocks against the player's progress, and
 * subscribes to storage resets and inventory changes; OnRelease undoes the subscriptions.
 * UpdateBuildingsState unlocks and builds buildings as levels rise, Collect hands out one power-up
 * from a ready building and restarts its timer, and token items added to the inventory shorten a
 * built building's wait. Each change is saved by passing the whole dictionary back to storage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;


public class VillageBuildingSystem : SceneSingleton<VillageBuildingSystem>
{
    private const int k_collectablePowerupAmount = 1;

    /// <summary>
    /// Keyed by building type; after UpdateFromStorage it holds one entry for each type from
    /// GetAllTypes.
    /// </summary>
    private Dictionary<VillageBuilding.Type, VillageBuilding> m_buildings = new Dictionary<VillageBuilding.Type, VillageBuilding>();

    private void Start()
    {
        // Loading must come first, because UpdateBuildingsState walks m_buildings.
        UpdateFromStorage();
        UpdateBuildingsState();

        AppSingleton<VillageStorageSystem>.GetInstance().OnBuildingsReset += UpdateFromStorage;
        AppSingleton<PlayerInventory>.GetInstance().GetStorage().OnInventoryUpdated += OnInventoryUpdated;
    }

    public override void OnRelease()
    {
        // The null checks skip singletons that return no instance at release time.
        if (AppSingleton<VillageStorageSystem>.GetInstance() != null)
        {
            AppSingleton<VillageStorageSystem>.GetInstance().OnBuildingsReset -= UpdateFromStorage;
        }

        if (AppSingleton<PlayerInventory>.GetInstance() != null)
        {
            AppSingleton<PlayerInventory>.GetInstance().GetStorage().OnInventoryUpdated -= OnInventoryUpdated;
        }
    }

    public void NotifyBuildingBuilt(VillageBuilding.Type in_type)
    {
        // The dictionary indexer throws for a missing type, unlike GetBuilding; this state change
        // is not saved here.
        m_buildings[in_type].NotifyBuildingBuilt();
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("BuildingConstructed");
    }

    public void UpdateBuildingsState()// call this when the player levels up, new buildings might become unlocked
    {
        bool modified = false;

        foreach (KeyValuePair<VillageBuilding.Type, VillageBuilding> keyValPair in m_buildings)
        {
            VillageBuilding building = keyValPair.Value;
            int requiredLevel = BuildingsEconomyMetadata.GetUnlockLevel(building.BuildingType);//the level the player needs to be in order to unlock the building
            int currentLevel = AppSingleton<LevelProgressSystem>.GetInstance().GetUnlockedLevelsCount(LevelsListSystem.k_birdIslandName);

            // Reaching the unlock level unlocks a building, and only going past that level builds
            // it without a construction step: with unlock level 5, a player at level 5 gets an
            // unlocked building and a player at level 6 a built one.
            if (currentLevel >= requiredLevel)
            {
                modified |= building.TryUnlockBuilding();
            }

            if (building.BuildingState != VillageBuilding.State.BUILT && currentLevel > requiredLevel)
            {
                VillageConstructionSystem constructionSystem = SceneSingleton<VillageConstructionSystem>.GetInstance();

                // With no construction system in the scene, the building is marked built directly.
                if (constructionSystem != null)
                {
                    constructionSystem.BuildNow(keyValPair.Key);
                }
                else
                {
                    building.NotifyBuildingBuilt();
                }

                modified = true;
            }

            if (building.BuildingState == VillageBuilding.State.BUILT)
            {
                // A built building at any level other than its unlock level has its tutorials
                // marked complete.
                if (currentLevel != requiredLevel)
                {
                    AppSingleton<TutorialSystem>.GetInstance().MarkBuildingTutorialsComplete(keyValPair.Key);
                    modified = true;
                }

                InventoryItemType inventoryItemType = InventoryItemTypeUtils.GetPowerUpTokenTypeForBuildingType(building.BuildingType);
                int currentTokensCount = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(inventoryItemType);
                // Replays the held token count as a rise from 0, so tokens already in the
                // inventory are applied to this built building.
                OnInventoryUpdated(inventoryItemType, 0, currentTokensCount);
            }
        }

        if (modified)
        {
            // The sound is skipped while a transition is loading, but the save still happens.
            if (!AppSingleton<TransitionSystem>.GetInstance().IsLoading())
            {
                AppSingleton<AudioSystem>.GetInstance().Play("BuildHouse");
            }

            AppSingleton<VillageStorageSystem>.GetInstance().UpdateStoredBuildings(m_buildings);
        }
    }

    private void OnInventoryUpdated(InventoryItemType in_inventoryType, int in_oldAmount, int in_newAmount)
    {
        VillageBuilding.Type buildingType = InventoryItemTypeUtils.GetBuildingTypeForPowerUpTokenType(in_inventoryType);

        // Items that are not building tokens map to NONE and are ignored.
        if (buildingType != VillageBuilding.Type.NONE)
        {
            VillageBuilding building = GetBuilding(buildingType);
            InventoryItemType inventoryItemType = InventoryItemTypeUtils.GetPowerUpTokenTypeForBuildingType(building.BuildingType);

            // Only a rise in the matching token amount on a BUILT building counts, and AddTokens
            // spends every held token: for example, three tokens worth 10 minutes each cut a 60
            // minute wait to 30, clamped at 0.
            if (inventoryItemType == in_inventoryType && in_newAmount > in_oldAmount && building.AddTokens(in_newAmount))
            {
                // All held tokens are removed after use; any update caused by this removal shows a
                // fall and fails the rise check.
                bool hasRemoved = InventoryStorageUtils.TryRemoveItem(AppSingleton<PlayerInventory>.GetInstance().GetStorage(), inventoryItemType, in_newAmount);
                AppSingleton<VillageStorageSystem>.GetInstance().UpdateStoredBuildings(m_buildings);
            }
        }
    }

    private void UpdateFromStorage()
    {
        m_buildings = AppSingleton<VillageStorageSystem>.GetInstance().GetStoredBuildings();
    }

    public bool Collect(VillageBuilding.Type in_type)
    {
        bool retValue = false;

        VillageBuilding building = GetBuilding(in_type);

        // A building that is not ready returns false with no save, event or sound.
        if (building.IsReadyToCollect())
        {
            InventoryItemType inventoryItemType = InventoryItemTypeUtils.GetPowerUpForBuilding(in_type);

            // Any positive return from AddItem counts as success.
            int retVal = AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem(inventoryItemType, k_collectablePowerupAmount);
            retValue = retVal > 0;

            if (retValue)
            {
                AppSingleton<AudioSystem>.GetInstance().Play("Collect");

                // CollectPowerUp restarts the timer from now with the full generation time and
                // schedules the ready notification.
                building.CollectPowerUp();
                AppSingleton<VillageStorageSystem>.GetInstance().UpdateStoredBuildings(m_buildings);

                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("CollectedFromVillageBuilding_" + inventoryItemType.ToString());
                AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.POWERUP_COLLECTED, new string[] { inventoryItemType.ToString() });
            }
            else
            {
                LogUtils.WarningLog(string.Format("{0}::Collect: not eough space to collect all rewards! (reward type = {1} - expected amount = {2} - added amount = {3}", GetType(), inventoryItemType, k_collectablePowerupAmount, retVal));

                AppSingleton<VillageStorageSystem>.GetInstance().UpdateStoredBuildings(m_buildings);
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("CannotCollectFromVillageBuilding_" + inventoryItemType.ToString());
            }
        }

        return retValue;
    }

    public VillageBuilding.State GetBuildingState(VillageBuilding.Type in_type)
    {
        return GetBuilding(in_type).BuildingState;
    }

    public int GetBuildingGenerationTime(VillageBuilding.Type in_type)
    {
        VillageBuilding building = GetBuilding(in_type);
        return building.GetGenerationTime();
    }

    public TimeSpan GetBuildingAbsoluteElapsedTime(VillageBuilding.Type in_type)
    {
        VillageBuilding building = GetBuilding(in_type);
        // Minutes skipped with tokens count as already elapsed: with 60 minutes of generation
        // time, 40 minutes still set after tokens and 10 minutes since the last collect, the end
        // time is now plus 20 minutes, giving 30 minutes elapsed.
        DateTime generationEndTime = DateTime.UtcNow.AddMinutes(building.GetGenerationTime() - building.MinutesTilNextCollect);
        return generationEndTime - building.LastCollectTime;
    }

    public bool IsBuildingReadyToCollect(VillageBuilding.Type in_type)
    {
        return GetBuilding(in_type).IsReadyToCollect();
    }

    private VillageBuilding GetBuilding(VillageBuilding.Type in_type)
    {
        VillageBuilding retValue = null;

        // Logs an error and returns null when the type is missing.
        if (!m_buildings.TryGetValue(in_type, out retValue))
        {
            LogUtils.LogError("[" + typeof(VillageBuildingSystem) + " ::GetBuilding] Cant find building with type = " + in_type);
        }

        return retValue;
    }

    [Conditional("DEBUG")]
    public void Debug_UnlockBuilding(VillageBuilding.Type in_type)
    {
        // Saves the current set, then reapplies the level rules to every building.
        VillageStorageSystem storageSystem = AppSingleton<VillageStorageSystem>.GetInstance();
        storageSystem.UpdateStoredBuildings(m_buildings);

        UpdateBuildingsState();
    }

    [Conditional("DEBUG")]
    public void Debug_LockBuilding(VillageBuilding.Type in_type)
    {
        // Saves the current set, then reapplies the level rules to every building.
        AppSingleton<VillageStorageSystem>.GetInstance().UpdateStoredBuildings(m_buildings);
        UpdateBuildingsState();
    }
}
