/// <summary>
/// Keeps per-friend energy request cooldowns as end times in server Unix time, stored privately
/// under one online storage key. Pull loads the stored JSON, and a missing key resets and saves
/// empty data. AddNewEnergyRequestTimer adds a timer and saves, and Save first drops expired
/// timers. When local and remote copies differ, SolveConflictPrivate merges them through
/// Data.Combine, and OnResolvedPrivate loads the merged result.
/// </summary>
public class FriendsStorageSystem : AppSingleton<FriendsStorageSystem>, IOnlineStorage
{
    //Sub-classes/structs
    public class Data
    {
        public Data() { }

        /// <summary>
        /// Keys are friend player ids; values are the server Unix time at which each cooldown ends.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, long> EnergyRequestTimers
        {
            get { return m_energyRequestTimers; }
            set { m_energyRequestTimers = value; }
        } 
        private System.Collections.Generic.Dictionary<string, long> m_energyRequestTimers = new System.Collections.Generic.Dictionary<string, long>();

        /// <summary>
        /// Combine merges two storage datasets, keeping the lesser of the two timers (the lesser being the one that expires soonest).
        /// </summary>
        public static Data Combine(Data in_a, Data in_b)
        {
            Data data = new Data();

            // The loop body runs twice, with the inputs swapped after the first pass. Pass one
            // keeps, for every key of in_a, the smaller of its value and in_b's, or its own value
            // if in_b lacks the key. Pass two adds the keys found only in in_b. Example:
            // a={x:100,y:50}, b={x:80,z:30} gives x:80, y:50, z:30.
            for(int i = 0; i < 2; ++i)
            {
                //do both dictionaries - compare each timer with the one for the same key in the other dictionary
                foreach(System.Collections.Generic.KeyValuePair<string, long> keyValue in in_a.m_energyRequestTimers)
                {
                    bool  hasData = data.m_energyRequestTimers.ContainsKey(keyValue.Key);

                    //When we swap lists, make sure we dont compare entries we've already added
                    if(i > 0 && hasData)
                    {
                        // Keys shared by both inputs already received their minimum in the first
                        // pass.
                        continue;
                    }

                    // we will add the lesser of the two timers
                    long  timerToBeat = long.MaxValue;
                    if (!in_b.m_energyRequestTimers.TryGetValue(keyValue.Key, out timerToBeat))
                    {
                        // TryGetValue sets the out value to 0 on a miss, so MaxValue is restored
                        // here; otherwise a key missing from in_b would merge as 0.
                        timerToBeat = long.MaxValue;
                    }
                    DictionaryUtils.AddOrUpdate<string, long>(data.m_energyRequestTimers, keyValue.Key, keyValue.Value < timerToBeat ? keyValue.Value : timerToBeat);
                }


                //Do it again for the other dictionary!
                Data swap = in_a;
                in_a = in_b;
                in_b = swap;
            }

            return data;
        }
    }
    //Consts
    private const string  k_storageKey                                = "CollectiveFriendStorage";

    //Members
    private Data          m_saveData                                  = new Data();

    // removes any timers that have expired
    private void ClearExpiredTimers()
    {
        // A timer whose end time is at or before the current server time counts as expired.
        long  pastTime   = AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp();
        var   removeKeys = new System.Collections.Generic.List<string>();

        // remove any timers that are expired
        foreach (var kvp in m_saveData.EnergyRequestTimers)
        {
            if (kvp.Value <= pastTime)
            {
                removeKeys.Add(kvp.Key);
            }
        }

        // Removal waits until enumeration ends, because changing a Dictionary while iterating it
        // throws InvalidOperationException.
        for (int i = 0; i < removeKeys.Count; ++i)
        {
            m_saveData.EnergyRequestTimers.Remove(removeKeys[i]);
        }
    }


    /// <summary>
    /// Returns the live dictionary, so changes made through it are included in the next Save.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, long> GetEnergyRequestTimers()
    {
        return m_saveData.EnergyRequestTimers;
    }

    public long GetTimerEndTime(string in_hatchID)
    {
        if (m_saveData.EnergyRequestTimers.ContainsKey(in_hatchID))
        {
            return m_saveData.EnergyRequestTimers[in_hatchID];
        }

        // 0 means no timer exists for that id.
        return 0L;
    }

