/*
 * Adapts the Rcs leaderboard service to ILeaderboardSystem. Submit sends one score, and
 * DownloadLeaderboardData fetches the scores of the local user's friends, turns each result into a
 * list element and marks the local player's row. The service handle is taken in Init and replaced
 * on every service manager change, so one of those must run before Submit or a download. Errors
 * from both calls go through OnError, which picks a log level per error code.
 */
using System;

public class LeaderboardSystemHatch : ILeaderboardSystem
{
    private Rcs.ServiceLeaderboard m_leaderboard = null;
    
    public void Init(Rcs.ServiceManager in_serviceManager)
    {
        m_leaderboard = in_serviceManager.GetServiceLeaderboard();
    }

    public void OnLocalUserChanged(string in_accountId, LocalUserSystem.AccountStatus in_status)
    {
    }

    public void OnServiceManagerChanged(Rcs.ServiceManager in_serviceManager)
    {
        m_leaderboard = in_serviceManager.GetServiceLeaderboard();
    }

    public void Submit(string in_leaderboardName, int in_score)
    {
        // The int score is widened to the 64-bit points value; the success callback is empty, so
        // only failures are reported, through OnError.
        Rcs.Leaderboard.Score score = new Rcs.Leaderboard.Score(in_leaderboardName);
        score.SetPoints(Convert.ToInt64(in_score));

        m_leaderboard.SubmitScore(score,
            delegate(){},
            delegate(Rcs.Leaderboard.ErrorCode error) { OnError("Submit Score", error); }
        );
    }

    public LeaderboardSystem.Request DownloadLeaderboardData(string in_leaderboardName, LeaderboardSystem.DownloadedDelegate in_onSuccess, LeaderboardSystem.DownloadFailed in_onFail)
    {
        // Falls back to an empty id when the local user has none; result rows are compared with
        // this id to find the player's own row.
        var playerId = (AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().HasValue()) ? AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValue() : string.Empty;
        return DownloadFriendsLeaderboardData(in_leaderboardName, playerId, in_onSuccess, in_onFail);
    }
        
    private LeaderboardSystem.Request DownloadFriendsLeaderboardData(string in_leaderboardName, string in_playerID, LeaderboardSystem.DownloadedDelegate in_onSuccess, LeaderboardSystem.DownloadFailed in_onFail)
    {
        // Both callbacks check this request's IsCancelled before reporting, so cancelling it keeps
        // results and failures from reaching the caller.
        LeaderboardSystem.Request leaderboardRequest = new LeaderboardSystem.Request();

        FriendsManager.Friend[] friends = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager().GetFriends();

        // With no friends the service is not called: success is reported at once, before this
        // method returns, with an empty array and player index -1.
        if (friends.Length == 0)
        {
            in_onSuccess(new LeaderboardSystem.LeaderboardListElementData[0], -1);
            return leaderboardRequest;
        }

        // Only friends' Hatch account ids are requested; the local user's id is not added here, so
        // the player's row appears only if the service returns it.
        Rcs.StringList friendsIds = new Rcs.StringList(friends.Length);
        for (int i = 0; i < friends.Length; ++i)
        {
            friendsIds.Add(friends[i].HatchAccountId);
        }

        m_leaderboard.FetchScores(friendsIds, in_leaderboardName,
            delegate(Rcs.LeaderboardResults results)
            {
                // Rows keep the service's result order, so playerIndex is the position of the
                // player's row in that order, or -1 if absent.
                LeaderboardSystem.LeaderboardListElementData[] leaderboardElements = new LeaderboardSystem.LeaderboardListElementData[results.Count];

                int playerIndex = -1;

                for (int i = 0; i < results.Count; ++i)
                {
                    string accountId = results[i].GetScore().GetAccountId();

                    string name = string.Empty;
                    bool   isMe = accountId == in_playerID;

                    if (!isMe)
                    {
                        // A row that is not the player's is looked up as a friend by account id
                        // and labelled with that friend's Facebook name.
                        FriendsManager.Friend friend = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager().GetFriend(accountId).GetValue();

                        name = friend.FacebookData.Name;
                    }
                    else
                    {
                        playerIndex = i;
                        name        = "ME";
                    }

                    // Points are narrowed back to int; the rank comes from the service result, not
                    // from the row position.
                    leaderboardElements[i] = new LeaderboardSystem.LeaderboardListElementData(name, (int)results[i].GetScore().GetPoints(), results[i].GetRank(), accountId, isMe);
                }

                // The elements are built even for a cancelled request; only the delivery is
                // skipped.
                if (!leaderboardRequest.IsCancelled())
                {
                    in_onSuccess(leaderboardElements, playerIndex);
                }
            },
            delegate(Rcs.Leaderboard.ErrorCode error)
            {
                OnError("Fetch top Scores: " + in_leaderboardName, error);
                // OnError logs even when the request was cancelled; in_onFail is optional and may
                // be null.
                if (!leaderboardRequest.IsCancelled() && in_onFail != null) in_onFail(error);
            }
        );

        return leaderboardRequest;
    }

    /// <summary>
    /// Network failures log nothing; 'other reason' and unlisted codes log errors, while invalid
    /// parameters and a missing level log warnings.
    /// </summary>
    private void OnError(string in_method, Rcs.Leaderboard.ErrorCode in_error)
    {
        switch (in_error)
        {
            case Rcs.Leaderboard.ErrorCode.ErrorOtherReason:
                LogUtils.ErrorLog(in_method + " Failed because of 'other' reason");
                break;
            case Rcs.Leaderboard.ErrorCode.ErrorInvalidParameters:
                LogUtils.WarningLog(in_method + " Failed because of invalid parameters");
                break;
            case Rcs.Leaderboard.ErrorCode.ErrorNetworkFailure:
                break;
            case Rcs.Leaderboard.ErrorCode.ErrorNoSuchLevel:
                LogUtils.WarningLog(in_method + " Failed because no such level");
                break;
            default:
                LogUtils.ErrorLog(in_method + " Failed!");
                break;
        }
    }

}
