/*
 * Stands in for the Hatch leaderboard without any service: Init, service changes and Submit do
 * nothing, and every download succeeds at once with fifteen made-up rows.
 */
using System.Collections.Generic;

public class LeaderboardSystemMock : ILeaderboardSystem
{
    public void Init(Rcs.ServiceManager in_serviceManager) {;}
    public void OnServiceManagerChanged(Rcs.ServiceManager in_serviceManager) {}
    public void Submit(string in_leaderboardName, int in_score) {;}

    public LeaderboardSystem.Request DownloadLeaderboardData(string in_leaderboardName, LeaderboardSystem.DownloadedDelegate in_onSuccess, LeaderboardSystem.DownloadFailed in_onFail)
    {
        LeaderboardSystem.Request leaderboardRequest = new LeaderboardSystem.Request();

        // fake list data
        LeaderboardSystem.LeaderboardListElementData[] leaderboardElements = new LeaderboardSystem.LeaderboardListElementData[15];

        for (int i = 0; i < leaderboardElements.Length; i++)
        {
            string id = "friend" + i + "_mock";
            string name = "Friend " + i +" (mock)";
            bool isMe = false;

            // Row 0 is the local player, using the real account id and nickname when present,
            // which matches the player index 0 passed to the callback below.
            if(i == 0)
            {
                LocalUserSystem localUserSystem = AppSingleton<LocalUserSystem>.GetInstance();

                id = localUserSystem.GetAccountId().GetValueOrDefault("me_mock");
                name = localUserSystem.GetNickname().GetValueOrDefault("Me (mock)");
                isMe = true;
            }

            // Scores fall by 10000 per row: row 0 gets 150000, row 14 gets 10000, and the rank is
            // i+1.
            int  score = (leaderboardElements.Length - i) * 10000;

            leaderboardElements[i] = new LeaderboardSystem.LeaderboardListElementData(name, score, i+1, id, isMe);
        }

        in_onSuccess(leaderboardElements, 0);

        return leaderboardRequest;
    }
}
