/*
 * Asset contract on Rcs types. Manifest, namespace and named-list downloads report through
 * success, progress and failure callbacks, where failure gets two StringLists, an ErrorCode and a
 * string. It also checks whether assets exist, loads text as Maybe<string> and swaps the
 * ServiceManager.
 */
using Rcs;

public interface IAssetSystem
{
	void Init( Rcs.ServiceManager in_serviceManager, AssetsSystem in_assetsSystem );

	void DownloadManifest( System.Action in_successDelegate, System.Action<StringList, StringList, AssetsSystem.ErrorCode, string> in_failDelegate, ServiceAssets.ProgressCallback in_progressDelegate );
	void DownloadManifestAssets( string in_namespace, ServiceAssets.SuccessCallback in_successDelegate, System.Action<StringList, StringList, AssetsSystem.ErrorCode, string> in_failDelegate, ServiceAssets.ProgressCallback in_progressDelegate );
	void DownloadNamedAssets( StringList in_assets, ServiceAssets.SuccessCallback in_successDelegate, System.Action<StringList, StringList, AssetsSystem.ErrorCode, string> in_failDelegate, ServiceAssets.ProgressCallback in_progressDelegate );
	bool DoAssetsExist( StringList in_assets );

	Maybe<string> LoadTextFile( string in_relativePath );

	void OnServiceManagerChanged( Rcs.ServiceManager in_serviceManager );
}
