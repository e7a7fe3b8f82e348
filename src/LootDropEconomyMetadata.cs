/*
 * Decides what loot a room gives. It first makes a map-piece roll with its own rising probability,
 * and if that misses, it makes a normal roll from per-level tables chosen by drop type and
 * difficulty. Load reads one table file per drop type plus the map-piece settings.
 * m_currentProbability is shared between two methods: InitialiseMapPieceDropProbability sets it
 * when a room starts, and GetMapPieceDrop raises it after each miss. The initialiser should
 * therefore run before a room's drops.
 */
using System.Collections.Generic;

using Random = UnityEngine.Random;

public static class LootDropEconomyMetadata
{
	public class LootDrop
	{
		public LootDrop(string in_lootName, int in_amount)
		{
			m_lootName = in_lootName;
			m_amount = in_amount;
		}

		public string Name { get { return m_lootName; } set { m_lootName = value; } }
		public int Amount { get { return m_amount; } set { m_amount = value; } }

		private string m_lootName;
		private int m_amount;
	}

	/// <summary>
	/// Load uses these values as indexes into k_metadataFiles, so the enum order and the file array
	/// must stay aligned.
	/// </summary>
	public enum Type
	{
		OCCASIONAL = 0,
		GUARANTEED,
		RANDOM_WOF_DROP,
	}

	private const string k_lootVersion = "2.1";
	private const string k_piecesVersion = "2.0";
	/// <summary>
	/// GUARANTEED and RANDOM_WOF_DROP both read the ChestDrops file.
	/// </summary>
	private static readonly string[] k_metadataFiles = new string[]{ "Economy/LootDrops", "Economy/ChestDrops", "Economy/ChestDrops" };
	private static readonly string k_mapPiecesMetadataFiles = "Economy/MapPieces";

	private class LootMetadata
	{
		public class Data
		{
			public float dropProbability = 0f;
			public string[] lootTypes = null;
			public int[] easyLootMaximums = null;
			public float[] easyLootProbabilities = null;
			public int[] normalLootMaximums = null;
			public float[] normalLootProbabilities = null;
			public int[] hardLootMaximums = null;
			public float[] hardLootProbabilities = null;
		};
		
		public Data[] lootDrops = null;
		public Data[] treasureChests = null;

		/// <summary>
		/// Lets one class read both file layouts: a file with lootDrops uses that array, and any
		/// other file uses treasureChests.
		/// </summary>
		public Data[] GetData()
		{
			return (lootDrops != null) ? lootDrops : treasureChests;
		}
	}

	public class MapPiecesMetadata
	{
		public class Data
		{
			public float mapPieceSpawnTimer = 0f; // In minutes
			
			public float baseProbability = 0f;
			public float maxProbability = 0f;
			public float probabilityIncrease = 0f;
			public float secondRoomMinProbability = 0f;
			public float thirdRoomMinProbability = 0f;
			public float fourthRoomMinProbability = 0f;
			
			public int mapPiecesPerIsland = 0;
			public int maxAheadTries = 0;
			public int maxBehindTries = 0;
			
			public int mapPieceIntroLevel = 0;
			
			public int levelsAheadMinOffset = 0;
			public int levelsAheadMaxOffset = 0;
			
			public int levelsBehindMinOffset = 0;
			public int levelsBehindMaxOffset = 0;
			
			public bool mapPiecesActive = false;
			
			public string PrintData()
			{
				return string.Format("MapPiecesMetadata: mapPiecesActive={0} - mapPieceSpawnTimer(mins)={1} - mapPiecesPerIsland={2} - mapPieceFirstGenerationOffset={3} - levelsAheadMinOffset={4} - levelsAheadMaxOffset={5} - levelsBehindMinOffset={6} - levelsBehindMaxOffset={7}", mapPiecesActive, mapPieceSpawnTimer, mapPiecesPerIsland, mapPieceIntroLevel, levelsAheadMinOffset, levelsAheadMaxOffset, levelsBehindMinOffset, levelsBehindMaxOffset);
			}
		}
		
		public Data mapPieces;
	}
	
	private static Dictionary<Type, LootMetadata> m_lootMetadata = null;
	private static MapPiecesMetadata.Data m_mapPiecesMetadata = null;
	/// <summary>
	/// Treated as a 0 to 1 chance, because it is multiplied by 100 before each roll.
	/// </summary>
	private static float m_currentProbability = 0f;
	
