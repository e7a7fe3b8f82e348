/*
 * Exercises the data jobs with files in the test's data folder. These are JSON saved on the device
 * and parsed back, the economy file, a height map built by raycasting ground and then saved,
 * binary-serialised bounds and vectors, and downloads served from a folder named by an environment
 * variable. Reflection helpers reach the height map's private steps, which run in the order
 * allocate, build, save. The download tests share CreateAssetServer and
 * CreateSignedInAssetsSystem. Each of them clears the environment variable in finally, so the
 * folder does not carry over to other tests.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Ionic.Zip;
using UnityEngine;
using Xunit;

/// <summary>Data jobs: JSON data files, the height map file, binary vectors, and asset download with zip extraction.</summary>
public class DataJobTests : EngineTest
{
    private static object CallPrivate(object in_target, string in_method)
    {
        // An unknown method name makes GetMethod return null, so the Invoke throws
        // NullReferenceException.
        return in_target.GetType().GetMethod(in_method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(in_target, null);
    }

    private static T GetPrivate<T>(object in_target, string in_field)
    {
        // The value is cast to T, so a wrong type argument throws InvalidCastException.
        return (T)in_target.GetType().GetField(in_field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(in_target);
    }

    /// <summary>
    /// Marked serializable so BinaryFormatter can write it as a record of another type after the
    /// vectors.
    /// </summary>
    [Serializable]
    private class NotAVector
    {
        public float x;
    }

    /// <summary>
    /// The public fields are what the JSON round trip writes and reads.
    /// </summary>
    private class SaveData
    {
        public int Count;
        public string[] Names;
    }

    [Fact]
    public void TheGeneralEconomyFileIsParsedIntoItsDataClass()
    {
        GeneralEconomyMetadata.Load();

        Assert.Equal(21, GeneralEconomyMetadata.GetNotifsCutoffTime());
        Assert.Equal(new[] { 24, 72 }, GeneralEconomyMetadata.GetRetentionNotifIntervals());
        Assert.Equal(int.MaxValue, GeneralEconomyMetadata.GetNumberPermittedRevives());
        // The auto unlock time is 14 days in seconds: 14 × 24 × 3600 = 1,209,600.
        Assert.Equal(14 * 24 * 3600.0, GeneralEconomyMetadata.GetNumSecondsToAutoPigUnlock());
    }

    [Fact]
    public void JsonSavedOnTheDeviceReadsBackAndBadOrMissingTextGivesNone()
    {
        // Files on the device are encrypted with the signed-in account.
        CreateSignedInAssetsSystem();
        SaveData data = new SaveData { Count = 3, Names = new[] { "a", "b" } };
        // The returned string is the JSON written; it is checked below against SerialiseDataToJson
        // with the same flag.
        string json = JsonUtils.SaveDataToJsonFileOnDevice("Plain.json", data, TextFileUtils.Location.PERSISTENT, null, true);
        // The plain writer is what the overwrite delegate guards: refusing it keeps the first file.
        JsonUtils.SaveDataToJsonFileOnDevice("Plain.json", new SaveData(), TextFileUtils.Location.PERSISTENT, in_name => false);

        // The file is read through the possibly-encrypted reader and parsed from the buffer;
        // GetValue unwraps the optional result.
        SaveData read = JsonUtils.ParseJsonFileFromBuffer<SaveData>(TextFileUtils.ReadFromFilePossiblyEncrypted("Plain.json", TextFileUtils.Location.PERSISTENT, null)).GetValue();
        Assert.Equal(3, read.Count);
        Assert.Equal(new[] { "a", "b" }, read.Names);
        Assert.Equal(JsonUtils.SerialiseDataToJson(data, true), json);

        // Malformed text, an empty buffer, a missing asset bundle path and a null text asset each
        // give an empty result.
        Assert.False(JsonUtils.ParseJsonFileFromBuffer<SaveData>("{ not json").HasValue());
        Assert.False(JsonUtils.ParseJsonFileFromBuffer<SaveData>(string.Empty).HasValue());
        Assert.False(JsonUtils.ParseJsonFileFromAssetBundle<SaveData>("No/Such/File").HasValue());
        Assert.False(JsonUtils.ParseJsonFileFromTextAsset<SaveData>(null).HasValue());
    }

    [Fact]
    public void AHeightMapBuiltFromTheGroundIsSavedAndLoaded()
    {
        GameObject ground = new GameObject("Ground");
        // The ground is on the GROUND layer, centred at y 1 with height 2, so its top is at y 2.
        // It spans x from -2 to 2, while the map spans -4 to 4, so some samples miss it.
        ground.layer = (int)LayerConstant.GROUND;
        ground.transform.position = new Vector3(0f, 1f, 0f);
        ground.AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 20f);

        HeightMap map = new GameObject("Map").AddComponent<HeightMap>();
        map.m_fileName = "TestHeightMap";
        map.m_dataSizeX = 5;
        map.m_dataSizeZ = 3;
        map.m_mapBounds = new Bounds(Vector3.zero, new Vector3(8f, 10f, 8f));
        // The private steps run in the order the map needs: allocate the arrays, build by sampling
        // the ground, then save.
        CallPrivate(map, "AllocateMap");
        CallPrivate(map, "BuildMap");
        CallPrivate(map, "SaveToFile");
        float[] heights = GetPrivate<float[]>(map, "m_heightMap");
        // Sample 7 lands on the ground's top at 2; sample 0 misses and holds the no-hit value.
        Assert.Equal(2f, heights[7], 3);
        Assert.Equal(HeightMap.k_heightValueForNoRaycastHit, heights[0]);

        HeightMap loaded = new GameObject("Loaded").AddComponent<HeightMap>();
        // The loading map is given only the file name; its sizes, bounds, heights and normals all
        // come from the file.
        loaded.m_fileName = "TestHeightMap";
        Assert.True((bool)CallPrivate(loaded, "TryLoadFromFile"));
        Assert.Equal(HeightMap.LoadState.PERSISTENT, loaded.GetLoadState());
        Assert.Equal(5, loaded.m_dataSizeX);
        Assert.Equal(map.m_mapBounds, loaded.m_mapBounds);
        Assert.Equal(heights, GetPrivate<float[]>(loaded, "m_heightMap"));
        Assert.Equal(GetPrivate<Vector3[]>(map, "m_normalMap"), GetPrivate<Vector3[]>(loaded, "m_normalMap"));
    }

    [Fact]
    public void VectorFilesReadBackInOrderAndRefuseOtherTypes()
    {
        string path = Path.Combine(m_dataDir, "vectors.bin");
        BinaryFormatter formatter = new BinaryFormatter();
        Bounds bounds = new Bounds(new Vector3(1f, 2f, 3f), new Vector3(4f, 5f, 6f));
        Vector3[] vectors = { Vector3.up, new Vector3(1.5f, -2f, 3f), Vector3.zero };
        using (FileStream file = File.Create(path))
        {
            // Variables declared in a using statement are read-only and can't be passed by ref, so
            // the stream is copied into a local.
            FileStream stream = file;
            SerializationUtils.SerializeBounds(ref bounds, ref formatter, ref stream);
            // Only the first 2 of the 3 vectors are written, so Vector3.zero never reaches the
            // file.
            SerializationUtils.SerializeVector3Array(ref vectors, 2, ref formatter, ref stream);
            // A NotAVector record follows the vectors, so that the read below fails on it.
            formatter.Serialize(stream, new NotAVector());
        }

        using (FileStream file = File.OpenRead(path))
        {
            FileStream stream = file;
            Assert.Equal(bounds, SerializationUtils.DeserializeBounds(ref formatter, ref stream));
            Assert.Equal(new[] { vectors[0], vectors[1] }, SerializationUtils.DeserializeVector3Array(2, ref formatter, ref stream));
            FileStream rest = file;
            // Reading a Vector3 where the NotAVector record lies must throw a serialization
            // exception; ThrowsAny also accepts derived types.
            Assert.ThrowsAny<SerializationException>(() => SerializationUtils.DeserializeVector3(ref formatter, ref rest));
            // The formatter ends with no binder set.
            Assert.Null(formatter.Binder);
        }
    }

    /// <summary>A downloadable asset folder of this test's own, standing for the server.</summary>
    private string CreateAssetServer()
    {
        string server = Path.Combine(m_dataDir, "server");
        Directory.CreateDirectory(server);
        // The manifest maps namespaces to files: core lists the zip and a JSON file, broken lists
        // a file the folder lacks, and empty lists none.
        File.WriteAllText(Path.Combine(server, "PackageManifest.json"), "{\"core\":[\"Core.zip\",\"Extra.json\"],\"broken\":[\"Gone.json\"],\"empty\":[]}");
        File.WriteAllText(Path.Combine(server, "Extra.json"), "{\"Count\":7}");
        using (ZipFile zip = new ZipFile())
        {
            // One zip entry sits in a subfolder; the test below expects it extracted beside the
            // other entry in the zip's folder.
            zip.AddEntry("Texts/First.json", "{\"Count\":1}");
            zip.AddEntry("Second.json", "{\"Count\":2}");
            zip.Save(Path.Combine(server, "Core.zip"));
        }
        // The asset system is pointed at this folder through the environment variable, which each
        // download test clears in finally.
        Environment.SetEnvironmentVariable("GAME_RESOURCES_DIR", server);
        return server;
    }

    private AssetsSystem CreateSignedInAssetsSystem()
    {
        new GameObject("SceneLoadSystem").AddComponent<SceneLoadSystem>();
        GameObject go = new GameObject("MilenorInitSystem");
        // The object is inactive while its three systems are added, so none of them wakes before
        // the others exist.
        go.SetActive(false);
        MilenorInitSystem init = go.AddComponent<MilenorInitSystem>();
        LocalUserSystem user = go.AddComponent<LocalUserSystem>();
        AssetsSystem assets = go.AddComponent<AssetsSystem>();
        go.SetActive(true);
        // Init, automatic login and post-session init run in that order, each with an empty
        // callback, so the asset system is signed in before it is used.
        init.Init(() => { });
        user.LoginAuto(() => { }, null, null);
        init.InitPostSession(() => { });
        return assets;
    }

    [Fact]
    public void TheManifestAndItsZipAreDownloadedAndExtracted()
    {
        try
        {
            CreateAssetServer();
            AssetsSystem assets = CreateSignedInAssetsSystem();
            bool manifest = false;
            assets.DownloadManifest(() => manifest = true, (l, m, e, s) => Assert.Fail(s), null);
            // The manifest callback has run by the time DownloadManifest returns.
            Assert.True(manifest);

            Rcs.StringDict loaded = null;
            assets.DownloadManifestAssets("core", d => loaded = d, (l, m, e, s) => Assert.Fail(s), null);
            // The namespace download finishes over frames; RunUntil runs frames until the callback
            // fills the dictionary, with a limit of 10.
            Assert.True(EngineLoop.RunUntil(() => loaded != null, 10));

            // The zip is extracted into a Core folder beside its downloaded path, and
            // Texts/First.json lands at that folder's top level.
            string folder = Path.Combine(Path.GetDirectoryName(loaded["Core.zip"]), "Core");
            Assert.Equal("{\"Count\":1}", File.ReadAllText(Path.Combine(folder, "First.json")));
            Assert.True(File.Exists(Path.Combine(folder, "Second.json")));
            // LoadTextFile takes a name without its extension; names inside the extracted zip
            // start with the zip's folder.
            Assert.Equal(7, JsonUtils.ParseJsonFileFromBuffer<SaveData>(assets.LoadTextFile("Extra").GetValue()).GetValue().Count);
            Assert.Equal("{\"Count\":2}", assets.LoadTextFile("Core/Second").GetValue());
            Assert.False(assets.LoadTextFile("Nowhere").HasValue());
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_RESOURCES_DIR", null);
        }
    }

    [Fact]
    public void MissingAssetsGiveBlockingErrorsUnlessALocalCopyExists()
    {
        try
        {
            string server = CreateAssetServer();
            AssetsSystem assets = CreateSignedInAssetsSystem();
            assets.DownloadManifest(() => { }, (l, m, e, s) => Assert.Fail(s), null);

            AssetsSystem.ErrorCode? error = null;
            Rcs.StringList missing = null;
            assets.DownloadManifestAssets("broken", d => Assert.Fail("found"), (l, m, e, s) => { error = e; missing = m; }, null);
            Assert.Equal(AssetsSystem.ErrorCode.ASSET_NOT_FOUND_BLOCKING, error);
            // The failure names the missing file.
            Assert.Equal(new[] { "Gone.json" }, missing);

            Rcs.StringDict none = null;
            assets.DownloadManifestAssets("empty", d => none = d, (l, m, e, s) => Assert.Fail(s), null);
            assets.DownloadManifestAssets("unknown", d => none = d, (l, m, e, s) => Assert.Fail(s), null);
            // Both the empty namespace and one the manifest lacks succeed with an empty
            // dictionary; none holds the second of them.
            Assert.Empty(none);

            // Once downloaded, a file that the server loses is no longer blocking for the manifest's namespaces.
            File.WriteAllText(Path.Combine(server, "Gone.json"), "{}");
            assets.DownloadManifestAssets("broken", d => { }, (l, m, e, s) => Assert.Fail(s), null);
            File.Delete(Path.Combine(server, "Gone.json"));
            assets.DownloadManifestAssets("broken", d => Assert.Fail("found"), (l, m, e, s) => error = e, null);
            Assert.Equal(AssetsSystem.ErrorCode.ASSET_NOT_FOUND_NON_BLOCKING, error);
            // The local copy still exists after the server loses the file.
            Assert.True(assets.DoAssetsExist(new Rcs.StringList { "Gone.json" }));

            // Named downloads are always blocking.
            assets.DownloadNamedAssets(new Rcs.StringList { "Gone.json" }, d => Assert.Fail("found"), (l, m, e, s) => error = e, null);
            Assert.Equal(AssetsSystem.ErrorCode.ASSET_NOT_FOUND_BLOCKING, error);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_RESOURCES_DIR", null);
        }
    }

    [Fact]
    public void AMissingOrUnreadableManifestWithNoGoodCopyFailsAsBlocking()
    {
        try
        {
            string server = CreateAssetServer();
            AssetsSystem assets = CreateSignedInAssetsSystem();
            File.Move(Path.Combine(server, "PackageManifest.json"), Path.Combine(server, "Kept.json"));
            AssetsSystem.ErrorCode? error = null;
            assets.DownloadManifest(() => Assert.Fail("found"), (l, m, e, s) => error = e, null);
            // With no manifest on the server, the failure is a blocking not-found.
            Assert.Equal(AssetsSystem.ErrorCode.ASSET_NOT_FOUND_BLOCKING, error);

            // A download that does not parse falls back to the bundled copy, here the same broken file.
            File.WriteAllText(Path.Combine(server, "PackageManifest.json"), "{ broken");
            error = null;
            assets.DownloadManifest(() => Assert.Fail("parsed"), (l, m, e, s) => error = e, null);
            // A manifest that is present but does not parse fails differently, as OTHER_BLOCKING.
            Assert.Equal(AssetsSystem.ErrorCode.OTHER_BLOCKING, error);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_RESOURCES_DIR", null);
        }
    }
}
