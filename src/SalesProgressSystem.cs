/*
 * Tracks each sale's progress per product ID in two maps, one for event-triggered sales and one
 * for timed sales, each entry holding purchases made, purchase limit, start time and projected
 * expiry. That data is stored as JSON in private online storage under one key. Every game event
 * first drops expired entries, may start an event sale when no sale is tracked, and after the map
 * ceremony event may open the storefront's sale panel once per sale. IDs of sales already shown
 * live in PlayerPrefs and are pruned to still-active sales whenever they are written. Storage
 * conflicts are merged entry by entry instead of choosing one side.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class SalesProgressSystem : AppSingleton<SalesProgressSystem>, IOnlineStorage
{
    /// <summary>
    /// Separates viewed sale IDs in the PlayerPrefs string; writes leave a trailing divider, so
    /// "A:B:" splits into "A", "B" and an empty piece.
    /// </summary>
    private const char k_storageDivider = ':';
    private const string k_storageKey = "Sales";

    private const string k_playerPrefsKey = "SalesViewed";

    /// <summary>
    /// Turns an event sale's duration in hours into seconds, for example a duration of 2 adds 7200
    /// to the server timestamp.
    /// </summary>
    private const int k_secondsPerHour = 60 * 60;

    /// <summary>
    /// Per-product record; TimesPurchased is only raised by InformSalePurchase, while the other
    /// three values are overwritten whenever the sale is added or updated again.
    /// </summary>
    private class SaleProgress
    {
        private int m_timesPurchased;
        public int TimesPurchased
        {
            get
            {
                return m_timesPurchased;
            }
            set
            {
                m_timesPurchased = value;
            }
        }

        /// <summary>
        /// A negative limit means no limit: ShouldSaleBeActive never treats it as reached, and
        /// Combine lets it win a merge.
        /// </summary>
        private int m_purchaseLimit;
        public int PurchaseLimit
        {
            get
            {
                return m_purchaseLimit;
            }
            set
            {
                m_purchaseLimit = value;
            }
        }

        private double m_startTime;
        public double StartTime
        {
            get
            {
                return m_startTime;
            }
            set
            {
                m_startTime = value;
            }
        }

        /// <summary>
        /// Compared against the server's Unix timestamp; CleanData drops the entry once this is
        /// strictly less than the current server time.
        /// </summary>
        private double m_projectedExpiryTime;
        public double ProjectedExpiryTime
        {
            get
            {
                return m_projectedExpiryTime;
            }
            set
            {
                m_projectedExpiryTime = value;
            }
        }

        public SaleProgress()
        {
            m_timesPurchased = 0;
            m_purchaseLimit = 0;
            m_startTime = 0;
            m_projectedExpiryTime = 0;
        }

        public SaleProgress(int in_timesPurchased, int in_purchaseLimit, double in_startTime, double in_projectedExpiryTime)
        {
            m_timesPurchased = in_timesPurchased;
            m_purchaseLimit = in_purchaseLimit;
            m_startTime = in_startTime;
            m_projectedExpiryTime = in_projectedExpiryTime;
        }

    }

    /// <summary>
    /// The two maps are the whole persisted state: Save serialises this object, and OnPullSuccess
    /// and SolveConflictPrivate parse it back.
    /// </summary>
    private class SalesSaveData
    {
        public Dictionary<string, SaleProgress> m_eventSalesProgress = new Dictionary<string, SaleProgress>();
        public Dictionary<string, SaleProgress> m_timedSalesProgress = new Dictionary<string, SaleProgress>();

        public SalesSaveData()
        {}

        public Dictionary<string, SaleProgress> GetEventSalesProgress()
        {
            return m_eventSalesProgress;
        }
        public Dictionary<string, SaleProgress> GetTimedSalesProgress()
        {
            return m_timedSalesProgress;
        }

        /// <summary>
        /// Merges two saves key by key. Pass one takes every key of in_a and pairs it with in_b's
        /// entry, or with a zeroed entry when absent. After the swap, pass two adds only keys found
        /// in in_b alone. Each field pair keeps the higher purchase count, a negative limit if
        /// either side has one, otherwise the higher limit, and the start and expiry of the later
        /// expiry. Example: a = (2 bought, limit 3, expiry 100) and b = (1, -1, 200) give (2, -1,
        /// b's start, 200).
        /// </summary>
        public static SalesSaveData Combine(SalesSaveData in_a, SalesSaveData in_b)
        {
            SalesSaveData result = new SalesSaveData();

            for (int booster = 0; booster < 2; ++booster)
            {
                foreach(KeyValuePair<string, SaleProgress> pair in in_a.m_eventSalesProgress)
                {
                    if (booster == 0 || !result.m_eventSalesProgress.ContainsKey(pair.Key))
                    {
                        SaleProgress aProgress = DictionaryUtils.GetValueOrDefault(in_b.m_eventSalesProgress, pair.Key, new SaleProgress());
                        SaleProgress newProgress = new SaleProgress();

                        if (pair.Value.TimesPurchased > aProgress.TimesPurchased)
                        {
                            newProgress.TimesPurchased = pair.Value.TimesPurchased;
                        }
                        else
                        {
                            newProgress.TimesPurchased = aProgress.TimesPurchased;
                        }
                        // The first operand's limit wins when it is negative, or when it is larger
                        // and the other side's limit is not negative; otherwise the other side's
                        // limit is kept, so a negative value on either side survives.
                        if (pair.Value.PurchaseLimit > aProgress.PurchaseLimit && aProgress.PurchaseLimit >= 0 || pair.Value.PurchaseLimit < 0)
                        {
                            newProgress.PurchaseLimit = pair.Value.PurchaseLimit;
                        }
                        else
                        {
                            newProgress.PurchaseLimit = aProgress.PurchaseLimit;
                        }
                        // Start and expiry are copied as a pair from the same side, so the merged
                        // window is never a mix of two sales; on equal expiry the second
                        // dictionary's side is used.
                        if (pair.Value.ProjectedExpiryTime > aProgress.ProjectedExpiryTime)
                        {
                            newProgress.StartTime = pair.Value.StartTime;
                            newProgress.ProjectedExpiryTime = pair.Value.ProjectedExpiryTime;
                        }
                        else
                        {
                            newProgress.StartTime = aProgress.StartTime;
                            newProgress.ProjectedExpiryTime = aProgress.ProjectedExpiryTime;
                        }
                        DictionaryUtils.AddOrUpdate(result.m_eventSalesProgress, pair.Key, newProgress);
                    }
                }

                foreach(KeyValuePair<string, SaleProgress> pair in in_a.m_timedSalesProgress)
                {
                    // On the first pass the key test is skipped, so every key of the first save is
                    // written; the second pass skips keys already written, which avoids merging
                    // shared keys twice.
                    if (booster == 0 || !result.m_timedSalesProgress.ContainsKey(pair.Key))
                    {
                        SaleProgress aProgress = DictionaryUtils.GetValueOrDefault(in_b.m_timedSalesProgress, pair.Key, new SaleProgress());
                        SaleProgress newProgress = new SaleProgress();

                        if (pair.Value.TimesPurchased > aProgress.TimesPurchased)
                        {
                            newProgress.TimesPurchased = pair.Value.TimesPurchased;
                        }
                        else
                        {
                            newProgress.TimesPurchased = aProgress.TimesPurchased;
                        }
                        if (pair.Value.PurchaseLimit > aProgress.PurchaseLimit && aProgress.PurchaseLimit >= 0 || pair.Value.PurchaseLimit < 0)
                        {
                            newProgress.PurchaseLimit = pair.Value.PurchaseLimit;
                        }
                        else
                        {
                            newProgress.PurchaseLimit = aProgress.PurchaseLimit;
                        }
                        if (pair.Value.ProjectedExpiryTime > aProgress.ProjectedExpiryTime)
                        {
                            newProgress.StartTime = pair.Value.StartTime;
                            newProgress.ProjectedExpiryTime = pair.Value.ProjectedExpiryTime;
                        }
                        else
                        {
                            newProgress.StartTime = aProgress.StartTime;
                            newProgress.ProjectedExpiryTime = aProgress.ProjectedExpiryTime;
                        }
                        DictionaryUtils.AddOrUpdate(result.m_timedSalesProgress, pair.Key, newProgress);
                    }
                }
                
                // Swap A and B
                SalesSaveData temp = in_a;
                in_a = in_b;
                in_b = temp;
            }

            return result;
        }
    }

    private SalesSaveData m_saveData = new SalesSaveData();
    /// <summary>
    /// IDs whose sale panel was already shown; kept only in local PlayerPrefs, never in the online
    /// save.
    /// </summary>
    private List<string> m_viewedSales = new List<string>();

    /// <summary>
    /// Loads the viewed IDs during OnAwake, before Start subscribes to game events, so
    /// TryShowNewSale already knows which sales were shown.
    /// </summary>
    public override void OnAwake()
    {
        LoadPlayerPrefs();
    }

    void Start ()
    {
        AppSingleton<GameEventSystem>.GetInstance().OnEvent += OnEvent;
    }

    private void LoadPlayerPrefs()
    {
        if (PlayerPrefs.HasKey(k_playerPrefsKey))
        {
            string jsonStrings = PlayerPrefs.GetString(k_playerPrefsKey);
            string[] stringSplit = jsonStrings.Split(k_storageDivider);

            for (int i = 0; i < stringSplit.Length; i++)
            {
                // Skips the empty piece left by the trailing divider and any empty segments.
                if (!string.IsNullOrEmpty(stringSplit[i]))
                {
                    m_viewedSales.Add(stringSplit[i]);
                    DebugViewedSales(string.Format("Adding string split: {0}", stringSplit[i]));
                }
            }

            DebugViewedSales(string.Format("{0}::LoadPlayerPrefs - Successfully loaded {1} viewed sales strings", this.GetType(), m_viewedSales.Count));
        }
    }

    /// <summary>
    /// Shows the sale panel only when the storefront exists in the scene and the currently
    /// available sale ID has not been shown before; returns true only in that case.
    /// </summary>
    private bool TryShowNewSale()
    {
        StorefrontUISystem storefrontUISystem = SceneSingleton<StorefrontUISystem>.GetInstance();

        if ( storefrontUISystem != null )
        {
            Maybe<string> id = IAPEconomyMetadata.GetAvailableSaleID();

            if (id.HasValue() && !m_viewedSales.Contains(id.GetValue()))
            {
                DebugViewedSales("Showing new sale panel: " + id.GetValue());

                // The ID is recorded before SaveShownIDs, which keeps it only if
                // ShouldSaleBeActive accepts it, so an ID with no active entry in the save data is
                // pruned at once.
                m_viewedSales.Add(id.GetValue());

                storefrontUISystem.ShowSale();

                SaveShownIDs();

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The event map is checked first, so an ID present in both maps only has its event entry
    /// counted; unknown IDs are ignored and nothing is saved.
    /// </summary>
    public void InformSalePurchase(string in_productID)
    {
        SalesProgressSystem.SaleProgress savedSaleData;
        bool found = false;

        if (m_saveData.GetEventSalesProgress().TryGetValue(in_productID, out savedSaleData))
        {
            found = true;
        }
        else if (m_saveData.GetTimedSalesProgress().TryGetValue(in_productID, out savedSaleData))
        {
            found = true;
        }

        if (found)
        {
            savedSaleData.TimesPurchased++;
            Save();
        }
    }

    /// <summary>
    /// Creates a zero-purchase entry in the map matching the sale type, or refreshes the window and
    /// limit of an existing one while keeping its purchase count. Other sale types change nothing.
    /// Callers must call Save themselves.
    /// </summary>
    public void AddOrUpdateSale(string in_productID, int in_purchaseLimit, double in_startTime, double in_expiryTime, IAPEconomyMetadata.SaleType in_saleType)
    {
        SalesProgressSystem.SaleProgress savedSaleData = null;
        bool found = false;

        switch (in_saleType)
        {
            case IAPEconomyMetadata.SaleType.EVENT:
                found = m_saveData.GetEventSalesProgress().TryGetValue(in_productID, out savedSaleData);

                if (!found)
                {
                    m_saveData.GetEventSalesProgress().Add(in_productID, new SalesProgressSystem.SaleProgress(0, in_purchaseLimit, in_startTime, in_expiryTime));
                }
                break;

            case IAPEconomyMetadata.SaleType.TIMED:
                found = m_saveData.GetTimedSalesProgress().TryGetValue(in_productID, out savedSaleData);

                if (!found)
                {
                    m_saveData.GetTimedSalesProgress().Add(in_productID, new SalesProgressSystem.SaleProgress(0, in_purchaseLimit, in_startTime, in_expiryTime));
                }
                break;
        }

        if (found)
        {
            savedSaleData.StartTime = in_startTime;
            savedSaleData.ProjectedExpiryTime = in_expiryTime;
            savedSaleData.PurchaseLimit = in_purchaseLimit;
        }
    }

    /// <summary>
    /// True for any tracked entry, even one past its expiry or purchase limit.
    /// </summary>
    public bool IsSaleListed(string in_productID)
    {
        return m_saveData.GetTimedSalesProgress().ContainsKey(in_productID) || m_saveData.GetEventSalesProgress().ContainsKey(in_productID);
    }

    // Uses the sales progress save data in order to determine if the sale should be active or not.
    public bool ShouldSaleBeActive(string in_productID)
    {
        SalesProgressSystem.SaleProgress savedSaleData;
        bool found = false;

        if (m_saveData.GetEventSalesProgress().TryGetValue(in_productID, out savedSaleData))
        {
            found = true;
        }
        else if (m_saveData.GetTimedSalesProgress().TryGetValue(in_productID, out savedSaleData))
        {
            found = true;
        }

        if (found)
        {
            // With a limit of 3, three purchases count as reached and the sale is inactive; a
            // negative limit never counts as reached.
            bool hasReachedPurchaseLimit = savedSaleData.PurchaseLimit < 0 ? false : (savedSaleData.TimesPurchased >= savedSaleData.PurchaseLimit);

            return !hasReachedPurchaseLimit && AppSingleton<ServerTime>.GetInstance().IsWithinTimeRange(savedSaleData.StartTime, savedSaleData.ProjectedExpiryTime);
        }

        return false;
    }

    /// <summary>
    /// Runs for every game event. Cleaning first means expired sales do not block a new one. An
    /// event sale is started only while neither map holds any entry.
    /// </summary>
    public void OnEvent(string in_event)
    {
        CleanData();

        if (m_saveData.GetEventSalesProgress().Count == 0 && m_saveData.GetTimedSalesProgress().Count == 0)
        {
            Maybe<IAPEconomyMetadata.EventIAP> possibleEventIAP = IAPEconomyMetadata.TryGetIAPForEventKey(in_event);

            if (possibleEventIAP.HasValue())
            {
                // There should not be an active sale yet - start one up
                IAPEconomyMetadata.EventIAP eventIAP = possibleEventIAP.GetValue();

                if (!m_saveData.GetEventSalesProgress().ContainsKey(eventIAP.productId))
                {
                    // The sale starts at the current server time and ends the configured number of
                    // hours later.
                    double expiryTime = AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp() + (eventIAP.duration * (double)k_secondsPerHour);
                    AddOrUpdateSale(possibleEventIAP.GetValue().productId, eventIAP.purchaseLimit, AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp(), expiryTime, IAPEconomyMetadata.SaleType.EVENT);
                    Save();
                    // The HUD exists only in some scenes, so its sales button is refreshed only
                    // when it is present.
                    if (SceneSingleton<UIMapHudController>.GetInstance() != null)
                    {
                        SceneSingleton<UIMapHudController>.GetInstance().UpdateSalesButton();
                    }
                }
            }
        }
        if (in_event.Equals("MapCeremonyFinishedOrDidNotHappen"))
        {
            // Possibly open sales showcase
            TryShowNewSale();
        }
    }

    /// <summary>
    /// Cleans first, then writes every timed sale from the metadata, keeping purchase counts of
    /// known products. Saves once at the end, not per sale.
    /// </summary>
    public void UpdateTimedIAPs()
    {
        IAPEconomyMetadata.TimedIAP[] timedIAPs = IAPEconomyMetadata.GetTimedIAPs();

        CleanData();
        for (int i = 0; i < timedIAPs.Length; i++)
        {
            AddOrUpdateSale(timedIAPs[i].productId, timedIAPs[i].purchaseLimit, timedIAPs[i].availabilityTime, timedIAPs[i].expiryTime, IAPEconomyMetadata.SaleType.TIMED);
        }
        Save();
    }

    // Erases all data that is no longer needed. Permanent sales should NEVER be removed from the save list.
    // This data is only obsolete if the sale is timed or for events that are over.
    private void CleanData()
    {
        // Keys are gathered first and removed after each loop, because removing from a Dictionary
        // while enumerating it throws.
        List<string> timedToBeRemoved = new List<string>();

        foreach (KeyValuePair<string, SaleProgress> pair in m_saveData.GetTimedSalesProgress())
        {
            if (pair.Value.ProjectedExpiryTime < AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp())
            {
                timedToBeRemoved.Add(pair.Key);
            }
        }

        for (int i = 0; i < timedToBeRemoved.Count; i++)
        {
            m_saveData.GetTimedSalesProgress().Remove(timedToBeRemoved[i]);
        }

        timedToBeRemoved.Clear();

        foreach (KeyValuePair<string, SaleProgress> pair in m_saveData.GetEventSalesProgress())
        {
            if (pair.Value.ProjectedExpiryTime < AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp())
            {
                timedToBeRemoved.Add(pair.Key);
            }
        }

        for (int i = 0; i < timedToBeRemoved.Count; i++)
        {
            m_saveData.GetEventSalesProgress().Remove(timedToBeRemoved[i]);
        }
    }

    /// <summary>
    /// Looks only in the event map, so a timed sale's ID returns None.
    /// </summary>
    public Maybe<double> GetExpiryTimeForEventSale(string in_productID)
    {
		SalesProgressSystem.SaleProgress savedSaleData;
		bool found = m_saveData.GetEventSalesProgress().TryGetValue(in_productID, out savedSaleData);
		return found ? Maybe<double>.Some(savedSaleData.ProjectedExpiryTime) : Maybe<double>.None();
    }

    /// <summary>
    /// Guards against the event system already being gone when this singleton is released.
    /// </summary>
    public override void OnRelease()
    {
        if (AppSingleton<GameEventSystem>.GetInstance() != null)
        {
            AppSingleton<GameEventSystem>.GetInstance().OnEvent -= OnEvent;
        }
    }
    
    public string GetStorageKey()
    {
        return k_storageKey;
    }

    /// <summary>
    /// On success the pulled data replaces the current data before the completion callback runs; on
    /// failure only the completion callback runs and the data stays as it is.
    /// </summary>
    public void Pull(Action in_completeDelegate)
    {
        AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate(k_storageKey, (string in_data) =>
            {
                OnPullSuccess(in_data);
                in_completeDelegate.Invoke();
            }, () =>
            {
                in_completeDelegate.Invoke();
            });
    }

    public void OnResolvedPublic(string in_data) { }

    public void OnResolvedPrivate(string in_data)
    {
        // Empty resolved data is ignored, leaving the current progress in place.
        if (!string.IsNullOrEmpty(in_data))
        {
            OnPullSuccess(in_data);
        }
    }

    public void OnPushedPublic() { }
    public void OnPushedPrivate() { }

    /// <summary>
    /// The current maps are cleared before the parse result is checked, so data that fails to parse
    /// leaves both maps empty rather than keeping the old progress.
    /// </summary>
    public void OnPullSuccess(string in_data)
    {
        Maybe<SalesSaveData> loadedData = JsonUtils.ParseJsonFileFromBuffer<SalesSaveData>(in_data);

        ResetDontSave();

        if (loadedData.HasValue())
        {
            m_saveData = loadedData.GetValue();
        }
    }

    /// <summary>
    /// Also rewrites the viewed IDs, which prunes sales that are no longer active.
    /// </summary>
    public void Save()
    {
        string jsonSaveData = JsonUtils.SerialiseDataToJson<SalesSaveData>(m_saveData, false);

        AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate(k_storageKey, jsonSaveData);
        SaveShownIDs();
    }

    private void SaveShownIDs()
    {
        // Removes every viewed ID whose sale is expired, at its limit or no longer tracked, so the
        // list does not grow without end.
        List<string> shownToRemove = new List<string>();

        for (int i = 0; i < m_viewedSales.Count; i++)
        {
            if (!ShouldSaleBeActive(m_viewedSales[i]))
            {
                shownToRemove.Add(m_viewedSales[i]);
            }
        }

        for (int i = 0; i < shownToRemove.Count; i++)
        {
            m_viewedSales.Remove(shownToRemove[i]);
            DebugViewedSales("Removing viewed id: " + shownToRemove[i]);
        }

        StringBuilder stringBuilder = new StringBuilder();

        for (int i = 0; i < m_viewedSales.Count; i++)
        {
            stringBuilder.Append(m_viewedSales[i]);
            stringBuilder.Append(k_storageDivider);
        }
        PlayerPrefs.SetString(k_playerPrefsKey, stringBuilder.ToString());
        DebugViewedSales("Saving viewed ids: " + stringBuilder.ToString());
    }
    
    /// <summary>
    /// No public data is stored, so this always returns an empty string.
    /// </summary>
    public string SolveConflictPublic(string in_localValue, string in_remoteValue)
    {
        return string.Empty;
    }

    /// <summary>
    /// When only one side parses, that side's raw string is returned unchanged. When neither
    /// parses, an empty save is produced. When both parse, the entries are merged with local as the
    /// first operand.
    /// </summary>
    public string SolveConflictPrivate(string in_local, string in_remote)
    {
        Maybe<SalesSaveData> localData = JsonUtils.ParseJsonFileFromBuffer<SalesSaveData>(in_local);
        Maybe<SalesSaveData> remoteData = JsonUtils.ParseJsonFileFromBuffer<SalesSaveData>(in_remote);

        if (!localData.HasValue() && remoteData.HasValue())
        {
            return in_remote;
        }
        if (localData.HasValue() && !remoteData.HasValue())
        {
            return in_local;
        }
        if (!localData.HasValue() && !remoteData.HasValue())
        {
            return JsonUtils.SerialiseDataToJson(new SalesSaveData(), false);
        }

        SalesSaveData loadedLocalData = localData.GetValue();
        SalesSaveData loadedRemoteData = remoteData.GetValue();

        SalesSaveData result = SalesSaveData.Combine(loadedLocalData, loadedRemoteData);

        return JsonUtils.SerialiseDataToJson(result, false);
    }

    private void ResetDontSave()
    {
		m_saveData.GetTimedSalesProgress().Clear();
		m_saveData.GetEventSalesProgress().Clear();
    }

    /// <summary>
    /// Saving after clearing pushes an empty save, and the viewed-ID pruning then empties the
    /// PlayerPrefs list too, because no sale stays active.
    /// </summary>
    public void Reset()
    {
        ResetDontSave();
        Save();
    }

    /// <summary>
    /// There is a single data format, so the input is returned unchanged for any version pair.
    /// </summary>
    public string ConvertVersion(int in_from, int in_to, string in_toConvert)
    {
        return in_toConvert;
    }

    private void DebugViewedSales(string in_msg)
    {
    }
}
