/*
 * Maps power-up inventory types to display colours, giving each base power-up and its buff variant
 * the same colour.
 */
using UnityEngine;

public static class PowerUpUtils
{
	private const string k_none = "exit";

	/// <summary>
	/// Channels are written as 0 to 255 and divided by 255 to reach Unity's 0 to 1 range; alpha is
	/// left at 1.
	/// </summary>
	private static readonly Color k_aimlineColor = new Color( 67.0f / 255.0f, 154.0f / 255.0f, 0.0f / 255.0f );
	private static readonly Color k_stickyColor = new Color( 176.0f / 255.0f, 114.0f / 255.0f, 0.0f / 255.0f );
	private static readonly Color k_warpColor = new Color( 225f / 255f, 225f / 255f, 225f / 255f );
	private static readonly Color k_iceWandColor = new Color( 0f / 255f, 225f / 255f, 225f / 255f );
	private static readonly Color k_bouncyColor = new Color( 225f/ 255f, 84f / 255f, 225 / 255f );

	public static Color GetColor( InventoryItemType in_powerupType )
	{
		switch ( in_powerupType )
		{
			case InventoryItemType.POWERUP_AIMLINE:
			case InventoryItemType.POWERUPBUFF_AIMLINE:
				return k_aimlineColor;
			case InventoryItemType.POWERUP_WARP:
			case InventoryItemType.POWERUPBUFF_WARP:
				return k_warpColor;
			case InventoryItemType.POWERUP_ICEWAND:
			case InventoryItemType.POWERUPBUFF_ICEWAND:
				return k_iceWandColor;
			case InventoryItemType.POWERUP_STICKY:
			case InventoryItemType.POWERUPBUFF_STICKY:
				return k_stickyColor;
			case InventoryItemType.POWERUP_BOUNCY:
			case InventoryItemType.POWERUPBUFF_BOUNCY:
				return k_bouncyColor;			
			// Unlisted types log a warning and fall back to the aimline colour, so a caller still
			// gets a colour.
			default:
				LogUtils.WarningLog( $"PowerupUtils::GetColor - No color available for type: {in_powerupType}" );
				return k_aimlineColor;
		}		
	}
}
