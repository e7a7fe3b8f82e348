using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts analytics events and level attempts across sessions, kept as JSON in PlayerPrefs.
/// AnalyticsEventSystem records each event before the metric events see it, so a count read
/// while handling an event already includes that event.
/// </summary>
public class AnalyticsStorageSystem : AppSingleton<AnalyticsStorageSystem>
{
    private const string k_prefsKey = "AnalyticsStorage";

    /// <summary>
    /// Level keys are "island:levelNumber".
    /// </summary>
    public class SaveData
    {
        public Dictionary<string, int> EventCounts = new Dictionary<string, int>();
        public Dictionary<string, int> LevelAttempts = new Dictionary<string, int>();
        public Dictionary<string, int> LevelAttemptsToComplete = new Dictionary<string, int>();
    }

    private SaveData m_saveData = null;

    public int GetEventCount(AnalyticMicroEvents in_event)
    {
        int count;
        return GetData().EventCounts.TryGetValue(in_event.ToString(), out count) ? count : 0;
    }

    public int GetLevelAttempts(string in_islandName, string in_levelNumber)
    {
        int attempts;
        return GetData().LevelAttempts.TryGetValue(BuildLevelKey(in_islandName, in_levelNumber), out attempts) ? attempts : 0;
    }

    /// <summary>
    /// Zero until the level is first completed, then the number of attempts that took.
    /// </summary>
    public int GetLevelAttemptsToComplete(string in_islandName, string in_levelNumber)
    {
        int attempts;
        return GetData().LevelAttemptsToComplete.TryGetValue(BuildLevelKey(in_islandName, in_levelNumber), out attempts) ? attempts : 0;
    }

    /// <summary>
    /// Called before the metric events handle in_event. LEVEL_STARTED carries the level number
    /// first and the island third.
    /// </summary>
    public void RecordEvent(AnalyticMicroEvents in_event, string[] in_params)
    {
        SaveData data = GetData();
        data.EventCounts[in_event.ToString()] = GetEventCount(in_event) + 1;

        if (in_event == AnalyticMicroEvents.LEVEL_STARTED && in_params.Length > 2)
        {
            string levelKey = BuildLevelKey(in_params[2], in_params[0]);
            data.LevelAttempts[levelKey] = GetLevelAttempts(in_params[2], in_params[0]) + 1;
        }

        Save();
    }

    /// <summary>
    /// Called after the metric events have handled in_event, so the LEVEL_COMPLETE report still
    /// sees zero attempts to complete on a first completion. LEVEL_COMPLETE carries the same level
    /// number and island as LEVEL_STARTED.
    /// </summary>
    public void RecordEventHandled(AnalyticMicroEvents in_event, string[] in_params)
    {
        if (in_event == AnalyticMicroEvents.LEVEL_COMPLETE && in_params.Length > 2 && GetLevelAttemptsToComplete(in_params[2], in_params[0]) == 0)
        {
            GetData().LevelAttemptsToComplete[BuildLevelKey(in_params[2], in_params[0])] = GetLevelAttempts(in_params[2], in_params[0]);
            Save();
        }
    }

    private static string BuildLevelKey(string in_islandName, string in_levelNumber)
    {
        return in_islandName + ":" + in_levelNumber;
    }

    private SaveData GetData()
    {
        if (m_saveData == null)
        {
            m_saveData = JsonUtils.ParseJsonFileFromBuffer<SaveData>(PlayerPrefs.GetString(k_prefsKey, string.Empty)).GetValueOrDefault(new SaveData());
        }

        return m_saveData;
    }

    private void Save()
    {
        PlayerPrefs.SetString(k_prefsKey, JsonUtils.SerialiseDataToJson(m_saveData));
        PlayerPrefs.Save();
    }
}
