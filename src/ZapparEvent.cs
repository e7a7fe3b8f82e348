/*
 * Builds analytics events for received Zappar campaign rewards and for marker detections.
 * SendMetric and SendDetectionMetric flatten their data into a string array for
 * AnalyticsEventSystem.CreateData; OnDataEventCreated takes that array for the two matching event
 * kinds, turns it into named parameters with BuildParams and calls Fire together with
 * AddPowerUpBalanceParams.
 */
using System.Collections.Generic;

public class ZapparEvent : BaseMetricEvent
{
    private const string k_eventName = "ZapparEventReceived";
    private const string k_eventDetectionName = "ZapparEventDetection";

    /// <summary>
    /// Expects in_params as message id, post-install flag, then type and amount pairs; each
    /// recognised InventoryItemType name sets its balance, unknown names are skipped, a repeated
    /// type keeps its last amount and any type not given stays "0". E.g. {"m1","True","ENERGY","5"}
    /// yields enDel "5" and every other balance "0".
    /// </summary>
    private KeyValuePair<string, string>[] BuildParams(bool in_firstTime, params string[] in_params)
    {
        string grindCurrencyBalance = "0";
        string totalEnergyBalance = "0";
        string powerupAimlineBalance = "0";
        string powerupBouncyBalance = "0";
        string powerupIceWandBalance = "0";
        string powerupStickyBallBalance = "0";
        string powerupWarpBalance = "0";

        string eventId = in_params[0];
        string installed = in_params[1];

        // Starting at index 2 skips the id and flag, then reads the rest two items at a time.
        for (int i = 2; i < in_params.Length; i += 2)
        {
            if (in_params[i] == InventoryItemType.ENERGY.ToString())
            {
                totalEnergyBalance = in_params[i + 1];
            }
            else if (in_params[i] == InventoryItemType.GRIND_CURRENCY.ToString())
            {
                grindCurrencyBalance = in_params[i + 1];
            }
            else if (in_params[i] == InventoryItemType.POWERUP_AIMLINE.ToString())
            {
                powerupAimlineBalance = in_params[i + 1];
            }
            else if (in_params[i] == InventoryItemType.POWERUP_BOUNCY.ToString())
            {
                powerupBouncyBalance = in_params[i + 1];
            }
            else if (in_params[i] == InventoryItemType.POWERUP_ICEWAND.ToString())
            {
                powerupIceWandBalance = in_params[i + 1];
            }
            else if (in_params[i] == InventoryItemType.POWERUP_STICKY.ToString())
            {
                powerupStickyBallBalance = in_params[i + 1];
            }
            else if (in_params[i] == InventoryItemType.POWERUP_WARP.ToString())
            {
                powerupWarpBalance = in_params[i + 1];
            }
        }

        KeyValuePair<string, string>[] paramsArray = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("enDel", totalEnergyBalance),
            new KeyValuePair<string, string>("scDel", grindCurrencyBalance),
            new KeyValuePair<string, string>("pwrAd", powerupAimlineBalance),
            new KeyValuePair<string, string>("pwrEd", powerupBouncyBalance),
            new KeyValuePair<string, string>("pwrDd", powerupIceWandBalance),
            new KeyValuePair<string, string>("pwrBd", powerupStickyBallBalance),
            new KeyValuePair<string, string>("pwrCd", powerupWarpBalance),
            new KeyValuePair<string, string>("firstTime", in_firstTime.ToString()),
            new KeyValuePair<string, string>("zapExId", eventId),
            new KeyValuePair<string, string>("zapInstl", installed)
        };

        return paramsArray;
    }

    public override void OnDataEventCreated(AnalyticMicroEvents in_eventName, params string[] in_params)
    {
        //This metric event will have a delta applied to the end balance
        if (AnalyticMicroEvents.ZAPPAR_EVENT_RECEIVED == in_eventName)
        {
            // firstTime is true when the stored count for this event kind equals 1.
            KeyValuePair<string, string>[] paramsArray = BuildParams((AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.ZAPPAR_EVENT_RECEIVED) == 1), in_params);
            Fire(k_eventName, paramsArray, new AddParamsDelegate[] { new AddParamsDelegate(AddPowerUpBalanceParams) });
        }
        else if (AnalyticMicroEvents.ZAPPAR_MARKER_DETECTION == in_eventName)
        {
            KeyValuePair<string, string>[] paramsArray = BuildParams((AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.ZAPPAR_MARKER_DETECTION) == 1), in_params);
            Fire(k_eventDetectionName, paramsArray, new AddParamsDelegate[] { new AddParamsDelegate(AddPowerUpBalanceParams) });
        }
    }

    public static void SendMetric(string in_messageId, float in_scorePercentage, bool in_isPostInstall, string in_overrideCampaignID = "")
    {
        // A non-empty override campaign id chooses the rewards, while the message id is still
        // reported as the event id.
        List<InventoryEconomyMetadata.Resource> rewards = ZapparEconomyMetadata.GetRewardForCampaign(in_overrideCampaignID != string.Empty ? in_overrideCampaignID : in_messageId, in_scorePercentage);
        List<string> metricParams = new List<string>(rewards.Count * 2);

        metricParams.Add(in_messageId);
        metricParams.Add(in_isPostInstall.ToString());

        for (int i = 0; i < rewards.Count; ++i)
        {
            // Type names and amounts go in the pair layout that BuildParams reads back.
            metricParams.Add(rewards[i].Type.ToString());
            metricParams.Add(rewards[i].Amount.ToString());
        }

        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.ZAPPAR_EVENT_RECEIVED, metricParams.ToArray());
    }

    public static void SendDetectionMetric(string in_messageId, bool in_isPostInstall = false)
    {
        // With only the id and flag, BuildParams finds no pairs, so every balance in the detection
        // event is "0".
        List<string> metricParams = new List<string>(2);

        metricParams.Add(in_messageId);
        metricParams.Add(in_isPostInstall.ToString());

        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.ZAPPAR_MARKER_DETECTION, metricParams.ToArray());
    }
}
