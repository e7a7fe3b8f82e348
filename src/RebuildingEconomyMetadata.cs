/*
 * Holds per-island rebuilder tuning loaded from a versioned economy JSON file and answers lookups
 * by island id. Load must run before either lookup, because the map starts out null.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RebuildingEconomyMetadata
{
	public class Metadata
	{
		/// <summary>
		/// Tuning for one island. Probability fields are percentages from 0 to 100, and these
		/// defaults also fill the fallback returned for an unknown island.
		/// </summary>
		public class Data
		{
			public string islandId = string.Empty;

			public bool rebuildingSystemActive;

			public int unlockLevelNumber = 1;

			public float mightyEagleProbability;

			public float overallCooldownTimer = 15f;

			public float onRageActivationProbability = 50f;

			public float onBounceActivationProbability = 50f;

			public float onTimerActivationProbability = 50f;

			public float activationTimerLength = 15f;

			public int minDropsCount = 3;

			public int maxDropsCount = 5;

			public float[] dropProbabilities0 = new float[3];

			public float[] dropProbabilities1 = new float[3];

			public float[] dropProbabilities2 = new float[3];

			/// <summary>
			/// Indexed by spot size. Each row holds thresholds that
			/// RebuilderDropGenerator.GetSpawnSize compares with a 0 to 100 roll. Initialise fills
			/// it from the three flat arrays.
			/// </summary>
			public float[][] dropProbabilies = new float[3][];

			public void Initialise()
			{
				dropProbabilies[0] = dropProbabilities0;
				dropProbabilies[1] = dropProbabilities1;
				dropProbabilies[2] = dropProbabilities2;
			}
		}

		public Dictionary<string, Data> rebuilder;
	}

	private const string k_version = "0.3";

	private const string k_JSONMetadataFilename = "Economy/Rebuilder";

	private static Dictionary<string, Metadata.Data> m_rebuilderMetadata = null;

	public static void Load()
	{
		Maybe<Metadata> maybe = EconomyDataUtils.LoadFile<Metadata>("Economy/Rebuilder", "0.3");
		m_rebuilderMetadata = maybe.GetValue().rebuilder;
		// Each island's jagged probability table is wired up straight after loading, before any
		// lookup can read it.
		foreach (KeyValuePair<string, Metadata.Data> item in m_rebuilderMetadata)
		{
			item.Value.Initialise();
		}
	}

	/// <summary>
	/// Returns the pig plane when the reward is locked or the island has no data. Otherwise the
	/// percentage becomes a fraction and is compared with a 0 to 1 roll. Example:
	/// mightyEagleProbability 25 becomes 0.25, and a roll of 0.2 picks the eagle.
	/// </summary>
	public static RebuildingSystem.Type GetRandRebuilderFlyerType(string in_islandName)
	{
		if (!AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked(DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE))
		{
			return RebuildingSystem.Type.PIG_PLANE;
		}
		Metadata.Data islandData = null;
		m_rebuilderMetadata.TryGetValue(in_islandName, out islandData);
		if (islandData != null)
		{
			float eagleChance = islandData.mightyEagleProbability * 0.01f;
			float roll = UnityEngine.Random.value;
			if (roll <= eagleChance)
			{
				return RebuildingSystem.Type.MIGHTY_EAGLE;
			}
		}
		return RebuildingSystem.Type.PIG_PLANE;
	}

	public static Metadata.Data GetIslandDataSet(string in_islandName)
	{
		Metadata.Data data = null;
		m_rebuilderMetadata.TryGetValue(in_islandName, out data);
		if (data == null)
		{
			LogUtils.WarningLog("RebuildingEconomyMetadata::GetIslandDataSet: no data set associated to island " + in_islandName);
		}
		// Unknown islands get a fresh default Data rather than null, so callers need no null
		// check.
		return (data == null) ? new Metadata.Data() : data;
	}
}
