/*
 * Measures one level attempt from micro events and reports it as a "LevelComplete" metric whether
 * the level is passed, failed or cancelled. LEVEL_STARTED snapshots the time and five power-up
 * counts. Bird, room, rage, revive, power-up and WOF events update running fields during play. Any
 * of the three end events computes differences against those snapshots, reads score, objective,
 * launcher and attempt data from singletons, and calls Fire with two extra parameter sources. Only
 * the counters, bird list and room count are reset afterwards; other fields keep their last values
 * until overwritten.
 */
using System.Collections.Generic;

public class LevelCompleteEvent : BaseMetricEvent
{
    private const string k_eventName = "LevelComplete";

    private const string k_winResult = "pass";
    private const string k_failResult = "fail";
    private const string k_cancelResult = "cancel";

    /// <summary>
    /// Holds real time since startup at the last LEVEL_STARTED, used for the rounded level
    /// duration.
    /// </summary>
    private float m_levelStartedTime = 0f;

    /// <summary>
    /// Player plus staged power-up counts at LEVEL_STARTED. The end event reports the current count
    /// minus these, so 3 at start and 1 at end gives -2.
    /// </summary>
    private int m_bouncyPowerUpAmount = 0;
    private int m_icePowerUpAmount = 0;
    private int m_stickyPowerUpAmount = 0;
    private int m_warpPowerUpAmount = 0;
    private int m_aimlinePowerUpAmount = 0;

    private string m_wofResult;

    /// <summary>
    /// Starts null; string concatenation treats null as empty, so the first fire of "a" yields
    /// "a:".
    /// </summary>
    private string m_birdsFired;
    private string m_currentBird;
    private string m_currentRoom;
    
    private int m_continuesUsed = 0;
    private int m_powerUpsUsed = 0;
    private int m_ragesUsed = 0;

    /// <summary>
    /// Level score at the most recent BIRD_FIRED, so brdSc is the score gained since the last
    /// launch.
    /// </summary>
    private int m_shotStartScore = 0;
    /// <summary>
    /// Starts at -1 because each ROOM_STARTED adds one, including the first room, so three rooms
    /// started gives rmCmp 2.
    /// </summary>
    private int m_roomsCompleted = -1;
    
