using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Local file helpers whose paths are resolved relative to the persistent or cache base folder.
/// </summary>
public static class TextFileUtils
{
	public enum Location
	{
		PERSISTENT,
		CACHE
	}

	/// <summary>
	/// Save data locally in chosen location with path in_filePath specified in bytes. The PLAYER settings have to be configured with bytes array = 0!
	/// 
	/// DO NOT use on its own, it is preferred to call SaveToFilePossiblyEncrypted or SaveToFileEncrypted explicitly to guarantee consistency
	/// in behaviour.
	/// </summary>
	/// <param name="in_data"></param>
	/// <param name="in_filePath"></param>
	/// <param name="in_location"></param>
	public static void SaveToFile(string in_data, string in_filePath, Location in_location = Location.PERSISTENT)
	{
		// Writes to a .tmp file first and only then replaces the target, so a crash mid-write
		// leaves the old file or the complete temp file, never a partial target.
		string filePath = Paths.BuildLocationFilePath(in_location, in_filePath);
		string tempfilePath = filePath + ".tmp";
		// DeleteFile takes the relative path because it resolves the location itself; passing
		// filePath here would prepend the base twice.
		TextFileUtils.DeleteFile(in_filePath + ".tmp", in_location);
		File.WriteAllText(tempfilePath, in_data);
		TextFileUtils.DeleteFile(in_filePath, in_location);
		File.Move(tempfilePath, filePath);
	}

	/// <summary>
	/// Encrypts data using the account Id and saves the data locally encrypted
	/// </summary>
	/// <param name="in_data"></param>
	/// <param name="in_filePath"></param>
	/// <param name="in_location"></param>
	public static void SaveToFileEncrypted(string in_data, string in_filePath, Location in_location = Location.PERSISTENT)
	{
		// Requires an account id; GetValue is called with no HasValue check, so this must run only
		// after the local user has an account.
		LocalUserSystem localUserSys = AppSingleton<LocalUserSystem>.GetInstance();
		Maybe<string> mAccountId = localUserSys.GetAccountId();

		byte[] rawData = Encoding.UTF8.GetBytes(in_data);

		byte[] encryptedData = EncryptionUtils.Encrypt(rawData, mAccountId.GetValue());

		string filePath = Paths.BuildLocationFilePath(in_location, in_filePath);
		string tempfilePath = filePath + ".tmp";

		// Output layout is the header bytes followed by the ciphertext; the reader uses the header
		// to tell encrypted files from plain text.
		byte[] dataWithEncryptionHeader = new byte[EncryptionUtils.k_encryptionHeader.Length + encryptedData.Length];
		for( int h = 0; h < EncryptionUtils.k_encryptionHeader.Length; ++h )
		{
			dataWithEncryptionHeader[h] = EncryptionUtils.k_encryptionHeader[h];
		}

		for( int d = 0; d < encryptedData.Length; ++d )
		{
			dataWithEncryptionHeader[EncryptionUtils.k_encryptionHeader.Length + d] = encryptedData[d];
		}

		//force deletion of tmp path
		TextFileUtils.DeleteFile(in_filePath + ".tmp", in_location);

		// The write order is the same as SaveToFile: write the temp file, delete the target, then
		// move.
		File.WriteAllBytes(tempfilePath, dataWithEncryptionHeader);
		TextFileUtils.DeleteFile(in_filePath, in_location);
		File.Move(tempfilePath, filePath);
	}

	/// <summary>
	/// Use appropriate function for encrypted or non-encrypted based on current build.
	/// </summary>
	/// <param name="in_data"></param>
	/// <param name="in_filePath"></param>
	/// <param name="in_location"></param>
	public static void SaveToFilePossiblyEncrypted(string in_data, string in_filePath, Location in_location = Location.PERSISTENT)
	{
		// Currently always encrypts.
		SaveToFileEncrypted(in_data, in_filePath, in_location);
	}

	public static bool DoesFileExist(string in_filePath, Location in_location = Location.PERSISTENT)
	{
		var filePath = Paths.BuildLocationFilePath(in_location, in_filePath);
		return File.Exists(filePath);
	}

	/// <summary>
	/// Read data locally specified in bytes. The PLAYER settings have to be configured with bytes array = 0!
	/// 
	/// DO NOT use on its own, it is preferred to call ReadFromFilePossiblyEncrypted or ReadFromFileEncrypted explicitly to guarantee consistency
	/// in behaviour.
	/// </summary>
	/// <param name="in_filePath"></param>
	/// <param name="in_location"></param>
	/// <returns></returns>
	public static string ReadFromFile(string in_filePath, Location in_location = Location.PERSISTENT)
	{
		var filePath = Paths.BuildLocationFilePath(in_location, in_filePath);

		return File.ReadAllText(filePath);
	}	

