/*
 * Tracks the current level, room and starting key count from micro events and reports a
 * "KeyPurchased" metric when keys are restocked. LEVEL_STARTED, ROOM_STARTED and
 * MYSTERY_BOX_STARTED only store values. KEYS_RESTOCKED combines them with the restock arguments
 * and data from the inventory and storage singletons, then calls Fire. None of the fields is ever
 * cleared, so each report reuses the latest values seen.
 */
using System.Collections.Generic;

public class KeyPurchasedEvent : BaseMetricEvent 
{
    private const string k_eventName = "KeyPurchased";

    private string m_levelNumber = string.Empty;
    private string m_levelName = string.Empty;
    private string m_islandName = string.Empty;
    private string m_roomNumber = string.Empty;
    /// <summary>
    /// Stays null until the first MYSTERY_BOX_STARTED and is passed to the report as it stands.
    /// </summary>
    private string m_initialMbKeys;

    public override void OnDataEventCreated(AnalyticMicroEvents in_eventName, params string[] in_params)
    {
        switch (in_eventName)
        {
            case AnalyticMicroEvents.LEVEL_STARTED:
                m_levelNumber = in_params[0];
                m_levelName = in_params[1];
                m_islandName = in_params[2];
                break;
            case AnalyticMicroEvents.ROOM_STARTED:
            {
                m_roomNumber = in_params[0];
                break;
            }
            case AnalyticMicroEvents.MYSTERY_BOX_STARTED:
            {
                m_initialMbKeys = in_params[0];
                break;
            }
            case AnalyticMicroEvents.KEYS_RESTOCKED:
            {
                // in_params[0] is sent as the amount, and in_params[1] is sent with a leading
                // minus sign, so "50" becomes hcDel "-50". firstTime is true only when the stored
                // KEYS_RESTOCKED count is exactly 1.
                List<KeyValuePair<string,string>> KeyPurchasedParams = new List<KeyValuePair<string,string>>
                {
                    new KeyValuePair<string, string>("amnt", in_params[0]),
                    new KeyValuePair<string, string>("item", InventoryItemType.KEYS.ToString()),
                    new KeyValuePair<string, string>("hcDel", "-" + in_params[1]),
                    new KeyValuePair<string, string>("mbIntKeys", m_initialMbKeys),
                    new KeyValuePair<string, string>("mbKeys", AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS).ToString()),
                    new KeyValuePair<string, string>("glblCnt", AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString()),
                    new KeyValuePair<string, string>("firstTime", (AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.KEYS_RESTOCKED) == 1).ToString()),
                    new KeyValuePair<string, string>("atmpts", AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.KEYS_RESTOCKED).ToString()),
                };
                
                // Level and room keys are added only once the matching start events have supplied
                // non-empty values.
                if (!string.IsNullOrEmpty(m_levelNumber))
                {
                    KeyPurchasedParams.Add(new KeyValuePair<string, string>("curLvl", m_levelNumber));
                }
                if (!string.IsNullOrEmpty(m_levelName))
                {
                    KeyPurchasedParams.Add(new KeyValuePair<string, string>("curLvlId", m_levelName));
                }
                if (!string.IsNullOrEmpty(m_roomNumber))
                {
                    KeyPurchasedParams.Add(new KeyValuePair<string, string>("curLvlRm", m_roomNumber));
                }
                if (!string.IsNullOrEmpty(m_islandName))
                {
                    KeyPurchasedParams.Add(new KeyValuePair<string, string>("islandId", m_islandName));
                }
                Fire(k_eventName, KeyPurchasedParams.ToArray());
                   
                break;
            }
        }
    }
}
