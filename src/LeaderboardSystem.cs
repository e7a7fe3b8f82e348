using System;

/// <summary>
/// Friends leaderboards per level, through a LeaderboardSystemHatch created in Init. Requests show
/// the locally cached copy first, then the downloaded one, which also refreshes the cache; the
/// cache is filled ahead for coming levels while the map is shown.
/// </summary>
public class LeaderboardSystem : AppSingleton<LeaderboardSystem>, IMilenorSystem
{
    public delegate void DownloadedDelegate(LeaderboardListElementData[] in_data, int in_playerIndex);
    public delegate void DownloadFailed(Rcs.Leaderboard.ErrorCode in_errorCode);

    /// <summary>
    /// Handle to one download. Cancelling only stops its callbacks; the download itself runs on.
    /// </summary>
    public class Request
    {
        private bool m_isCancelled = false;

        public void Cancel()
        {
            m_isCancelled = true;
        }

        public bool IsCancelled()
        {
            return m_isCancelled;
        }
    }

    /// <summary>
    /// One row in the form kept in the local cache file.
    /// </summary>
    [Serializable]
    public class LeaderboardData
    {
        public string Name;
        public int Score;
        public int Rank;
        public string AccountID;
        public bool IsMe;
    }

    /// <summary>
    /// One row as the tables show it.
    /// </summary>
    public class LeaderboardListElementData
    {
        private LeaderboardData m_data = new LeaderboardData();

        public LeaderboardListElementData(string in_name, int in_score, int in_rank, string in_accountID, bool in_isMe)
        {
            m_data.Name = in_name;
            m_data.Score = in_score;
            m_data.Rank = in_rank;
            m_data.AccountID = in_accountID;
            m_data.IsMe = in_isMe;
        }

        public LeaderboardListElementData(LeaderboardData in_data)
            : this(in_data.Name, in_data.Score, in_data.Rank, in_data.AccountID, in_data.IsMe)
        {
        }

        public string GetName()
        {
            return m_data.Name;
        }

        public int GetScore()
        {
            return m_data.Score;
        }

        public int GetRank()
        {
            return m_data.Rank;
        }

        public string GetAccountID()
        {
            return m_data.AccountID;
        }

        /// <summary>
        /// A copy, so changing it does not change this row.
        /// </summary>
        public LeaderboardData GetLeaderboardData()
        {
            return new LeaderboardData
            {
                Name = m_data.Name,
                Score = m_data.Score,
                Rank = m_data.Rank,
                AccountID = m_data.AccountID,
                IsMe = m_data.IsMe
            };
        }
    }

    private ILeaderboardSystem m_leaderboardSystemImpl = null;
    private LocalLeaderboardStorageSystem m_localStorage = new LocalLeaderboardStorageSystem();
    private bool m_isLocalStorageInitialised = false;

    public void Init(Rcs.ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        m_leaderboardSystemImpl = new LeaderboardSystemHatch();
        m_leaderboardSystemImpl.Init(in_serviceManager);
        in_completeDelegate();
    }

    public void InitPostSession(Rcs.ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        in_completeDelegate();
    }

    public void OnLocalUserChanged(string in_accountId, LocalUserSystem.AccountStatus in_status)
    {
    }

    public void OnServiceManagerChanged(Rcs.ServiceManager in_serviceManager)
    {
        m_leaderboardSystemImpl.OnServiceManagerChanged(in_serviceManager);
    }

    /// <summary>
    /// The cache starts on the first map visit, once progress has been loaded.
    /// </summary>
    private void Update()
    {
        SceneLoadSystem sceneLoadSystem = AppSingleton<SceneLoadSystem>.GetInstance();
        if (sceneLoadSystem == null || sceneLoadSystem.GetCurrentSceneType() != SceneLoadSystem.Scenes.MAP)
        {
            return;
        }

        if (!m_isLocalStorageInitialised)
        {
            m_isLocalStorageInitialised = true;
            m_localStorage.Init();
        }

        m_localStorage.Update();
    }

    /// <summary>
    /// Each level has its own leaderboard, named after the level.
    /// </summary>
    public void Submit(LevelsListSystem.LevelInfo in_levelInfo, int in_score)
    {
        m_leaderboardSystemImpl.Submit(in_levelInfo.LevelName, in_score);
    }

    public Request DownloadLeaderboardData(string in_leaderboardName, DownloadedDelegate in_onSuccess, DownloadFailed in_onFail)
    {
        return m_leaderboardSystemImpl.DownloadLeaderboardData(in_leaderboardName, in_onSuccess, in_onFail);
    }

    /// <summary>
    /// A cached copy is passed to in_onSuccess straight away; the download then calls it again
    /// with fresh rows. A failed download is reported only when there was no cached copy.
    /// </summary>
    public Request RequestLeaderboardData(string in_leaderboardName, DownloadedDelegate in_onSuccess, DownloadFailed in_onFail)
    {
        bool hasCachedData = m_localStorage.Load(in_leaderboardName, in_onSuccess);

        return DownloadLeaderboardData(in_leaderboardName,
            (LeaderboardListElementData[] in_data, int in_playerIndex) =>
            {
                m_localStorage.UpdateSave(Array.ConvertAll(in_data, element => element.GetLeaderboardData()), in_playerIndex, in_leaderboardName);
                in_onSuccess(in_data, in_playerIndex);
            },
            (Rcs.Leaderboard.ErrorCode in_errorCode) =>
            {
                if (!hasCachedData && in_onFail != null)
                {
                    in_onFail(in_errorCode);
                }
            });
    }
}