	/// <summary>
	/// Reads data saved with SaveToFileEncrypted
	/// </summary>
	/// <param name="in_filePath"></param>
	/// <param name="in_location"></param>
	/// <returns></returns>
	public static string ReadFromFilePossiblyEncrypted(string in_filePath, Location in_location = Location.PERSISTENT, string in_userKey = null)
	{
		var filePath = Paths.BuildLocationFilePath(in_location, in_filePath);

		// Files shorter than the header, or whose prefix differs from it, are read as plain UTF-8,
		// so unencrypted saves stay readable.
		var dataWithHeader = File.ReadAllBytes(filePath);

		bool encrypted = dataWithHeader.Length >= EncryptionUtils.k_encryptionHeader.Length;
		for( int h = 0; encrypted && h < EncryptionUtils.k_encryptionHeader.Length; ++h )
		{
			if( dataWithHeader[h] != EncryptionUtils.k_encryptionHeader[h] )
			{
				encrypted = false;
				break;
			}
		}

		if( encrypted )
		{
            // An explicit key takes priority; null or empty falls back to the current account id,
            // which must then exist.
            string accountId = in_userKey;

            if (string.IsNullOrEmpty(accountId))
            {
                LocalUserSystem localUserSys = AppSingleton<LocalUserSystem>.GetInstance();
                Maybe<string> mAccountId = localUserSys.GetAccountId();
                accountId = mAccountId.GetValue();
            }


            byte[] data = new byte[dataWithHeader.Length - EncryptionUtils.k_encryptionHeader.Length];
			for( int d = 0; d < dataWithHeader.Length - EncryptionUtils.k_encryptionHeader.Length; ++d )
			{
				data[d] = dataWithHeader[EncryptionUtils.k_encryptionHeader.Length + d];
			}

			var decrypted = EncryptionUtils.Decrypt(data, accountId);
			return Encoding.UTF8.GetString(decrypted);
		}
		else
		{
			return Encoding.UTF8.GetString(dataWithHeader);
		}
	}

	/// <summary>
	/// Delete any data associated with filePath. Does nothing if file does not exist.
	/// </summary>
	/// <param name="in_filePath">File path.</param>
	/// <param name="in_location">Target location.</param>
	public static void DeleteFile(string in_filePath, Location in_location = Location.PERSISTENT)
	{
		// Missing files are ignored; the base directory is created as a side effect of resolving
		// the path.
		var filePath = Paths.BuildLocationFilePath(in_location, in_filePath);

		if (File.Exists(filePath))
		{
			File.Delete(filePath);
		}
	}

	/// <summary>
	/// Moves a file from old path to new path. Does nothing if old file does not exist.
	/// </summary>
	/// <param name="in_oldFilePath">Old file path.</param>
	/// <param name="in_newFilePath">New file path.</param>
	/// <param name="in_location">Target file location.</param>
	/// <param name="in_overwrite">If true, overwrites existing data.</param>
	public static void MoveFile(string in_oldFilePath, string in_newFilePath, Location in_location = Location.PERSISTENT, bool in_overwrite = true)
	{
		// Both paths resolve within the same location.
		var oldFilePath = Paths.BuildLocationFilePath(in_location, in_oldFilePath);
		var newFilePath = Paths.BuildLocationFilePath(in_location, in_newFilePath);

		if (File.Exists(oldFilePath))
		{
			if (File.Exists(newFilePath))
			{
				if (in_overwrite)
				{
					File.Delete(newFilePath);
				}
				else
				{
					// The file exists but we don't want to overwrite it.
					return;
				}
			}

			File.Move(oldFilePath, newFilePath);
		}
	}

	/// <summary>
	/// Delete any data associated with directory path, including sub directories and files. Does nothing if directory does not exist.
	/// </summary>
	/// <param name="in_dirPath"></param>
	/// <param name="in_location"></param>
	public static void DeleteDirectory(string in_dirPath, Location in_location = Location.PERSISTENT)
	{
		// Deletes recursively.
		var dirPath = Paths.BuildLocationFilePath(in_location, in_dirPath);
		if (Directory.Exists(dirPath))
		{
			Directory.Delete(dirPath, true);
		}
	}

	public static class Paths
	{
		/// <summary>
		/// The asset base path.
		/// </summary>
		public const string k_assetsFolder = "Assets/";

