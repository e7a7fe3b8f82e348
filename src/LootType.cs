/// <summary>
/// Enum with a single member, INVENTORY, whose value is 0.
/// </summary>
public enum LootType
{
	INVENTORY
}
