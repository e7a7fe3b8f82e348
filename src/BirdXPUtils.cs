/*
 * Maps a bird's XP rank to a colour tier and that tier to sprite names for frames, progress bar
 * pieces and padlocks. Each lookup converts the rank with GetRankColourFromRank and uses the enum
 * value as an index into a four-entry array ordered none, bronze, silver, gold, so every array
 * must keep that order and length.
 */
using UnityEngine;

public static class BirdXpUtils
{
	/// <summary>
	/// The values double as array indices, so they must stay 0 to 3.
	/// </summary>
	public enum RankColour
	{
		NONE = 0,
		BRONZE = 1,
		SILVER = 2,
		GOLD = 3
	};

	/// <summary>
	/// The gates are minimum ranks, checked from the highest down.
	/// </summary>
	private const int k_goldGate = 3;
	private const int k_silverGate = 2;
	private const int k_bronzeGate = 1;

	//Frame Sprite's
	private static readonly string[] k_xpFrameSpriteNames = new string[]{
		"BirdProgressionBlack",
		"BirdProgressionBronze",
		"BirdProgressionSilver",
		"BirdProgressionGold"
	};

	//Slider Sprite's
	private static readonly string[] k_xpProgressFillMidSprites = new string[]{
		"BirdProgressionBarCyanMiddle" , 
		"BirdProgressionBarBronzeMiddle",
		"BirdProgressionBarSilverMiddle",
		"BirdProgressionBarGoldMiddle"
	};

	private static readonly string[] k_xpProgressFillRightSprites = new string[]{
		"BirdProgressionBarCyanRight" , 
		"BirdProgressionBarBronzeRight",
		"BirdProgressionBarSilverRight",
		"BirdProgressionBarGoldRight"
	};

	private static readonly string[] k_xpProgressFillMidBackSprites = new string[]{ 
		"BirdProgressionBarCyanBack" , 
		"BirdProgressionBarBronzeMiddleBack",
		"BirdProgressionBarSilverMiddleBack",
		"BirdProgressionBarGoldMiddleBack"
	};

	private static readonly string[] k_xpProgressFillRightBackSprites = new string[]{ 
		"BirdProgressionBarCyanRighBack" , 
		"BirdProgressionBarBronzeRightBack",
		"BirdProgressionBarSilverRightBack",
		"BirdProgressionBarGoldRightBack"
	};

	/// <summary>
	/// A rank below bronze has no padlock and gets an empty string.
	/// </summary>
	private static readonly string[] k_rankColorPadlock = new string[]
	{
		string.Empty,
		"BirdProgressionLockBronze",
		"BirdProgressionLockSilver",
		"BirdProgressionLockGold"
	};

	/// <summary>
	/// Ranks 3 and up are gold, 2 silver and 1 bronze; 0 or negative is NONE, so rank 5 gives GOLD
	/// and rank -1 gives NONE.
	/// </summary>
	public static RankColour GetRankColourFromRank(int in_xpRank)
	{
		if(in_xpRank >= k_goldGate)
		{
			return RankColour.GOLD;
		}
		else if(in_xpRank >= k_silverGate)
		{
			return RankColour.SILVER;
		}
		else if(in_xpRank >= k_bronzeGate)
		{
			return RankColour.BRONZE;
		}
		return RankColour.NONE;
	}

	public static string GetRankProgressBackingFillMidSprite( int in_rank )
	{
		RankColour color = GetRankColourFromRank(in_rank);
		return k_xpProgressFillMidBackSprites[(int)color];
	}

	public static string GetRankProgressBackingFillRightSprite( int in_rank )
	{
		RankColour color = GetRankColourFromRank(in_rank);
		return k_xpProgressFillRightBackSprites[(int)color];
	}

	public static string GetRankProgressFillMidSprite( int in_rank )
	{
		RankColour color = GetRankColourFromRank(in_rank);
		return k_xpProgressFillMidSprites[(int)color];
	}
	
	public static string GetRankProgressFillRightSprite( int in_rank )
	{
		RankColour color = GetRankColourFromRank(in_rank);
		return k_xpProgressFillRightSprites[(int)color];
	}

	public static string GetRankFrameSprite( int in_rank )
	{
		RankColour color = GetRankColourFromRank(in_rank);
		return k_xpFrameSpriteNames[(int)color];
	}

	public static string GetRankLock(int in_rank)
	{
		RankColour color = GetRankColourFromRank(in_rank);
		return k_rankColorPadlock[(int)color];
	}
}
