// Stand-in for the Rcs SDK's session (ServiceSession, Session, OtherPlayer): signing in gives the device's local
// account, whose id is made once and kept in a local file (Rcs/account.json in the data folder). No social network
// is linked, so looking players up by a Facebook id finds nobody.
using System;
using System.Collections.Generic;

namespace Rcs
{
    public static class Session
    {
        public enum IdType
        {
            AccountId,
            FacebookId
        }

        public enum ErrorCode
        {
            ErrorInvalidParameters,
            ErrorNetworkFailure,
            ErrorOther
        }
    }

    /// <summary>Another player found by ServiceSession.FindPlayers.</summary>
    public class OtherPlayer
    {
        private readonly string m_playerId;

        public OtherPlayer(string in_playerId)
        {
            m_playerId = in_playerId;
        }

        public string GetPlayerId()
        {
            return m_playerId;
        }
    }

    public class ServiceSession
    {
        public delegate void LoginCallback();
        public delegate void ErrorCallback(Session.ErrorCode in_errorCode);
        public delegate void FindPlayersCallback(Dictionary<string, OtherPlayer> in_players);

        private class AccountFile
        {
            public string AccountId;
        }

        private const string k_accountFile = "account.json";
        private static string s_accountId;
        private static string s_accountDir;
        private bool m_loggedIn;

        /// <summary>The device's account id, made on first use and kept in the account file.</summary>
        internal static string LocalAccountId
        {
            get
            {
                string dir = LocalFiles.DataDir;
                if (s_accountId == null || s_accountDir != dir)
                {
                    AccountFile account = LocalFiles.Load<AccountFile>(k_accountFile);
                    if (string.IsNullOrEmpty(account.AccountId))
                    {
                        account.AccountId = Guid.NewGuid().ToString("N");
                        LocalFiles.Save(k_accountFile, account);
                    }
                    s_accountId = account.AccountId;
                    s_accountDir = dir;
                }
                return s_accountId;
            }
        }

        /// <summary>Signs in the local account; always succeeds.</summary>
        public void Login(LoginCallback in_successCallback, ErrorCallback in_errorCallback)
        {
            string accountId = LocalAccountId;
            m_loggedIn = !string.IsNullOrEmpty(accountId);
            if (in_successCallback != null)
            {
                in_successCallback();
            }
        }

        public bool IsLoggedIn()
        {
            return m_loggedIn;
        }

        /// <summary>The signed-in account's id, or an empty string before Login.</summary>
        public string GetAccountId()
        {
            return m_loggedIn ? LocalAccountId : string.Empty;
        }

        /// <summary>
        /// Maps each given id to the player who has it. Only the local account is known here, and it has no
        /// Facebook id.
        /// </summary>
        public void FindPlayers(Session.IdType in_idType, StringList in_ids, FindPlayersCallback in_successCallback, ErrorCallback in_errorCallback)
        {
            if (in_ids == null)
            {
                if (in_errorCallback != null) in_errorCallback(Session.ErrorCode.ErrorInvalidParameters);
                return;
            }

            Dictionary<string, OtherPlayer> players = new Dictionary<string, OtherPlayer>();
            string localId = LocalAccountId;
            if (in_idType == Session.IdType.AccountId && in_ids.Contains(localId))
            {
                players[localId] = new OtherPlayer(localId);
            }
            if (in_successCallback != null)
            {
                in_successCallback(players);
            }
        }
    }
}
