using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Takes the game's micro events, counts them in AnalyticsStorageSystem and hands each one to
/// every metric event, which builds its report from them. Reports go to the local log; there is no
/// analytics server. Also tracks which UI screen is showing, for the session end report.
/// </summary>
public class AnalyticsEventSystem : AppSingleton<AnalyticsEventSystem>, IAnalyticsEventSystem
{
    public enum UIScreen
    {
        NONE,
        MAP,
        LEVEL,
        LEVEL_CARD,
        MYSTERY_BOX,
        STORE,
        GIFT,
        MAILBOX,
        SOCIAL,
        XP,
        WOF
    }

    private const string k_logPrefix = "Analytics: ";
    private const string k_sessionStartEventName = "SessionStart";
    private const string k_sessionEndEventName = "SessionEnd";

    private List<BaseMetricEvent> m_metricEvents = new List<BaseMetricEvent>();
    /// <summary>
    /// The root screen sits at index 0; the last entry is the screen showing now.
    /// </summary>
    private List<UIScreen> m_uiStack = new List<UIScreen>();
    private UIScreen m_previousScreen = UIScreen.NONE;
    private float m_sessionStartTime = 0f;

    public override void OnAwake()
    {
        Init();
    }

    public void Init()
    {
        m_metricEvents.Clear();
        m_metricEvents.Add(new AdViewEvent());
        m_metricEvents.Add(new BirdExhaustedEvent());
        m_metricEvents.Add(new BirdXpGainedEvent());
        m_metricEvents.Add(new BirdXpLevelUpEvent());
        m_metricEvents.Add(new ChangeBirdEvent());
        m_metricEvents.Add(new DifficultyAdjustmentEvent());
        m_metricEvents.Add(new DigimarcEvent());
        m_metricEvents.Add(new DigimarcTapEvent());
        m_metricEvents.Add(new DigimarcTutorialProgressEvent());
        m_metricEvents.Add(new EnergyPurchasedEvent());
        m_metricEvents.Add(new EnergyTimerRefilledEvent());
        m_metricEvents.Add(new FTUE_completedEvent());
        m_metricEvents.Add(new FTUE_startedEvent());
        m_metricEvents.Add(new GiftReceivedEvent());
        m_metricEvents.Add(new GiftSentEvent());
        m_metricEvents.Add(new GoldenMysteryBoxEvent());
        m_metricEvents.Add(new IAPPurchasedEvent());
        m_metricEvents.Add(new IslandSelectedEvent());
        m_metricEvents.Add(new IslandUnlockedEvent());
        m_metricEvents.Add(new KeyPurchasedEvent());
        m_metricEvents.Add(new LevelCompleteEvent());
        m_metricEvents.Add(new ZapparEvent());
    }

