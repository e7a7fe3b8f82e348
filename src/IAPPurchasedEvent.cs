/*
 * Collects gameplay context from analytic micro events and reports it as an "IAPPurchased" metric
 * when a purchase event arrives. OnDataEventCreated receives every micro event. Level, room, bird
 * and WOF events overwrite or append to fields, and rage, revive and power-up events bump
 * counters. On IAP_PURCHASED it builds key/value parameters from those fields, the purchase
 * arguments and several singletons, passes them to Fire, then clears every field. A report
 * therefore covers what happened since the previous purchase, not only the current level.
 */
using System.Collections.Generic;

public class IAPPurchasedEvent : BaseMetricEvent 
{
    private const string k_eventName = "IAPPurchased";

    /// <summary>
    /// Context fields where empty means the matching micro event has not arrived since the last
    /// purchase; empty ones are left out of the report.
    /// </summary>
    private string m_currentBird = string.Empty;
    private string m_birdsUsed = string.Empty;
    private string m_levelNumber = string.Empty;
    private string m_levelName = string.Empty;
    private string m_islandName = string.Empty;
    private string m_roomNumber = string.Empty;
    
    /// <summary>
    /// These counters grow by one per matching micro event and return to zero only after a purchase
    /// is reported, so they can span several levels.
    /// </summary>
    private int m_rages = 0;
    private int m_continuesUsed = 0;
    private int m_powerUpsUsed = 0;
    private string m_wofOutcome = string.Empty;

    public override void OnDataEventCreated(AnalyticMicroEvents in_eventName, params string[] in_params)
    {
        switch (in_eventName)
        {
            case AnalyticMicroEvents.LEVEL_STARTED:
                // LEVEL_STARTED carries level number, level name and island name in that order;
                // the room number and bird fields keep their earlier values until their own events
                // or a purchase change them.
                m_levelNumber = in_params[0];
                m_levelName = in_params[1];
                m_islandName = in_params[2];
                break;
            case AnalyticMicroEvents.ROOM_STARTED:
            {
                m_roomNumber = in_params[0];
                break;
            }
            case AnalyticMicroEvents.BIRD_FIRED:
            {
                m_currentBird = in_params[0];
                // Fired birds build a colon-terminated list, so firing "a" then "b" gives "a:b:",
                // while m_currentBird keeps only the latest.
                m_birdsUsed += in_params[0] + ":";
                break;
            }
            case AnalyticMicroEvents.RAGE_FIRED:
            {
                ++m_rages;
                break;
            }
            case AnalyticMicroEvents.REVIVE:
            {
                ++m_continuesUsed;
                break;
            }
            case AnalyticMicroEvents.POWERUP_USED:
            {
                ++m_powerUpsUsed;
                break;
            }
            case AnalyticMicroEvents.WOF_OUTCOME:
            {
                m_wofOutcome = in_params[0];
                break;
            }
            case AnalyticMicroEvents.IAP_PURCHASED:
            {
                // These defaults are reported when the purchase arguments contain no premium
                // currency or energy pair.
                string hcDelta = "0";
                string enDelta = "0";
                // in_params[0] is the purchase id, and from index 1 the arguments are read as
                // (item type name, amount) pairs matched against enum names. For example {"id",
                // "ENERGY", "5", "PREMIUM_CURRENCY", "100"} gives enDel "5" and hcDel "100". A
                // later pair of the same type overwrites an earlier one, and other types are
                // ignored.
                for (int i = 1; i < in_params.Length; i += 2)
                {
                    if (in_params[i] == InventoryItemType.ENERGY.ToString())
                    {
                        enDelta = in_params[i+1];
                    }
                    else if (in_params[i] == InventoryItemType.PREMIUM_CURRENCY.ToString())
                    {
                        hcDelta = in_params[i+1];
                    }
                }
                // These parameters are always present: counters since the last purchase, the
                // current KEYS amount in the player inventory, the stored REVIVE event count, the
                // stored IAP_PURCHASED count, and whether that count equals 1.
                List<KeyValuePair<string,string>> IapPurchasedEventParams = new List<KeyValuePair<string,string>>
                {
                    new KeyValuePair<string, string>("iapId", in_params[0]),
                    new KeyValuePair<string, string>("hcDel", hcDelta),
                    new KeyValuePair<string, string>("enDel", enDelta),
                    new KeyValuePair<string, string>("rgInsts", m_rages.ToString()),
                    new KeyValuePair<string, string>("cnUsed", m_continuesUsed.ToString()),
                    new KeyValuePair<string, string>("curPwr", m_powerUpsUsed.ToString()),
                    new KeyValuePair<string, string>("mbKeys", AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS).ToString()),
                    new KeyValuePair<string, string>("glblCnt", AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString()),
                    new KeyValuePair<string, string>("firstTime", (AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.IAP_PURCHASED) == 1).ToString()),
                    new KeyValuePair<string, string>("atmpts", AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.IAP_PURCHASED).ToString()),
                };
                
