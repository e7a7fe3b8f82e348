/*
 * Loads social rank economy data through Load and answers per-rank questions from it: the XP
 * threshold of a rank and the rewards that rank grants. Load must run first. in_rank indexes the
 * socialRank array directly, so it is a zero-based position in the file rather than the
 * socialLevel field.
 */
using System.Collections.Generic;
using UnityEngine;

public static class SocialXPEconomyMetadata
{
	private const string k_version 								= "2.0";
	private const string k_JSONSocialXpMetadataFilename 		= "Economy/SocialRank";

	private static SocialXpMetaData m_metadata 					= null;

	public static void Load()
	{
		m_metadata = EconomyDataUtils.LoadFile<SocialXpMetaData>(k_JSONSocialXpMetadataFilename, k_version).GetValue();
	}

	public static int GetRankThreshold(int in_rank)
	{
		return m_metadata.socialRank[in_rank].threshold;
	}

	public static Dictionary<InventoryItemType, int> GetRankRewards(int in_rank)
	{
		Dictionary<InventoryItemType, int> rewardItemAmounts = new Dictionary<InventoryItemType, int>();
		for(int i=0; i< m_metadata.socialRank[in_rank].rewardIds.Length; ++i)
		{
			InventoryItemType itemType = InventoryItemTypeUtils.Convert(m_metadata.socialRank[in_rank].rewardIds[i]);
			int rewardAmount = m_metadata.socialRank[in_rank].rewardAmounts[i];
			// rewardIds and rewardAmounts are parallel arrays. When two ids convert to the same
			// item type, their amounts are added together: an id pair with amounts 50 and 25 that
			// both map to one type gives a single entry of 75.
			if(rewardItemAmounts.ContainsKey(itemType))
			{
				rewardItemAmounts[itemType]  += rewardAmount;
			}
			else
			{
				rewardItemAmounts.Add(itemType, rewardAmount);
			}
		}
		return rewardItemAmounts;
	}

	#region Metadata
	private class SocialXpMetaData
	{
		public Data[] socialRank				{ get; set;}

		public class Data
		{
			public int socialLevel 				{ get; set;}
			public int threshold 				{ get; set;}
			public int[] rewardAmounts  		{ get; set;}
			public string[] rewardIds           { get; set;}	// ItemId
		}
	}
	#endregion
}
