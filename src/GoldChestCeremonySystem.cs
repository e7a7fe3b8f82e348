/*
 * Stores how many gold chests the player has opened, under a private online-storage key, and uses
 * that count to judge whether an incoming grind-currency amount reaches the next chest's coin
 * cost. Pull must finish before the count is read, because m_saveData is only created by the pull
 * callbacks, a resolve, or Reset. Each open or reset is pushed immediately through Save. Private
 * conflicts merge by keeping the higher count.
 */
using System;
using System.Linq;
using UnityEngine;

public class GoldChestCeremonySystem : AppSingleton<GoldChestCeremonySystem>, IOnlineStorage
{
    private class SaveData
    {
        public int BoxesOpened;
    }

    private const string k_milenorStorageKey = "GoldChestCeremony";

    private SaveData m_saveData;

    public bool WillGrindAmountTriggerCeremony(int in_amount)
    {
        // Incase we have gone over the limit when buying additional chests
        var index = GetNumberOfChestsOpened() + 1;
        // The index is clamped to the last chest. For example, with 10 chests and 12 opened, the
        // index of 13 becomes 10.
        if (index > GoldChestEconomyMetadata.GetNumberOfChestsInEconomy())
        {
            index = GoldChestEconomyMetadata.GetNumberOfChestsInEconomy();
        }

        var coinsRequired  = GoldChestEconomyMetadata.GetGoldChestValue(index);
        // The balance plus the incoming amount must reach the cost, and being exactly equal
        // triggers the ceremony.
        return AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.GRIND_CURRENCY) + in_amount >= coinsRequired.GetValue().coinsRequired;
    }

    public void OnGoldChestOpened()
    {
        m_saveData.BoxesOpened++;
        Save();
    }

    public int GetNumberOfChestsOpened()
    {
        return m_saveData.BoxesOpened;
    }

    public string GetStorageKey()
    {
        return k_milenorStorageKey;
    }

    public void Pull(Action in_completeDelegate)
    {
        // Both the success and missing-key paths set m_saveData before the completion delegate
        // runs.
        AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate(k_milenorStorageKey, (in_data) =>
        {
            OnPullSuccess(in_data);
            in_completeDelegate();
        }, () =>
        {
            OnPullKeyDoesntExist();
            in_completeDelegate();
        });
    }

    public void OnResolvedPublic(string in_data)
    {
    }

    public void OnResolvedPrivate(string in_data)
    {
        // Empty data leaves the current state untouched.
        if (string.IsNullOrEmpty(in_data) == false)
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
        var result = JsonUtils.ParseJsonFileFromBuffer<SaveData>(in_data);
        // Data that cannot be parsed resets the count to zero.
        m_saveData = result.HasValue() ? result.GetValue() : new SaveData();
    }

    private void OnPullKeyDoesntExist()
    {
        m_saveData = new SaveData();
    }

    public void Save()
    {
        var json = JsonUtils.SerialiseDataToJson(m_saveData, false);
        AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate(k_milenorStorageKey, json);
    }

    public string SolveConflictPublic(string in_localValue, string in_remoteValue)
    {
        // Public data is not used, so public conflicts resolve to an empty string.
        return string.Empty;
    }

    /// <summary>
    /// The side that parses wins. If neither parses, the result is a fresh zero count. If both
    /// parse, the larger count wins, so local 3 and remote 5 give 5.
    /// </summary>
    public string SolveConflictPrivate(string in_local, string in_remote)
    {
        var local = JsonUtils.ParseJsonFileFromBuffer<SaveData>(in_local);
        var remote = JsonUtils.ParseJsonFileFromBuffer<SaveData>(in_remote);

        if (!local.HasValue() && remote.HasValue())
        {
            return in_remote;
        }

        if (local.HasValue() && !remote.HasValue())
        {
            return in_local;
        }

        if (!local.HasValue() && !remote.HasValue())
        {
            var json = JsonUtils.SerialiseDataToJson(new SaveData(), false);
            return json;
        }

        var localData = local.GetValue();
        var remoteData = remote.GetValue();
        var conflictData = new SaveData
        {
            BoxesOpened = Mathf.Max(localData.BoxesOpened, remoteData.BoxesOpened)
        };

        var conflictJson = JsonUtils.SerialiseDataToJson(conflictData, false);
        return conflictJson;
    }

    public void Reset()
    {
        m_saveData = new SaveData();
        Save();
    }

    /// <summary>
    /// There is no conversion between versions, so the data is returned as-is.
    /// </summary>
    public string ConvertVersion(int in_from, int in_to, string in_toConvert)
    {
        return in_toConvert;
    }
}
