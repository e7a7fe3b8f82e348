using System.Collections.Generic;

//levels list level file- each island has a different one- each level in the island has an order
//islands: list of islands - type, level file. 

/// <summary>
/// Singleton containing the complete levels configuration
/// </summary>
public class LevelsListSystem : AppSingleton<LevelsListSystem>
{
	public enum IslandType
	{
		/// <summary>
		/// NONE as -1 keeps the real island types starting at 0.
		/// </summary>
		NONE = -1,			//NONE can also be used to iterate over all islands.
		SAGA_MAP_ISLAND,
		SOCIAL_CHALLENGE_ISLAND,
		TEST_ISLAND
	}

	public enum LevelType
	{
		NONE = -1,
		MISSING,
		SAGA_MAP_LEVEL,
		SOCIAL_CHALLENGE_LEVEL,
		TEST_LEVEL
	}

	public const string k_islandsListConfigFilename = "IslandsOrderConfig";
	public const string k_levelsListConfigSuffix = "_LevelsOrderConfig";
	public const string k_testIslandName = "TestIsland";
	public const string k_birdIslandName = "BirdIsland";
	public const string k_pigIslandName = "PigIsland";
	public const string k_socialChallengeIslandName = "SocialChallengeLevels";

	//entire list of islands and their types
	private Dictionary<string, IslandInfo> m_islandsList = new Dictionary<string, IslandInfo>();
	//list of saga map islands ordered as defined in the IslandsOrderConfig configuration.
	private List<string> m_sagaMapIslandsOrderedList = new List<string>();

	//container class for island data.
	private class IslandInfo
	{
		public IslandType m_islandType = IslandType.NONE;
		public List<LevelInfo> m_levelsList = new List<LevelInfo>();
		//Amount of non-missing levels on the island.
		public int m_playableLevelsCount;
		
		public IslandInfo(IslandType in_islandType, List<LevelInfo> in_levelsList, int in_playableLevelsCount)
		{
			m_islandType = in_islandType;
			m_levelsList = in_levelsList;
			m_playableLevelsCount = in_playableLevelsCount;
		}
	}

	//container class for level data.
	public class LevelInfo
	{
		private string m_islandName = string.Empty;
		private string m_levelName = string.Empty;
		/// <summary>
		/// int.MinValue marks an index never assigned; every constructed LevelInfo overwrites it.
		/// </summary>
		private int m_levelIndex = int.MinValue;
		private int m_absoluteLevelIndex = int.MinValue;
		private int m_progressNumber = int.MinValue;
		private LevelType m_levelType = LevelType.NONE;

		//access methods
		public string IslandName { get { return m_islandName; } }
		public string LevelName { get { return m_levelName; } }
		public int LevelIndex { get { return m_levelIndex; } }
		public int AbsoluteLevelIndex { get { return m_absoluteLevelIndex; } }
		public int ProgressNumber { get { return m_progressNumber; } }
		public LevelType LevelType { get { return m_levelType; } }

		public LevelInfo(string in_islandName, string in_levelName, int in_levelIndex, int in_absoluteIndex, int in_progressNumber, LevelType in_levelType)
		{
			m_islandName = in_islandName;
			m_levelName = in_levelName;
			m_levelIndex = in_levelIndex;
			m_absoluteLevelIndex = in_absoluteIndex;
			m_progressNumber = in_progressNumber;
			m_levelType = in_levelType;
		}

		//handy string conversion method.
		public string ToIslandNameLevelIndexString()
		{
			return IslandName + "_" + LevelIndex;
		}
	}

	/// <summary>
	///  Container class of the json file containing the list of islands.
	/// </summary>
	public class IslandsLists
	{
		public class IslandData
		{
			public IslandType IslandType = IslandType.NONE;
			
			//Island name - also level file name.
			public string IslandName = string.Empty;

			public IslandData()
			{
			}

			public IslandData(string in_islandName, IslandType in_islandType)
			{
				IslandName = in_islandName;
				this.IslandType = in_islandType;
			}
		}

		//Content
		public IslandData[] IslandsList;
		
		/// <summary>
		///  Load the configuration file from an asset bundle.
		/// </summary>
		/// <returns>The container class instance.</returns>
		public static IslandsLists LoadConfigurationFile()
		{
			string bundlePath = "Metadata/Islands/" + k_islandsListConfigFilename;
			return JsonUtils.ParseJsonFileFromAssetBundle<IslandsLists>(bundlePath, JsonUtils.LoadType.DOWNLOAD).GetValue();
		}
	}
	/// <summary>
	///  Container class of the json file headers representing each island.
	/// </summary>
	//LevelType maybe later, for now let's keep the bundles data heterogeneous
	public class LevelLists
	{
		//Container for all the islands contents.
		public string[] LevelsList = new string[0];
		
