/*
 * Tracks the player's social rank and the XP still needed to reach the next rank, and syncs both
 * as one MetaData record through online storage. AwardSocialXP advances the rank against per-rank
 * thresholds from SocialXPEconomyMetadata and pushes each new rank onto the local
 * SocialChallengeParticipant. UpdateDisplay derives the Display fields from the two counters. The
 * same record is saved privately and under the public "SocialXpData" key, which
 * PullOtherAccountData reads for other accounts.
 */
using System;
using Rcs;
using UnityEngine;

public class PlayerXP : AppSingleton<PlayerXP>, IOnlineStorage
{
    /// <summary>
    /// Serialised shape of the two counters; ToNextRank is the XP remaining, not a threshold.
    /// </summary>
    public class MetaData
    {
        private int m_currRank;
        private int m_toNextRank = 10;

        public MetaData()
        {
            m_currRank = 0;
            m_toNextRank = 10;
        }

        public MetaData(int in_currRank, int in_toNextRank)
        {
            m_currRank = in_currRank;
            m_toNextRank = in_toNextRank;
        }

        public int CurrentRank
        {
            get { return m_currRank; }
            set { m_currRank = value; }
        }
        public int ToNextRank
        {
            get { return m_toNextRank; }
            set { m_toNextRank = value; }
        }
    }

    private const string k_storageKey = "PlayerXP";
    public const int k_xpReward = 25;
    public const int k_premiumRewardValue = 5;

    /// <summary>
    /// Counts down as XP is awarded, and is refilled from the next rank's threshold on each
    /// rank-up.
    /// </summary>
    private int m_toNextSocialRank;
    private int m_currSocialRank;
    [HideInInspector]
    public int DisplayRank;
    [HideInInspector]
    public int DisplayDelta;
    [HideInInspector]
    public int PointsToBeAwarded;

    public string GetStorageKey()
    {
        return PlayerXP.k_storageKey;
    }

    /// <summary>
    /// Placeholder until Pull loads stored data or resets a new player; a rank of 0 is shown to players as 1.
    /// </summary>
    private void Start()
    {
        m_currSocialRank = 0;
        m_toNextSocialRank = 1;

        DisplayRank = m_currSocialRank + 1;
        DisplayDelta = 0;

        PointsToBeAwarded = 0;
    }

    #region OnlineStorageUtils
    
    public void Pull(Action in_completeDelegate)
    {
        OnlineStorageSystem.GetInstance().PullPrivate(PlayerXP.k_storageKey, delegate(string data)
        {
            OnPullSuccess(data);
            UpdateDisplay();
            in_completeDelegate();
        }, 
        delegate
        {
            // Nothing stored yet: a new player starts at rank 0 with its full threshold to go.
            Reset();
            UpdateDisplay();
            in_completeDelegate();
        });

        // Pull is asynchronous, so this may use values from before the pulled data arrives; the
        // display is recomputed once that data is applied.
        UpdateDisplay();
    }

    /// <summary>
    /// Shows a rank one higher than the stored one. Example: a current-rank threshold of 100 with
    /// 30 still to go gives DisplayDelta 70.
    /// </summary>
    private void UpdateDisplay()
    {
        DisplayRank = m_currSocialRank + 1;
        // DisplayDelta is XP already earned within the current rank.
        DisplayDelta = GetDeltaXPToNextSocialRank(m_currSocialRank) - m_toNextSocialRank;
    }

    public void Save()
    {
        string data = JsonUtils.SerialiseDataToJson(new MetaData(m_currSocialRank, m_toNextSocialRank), false);

        OnlineStorageSystem.GetInstance().SavePrivate(PlayerXP.k_storageKey, data);
        OnlineStorageSystem.GetInstance().SavePublic("SocialXpData", data);
    }

    /// <summary>
    /// Starts a new player at rank 0 with the full rank-0 threshold remaining, then saves.
    /// </summary>
    public void Reset()
    {
        m_currSocialRank = 0;
        m_toNextSocialRank = GetDeltaXPToNextSocialRank(m_currSocialRank);
        Save();
    }

    /// <summary>
    /// Applies public resolutions the same way as private ones, replacing both counters.
    /// </summary>
    public void OnResolvedPublic(string in_data)
    {
        if (!string.IsNullOrEmpty(in_data))
        {
            OnPullSuccess(in_data);
        }
    }

    public void OnResolvedPrivate(string in_data)
    {
        if (!string.IsNullOrEmpty(in_data))
        {
            OnPullSuccess(in_data);
        }
    }

