using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The local user on this device, signed in through the Rcs session, which gives the device's
/// local account. LoginAuto signs in as a guest unless the account was already a full user;
/// LoginFull makes the same account a full user. The last user is remembered in PlayerPrefs. Once
/// the post-session init has run, every IMilenorSystem is told when the account or its status
/// changes.
/// </summary>
public class LocalUserSystemHatch : ILocalUserSystem
{
    private const string k_lastSessionUserKey = "LastSessionUser";
    private const string k_lastGuestSessionUserKey = "LastGuestSessionUser";
    private const string k_lastSessionFullUserKey = "LastSessionFullUser";

    private Rcs.ServiceManager m_serviceManager = null;
    private Rcs.ServiceSession m_session = null;
    private IMilenorSystem[] m_milenorSystems = new IMilenorSystem[0];
    private FriendsManager m_friendsManager = new FriendsManager();
    private Maybe<string> m_accountId = Maybe<string>.None();
    private LocalUserSystem.AccountStatus m_accountStatus = LocalUserSystem.AccountStatus.UNKNOWN_USER;
    private bool m_isPostSessionInitDone = false;

    public void Init(Rcs.ServiceManager in_serviceManager, IMilenorSystem[] in_milenorSystems, Action in_completeDelegate)
    {
        m_serviceManager = in_serviceManager;
        m_milenorSystems = in_milenorSystems;
        in_completeDelegate();
    }

    /// <summary>
    /// Completes once the friends list has been cached.
    /// </summary>
    public void InitPostSession(Rcs.ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        m_serviceManager = in_serviceManager;
        m_isPostSessionInitDone = true;
        CacheFriends(in_completeDelegate);
    }

    /// <summary>
    /// Signs the session in to its local account; a full user stays one across sessions.
    /// </summary>
    public void LoginAuto(Action in_successDelegate, Action<LocalUserSystem.ErrorCode> in_failDelegate, Action<LocalUserSystem.ErrorCode> in_createAccountFailDelegate)
    {
        Login(() =>
        {
            Maybe<string> lastUser = LoadLastSessionUser();
            bool wasFullUser = lastUser.HasValue() && lastUser.GetValue() == m_session.GetAccountId() && PlayerPrefs.GetInt(k_lastSessionFullUserKey, 0) == 1;

            SetUser(m_session.GetAccountId(), wasFullUser ? LocalUserSystem.AccountStatus.FULL_USER : LocalUserSystem.AccountStatus.GUEST_USER);
            in_successDelegate();
        }, in_failDelegate);
    }

    /// <summary>
    /// Makes the signed-in local account a full user, then refreshes the friends list. No social
    /// network is linked, so that list stays empty.
    /// </summary>
    public void LoginFull(Action in_successDelegate, Action<LocalUserSystem.ErrorCode> in_failDelegate)
    {
        Login(() =>
        {
            SetUser(m_session.GetAccountId(), LocalUserSystem.AccountStatus.FULL_USER);
            CacheFriends(in_successDelegate);
        }, in_failDelegate);
    }

    /// <summary>
    /// The session answers a login at once, so there is never one in flight to cancel.
    /// </summary>
    public void CancelLogin()
    {
    }

    public LocalUserSystem.AccountStatus GetAccountStatus()
    {
        return m_accountStatus;
    }

    /// <summary>
    /// A local account has no name or picture of its own.
    /// </summary>
    public Maybe<string> GetNickname()
    {
        return Maybe<string>.None();
    }

    public Maybe<string> GetAvatarURL()
    {
        return Maybe<string>.None();
    }

    public Maybe<string> GetAccountId()
    {
        return m_accountId;
    }

    /// <summary>
    /// One local account is also its own customer.
    /// </summary>
    public Maybe<string> GetCustomerId()
    {
        return m_accountId;
    }

    public FriendsManager GetFriendsManager()
    {
        return m_friendsManager;
    }

    public void OnServiceManagerChanged(Rcs.ServiceManager in_serviceManager)
    {
        m_serviceManager = in_serviceManager;
    }

    public void OnApplicationPause(bool in_pause)
    {
    }

    public IEnumerator OnApplicationFocus(bool in_focus)
    {
        yield break;
    }

    public Maybe<string> LoadLastSessionUser()
    {
        return LoadPrefsString(k_lastSessionUserKey);
    }

    public Maybe<string> LoadLastGuestSessionUser()
    {
        return LoadPrefsString(k_lastGuestSessionUserKey);
    }

    private void SetUser(string in_accountId, LocalUserSystem.AccountStatus in_status)
    {
        bool hasChanged = !m_accountId.HasValue() || m_accountId.GetValue() != in_accountId || m_accountStatus != in_status;

        m_accountId = Maybe<string>.Some(in_accountId);
        m_accountStatus = in_status;

        PlayerPrefs.SetString(k_lastSessionUserKey, in_accountId);
        PlayerPrefs.SetInt(k_lastSessionFullUserKey, (in_status == LocalUserSystem.AccountStatus.FULL_USER) ? 1 : 0);
        if (in_status == LocalUserSystem.AccountStatus.GUEST_USER)
        {
            PlayerPrefs.SetString(k_lastGuestSessionUserKey, in_accountId);
        }
        PlayerPrefs.Save();

        // Before the post-session init the systems have no session to rebind, and they read the
        // account when they start.
        if (hasChanged && m_isPostSessionInitDone)
        {
            for (int i = 0; i < m_milenorSystems.Length; ++i)
            {
                m_milenorSystems[i].OnLocalUserChanged(in_accountId, in_status);
            }
        }
    }

    private void Login(Action in_successDelegate, Action<LocalUserSystem.ErrorCode> in_failDelegate)
    {
        m_session = m_serviceManager.GetServiceSession();
        if (m_session.IsLoggedIn())
        {
            in_successDelegate();
            return;
        }

        m_session.Login(() => in_successDelegate(), (Rcs.Session.ErrorCode in_errorCode) =>
        {
            LogUtils.WarningLog("LocalUserSystemHatch::Login failed: " + in_errorCode);
            if (in_failDelegate != null)
            {
                in_failDelegate(in_errorCode == Rcs.Session.ErrorCode.ErrorNetworkFailure ? LocalUserSystem.ErrorCode.NETWORK_FAILURE_BLOCKING
                    : in_errorCode == Rcs.Session.ErrorCode.ErrorInvalidParameters ? LocalUserSystem.ErrorCode.INVALID_PARAMS
                    : LocalUserSystem.ErrorCode.OTHER);
            }
        });
    }

    private void CacheFriends(Action in_completeDelegate)
    {
        if (m_serviceManager == null)
        {
            in_completeDelegate();
            return;
        }

        m_friendsManager.CacheFriends(m_serviceManager.GetServiceSession(), in_completeDelegate);
    }

    private static Maybe<string> LoadPrefsString(string in_key)
    {
        string value = PlayerPrefs.GetString(in_key, string.Empty);
        return string.IsNullOrEmpty(value) ? Maybe<string>.None() : Maybe<string>.Some(value);
    }
}