                // Context keys are added only when their field is non-empty, so a purchase
                // reported before any LEVEL_STARTED omits the level keys.
                if (!string.IsNullOrEmpty(m_currentBird))
                {
                    IapPurchasedEventParams.Add(new KeyValuePair<string, string>("curBrd", m_currentBird));
                }
                if (!string.IsNullOrEmpty(m_birdsUsed))
                {
                    IapPurchasedEventParams.Add(new KeyValuePair<string, string>("birds", m_birdsUsed));
                }
                if (!string.IsNullOrEmpty(m_levelNumber))
                {
                    IapPurchasedEventParams.Add(new KeyValuePair<string, string>("curLvl", m_levelNumber));
                }
                if (!string.IsNullOrEmpty(m_levelName))
                {
                    IapPurchasedEventParams.Add(new KeyValuePair<string, string>("curLvlId", m_levelName));
                }
                if (!string.IsNullOrEmpty(m_roomNumber))
                {
                    IapPurchasedEventParams.Add(new KeyValuePair<string, string>("curLvlRm", m_roomNumber));
                }
                if (!string.IsNullOrEmpty(m_islandName))
                {
                    IapPurchasedEventParams.Add(new KeyValuePair<string, string>("islandId", m_islandName));
                }
                // Room objective figures are included only when an ObjectiveSystem instance
                // exists.
                if (ObjectiveSystem.GetInstance() != null)
                {
                    IapPurchasedEventParams.Add(new KeyValuePair<string, string>("rmObjCmp", ObjectiveSystem.GetInstance().GetCompletedRoomTargets().ToString()));
                    IapPurchasedEventParams.Add(new KeyValuePair<string, string>("rmObjRem", ObjectiveSystem.GetInstance().GetRemainingRoomTargets().ToString()));
                    IapPurchasedEventParams.Add(new KeyValuePair<string, string>("rmRem", ObjectiveSystem.GetInstance().GetRemainingRooms().ToString()));
                }
                if (!string.IsNullOrEmpty(m_wofOutcome))
                {
                    IapPurchasedEventParams.Add(new KeyValuePair<string, string>("wofOut", m_wofOutcome));
                }

                // AddPowerUpBalanceParams is handed to Fire as an extra parameter source alongside
                // the built array.
                Fire(k_eventName, IapPurchasedEventParams.ToArray(), new AddParamsDelegate(AddPowerUpBalanceParams));
          
                // Clearing after Fire makes the next purchase report only events that follow this
                // one.
                m_levelName = string.Empty;
                m_levelNumber = string.Empty;
                m_islandName = string.Empty; 
                m_roomNumber = string.Empty;
                m_currentBird = string.Empty;
                m_birdsUsed = string.Empty;
                m_wofOutcome = string.Empty;
                m_rages = 0;
                m_continuesUsed = 0;
                m_powerUpsUsed = 0;
                break;
            }
        }
    }
}