	public static void Load()
	{
		m_lootMetadata = new Dictionary<Type, LootMetadata>();

		int metadataFileCount = k_metadataFiles.Length;
		for (int i = 0; i < metadataFileCount; i++)
		{
			Maybe<LootMetadata> metadataFile = EconomyDataUtils.LoadFile<LootMetadata>(k_metadataFiles[i], k_lootVersion);
			// Casting the loop index gives OCCASIONAL, GUARANTEED and RANDOM_WOF_DROP in turn.
			m_lootMetadata.Add((Type)i, metadataFile.GetValue());
		}

		m_mapPiecesMetadata = EconomyDataUtils.LoadFile<MapPiecesMetadata>(k_mapPiecesMetadataFiles, k_piecesVersion).GetValue().mapPieces;
	}

	public static Maybe<LootDrop> GetLootDrop(LevelsListSystem.LevelInfo in_levelinfo, Type in_metadataType, AdaptiveDifficultySystem.Difficulty in_difficulty)
	{
		// Did we get a map piece? (These have their own economy settings)
		Maybe<LootDrop> result = GetMapPieceDrop();
		
		// No map piece so give a normal drop
		if (!result.HasValue())
		{
			result = GetNormalLootDrop(in_levelinfo, in_metadataType, in_difficulty);
		}
		
		return result;
	}
	
	private static Maybe<LootDrop> GetMapPieceDrop()
	{
		LootDrop result = null;
		
		// Do we have map pieces unlocked?
		MapPiecesSystem mapPiecesSystem = AppSingleton<MapPiecesSystem>.GetInstance();
		
		if (mapPiecesSystem != null && mapPiecesSystem.IsDropActiveForCurrentLevel())
		{
			// There is a chance of spawning a map piece depending on where about we are on the level path
			float roomLootModifier = m_currentProbability * 100.0f;
			// With a current probability of 0.2 the modifier is 20, so a roll from 0 to 100
			// succeeds about one time in five.
			if (roomLootModifier >= Random.Range(0.0f, 100.0f))
			{
				// A map piece pays out one unit of the social currency item, named through
				// InventoryItemTypeUtils.
				result = new LootDrop(InventoryItemTypeUtils.Convert(InventoryItemType.SOCIAL_CURRENCY), 1);
			}
			else // We didn't spawn a piece so slightly increase our chances for the next attempt
			{
				// A miss adds probabilityIncrease and then clamps the result between the base and
				// maximum. For example, 0.1 plus 0.05 with bounds 0.05 and 0.3 gives 0.15. A hit
				// leaves the value unchanged.
				m_currentProbability = UnityEngine.Mathf.Clamp(m_currentProbability + m_mapPiecesMetadata.probabilityIncrease, m_mapPiecesMetadata.baseProbability, m_mapPiecesMetadata.maxProbability);
			}
		}
		
		return result.ToMaybe();
	}
	
