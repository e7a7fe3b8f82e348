using UnityEngine;

/// <summary>
/// An immutable storage data for an item type and an amount of that item.
/// </summary>
public struct InventoryItem
{
    /// <summary>
    /// Set only in the constructor, so instances never change.
    /// </summary>
    int m_amount;
    InventoryItemType m_type;

    /// <summary>
    /// Amount is stored unchecked, so zero or negative values pass through as given.
    /// </summary>
    public InventoryItem(InventoryItemType in_type, int in_amount)
    {
        m_type = in_type;
        m_amount = in_amount;
    }

    public int GetAmount()
    {
        return m_amount;
    }

    public InventoryItemType GetItemType()
    {
        return m_type;
    }
}
