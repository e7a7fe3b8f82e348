// Stand-in for the Rcs SDK's asset download service (ServiceAssets, Assets.ErrorCode): a named asset is "downloaded"
// by copying it from the game's Resources folder (src/Resources, copied beside the build) into a cache folder in
// the data folder, whose path is handed back. Names that are not there are reported missing through the error
// callback.
using System.IO;

namespace Rcs
{
    public static class Assets
    {
        public enum ErrorCode
        {
            ErrorAssetNotFound,
            ErrorOther
        }
    }

    public class ServiceAssets
    {
        /// <summary>Asset name to local file path, for every asset asked for.</summary>
        public delegate void SuccessCallback(StringDict in_assets);
        public delegate void ErrorCallback(StringList in_assetList, StringList in_assetsMissing, Assets.ErrorCode in_status, string in_message);
        public delegate void ProgressCallback(StringDict in_downloaded, StringList in_loading, double in_totalToDownload, double in_nowDownloaded);

        private static string CacheDir
        {
            get
            {
                string dir = Path.Combine(LocalFiles.DataDir, "Assets");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        private static string CachePath(string in_name)
        {
            return Path.Combine(CacheDir, in_name.Replace('\\', '/'));
        }

        /// <summary>
        /// Copies each named asset into the cache. All found: the progress callback, then the success callback.
        /// Any missing: the error callback with the missing names, and nothing is reported done.
        /// </summary>
        public void Load(StringList in_assets, SuccessCallback in_successCallback, ErrorCallback in_errorCallback, ProgressCallback in_progressCallback)
        {
            StringList missing = new StringList();
            StringDict loaded = new StringDict();
            string root = LocalFiles.ResourcesDir;
            double totalBytes = 0;

            foreach (string name in in_assets)
            {
                string source = string.IsNullOrEmpty(name) ? null : Path.Combine(root, name.Replace('\\', '/'));
                if (source == null || !File.Exists(source))
                {
                    missing.Add(name);
                    continue;
                }

                string target = CachePath(name);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(source, target, true);
                totalBytes += new FileInfo(target).Length;
                loaded[name] = target;
            }

            if (missing.Count > 0)
            {
                if (in_errorCallback != null)
                {
                    in_errorCallback(new StringList(in_assets), missing, Assets.ErrorCode.ErrorAssetNotFound, "Assets not found: " + string.Join(", ", missing));
                }
                return;
            }

            if (in_progressCallback != null && totalBytes > 0)
            {
                in_progressCallback(loaded, new StringList(), totalBytes, totalBytes);
            }
            if (in_successCallback != null)
            {
                in_successCallback(loaded);
            }
        }

        /// <summary>The local path of an asset already downloaded, or an empty string.</summary>
        public string Get(string in_name)
        {
            if (string.IsNullOrEmpty(in_name))
            {
                return string.Empty;
            }
            string path = CachePath(in_name);
            return File.Exists(path) ? path : string.Empty;
        }
    }
}
