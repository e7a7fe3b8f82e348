/*
 * Keeps the village buildings as one JSON string and syncs it with online storage under a single
 * private key. Callers read a fresh dictionary with GetStoredBuildings and write with
 * UpdateStoredBuildings, which serialises, saves and raises OnBuildingsUpdated. An empty state is
 * sent to the server as NONE and turned back into an empty string on pull, and an empty string
 * deserialises to one default building per type. When local and remote copies differ,
 * SolveConflictPrivate keeps, per type, the building with the later collect time.
 */
using System;
using System.Collections.Generic;

/*
 * 
 * This handles the storing and processing of village building information both locally and on the server.
 * 
 */
public class VillageStorageSystem : AppSingleton<VillageStorageSystem>, IOnlineStorage
{
	// Constants
	private const string k_localEmptyData   = "";
	/// <summary>
	/// Saved remotely in place of an empty string and read back as empty in OnPullSuccess and
	/// SolveConflictPrivate.
	/// </summary>
	private const string k_remoteEmptyData  = "NONE";
	private const string k_milenorStorageKey = "Village";

	// Events
	public event Action OnBuildingsLoaded   = delegate { };
	/// <summary>
	/// Each event starts with an empty delegate, so it can be raised without a null check even with
	/// no subscribers.
	/// </summary>
	public event Action OnBuildingsUpdated  = delegate { };
	public event Action OnBuildingsReset    = delegate { };

    // State
    private string m_buildingsSerialised = string.Empty;

    public string GetStorageKey()
	{
		return k_milenorStorageKey;
    }

    /// <summary>
    /// Deserialises on every call, so changes to the returned dictionary stay local until passed to
    /// UpdateStoredBuildings.
    /// </summary>
    public Dictionary<VillageBuilding.Type, VillageBuilding> GetStoredBuildings()
    {
        return Deserialise(m_buildingsSerialised);
    }

    public void UpdateStoredBuildings(Dictionary<VillageBuilding.Type, VillageBuilding> in_buildings)
    {
        m_buildingsSerialised = Serialise(in_buildings);
        Save();

        OnBuildingsUpdated();
    }
        
	// Interface overrides
	public void Pull(Action in_completeDelegate)
	{
        // Clearing first means a failed pull leaves the state empty, which GetStoredBuildings
        // turns into defaults; the completion delegate runs on both paths.
        m_buildingsSerialised = string.Empty;
        AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate(
            k_milenorStorageKey, 
            (in_data) => {
                OnPullSuccess(in_data);
                in_completeDelegate();
            },
            ()=>{
                in_completeDelegate();
            }
        );
	}


	public void OnResolvedPublic( string in_data )
	{}


	public void OnResolvedPrivate( string in_data )
	{
		// Null or empty resolved data leaves the current string unchanged.
		if (string.IsNullOrEmpty(in_data) == false)
		{
			OnPullSuccess(in_data);
		}
	}


	public void OnPushedPublic()
	{}


	public void OnPushedPrivate()
	{}


	public void OnPullSuccess(string in_data)
	{
        // NONE comes back as empty, and OnBuildingsLoaded fires only when real data arrived.
        if( in_data == k_remoteEmptyData )
        {
            in_data = string.Empty;
        }
        
		m_buildingsSerialised = in_data;

        if(m_buildingsSerialised.Length > 0)
        {
            OnBuildingsLoaded();
        }
	}

	public void Save()
	{
		// Turn the buildings back into data
		string serialisedBuildings = m_buildingsSerialised;

		// An empty state is written as NONE rather than an empty string.
		if (string.IsNullOrEmpty(serialisedBuildings))
		{
			serialisedBuildings = k_remoteEmptyData;
		}

		AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate(k_milenorStorageKey, serialisedBuildings);
	}

    private Dictionary<VillageBuilding.Type, VillageBuilding> Deserialise( string in_saveData )
    {
        Dictionary<VillageBuilding.Type, VillageBuilding> buildingSaveDatas = new Dictionary<VillageBuilding.Type, VillageBuilding>();
        
        // No data gives a fresh VillageBuilding for each type from GetAllTypes.
        if( string.IsNullOrEmpty(in_saveData) == true )
        {
            // Initialize a new dictionary
            VillageBuilding.Type[] allTypes = VillageBuilding.GetAllTypes();
            for (int typeIndex = 0; typeIndex < allTypes.Length; ++typeIndex)
            {
                buildingSaveDatas.Add(allTypes[typeIndex], new VillageBuilding(allTypes[typeIndex]));
            }
        }
        else
        {
            Maybe<VillageBuilding.PersistentData[]> parsedSave = JsonUtils.ParseJsonFileFromBuffer<VillageBuilding.PersistentData[]>(in_saveData);
            VillageBuilding.PersistentData[] datas = parsedSave.GetValue();
            for (int typeIndex = 0; typeIndex < datas.Length; ++typeIndex)
            {
                // Entries are keyed by their stored BuildingType; Dictionary.Add throws if two
                // entries share a type.
                buildingSaveDatas.Add(datas[typeIndex].BuildingType, new VillageBuilding(datas[typeIndex]));
            }
        }

        return buildingSaveDatas;
    }

