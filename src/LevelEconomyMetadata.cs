/*
 * Answers per-level economy questions from a versioned level data file: starting room, reward set
 * per room, mystery box set and rank score thresholds. Each public query branches on the level
 * type. Saga map levels, and test levels for most queries, read the entry chosen by
 * GetLevelMetadata. Social challenge levels get fixed values or are passed to
 * SocialChallengeEconomyMetadata, and other types log an error. Before Load, the queries return
 * their defaults: room 1 or None.
 */
using System;

public static class LevelEconomyMetadata
{
	private const string k_version = "2.5";
	private const string k_JSONMetadataFilename = "Economy/LevelData";

	private class Metadata
	{
		public class Data
		{
			/// <summary>
			/// Defaults to a single empty id, which GetRoomRewardSetForRoom reports as None.
			/// </summary>
			public string[] roomRewardSetId = new string[]{ string.Empty };
			public string mysteryBoxSetId = string.Empty;
			public int[] scoreRequirements = null;
			public int startRoom = 0;
		}

		public Data[] levels = null;
	}

	private static Metadata m_metadata = null;

	public static void Load()
	{
		m_metadata = EconomyDataUtils.LoadFile<Metadata>(k_JSONMetadataFilename, k_version).GetValue();
	}

	public static int GetStartRoomNumberForLevel(LevelsListSystem.LevelInfo in_levelInfo)
	{
		// Social challenge and test levels also get room 1, because they never read startRoom.
		int retVal = 1;

		if (m_metadata == null)
		{
			return retVal;
		}

		switch (in_levelInfo.LevelType)
		{
		case LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL:
		case LevelsListSystem.LevelType.TEST_LEVEL:
			break;
		case LevelsListSystem.LevelType.SAGA_MAP_LEVEL:
			Metadata.Data selectedLevelEconomyMetadata = GetLevelMetadata(in_levelInfo);
		    LevelConfigUtil.LevelGeneralConfigMetaData levelGeneralConfigMetaData = LevelConfigUtil.LevelGeneralConfigMetaData.LoadMetaData(in_levelInfo.LevelName);
            retVal = selectedLevelEconomyMetadata.startRoom;

			break;
		default:
			break;
		}

		return retVal;
	}

	public static Maybe<string> GetRoomRewardSetForRoom(LevelsListSystem.LevelInfo in_levelInfo, int in_roomIndex)
	{
		Maybe<string> retVal = Maybe<string>.None();

		if (m_metadata != null)
		{
			string mysteryBoxSetId = String.Empty;
			switch (in_levelInfo.LevelType)
			{
			case LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL:
				break;
			case LevelsListSystem.LevelType.SAGA_MAP_LEVEL:
			case LevelsListSystem.LevelType.TEST_LEVEL:
				Metadata.Data selectedLevelEconomyMetadata = GetLevelMetadata(in_levelInfo);
				// A room index outside the array leaves the id empty, so the result is None rather
				// than a failure.
				if (MathUtils.IndexWithinRange(selectedLevelEconomyMetadata.roomRewardSetId, in_roomIndex))
				{
					mysteryBoxSetId = selectedLevelEconomyMetadata.roomRewardSetId[in_roomIndex];
				}
				break;
			default:
				LogUtils.ErrorLog("LevelEconomyMetadata::GetMysteryBoxSetForLevel wrong type for in_levelInfo: " + in_levelInfo.LevelType);
				break;
			}

			// An empty id from the data is treated the same as no id.
			if (!String.IsNullOrEmpty(mysteryBoxSetId))
			{
				retVal = mysteryBoxSetId.ToMaybe();
			}
		}

		return retVal;
	}

	public static Maybe<string> GetMysteryBoxSetForLevel(LevelsListSystem.LevelInfo in_levelInfo)
	{
		Maybe<string> retVal = Maybe<string>.None();

		if ( m_metadata != null )
		{
			string mysteryBoxSetId = String.Empty;
			switch ( in_levelInfo.LevelType )
			{
			case LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL:
				// Social challenge levels take their box set from the island name and level index.
				mysteryBoxSetId = SocialChallengeEconomyMetadata.GetLevelMysteryBoxSetId( in_levelInfo.IslandName, in_levelInfo.LevelIndex );
				break;
			case LevelsListSystem.LevelType.SAGA_MAP_LEVEL:
			case LevelsListSystem.LevelType.TEST_LEVEL:
				Metadata.Data selectedLevelEconomyMetadata = GetLevelMetadata( in_levelInfo );
				mysteryBoxSetId = selectedLevelEconomyMetadata.mysteryBoxSetId;
				break;
			default:
				LogUtils.ErrorLog( "LevelEconomyMetadata::GetMysteryBoxSetForLevel wrong type for in_levelInfo: " + in_levelInfo.LevelType );
				break;
			}

			if ( !String.IsNullOrEmpty( mysteryBoxSetId ) )
			{
				retVal = mysteryBoxSetId.ToMaybe();
			}
		}

		return retVal;
	}

	public static Maybe<int[]> GetRanks(LevelsListSystem.LevelInfo in_levelInfo)
	{
		Maybe<int[]> retVal = Maybe<int[]>.None();

		if ( m_metadata != null )
		{
			switch ( in_levelInfo.LevelType )
			{
			case LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL:
				// Social challenge levels get three thresholds, all zero, instead of values from
				// this file.
				int[] scoreRequirements = new int[3];
				retVal = scoreRequirements.ToMaybe();
				break;
			case LevelsListSystem.LevelType.SAGA_MAP_LEVEL:
			case LevelsListSystem.LevelType.TEST_LEVEL:
				Metadata.Data selectedLevelEconomyMetadata = GetLevelMetadata( in_levelInfo );
				retVal = selectedLevelEconomyMetadata.scoreRequirements.ToMaybe();
				break;
			default:
				LogUtils.ErrorLog( "LevelEconomyMetadata::GetRanks wrong type for in_levelInfo: " + in_levelInfo.LevelType );
				break;
			}
		}

		return retVal;
	}


	/// <summary>
	/// Returns the entry at the level's absolute index. It falls back to the first entry for social
	/// challenge levels or for an index outside the table.
	/// </summary>
	private static Metadata.Data GetLevelMetadata(LevelsListSystem.LevelInfo in_levelInfo)
	{
		int levelIndex = in_levelInfo.AbsoluteLevelIndex;

		if ( in_levelInfo.LevelType == LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL || 
		  !MathUtils.IndexWithinRange(m_metadata.levels, levelIndex) )
		{//treat as debug/test level
			LogUtils.ErrorLog( "LevelEconomyMetadata::GetLevelMetadata no economy data for : " + in_levelInfo.LevelName );
			// With ten entries, absolute index 12 logs an error and reads levels[0], so the table
			// needs at least one entry.
			levelIndex = 0;
		}

		return m_metadata.levels[levelIndex];
	}
}