    public void AddNewEnergyRequestTimer(string in_hatchId)
    {
        // check we are dont reset the timer of an already existing timer
        if (!m_saveData.EnergyRequestTimers.ContainsKey(in_hatchId))
        {
            // The cooldown from GeneralEconomyMetadata is passed as the second argument of
            // ConvertToUnixValue and added to the current server time.
            long  endTime = AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp() + AppSingleton<ServerTime>.GetInstance().ConvertToUnixValue(0, GeneralEconomyMetadata.GetEnergyRequestCooldown(), 0, 0);
            m_saveData.EnergyRequestTimers.Add(in_hatchId, endTime);
            Save();
        }
        else
        {
            // An existing timer is kept unchanged rather than restarted.
            LogUtils.WarningLog("FriendStorageSystem::AddNewEnergyRequestTimer - key already exists for id: " + in_hatchId);
        }
    }


    //Functions
    public string GetStorageKey()
    {
        return k_storageKey;
    }

    /// <summary>
    /// The delegate runs after either callback has updated state; a missing key goes through Reset,
    /// which also saves.
    /// </summary>
    public void Pull(System.Action in_completeDelegate)
    {
        AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate
        (
            GetStorageKey(),
            (string in_data) =>
            {
                OnPullSuccess(in_data);
                in_completeDelegate();
            },
            () =>
            {
                OnPullKeyDoesntExist();
                in_completeDelegate();
            }
        );
    }

    public void Save()
    {
        // Pruning first means expired timers are never written to storage.
        ClearExpiredTimers();
        string dataString = JsonUtils.SerialiseDataToJson(m_saveData, false);
        AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate(GetStorageKey(), dataString);
    }

    public string SolveConflictPublic(string in_localValue, string in_remoteValue)
    {
        // Only private storage is read and written here; public conflicts resolve to an empty
        // string.
        return string.Empty;
    }

    public string SolveConflictPrivate(string in_local, string in_remote)
    {
        //Load both files
        Maybe<Data>     localFile = JsonUtils.ParseJsonFileFromBuffer<Data>(in_local);
        Maybe<Data>     cloudFile = JsonUtils.ParseJsonFileFromBuffer<Data>(in_remote);

        // When only one side parses, that side's raw string wins; when neither parses, a
        // serialised empty Data is returned.
        if(!localFile.HasValue() && cloudFile.HasValue())
        {
            return in_remote;
        }
        else if(localFile.HasValue() && !cloudFile.HasValue())
        {
            return in_local;
        }
        else if(!localFile.HasValue() && !cloudFile.HasValue())
        {
            return JsonUtils.SerialiseDataToJson(new Data(), false);
        }

        //From here onwards both values have been parsed
        Data    local = localFile.GetValue();
        Data    cloud = cloudFile.GetValue();

        //Combine in new way
        Data    toSave = Data.Combine(local, cloud);

        return JsonUtils.SerialiseDataToJson(toSave, false);
    }

    /// <summary>
    /// Clears all timers and saves the empty set, which overwrites the stored copy.
    /// </summary>
    public void Reset()
    {
        if(m_saveData == null)
        {
            m_saveData = new Data();
        }
        else
        {
            m_saveData.EnergyRequestTimers.Clear();
        }

        Save();
    }

    public void OnResolvedPublic(string in_data)
    {
    }

    public void OnResolvedPrivate(string in_data)
    {
        // An empty resolved value leaves the current data in place.
        if( ! string.IsNullOrEmpty( in_data ) )
        {
            OnPullSuccess(in_data);
        }
    }

    public void OnPushedPublic()
    {

    }

    public void OnPushedPrivate()
    {

    }
    public void OnPullSuccess(string in_data)
    {
        Maybe<Data>     localFile = JsonUtils.ParseJsonFileFromBuffer<Data>(in_data);

        //save data
        if(localFile.HasValue())
        {
            // Unparseable data is ignored and the previous timers remain.
            m_saveData = localFile.GetValue();
        }
    }

    private void OnPullKeyDoesntExist()
    {
        Reset();
    }

    public string ConvertVersion(int in_from, int in_to, string in_toConvert)
    {
        // Data is returned unchanged for any pair of versions.
        return in_toConvert;
    }
}
