/*
 * Decides whether a saga-map level bundle should stay on the device. It keeps a level if it falls
 * inside a prebuffer window ahead of the island's highest unlocked or last played level, if it was
 * played within a timer that depends on whether it has been completed, or if its download is still
 * fresh. The timers and buffer sizes come from a JSON configuration loaded in OnAwake, which must
 * run before any of these checks read it.
 */
using System.Collections.Generic;
public class ContentTriggeringSystem : AppSingleton<ContentTriggeringSystem>
{
    private const string k_configFilename = "Metadata/AssetManagement/ContentTriggeringSystem";
    private ConfigurationData m_configData;

    /// <summary>
    /// Tuning values for the keep rules. The field initializers give the defaults: 24-hour timers,
    /// a prebuffer of 10 levels ahead of the highest unlocked level and 3 ahead of the last played
    /// level.
    /// </summary>
    public class ConfigurationData
    {
        public int CompletedLevelTimerInHours
        {
            get { return m_completedLevelTimerInHours; }
            set { m_completedLevelTimerInHours = value; }
        }
        public int UncompletedLevelTimerInHours
        {
            get { return m_uncompletedLevelTimerInHours; }
            set { m_uncompletedLevelTimerInHours = value; }
        }
        public int DownloadExpiringTimerInHours
        {
            get { return m_downloadExpiringTimerInHours; }
            set { m_downloadExpiringTimerInHours = value; }
        }
        public int HighestUnlockedBufferSize
        {
            get { return m_highestUnlockedPrebufferSize; }
            set { m_highestUnlockedPrebufferSize = value; }
        }
        public int LastPlayedLevelPrebufferSize
        {
            get { return m_lastPlayedLevelPrebufferSize; }
            set { m_lastPlayedLevelPrebufferSize = value; }
        }

        public static ConfigurationData LoadConfigurationFile()
        {
            return JsonUtils.ParseJsonFileFromAssetBundle<ConfigurationData>(k_configFilename, JsonUtils.LoadType.DOWNLOAD).GetValue();
        }

        private int m_completedLevelTimerInHours = 24;
        private int m_uncompletedLevelTimerInHours = 24;
        private int m_downloadExpiringTimerInHours = 24;
        private int m_highestUnlockedPrebufferSize = 10;
        private int m_lastPlayedLevelPrebufferSize = 3;
    }

    /// <summary>
    /// Every keep check reads m_configData, so it has to be loaded here before they run.
    /// </summary>
    public override void OnAwake()
    {
        m_configData = ConfigurationData.LoadConfigurationFile();
    }

    public void RequestSagaMapLevelBundleDownload(LevelsListSystem.LevelInfo in_levelInfo)
    {
    }

    public void RequestSocialLevelBundlesDownload(List<string> in_oldLevelsList, List<string> in_newLevelsList)
    {
    }

    public void UpdateSagaMapLevelBundlesStatus()
    {
    }

    private bool ShouldKeepSagaMapLevelBundle(LevelsListSystem.LevelInfo in_levelInfo, out float out_value)
    {
        float relativeToHighestUnlockedPosition;
        // This needs an initial value because the || below can skip the second call, which is the
        // only thing that would otherwise assign it.
        float relativeToLastPlayedPosition = 0f;
        bool shouldBeKept = ( IsAheadHighestUnlockedLevel(in_levelInfo, out relativeToHighestUnlockedPosition) || IsAheadLastPlayedLevel(in_levelInfo, out relativeToLastPlayedPosition) );
        if (shouldBeKept)
        {
            // Reports the smaller of the two window fractions, which means the position closer to
            // the start of a window.
            out_value = UnityEngine.Mathf.Min(relativeToHighestUnlockedPosition, relativeToLastPlayedPosition);
            return true;
        }

        // Outside both windows, the reported fraction is 1, the same value the window checks use
        // for "not ahead".
        out_value = 1.0f;
        return ( ! HasBeenCompleted(in_levelInfo) && HasBeenPlayedRecently(in_levelInfo, m_configData.UncompletedLevelTimerInHours) )
            || ( HasBeenCompleted(in_levelInfo) && HasBeenPlayedRecently(in_levelInfo, m_configData.CompletedLevelTimerInHours) )
            || ( HasBeenDownloadedRecently(in_levelInfo) );
    }