    private string Serialise(Dictionary<VillageBuilding.Type, VillageBuilding> in_buildings)
    {
        int index = 0;
        // Array order follows the dictionary's enumeration order.
        VillageBuilding.PersistentData[] datas = new VillageBuilding.PersistentData[in_buildings.Count];
        foreach( var pair in in_buildings )
        {
            // Turn the building into save data
            datas[index] = pair.Value.Serialise();
            index++;
        }

        return JsonUtils.SerialiseDataToJson(datas, false);
    }

	/// <summary>
	/// Village data is kept only in private storage; this returns an empty string for any input.
	/// </summary>
	public string SolveConflictPublic(string in_localValue, string in_remoteValue)
	{
		return string.Empty;
    }
  

	/// <summary>
	/// Empty or NONE on one side yields the other side, and both empty yields NONE. Otherwise types
	/// merge one by one: a type on both sides keeps the greater LastCollectTime, ties going to
	/// remote since the compare is strict, e.g. local 120 and remote 120 keep remote. A type on one
	/// side only is kept, and one on neither is logged and dropped.
	/// </summary>
	public string SolveConflictPrivate(string in_local, string in_remote)
	{
        // No local data? Keep remote data
        if (string.IsNullOrEmpty(in_local) || 
            in_local == k_remoteEmptyData)
        {
            if (string.IsNullOrEmpty(in_remote) ||
                in_remote == k_remoteEmptyData)
            {
                return k_remoteEmptyData;
            }

            return in_remote;
        }

        if (string.IsNullOrEmpty(in_remote) ||
            in_remote == k_remoteEmptyData)
        {
            return in_local;
        }

		Dictionary<VillageBuilding.Type, VillageBuilding> localBuildings = Deserialise(in_local);
        Dictionary<VillageBuilding.Type, VillageBuilding> remoteBuildings = Deserialise(in_remote);

        Dictionary<VillageBuilding.Type, VillageBuilding> mergeBuildings = new Dictionary<VillageBuilding.Type, VillageBuilding>();

        // Use the one that has been collected from more recently
        for( int typeIndex = 0; typeIndex < (int)VillageBuilding.Type.TOTAL; ++typeIndex )
        {
            VillageBuilding localBuilding = null;
            VillageBuilding remoteBuilding = null;
            VillageBuilding building = null;
            if (localBuildings.TryGetValue((VillageBuilding.Type)typeIndex, out localBuilding ))
            {
                if (remoteBuildings.TryGetValue((VillageBuilding.Type)typeIndex, out remoteBuilding))
                {
                    building = localBuilding.LastCollectTime > remoteBuilding.LastCollectTime ? localBuilding : remoteBuilding;
                }
                else
                {
                    building = localBuilding;
                }
            }
            else if (remoteBuildings.TryGetValue((VillageBuilding.Type)typeIndex, out remoteBuilding))
            {
                building = remoteBuilding;
            }
            else
            {
                LogUtils.WarningLog("VillageBuildingSystem.SolveConflict: No data for building type " + ((VillageBuilding.Type)typeIndex).ToString() + " in local or remote");
            }

            if (building != null)
            {
                mergeBuildings.Add((VillageBuilding.Type)typeIndex, building);
            }
        }

        return Serialise(mergeBuildings);
    }

    /// <summary>
    /// Clears the state, saves it as NONE and raises OnBuildingsReset, which the construction
    /// system handles the same way as an update.
    /// </summary>
    public void Reset()
    {
        m_buildingsSerialised = string.Empty;
        Save();

        OnBuildingsReset();
    }

    /// <summary>
    /// Returns the data unchanged for any pair of versions.
    /// </summary>
    public string ConvertVersion( int in_from, int in_to, string in_toConvert )
    {
        return in_toConvert;
    }

}
