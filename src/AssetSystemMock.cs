/*
 * Implements the asset calls without any service: every download reports success synchronously
 * with an empty dictionary, and neither the failure nor the progress delegate is ever called.
 */
using UnityEngine;

public class AssetSystemMock : IAssetSystem
{
    public AssetSystemMock()
    { }

    public void Init(Rcs.ServiceManager in_serviceManager, AssetsSystem in_assetsSystem)
    { }

    public void OnServiceManagerChanged(Rcs.ServiceManager in_serviceManager)
    { }

    public void DownloadManifest(System.Action in_successDelegate, System.Action<Rcs.StringList, Rcs.StringList, AssetsSystem.ErrorCode, string> in_failDelegate, Rcs.ServiceAssets.ProgressCallback in_progressDelegate)
    {
        // Success is reported before this call returns, so callers continue on the same stack.
        in_successDelegate();
    }

    public void DownloadManifestAssets(string in_namespace, Rcs.ServiceAssets.SuccessCallback in_successDelegate, System.Action<Rcs.StringList, Rcs.StringList, AssetsSystem.ErrorCode, string> in_failDelegate, Rcs.ServiceAssets.ProgressCallback in_progressDelegate)
    {
        in_successDelegate(new Rcs.StringDict());
    }

    public void DownloadNamedAssets(Rcs.StringList in_assets, Rcs.ServiceAssets.SuccessCallback in_successDelegate, System.Action<Rcs.StringList, Rcs.StringList, AssetsSystem.ErrorCode, string> in_failDelegate, Rcs.ServiceAssets.ProgressCallback in_progressDelegate)
    {
        in_successDelegate(new Rcs.StringDict());
    }

    public void DownloadMultiPartAssets(Rcs.ServiceAssets.SuccessCallback in_successDelegate, System.Action<Rcs.StringList, Rcs.StringList, AssetsSystem.ErrorCode, string> in_failDelegate, Rcs.ServiceAssets.ProgressCallback in_progressDelegate)
    {
        in_successDelegate(new Rcs.StringDict());
    }

    public bool DoAssetsExist(Rcs.StringList in_assets)
    {
        // Reports every asset as present; the list is never read, so even an empty one gives true.
        return true;
    }

    /// <summary>
    /// There is no downloaded directory here, so only the bundle copy of the path plus ".json" is
    /// tried, and the TextAsset is unloaded after its text is copied.
    /// </summary>
    public Maybe<string> LoadTextFile(string in_relativePath)
    {
        //fallback path. try to get from bundle
        TextAsset asset = AssetBundleLoaderSystem.LoadResource<TextAsset>(in_relativePath, ".json");

        if (asset == null)
        {
            return Maybe<string>.None();
        }

        string json = asset.text;
        Resources.UnloadAsset(asset);

        return Maybe<string>.Some(json);
    }
}