    public override void OnDataEventCreated(AnalyticMicroEvents in_eventName, params string[] in_params)
    {
        switch (in_eventName)
        {
            case AnalyticMicroEvents.LEVEL_STARTED:
                m_levelStartedTime = UnityEngine.Time.realtimeSinceStartup;

                m_bouncyPowerUpAmount = InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_BOUNCY);
                m_icePowerUpAmount = InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_ICEWAND);
                m_stickyPowerUpAmount = InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_STICKY);
                m_warpPowerUpAmount = InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_WARP);
                m_aimlinePowerUpAmount = InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_AIMLINE);
                break;
            case AnalyticMicroEvents.WOF_OUTCOME:
                m_wofResult = in_params[0];
                break;
            case AnalyticMicroEvents.REVIVE:
                ++m_continuesUsed;
                break;
            case AnalyticMicroEvents.POWERUP_USED:
                ++m_powerUpsUsed;
                break;
            case AnalyticMicroEvents.RAGE_FIRED:
                ++m_ragesUsed;
                break;
            case AnalyticMicroEvents.BIRD_FIRED:
                m_currentBird = in_params[0];
                m_birdsFired += in_params[0] + ":";
                m_shotStartScore = LevelScoreSystem.GetInstance().Score;
                break;
            case AnalyticMicroEvents.ROOM_STARTED:
                m_currentRoom = in_params[0];
                ++m_roomsCompleted;
                break;
            case AnalyticMicroEvents.LEVEL_COMPLETE:
            case AnalyticMicroEvents.LEVEL_FAILED:
            case AnalyticMicroEvents.LEVEL_CANCELLED:
            {
                // Elapsed seconds are rounded to a whole number, so a start at 10.2 and an end at
                // 73.9 gives 64.
                float levelDuration = UnityEngine.Mathf.Round(UnityEngine.Time.realtimeSinceStartup - m_levelStartedTime);
                int aimlinePowerUpDelta = InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_AIMLINE) - m_aimlinePowerUpAmount;
                int bouncyPowerUpDelta = InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_BOUNCY) - m_bouncyPowerUpAmount;
                int stickyPowerUpDelta = InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_STICKY) - m_stickyPowerUpAmount;
                int warpPowerUpDelta = InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_WARP) - m_warpPowerUpAmount;
                int icePowerUpDelta = InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_ICEWAND) - m_icePowerUpAmount;
                // This is the GRIND_CURRENCY amount currently in staging storage, or 0 when there
                // is no staging instance. It is not a difference against a snapshot.
                int energyDelta = (StagingInventory.GetInstance() != null ? StagingInventory.GetInstance().GetStorage().GetAmount(InventoryItemType.GRIND_CURRENCY) : 0);
                int shotDelta = LevelScoreSystem.GetInstance().Score - m_shotStartScore;
                // LEVEL_COMPLETE maps to "pass", LEVEL_FAILED to "fail" and LEVEL_CANCELLED to
                // "cancel".
                string result = in_eventName == AnalyticMicroEvents.LEVEL_COMPLETE ? k_winResult : in_eventName == AnalyticMicroEvents.LEVEL_FAILED ? k_failResult : k_cancelResult;

                // Only LEVEL_COMPLETE reads a fourth argument and the other end events use "0";
                // the same value is sent for both mbIntKeys and mbKeys.
                string mbKeys = in_eventName == AnalyticMicroEvents.LEVEL_COMPLETE ? in_params[3] : "0";
                float distance = 0f;
                int bounces = 0;
                // Distance and bounces come from the BirdController on the last launched object
                // and stay 0 when nothing has been launched.
                Maybe<UnityEngine.GameObject> lastLaunchable = LauncherSystem.GetInstance().GetLastUsedLaunchable();
                if (lastLaunchable.HasValue())
                {
                    UnityEngine.GameObject go = LauncherSystem.GetInstance().GetLastUsedLaunchable().GetValue();
                    BirdController bird = go.GetComponent<BirdController>();
                    distance = bird.GetDistanceTravelled();
                    bounces = bird.GetNumBounces();
                }

                // End events pass level number, level id and island id in in_params[0] to
                // in_params[2], and attempts are looked up by island id then level number.
                int levelAttempts = AppSingleton<AnalyticsStorageSystem>.GetInstance().GetLevelAttempts(in_params[2], in_params[0]);
                int levelAttemptsToComplete = AppSingleton<AnalyticsStorageSystem>.GetInstance().GetLevelAttemptsToComplete(in_params[2], in_params[0]);
            
                // wofOut, curBrd and curLvlRm are never cleared, so they can carry values from an
                // earlier level, or be null before their first event. firstTime is true when the
                // stored attempts-to-complete count is 0.
                KeyValuePair<string,string>[] LevelCompleteParams = 
                {
                    new KeyValuePair<string, string>("lvlDur", levelDuration.ToString()),
                    new KeyValuePair<string, string>("pwrAd", aimlinePowerUpDelta.ToString()),
                    new KeyValuePair<string, string>("pwrEd", bouncyPowerUpDelta.ToString()),
                    new KeyValuePair<string, string>("pwrBd", stickyPowerUpDelta.ToString()),
                    new KeyValuePair<string, string>("pwrCd", warpPowerUpDelta.ToString()),
                    new KeyValuePair<string, string>("pwrDd", icePowerUpDelta.ToString()),
                    new KeyValuePair<string, string>("scDel", energyDelta.ToString()),
                    new KeyValuePair<string, string>("result", result),
                    new KeyValuePair<string, string>("wofOut", m_wofResult),
                    new KeyValuePair<string, string>("cnUsed", m_continuesUsed.ToString()),
                    new KeyValuePair<string, string>("curPwr", m_powerUpsUsed.ToString()),
                    new KeyValuePair<string, string>("rgInsts", m_ragesUsed.ToString()),
                    new KeyValuePair<string, string>("birds", m_birdsFired),
                    new KeyValuePair<string, string>("curBrd", m_currentBird),
                    new KeyValuePair<string, string>("curLvl", in_params[0]),
                    new KeyValuePair<string, string>("curLvlId", in_params[1]),
                    new KeyValuePair<string, string>("islandId", in_params[2]),
                    new KeyValuePair<string, string>("curLvlRm", m_currentRoom),
                    new KeyValuePair<string, string>("score", LevelScoreSystem.GetInstance().Score.ToString()),
                    new KeyValuePair<string, string>("stars", LevelScoreSystem.GetInstance().GetCurrentRank().ToString()),
                    new KeyValuePair<string, string>("rmObjCmp", AppSingleton<ObjectiveSystem>.GetInstance().GetCompletedRoomTargets().ToString()),
                    new KeyValuePair<string, string>("rmObjRem", AppSingleton<ObjectiveSystem>.GetInstance().GetRemainingRoomTargets().ToString()),
                    new KeyValuePair<string, string>("rmCmp", m_roomsCompleted.ToString()),
                    new KeyValuePair<string, string>("bncs", bounces.ToString()),
                    new KeyValuePair<string, string>("mbIntKeys", mbKeys),
                    new KeyValuePair<string, string>("mbKeys", mbKeys),
                    new KeyValuePair<string, string>("brdSc", shotDelta.ToString()),
                    new KeyValuePair<string, string>("glblCnt", AppSingleton<AnalyticsStorageSystem>.GetInstance().GetEventCount(AnalyticMicroEvents.REVIVE).ToString()),
                    new KeyValuePair<string, string>("dists", UnityEngine.Mathf.Round(distance).ToString()),
                    new KeyValuePair<string, string>("atmpts", levelAttempts.ToString()),
                    new KeyValuePair<string, string>("atmptComp", levelAttemptsToComplete.ToString()),
                    new KeyValuePair<string, string>("firstTime", (levelAttemptsToComplete == 0).ToString())
                };
                
                // Both delegates are given to Fire as extra parameter sources after the fixed
                // array.
                Fire(k_eventName, LevelCompleteParams, new AddParamsDelegate(AddPowerUpBalanceParams), new AddParamsDelegate(AddPowerUpProgressParams));
                    
                // Only the per-attempt counters, bird list and room count are reset here; the
                // power-up snapshots and start time are replaced at the next LEVEL_STARTED.
                m_continuesUsed = 0;
                m_powerUpsUsed = 0;
                m_ragesUsed = 0;
                m_birdsFired = string.Empty;
                m_roomsCompleted = -1;
                break;
            }
        }
    }
}
