/*
 * Loads Unity asset bundles from disk and finds resources, looking first in the built-in Resources
 * folder and then in the loaded asset bundles. LoadAssetBundlesForKey compares the requested
 * bundle paths with m_loadedBundles. It unloads bundles that are no longer requested and reads in
 * new ones. The resource lookups go through s_loadedResourcesAssetBundles. They build each asset
 * name from the folder prefix that LoadResourcesBundle stored for the bundle's key. Every key in
 * that map must therefore have a folder entry, or the lookup throws KeyNotFoundException.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AssetBundleLoaderSystem : AppSingleton<AssetBundleLoaderSystem> {
	public const string k_genericResourcesBundleKey = "allresources";
	public const string k_genericResourcesFolder = "Assets/AssetBundles/AllResources/";

	public const string k_serialisedLevelsBundleKey = "serialisecLevels";
	const string k_levelsFolder = "Assets/Scenes/Levels/";

	/// <summary>
	/// Maps a full bundle file path to its open bundle, so each file is opened at most once.
	/// </summary>
	Dictionary<string, AssetBundle> m_loadedBundles = new Dictionary<string, AssetBundle>();
	//--------------
	// Cast resource functions
	//--------------

	// Map of descriptions to folder
	static Dictionary<string, string> s_resourcesAssetBundleFolders = new Dictionary<string,string>();

	// Map of tags to asset bundles for runtime loading
	static Dictionary<string, AssetBundle> s_loadedResourcesAssetBundles = new Dictionary<string,AssetBundle>();

	public override void OnAwake() {
		s_resourcesAssetBundleFolders.Clear();
    }

    public void LoadAssetBundlesForLevel(string in_levelName) {
	}

	public void LoadAssetBundlesForScene(SceneLoadSystem.Scenes in_scene) {
	}


	void LoadAssetBundlesForKey(string[] in_manifestKeys) {
		// An empty request returns early and unloads nothing, so the current bundles stay loaded.
		if (in_manifestKeys.Length == 0) {
			return;
		}

		string[] paths = GetUniquePathsForKeys(in_manifestKeys);

		// The keys are copied into a list so that removing entries in the unload loop never
		// changes a collection that a lazy Except is still reading.
		List<string> loadedPathsAsList = m_loadedBundles.Keys.ToList();
		List<string> pathsAsList = paths.ToList();
		
		// Except yields distinct items, so a key requested twice is loaded once and the dictionary
		// Add cannot hit a duplicate. For example, with {a,b} loaded and {b,c} requested, a is
		// unloaded and c is loaded.
		var pathtoLoad = pathsAsList.Except(m_loadedBundles.Keys);
		var pathsToUnload = loadedPathsAsList.Except(paths);

		foreach(string pathToUnload in pathsToUnload) {
			AssetBundle bundleToUnload = m_loadedBundles[pathToUnload];
			// Unload(true) also destroys objects already loaded from the bundle.
			bundleToUnload.Unload(true);
			m_loadedBundles.Remove(pathToUnload);
		}

		foreach(string pathToLoad in pathtoLoad) {
			AssetBundle loadedBundle = AssetBundle.CreateFromFile(pathToLoad);
			m_loadedBundles.Add(pathToLoad, loadedBundle);
			loadedBundle.LoadAllAssets();
		}
	}

	/// <summary>
	/// Builds one path per key as the asset info path plus key plus ".unity3d". Key "k" becomes
	/// "&lt;infoPath&gt;/k.unity3d". No deduplication happens here.
	/// </summary>
	string[] GetUniquePathsForKeys(string[] in_keys) {
		List<string> foundPaths = new List<string>();
		for (int i = 0; i < in_keys.Length; i++) {
			foundPaths.Add(Path.Combine(MultiPartDownloadSystem.GetInstance().GetAssetInfoPath(), in_keys[i]) + ".unity3d");
		}

		return foundPaths.ToArray();
	}
	
	//--------------
	// Cast resource functions
	//--------------

	// Helpers for generating resource folder names

	public static string GetUIAtlasesBundleFolder() {
		// With resolution tag X this gives "Assets/AssetBundles/UIAtlases.X/".
		return string.Format("{0}{1}{2}.{3}/", "Assets/", "AssetBundles/", "UIAtlases", TaggedResourceLoadSystem.GetResolutionTag());
	}

	public static string GetUIAtlasesBundleKey() {
		// Lowercased, for example "uiatlases.x", so it matches the lowercase Contains test in
		// LoadResourcesBundle.
		return string.Format("{0}.{1}", "UIAtlases", TaggedResourceLoadSystem.GetResolutionTag()).ToLower();
	}

	public static void LoadResourcesBundle(string in_bundleKey) {
		// Add bundle folder description
		if(!s_resourcesAssetBundleFolders.ContainsKey(in_bundleKey)) {
			string assetBundleFolderName = string.Empty;
			if(in_bundleKey == k_genericResourcesBundleKey) {
				assetBundleFolderName = k_genericResourcesFolder;
			} else if(in_bundleKey == k_serialisedLevelsBundleKey) {
				assetBundleFolderName = k_levelsFolder;
			} else if(in_bundleKey.Contains("UIAtlases".ToLower())) {
				assetBundleFolderName = GetUIAtlasesBundleFolder();
			}

			s_resourcesAssetBundleFolders.Add(in_bundleKey, assetBundleFolderName);
		}
	}

	/// <summary>
	/// Returns the built-in asset if one exists. Otherwise it tries each bundle in dictionary order
	/// and returns the first non-null match, or null. The asset name is prefix + path + extension.
	/// </summary>
	public static T LoadResource<T>(string in_resourcePath, string in_fileExtension = "") where T : UnityEngine.Object {
		T resultAsset = null;
		// Load from built-in location
		resultAsset = Resources.Load<T>(in_resourcePath);
		if(resultAsset == null) {
			// Look through loaded asset bundles for resource
			foreach(var assetBundle in s_loadedResourcesAssetBundles) {
				resultAsset = assetBundle.Value.LoadAsset<T>(s_resourcesAssetBundleFolders[assetBundle.Key] + in_resourcePath + in_fileExtension);

				if(resultAsset != null)
					break;
			}
		}

		return resultAsset;
	}

	public static T[] LoadAllResources<T>(string in_resourcePath, string in_fileExtension) where T : UnityEngine.Object {
		T[] resultAsset = null;
		// Load from built-in location
		resultAsset = Resources.LoadAll<T>(in_resourcePath);
		// An empty array from Resources counts as not found, just as null does.
		if(resultAsset == null || resultAsset.Length == 0) {
			// Look through loaded asset bundles for resource
			foreach(var assetBundle in s_loadedResourcesAssetBundles) {
				// Need to try and load asset with subassets. Some assets were not being found with load all assets
				resultAsset = assetBundle.Value.LoadAssetWithSubAssets<T>(s_resourcesAssetBundleFolders[assetBundle.Key] + in_resourcePath + in_fileExtension);

				if(resultAsset != null && resultAsset.Length > 0)
					break;
			}
		}

		return resultAsset;
	}

	/// <summary>
	/// Runs as a coroutine and waits on each bundle request in turn. It invokes in_completeAction
	/// once at the end, with the asset found or null.
	/// </summary>
	public static IEnumerator LoadResourceAsync<T>(string in_resourcePath, string in_fileExtension, Action<T> in_completeAction) where T : UnityEngine.Object {
		T result = null;
		
		// Load from built-in location
		ResourceRequest request = Resources.LoadAsync<T>(in_resourcePath);
		yield return request;

		result = request.asset as T;

		if(result == null) {
			// Look through loaded asset bundles for resource
			foreach(var pair in s_loadedResourcesAssetBundles) {
				AssetBundleRequest bundleRequest = pair.Value.LoadAssetAsync<T>(s_resourcesAssetBundleFolders[pair.Key] + in_resourcePath + in_fileExtension);
				yield return bundleRequest;

				result = bundleRequest.asset as T;
				
				if(result != null)
					break;
			}
		}

		in_completeAction(result);
	}
}
