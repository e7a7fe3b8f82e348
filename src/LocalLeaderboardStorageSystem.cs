/*
 * Caches friends leaderboards for levels near the player's progress, downloading one level's
 * leaderboard at a time and saving each to a per-user JSON file that Load reads back. Init records
 * the island and progress, names the first level to fetch and enters PENDING with a twenty-minute
 * wait. Update does nothing outside the map scene; in PENDING, once the wait has passed, it starts
 * a download for a full user. The download callbacks drive ChangeState through SUCCESS, FAIL or
 * FINISHED, which moves to the next level or rearms the wait.
 */
using System;

public class LocalLeaderboardStorageSystem
{
    /// <summary>
    /// Serialized shape of a save file: the rows plus the index of the player's row among them.
    /// </summary>
    [Serializable]
    public class LeaderboardLocalData
    {
        public int                                  PlayerIndex;
        public LeaderboardSystem.LeaderboardData[]  Data;
    }

    enum CachingState
    {
        NONE,
        NOT_CONNECTED,
        PENDING,
        DOWNLOADING,
        SUCCESS,
        FAIL,
        FINISHED
    }

    private const string k_leaderboardSavePrefix = "LeaderboardData_Level_";
    private readonly TimeSpan k_waitTime = new TimeSpan(0, 20, 0);
    private const int k_numberLevelAheadFromCurrent = 5;

    private CachingState m_cachingState;
    private string m_currentIsland = string.Empty;
    private string m_currentDownloadLeaderboard = string.Empty;
    private int m_highestUnlockedLevel;
    /// <summary>
    /// Offset from m_highestUnlockedLevel of the level being fetched; m_targetLevelsToDownload is
    /// the last offset to fetch.
    /// </summary>
    private int m_levelIncrement;
    private int m_targetLevelsToDownload;
    private DateTime m_targetDateTime;

    public void Init()
    {
        m_levelIncrement = 0;

        m_currentIsland = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();
        m_highestUnlockedLevel = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(m_currentIsland).GetValue().ProgressNumber;
        // At most five levels past the highest unlocked one, capped by the playable count: with 20
        // playable levels and highest 16 this is min(5, 20-1-16) = 3, so offsets 0 to 3 fetch
        // levels 16 to 19.
        m_targetLevelsToDownload = Math.Min(k_numberLevelAheadFromCurrent, AppSingleton<LevelsListSystem>.GetInstance().GetPlayableLevelsCount(m_currentIsland) - 1 - m_highestUnlockedLevel);

        UpdateCurrentDownloadingLeaderboardName();
        RecalculateWaitTime();

        ChangeState(CachingState.PENDING);
    }

    private void ChangeState(CachingState in_downloadState)
    {
        if(in_downloadState == m_cachingState)
        {
            return;
        }

        // The state is stored before acting, so if a download callback fires before
        // DownloadLeaderboardData returns, the nested ChangeState sees DOWNLOADING and proceeds.
        m_cachingState = in_downloadState;

        switch(m_cachingState)
        {
            case CachingState.DOWNLOADING:
                AppSingleton<LeaderboardSystem>.GetInstance().DownloadLeaderboardData(m_currentDownloadLeaderboard, 
                                                                                     OnDownloadSuccess, 
                                                                                     OnDownloadFail);
                break;
            // FINISHED only rearms the wait; Update acts only in PENDING, so no further download
            // starts from here until Init sets PENDING again.
            case CachingState.FINISHED:
                RecalculateWaitTime();
                break;            
            case CachingState.SUCCESS:
                // Offsets run from 0 to the target inclusive with no wait between them, since the
                // target time has already passed. After the last one the wait is rearmed and a new
                // pass starts at level 1: 20 playable levels give offsets 0 to 19, levels 1 to 20.
                if (m_levelIncrement < m_targetLevelsToDownload)
                {
                    ++m_levelIncrement;
                }
                else
                {
                    RecalculateWaitTime();

                    m_highestUnlockedLevel = 1;
                    m_levelIncrement = 0;
                    m_targetLevelsToDownload = AppSingleton<LevelsListSystem>.GetInstance().GetPlayableLevelsCount(m_currentIsland) - 1;
                }
                UpdateCurrentDownloadingLeaderboardName();
                ChangeState(CachingState.PENDING);
                break;            
            // FAIL returns straight to PENDING without rearming the wait, so the same level is
            // tried again on the next Update in the map scene.
            case CachingState.FAIL:
                ChangeState(CachingState.PENDING);
                break;
        }
    }

