/*
 * Reads building economy data from the file at k_metadataFile, checked against k_version, and
 * indexes it by VillageBuilding.Type so the getters can answer timing and unlock queries per type.
 * Load must run before the getters return data. Until then the dictionary is empty and no lookup
 * finds an entry. Each getter goes through the same private lookup and reads one field of the
 * matching entry.
 */
using System.Collections.Generic;
using UnityEngine;

public static class BuildingsEconomyMetadata
{
    #region private constants
    private const string k_version = "2.2";
    private static readonly string k_metadataFile = "Economy/BuildingData"; 
    #endregion

    #region private declarations
    private static Dictionary<VillageBuilding.Type, BuildindMetadata.Data> m_buildingsMetadata = new Dictionary<VillageBuilding.Type, BuildindMetadata.Data>(); 
    #endregion

    public static void Load()
    {
        Maybe<BuildindMetadata> buildingsMetadata = EconomyDataUtils.LoadFile<BuildindMetadata>(k_metadataFile, k_version);
        // A fresh dictionary replaces the old one, so calling Load again drops the entries from
        // the previous load instead of merging with them.
        m_buildingsMetadata = new Dictionary<VillageBuilding.Type, BuildindMetadata.Data>();
        BuildindMetadata metadata = buildingsMetadata.GetValue();
        for (int buildingIndex = 0; buildingIndex < metadata.buildings.Length; ++buildingIndex)
        {
            // The key comes from converting the entry's powerUp string with
            // VillageBuilding.Convert. Dictionary.Add throws if two entries convert to the same
            // type.
            m_buildingsMetadata.Add(VillageBuilding.Convert(metadata.buildings[buildingIndex].powerUp), metadata.buildings[buildingIndex]);
        }
    }
    
    public static int GetGenerationTime(VillageBuilding.Type in_buildingType)
    {
        return GetMetadataForBuildingType(in_buildingType).totalTime;
    }

    public static int GetTokenTime(VillageBuilding.Type in_buildingType)
    {
        return GetMetadataForBuildingType(in_buildingType).tokenTime;
    }

    public static int GetUnlockLevel(VillageBuilding.Type in_buildingType)
    {
        return GetMetadataForBuildingType(in_buildingType).unlockLevel;
    }

    private static BuildindMetadata.Data GetMetadataForBuildingType(VillageBuilding.Type in_buildingType)
    {
        // TryGetValue leaves data null when the type has no entry, so null is what is returned in
        // that case.
        BuildindMetadata.Data data = null;
        bool buildingDataFound = m_buildingsMetadata.TryGetValue(in_buildingType, out data);
        return data;
    }

    #region classes definition/declaration
    public class BuildindMetadata
    {
        public class Data
        {
            private string m_powerUp;
            private int m_unlockLevel;
            private int m_tokenTime;
            private int m_totalTime;

            public string powerUp
            {
                get { return m_powerUp; }
                set { m_powerUp = value; }
            }
            public int unlockLevel
            {
                get { return m_unlockLevel; }
                set { m_unlockLevel = value; }
            }

            public int tokenTime
            {
                get { return m_tokenTime; }
                set { m_tokenTime = value; }
            }
            public int totalTime
            {
                get { return m_totalTime; }
                set { m_totalTime = value; }
            }

            public string PrintData()
            {
                // The unlock level is printed one higher than it is stored, so a stored
                // unlockLevel of 0 prints as "Unlock Level = 1".
                return string.Format("PowerUp: {0}, Unlock Level = {1}, Token Time = {2}, Total Generation Time={3}", powerUp, (unlockLevel + 1), tokenTime, totalTime);
            }
        }

        /// <summary>
        /// Filled when the file is parsed. Load walks it in order and keys each element by its
        /// converted powerUp.
        /// </summary>
        public Data[] buildings;
    } 
    #endregion
}
