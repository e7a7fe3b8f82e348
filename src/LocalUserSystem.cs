/*
 * Gives the rest of the game access to the local user's account by forwarding most calls to a
 * Hatch-backed implementation created in Init. Init must run before the other public methods,
 * which use that implementation without a null check; only the focus and pause hooks check for it.
 * LoginFull wraps the Facebook login in a screen transition and blocks ads news requests while it
 * runs, clearing the block on both success and failure.
 */
using System;

public class LocalUserSystem : AppSingleton<LocalUserSystem>, IMilenorSystem
{
    // Possible states of the local Milenor user entity.
    public enum AccountStatus
    {
        UNKNOWN_USER = 0,   // unknown - this should never occur.
        GUEST_USER,         // local device created account.
        FULL_USER           // hatch core session created account with facebook login.
    }

    public enum ErrorCode
    {
        INVALID_PARAMS,
        PLAYER_NOT_FOUND,
        PLAYER_DELETED,
        NOT_AVAILABLE_BLOCKING,
        NOT_AVAILABLE_NON_BLOCKING,
        SESSION_ALREADY_INITIALISED,
        CONFLICT,
        DUPLICATE_NETWORK,
        NETWORK_FAILURE_BLOCKING,
        NETWORK_FAILURE_NON_BLOCKING,
        FB_LOGIN_FAIL,
        USER_MINIMISED_APP,
        OTHER
    }

    // The implementation of this interface deals with all the setup/save/load of the local user.
    private ILocalUserSystem    m_localUserSystemImpl = null;

    public void Init(Rcs.ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        // A new implementation is made on each call, replacing any earlier one.
        m_localUserSystemImpl = new LocalUserSystemHatch();

        // Every IMilenorSystem component on this GameObject, this one included, is handed to the
        // implementation.
        IMilenorSystem[] milenorSystems = gameObject.GetComponents<IMilenorSystem>();

        m_localUserSystemImpl.Init(in_serviceManager, milenorSystems, in_completeDelegate);
    }

    public void InitPostSession(Rcs.ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        // Uses the implementation made in Init, so it must not run first.
        m_localUserSystemImpl.InitPostSession(in_serviceManager, in_completeDelegate);
    }

    public void LoginAuto(Action in_successDelegate, Action<ErrorCode> in_failDelegate, Action<ErrorCode> in_createAccountFailDelegate)
    {
        // Separate delegates report a failed login and a failed account creation; all three are
        // passed through unchanged.
        m_localUserSystemImpl.LoginAuto(in_successDelegate, in_failDelegate, in_createAccountFailDelegate);
    }

    public void LoginFull(Action in_successDelegate, Action<ErrorCode> in_failDelegate)
    {
        //Set the Ads to stop requesting news while doing facebook login
        AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(true);

        // The login itself runs inside the callback given to ShowAsync.
        AppSingleton<TransitionSystem>.GetInstance().ShowAsync(TransitionSystem.TransitionType.GENERIC,
            delegate ()
            {
                //Run the facebook login
                m_localUserSystemImpl.LoginFull(
                delegate ()
                {//on Successful login
                    //Success analytic event
                    AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.FACEBOOK_LOGIN);
                    // On success the transition is not banished here; the event for leaving the
                    // map fires, the HATCH_SYNC scene loads and the screen turns portrait before
                    // the caller's delegate runs.
                    AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("SagaMapExited");
                    AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.HATCH_SYNC);
                    UnityEngine.Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
                    //Run the onSuccess method provided
                    if (in_successDelegate != null)
                    {
                        in_successDelegate();
                    }

                    //Set the Ads to resume requesting news
                    AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
                },
                delegate (LocalUserSystem.ErrorCode msg)
                { //On Unsuccessful login
                    // Only the failure path banishes the transition, before the error delegate
                    // runs.
                    AppSingleton<TransitionSystem>.GetInstance().BanishAsync();

                    //Run the onFailure method provided
                    if (in_failDelegate != null)
                    {
                        in_failDelegate(msg); //Show error
                    }

                    //Set the Ads to resume requesting news
                    AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
                });
            }
        );
    }

    public AccountStatus GetAccountStatus()
    {
        return m_localUserSystemImpl.GetAccountStatus();
    }

    public Maybe<string> GetNickname()
    {
        return m_localUserSystemImpl.GetNickname();
    }

    public Maybe<string> GetAvatarURL()
    {
        return m_localUserSystemImpl.GetAvatarURL();
    }

    public Maybe<string> GetAccountId()
    {
        return m_localUserSystemImpl.GetAccountId();
    }

    public Maybe<string> GetCustomerId()
    {
        return m_localUserSystemImpl.GetCustomerId();
    }

    public string BuildLocalUserFilename(string in_fileName)
    {
        // Falls back to unknown when there is no account id, so every user without one shares the
        // same files.
        string accountId = m_localUserSystemImpl.GetAccountId().GetValueOrDefault("unknown");
        return BuildUserFilename(in_fileName, accountId);
    }

    public string BuildUserFilename(string in_fileName, string in_userId)
    {
        // The user id goes first: user u1 and file save give u1_save.
        return string.Format("{0}_{1}", in_userId, in_fileName);
    }

    public FriendsManager GetFriendsManager()
    {
        return m_localUserSystemImpl.GetFriendsManager();
    }

    public void OnLocalUserChanged(string in_accountId, AccountStatus in_status)
    {
    }

    public void OnServiceManagerChanged(Rcs.ServiceManager in_serviceManager)
    {
        m_localUserSystemImpl.OnServiceManagerChanged(in_serviceManager);
    }

    private System.Collections.IEnumerator OnApplicationFocus(bool in_focusStatus)
    {
        // Unity sends this message whenever focus changes, which can be before Init, hence the
        // null check; the implementation's enumerator runs as a coroutine and is awaited.
        if (m_localUserSystemImpl != null)
        {
            yield return StartCoroutine(m_localUserSystemImpl.OnApplicationFocus(in_focusStatus));
        }
    }

    private void OnApplicationPause(bool in_pause)
    {
        // Same guard as for focus; the pause flag is forwarded as is.
        if (m_localUserSystemImpl != null)
        {
            m_localUserSystemImpl.OnApplicationPause(in_pause);
        }
    }

    public Maybe<string> LoadLastSessionUser()
    {
        return m_localUserSystemImpl.LoadLastSessionUser();
    }

    public Maybe<string> LoadLastGuestSessionUser()
    {
        return m_localUserSystemImpl.LoadLastGuestSessionUser();
    }
}