		//name of the island to which the configuration object contains the levels of.
		//Stored here to use when writing, so we don't have to rely on the filename.
		//Would break if the level file were to be moved in the levels or islands configuration.
		private string m_islandName = string.Empty;

		public LevelLists()
		{
		}

		public LevelLists( string in_islandName)
		{
			m_islandName = in_islandName;
		}
		
		/// <summary>
		/// Loads a level file configuration
		/// </summary>
		/// <param name="in_islandName">The name of the island the file to load represents.</param>
		/// <returns>The container object.</returns>
		public static LevelLists LoadConfigurationFile(string in_islandName)
		{
			// GetValue is taken without a HasValue check, so a missing config file is not handled
			// here.
			return TryLoadConfigurationFile(in_islandName).GetValue();
		}

		public static Maybe<LevelLists> TryLoadConfigurationFile(string in_islandName)
		{
			string bundlePath = "Metadata/Islands/" + in_islandName + k_levelsListConfigSuffix;
			Maybe<LevelLists> levelListMaybe = JsonUtils.ParseJsonFileFromAssetBundle<LevelLists>(bundlePath, JsonUtils.LoadType.DOWNLOAD);
			if (levelListMaybe.HasValue())
			{
				// The island name is set after parsing because it is a private field, which the
				// JSON parser does not fill in.
				levelListMaybe.GetValue().m_islandName = in_islandName;	
			}

			return levelListMaybe;
		}
		
		/// <summary>
		/// Add a new level to this configuration of levels.
		/// </summary>
		/// <param name="in_name">The name of the new level.</param>
		/// <param name="in_levelIndex">The index of the new level.</param>
		public void AddLevel(string in_name, int in_levelIndex)
		{
			List<string> tempList = new List<string>(LevelsList);
			tempList.Insert(in_levelIndex, in_name);
			
			LevelsList = tempList.ToArray();
		}

		public void AddEmptyLevel()
		{
			if (LevelsList != null)
			{
				LevelsList = AddEmptyString(LevelsList);
			}
		}

		public void EmptyRangeOfLevels(int in_startIndex, int in_endIndex)
		{
			if (LevelsList != null)
			{
				List<string> tempList = new List<string>(LevelsList);
				// The end index is exclusive here too; slots are blanked rather than removed so
				// later levels keep their positions.
				for (int index = in_startIndex; index < in_endIndex; ++index)
				{
					tempList[index] = string.Empty;
				}
				LevelsList = tempList.ToArray();
			}
		}

		public void RemoveRangeOfLevels(int in_startIndex, int in_endIndex)
		{
			if (LevelsList != null)
			{
				List<string> tempList = new List<string>(LevelsList);
				// The end index is exclusive: removing 2 to 5 drops three entries, and it throws
				// if the range runs past the list.
				tempList.RemoveRange(in_startIndex, in_endIndex - in_startIndex);
				LevelsList = tempList.ToArray();
			}
		}

		public void RemoveLevel(string in_name)
		{
			if (LevelsList != null)
			{
				// Removes every entry equal to the name, not just the first one.
				LevelsList = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(LevelsList, x => x != in_name));
			}
		}

		public void RemoveLevelAtIndex(int in_levelIndex)
		{
			if (LevelsList != null)
			{
				List<string> tempList = new List<string>(LevelsList);
				tempList.RemoveAt(in_levelIndex);

				LevelsList = tempList.ToArray();
			}
		}

		public void RemoveEmptyLevel(int in_index)
		{
			if (LevelsList != null)
			{
				LevelsList = RemoveEmptyItem(LevelsList, in_index);
			}
		}
		/// <summary>
		/// Renames an existing level
		/// </summary>
		/// <param name="in_oldName">the old level name</param>
		/// <param name="in_newName">the new level name</param>
		public void RenameLevel(string in_oldName, string in_newName)
		{
			if (LevelsList != null)
			{
				// Renames every occurrence of the old name in place.
				for (int i = 0; i < LevelsList.Length; i++)
				{
					if (LevelsList[i] == in_oldName)
					{
						LevelsList[i] = in_newName;
					}
				}
			}
		}
		/// <summary>
		/// Mormal movement of level : old index to new index 
		/// Problem if the newindex is > oldindex because the in_newIndex decreases by one
		/// Example:  0,1,2,3 oldindex = 0 newindex = 3 ->  new: 1,2,3    0
		/// </summary>
		/// <param name="in_oldIndex">The current index of the level.</param>
		/// <param name="in_newIndex">The destination index of the level.</param>
		public void MoveLevel(int in_oldIndex, int in_newIndex)
		{
			if (LevelsList != null)
			{
				// SwapItems removes the item before inserting it, which shifts every later index
				// down by one; decrementing the target keeps a forward move landing where the
				// caller meant. Moving index 0 to 3 in 0,1,2,3 inserts at 2, giving 1,2,0,3.
				if(in_newIndex > in_oldIndex)--in_newIndex;
				LevelsList = SwapItems(LevelsList, in_oldIndex, in_newIndex);
			}
		}

