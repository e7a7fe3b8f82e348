/*
 * Leaderboard contract: Init with a ServiceManager, submit an integer score by name, and download
 * data by name. The download returns a Request and answers through success or failure delegates.
 */
using Rcs;

public interface ILeaderboardSystem
{
	void Init( Rcs.ServiceManager in_serviceManager );

	void Submit( string in_leaderboardName, int in_score );
	LeaderboardSystem.Request DownloadLeaderboardData( string in_leaderboardName, LeaderboardSystem.DownloadedDelegate in_onSuccess,
													   LeaderboardSystem.DownloadFailed in_onFail );

	void OnServiceManagerChanged( Rcs.ServiceManager in_serviceManager );
}
