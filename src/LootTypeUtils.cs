public static class LootTypeUtils
{
    private const string k_inventory = "Inventory";

    public static LootType Convert(string in_type)
    {
        // Unknown or null strings fall back to INVENTORY.
        switch (in_type)
        {
            case k_inventory:
                return LootType.INVENTORY;
            default:
                return LootType.INVENTORY;
        }
    }

    public static string Convert(this LootType in_type)
    {
        switch (in_type)
        {
            case LootType.INVENTORY:
                return k_inventory;
        }

        //Should never get here unless we add a new type and forget to update the above switch statement
        return "";
    }
}
