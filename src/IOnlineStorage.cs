/*
 * Contract for one storage entry under its key: pull, save, resolve local against remote text
 * separately for public and private data, react to pull, resolve and push results, reset, and
 * convert data between integer versions.
 */
using UnityEngine;

public interface IOnlineStorage
{
	string GetStorageKey();

	void Pull( System.Action in_completeDelegate );
	void Save();

	string SolveConflictPublic( string in_local, string in_remote );
	string SolveConflictPrivate( string in_local, string in_remote );

	void OnPullSuccess( string in_local );
	void OnResolvedPublic( string in_local );
	void OnResolvedPrivate( string in_local );

	void OnPushedPublic();
	void OnPushedPrivate();

	void Reset();

	string ConvertVersion( int in_from, int in_to, string in_toConvert );
}
