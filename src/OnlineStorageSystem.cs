using System;
using System.Collections.Generic;
using Rcs;

/// <summary>
/// Keeps the data of the IOnlineStorage systems under their storage keys: a private copy per
/// account and a public copy that other accounts can read. Saves land in a local cache file at
/// once; a push moves the cache into the stored copy, which is also a file under the persistent
/// data path. A pull that finds an unpushed value beside a different stored one has the owning
/// system resolve the two. The IOnlineStorage systems are the components on this GameObject.
/// </summary>
public class OnlineStorageSystem : AppSingleton<OnlineStorageSystem>
{
    /// <summary>
    /// Which side won a merge for one key, so later merges of related data can take the same side.
    /// </summary>
    public enum ResolutionBias
    {
        NONE,
        LOCAL,
        REMOTE
    }

    /// <summary>
    /// Values saved since the last push, per account.
    /// </summary>
    public class LocalCache
    {
        public Dictionary<string, string> Private = new Dictionary<string, string>();
        public Dictionary<string, string> Public = new Dictionary<string, string>();
    }

    private const string k_localCacheFileName = "OnlineStorageLocal.json";
    private const string k_privateFileName = "OnlineStoragePrivate.json";
    /// <summary>
    /// One file for every account on this device: account id, then key, then value.
    /// </summary>
    private const string k_publicFileName = "OnlineStoragePublic.json";
    private const string k_unknownAccountId = "unknown";

    private string m_accountId = null;
    private LocalCache m_localCache = new LocalCache();
    private Dictionary<string, string> m_storedPrivate = new Dictionary<string, string>();
    private Dictionary<string, Dictionary<string, string>> m_storedPublic = null;
    private Dictionary<string, ResolutionBias> m_resolutionBiases = new Dictionary<string, ResolutionBias>();

    public void SavePrivate(string in_key, string in_data)
    {
        UpdateAccount();
        m_localCache.Private[in_key] = in_data;
        WriteFile(k_localCacheFileName, m_localCache, true);
    }

    public void SavePublic(string in_key, string in_data)
    {
        UpdateAccount();
        m_localCache.Public[in_key] = in_data;
        WriteFile(k_localCacheFileName, m_localCache, true);
    }

    /// <summary>
    /// Calls in_completeDelegate with the data, or in_doesNotExistDelegate when neither the cache
    /// nor the stored copy holds the key. An unpushed value that differs from the stored one is
    /// merged by the system that owns the key, and the merge stays in the cache.
    /// </summary>
    public void PullPrivate(string in_key, Action<string> in_completeDelegate, Action in_doesNotExistDelegate)
    {
        UpdateAccount();

        string localValue;
        string storedValue;
        bool hasLocal = m_localCache.Private.TryGetValue(in_key, out localValue);
        bool hasStored = m_storedPrivate.TryGetValue(in_key, out storedValue);

        if (hasLocal && hasStored && localValue != storedValue)
        {
            IOnlineStorage storage = FindStorage(in_key);
            if (storage != null)
            {
                localValue = storage.SolveConflictPrivate(localValue, storedValue);
                m_localCache.Private[in_key] = localValue;
                WriteFile(k_localCacheFileName, m_localCache, true);
            }
        }

        if (hasLocal)
        {
            in_completeDelegate(localValue);
        }
        else if (hasStored)
        {
            in_completeDelegate(storedValue);
        }
        else
        {
            in_doesNotExistDelegate();
        }
    }

    /// <summary>
    /// Pulls every storage system and calls in_completeDelegate once the last one has finished.
    /// </summary>
    public void PullAllPrivate(Action in_completeDelegate)
    {
        IOnlineStorage[] storages = GetComponents<IOnlineStorage>();
        int remaining = storages.Length;

        if (remaining == 0)
        {
            in_completeDelegate();
            return;
        }

        for (int i = 0; i < storages.Length; ++i)
        {
            storages[i].Pull(() =>
            {
                --remaining;
                if (remaining == 0)
                {
                    in_completeDelegate();
                }
            });
        }
    }

    public void PushPrivate(Action in_completeDelegate)
    {
        UpdateAccount();

        foreach (KeyValuePair<string, string> pair in m_localCache.Private)
        {
            m_storedPrivate[pair.Key] = pair.Value;
        }
        m_localCache.Private.Clear();

        WriteFile(k_privateFileName, m_storedPrivate, true);
        WriteFile(k_localCacheFileName, m_localCache, true);

        IOnlineStorage[] storages = GetComponents<IOnlineStorage>();
        for (int i = 0; i < storages.Length; ++i)
        {
            storages[i].OnPushedPrivate();
        }

        in_completeDelegate();
    }