	private static Maybe<LootDrop> GetNormalLootDrop(LevelsListSystem.LevelInfo in_levelInfo, Type in_metadataType, AdaptiveDifficultySystem.Difficulty in_difficulty)
	{
		if (m_lootMetadata == null)
		{
			return Maybe<LootDrop>.None();
		}

		LootMetadata lootMetadata;
		if (!m_lootMetadata.TryGetValue(in_metadataType, out lootMetadata))
		{
			LogUtils.WarningLog("LootDropEconomyMetadata::GetNormalLootDrop: No metadata for loot drop type: " + in_metadataType);
			return Maybe<LootDrop>.None();
		}

		LootMetadata.Data lootDrop = null;

		switch (in_levelInfo.LevelType)
		{
			case LevelsListSystem.LevelType.SAGA_MAP_LEVEL:
			case LevelsListSystem.LevelType.TEST_LEVEL:
				LootMetadata.Data[] lootData = lootMetadata.GetData();
				// Saga and test levels index the table by absolute level. An index beyond the
				// table logs an error and uses the first row.
				int levelIndex = in_levelInfo.AbsoluteLevelIndex;
				if (!MathUtils.IndexWithinRange(lootData, levelIndex))
				{
					LogUtils.ErrorLog("LootDropEconomyMetadata::GetNormalLootDrop no economy data for : " + in_levelInfo.LevelName);
					levelIndex = 0;
				}
				lootDrop = lootData[levelIndex];
				break;
			case LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL:
				int dropsIndex = SocialChallengeEconomyMetadata.GetLevelLootDropsIndex(in_levelInfo.IslandName, in_levelInfo.LevelIndex);
				int treasureIndex = SocialChallengeEconomyMetadata.GetLevelTresureDropsIndex(in_levelInfo.IslandName, in_levelInfo.LevelIndex);
				// OCCASIONAL uses the challenge's loot-drop row, while GUARANTEED and
				// RANDOM_WOF_DROP use its treasure row.
				int metadataIndex = in_metadataType == Type.OCCASIONAL ? dropsIndex : treasureIndex;
				lootDrop = lootMetadata.GetData()[metadataIndex];
				break;
			default:
				break;
		}
		
		// A dropProbability of 0.25 becomes 25, so the drop happens when the roll is 25 or lower.
		float dropProbability = lootDrop.dropProbability * 100.0f;
		
		if (dropProbability >= Random.Range(0.0f, 100.0f))
		{
			float[] lootProbabilities = null;
			int[] lootMaximums = null;

			// Difficulty picks the matching probability and maximum arrays, and both are indexed
			// in step with lootTypes.
			switch (in_difficulty)
			{
				case AdaptiveDifficultySystem.Difficulty.EASY:
					lootProbabilities = lootDrop.easyLootProbabilities;
					lootMaximums = lootDrop.easyLootMaximums;
					break;
				case AdaptiveDifficultySystem.Difficulty.MEDIUM:
					lootProbabilities = lootDrop.normalLootProbabilities;
					lootMaximums = lootDrop.normalLootMaximums;
					break;
				case AdaptiveDifficultySystem.Difficulty.HARD:
					lootProbabilities = lootDrop.hardLootProbabilities;
					lootMaximums = lootDrop.hardLootMaximums;
					break;
			}

			// Uses lootProbabilities as weights to pick one loot type index.
			int lootTypeIndex = MathUtils.GetWeightedRandomIndicesFromArray(lootDrop.lootTypes, 1, (in_drop, in_index) => { return lootProbabilities[in_index]; })[0];
			
			string lootType = lootDrop.lootTypes[lootTypeIndex];
			
			// Integer Random.Range excludes its upper bound, so a maximum of 5 yields 1 to 4. Max
			// keeps the amount at 1 or above.
			int lootAmount = UnityEngine.Mathf.Max(1, Random.Range(1, lootMaximums[lootTypeIndex]));
			
			LootDrop result = new LootDrop(lootType, lootAmount);
			return result.ToMaybe();
		}
		else
		{
			return Maybe<LootDrop>.None();
		}
	}
	
	public static void InitialiseMapPieceDropProbability(int in_currentRoomIndex)
	{
		MapPiecesSystem mapPiecesSystem = AppSingleton<MapPiecesSystem>.GetInstance();
		
		if (mapPiecesSystem != null && mapPiecesSystem.IsDropActiveForCurrentLevel())
		{
			float baseProbability = 0;
			switch(in_currentRoomIndex)
			{
				case 0: baseProbability = m_mapPiecesMetadata.baseProbability; break;
				case 1: baseProbability = m_mapPiecesMetadata.secondRoomMinProbability; break;
				case 2: baseProbability = m_mapPiecesMetadata.thirdRoomMinProbability; break;
				// Every room after index 2 uses the fourth-room minimum.
				default: baseProbability = m_mapPiecesMetadata.fourthRoomMinProbability; break;
			}
			
			// Room 0 resets to the base probability. Later rooms keep the running value but raise
			// it to that room's minimum and cap it at the maximum. For example, room 2 with a
			// running 0.1, a minimum of 0.2 and a maximum of 0.5 starts at 0.2.
			if (in_currentRoomIndex == 0)
				m_currentProbability = baseProbability;
			else
				m_currentProbability = UnityEngine.Mathf.Clamp(m_currentProbability, baseProbability, m_mapPiecesMetadata.maxProbability);
		}
		else
		{
			// Set to zero when map-piece drops are off for the level or the system is missing.
			m_currentProbability = 0f;
		}
	}
	
	public static MapPiecesMetadata.Data GetMapPiecesMetadata()
	{
		return m_mapPiecesMetadata;
	}
}
