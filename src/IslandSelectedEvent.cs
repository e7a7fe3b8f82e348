/*
 * Turns each ISLAND_SELECTED micro event into an "IslandSelected" metric carrying the island id
 * from in_params[0] and the stored REVIVE event count. Every other micro event is ignored, and no
 * state is kept between calls.
 */
using System.Collections.Generic;

public class IslandSelectedEvent : BaseMetricEvent
{
    private const string k_eventName = "IslandSelected";
    
    public override void OnDataEventCreated(AnalyticMicroEvents in_eventName, params string[] in_params)
    {
        switch (in_eventName)
        {
            case AnalyticMicroEvents.ISLAND_SELECTED:
            {
                KeyValuePair<string,string>[] IslandSelectedParams =
                {
                    new KeyValuePair<string, string>("islandId", in_params[0]),
                    new KeyValuePair<string, string>("glblCnt", AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString()),
                };
        
                Fire(k_eventName, IslandSelectedParams);
                break;
            }
        }
    }
}