		private string[] AddEmptyString(string[] in_array)
		{
			return new List<string>(in_array){string.Empty}.ToArray();
		}

		private string[] RemoveEmptyItem(string[] in_array, int in_index)
		{
			List<string> tempList = new List<string>(in_array);
			tempList.RemoveAt(in_index);
			return tempList.ToArray();
		}

		void MoveAcrossLists(ref List<string> inout_sourceList, ref List<string> inout_destList, int in_sourceIndex, int in_destIndex)
		{
			string oldElement = inout_sourceList[in_sourceIndex];
			inout_sourceList.RemoveAt(in_sourceIndex);
			inout_destList.Insert(in_destIndex, oldElement);
		}

		/// <summary>
		/// Despite the name this is a remove-then-insert move, not an exchange of two items; only
		/// the moved item and those between the two indexes change position.
		/// </summary>
		string[] SwapItems(string[] in_array, int in_indexA, int in_indexB)
		{
			List<string> tempList = new List<string>(in_array);
			string temp = tempList[in_indexA];
			tempList.RemoveAt(in_indexA);
			tempList.Insert(in_indexB, temp);
			return tempList.ToArray();
		}
	}

	private static LevelsInbuildManifest s_levelsInBuildManifest = null;

	public override void OnAwake()
	{
		Refresh();
	}

	/// <summary>
	/// Loads all the islands and levels lists.
	/// </summary>
	public void Refresh()
	{	
		IslandsLists islandsLists = IslandsLists.LoadConfigurationFile();

		// Saga and test islands are removed before reloading because Dictionary.Add throws on a
		// duplicate key; social challenge islands are left in place so a refresh keeps the current
		// challenge set.
		m_sagaMapIslandsOrderedList.Clear();

		CleanIslands(IslandType.SAGA_MAP_ISLAND);
		CleanIslands(IslandType.TEST_ISLAND);

		int absoluteIndex = 0;		//The total level number across all islands.
		
		for (int islandIndex = 0; islandIndex < islandsLists.IslandsList.Length; islandIndex++)
		{
			//Get the island's data.
			IslandsLists.IslandData currentIslandData = islandsLists.IslandsList[islandIndex];
			LevelLists levelLists = LevelLists.LoadConfigurationFile(currentIslandData.IslandName);

			//make an empty list of levels.
			//Not using AddRange to support missing ones and track the progress number correctly
			List<LevelInfo> levelsInfo = new List<LevelInfo>(levelLists.LevelsList.Length);
			
			//Progress number is 1-based, auto-incrementing on each non-missing level
			int progressNumber = 1;

			for (int levelIndex = 0; levelIndex < levelLists.LevelsList.Length; levelIndex++)
			{
				string levelName = levelLists.LevelsList[levelIndex];

				int absLevelIndex = 0;
				LevelType levelType = LevelType.NONE;
				// An empty name marks a missing slot: it keeps its position and level index but
				// does not consume a progress number.
				if (levelName == string.Empty)
				{
					levelType = LevelType.MISSING;
				}
				else
				{
					//Classify the level accordingly
					if (currentIslandData.IslandType == IslandType.SAGA_MAP_ISLAND)
					{
						levelType = LevelType.SAGA_MAP_LEVEL;
						// Absolute index is only set for saga map levels; missing and test levels
						// keep 0, so 0 alone does not identify the first saga level.
						absLevelIndex = absoluteIndex + levelIndex;
					}
					else if (currentIslandData.IslandType == IslandType.TEST_ISLAND)
					{
						levelType = LevelType.TEST_LEVEL;
					}
				}

				// Create the new level data
				levelsInfo.Add(new LevelInfo(currentIslandData.IslandName, levelName, levelIndex, absLevelIndex, progressNumber, levelType));
				
				//Increase the number only if the level is not missing
				if (levelType != LevelType.MISSING)
				{
					++progressNumber;
				}
			}

			// Playable count is progressNumber - 1 because the counter starts at 1 and only
			// advances on non-missing levels; an island of "a","","b" ends with progressNumber 3
			// and stores 2.
			m_islandsList.Add(currentIslandData.IslandName, new IslandInfo(currentIslandData.IslandType, levelsInfo, progressNumber - 1));
			
			if (currentIslandData.IslandType == IslandType.SAGA_MAP_ISLAND)
			{
				// The absolute offset grows by the full list length, missing slots included, and
				// only for saga map islands, so test islands never shift saga numbering. Two saga
				// islands of 5 and 4 entries give the second island's level 2 the absolute index
				// 7.
				absoluteIndex += levelLists.LevelsList.Length;
				m_sagaMapIslandsOrderedList.Add(currentIslandData.IslandName);
			}
		}

		//We load the Social_Challenge level list for it to be referenced by the EditorLevelsManagerMenu,
		//We won't add it to the list of LevelInfo, as the SocialChallegeIsland will be cleared later at a runtime
		//And then will be populated with social challenge data. 
		LevelLists.LoadConfigurationFile(k_socialChallengeIslandName);
	}

	//get list of islands
	public List<string> GetIslandsList(IslandType in_islandType)
	{
		List<string> islands = null;
		// Keys are copied into a list so callers may change the dictionary while using the result.
		List<string> all_islands = new List<string>(m_islandsList.Keys);

		if (in_islandType != IslandType.NONE)
		{
			islands = new List<string>();
			
			for(int i = 0; i < all_islands.Count; i++)
			{
				if(m_islandsList[all_islands[i]].m_islandType == in_islandType)
				{
					islands.Add(all_islands[i]);
				}
			}
		}
		else
		{
			islands = all_islands;
		}

		return islands;
	}


	/// <summary>
	/// A read-only view over the live list, so it reflects later refreshes.
	/// </summary>
	public IList<string> GetReadOnlyOrderedSagaMapIslandsList()
	{
		return m_sagaMapIslandsOrderedList.AsReadOnly();
	}

	/// <summary>
	/// Remove all islands of the specified type from our islands index (used to remove islands configuration files).
	/// </summary>
	/// <param name="in_islandType">Islands with the type specified will be removed from our index.</param>
	public void CleanIslands(IslandType in_islandType)
    {
			// Keys are copied first because removing from a dictionary while enumerating it
			// throws.
			List<string> all_islands = new List<string>(m_islandsList.Keys);
			
			for(int i = 0; i < all_islands.Count; i++)
			{
				if(m_islandsList[all_islands[i]].m_islandType == in_islandType)
				{
					m_islandsList.Remove(all_islands[i]);
				}
			}
	}
		
	/// <summary>
	/// Access to the level list of a specific island.
	/// </summary>
	/// <param name="in_islandName">The level of this island will be returned.</param>
	/// <returns>The list of levels of the specified island</returns>
	public IList<LevelInfo> GetReadOnlyLevelsList(string in_islandName)
	{
		return GetLevelsList(in_islandName).AsReadOnly();
	}

	/// <summary>
	/// Access the number of levels on a particular island that are not missing and able to be played.
	/// </summary>
	/// <param name="in_islandName">Name of the island.</param>
	/// <returns>Amount of levels on the island that are not missing.</returns>
	public int GetPlayableLevelsCount(string in_islandName)
	{
		return GetIslandInfo(in_islandName).m_playableLevelsCount;
	}

	/// <summary>
	/// Fetches the total amount of levels that can be played across all islands based on our islands index.
	/// </summary>
	/// <returns>Total playable levels across all islands.</returns>
	public int GetTotalPlayableLevelsAcrossAllIslands()
	{
		int total = 0;
		foreach (IslandInfo islandInfo in m_islandsList.Values)
		{
			total += islandInfo.m_playableLevelsCount;
		}

		return total;
	}

	/// <summary>
	/// Access the IslandInfo object of an island.
	/// </summary>
	/// <param name="in_islandName">Island to access.</param>
	/// <returns>Island Information of the island.</returns>
	private IslandInfo GetIslandInfo(string in_islandName)
	{
		IslandInfo islandInfo = null;
		bool success = m_islandsList.TryGetValue(in_islandName, out islandInfo);

		// Returns null for an unknown island, so the accessors that dereference the result throw
		// on an unknown name.
		return islandInfo;
	}

	public IslandType GetIslandType(string in_islandName)
	{
		return GetIslandInfo(in_islandName).m_islandType;
	}

	/// <summary>
	/// Access to the inner list of levels of an island.
	/// </summary>
	private List<LevelInfo> GetLevelsList(string in_islandName)
	{
		return GetIslandInfo(in_islandName).m_levelsList;
	}

	/// <summary>
	/// quick check to see if the specified level exists.
	/// </summary>
	public bool CheckLevelExists(string in_levelName)
	{
		return GetLevelInfoFromLevelName(in_levelName).HasValue();
	}

	/// <summary>
	/// Find the data for a level.
	/// </summary>
	/// <param name="in_levelName">Level to fetch levelInfo for</param>
	/// <returns>Level data.</returns>
	public Maybe<LevelInfo> GetLevelInfoFromLevelName(string in_levelName)
	{
		//Linear search is slow, but will happen once a level when the level is being picked
		//so iterating over all levels is not a performance issue right now
		LevelInfo levelInfo = null;
		List<string> islands = GetIslandsList(IslandType.NONE);
		for (int i = 0; i < islands.Count; ++i)
		{
			// The first island in dictionary order that has the name wins if a name appears on
			// more than one island.
			levelInfo = GetLevelsList(islands[i]).Find((LevelInfo item) => item.LevelName == in_levelName);
			if (levelInfo != null)
			{
				break;
			}
		}

		return levelInfo.ToMaybe();
	}

	public LevelInfo GetLevelInfoForLevelName(string in_levelName)
	{
		return GetLevelInfoFromLevelName(in_levelName).GetValue();
	}

	public LevelInfo GetLevelInfoForProgressNumber(string in_islandName, int in_progressNumber)
	{
		// Returns null when no level has that progress number; missing levels share their number
		// with the next playable level, so they are passed over.
		return GetLevelsList(in_islandName).Find((LevelInfo item) => item.ProgressNumber == in_progressNumber && item.LevelType != LevelType.MISSING);
	}

	public IList<LevelInfo> UpdateSocialChallengeIsland(string in_islandName, List<string> in_levelsList)
	{
		// Old level names are collected before cleanup so the download request can tell which
		// bundles are no longer used.
		List<string> oldLevelsList = new List<string>();
		List<string> socialIslands = GetIslandsList(IslandType.SOCIAL_CHALLENGE_ISLAND);

		//fetch old social challenge levels for level bundles cleanup.
		for(int i = 0; i < socialIslands.Count; i++)
		{
			List<LevelInfo> oldLevels = GetLevelsList(socialIslands[i]);
			for(int j = 0; j < oldLevels.Count; j++)
			{
				oldLevelsList.Add(oldLevels[j].LevelName);
			}
		}

		//construct our level list.
		List<LevelInfo> newLevels = new List<LevelInfo>(in_levelsList.Count);

		for(int levelIndex = 0; levelIndex < in_levelsList.Count; levelIndex++)
		{
			string levelName = in_levelsList[levelIndex];

			//Progress number is 1-based, auto-incrementing on each level
			LevelType levelType = LevelType.SOCIAL_CHALLENGE_LEVEL;

			//add our new level
			newLevels.Add(new LevelInfo(in_islandName, levelName, levelIndex, levelIndex, levelIndex + 1, levelType));
		}

		//Clean up old Social challenge islands and add the new ones
		CleanIslands(IslandType.SOCIAL_CHALLENGE_ISLAND);

		// Social challenge levels have no missing slots, so every level is playable and the count
		// equals the list length.
		m_islandsList.Add(in_islandName, new IslandInfo(IslandType.SOCIAL_CHALLENGE_ISLAND, newLevels, newLevels.Count));

		//trigger our social challenge download.
		ContentTriggeringSystem.GetInstance().RequestSocialLevelBundlesDownload(oldLevelsList, in_levelsList);

		return GetReadOnlyLevelsList(in_islandName);
	}

	public static bool BaseApplicationContainsLevel(string in_levelName)
	{
		// The manifest is loaded lazily once and then cached in a static field for all later
		// calls.
		if(s_levelsInBuildManifest == null)
		{
			s_levelsInBuildManifest = LevelsInbuildManifest.LoadConfigurationFile();
		}
		
		return s_levelsInBuildManifest.ContainsLevel(in_levelName);
	}

	public Maybe<ThemeTypes.Theme> GetThemeOfLevel(string in_levelName)
	{
		Maybe<LevelInfo> levelInfo = GetLevelInfoFromLevelName(in_levelName);
		if (!levelInfo.HasValue())
		{
			return Maybe<ThemeTypes.Theme>.None();
		}
		return Maybe<ThemeTypes.Theme>.Some(ThemeConfig.GetThemeForLevel(levelInfo.GetValue()));
	}
}
