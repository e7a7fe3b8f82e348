/*
 * Caches reward packages per campaign key from a versioned JSON file and turns a campaign score
 * into a list of resources. Load must run before GetRewardForCampaign, which finds the package
 * whose band holds the score and builds one resource per reward id.
 */
using System.Collections.Generic;

/// <summary>
/// Loads and builds the Zappar campaign reward information
/// </summary>
public static class ZapparEconomyMetadata
{
	public class ZapparMetadata
	{
		public Dictionary<string, Data[]> zapparPackages;

		public class Data
		{
			public string packageId;
			public int[] rewardAmounts;
			public string[] rewardIds;
			public float[] band;

			public Data()
			{
				packageId = string.Empty;
				rewardAmounts = null;
				rewardIds = null;
				band = null;
			}
		}
	}


	private const string k_version = "1.4";
	private const string k_JSONMetadataFilename = "Economy/ZapparPackages";
	private const string k_randomRewardTypePowerup = "Powerup";

	private static Dictionary<string, List<ZapparMetadata.Data>> m_campaignRewards = new Dictionary<string, List<ZapparMetadata.Data>>();


	public static void Load()
	{
		// Clearing first means a reload drops campaigns that are no longer in the file.
		m_campaignRewards.Clear();

		var zapparMetadata = EconomyDataUtils.LoadFile<ZapparMetadata>(k_JSONMetadataFilename, k_version);
		ZapparMetadata data = zapparMetadata.GetValue();

		// Clone the data.
		foreach (var kvp in data.zapparPackages)
		{
			// Copies each array into a new list; the Data objects themselves are still shared with
			// the loaded metadata.
			m_campaignRewards[kvp.Key] = new List<ZapparMetadata.Data>(kvp.Value);
		}
	}


	public static List<InventoryEconomyMetadata.Resource> GetRewardForCampaign(string in_campaignKey, float in_scorePercentage)
	{
		// Bands are fractions, so a score of 75 becomes 0.75 before comparing.
		float scorePercentageDecimal = in_scorePercentage * 0.01f;
		List<InventoryEconomyMetadata.Resource> reward = null;

		if (!m_campaignRewards.ContainsKey(in_campaignKey))
		{
			LogUtils.ErrorLog("GetRewardForCampaign couldn't find key! " + in_campaignKey);
			reward = new List<InventoryEconomyMetadata.Resource>();
			return reward;
		}

		List<ZapparMetadata.Data> dataPackages = m_campaignRewards[in_campaignKey];

		ZapparMetadata.Data rewardPackage = null;

		// There is no break, so where bands overlap the last match wins: a score of 50 gives 0.5,
		// which fits both [0, 0.5] and [0.5, 1], and the second package is chosen.
		for (int i = 0; i < dataPackages.Count; i++)
		{
			// Each band needs at least two entries, read as an inclusive min and max.
			float min = dataPackages[i].band[0];
			float max = dataPackages[i].band[1];

			if (scorePercentageDecimal >= min && scorePercentageDecimal <= max)
			{
				rewardPackage = dataPackages[i];
			}
		}

		if (rewardPackage == null)
		{
			LogUtils.ErrorLog("GetRewardForCampaign found no band for campaign " + in_campaignKey + ", score " + in_scorePercentage);
			reward = new List<InventoryEconomyMetadata.Resource>();
			return reward;
		}
		reward = new List<InventoryEconomyMetadata.Resource>(rewardPackage.rewardIds.Length);
		for (int i = 0; i < rewardPackage.rewardIds.Length; i++)
		{
			// Only "Powerup" ids give a real reward: a random powerup with the amount at the same
			// index, so rewardAmounts must line up with rewardIds.
			if (rewardPackage.rewardIds[i] == k_randomRewardTypePowerup)
			{
				InventoryItemType randomPowerup = InventoryItemTypeUtils.GetRandomPowerup();
				reward.Add(new InventoryEconomyMetadata.Resource(randomPowerup, rewardPackage.rewardAmounts[i]));
			}
			else
			{
				LogUtils.ErrorLog("Invalid request for zappar reward " + rewardPackage.rewardIds[i]
				+ ", campaign " + in_campaignKey
				+ ", score " + in_scorePercentage);
				// A zero-amount entry keeps the result the same length as rewardIds.
				reward.Add(new InventoryEconomyMetadata.Resource(InventoryItemType.GRIND_CURRENCY, 0));
			}
		}

		return reward;
	}
}