		public const string k_assetsBundleFolder = "AssetBundles/";

		public const string k_resourcesAssetsBundleFolder = "AssetBundles/AllResources/";

		public const string k_resourcesFolder = "Resources/";

		/// <summary>
		/// The persistent save project data path.
		/// </summary>
		public const string k_persistentSaveDataPath = "PopcornSaveData/";		

		/// <summary>
		/// The cache data path used specificall for remote downloaded asset bundle files.
		/// </summary>
		public const string k_cacheDataPath = "PopcornCacheData/";

		#region Local data files

		// Islands

		/// <summary>
		/// The level configs file path.
		/// </summary>
		public const string k_islandConfigFilesDirPath = "Metadata/Islands/";

		// Level General

		/// <summary>
		/// The level general metadata configs path.
		/// </summary>
		public const string k_levelGeneralConfigDataDirPath = "LevelGeneralMetadata/";

		/// <summary>
		/// The birds config file path.
		/// </summary>
		public const string k_levelBirdsConfigDataDirPath = "LevelBirdsMetadata/";

		// WOF

		/// <summary>
		/// The WOF's wind configuration file path.
		/// </summary>
		public const string k_windConfigDataDirPath = "Metadata/WheelOfFortune/WindConfigs/";

		/// <summary>
		/// The wof drop config data assets path.
		/// </summary>
		public const string k_wofDropConfigDataDirPath = "Metadata/WheelOfFortune/DropLocations/";

		// Objectives

		/// <summary>
		/// The objectives data file path.
		/// </summary>
		public const string k_objectivesDataDirPath = "Metadata/Objectives/";

		// Achievements

		/// <summary>
		/// The achievements data file path.
		/// </summary>
		public const string k_achievementsDataFilePath = "Metadata/Achievements/";

		// Map

		/// <summary>
		/// The map segments config file path.
		/// </summary>
		public const string k_mapSegmentsConfig = "Metadata/Map/{0}_SegmentsConfig";

		#endregion Local data files

		#region Assets and Resources files

		/// <summary>
		/// The fonts path.
		/// </summary>
		public const string k_fontAssetPath = "Fonts/";

		/// <summary>
		/// The audio banks folder path.
		/// </summary>
		public const string k_audioBanksDirPath = "Audio/Banks/";

		/// <summary>
		/// The levels folder path.
		/// </summary>
		public const string k_levelScenesDirPath = "Scenes/Levels/";

		/// <summary>
		/// The level serialised scenes path.
		/// </summary>
		public const string k_serialisedLevelScenesDir = "SerialisedScenes/";
                
        /// <summary>
        /// The room template level scenes folder path.
        /// </summary>
        public const string k_roomTemplateScenesDirPath = "RoomTemplateScenes/";

		/// <summary>
		/// The maps folder path.
		/// </summary>
		public const string k_mapSegmentsDirPath = "AssetBundles/SagaMap{0}Scenes/";

		/// <summary>
		/// The level template path.
		/// </summary>
		public const string k_levelTemplateFilePath = "Template/Level_Template.unity";

		/// <summary>
		/// The level room template file path.
		/// </summary>
		public const string k_levelRoomTemplateFilePath = "Template/Level_Template_Room.unity";
		
		/// <summary>
		/// The level room empty template file path.
		/// </summary>
		public const string k_levelRoomEmptyTemplateFilePath = "Template/Level_Template_Room_Empty.unity";

		#endregion Assets and Resources files

		#region Types, prefixes, suffixes & extensions

		/// <summary>
		/// The config file suffix.
		/// </summary>
		public const string k_configFileSuffix = "Config";

		/// <summary>
		/// The wind configuration file suffix.
		/// </summary>
		public const string k_windConfigSuffix = "_WindConfig";

		/// <summary>
		/// The drops config files suffix.
		/// </summary>
		public const string k_dropsConfigSuffix = "_WOF_Drops";

		/// <summary>
		/// The objectives config files suffix, used for obs loading
		/// </summary>
		public const string k_objectivesConfigSuffix = "_Obj";

		public const string k_roomNameSuffix = "_Room";

		public const string k_audioBankSuffix = "AudioBank";

		/// <summary>
		/// The general scene asset file file extension.
		/// </summary>
		public const string k_sceneFileExtension = ".unity";

		/// <summary>
		/// The meta file extension.
		/// </summary>
		public const string k_metaFileExtension = ".meta";

		/// <summary>
		/// The json file extension.
		/// </summary>
		public const string k_jsonFileExtension = ".json";

