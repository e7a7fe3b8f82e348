/*
 * Loads a JSON manifest through Rcs.ServiceAssets, then downloads the asset groups it lists and
 * unpacks any zips among them, reporting through caller delegates. DownloadManifest must succeed
 * first: it fills m_manifest, which DownloadManifestAssets reads, and sets m_assetsDir, where
 * LoadTextFile looks for loose JSON before trying the asset bundle. Zip extraction runs as
 * coroutines on the AssetsSystem given to Init, and a shared counter holds back the success
 * callback until every zip is done. Service errors become blocking or non-blocking AssetsSystem
 * codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using UnityEngine;

public class AssetSystemHatch : IAssetSystem
{
    /// <summary>
    /// Set by Init and replaced by OnServiceManagerChanged; every download and DoAssetsExist go
    /// through it.
    /// </summary>
    private Rcs.ServiceAssets m_assets;
    private AssetsSystem m_assetsSystem;
    private Maybe<Dictionary<string, string[]>> m_manifest;
    private const string k_manifestFileName = "PackageManifest.json";
    /// <summary>
    /// Directory of the downloaded manifest; while it is empty, Path.Combine in LoadTextFile
    /// returns the relative path unchanged.
    /// </summary>
    private string m_assetsDir = string.Empty;

    public AssetSystemHatch()
    { }

    public void Init(Rcs.ServiceManager in_serviceManager, AssetsSystem in_assetsSystem)
    {
        m_assetsSystem = in_assetsSystem;
        m_assets = in_serviceManager.GetServiceAssets();
    }

    public void OnServiceManagerChanged(Rcs.ServiceManager in_serviceManager)
    {
        m_assets = in_serviceManager.GetServiceAssets();
    }

    public void DownloadManifest(Action in_successDelegate, Action<Rcs.StringList, Rcs.StringList, AssetsSystem.ErrorCode, string> in_failDelegate, Rcs.ServiceAssets.ProgressCallback in_progressDelegate)
    {
        Rcs.StringList assetsToDownload = new Rcs.StringList();
        assetsToDownload.Add(k_manifestFileName);

        Rcs.ServiceAssets.SuccessCallback successCallback = delegate(Rcs.StringDict in_assets)
        {
            string assetPath;

            // The service answers with asset name to local path; the manifest's directory becomes
            // the base for LoadTextFile.
            if (in_assets.TryGetValue(k_manifestFileName, out assetPath))
            {
                m_assetsDir = Path.GetDirectoryName(assetPath);
                m_manifest = JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, string[]>>(File.ReadAllText(assetPath));

                if (m_manifest.HasValue())
                {
                    JsonUtils.SaveDataToJsonFileOnDevice(k_manifestFileName, m_manifest.GetValue());
                    in_successDelegate.Invoke();
                    return;
                }
            }

            // Reached when the manifest key is absent or its JSON did not parse; a second parse
            // goes through JsonUtils with LoadType.DOWNLOAD, and only if that also yields nothing
            // is the blocking failure reported.
            m_manifest = JsonUtils.ParseJsonFileFromAssetBundle<Dictionary<string, string[]>>(k_manifestFileName, JsonUtils.LoadType.DOWNLOAD);

            if (m_manifest.HasValue() == true)
            {
                in_successDelegate.Invoke();
            }
            else
            {
                in_failDelegate(new Rcs.StringList(), assetsToDownload, AssetsSystem.ErrorCode.OTHER_BLOCKING, "Manifest is missing, corrupted or of incorrect format and we have no backup");
            }
        };

        Rcs.ServiceAssets.ErrorCallback errorCallback = delegate(Rcs.StringList assetList, Rcs.StringList assetsMissing, Rcs.Assets.ErrorCode status, string message)
        {
            // Blocking only when some missing asset has no non-empty local path from the service;
            // an empty missing list counts as present and gives a non-blocking code.
            bool isBlocking = !DoAssetsExist(assetsMissing);
            in_failDelegate(assetList, assetsMissing, Convert(status, isBlocking), message);
        };

        m_assets.Load(assetsToDownload, successCallback, errorCallback, in_progressDelegate);
    }

    /// <summary>
    /// ErrorAssetNotFound keeps its kind; ErrorOther and every other code become OTHER, and
    /// in_blocking picks the _BLOCKING or _NON_BLOCKING variant.
    /// </summary>
    private AssetsSystem.ErrorCode Convert(Rcs.Assets.ErrorCode in_code, bool in_blocking)
    {
        switch (in_code)
        {
            case Rcs.Assets.ErrorCode.ErrorAssetNotFound:
                return in_blocking ? AssetsSystem.ErrorCode.ASSET_NOT_FOUND_BLOCKING : AssetsSystem.ErrorCode.ASSET_NOT_FOUND_NON_BLOCKING;
            case Rcs.Assets.ErrorCode.ErrorOther:
                return in_blocking ? AssetsSystem.ErrorCode.OTHER_BLOCKING : AssetsSystem.ErrorCode.OTHER_NON_BLOCKING;
            default:
                return in_blocking ? AssetsSystem.ErrorCode.OTHER_BLOCKING : AssetsSystem.ErrorCode.OTHER_NON_BLOCKING;
        }
    }

    public void DownloadNamedAssets(Rcs.StringList in_assets, Rcs.ServiceAssets.SuccessCallback in_successDelegate, Action<Rcs.StringList, Rcs.StringList, AssetsSystem.ErrorCode, string> in_failDelegate, Rcs.ServiceAssets.ProgressCallback in_progressDelegate)
    {
        // Named downloads always report blocking codes, whatever is cached locally.
        Rcs.ServiceAssets.ErrorCallback errorDelegate = delegate(Rcs.StringList assetList, Rcs.StringList assetsMissing, Rcs.Assets.ErrorCode status, string message)
        {
            in_failDelegate(assetList, assetsMissing, Convert(status, true), message);
        };

        m_assets.Load(in_assets, in_successDelegate, errorDelegate, in_progressDelegate);
    }

    public void DownloadManifestAssets(string in_namespace, Rcs.ServiceAssets.SuccessCallback in_successDelegate, Action<Rcs.StringList, Rcs.StringList, AssetsSystem.ErrorCode, string> in_failDelegate, Rcs.ServiceAssets.ProgressCallback in_progressDelegate)
    {
        bool hasValue = false;
        string[] assetsToDownload = new string[0];

        // An unknown namespace or an empty list skips the load and, through hasValue, calls the
        // success delegate at once with an empty dictionary.
        if (m_manifest.GetValue().TryGetValue(in_namespace, out assetsToDownload) && assetsToDownload.Length > 0)
        {
            hasValue = true;

            Rcs.StringList assetsList = new Rcs.StringList(assetsToDownload);

            Rcs.ServiceAssets.ErrorCallback errorDelegate = delegate(Rcs.StringList assetList, Rcs.StringList assetsMissing, Rcs.Assets.ErrorCode status, string message)
            {
                bool isBlocking = !DoAssetsExist(assetsMissing);
                in_failDelegate(assetList, assetsMissing, Convert(status, isBlocking), message);
            };

            // The caller's delegate is wrapped so zips in the result are unpacked before it runs.
            Rcs.ServiceAssets.SuccessCallback successCallback = delegate(Rcs.StringDict loadedAssets)
            {
                OnLoadedAssets(loadedAssets, in_successDelegate);
            };

            m_assets.Load(assetsList, successCallback, errorDelegate, in_progressDelegate);
        }

        if (hasValue == false)
        {
            in_successDelegate(new Rcs.StringDict());
        }
    }

    public bool DoAssetsExist(Rcs.StringList in_assets)
    {
        for (int i = 0; i < in_assets.Count; i++)
        {
            if (string.IsNullOrEmpty(m_assets.Get(in_assets[i])))
            {
                return false;
            }
        }

        return true;
    }

    public Maybe<string> LoadTextFile(string in_relativePath)
    {
        // With m_assetsDir "/data/assets" and in_relativePath "Levels/L1", the file checked is
        // "/data/assets/Levels/L1.json".
        string path = Path.Combine(m_assetsDir, in_relativePath);
        string jsonPath = path + ".json";

        if (path != null && File.Exists(jsonPath))
        {
            return Maybe<string>.Some(File.ReadAllText(jsonPath));
        }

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

    /// <summary>
    /// Non-zip entries count at once and each zip counts when its extraction calls onComplete. E.g.
    /// three entries with one zip: the loop reaches 2, and the zip's onComplete raises it to 3 and
    /// fires the callback.
    /// </summary>
    private void OnLoadedAssets(Rcs.StringDict in_assets, Rcs.ServiceAssets.SuccessCallback in_successDelegate)
    {
        int dictionaryCount = in_assets.Count;
        int counterDownloaded = 0;

        Action onComplete = () =>
        {
            if (++counterDownloaded == dictionaryCount)
            {
                in_successDelegate(in_assets);
            }
        };

        foreach (var asset in in_assets)
        {
            if (Path.GetExtension(asset.Key) == ".zip")
            {
                m_assetsSystem.StartCoroutine(ExtractZipContents(asset.Value, onComplete));
            }
            else
            {
                counterDownloaded++;
            }
        }

        // Covers results with no zips, including an empty dictionary, where no onComplete will
        // run.
        if (counterDownloaded == in_assets.Count)
        {
            in_successDelegate(in_assets);
        }
    }

    private IEnumerator ExtractZipContents(string in_path, Action in_onComplete)
    {
        using (ZipFile zip = ZipFile.Read(in_path))
        {
            // The output folder is named after the zip: ".../cache/pack.zip" extracts into
            // ".../cache/pack".
            string directory = Path.GetDirectoryName(in_path) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(in_path);
            directory = directory.Replace('/', Path.DirectorySeparatorChar);

            // Names are copied first because the loop renames entries while looking each one up by
            // its original name.
            List<string> buffer = new List<string>(zip.EntryFileNames);

            for (int i = 0; i < buffer.Count; ++i)
            {
                ZipEntry entry = zip[buffer[i]];
                if (entry.IsDirectory)
                {
                    continue;
                }
                // Dropping the entry's folders flattens the archive into one directory, and files
                // with the same name overwrite each other silently.
                entry.FileName = Path.GetFileName(entry.FileName);
                entry.Extract(directory, ExtractExistingFileAction.OverwriteSilently);
                // Yields after each file so extraction is spread over frames.
                yield return null;
            }

            in_onComplete();
        }
    }
}
