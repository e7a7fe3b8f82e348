using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The local user on this device. Signing in gives a local account whose id is kept in
/// PlayerPrefs: LoginAuto resumes the last account, or creates one, as a guest unless it was
/// already a full user; LoginFull makes the same account a full user. Once the post-session init
/// has run, every IMilenorSystem is told when the account or its status changes.
/// </summary>
public class LocalUserSystemHatch : ILocalUserSystem
{
    private const string k_lastSessionUserKey = "LastSessionUser";
    private const string k_lastGuestSessionUserKey = "LastGuestSessionUser";
    private const string k_lastSessionFullUserKey = "LastSessionFullUser";

    private Rcs.ServiceManager m_serviceManager = null;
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
    /// Always succeeds: there is no server that could refuse the local account.
    /// </summary>
    public void LoginAuto(Action in_successDelegate, Action<LocalUserSystem.ErrorCode> in_failDelegate, Action<LocalUserSystem.ErrorCode> in_createAccountFailDelegate)
    {
        Maybe<string> lastUser = LoadLastSessionUser();
        string accountId = lastUser.HasValue() ? lastUser.GetValue() : CreateAccountId();
        bool wasFullUser = lastUser.HasValue() && PlayerPrefs.GetInt(k_lastSessionFullUserKey, 0) == 1;

        SetUser(accountId, wasFullUser ? LocalUserSystem.AccountStatus.FULL_USER : LocalUserSystem.AccountStatus.GUEST_USER);
        in_successDelegate();
    }

    /// <summary>
    /// Makes the current account, or a new one, a full user, then refreshes the friends list.
    /// </summary>
    public void LoginFull(Action in_successDelegate, Action<LocalUserSystem.ErrorCode> in_failDelegate)
    {
        string accountId = m_accountId.HasValue() ? m_accountId.GetValue() : CreateAccountId();
        SetUser(accountId, LocalUserSystem.AccountStatus.FULL_USER);
        CacheFriends(in_successDelegate);
    }

    /// <summary>
    /// Logins finish at once, so there is never one to cancel.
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

    private void CacheFriends(Action in_completeDelegate)
    {
        if (m_serviceManager == null)
        {
            in_completeDelegate();
            return;
        }

        m_friendsManager.CacheFriends(m_serviceManager.GetServiceSession(), in_completeDelegate);
    }

    private static string CreateAccountId()
    {
        return Guid.NewGuid().ToString("N");
    }

    private static Maybe<string> LoadPrefsString(string in_key)
    {
        string value = PlayerPrefs.GetString(in_key, string.Empty);
        return string.IsNullOrEmpty(value) ? Maybe<string>.None() : Maybe<string>.Some(value);
    }
}
