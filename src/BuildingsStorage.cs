/*
 * Persists the village buildings under one save key and rebuilds them on load. GetStoredBuildings
 * asks SaveSystem for a BuildingsStorageData. When nothing is stored, GetDefaultData creates a
 * locked building for every type, unlocks and builds those whose unlock level is 0, and saves that
 * set before it is used. The loaded list is then matched against VillageBuilding.GetAllTypes, so
 * the returned dictionary has one entry per type. UpdateStoredBuildings works the other way: it
 * replaces the whole stored list with the PersistentData of each building passed in.
 */
using System.Collections.Generic;

public class BuildingsStorageData
{
    public List<VillageBuilding.PersistentData> buildings;

    public BuildingsStorageData(List<VillageBuilding.PersistentData> in_buildings)
    {
        buildings = in_buildings;
    }

    /// <summary>
    /// Leaves buildings null; UpdateStoredBuildings assigns the list before saving.
    /// </summary>
    public BuildingsStorageData()
    {

    }
}

public class VillageStorageSystem : AppSingleton<VillageStorageSystem>
{
    private const string k_storageKey = "BuildingStorage";

    /// <summary>
    /// Raised once for each type missing from the stored list during GetStoredBuildings;
    /// VillageBuildingSystem responds by reloading from storage.
    /// </summary>
    public event System.Action OnBuildingsReset;

    public Dictionary<VillageBuilding.Type, VillageBuilding> GetStoredBuildings()
    {
        Dictionary<VillageBuilding.Type, VillageBuilding> retValue = new Dictionary<VillageBuilding.Type, VillageBuilding>();

        BuildingsStorageData itemStorage = null;

        itemStorage = AppSingleton<SaveSystem>.GetInstance().Load<BuildingsStorageData>(k_storageKey);

        if (itemStorage == null)
        {
            itemStorage = GetDefaultData();
        }

        VillageBuilding.Type[] buildingsTypes = VillageBuilding.GetAllTypes();


        for (int i = 0; i < buildingsTypes.Length; i++)
        {
            VillageBuilding.Type type = buildingsTypes[i];

           VillageBuilding building = null;

            // Find returns the first entry of that type, so any duplicate stored entry is ignored;
            // a type with no entry gets a new locked building in the else branch.
            VillageBuilding.PersistentData buildingData = itemStorage.buildings.Find(item => item.BuildingType == type);

            if (buildingData != null)
            {
                building = new VillageBuilding(buildingData);

                // Buildings with unlock level 0 are forced to BUILT on every load;
                // TryUnlockBuilding resets their timer only while the stored state is still
                // LOCKED.
                if (BuildingsEconomyMetadata.GetUnlockLevel(type) == 0)
                {
                    building.TryUnlockBuilding();
                    building.NotifyBuildingBuilt();
                }
            }
            else
            {

                building = new VillageBuilding(type);
                if (OnBuildingsReset != null)
                {
                    OnBuildingsReset();
                }
            }

            retValue.Add(type, building);
        }

        return retValue;
    }

    public void UpdateStoredBuildings(Dictionary<VillageBuilding.Type, VillageBuilding> in_buildings)
    {
        BuildingsStorageData itemStorage = new BuildingsStorageData();

        List<VillageBuilding.PersistentData> dataList = new List<VillageBuilding.PersistentData>();

        foreach (var pair in in_buildings)
        {
            VillageBuilding building = pair.Value;

            VillageBuilding.PersistentData buildingData = building.Serialise();

            dataList.Add(buildingData);
        }

        itemStorage.buildings = dataList;

        AppSingleton<SaveSystem>.GetInstance().Save<BuildingsStorageData>(k_storageKey, itemStorage);
    }

    private BuildingsStorageData GetDefaultData()
    {
        BuildingsStorageData retValue = new BuildingsStorageData(new List<VillageBuilding.PersistentData>());

        Dictionary<VillageBuilding.Type, VillageBuilding> buildingDic = new Dictionary<VillageBuilding.Type, VillageBuilding>();

        VillageBuilding.Type[] buildingsTypes = VillageBuilding.GetAllTypes();

        for (int i = 0; i < buildingsTypes.Length; i++)
        {
            VillageBuilding.Type type = buildingsTypes[i];

            VillageBuilding building = new VillageBuilding(type);

            // Serialise hands back the building's own PersistentData object, so the unlock and
            // build applied just after this still reach the entry added to retValue.
            VillageBuilding.PersistentData buildingData = building.Serialise();

            if (BuildingsEconomyMetadata.GetUnlockLevel(type) == 0)
            {
                building.TryUnlockBuilding();
                building.NotifyBuildingBuilt();
            }

            buildingDic.Add(type, building);

            retValue.buildings.Add(buildingData);
        }

        // The dictionary passed here holds every building type, so the full list is stored.
        AppSingleton<VillageStorageSystem>.GetInstance().UpdateStoredBuildings(buildingDic);

        return retValue;
    }

}
