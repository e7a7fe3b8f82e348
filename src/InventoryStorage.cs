/*
 * Tracks how many of each item type the player holds and keeps that record in step with online
 * private storage. A type's count is a base amount plus a plain delta, clamped against the economy
 * limit, plus a protected delta that can carry it past the limit. GetAmount combines these parts,
 * and AddItem and RemoveItem mostly change the deltas before saving and raising
 * OnInventoryUpdated. Pull replaces the record on success and folds the deltas into the base,
 * while SolveConflict merges a local and a remote copy by summing both sides' deltas onto the
 * remote base. A separate in-memory display delta lets the UI show less than the real amount until
 * AddItemToDisplay releases it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class InventoryStorage
{
    /// <summary>
    /// Raised with the amount before a change and the computed amount after it, and only when
    /// something was actually added or removed.
    /// </summary>
    public delegate void InventoryUpdatedDelegate(InventoryItemType in_type, int in_oldAmount, int in_newAmount);

    

    /// <summary>
    /// Gates Pull and Save; while it is false both return at once. AddStartingAmounts relies on
    /// this to suppress saving during its loop.
    /// </summary>
    private bool m_backupToStorage;
    /// <summary>
    /// Key under which Save and Pull address online storage; it stays empty until EnableBackups
    /// sets it.
    /// </summary>
    private string m_milenorStorageKey = string.Empty;
    private LocalSaveData m_saveData = new LocalSaveData();
    /// <summary>
    /// Set when storage has no record yet, and consumed by the next Update call, which performs the
    /// save.
    /// </summary>
    private bool m_shouldSave;
    /// <summary>
    /// Held only in memory, outside m_saveData, so it is neither saved nor merged. Every write
    /// keeps it at zero or below, so GetDisplayAmount never exceeds GetAmount.
    /// </summary>
    private Dictionary<InventoryItemType, int> m_displayDeltaAmounts = new Dictionary<InventoryItemType, int>();
    

    /// <summary>
    /// Starts with an empty handler so the class can raise the event without a null check when no
    /// one has subscribed.
    /// </summary>
    public event InventoryUpdatedDelegate OnInventoryUpdated = (in_type, in_oldAmount, in_newAmount) => {};

    //Deltas are used when this items value needs to remain the same between local and storage versions (like negative currencies).
    private int GetDeltaAmount(InventoryItemType in_itemType)
    {
        int amount = 0;
        // A missing entry leaves amount at 0, so a type that was never touched reads as having no
        // delta.
        m_saveData.m_deltaAmounts.TryGetValue(in_itemType, out amount);
        return amount;
    }

    //Used when the toptal value MUST be in some range. It will go onto the amount over the delta amount (max/min values).  Non-delta version is to
    //just increase or subtract a value within these ranges (like xp)
    private int GetProtectedDeltaAmount(InventoryItemType in_itemType)
    {
        int amount = 0;
        m_saveData.m_protectedDeltaAmounts.TryGetValue(in_itemType, out amount);
        return amount;
    }

    /// <summary>
    /// Base amount plus delta, kept between zero and the larger of the limit and the base, then
    /// the protected delta on top with a floor of zero; the same sum SolveConflict stores.
    /// </summary>
    public int GetAmount(InventoryItemType in_itemType)
    {
        int baseAmount = m_saveData.m_amounts.GetValueOrDefault(in_itemType, 0);
        // Example: base 10, delta -3 and limit 8 give min(max(7, 0), max(8, 10)) = 7, and a
        // protected delta of 5 then makes 12. Because the cap is the larger of the limit and the
        // base, a base already above the limit is not cut down when the delta is zero.
        int amount = Mathf.Min(Mathf.Max(baseAmount + GetDeltaAmount(in_itemType), 0), Mathf.Max(GetLimit(in_itemType), baseAmount));

        return Mathf.Max(amount + GetProtectedDeltaAmount(in_itemType), 0);
    }

    public int GetDisplayAmount(InventoryItemType in_itemType)
    {
        int actualAmount = GetAmount(in_itemType);
        // A missing entry counts as zero, so the display matches the real amount unless something
        // was withheld.
        int deltaAmount = DictionaryUtils.TryGetValue(m_displayDeltaAmounts, in_itemType) ?? 0;

        return actualAmount + deltaAmount;
    }

    public void ClearDisplayDeltaAmounts()
    {
        m_displayDeltaAmounts.Clear();
    }

    public Maybe<DateTime> GetLastAddedTime(InventoryItemType in_itemType)
    {
        DateTime lastAddedTime;

        // Only AddItem records this time. Reset, or a pull whose record lacks the entry, removes
        // it and gives None.
        if(m_saveData.m_lastAddedTimes.TryGetValue(in_itemType, out lastAddedTime))
        {
            return Maybe<DateTime>.Some(lastAddedTime);
        }
        
        return Maybe<DateTime>.None();
    }

    /// <summary>
    /// The limit comes from economy metadata rather than the save data, so a change to it affects
    /// GetAmount's clamp and GetSpace together.
    /// </summary>
    public int GetLimit(InventoryItemType in_itemType)
    {
        return InventoryEconomyMetadata.GetMaxAmount(in_itemType);
    }

    public bool HasSpace(InventoryItemType in_itemType, int in_amountToAdd = 1)
    {
        return GetSpace(in_itemType) >= in_amountToAdd;
    }

    public int GetSpace(InventoryItemType in_itemType)
    {
        int amount = GetAmount(in_itemType);
        int limit = GetLimit(in_itemType);

        // Never negative: an amount pushed over the limit by a protected delta, such as 14 against
        // a limit of 10, reports 0 space rather than -4.
        return Mathf.Max(limit - amount, 0);
    }

    //Return amount actually added
    public int AddItem(InventoryItemType in_itemType, int in_amountToAdd = 1, bool in_overrideLimit = false, bool in_addToBase = false, bool in_withholdFromDisplay = false)
    {
        // Without the override the request is capped to the free space: with limit 10 and amount
        // 9, asking for 5 adds 1. With the override, all 5 are taken.
        int amountToAdd = in_overrideLimit ? in_amountToAdd : Mathf.Min(GetSpace(in_itemType), in_amountToAdd);

        int oldAmount = GetAmount(in_itemType);
        int oldDelta = GetDeltaAmount(in_itemType);
        int oldProtectedDelta = GetProtectedDeltaAmount(in_itemType);

        int newAmount = oldAmount + amountToAdd;
        int newDelta = oldDelta + (in_overrideLimit ? 0 : amountToAdd); //if we are overriding the limit, this is a protected delta amount
        int newProtectedDelta = oldProtectedDelta + (in_overrideLimit ? amountToAdd : 0);

        // Both times are recorded before the amount check, so they update even when the item is
        // full and nothing is added. The times come from the server clock.
        DateTime now = AppSingleton<ServerTime>.GetInstance().GetServerDateTime();
        m_saveData.m_lastAddedTimes.AddOrUpdate(in_itemType, now);
        m_saveData.m_lastChangedTimes.AddOrUpdate(in_itemType, now);

        if (amountToAdd > 0)
        {
            if (in_addToBase)
            {
                // Writes the full new total, base and deltas combined, as the base and leaves the
                // deltas as they are.
                m_saveData.m_amounts.AddOrUpdate(in_itemType, newAmount);
            }
            else
            {
                if (in_overrideLimit)
                {
                    // The protected delta is added after GetAmount's limit clamp, so this can
                    // carry the total past the limit: with limit 10 and amount 9, adding 5 gives
                    // 14.
                    m_saveData.m_protectedDeltaAmounts.AddOrUpdate(in_itemType, newProtectedDelta);
                }
                else
                {
                    m_saveData.m_deltaAmounts.AddOrUpdate(in_itemType, newDelta);
                }
            }

            if (in_withholdFromDisplay)
            {
                int existingDisplayDelta = DictionaryUtils.TryGetValue(m_displayDeltaAmounts, in_itemType) ?? 0;
                // Lowers the display delta by the amount added, so GetDisplayAmount keeps showing
                // the old total; adding 5 to an existing delta of 0 stores -5.
                m_displayDeltaAmounts.AddOrUpdate(in_itemType, existingDisplayDelta - amountToAdd);
            }
        
            Save();
        
            OnInventoryUpdated(in_itemType, oldAmount, newAmount);
        }
                    
        // Returned even when nothing was stored; a negative request comes back as that negative
        // number.
        return amountToAdd;
    }

    public int AddPayout(Payout in_payout)
    {
        // Payouts always respect the limit: any part beyond the free space is dropped, and only
        // the added part is returned.
        return AddItem(in_payout.Type, in_payout.Quantity);
    }

    public void AddItemToDisplay(InventoryItemType in_itemType, int in_amount)
    {
        int existingDisplayDelta = DictionaryUtils.TryGetValue(m_displayDeltaAmounts, in_itemType) ?? 0;
        // Releases withheld amounts back to the display. The clamp stops at zero, so -5 plus 3
        // gives -2, and a further 10 gives 0 rather than 8.
        m_displayDeltaAmounts.AddOrUpdate(in_itemType, Mathf.Clamp(existingDisplayDelta + in_amount, int.MinValue, 0));
    }

    //Return actual amount removed
    public int RemoveItem(InventoryItemType in_itemType, int in_amountToRemove)
    {
        // Removal is capped at the current amount and taken from the plain delta, which may go
        // negative until absorbed; a negative delta is offset against a positive protected delta,
        // as SolveConflict does, so an amount held over the limit is removed too. Amount 3, asking
        // 5 removes and returns 3.
        int oldAmount = GetAmount(in_itemType);
        int oldDelta = GetDeltaAmount(in_itemType);

        // A zero or negative request changes nothing; a negative one is returned as is, since the
        // min keeps it.
        int amountToRemove = Mathf.Min(oldAmount, in_amountToRemove);
        int newAmount = oldAmount - amountToRemove;
        int newDelta = oldDelta - amountToRemove;
        // Example: base 5 at limit 5 with protected delta 4 gives amount 9. Removing 7 makes
        // newDelta -7 and offset min(7, 4) = 4, so the stored delta is -3 and the protected delta
        // 0. GetAmount then gives min(5 - 3, 5) + 0 = 2, which is 9 - 7.
        int offset = Mathf.Min(Mathf.Max(-newDelta, 0), Mathf.Max(GetProtectedDeltaAmount(in_itemType), 0));

        if(amountToRemove > 0)
        {
            // Unlike AddItem, this stamps local UTC time instead of server time and leaves the
            // last-added time alone.
            m_saveData.m_lastChangedTimes.AddOrUpdate(in_itemType, DateTime.UtcNow);
            m_saveData.m_deltaAmounts.AddOrUpdate(in_itemType, newDelta + offset);
            // The getter still returns the old protected delta here, because only the plain delta
            // has been written at this point.
            m_saveData.m_protectedDeltaAmounts.AddOrUpdate(in_itemType, GetProtectedDeltaAmount(in_itemType) - offset);
        
            Save();
        
            OnInventoryUpdated(in_itemType, oldAmount, newAmount);
        }

        return amountToRemove;
    }

    /// <summary>
    /// Clears memory only. It neither saves nor raises OnInventoryUpdated, so listeners and storage
    /// keep the old values until the next change or save.
    /// </summary>
    public void Reset()
    {
        m_saveData.m_amounts.Clear();
        m_saveData.m_deltaAmounts.Clear();
        m_saveData.m_protectedDeltaAmounts.Clear();
        m_saveData.m_lastAddedTimes.Clear();
        m_saveData.m_lastChangedTimes.Clear();
        m_displayDeltaAmounts.Clear();
    }

    //Syncing

    public void Pull(Action in_completeDelegate)
    {
        // With backups off this returns without calling in_completeDelegate, so a caller waiting
        // on that callback has to check that backups are enabled.
        if (!m_backupToStorage)
        {
            return;
        }

        // Each outcome runs its handler first and the completion callback second, so the callback
        // sees the updated inventory.
        AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate(
            m_milenorStorageKey,
            (in_data) => { OnPullSuccess(in_data); in_completeDelegate(); },
            () => { OnPullKeyDoesntExist(); in_completeDelegate(); }
        );
    }

    public void OnPullSuccess(string in_data)
    {
        // Data that cannot be parsed leaves the current record untouched.
        Maybe<LocalSaveData> saveData = ConvertSaveData(in_data);
        if (!saveData.HasValue())
        {
            return;
        }
        m_saveData = saveData.GetValue();
        // Deltas in the pulled record are folded into the base, so later local changes start from
        // zero deltas.
        AbsorbDelta();
    }

    public void OnResolvedPublic(string in_data)
    {
      
    }

    public void OnResolvedPrivate(string in_data)
    {
        // Empty or null data is ignored rather than treated as an empty inventory.
        if (!String.IsNullOrEmpty(in_data))
        {
            OnPullSuccess(in_data);
        }
    }

    public void OnPushedPublic()
    {
        
    }

    public void OnPushedPrivate()
    {
        // After a push, the deltas are folded into the base and the flattened record is saved
        // again.
        AbsorbDelta();
        Save();
    }

    private Maybe<LocalSaveData> ConvertSaveData(string in_data)
    {
        // The JSON is read into the string-keyed shape, and each key is turned back into an item
        // type with Enum.Parse. Enum.Parse throws for a name that matches no enum member, and that
        // exception is not caught here.
        Maybe<StorageSaveData> saveDataMaybe = JsonUtils.ParseJsonFileFromBuffer<StorageSaveData>(in_data);

        if (!saveDataMaybe.HasValue())
        {
            return Maybe<LocalSaveData>.None();
        }

        StorageSaveData storageSaveData = saveDataMaybe.GetValue();

        LocalSaveData saveData = new LocalSaveData();

        // Each collection may be absent from the JSON, in which case it stays empty in the result.
        if (storageSaveData.m_amounts != null)
        {
            foreach (KeyValuePair<string, int> item in storageSaveData.m_amounts)
            {
                saveData.m_amounts.Add((InventoryItemType)Enum.Parse(typeof(InventoryItemType), item.Key), item.Value);
            }
        }

        if (storageSaveData.m_deltaAmounts != null)
        {
            foreach (KeyValuePair<string, int> item in storageSaveData.m_deltaAmounts)
            {
                saveData.m_deltaAmounts.Add((InventoryItemType)Enum.Parse(typeof(InventoryItemType), item.Key), item.Value);
            }
        }

        if (storageSaveData.m_protectedDeltaAmounts != null)
        {
            foreach (KeyValuePair<string, int> item in storageSaveData.m_protectedDeltaAmounts)
            {
                saveData.m_protectedDeltaAmounts.Add((InventoryItemType)Enum.Parse(typeof(InventoryItemType), item.Key), item.Value);
            }
        }

        if (storageSaveData.m_lastAddedTimes != null)
        {
            foreach (KeyValuePair<string, DateTime> item in storageSaveData.m_lastAddedTimes)
            {
                saveData.m_lastAddedTimes.Add((InventoryItemType)Enum.Parse(typeof(InventoryItemType), item.Key), item.Value);
            }
        }

        if (storageSaveData.m_lastChangedTimes != null)
        {
            foreach (KeyValuePair<string, DateTime> item in storageSaveData.m_lastChangedTimes)
            {
                saveData.m_lastChangedTimes.Add((InventoryItemType)Enum.Parse(typeof(InventoryItemType), item.Key), item.Value);
            }
        }

        return Maybe<LocalSaveData>.Some(saveData);
    }

    private void OnPullKeyDoesntExist()
    {
        // Storage has no record yet. The starting amounts are added with saving held off, and this
        // flag makes the next Update write them out once.
        m_shouldSave = true;
        AddStartingAmounts();
    }

    public void Update()
    {
        // The deferred save only happens if the owner calls Update regularly.
        if (m_shouldSave)
        {
            m_shouldSave = false;
            Save();
        }
    }

    public void Save()
    {
        if (!m_backupToStorage)
        {
            return;
        }

        // Writes the local shape, keyed by item type; ConvertSaveData reads it back through the
        // string-keyed StorageSaveData.
        string data = JsonUtils.SerialiseDataToJson(m_saveData);

        AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate(m_milenorStorageKey, data);
    }

    public string SolveConflict(string in_localValue, string in_remoteValue)
    {
        Maybe<LocalSaveData> localSaveDataMaybe = ConvertSaveData(in_localValue);
        Maybe<LocalSaveData> remoteSaveDataMaybe = ConvertSaveData(in_remoteValue);

        //it's fine if neither of these are good, we will just assume they are empty InventoryStorages
        if (!localSaveDataMaybe.HasValue() && remoteSaveDataMaybe.HasValue()) //keep remote, local is bad
        {
            return in_remoteValue;
        }
        if (localSaveDataMaybe.HasValue() && !remoteSaveDataMaybe.HasValue()) //keep local, remote is bad
        {
            return in_localValue;
        }

        //no good data, construct new just to be safe
        if (!localSaveDataMaybe.HasValue() && !remoteSaveDataMaybe.HasValue()) 
        {
            return JsonUtils.SerialiseDataToJson(new LocalSaveData());
        }

        LocalSaveData localValue = localSaveDataMaybe.GetValue();
        LocalSaveData remoteValue = remoteSaveDataMaybe.GetValue();

        LocalSaveData solution = new LocalSaveData();

        for (int i = 0; i < InventoryItemTypeUtils.GetNumberOfTypes(); i++)
        {
            // Only types 0 to 24 are merged into a freshly built record, so entries for any other
            // key are absent from the result.
            InventoryItemType itemType = (InventoryItemType)i;

            // The remote base is the starting point. The local base is never read, so local
            // changes survive only as local deltas.
            int remoteAmount = remoteValue.m_amounts.GetValueOrDefault(itemType, 0);
            int remoteDelta = remoteValue.m_deltaAmounts.GetValueOrDefault(itemType, 0);
            int remoteProtectedDelta = remoteValue.m_protectedDeltaAmounts.GetValueOrDefault(itemType, 0);

            int localDelta = localValue.m_deltaAmounts.GetValueOrDefault(itemType, 0);
            int localProtectedDelta = localValue.m_protectedDeltaAmounts.GetValueOrDefault(itemType, 0);

            int combinedDelta = localDelta + remoteDelta;
            int combinedProtectedDelta = localProtectedDelta + remoteProtectedDelta;

            //in the case where our deltas added together wake up a protected value which would be getting clamped, move the value over
            //into the protected value to make sure the total we keep is still in a good range
            if(combinedDelta < 0 && combinedProtectedDelta > 0)
            {
                // Example: combined delta -5 with protected 3 gives delta -2 and protected 0,
                // while delta -2 with protected 6 gives protected 4 and delta 0. When the two
                // cancel exactly, the else branch leaves both at 0.
                if(combinedProtectedDelta > -combinedDelta)
                {
                    combinedProtectedDelta += combinedDelta;
                    combinedDelta = 0;
                }
                else
                {
                    combinedDelta += combinedProtectedDelta;
                    combinedProtectedDelta = 0;
                }
            }

            // Mirrors GetAmount's formula on the remote base. Example: remote 10, combined delta
            // 1, combined protected 4 and limit 12 give min(max(11, 0), 12) = 11, then 15.
            int maxSaveValue = Mathf.Max(GetLimit(itemType), remoteAmount);

            int actualSaveAmount = Mathf.Min(Mathf.Max(remoteAmount + combinedDelta, 0), maxSaveValue);
            actualSaveAmount = Mathf.Max(actualSaveAmount + combinedProtectedDelta, 0);

            // Every merged type gets its total as the base and zero deltas, so the result needs no
            // further absorbing.
            solution.m_amounts.Add(itemType, actualSaveAmount);
            solution.m_deltaAmounts.Add(itemType, 0);
            solution.m_protectedDeltaAmounts.Add(itemType, 0);

            DateTime remoteLastChanged = remoteValue.m_lastChangedTimes.GetValueOrDefault(itemType, DateTime.MinValue);
            DateTime localLastChanged = localValue.m_lastChangedTimes.GetValueOrDefault(itemType, DateTime.MinValue);

            // Keeps the later of the two change times. A side with no entry counts as
            // DateTime.MinValue, so the other side wins.
            solution.m_lastChangedTimes.AddOrUpdate(itemType, DateTime.Compare(localLastChanged, remoteLastChanged) < 0 ? remoteLastChanged : localLastChanged);
            
            remoteLastChanged = remoteValue.m_lastAddedTimes.GetValueOrDefault(itemType, DateTime.MinValue);
            localLastChanged = localValue.m_lastAddedTimes.GetValueOrDefault(itemType, DateTime.MinValue);

            //keep the last time an item is added
            solution.m_lastAddedTimes.AddOrUpdate(itemType, DateTime.Compare(localLastChanged, remoteLastChanged) < 0 ? remoteLastChanged : localLastChanged);
        }

        return JsonUtils.SerialiseDataToJson(solution);
    }

    private void AbsorbDelta()
    {
        for (int i = 0; i < InventoryItemTypeUtils.GetNumberOfTypes(); i++)
        {
            InventoryItemType itemType = (InventoryItemType)i;

            var amounts = m_saveData.m_amounts;

            int amount = amounts.GetValueOrDefault(itemType, 0);

            // GetAmount still sees the current deltas here because they are cleared only after the
            // loop. Writing one type's base does not affect another type's amount.
            int allowedAmount = GetAmount(itemType);
            if (allowedAmount != amount)
            {
                amounts.AddOrUpdate(itemType, allowedAmount);
            }
        }

        m_saveData.m_deltaAmounts.Clear();
        m_saveData.m_protectedDeltaAmounts.Clear();
    }

    /// <summary>
    /// Until this is called, Pull and Save do nothing. The key is passed to online storage for
    /// both.
    /// </summary>
    public void EnableBackups(string in_storageKey)
    {
        m_backupToStorage = true;
        m_milenorStorageKey = in_storageKey;
    }

    public void DisableBackups()
    {
        m_backupToStorage = false;
        m_milenorStorageKey = String.Empty;
    }

    public Dictionary<InventoryItemType, int>.Enumerator GetStorageEnumerator()
    {
        // Enumerates base amounts only, so its values can differ from GetAmount while deltas are
        // pending.
        return m_saveData.m_amounts.GetEnumerator();
    }

    public void AddStartingAmounts()
    {
        // Backups are switched off so that each AddItem's Save returns at once. The previous
        // setting is restored afterwards, and the caller decides when to save.
        bool wasBackingUp = m_backupToStorage;
        m_backupToStorage = false;

        int numItemTypes = InventoryItemTypeUtils.GetNumberOfTypes();

        for(int i = 0; i < numItemTypes; i++)
        {
            InventoryItemType itemType = (InventoryItemType)i;
            if(InventoryEconomyMetadata.GetStartingAmount(itemType) > 0)
            {
                // Override and add-to-base together write the starting amount into the base
                // without the limit cap. The amount is added on top of whatever is already held,
                // and each addition raises OnInventoryUpdated.
                AddItem(itemType, InventoryEconomyMetadata.GetStartingAmount(itemType), true, true);
            }
        }

        m_backupToStorage = wasBackingUp;
    }

    public string ConvertVersion(int in_from, int in_to, string in_toConvert)
    {
        // Returns the input unchanged for any pair of versions.
        return in_toConvert;
    }

    /// <summary>
    /// In-memory record that Save serialises. Every dictionary starts empty, so a missing key reads
    /// as zero or, for times, as absent.
    /// </summary>
    private class LocalSaveData
    {
        public Dictionary<InventoryItemType, int> m_amounts = new Dictionary<InventoryItemType, int>();
        public Dictionary<InventoryItemType, int> m_deltaAmounts = new Dictionary<InventoryItemType, int>();
        public Dictionary<InventoryItemType, int> m_protectedDeltaAmounts = new Dictionary<InventoryItemType, int>(); //used to potentially go over the limit, doesn't add to true amount
        public Dictionary<InventoryItemType, DateTime> m_lastAddedTimes = new Dictionary<InventoryItemType, DateTime>();
        public Dictionary<InventoryItemType, DateTime> m_lastChangedTimes = new Dictionary<InventoryItemType, DateTime>(); //Regen uses this for the item being changed
    }

    /// <summary>
    /// Read-side shape of the same JSON with string keys. A dictionary missing from the JSON stays
    /// null, which ConvertSaveData checks for.
    /// </summary>
    private class StorageSaveData
    {
        public Dictionary<string, int> m_amounts;
        public Dictionary<string, int> m_deltaAmounts;
        public Dictionary<string, int> m_protectedDeltaAmounts;
        public Dictionary<string, DateTime> m_lastAddedTimes;
        public Dictionary<string, DateTime> m_lastChangedTimes;
    }
}
