/*
 * Singleton front for asset loading that forwards each call to an IAssetSystem, always created as
 * AssetSystemHatch. Init only creates that object; InitPostSession hands it the service manager
 * and this component, so downloads, DoAssetsExist and OnServiceManagerChanged depend on
 * InitPostSession having run. LoadTextFile creates the object itself when needed.
 */
using System;

public class AssetsSystem : AppSingleton<AssetsSystem>, IMilenorSystem
{
    /// <summary>
    /// The _BLOCKING variants mark a missing asset with no local copy, or any failure of a named
    /// download.
    /// </summary>
    public enum ErrorCode
    {
        ASSET_NOT_FOUND_NON_BLOCKING,
        ASSET_NOT_FOUND_BLOCKING,
        OTHER_NON_BLOCKING,
        OTHER_BLOCKING,
    }

    private IAssetSystem m_assetSystemImpl;

    private void CreateImplementation()
    {
        m_assetSystemImpl = new AssetSystemHatch();
    }

    public void Init(Rcs.ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        if (m_assetSystemImpl == null)
        {
            CreateImplementation();
        }

        in_completeDelegate.Invoke();
    }

    public void InitPostSession(Rcs.ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        // Passes this component so the implementation can start coroutines on it.
        m_assetSystemImpl.Init(in_serviceManager, this);

        in_completeDelegate.Invoke();
    }

    public void DownloadManifest(Action in_successDelegate, Action<Rcs.StringList, Rcs.StringList, AssetsSystem.ErrorCode, string> in_failDelegate, Rcs.ServiceAssets.ProgressCallback in_progressDelegate)
    {
        m_assetSystemImpl.DownloadManifest(in_successDelegate, in_failDelegate, in_progressDelegate);
    }

    public void DownloadManifestAssets(string in_namespace, Rcs.ServiceAssets.SuccessCallback in_successDelegate, Action<Rcs.StringList, Rcs.StringList, AssetsSystem.ErrorCode, string> in_failDelegate, Rcs.ServiceAssets.ProgressCallback in_progressDelegate)
    {
        m_assetSystemImpl.DownloadManifestAssets(in_namespace, in_successDelegate, in_failDelegate, in_progressDelegate);
    }

    public void DownloadNamedAssets(Rcs.StringList in_assets, Rcs.ServiceAssets.SuccessCallback in_successDelegate, Action<Rcs.StringList, Rcs.StringList, AssetsSystem.ErrorCode, string> in_failDelegate, Rcs.ServiceAssets.ProgressCallback in_progressDelegate)
    {
        m_assetSystemImpl.DownloadNamedAssets(in_assets, in_successDelegate, in_failDelegate, in_progressDelegate);
    }

    public bool DoAssetsExist(Rcs.StringList in_assets)
    {
        return m_assetSystemImpl.DoAssetsExist(in_assets);
    }

    public Maybe<string> LoadTextFile(string in_relativePath)
    {
        // Lazy creation here lets text load from the bundle before Init; until a manifest is
        // downloaded the implementation has no asset directory to search.
        if (m_assetSystemImpl == null)
        {
            CreateImplementation();
        }

        return m_assetSystemImpl.LoadTextFile(in_relativePath);
    }

    public void OnLocalUserChanged(string in_accountId, LocalUserSystem.AccountStatus in_status)
    {
    }

    public void OnServiceManagerChanged(Rcs.ServiceManager in_serviceManager)
    {
        m_assetSystemImpl.OnServiceManagerChanged(in_serviceManager);
    }
}
