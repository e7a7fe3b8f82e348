/// <summary>
/// An amount of one inventory item type, as handed out by rewards, gifts, ads and purchases.
/// </summary>
public class Payout
{
    private InventoryItemType m_type;
    private int m_quantity;

    public Payout(InventoryItemType in_type, int in_quantity)
    {
        m_type = in_type;
        m_quantity = in_quantity;
    }

    public InventoryItemType Type
    {
        get { return m_type; }
    }

    public int Quantity
    {
        get { return m_quantity; }
    }
}
