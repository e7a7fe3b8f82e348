using System;
using System.IO;
using System.Text;

using UnityEngine;

using Pathfinding.Serialization.JsonFx;

/// <summary>
/// A set of utility methods relating to parsing json files from text assets
/// </summary>
public static class JsonUtils {
	public enum LoadType
	{
		LOCAL,
		DOWNLOAD
	}

	/// <summary>
	/// Parses a json file located in Resources and returns an instance of the type given in the type parameter
	/// </summary>
	public static Maybe<T> ParseJsonFileFromAssetBundle<T>( string in_resourcesRelativePath, LoadType in_loadType = LoadType.DOWNLOAD ) {
		// Whether the singleton exists decides between the bundle path and the local fallback, and
		// is checked once here.
		bool assetsSystemExists = AppSingleton<AssetsSystem>.GetInstance() != null;

		if ( !assetsSystemExists
			&& Application.isPlaying
			&& in_loadType == LoadType.DOWNLOAD ) {
			LogUtils.WarningLog( $"ParseJsonFileFromAssetBundle:: Loading {in_resourcesRelativePath} from local files because Asset System not yet initialised" );
		}

		Maybe<string> asyncFileContent = Maybe<string>.None();

		// Bundle loading only happens while playing; in edit mode, or when LOCAL is asked for, the
		// file is always read locally.
		if ( Application.isPlaying
		  && in_loadType == LoadType.DOWNLOAD
		  && assetsSystemExists == true ) {
			asyncFileContent = AppSingleton<AssetsSystem>.GetInstance().LoadTextFile( in_resourcesRelativePath );
		} else {
			TextAsset textAsset = AssetBundleLoaderSystem.LoadResource<TextAsset>( in_resourcesRelativePath, ".json" );
			if ( textAsset != null ) {
				asyncFileContent = Maybe<string>.Some( textAsset.text );
				// The text is copied into the string before unloading, so releasing the asset here
				// does not lose the content.
				Resources.UnloadAsset( textAsset );
			}
		}
		// A missing file becomes an empty buffer, which the buffer parser turns into None without
		// logging.
		return ParseJsonFileFromBuffer<T>( asyncFileContent.GetValueOrDefault( string.Empty ) );
	}

	/// <summary>
	/// Parses a json file from a text asset already loaded and returns an instance of the type given in the type parameter
	/// </summary>
	public static Maybe<T> ParseJsonFileFromTextAsset<T>( TextAsset in_textAsset ) {
		// A null asset or empty text gives None rather than a parse error.
		if ( in_textAsset != null && in_textAsset.text != string.Empty ){
			return ParseJsonFileFromBuffer<T>( in_textAsset.text );
		}

		return Maybe<T>.None();
	}

	/// <summary>
	/// Parses json from a string buffer and returns an instance of the type given in the type parameter
	/// </summary>
	public static Maybe<T> ParseJsonFileFromBuffer<T>( string in_stringBuffer )
	{
		if ( !string.IsNullOrEmpty( in_stringBuffer ) )
		{
			try
			{
				JsonReader reader = new JsonReader( in_stringBuffer );
				// Any exception, including a failed cast to T, is caught below and reported as
				// None.
				T t = (T)reader.Deserialize( typeof( T ) );
				return Maybe<T>.Some( t );
			}
			catch ( Exception e )
			{
				// The whole buffer is logged, so very large files produce very large error
				// messages.
				string output = $"ParseJsonFileFromBuffer: Failed to read json file from buffer, size {in_stringBuffer.Length}\n{in_stringBuffer}\n{e.StackTrace}";
				LogUtils.ErrorLog( output );
			}
		}
		return Maybe<T>.None();
	}

	public static string SerialiseDataToJson<T>( T in_data, bool in_prettyPrint = false )
	{
		JsonWriterSettings settings = new JsonWriterSettings();
		settings.PrettyPrint = in_prettyPrint;

		StringBuilder stringBuilder = new StringBuilder();
		JsonWriter writer = new JsonWriter( stringBuilder, settings );
		writer.Write( in_data );

		return stringBuilder.ToString();
	}

	public static string SaveDataToJsonFileOnDevice<T>( string in_relativePathFileName, T in_data, TextFileUtils.Location in_location = TextFileUtils.Location.PERSISTENT, Func<string, bool> in_onOverwriteDelegate = null, bool in_prettyPrint = false )
	{
		string levelDataJSON = SerialiseDataToJson( in_data, in_prettyPrint );

		string saveFilePath = TextFileUtils.Paths.BuildLocationFilePath( in_location, new string[] { in_relativePathFileName } );

		// Writes when the file is new, when no delegate is given, or when the delegate agrees to
		// overwrite it; the JSON is returned even if nothing was written.
		if ( File.Exists( saveFilePath ) == false || in_onOverwriteDelegate == null || in_onOverwriteDelegate( in_relativePathFileName ) )
		{
			TextFileUtils.SaveToFilePossiblyEncrypted( levelDataJSON, in_relativePathFileName, in_location );
		}

		return levelDataJSON;
	}
}
