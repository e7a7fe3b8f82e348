// Stand-in for the Rcs SDK's leaderboard service (ServiceLeaderboard, Leaderboard.Score, Leaderboard.ErrorCode,
// LeaderboardResults): keeps each account's best submitted score per leaderboard in a local file
// (Rcs/leaderboards.json in the data folder) and returns the asked accounts' scores ranked, best first.
using System.Collections.Generic;

namespace Rcs
{
    public static class Leaderboard
    {
        public enum ErrorCode
        {
            ErrorInvalidParameters,
            ErrorNetworkFailure,
            ErrorNoSuchLevel,
            ErrorOtherReason,
            SOMETHING_WENT_WRONG
        }

        public class Score
        {
            private readonly string m_leaderboardName;
            private string m_accountId = string.Empty;
            private long m_points;

            public Score(string in_leaderboardName)
            {
                m_leaderboardName = in_leaderboardName;
            }

            internal Score(string in_leaderboardName, string in_accountId, long in_points)
            {
                m_leaderboardName = in_leaderboardName;
                m_accountId = in_accountId;
                m_points = in_points;
            }

            public string GetLeaderboardName() { return m_leaderboardName; }
            public string GetAccountId() { return m_accountId; }
            public long GetPoints() { return m_points; }
            public void SetPoints(long in_points) { m_points = in_points; }
        }

        /// <summary>One row of the results: a score and its 1-based rank.</summary>
        public class Result
        {
            private readonly Score m_score;
            private readonly int m_rank;

            internal Result(Score in_score, int in_rank)
            {
                m_score = in_score;
                m_rank = in_rank;
            }

            public Score GetScore() { return m_score; }
            public int GetRank() { return m_rank; }
        }
    }

    public class LeaderboardResults : List<Leaderboard.Result>
    {
    }

    public class ServiceLeaderboard
    {
        public delegate void SubmitSuccessCallback();
        public delegate void FetchSuccessCallback(LeaderboardResults in_results);
        public delegate void ErrorCallback(Leaderboard.ErrorCode in_errorCode);

        private const string k_leaderboardFile = "leaderboards.json";

        /// <summary>Keeps the score if it beats the signed-in account's best on that leaderboard.</summary>
        public void SubmitScore(Leaderboard.Score in_score, SubmitSuccessCallback in_successCallback, ErrorCallback in_errorCallback)
        {
            if (in_score == null || string.IsNullOrEmpty(in_score.GetLeaderboardName()))
            {
                if (in_errorCallback != null) in_errorCallback(Leaderboard.ErrorCode.ErrorInvalidParameters);
                return;
            }

            Dictionary<string, Dictionary<string, long>> boards = LocalFiles.Load<Dictionary<string, Dictionary<string, long>>>(k_leaderboardFile);
            Dictionary<string, long> board;
            if (!boards.TryGetValue(in_score.GetLeaderboardName(), out board))
            {
                board = new Dictionary<string, long>();
                boards[in_score.GetLeaderboardName()] = board;
            }

            string accountId = ServiceSession.LocalAccountId;
            long best;
            if (!board.TryGetValue(accountId, out best) || in_score.GetPoints() > best)
            {
                board[accountId] = in_score.GetPoints();
                LocalFiles.Save(k_leaderboardFile, boards);
            }
            if (in_successCallback != null) in_successCallback();
        }

        /// <summary>
        /// The scores of the given accounts and of the signed-in account, best first. A leaderboard that no score
        /// was ever submitted to gives ErrorNoSuchLevel.
        /// </summary>
        public void FetchScores(StringList in_accountIds, string in_leaderboardName, FetchSuccessCallback in_successCallback, ErrorCallback in_errorCallback)
        {
            if (in_accountIds == null || string.IsNullOrEmpty(in_leaderboardName))
            {
                if (in_errorCallback != null) in_errorCallback(Leaderboard.ErrorCode.ErrorInvalidParameters);
                return;
            }

            Dictionary<string, long> board;
            if (!LocalFiles.Load<Dictionary<string, Dictionary<string, long>>>(k_leaderboardFile).TryGetValue(in_leaderboardName, out board))
            {
                if (in_errorCallback != null) in_errorCallback(Leaderboard.ErrorCode.ErrorNoSuchLevel);
                return;
            }

            HashSet<string> wanted = new HashSet<string>(in_accountIds);
            wanted.Add(ServiceSession.LocalAccountId);
            List<Leaderboard.Score> scores = new List<Leaderboard.Score>();
            foreach (KeyValuePair<string, long> entry in board)
            {
                if (wanted.Contains(entry.Key))
                {
                    scores.Add(new Leaderboard.Score(in_leaderboardName, entry.Key, entry.Value));
                }
            }
            scores.Sort((a, b) => b.GetPoints().CompareTo(a.GetPoints()));

            LeaderboardResults results = new LeaderboardResults();
            for (int i = 0; i < scores.Count; ++i)
            {
                // Equal points share the rank of the first of them.
                int rank = (i > 0 && scores[i].GetPoints() == scores[i - 1].GetPoints()) ? results[i - 1].GetRank() : i + 1;
                results.Add(new Leaderboard.Result(scores[i], rank));
            }
            if (in_successCallback != null) in_successCallback(results);
        }
    }
}