		/// <summary>
		/// The zip file extension.
		/// </summary>
		public const string k_zipFileExtension = ".zip";

		/// <summary>
		/// The audio asset file extension.
		/// </summary>
		public const string k_audioFileExtension = ".wav";

		/// <summary>
		/// The asset bundle file file extension.
		/// </summary>
		public const string k_assetBundleFileExtension = ".unity3d";

		/// <summary>
		/// The prefab file extension.
		/// </summary>
		public const string k_prefabFileExtension = ".prefab";

		/// <summary>
		/// The generic asset file extension.
		/// </summary>
		public const string k_genericAssetFileExtension = ".asset";

		/// <summary>
		/// The material Unity asset file extension.
		/// </summary>
		public const string k_materialFileExtension = ".mat";

		/// <summary>
		/// The true type font file extension.
		/// </summary>
		public const string k_trueTypeFontFileExtension = ".ttf";
        
		/// <summary>
		/// The png file extension.
		/// </summary>
		public const string k_pngFileExtension = ".png";

		/// <summary>
		/// The Texture Packer Sheet File extension.
		/// </summary>
		public const string k_texturePackerSheetFileExtension = ".tpsheet";

		/// <summary>
		/// The Unity bytes file extension.
		/// </summary>
		public const string k_bytesFileExtension = ".bytes";

		#endregion Types, prefixes, suffixes & extensions

		#region Other

		/// <summary>
		/// The string searched in prefabs with PrefabMan.
		/// </summary>
		public const string k_prefabSearchString = "*.prefab";

		/// <summary>
		/// A prefab naming convention that determines if a prefab is a room.
		/// </summary>
		public const string k_roomNameRegularExp = @"\d*_Room\d*";

		/// <summary>
		/// Social Challenge specific scene prefix non-testable.
		/// </summary>
		public const string k_socialChallengeLevelPrefix = "SC_Rm";

		/// <summary>
		/// Social Challenge specific scene prefix testable.
		/// </summary>
		public const string k_socialChallengeTutorialLevelPrefix = "SC_Tutorial_Level";
        
        /// <summary>
        /// The container scene path.
        /// </summary>
        public const string k_containerScenePath = "Assets/Scenes/ContainerScene.unity";

		#endregion Other

		#region Path building helpers

		/// <summary>
		/// For use in the Editor only! Used mostly, if not solely, by the automated game tools.
		/// Accepts a relative path like "Scenes/Level_Templates", and appends from app data path. Will not attempt to create any file
		/// directories that don't exist.
		/// </summary>
		/// <param name="in_args">Relative path parts.</param>
		public static string BuildAssetsDataPath(params string[] in_args)
		{
			// The arguments are joined with no separators, so callers must include the slashes.
			StringBuilder path = new StringBuilder(Application.dataPath);
			path.Append("/");

			for (int i = 0; i < in_args.Length; i++)
			{
				path.Append(in_args[i]);
			}

			return path.ToString();
		}

		/// <summary>
		/// Builds a file path given the location type and the file's path, creating the location's base directory if it doesn't exist.
		/// </summary>
		/// <returns>The full file path.</returns>
		/// <param name="in_location">The location type.</param>
		/// <param name="in_args">The file path parts.</param>
		public static string BuildLocationFilePath(Location in_location, params string[] in_args)
		{
			// Base paths end with a slash, so the arguments append directly; e.g. "a.json" becomes
			// persistentDataPath/PopcornSaveData/a.json.
			StringBuilder path = null;

			switch (in_location)
			{
				case TextFileUtils.Location.PERSISTENT:
				path = new StringBuilder(string.Format("{0}/{1}", Application.persistentDataPath, k_persistentSaveDataPath));
				break;
				case TextFileUtils.Location.CACHE:
				path = new StringBuilder(string.Format("{0}/{1}", Application.temporaryCachePath, k_cacheDataPath));
				break;
			}

			// Create the base data path if it doesn't exist.
			if (!Directory.Exists(path.ToString()))
			{
				Directory.CreateDirectory(path.ToString());
			}

			for (int i = 0; i < in_args.Length; i++) {
				path.Append(in_args[i]);
			}
			return path.ToString();
		}

		#endregion Path building helpers

		/// <summary>
		/// Matches anywhere in the string; the pattern is not anchored unless the format anchors
		/// it.
		/// </summary>
		public static bool IsStringWellFormatted(string in_stringToCheck, string in_format)
		{
			Regex regex = new Regex(in_format);
			return regex.Match(in_stringToCheck).Success;
		}
	}
}
