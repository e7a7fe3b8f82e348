/*
 * Loads a typed object from a downloaded JSON asset whose name is the path with the version
 * appended directly, so Economy/Gifting with 2.0 gives Economy/Gifting2.0. The Maybe result is
 * returned unchanged.
 */
using UnityEngine;
using System.Text;

public static class EconomyDataUtils
{
    public static Maybe<T> LoadFile<T>(string in_path, string in_version)
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(in_path);
        builder.Append(in_version);

        Maybe<T> maybeData = JsonUtils.ParseJsonFileFromAssetBundle<T>(builder.ToString(), JsonUtils.LoadType.DOWNLOAD);

        return maybeData;
    }
    
    
}
