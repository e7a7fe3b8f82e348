using System.Collections.Generic;

/// <summary>
/// A separate inventory instance from any other, with backups turned off in OnAwake, so its
/// contents are not backed up.
/// </summary>
public class DiffInventory : AppSingleton<DiffInventory>
{
    private InventoryStorage m_inventory = new InventoryStorage();

    public override void OnAwake()
    {
        m_inventory.DisableBackups();
    }

    /// <summary>
    /// Clearing goes through InventoryStorage.Reset, and the storage object itself is kept.
    /// </summary>
    public void Reset()
    {
        m_inventory.Reset();
    }

    // Gets
    public int GetAmount(InventoryItemType in_itemType)
    {
        return m_inventory.GetAmount(in_itemType);
    }

    /// <summary>
    /// Tries to add the item to our inventory
    /// </summary>
    /// <param name="in_itemType">the InventoryItemType of the item to add</param>
    /// <param name="in_amountToAdd">the amount to try to add</param>
    /// <returns>
    /// returns the actual amount added - this can be less than the amount requested if the
    /// amount requested would exceed the inventory maximum (or if InventoryCatgeory extension
    /// is enabled)
    /// </returns>
    public int AddItem(InventoryItemType in_itemType, int in_amountToAdd = 1)
    {
        // The three false flags are passed straight to InventoryStorage.AddItem. The caller should
        // use the returned amount, because it may be less than requested.
        return m_inventory.AddItem(in_itemType, in_amountToAdd, false, false, false);
    }

    public Dictionary<InventoryItemType, int>.Enumerator GetStorageEnumerator()
    {
        return m_inventory.GetStorageEnumerator();
    }
}
