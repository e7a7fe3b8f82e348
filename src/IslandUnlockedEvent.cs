/*
 * Turns each ISLAND_UNLOCKED micro event into an "IslandUnlocked" metric built from the island id
 * in in_params[0] and the stored REVIVE event count. Other micro events fall through the switch,
 * and nothing is remembered between calls.
 */
using System.Collections.Generic;

public class IslandUnlockedEvent : BaseMetricEvent
{
    private const string k_eventName = "IslandUnlocked";

    public override void OnDataEventCreated(AnalyticMicroEvents in_eventName, params string[] in_params)
    {
        switch (in_eventName)
        {
            case AnalyticMicroEvents.ISLAND_UNLOCKED:
            {
                KeyValuePair<string,string>[] IslandUnlockedParams = 
                {
                    new KeyValuePair<string, string>("islandId", in_params[0]),
                    new KeyValuePair<string, string>("glblCnt", AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString()),
                };
        
                Fire(k_eventName, IslandUnlockedParams);
                break;
            }
        }
    }
}
