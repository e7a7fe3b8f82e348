/*
 * Maps the bird enum to display names and colours by using each value's ordinal as an array index,
 * parses names back to the enum, and maps each real bird to its XP currency item.
 */
using UnityEngine;

public class BirdTypes
{
	public enum Birds
	{
		RED,
		CHUCK,
		TERENCE,
		BOMB,
		NONE
	}

	/// <summary>
	/// Entries must stay in enum order, because both arrays are indexed by the cast ordinal; BOMB
	/// is 3, so it reads "Bomb" and black.
	/// </summary>
	static readonly string[] k_birdNames = new string[] {
		"Red",
		"Chuck",
		"Terence",
		"Bomb",
		"None"
	};
	
	static readonly Color[] BirdColours = new Color[] {
		Color.red,
		Color.yellow,
		new Color(197.0f/255.0f, 89.0f/255.0f, 89.0f/255.0f),
		Color.black,
		Color.white
	};
	
	public static string GetBirdTypeAsString(Birds in_birdType)
	{
		int birdTypeIndex = (int)in_birdType;
		return k_birdNames[birdTypeIndex];
	}
	
	/// <summary>
	/// The comparison is exact and case-sensitive; "red", null or any unknown name falls through to
	/// NONE.
	/// </summary>
	public static Birds GetBirdTypeFromString(string in_string)
	{
		for (int i = 0; i <= (int)Birds.NONE; i++)
		{
			if (string.Equals(in_string, k_birdNames[i]))
			{
				return (Birds)i;
			}
		}
		
		return Birds.NONE;
	}

	public static Color GetColourFromBirdType(Birds in_birdType)
	{
		int birdTypeIndex = (int)in_birdType;
		return BirdColours[birdTypeIndex];
	}

	public static InventoryItemType GetBirdTypeAsXpCurrency(Birds in_bird)
	{ 
		switch (in_bird) 
		{ 
            case Birds.RED: return InventoryItemType.RED_XP_CURRENCY; 
            case Birds.BOMB: return InventoryItemType.BOMB_XP_CURRENCY; 
            case Birds.CHUCK: return InventoryItemType.CHUCK_XP_CURRENCY; 
            case Birds.TERENCE: return InventoryItemType.TERENCE_XP_CURRENCY;
            default: LogUtils.ErrorLog(string.Format("BirdTypes::GetBirdTypeAsXpCurrency - invalid type used: " + in_bird )); return InventoryItemType.TOTAL;
		} 

	}


}
