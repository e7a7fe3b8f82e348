/// <summary>
/// Inventory kinds numbered from 0, with TOTAL last at 25, the count of the members before it. The
/// five powerups appear in the same order in three runs, starting at 6, 11 and 16, so inserting a
/// member renumbers every later one.
/// </summary>
public enum InventoryItemType
{
	PREMIUM_CURRENCY,
	GRIND_CURRENCY,
	SOCIAL_CURRENCY,
	ENERGY,
	REVIVE_CURRENCY,
	KEYS,
	POWERUP_AIMLINE,
	POWERUP_STICKY,
	POWERUP_WARP,
	POWERUP_ICEWAND,
	POWERUP_BOUNCY,
	POWERUPBUFF_AIMLINE,
	POWERUPBUFF_STICKY,
	POWERUPBUFF_WARP,
	POWERUPBUFF_ICEWAND,
	POWERUPBUFF_BOUNCY,
	AIMLINE_BUILDING_CURRENCY,
	STICKY_BUILDING_CURRENCY,
	WARP_BUILDING_CURRENCY,
	ICEWAND_BUILDING_CURRENCY,
	BOUNCY_BUILDING_CURRENCY,
	RED_XP_CURRENCY,
	BOMB_XP_CURRENCY,
	CHUCK_XP_CURRENCY,
	TERENCE_XP_CURRENCY,
	TOTAL
};