    private bool ShouldKeepSocialLevelBundle(LevelsListSystem.LevelInfo in_levelInfo)
    {
        return (AppSingleton<SocialChallengeSystem>.GetInstance() != null);
    }

    private bool HasBeenCompleted(LevelsListSystem.LevelInfo in_levelInfo)
    {
        // A level counts as completed once its highest rank reaches 3 or more.
        int rankInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestRankForLevel(in_levelInfo);
        return (rankInfo >= 3);
    }

    private bool HasBeenPlayedRecently(LevelsListSystem.LevelInfo in_levelInfo, int in_timerInHours)
    {
        // Converts hours to seconds, so a 24-hour timer becomes 86400 seconds.
        long timerInSeconds = in_timerInHours*3600;
        long lastPlayedTimestamp = AppSingleton<LevelProgressSystem>.GetInstance().GetLastPlayedTimestampForLevel(in_levelInfo);
        long timeDelta = Time.unixTimestamp - lastPlayedTimestamp;

        // A negative delta means the stored timestamp is later than the current time, and that is
        // not treated as recent. For example, a level played 3600 seconds ago with a 24-hour timer
        // gives 0 <= 3600 < 86400, so it is recent.
        return timeDelta >= 0 && timeDelta < timerInSeconds;
    }

    private bool HasBeenDownloadedRecently(LevelsListSystem.LevelInfo in_levelInfo)
    {
        bool hasBeenDownloadedRecently = false;

        // The download key is the level name in lower case.
        string levelSpecificKey = in_levelInfo.LevelName.ToLower();
        if (IsKeyReady(levelSpecificKey))
        {
            // Expiry is the key's creation time plus the configured hours. It is compared against
            // server time, not the local Time.unixTimestamp that the play timer uses.
            long expirationTimestampInSeconds = AppSingleton<DownloadManager>.GetInstance().GetKeyCreationTime(levelSpecificKey) + m_configData.DownloadExpiringTimerInHours*3600;
            hasBeenDownloadedRecently = AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp() < expirationTimestampInSeconds;
        }

        return hasBeenDownloadedRecently;
    }

    private bool IsAheadHighestUnlockedLevel(LevelsListSystem.LevelInfo in_levelInfo, out float out_value) {
        Maybe<LevelsListSystem.LevelInfo> highestUnlockedLevelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(in_levelInfo.IslandName);
        if (highestUnlockedLevelInfo.HasValue())
        {
            out_value = GetPositionRelativeToPrebufferAsFraction(in_levelInfo, highestUnlockedLevelInfo.GetValue(), m_configData.HighestUnlockedBufferSize);
            // Only fractions in [0, 1) count as inside the window, which covers the starting level
            // and the levels after it but not the level a full buffer ahead.
            return out_value >= 0f && out_value < 1f;
        }
        else
        {
            out_value = 1.0f;
            return false;
        }
    }

    private bool IsAheadLastPlayedLevel(LevelsListSystem.LevelInfo in_levelInfo, out float out_value)
    {
        Maybe<LevelsListSystem.LevelInfo> lastPlayedLevelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetLastPlayedLevelInfoForIsland(in_levelInfo.IslandName);
        if (lastPlayedLevelInfo.HasValue())
        {
            out_value = GetPositionRelativeToPrebufferAsFraction(in_levelInfo, lastPlayedLevelInfo.GetValue(), m_configData.LastPlayedLevelPrebufferSize);
            return out_value >= 0f && out_value < 1f;
        }
        else
        {
            out_value = 1.0f;
            return false;
        }
    }

    private float GetPositionRelativeToPrebufferAsFraction(LevelsListSystem.LevelInfo in_levelInfo, LevelsListSystem.LevelInfo in_startingLevelInfo, int in_bufferSize)
    {
        // For example, with the level at progress 15, the start at 10 and a buffer of 10, the
        // result is 0.5, which is inside. Progress 20 gives 1.0, which is outside, and progress 9
        // gives -0.1, which is behind the start.
        int levelDelta = in_levelInfo.ProgressNumber - in_startingLevelInfo.ProgressNumber;
        return (float) levelDelta / (float) in_bufferSize;
    }

    private bool IsKeyReady(string in_key)
    {
        // Only keys in the READY state have a creation time that is used for the expiry check.
        return AppSingleton<DownloadManager>.GetInstance().GetKeyStatus(in_key) == DownloadManager.KeyStatus.READY;
    }
}