    public void PushPublic(Action in_completeDelegate)
    {
        UpdateAccount();

        Dictionary<string, string> accountData;
        if (!m_storedPublic.TryGetValue(m_accountId, out accountData))
        {
            accountData = new Dictionary<string, string>();
            m_storedPublic.Add(m_accountId, accountData);
        }

        foreach (KeyValuePair<string, string> pair in m_localCache.Public)
        {
            accountData[pair.Key] = pair.Value;
        }
        m_localCache.Public.Clear();

        WriteFile(k_publicFileName, m_storedPublic, false);
        WriteFile(k_localCacheFileName, m_localCache, true);

        IOnlineStorage[] storages = GetComponents<IOnlineStorage>();
        for (int i = 0; i < storages.Length; ++i)
        {
            storages[i].OnPushedPublic();
        }

        in_completeDelegate();
    }

    /// <summary>
    /// Reads the pushed public value of in_key for each account that has one; accounts without one
    /// are left out of the answer.
    /// </summary>
    public void PullOthersPublic(string[] in_accountIds, string in_key, ServiceStorage.DataByAccountIdGetCallback in_successDelegate, ServiceStorage.DataGetErrorCallback in_failDelegate)
    {
        UpdateAccount();

        StringDict values = new StringDict();
        for (int i = 0; i < in_accountIds.Length; ++i)
        {
            Dictionary<string, string> accountData;
            string value;
            if (m_storedPublic.TryGetValue(in_accountIds[i], out accountData) && accountData.TryGetValue(in_key, out value))
            {
                values.Add(in_accountIds[i], value);
            }
        }

        in_successDelegate(in_key, values);
    }

    public ResolutionBias GetResolutionBias(string in_key)
    {
        ResolutionBias bias;
        return m_resolutionBiases.TryGetValue(in_key, out bias) ? bias : ResolutionBias.NONE;
    }

    public void SetResolutionBias(string in_key, ResolutionBias in_bias)
    {
        m_resolutionBiases[in_key] = in_bias;
    }

    private IOnlineStorage FindStorage(string in_key)
    {
        IOnlineStorage[] storages = GetComponents<IOnlineStorage>();
        for (int i = 0; i < storages.Length; ++i)
        {
            if (storages[i].GetStorageKey() == in_key)
            {
                return storages[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Reloads the per-account files whenever the signed-in account differs from the one loaded.
    /// </summary>
    private void UpdateAccount()
    {
        if (m_storedPublic == null)
        {
            m_storedPublic = ReadFile<Dictionary<string, Dictionary<string, string>>>(k_publicFileName, false);
        }

        string accountId = GetAccountId();
        if (accountId == m_accountId)
        {
            return;
        }

        m_accountId = accountId;
        m_localCache = ReadFile<LocalCache>(k_localCacheFileName, true);
        m_storedPrivate = ReadFile<Dictionary<string, string>>(k_privateFileName, true);
        m_resolutionBiases.Clear();
    }

    private string GetAccountId()
    {
        LocalUserSystem localUserSystem = AppSingleton<LocalUserSystem>.GetInstance();
        return (localUserSystem != null) ? localUserSystem.GetAccountId().GetValueOrDefault(k_unknownAccountId) : k_unknownAccountId;
    }

    private string GetFileName(string in_fileName, bool in_perAccount)
    {
        return in_perAccount ? string.Format("{0}_{1}", m_accountId, in_fileName) : in_fileName;
    }

    private T ReadFile<T>(string in_fileName, bool in_perAccount) where T : new()
    {
        string fileName = GetFileName(in_fileName, in_perAccount);
        if (TextFileUtils.DoesFileExist(fileName, TextFileUtils.Location.PERSISTENT))
        {
            Maybe<T> data = JsonUtils.ParseJsonFileFromBuffer<T>(TextFileUtils.ReadFromFilePossiblyEncrypted(fileName, TextFileUtils.Location.PERSISTENT));
            if (data.HasValue() && data.GetValue() != null)
            {
                return data.GetValue();
            }
        }

        return new T();
    }

    private void WriteFile<T>(string in_fileName, T in_data, bool in_perAccount)
    {
        JsonUtils.SaveDataToJsonFileOnDevice(GetFileName(in_fileName, in_perAccount), in_data);
    }
}
