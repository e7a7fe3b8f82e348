using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One analytics report. AnalyticsEventSystem hands every micro event to every metric event; each
/// keeps the state it needs and fires its report when its own event comes.
/// </summary>
public abstract class BaseMetricEvent
{
    /// <summary>
    /// Appends shared parameter groups to a report before it is sent.
    /// </summary>
    public delegate void AddParamsDelegate(List<KeyValuePair<string, string>> io_params);

    public abstract void OnDataEventCreated(AnalyticMicroEvents in_eventName, params string[] in_params);

    /// <summary>
    /// Sends the report with in_params followed by whatever the add delegates append, in order.
    /// </summary>
    protected void Fire(string in_eventName, KeyValuePair<string, string>[] in_params, params AddParamsDelegate[] in_addParams)
    {
        List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>(in_params);
        for (int i = 0; i < in_addParams.Length; ++i)
        {
            in_addParams[i](parameters);
        }

        AppSingleton<AnalyticsEventSystem>.GetInstance().SendMetric(in_eventName, parameters);
    }

    /// <summary>
    /// Current stock of each power-up, staged items included: pwrA to pwrE.
    /// </summary>
    protected void AddPowerUpBalanceParams(List<KeyValuePair<string, string>> io_params)
    {
        AddCount(io_params, AnalyticsParams.k_aimlinePowerupBalance, InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_AIMLINE));
        AddCount(io_params, AnalyticsParams.k_stickyPowerupBalance, InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_STICKY));
        AddCount(io_params, AnalyticsParams.k_warpPowerupBalance, InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_WARP));
        AddCount(io_params, AnalyticsParams.k_icewandPowerupBalance, InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_ICEWAND));
        AddCount(io_params, AnalyticsParams.k_bouncyPowerupBalance, InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_BOUNCY));
    }

    /// <summary>
    /// Building tokens held towards each power-up: pPrgA to pPrgE.
    /// </summary>
    protected void AddPowerUpProgressParams(List<KeyValuePair<string, string>> io_params)
    {
        AddCount(io_params, AnalyticsParams.k_aimlinePowerupProgress, InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.AIMLINE_BUILDING_CURRENCY));
        AddCount(io_params, AnalyticsParams.k_stickyPowerupProgress, InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.STICKY_BUILDING_CURRENCY));
        AddCount(io_params, AnalyticsParams.k_warpPowerupProgress, InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.WARP_BUILDING_CURRENCY));
        AddCount(io_params, AnalyticsParams.k_icewandPowerupProgress, InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.ICEWAND_BUILDING_CURRENCY));
        AddCount(io_params, AnalyticsParams.k_bouncyPowerupRequires, InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.BOUNCY_BUILDING_CURRENCY));
    }

    /// <summary>
    /// Where the last launched bird ended up, how far it flew and how often it bounced; zeros when
    /// no bird has been launched.
    /// </summary>
    protected void AddBirdStateParams(List<KeyValuePair<string, string>> io_params)
    {
        Vector3 position = Vector3.zero;
        float distance = 0f;
        int bounces = 0;

        if (LauncherSystem.GetInstance() != null)
        {
            Maybe<GameObject> lastBird = LauncherSystem.GetInstance().GetLastUsedLaunchable();
            if (lastBird.HasValue() && lastBird.GetValue() != null)
            {
                position = lastBird.GetValue().transform.position;
                BirdController birdController = lastBird.GetValue().GetComponent<BirdController>();
                if (birdController != null)
                {
                    distance = birdController.GetDistanceTravelled();
                    bounces = birdController.GetNumBounces();
                }
            }
        }

        io_params.Add(new KeyValuePair<string, string>(AnalyticsParams.k_locationX, Mathf.Round(position.x).ToString()));
        io_params.Add(new KeyValuePair<string, string>(AnalyticsParams.k_locationY, Mathf.Round(position.y).ToString()));
        io_params.Add(new KeyValuePair<string, string>(AnalyticsParams.k_distanceTravelled, Mathf.Round(distance).ToString()));
        io_params.Add(new KeyValuePair<string, string>(AnalyticsParams.k_bounces, bounces.ToString()));
    }

    private static void AddCount(List<KeyValuePair<string, string>> io_params, string in_key, int in_count)
    {
        io_params.Add(new KeyValuePair<string, string>(in_key, in_count.ToString()));
    }
}
