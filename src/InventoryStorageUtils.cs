using UnityEngine;

public static class InventoryStorageUtils
{
    /// <summary>
    /// Convenience method to filter entire inventory to only currency.
    /// </summary>
    public static InventoryItem[] FilterCurrency(this InventoryStorage in_inventory)
    {
        InventoryItemType[] currencyTypes =
            new InventoryItemType[] {
            InventoryItemType.GRIND_CURRENCY,
            InventoryItemType.PREMIUM_CURRENCY
        };

        return FilterTypes(in_inventory, currencyTypes);
    }

    /// <summary>
    /// Convenience method to filter entire inventory to only powerups
    /// </summary>
    public static InventoryItem[] FilterPowerUps(this InventoryStorage in_inventory)
    {
        InventoryItemType[] powerUpTypes =
            new InventoryItemType[] {
            InventoryItemType.POWERUP_AIMLINE,
            InventoryItemType.POWERUP_ICEWAND,
            InventoryItemType.POWERUP_WARP,
            InventoryItemType.POWERUP_STICKY,
            InventoryItemType.POWERUP_BOUNCY
        };

        return FilterTypes(in_inventory, powerUpTypes);
    }

    /// <summary>
    /// Filter the items in this inventory to the given set of InventoryItemTypes
    /// </summary>
    public static InventoryItem[] FilterTypes(this InventoryStorage in_inventory, InventoryItemType[] in_types)
    {
        InventoryItem[] ret = new InventoryItem[in_types.Length];
        for (int i = 0; i < in_types.Length; ++i)
        {
            int amount = in_inventory.GetAmount(in_types[i]);
            ret[i] = new InventoryItem(in_types[i], amount);
        }

        return ret;
    }

    /// <summary>
    /// Helper function to determine if the given amount of the given type
    /// can be removed from this inventory.  Returns true if possible and
    /// also performs the removal in that case.  Returns false if not enough
    /// to remove (and removal will NOT occur)
    /// </summary>
    public static bool TryRemoveItem(this InventoryStorage in_inventory, InventoryItemType in_itemType, int in_amountToRemove)
    {
        if (in_amountToRemove <= 0)
            return false;

        int currentStoredAmount = in_inventory.GetAmount(in_itemType);
        if (currentStoredAmount < in_amountToRemove)
            return false;

        in_inventory.RemoveItem(in_itemType, in_amountToRemove);

        return true;
    }

    public static void DiscardPremium()
    {
		AppSingleton<PlayerInventory>.GetInstance().GetStorage().RemoveItem(InventoryItemType.PREMIUM_CURRENCY, 10);
#if UNITY_EDITOR
        InventoryUtils.ClearSceneLocalStorage();
#endif
    }

	public static int GetPlayerAndStagedStorageCount(InventoryItemType in_type)
	{
		int count = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(in_type);

		if (SceneSingleton<StagingInventory>.GetInstance() != null)
		{
			count += SceneSingleton<StagingInventory>.GetInstance().GetStorage().GetAmount(in_type);
		}

		return count;
	}
}
