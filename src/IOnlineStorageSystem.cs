/*
 * Storage service contract: save and push private or public data by key, load or pull private
 * data, and read other accounts' public data. It also tracks user and service-manager changes.
 */
using UnityEngine;

using Rcs;

public interface IOnlineStorageSystem
{
	void Init( Rcs.ServiceManager in_serviceManager );

	void OnLocalUserChanged( string in_accountId, LocalUserSystem.AccountStatus in_status );
	void OnServiceManagerChanged( Rcs.ServiceManager in_serviceManager );

	void SavePrivate( string in_key, string in_data);
	void SavePublic( string in_key, string in_data );
	void PushPrivate( System.Action in_completeDelegate, bool in_incrementGenNum );
	void PushPublic( System.Action in_completeDelegate, bool in_incrementGenNum );
	void LoadPrivate( string in_key, System.Action<string> in_completeDelegate, System.Action in_doesNotExistDelegate );
	void PullAllPrivate(System.Action in_completeDelegate);
	/// <summary>
	/// Reads one key from several accounts' public data in a single call, reporting through
	/// ServiceStorage callbacks instead of System.Action.
	/// </summary>
	void PullOthersPublic( string[] in_accountIds, string in_key, ServiceStorage.DataByAccountIdGetCallback in_successDelegate, ServiceStorage.DataGetErrorCallback in_failDelegate );
}
