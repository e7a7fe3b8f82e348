using System;
using System.Collections.Generic;
using System.Linq;
using Rcs;
using UnityEngine;

/// <summary>
/// Keeps the data of the IOnlineStorage systems (every live component that implements it) under
/// their storage keys in the Rcs storage service: a private copy per account and a public copy that
/// other accounts can read. Saves are held in a local cache file until a push sends them; a pull
/// that finds an unpushed value beside a different stored one has the owning system resolve the
/// two, and the merge waits in the cache for the next push.
/// </summary>
public class OnlineStorageSystem : AppSingleton<OnlineStorageSystem>, IMilenorSystem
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
    /// Values saved since the last push.
    /// </summary>
    public class LocalCache
    {
        public Dictionary<string, string> Private = new Dictionary<string, string>();
        public Dictionary<string, string> Public = new Dictionary<string, string>();
    }

    private const string k_localCacheFileName = "OnlineStorageCache.json";
    private const string k_unknownAccountId = "unknown";

    private ServiceStorage m_storage = null;
    private string m_accountId = null;
    private LocalCache m_localCache = new LocalCache();
    private Dictionary<string, ResolutionBias> m_resolutionBiases = new Dictionary<string, ResolutionBias>();

    public void Init(ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        OnServiceManagerChanged(in_serviceManager);
        in_completeDelegate();
    }

    public void InitPostSession(ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        in_completeDelegate();
    }

    public void OnLocalUserChanged(string in_accountId, LocalUserSystem.AccountStatus in_status)
    {
        UpdateAccount();
    }

    public void OnServiceManagerChanged(ServiceManager in_serviceManager)
    {
        m_storage = (in_serviceManager != null) ? in_serviceManager.GetServiceStorage() : null;
    }

    public void SavePrivate(string in_key, string in_data)
    {
        UpdateAccount();
        m_localCache.Private[in_key] = in_data;
        WriteLocalCache();
    }

    public void SavePublic(string in_key, string in_data)
    {
        UpdateAccount();
        m_localCache.Public[in_key] = in_data;
        WriteLocalCache();
    }

    /// <summary>
    /// Calls in_completeDelegate with the data, or in_doesNotExistDelegate when neither the cache
    /// nor the storage service holds the key.
    /// </summary>
    public void PullPrivate(string in_key, Action<string> in_completeDelegate, Action in_doesNotExistDelegate)
    {
        UpdateAccount();

        if (m_storage == null)
        {
            OnPrivateValuePulled(in_key, Maybe<string>.None(), in_completeDelegate, in_doesNotExistDelegate);
            return;
        }

        m_storage.GetPrivateData(in_key,
            (string in_pulledKey, string in_value) =>
            {
                OnPrivateValuePulled(in_key, Maybe<string>.Some(in_value), in_completeDelegate, in_doesNotExistDelegate);
            },
            (string in_pulledKey, Storage.ErrorCode in_errorCode) =>
            {
                if (in_errorCode != Storage.ErrorCode.ErrorNoSuchKey)
                {
                    LogUtils.WarningLog(string.Format("OnlineStorageSystem::PullPrivate - {0}: {1}", in_key, in_errorCode));
                }
                OnPrivateValuePulled(in_key, Maybe<string>.None(), in_completeDelegate, in_doesNotExistDelegate);
            });
    }

    /// <summary>
    /// Pulls every storage system and calls in_completeDelegate once the last one has finished.
    /// </summary>
    public void PullAllPrivate(Action in_completeDelegate)
    {
        IOnlineStorage[] storages = GetStorages();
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

    /// <summary>
    /// Sends the cached private values; those the service refuses stay cached for the next push.
    /// in_completeDelegate always runs.
    /// </summary>
    public void PushPrivate(Action in_completeDelegate)
    {
        UpdateAccount();
        Push(m_localCache.Private, false, () =>
        {
            IOnlineStorage[] storages = GetStorages();
            for (int i = 0; i < storages.Length; ++i)
            {
                storages[i].OnPushedPrivate();
            }
            in_completeDelegate();
        });
    }

    public void PushPublic(Action in_completeDelegate)
    {
        UpdateAccount();
        Push(m_localCache.Public, true, () =>
        {
            IOnlineStorage[] storages = GetStorages();
            for (int i = 0; i < storages.Length; ++i)
            {
                storages[i].OnPushedPublic();
            }
            in_completeDelegate();
        });
    }

    /// <summary>
    /// Reads one pushed public value of several accounts; accounts without one are left out.
    /// </summary>
    public void PullOthersPublic(string[] in_accountIds, string in_key, ServiceStorage.DataByAccountIdGetCallback in_successDelegate, ServiceStorage.DataGetErrorCallback in_failDelegate)
    {
        if (m_storage == null)
        {
            in_failDelegate(in_key, Storage.ErrorCode.ErrorNetworkFailure);
            return;
        }

        m_storage.GetPublicDataByAccountIds(in_accountIds, in_key, in_successDelegate, in_failDelegate);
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

    private void OnPrivateValuePulled(string in_key, Maybe<string> in_storedValue, Action<string> in_completeDelegate, Action in_doesNotExistDelegate)
    {
        string localValue;
        if (m_localCache.Private.TryGetValue(in_key, out localValue))
        {
            if (in_storedValue.HasValue() && in_storedValue.GetValue() != localValue)
            {
                IOnlineStorage storage = FindStorage(in_key);
                if (storage != null)
                {
                    localValue = storage.SolveConflictPrivate(localValue, in_storedValue.GetValue());
                    m_localCache.Private[in_key] = localValue;
                    WriteLocalCache();
                }
            }
            in_completeDelegate(localValue);
        }
        else if (in_storedValue.HasValue())
        {
            in_completeDelegate(in_storedValue.GetValue());
        }
        else
        {
            in_doesNotExistDelegate();
        }
    }

    /// <summary>
    /// A value saved again while its push is under way stays cached.
    /// </summary>
    private void Push(Dictionary<string, string> in_values, bool in_isPublic, Action in_completeDelegate)
    {
        if (m_storage == null || in_values.Count == 0)
        {
            in_completeDelegate();
            return;
        }

        List<KeyValuePair<string, string>> toPush = new List<KeyValuePair<string, string>>(in_values);
        int remaining = toPush.Count;
        Action onOneDone = () =>
        {
            --remaining;
            if (remaining == 0)
            {
                WriteLocalCache();
                in_completeDelegate();
            }
        };

        for (int i = 0; i < toPush.Count; ++i)
        {
            KeyValuePair<string, string> pair = toPush[i];
            ServiceStorage.DataSetCallback onSet = (string in_key) =>
            {
                string cachedValue;
                if (in_values.TryGetValue(pair.Key, out cachedValue) && cachedValue == pair.Value)
                {
                    in_values.Remove(pair.Key);
                }
                onOneDone();
            };
            ServiceStorage.DataSetErrorCallback onError = (string in_key, Storage.ErrorCode in_errorCode) =>
            {
                LogUtils.WarningLog(string.Format("OnlineStorageSystem::Push - {0}: {1}", pair.Key, in_errorCode));
                onOneDone();
            };

            if (in_isPublic)
            {
                m_storage.SetPublicData(pair.Key, pair.Value, onSet, onError);
            }
            else
            {
                m_storage.SetPrivateData(pair.Key, pair.Value, onSet, onError);
            }
        }
    }

    /// <summary>
    /// The first of each type: a reloaded boot scene's second copies are only destroyed at the end of its first frame.
    /// </summary>
    private static IOnlineStorage[] GetStorages()
    {
        return FindObjectsOfType<MonoBehaviour>().OfType<IOnlineStorage>().GroupBy(s => s.GetType()).Select(g => g.First()).ToArray();
    }

    private IOnlineStorage FindStorage(string in_key)
    {
        IOnlineStorage[] storages = GetStorages();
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
    /// Reloads the cache whenever the signed-in account differs from the one it was loaded for.
    /// </summary>
    private void UpdateAccount()
    {
        LocalUserSystem localUserSystem = AppSingleton<LocalUserSystem>.GetInstance();
        string accountId = (localUserSystem != null) ? localUserSystem.GetAccountId().GetValueOrDefault(k_unknownAccountId) : k_unknownAccountId;
        if (accountId == m_accountId)
        {
            return;
        }

        m_accountId = accountId;
        m_resolutionBiases.Clear();
        m_localCache = new LocalCache();

        string fileName = GetLocalCacheFileName();
        if (TextFileUtils.DoesFileExist(fileName, TextFileUtils.Location.PERSISTENT))
        {
            Maybe<LocalCache> cache = JsonUtils.ParseJsonFileFromBuffer<LocalCache>(TextFileUtils.ReadFromFilePossiblyEncrypted(fileName, TextFileUtils.Location.PERSISTENT));
            if (cache.HasValue() && cache.GetValue() != null && cache.GetValue().Private != null && cache.GetValue().Public != null)
            {
                m_localCache = cache.GetValue();
            }
        }
    }

    private void WriteLocalCache()
    {
        JsonUtils.SaveDataToJsonFileOnDevice(GetLocalCacheFileName(), m_localCache);
    }

    private string GetLocalCacheFileName()
    {
        return string.Format("{0}_{1}", m_accountId, k_localCacheFileName);
    }
}
