/*
 * Holds per-bird XP rank tables read from a versioned economy file and answers queries for rank
 * count, per-rank threshold and unlock localisation key. Load must run before any query, because
 * every getter reads the static metadata directly. A bird id missing from the table, or a rank
 * outside its array, throws instead of returning a default.
 */
using UnityEngine;
using System.Collections.Generic;

public class BirdXPEconomyMetadata : MonoBehaviour
{
	private const string k_version = "1.1";
	private const string k_JSONBirdXpMetadataFilename 	= "Economy/BirdLevels";

	private class BirdXpMetaData
	{
		public class Data
		{
			public int level { get; set; } //Level ID, expected to start at 0
			public int threshold { get; set; } //Total XP Required to obtain level
			public string birdId { get; set; } //ID of the bird this threshold applies to
			public string progressLocalisationId { get; set; } //Localisation ID for 'Next rank unlocks'

			public Data()
			{
				birdId = "birdId";
				progressLocalisationId = "progressLocalisationId";
			}
		}

		public Dictionary <string, Data[]> birdLevels { get; set; } 
	}

	private static BirdXpMetaData m_metadata = null;

	public static void Load()
	{
		m_metadata = EconomyDataUtils.LoadFile<BirdXpMetaData>(k_JSONBirdXpMetadataFilename,
			k_version).GetValue();
	}

	public static int GetMaxRank(BirdTypes.Birds in_birdType)
	{
		string birdId = BirdTypes.GetBirdTypeAsString(in_birdType);
		// With N entries the top rank is N-1, so four entries give rank 3; an empty array yields 0
		// instead of -1.
		return Mathf.Max(0, m_metadata.birdLevels[birdId].Length-1);
	}

	public static int GetRankThreshold(BirdTypes.Birds in_birdType, int in_rank)
	{
		string birdId = BirdTypes.GetBirdTypeAsString(in_birdType);
		int threshold = m_metadata.birdLevels[birdId][in_rank].threshold;
		return threshold;
	}

	public static string GetNextUnlockKey( BirdTypes.Birds in_birdType, int in_rank)
	{
		string birdId = BirdTypes.GetBirdTypeAsString(in_birdType);
		return m_metadata.birdLevels[birdId][in_rank].progressLocalisationId;
	}
}
