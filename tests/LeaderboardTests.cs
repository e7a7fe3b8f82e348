/*
 * Checks score submission and leaderboard downloads through LeaderboardSystem. The stored score is
 * read back straight from Rcs.ServiceLeaderboard. Downloads go through friend lists and a copy
 * kept on the device.
 */
using System.Collections.Generic;
using Xunit;

public class LeaderboardTests : MetaTest
{
    public LeaderboardTests()
    {
        CreateOnlineSystems();
        // The level info for a name comes from LevelsListSystem, so it must exist before Submit is
        // called.
        Create("LevelsListSystem", typeof(LevelsListSystem));
    }

    [Fact]
    public void ASubmittedScoreReachesTheServiceButWithNoFriendsTheDownloadIsEmpty()
    {
        LevelsListSystem.LevelInfo level = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName("Level_1");
        AppSingleton<LeaderboardSystem>.GetInstance().Submit(level, 1234);

        long stored = 0;
        // The callback reads the points of the first result row into stored.
        new Rcs.ServiceLeaderboard().FetchScores(new Rcs.StringList(0), "Level_1", in_results => stored = in_results[0].GetScore().GetPoints(), null);
        Assert.Equal(1234, stored);

        // Facebook is never logged in, so there are no friends: the job answers at once with no rows, not even
        // the player's own, and the player's index is -1.
        LeaderboardSystem.LeaderboardListElementData[] rows = null;
        int playerIndex = 0;
        AppSingleton<LeaderboardSystem>.GetInstance().DownloadLeaderboardData("Level_1", (in_rows, in_index) => { rows = in_rows; playerIndex = in_index; }, null);
        Assert.Empty(rows);
        Assert.Equal(-1, playerIndex);
    }

    [Fact]
    public void ARequestAnswersFromTheDevicesCopyFirstOnceOneIsKept()
    {
        List<int> answers = new List<int>();
        LeaderboardSystem.DownloadedDelegate onSuccess = (in_rows, in_index) => answers.Add(in_index);
        AppSingleton<LeaderboardSystem>.GetInstance().RequestLeaderboardData("Level_2", onSuccess, null);
        Assert.Equal(new[] { -1 }, answers);
        // The first request kept a copy, so the second adds two answers, one of them from that
        // copy, for three in all.
        AppSingleton<LeaderboardSystem>.GetInstance().RequestLeaderboardData("Level_2", onSuccess, null);
        Assert.Equal(new[] { -1, -1, -1 }, answers);
    }
}