    public void OnPushedPublic()
    {
    }

    public void OnPushedPrivate()
    {
    }

    /// <summary>
    /// Data that fails to parse leaves the current counters untouched.
    /// </summary>
    public void OnPullSuccess(string in_data)
    {
        Maybe<MetaData> parseData = JsonUtils.ParseJsonFileFromBuffer<MetaData>(in_data);
        if (parseData.HasValue())
        {
            m_currSocialRank = parseData.GetValue().CurrentRank;
            m_toNextSocialRank = parseData.GetValue().ToNextRank;
        }
    }

    /// <summary>
    /// Ignores both inputs and returns the in-memory counters.
    /// </summary>
    public string SolveConflictPublic(string in_localValue, string in_remoteValue)
    {
        return JsonUtils.SerialiseDataToJson(new MetaData(m_currSocialRank, m_toNextSocialRank), false);
    }


    /// <summary>
    /// The higher rank wins. On equal rank, the side with less XP remaining wins, and a full tie
    /// returns the remote value.
    /// </summary>
    public string SolveConflictPrivate(string in_localValue, string in_remoteValue)
    {
        LogUtils.WarningLog(string.Format(this.GetType() + "::OnPushConflict - Push conflict"));
        if (string.IsNullOrEmpty(in_localValue))
        {
            return in_remoteValue;
        }
        else if (string.IsNullOrEmpty(in_remoteValue))
        {
            return in_localValue;
        }

        Maybe<MetaData> localData = JsonUtils.ParseJsonFileFromBuffer<MetaData>(in_localValue);
        Maybe<MetaData> remoteData = JsonUtils.ParseJsonFileFromBuffer<MetaData>(in_remoteValue);

        if (localData.GetValue().CurrentRank != remoteData.GetValue().CurrentRank)
        {
            return localData.GetValue().CurrentRank > remoteData.GetValue().CurrentRank ? in_localValue : in_remoteValue;
        }
        else
        {
            return localData.GetValue().ToNextRank < remoteData.GetValue().ToNextRank ? in_localValue : in_remoteValue;
        }
    }

    public void PullOtherAccountData(string[] in_hatchIDs, ServiceStorage.DataByAccountIdGetCallback in_successDelegate, ServiceStorage.DataGetErrorCallback in_failedDelegate)
    {
        OnlineStorageSystem.GetInstance().PullOthersPublic(in_hatchIDs, "SocialXpData", in_successDelegate, in_failedDelegate);
    }

    public string ConvertVersion(int in_from, int in_to, string in_toConvert)
    {
        // do nothing
        return in_toConvert;
    }
    #endregion

    #region XPRelatedFunctions

    public int GetCurrentSocialRank()
    {
        return m_currSocialRank;
    }

    /// <summary>
    /// Spends the award against the remaining amount and ranks up as many times as it covers.
    /// Example: 10 remaining, an award of 25, and next thresholds of 20 then 40. The first pass
    /// ranks up, leaving 15 to spend and 20 remaining; the second pass lowers the remaining amount
    /// to 5 and ends. An exact hit ranks up with 0 remaining. Does not save or update the display
    /// fields.
    /// </summary>
    public void AwardSocialXP(int in_xpReward)
    {
        PointsToBeAwarded += in_xpReward;
        int remainingXp = in_xpReward;
        while (remainingXp > 0)
        {
            int newValue = remainingXp - m_toNextSocialRank;
            if (newValue >= 0)
            {
                m_currSocialRank++;
                m_toNextSocialRank = GetDeltaXPToNextSocialRank(m_currSocialRank);

                Maybe<string> accountId = LocalUserSystem.GetInstance().GetAccountId();
                SocialChallengeParticipant participant = SocialChallengeSystem.GetInstance().GetParticipant(accountId.GetValue());
                participant.SocialRank = m_currSocialRank;
            }
            else
            {
                m_toNextSocialRank -= remainingXp;
            }
            remainingXp = newValue;
        }
    }

    public int GetDeltaXPToNextSocialRank(int in_rank)
    {
        return SocialXPEconomyMetadata.GetRankThreshold(in_rank);
    }

    /// <summary>
    /// Sums the thresholds for all ranks below in_rank: rank 3 adds ranks 0, 1 and 2, and a rank of
    /// 0 or less returns 0.
    /// </summary>
    public int GetTotalXpForRank(int in_rank)
    {
        int retval = 0;
        for (int i = 0; i < in_rank; i++)
        {
            retval += GetDeltaXPToNextSocialRank(i);
        }
        return retval;
    }
    #endregion
}
