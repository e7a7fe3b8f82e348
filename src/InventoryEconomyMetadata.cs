/*
 * Reads per-item inventory rules from a versioned economy file into a fixed array indexed by the
 * item type's enum value. The rules cover starting and maximum amounts, timers, generation rates,
 * and premium and pack prices. Each getter reads that array and returns a default when the type
 * has no entry, so calls made before Load return defaults.
 */
using System.Collections.Generic;

public static class InventoryEconomyMetadata
{
	/// <summary>
	/// An immutable pairing of item type and amount. Desirability is 0 unless the three-argument
	/// constructor sets it.
	/// </summary>
	public class Resource
	{
		private InventoryItemType m_type;
		public InventoryItemType Type
		{
			get { return m_type; }
		}
		private int m_amount;
		public int Amount
		{
			get { return m_amount; }
		}

		private int m_desirability;
		public int Desirability
		{
			get { return m_desirability; }
		}

		public Resource(InventoryItemType in_type, int in_amount)
		{
			m_type = in_type;
			m_amount = in_amount;
			m_desirability = 0;
		}

		public Resource(InventoryItemType in_type, int in_amount, int in_desirability) : this(in_type, in_amount)
		{
			m_desirability = in_desirability;
		}
	}

	private const string k_version = "2.1";
	private const string k_JSONMetadataFilename = "Economy/Inventory";

	private class Metadata
	{
		public class Inventory
		{
			public int startingAmount = 0;
			public int maximumAmount = -1;

			public int premiumCost = 0;

			public int duration = -1;
			public double generationRate = -1;

			public int purchasePackSize = 1;
			public int purchasePackCost = 0;
		}

		public Dictionary<string, Inventory> inventory = null;
	}

	/// <summary>
	/// Slot n holds the rules for the InventoryItemType whose value is n, so every type converted
	/// in Load must have a value below 25.
	/// </summary>
	private static Metadata.Inventory[] m_inventory = new Metadata.Inventory[25];

	public static void Load()
	{
		Maybe<Metadata> metadata = EconomyDataUtils.LoadFile<Metadata>(k_JSONMetadataFilename, k_version);
		Metadata metadataFile = metadata.GetValue();
		foreach (KeyValuePair<string, Metadata.Inventory> inventory in metadataFile.inventory)
		{
			InventoryItemType type = InventoryItemTypeUtils.Convert(inventory.Key);
			// Slots are only overwritten, so a type missing from the file keeps whatever its slot
			// already held.
			m_inventory[(int)type] = inventory.Value;
		}
	}

	public static int GetStartingAmount(InventoryItemType in_type)
	{
		Metadata.Inventory itemData = m_inventory[(int)in_type];
		return itemData != null ? itemData.startingAmount : 0;
	}

	public static int GetMaxAmount(InventoryItemType in_type)
	{
		Metadata.Inventory itemData = m_inventory[(int)in_type];
		// A maximum of zero or less, including the -1 default, means no cap, and the getter
		// returns int.MaxValue.
		return itemData != null ? (itemData.maximumAmount > 0 ? itemData.maximumAmount : int.MaxValue) : int.MaxValue;
	}


	public static int GetDurationMins(InventoryItemType in_type)
	{
		Metadata.Inventory itemData = m_inventory[(int)in_type];
		return itemData != null ? (itemData.duration > 0 ? itemData.duration : -1) : -1;
	}

	public static float GetGenerationRatePerMin(InventoryItemType in_type)
	{
		Metadata.Inventory itemData = m_inventory[(int)in_type];
		// Non-positive rates map to -1. A rate of 0.5 returns 0.5f, while a rate of 0 returns -1,
		// as does an item with no entry.
		return itemData != null ? (itemData.generationRate > 0 ? (float)itemData.generationRate : -1) : -1;
	}

	public static int GetPremiumConversionCost(InventoryItemType in_type)
	{
		Metadata.Inventory itemData = m_inventory[(int)in_type];
		return itemData != null ? itemData.premiumCost : 0;
	}

	public static int GetPackSize(InventoryItemType in_type)
	{
		Metadata.Inventory itemData = m_inventory[(int)in_type];
		return itemData != null ? itemData.purchasePackSize : 1;
	}

	public static int GetPackCost(InventoryItemType in_type)
	{
		Metadata.Inventory itemData = m_inventory[(int)in_type];
		return itemData != null ? itemData.purchasePackCost : 0;
	}
}
