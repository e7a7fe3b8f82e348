/*
 * Keeps a handful of per-device flags, counters and Digimarc payload records in one SaveData
 * object. GetData loads it from a persistent JSON file on first use, and every setter rewrites the
 * whole file through Save. Because getters and setters both go through GetData, whichever call
 * comes first does the load, and a missing or unreadable file simply starts from defaults.
 * Digimarc rewards are keyed by their enum names, and the chest time is turned into UTC when it is
 * stored.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Small device-local flags and counters that belong to no other system. Everything is kept in one
/// file under the persistent data path, loaded on first use and written again on every change.
/// </summary>
public class MiscellaneousStorage : AppSingleton<MiscellaneousStorage>
{
    private const string k_fileName = "MiscellaneousStorage.json";
    /// <summary>
    /// Stored with the rated flag, so a new version asks for a rating again.
    /// </summary>
    private const string k_marketingVersion = "2.6.2";

    /// <summary>
    /// Public fields so the JSON writer and reader can rebuild it. The chest time is stored as UTC
    /// ticks, zero meaning never set.
    /// </summary>
    public class SaveData
    {
        /// <summary>
        /// Keyed by the reward's ToString name, so renaming a reward enum member leaves its old
        /// entry unread, and that reward then reads as not detected.
        /// </summary>
        public Dictionary<string, bool> DigimarcPayloadsDetected = new Dictionary<string, bool>();
        public Dictionary<string, bool> DigimarcPayloadsViewed = new Dictionary<string, bool>();
        public string[] PendingDigimarcPayloads = new string[0];
        public bool HasSeenPigIslandUnlockedPanel;
        public bool NewPlayableIslandContent;
        public string WaitingIslandUnlockNotification = string.Empty;
        public bool HasRatedApp;
        public string LastKnownMarketingVersion = string.Empty;
        public long LastChestReadyTicks;
        public int PendingTimedRewardChests;
    }

    /// <summary>
    /// Null until the first GetData call; after that it is the single copy every getter and setter
    /// works on.
    /// </summary>
    private SaveData m_saveData = null;

    private SaveData GetData()
    {
        if (m_saveData == null)
        {
            Maybe<SaveData> loaded = Maybe<SaveData>.None();
            if (TextFileUtils.DoesFileExist(k_fileName, TextFileUtils.Location.PERSISTENT))
            {
                loaded = JsonUtils.ParseJsonFileFromBuffer<SaveData>(TextFileUtils.ReadFromFilePossiblyEncrypted(k_fileName, TextFileUtils.Location.PERSISTENT));
            }
            // A missing file and a parse that yields None both end in a fresh SaveData, which the
            // next setter's Save writes over the file.
            m_saveData = loaded.GetValueOrDefault(new SaveData());
        }

        return m_saveData;
    }

    private void Save()
    {
        // Writes the whole SaveData, so one setter call also stores every other value held in
        // memory.
        JsonUtils.SaveDataToJsonFileOnDevice(k_fileName, GetData());
    }

    public bool GetDigimarcPayloadSuccessfullyDetected(DigimarcStateSystem.DigimarcReward in_reward)
    {
        bool detected;
        // An absent key and a stored false both read as false.
        return GetData().DigimarcPayloadsDetected.TryGetValue(in_reward.ToString(), out detected) && detected;
    }

    public void SetDigimarcPayloadSuccessfullyDetected(DigimarcStateSystem.DigimarcReward in_reward, bool in_detected)
    {
        GetData().DigimarcPayloadsDetected[in_reward.ToString()] = in_detected;
        Save();
    }

    public bool GetDigimarcPayloadSuccessfullyViewed(DigimarcStateSystem.DigimarcReward in_reward)
    {
        bool viewed;
        return GetData().DigimarcPayloadsViewed.TryGetValue(in_reward.ToString(), out viewed) && viewed;
    }

    public void SetDigimarcPayloadSuccessfullyViewed(DigimarcStateSystem.DigimarcReward in_reward, bool in_viewed)
    {
        GetData().DigimarcPayloadsViewed[in_reward.ToString()] = in_viewed;
        Save();
    }

    /// <summary>
    /// Stored top of the stack first.
    /// </summary>
    public void SetPendingDigimarcPayloads(Stack<DigimarcStateSystem.DigimarcReward> in_pendingPayloads)
    {
        GetData().PendingDigimarcPayloads = Array.ConvertAll(in_pendingPayloads.ToArray(), element => element.ToString());
        Save();
    }

    public bool GetHasSeenPigIslandUnlockedPanel()
    {
        return GetData().HasSeenPigIslandUnlockedPanel;
    }

    public void SetHasSeenPigsIslandUnlockedPanel(bool in_seen)
    {
        GetData().HasSeenPigIslandUnlockedPanel = in_seen;
        Save();
    }

    public bool GetNewPlayableIslandContent()
    {
        return GetData().NewPlayableIslandContent;
    }

    public void SetNewPlayableIslandContent(bool in_new)
    {
        GetData().NewPlayableIslandContent = in_new;
        Save();
    }

    /// <summary>
    /// None when no island is waiting; setting an empty string clears it.
    /// </summary>
    public Maybe<string> TryGetWaitingIslandUnlockNotification()
    {
        string island = GetData().WaitingIslandUnlockNotification;
        return string.IsNullOrEmpty(island) ? Maybe<string>.None() : Maybe<string>.Some(island);
    }

    public void SetWaitingIslandUnlockNotification(string in_islandName)
    {
        // Null is stored as an empty string, so passing null also clears the notification and the
        // getter then returns None.
        GetData().WaitingIslandUnlockNotification = (in_islandName != null) ? in_islandName : string.Empty;
        Save();
    }

    public bool HasRatedApp()
    {
        return GetData().HasRatedApp;
    }

    public void SetHasRatedApp(bool in_hasRated)
    {
        GetData().HasRatedApp = in_hasRated;
        // Overwrites the stored version with the constant on every call, whether the flag is set
        // or cleared.
        GetData().LastKnownMarketingVersion = k_marketingVersion;
        Save();
    }

    public string GetLastKnownMarketingVersion()
    {
        return GetData().LastKnownMarketingVersion;
    }

    public Maybe<DateTime> GetLastChestReadyTime()
    {
        long ticks = GetData().LastChestReadyTicks;
        // Only positive ticks count as set, and the time comes back with UTC kind.
        return (ticks > 0) ? Maybe<DateTime>.Some(new DateTime(ticks, DateTimeKind.Utc)) : Maybe<DateTime>.None();
    }

    public void SetLastChestReadyTime(DateTime in_time)
    {
        // ToUniversalTime treats an Unspecified-kind time as local, so a local 14:00 on a UTC+2
        // device is stored as 12:00 UTC.
        GetData().LastChestReadyTicks = in_time.ToUniversalTime().Ticks;
        Save();
    }

    public int GetPendingTimedRewardChests()
    {
        return GetData().PendingTimedRewardChests;
    }

    public void SetPendingTimedRewardChests(int in_count)
    {
        GetData().PendingTimedRewardChests = in_count;
        Save();
    }
}