    /// <summary>
    /// Returns false without calling in_onSuccess when the file is missing or can't be parsed;
    /// otherwise calls back synchronously with the saved rows and player index.
    /// </summary>
    public bool Load(string in_leaderboardName, LeaderboardSystem.DownloadedDelegate in_onSuccess)
    {
        string      filename        = CreateSaveFileName(in_leaderboardName);

        if (TextFileUtils.DoesFileExist(filename, TextFileUtils.Location.PERSISTENT))
        {
            string  fileContent         = TextFileUtils.ReadFromFilePossiblyEncrypted(filename, TextFileUtils.Location.PERSISTENT);
            Maybe<LeaderboardLocalData> loadedContent = JsonUtils.ParseJsonFileFromBuffer<LeaderboardLocalData>(fileContent);

            if (loadedContent.HasValue())
            {
                LeaderboardLocalData                        leaderboardData     = loadedContent.GetValue();
                LeaderboardSystem.LeaderboardListElementData[]  leaderboardElements = Array.ConvertAll(leaderboardData.Data, element => new LeaderboardSystem.LeaderboardListElementData(element));

                in_onSuccess(leaderboardElements, leaderboardData.PlayerIndex);

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Writes under the same per-user name that Load reads, as both go through CreateSaveFileName.
    /// </summary>
    public void UpdateSave(LeaderboardSystem.LeaderboardData[] in_data, int in_playerIndex, string in_leaderboardName)
    {
        string  filename    = CreateSaveFileName(in_leaderboardName);

        LeaderboardLocalData    leaderboardData = new LeaderboardLocalData();
        leaderboardData.Data        = in_data;
        leaderboardData.PlayerIndex = in_playerIndex;

        JsonUtils.SaveDataToJsonFileOnDevice(filename, leaderboardData);
    }

    public void Update()
    {
        if (AppSingleton<SceneLoadSystem>.GetInstance().GetCurrentSceneType() != SceneLoadSystem.Scenes.MAP)
        {
            return;
        }

        switch(m_cachingState)
        {
            case CachingState.PENDING:
                if ((m_targetDateTime - DateTime.Now).TotalSeconds <= 0.0)
                {
                    // Guests and unknown users never download; they go to FINISHED instead.
                    if (AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus() != LocalUserSystem.AccountStatus.FULL_USER)
                    {
                        ChangeState(CachingState.FINISHED);
                    }
                    else
                    {
                        ChangeState(CachingState.DOWNLOADING);
                    }
                }
                break;
        }
    }

    private void OnDownloadSuccess(LeaderboardSystem.LeaderboardListElementData[] in_data, int in_playerIndex)
    {
        LeaderboardSystem.LeaderboardData[] leaderboardData = Array.ConvertAll(in_data, element => element.GetLeaderboardData());

        // m_currentDownloadLeaderboard still names the level just fetched, because it advances
        // only in the SUCCESS step.
        UpdateSave(leaderboardData, in_playerIndex, m_currentDownloadLeaderboard);

        ChangeState(CachingState.SUCCESS);
    }

    private void OnDownloadFail(Rcs.Leaderboard.ErrorCode in_errorCode)
    {
        // Network failure parks the state in NOT_CONNECTED, which Update does not act on; a
        // missing level ends in FINISHED; any other code goes through FAIL back to PENDING.
        switch(in_errorCode)
        {
            case Rcs.Leaderboard.ErrorCode.ErrorNetworkFailure:
                ChangeState(CachingState.NOT_CONNECTED);
                break;
            case Rcs.Leaderboard.ErrorCode.ErrorNoSuchLevel:
                ChangeState(CachingState.FINISHED);
                break;
            default:
                ChangeState(CachingState.FAIL);
                break;
        }
    }

    private void RecalculateWaitTime()
    {
        DateTime    now = DateTime.Now;

        m_targetDateTime = now.Add(k_waitTime);
    }

    /// <summary>
    /// Looks up the level at progress number highest plus offset on the island current at call
    /// time, stores its name as the next leaderboard and returns it.
    /// </summary>
    private string UpdateCurrentDownloadingLeaderboardName()
    {
        int                       targetLevel  = m_highestUnlockedLevel + m_levelIncrement;
        LevelsListSystem.LevelInfo targetLevelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForProgressNumber(AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland(), targetLevel);
        return m_currentDownloadLeaderboard = targetLevelInfo.LevelName;
    }

    private string CreateSaveFileName(string in_leaderboardName)
    {
        // With the user prefix, account abc and leaderboard L3 give abc_LeaderboardData_Level_L3,
        // or unknown_LeaderboardData_Level_L3 when there is no account id.
        string saveName = string.Format("{0}{1}", k_leaderboardSavePrefix, in_leaderboardName);

        return AppSingleton<LocalUserSystem>.GetInstance().BuildLocalUserFilename(saveName);
    }
}
