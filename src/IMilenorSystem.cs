/*
 * One subsystem in the IMilenorSystem arrays. It initialises before and after a session, each time
 * with a completion action, and follows local-user and service-manager changes.
 */
using Rcs;

public interface IMilenorSystem
{
	void Init( Rcs.ServiceManager in_serviceManager, System.Action in_completeDelegate );
	void InitPostSession( Rcs.ServiceManager in_serviceManager, System.Action in_completeDelegate );

	void OnLocalUserChanged( string in_accountId, LocalUserSystem.AccountStatus in_status);
	void OnServiceManagerChanged( Rcs.ServiceManager in_serviceManager );
}
