/*
 * Reads a list of level names from a JSON manifest in an asset bundle and answers whether a given
 * level name is listed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelsInbuildManifest
{
    private List<string> m_levelsInBuildList = new List<string>();

    /// <summary>
    /// The getter hands out a fresh array and the setter copies into a new list, so callers never
    /// share the internal list.
    /// </summary>
    public string[] LevelsInBuild { get { return m_levelsInBuildList.ToArray(); } set { m_levelsInBuildList = new List<string>(value); } }

    private const string k_configurationFilename = "Metadata/AssetManagement/LevelsInbuildManifest";

    public static LevelsInbuildManifest LoadConfigurationFile()
    {
        Maybe<LevelsInbuildManifest> manifest = JsonUtils.ParseJsonFileFromAssetBundle<LevelsInbuildManifest>(k_configurationFilename, JsonUtils.LoadType.DOWNLOAD);

        return manifest.GetValue();
    }

    public bool ContainsLevel( string in_levelName )
    {
        // Matching is exact and case-sensitive.
        return m_levelsInBuildList.Contains(in_levelName);
    }
}