    /// <summary>
    /// A metric event that throws while building its report is logged and skipped, so analytics
    /// never stops the caller.
    /// </summary>
    public void CreateData(AnalyticMicroEvents in_dataName, params string[] in_params)
    {
        if (in_params == null)
        {
            in_params = new string[0];
        }

        AnalyticsStorageSystem storage = AppSingleton<AnalyticsStorageSystem>.GetInstance();
        if (storage != null)
        {
            storage.RecordEvent(in_dataName, in_params);
        }

        switch (in_dataName)
        {
            case AnalyticMicroEvents.SESSION_START:
                m_sessionStartTime = Time.realtimeSinceStartup;
                SendMetric(k_sessionStartEventName, new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(AnalyticsParams.k_userId, GetAccountId()),
                    new KeyValuePair<string, string>(AnalyticsParams.k_timestamp, DateTime.UtcNow.ToString("o"))
                });
                break;

            case AnalyticMicroEvents.SESSION_END:
                SendMetric(k_sessionEndEventName, new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(AnalyticsParams.k_userId, GetAccountId()),
                    new KeyValuePair<string, string>(AnalyticsParams.k_sessionDuration, Mathf.Round(Time.realtimeSinceStartup - m_sessionStartTime).ToString()),
                    new KeyValuePair<string, string>(AnalyticsParams.k_currentUIScreen, GetCurrentScreen().ToString()),
                    new KeyValuePair<string, string>(AnalyticsParams.k_previousUIScreen, m_previousScreen.ToString())
                });
                break;
        }

        for (int i = 0; i < m_metricEvents.Count; ++i)
        {
            try
            {
                m_metricEvents[i].OnDataEventCreated(in_dataName, in_params);
            }
            catch (Exception e)
            {
                LogUtils.ErrorLog(string.Format("AnalyticsEventSystem::CreateData - {0} failed on {1}: {2}", m_metricEvents[i].GetType(), in_dataName, e));
            }
        }

        if (storage != null)
        {
            storage.RecordEventHandled(in_dataName, in_params);
        }
    }

    /// <summary>
    /// Writes one report to the log as "name key=value key=value ...".
    /// </summary>
    public void SendMetric(string in_eventName, List<KeyValuePair<string, string>> in_params)
    {
        StringBuilder line = new StringBuilder(k_logPrefix);
        line.Append(in_eventName);
        for (int i = 0; i < in_params.Count; ++i)
        {
            line.Append(' ').Append(in_params[i].Key).Append('=').Append(in_params[i].Value);
        }

        Debug.Log(line.ToString());
    }

    /// <summary>
    /// Install-tracking milestones go to the AppTrack service as well as the log.
    /// </summary>
    public void TrackAdjustEvent(Rcs.AppTrack.Event in_event)
    {
        Rcs.AppTrack.TrackEvent(in_event);
        Debug.Log(k_logPrefix + "AppTrack " + in_event);
    }

    /// <summary>
    /// Reports power-ups and building tokens picked up in a level; other item types are not
    /// reported.
    /// </summary>
    public static void TrySendCollectedEvent(InventoryItemType in_itemType)
    {
        AnalyticsEventSystem instance = GetInstance();
        if (instance == null)
        {
            return;
        }

        if (InventoryItemTypeUtils.IsPowerUpType(in_itemType))
        {
            instance.CreateData(AnalyticMicroEvents.POWERUP_COLLECTED, in_itemType.ToString());
        }
        else if (IsBuildingToken(in_itemType))
        {
            instance.CreateData(AnalyticMicroEvents.POWERUP_TOKEN_COLLECTED, in_itemType.ToString());
        }
    }

    public static void TrySendPurchasedEvent(InventoryItemType in_itemType, int in_amount, int in_premiumCost)
    {
        AnalyticsEventSystem instance = GetInstance();
        if (instance != null)
        {
            instance.CreateData(AnalyticMicroEvents.POWERUP_PURCHASED, in_itemType.ToString(), in_amount.ToString(), in_premiumCost.ToString());
        }
    }

    /// <summary>
    /// Starts a new stack with in_screen as its root.
    /// </summary>
    public void ChangeRoot(UIScreen in_screen)
    {
        m_previousScreen = GetCurrentScreen();
        m_uiStack.Clear();
        m_uiStack.Add(in_screen);
    }

    public void PushToUIStack(UIScreen in_screen)
    {
        m_previousScreen = GetCurrentScreen();
        m_uiStack.Add(in_screen);
    }

    /// <summary>
    /// Removes the topmost entry for in_screen wherever it is in the stack; screens opened above it
    /// stay.
    /// </summary>
    public void SelectivelyPopUIStack(UIScreen in_screen)
    {
        int index = m_uiStack.LastIndexOf(in_screen);
        if (index >= 0)
        {
            m_previousScreen = GetCurrentScreen();
            m_uiStack.RemoveAt(index);
        }
    }

    private UIScreen GetCurrentScreen()
    {
        return (m_uiStack.Count > 0) ? m_uiStack[m_uiStack.Count - 1] : UIScreen.NONE;
    }

    private static bool IsBuildingToken(InventoryItemType in_itemType)
    {
        return in_itemType == InventoryItemType.AIMLINE_BUILDING_CURRENCY
            || in_itemType == InventoryItemType.STICKY_BUILDING_CURRENCY
            || in_itemType == InventoryItemType.WARP_BUILDING_CURRENCY
            || in_itemType == InventoryItemType.ICEWAND_BUILDING_CURRENCY
            || in_itemType == InventoryItemType.BOUNCY_BUILDING_CURRENCY;
    }

    private static string GetAccountId()
    {
        LocalUserSystem localUserSystem = AppSingleton<LocalUserSystem>.GetInstance();
        return (localUserSystem != null) ? localUserSystem.GetAccountId().GetValueOrDefault(string.Empty) : string.Empty;
    }
}
