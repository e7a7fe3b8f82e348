/*
 * Loads chest definitions from the versioned GoldenBox economy file and serves them by id. Load
 * empties and refills a static dictionary keyed by boxId. GetGoldChestValue and
 * GetNumberOfChestsInEconomy read that dictionary, so Load must run before any lookup returns a
 * chest.
 */
using System.Collections.Generic;
using UnityEngine;

public class GoldChestEconomyMetadata: MonoBehaviour
{
	private const string k_version = "1.1";
	private const string k_JSONMetadataFilename = "Economy/GoldenBox";

	public class GoldChestMetadata
	{
		public class Chest
		{
			public int boxId = 0;
			public int coinsRequired = 0;
			public string boxItem = string.Empty;
			public int boxItemAmount = 0;
		}

		public Chest[] goldenBox = null;
	}

	private static Dictionary<int, GoldChestMetadata.Chest> m_goldChestData = new Dictionary<int, GoldChestMetadata.Chest>();

	public static void Load()
	{
		m_goldChestData.Clear();

		Maybe<GoldChestMetadata> metadata = EconomyDataUtils.LoadFile<GoldChestMetadata>(k_JSONMetadataFilename, k_version);
		GoldChestMetadata metadataFile = metadata.GetValue();

		foreach (GoldChestMetadata.Chest chest in metadataFile.goldenBox)
		{
			// A duplicate boxId in the file makes Dictionary.Add throw, which ends the load
			// partway through.
			m_goldChestData.Add(chest.boxId, chest);
		}
	}

	public static Maybe<GoldChestMetadata.Chest> GetGoldChestValue(int in_chestID)
	{
		// An empty dictionary, as before Load, yields None. Otherwise the id is looked up
		// directly.
		if (m_goldChestData.Count == 0)
		{
			return Maybe<GoldChestMetadata.Chest>.None();
		}
		return Maybe<GoldChestMetadata.Chest>.Some(m_goldChestData[in_chestID]);
	}

	/// <returns>The number of chests in economy.</returns>
	public static int GetNumberOfChestsInEconomy()
	{
		return m_goldChestData.Count;
	}
}
