/*
 * Local-user contract on Rcs. Init takes the IMilenorSystem array and a completion action, and
 * InitPostSession follows once a session exists. Login runs automatically, with a separate failure
 * for account creation, or fully, and can be cancelled. The user's nickname, avatar URL, account
 * and customer IDs come back as Maybe values. It also forwards service-manager changes and
 * application pause and focus, and recalls the last session or guest user.
 */
using Rcs;

public interface ILocalUserSystem
{
	void Init( Rcs.ServiceManager in_serviceManager, IMilenorSystem[] in_milenorSystems, System.Action in_completeDelegate );

	// Login functions
	void LoginAuto( System.Action in_successDelegate, System.Action<LocalUserSystem.ErrorCode> in_failDelegate,
					System.Action<LocalUserSystem.ErrorCode> in_createAccountFailDelegate );
	void LoginFull( System.Action in_successDelegate, System.Action<LocalUserSystem.ErrorCode> in_failDelegate );
	void CancelLogin();
	
	LocalUserSystem.AccountStatus GetAccountStatus();

	Maybe<string> GetNickname();
	Maybe<string> GetAvatarURL();
	Maybe<string> GetAccountId();
	Maybe<string> GetCustomerId();

	FriendsManager GetFriendsManager();

	void OnServiceManagerChanged( Rcs.ServiceManager in_serviceManager );
	void InitPostSession( Rcs.ServiceManager in_serviceManager, System.Action in_completeDelegate );
	
	void OnApplicationPause( bool in_pause );
	/// <summary>
	/// Returns an IEnumerator that the caller has to iterate; an iterator implementation runs
	/// nothing until then.
	/// </summary>
	System.Collections.IEnumerator OnApplicationFocus( bool in_focus );

	Maybe<string> LoadLastSessionUser();
	Maybe<string> LoadLastGuestSessionUser();
}
