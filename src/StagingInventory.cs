/// <summary>
/// Collects items for the current level to be added to the player's inventory
/// after a level is successfully completed, then clears itself out.
/// </summary>
public class StagingInventory : SceneSingleton<StagingInventory>
{
	private InventoryStorage m_inventory = new InventoryStorage();

	public override void OnAwake()
	{
		m_inventory.DisableBackups();
	}

	public InventoryStorage GetStorage()
	{
		return m_inventory;
	}

	public void SyncInventory()
	{
		// Only the first 25 type values are transferred.
		for( int i = 0; i < 25; ++i )
		{
			InventoryItemType type = (InventoryItemType)i;
			int amount = m_inventory.GetAmount( type );
			if( amount != 0 )
			{
				// XP currencies go to bird XP. All other items go to both the player and diff
				// inventories.
				if( InventoryItemTypeUtils.IsXpCurrencyType( type ) )
				{
					BirdTypes.Birds birdType = InventoryItemTypeUtils.GetBirdTypeForXpCurrency( type );
					AppSingleton<BirdXPSystem>.GetInstance().AwardBirdXP( birdType, amount );
				}
				else
				{
					AppSingleton<PlayerInventory>.GetInstance().AddItem( type, amount );
					AppSingleton<DiffInventory>.GetInstance().AddItem( type, amount );
				}
			}
		}
		// Cleared afterwards so staged items are not awarded twice.
		m_inventory.Reset();
	}
}
