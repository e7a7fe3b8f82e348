/*
 * Maps inventory item types to and from their stored string names, and sorts them into families:
 * power-ups, their buffs, building tokens and XP currencies. The two Convert methods are inverse
 * switches over the same name constants, and unrecognised input on either side falls back to the
 * grind currency. The building methods turn a building type into a power-up or token by offset
 * arithmetic on the enum, so they depend on those enum values being contiguous and in matching
 * order. GetNumberOfTypes fixes the count that other code walks when it visits every type by
 * integer value.
 */
using System;
using UnityEngine;

public static class InventoryItemTypeUtils
{
    /// <summary>
    /// Names that Convert maps to and from item types. Matching is exact and case-sensitive, so a
    /// name with different casing falls to the default branch.
    /// </summary>
    private const string k_premiumCurrency = "Premium";
    private const string k_grindCurrency = "Coins";
    private const string k_socialCurrency = "SocialTicket";
    private const string k_energy = "Energy";
    private const string k_reviveCurrency = "ExtraShotToken";
    private const string k_keys = "Keys";

    private const string k_powerUpAimline = "Aimline";
    private const string k_powerUpSticky = "Sticky";
    private const string k_powerUpWarp = "Warp";
    private const string k_powerUpIcewand = "Icewand";
    private const string k_powerUpBouncy = "Bounce";

    private const string k_powerUpBuffAimline = "AimlineBuff";
    private const string k_powerUpBuffSticky = "StickyBuff";
    private const string k_powerUpBuffWarp = "WarpBuff";
    private const string k_powerUpBuffIcewand = "IcewandBuff";
    private const string k_powerUpBuffBouncy = "BounceBuff";

    private const string k_powerUpCurrencyAimline = "AimlineToken";
    private const string k_powerUpCurrencySticky = "StickyToken";
    private const string k_powerUpCurrencyWarp = "WarpToken";
    private const string k_powerUpCurrencyIcewand = "IcewandToken";
    private const string k_powerUpCurrencyBouncy = "BounceToken";
    
    /// <summary>
    /// Holds 25 entries, the count GetNumberOfTypes returns, as does k_inventoryItemPrefabs. The
    /// three runs of five power-up-related entries reuse the same five icons, and the last four
    /// entries reuse the grind currency icon.
    /// </summary>
    public static readonly string[] k_inventorySpriteKeys = 
    {
        "PremiumCurrency",
        "GrindCurrency_icon",
        "SocialCurrency_icon",
        "Energy_icon",
        "ExtraShotCurrency_icon",
        "Key",
        "HUDIconPowerUp_TokenAimLine",
        "HUDIconPowerUp_TokenSticky",
        "HUDIconPowerUp_TokenWarp",
        "HUDIconPowerUp_TokenFreeze",
        "HUDIconPowerUp_TokenBounce",
        "HUDIconPowerUp_TokenAimLine",
        "HUDIconPowerUp_TokenSticky",
        "HUDIconPowerUp_TokenWarp",
        "HUDIconPowerUp_TokenFreeze",
        "HUDIconPowerUp_TokenBounce",
        "HUDIconPowerUp_TokenAimLine",
        "HUDIconPowerUp_TokenSticky",
        "HUDIconPowerUp_TokenWarp",
        "HUDIconPowerUp_TokenFreeze",
        "HUDIconPowerUp_TokenBounce",
        "GrindCurrency_icon",
        "GrindCurrency_icon",
        "GrindCurrency_icon",
        "GrindCurrency_icon"
    };

    /// <summary>
    /// Same length and grouping as k_inventorySpriteKeys: the three runs of five reuse the same
    /// five token prefabs, and the last four entries reuse the coin prefab.
    /// </summary>
    public static readonly string[] k_inventoryItemPrefabs =
    {
        "MysteryBox/Prizes/Premium",
        "MysteryBox/Prizes/Coin",
        "MysteryBox/Prizes/SocialCurrency",
        "MysteryBox/Prizes/Energy",
        "MysteryBox/Prizes/ExtraShotCurrency",
        "MysteryBox/Prizes/Keys",
        "MysteryBox/Prizes/TokenAimLine",
        "MysteryBox/Prizes/TokenStickyBird",
        "MysteryBox/Prizes/TokenWarp",
        "MysteryBox/Prizes/TokenIceBird",
        "MysteryBox/Prizes/TokenBouncy",
        "MysteryBox/Prizes/TokenAimLine",
        "MysteryBox/Prizes/TokenStickyBird",
        "MysteryBox/Prizes/TokenWarp",
        "MysteryBox/Prizes/TokenIceBird",
        "MysteryBox/Prizes/TokenBouncy",
        "MysteryBox/Prizes/TokenAimLine",
        "MysteryBox/Prizes/TokenStickyBird",
        "MysteryBox/Prizes/TokenWarp",
        "MysteryBox/Prizes/TokenIceBird",
        "MysteryBox/Prizes/TokenBouncy",
        "MysteryBox/Prizes/Coin",
        "MysteryBox/Prizes/Coin",
        "MysteryBox/Prizes/Coin",
        "MysteryBox/Prizes/Coin"
    };

    /// <summary>
    /// A null, empty or unknown string reaches the default branch and yields GRIND_CURRENCY, so
    /// "coins" and "Coins" both give GRIND_CURRENCY, the first only by fallback. Callers cannot
    /// tell a bad name from a real grind currency name.
    /// </summary>
    public static InventoryItemType Convert(string in_type)
    {
        switch(in_type)
        {
            case k_grindCurrency:
                return InventoryItemType.GRIND_CURRENCY;
            case k_premiumCurrency:
                return InventoryItemType.PREMIUM_CURRENCY;
            case k_socialCurrency:
                return InventoryItemType.SOCIAL_CURRENCY;
            case k_energy:
                return InventoryItemType.ENERGY;
            case k_reviveCurrency:
                return InventoryItemType.REVIVE_CURRENCY;
            case k_keys:
                return InventoryItemType.KEYS;
            case k_powerUpAimline:
                return InventoryItemType.POWERUP_AIMLINE;
            case k_powerUpSticky:
                return InventoryItemType.POWERUP_STICKY;
            case k_powerUpWarp:
                return InventoryItemType.POWERUP_WARP;
            case k_powerUpIcewand:
                return InventoryItemType.POWERUP_ICEWAND;
            case k_powerUpBouncy:
                return InventoryItemType.POWERUP_BOUNCY;
            case k_powerUpBuffAimline:
                return InventoryItemType.POWERUPBUFF_AIMLINE;
            case k_powerUpBuffSticky:
                return InventoryItemType.POWERUPBUFF_STICKY;
            case k_powerUpBuffWarp:
                return InventoryItemType.POWERUPBUFF_WARP;
            case k_powerUpBuffIcewand:
                return InventoryItemType.POWERUPBUFF_ICEWAND;
            case k_powerUpBuffBouncy:
                return InventoryItemType.POWERUPBUFF_BOUNCY;
            case k_powerUpCurrencyAimline:
                return InventoryItemType.AIMLINE_BUILDING_CURRENCY;
            case k_powerUpCurrencySticky:
                return InventoryItemType.STICKY_BUILDING_CURRENCY;
            case k_powerUpCurrencyWarp:
                return InventoryItemType.WARP_BUILDING_CURRENCY;
            case k_powerUpCurrencyIcewand:
                return InventoryItemType.ICEWAND_BUILDING_CURRENCY;
            case k_powerUpCurrencyBouncy:
                return InventoryItemType.BOUNCY_BUILDING_CURRENCY;
            default:
                return InventoryItemType.GRIND_CURRENCY;
        }
    }
    
    /// <summary>
    /// Extension method that inverts the string Convert for the 21 listed types, so
    /// Convert(Convert(t)) gives back t for each of them. Any other value, such as an XP currency
    /// type, maps to the grind currency name and therefore reads back as GRIND_CURRENCY.
    /// </summary>
    public static string Convert(this InventoryItemType in_type)
    {
        switch(in_type)
        {
            case InventoryItemType.GRIND_CURRENCY:
                return k_grindCurrency;
            case InventoryItemType.PREMIUM_CURRENCY:
                return k_premiumCurrency;
            case InventoryItemType.SOCIAL_CURRENCY:
                return k_socialCurrency;
            case InventoryItemType.ENERGY:
                return k_energy;
            case InventoryItemType.REVIVE_CURRENCY:
                return k_reviveCurrency;
            case InventoryItemType.KEYS:
                return k_keys;
            case InventoryItemType.POWERUP_AIMLINE:
                return k_powerUpAimline;
            case InventoryItemType.POWERUP_STICKY:
                return k_powerUpSticky;
            case InventoryItemType.POWERUP_WARP:
                return k_powerUpWarp;
            case InventoryItemType.POWERUP_ICEWAND:
                return k_powerUpIcewand;
            case InventoryItemType.POWERUP_BOUNCY:
                return k_powerUpBouncy;
            case InventoryItemType.POWERUPBUFF_AIMLINE:
                return k_powerUpBuffAimline;
            case InventoryItemType.POWERUPBUFF_STICKY:
                return k_powerUpBuffSticky;
            case InventoryItemType.POWERUPBUFF_WARP:
                return k_powerUpBuffWarp;
            case InventoryItemType.POWERUPBUFF_ICEWAND:
                return k_powerUpBuffIcewand;
            case InventoryItemType.POWERUPBUFF_BOUNCY:
                return k_powerUpBuffBouncy;
            case InventoryItemType.AIMLINE_BUILDING_CURRENCY:
                return k_powerUpCurrencyAimline;
            case InventoryItemType.STICKY_BUILDING_CURRENCY:
                return k_powerUpCurrencySticky;
            case InventoryItemType.WARP_BUILDING_CURRENCY:
                return k_powerUpCurrencyWarp;
            case InventoryItemType.ICEWAND_BUILDING_CURRENCY:
                return k_powerUpCurrencyIcewand;
            case InventoryItemType.BOUNCY_BUILDING_CURRENCY:
                return k_powerUpCurrencyBouncy;
            default:
                return k_grindCurrency;
        }
    }

    /// <summary>
    /// True only for the five base power-up types; buffs and building tokens return false.
    /// </summary>
    public static bool IsPowerUpType(InventoryItemType in_type)
    {
        switch(in_type)
        {
            case InventoryItemType.POWERUP_AIMLINE:
            case InventoryItemType.POWERUP_STICKY:
            case InventoryItemType.POWERUP_WARP:
            case InventoryItemType.POWERUP_ICEWAND:
            case InventoryItemType.POWERUP_BOUNCY:
                return true;
        }

        return false;
    }

    public static bool IsPowerUpBuffType(InventoryItemType in_type)
    {
        switch(in_type)
        {
            case InventoryItemType.POWERUPBUFF_AIMLINE:
            case InventoryItemType.POWERUPBUFF_STICKY:
            case InventoryItemType.POWERUPBUFF_WARP:
            case InventoryItemType.POWERUPBUFF_ICEWAND:
            case InventoryItemType.POWERUPBUFF_BOUNCY:
                return true;
        }

        return false;
    }

    /// <summary>
    /// True for ten types: the five power-ups and their five buffs.
    /// </summary>
    public static bool IsUnlockableInventoryItemType(InventoryItemType in_type)
    {
        if(IsPowerUpType(in_type) || IsPowerUpBuffType(in_type))
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Pairs each power-up with its buff. Anything else, including a buff or a token, gets
    /// POWERUPBUFF_AIMLINE, so the result alone does not show whether the input was a power-up.
    /// </summary>
    public static InventoryItemType GetBuffForPowerUp(InventoryItemType in_powerUpType)
    {
        switch(in_powerUpType)
        {
            case InventoryItemType.POWERUP_AIMLINE:
                return InventoryItemType.POWERUPBUFF_AIMLINE;
            case InventoryItemType.POWERUP_ICEWAND:
                return InventoryItemType.POWERUPBUFF_ICEWAND;
            case InventoryItemType.POWERUP_STICKY:
                return InventoryItemType.POWERUPBUFF_STICKY;
            case InventoryItemType.POWERUP_WARP:
                return InventoryItemType.POWERUPBUFF_WARP;
            case InventoryItemType.POWERUP_BOUNCY:
                return InventoryItemType.POWERUPBUFF_BOUNCY;
            default:
                return InventoryItemType.POWERUPBUFF_AIMLINE;
        }
    }

    /// <summary>
    /// The four building mappings rely on VillageBuilding.Type, the power-ups and the building
    /// currencies listing aimline, sticky, warp, icewand and bouncy in the same order. Types that
    /// belong to no building give VillageBuilding.Type.NONE.
    /// </summary>
    public static InventoryItemType GetPowerUpForBuilding(VillageBuilding.Type in_buildingType)
    {
        // Offset arithmetic with no range check: a building type whose integer value is 2 gives
        // POWERUP_AIMLINE + 2. Any other input also yields the item type value at that offset,
        // even if it is not a power-up.
        return InventoryItemType.POWERUP_AIMLINE + (int)in_buildingType;
    }

    public static InventoryItemType GetPowerUpTokenTypeForBuildingType(VillageBuilding.Type in_buildingType)
    {
        // Same offset scheme into the building currency block, so building value 0 gives
        // AIMLINE_BUILDING_CURRENCY.
        return InventoryItemType.AIMLINE_BUILDING_CURRENCY + (int)in_buildingType;
    }

    public static VillageBuilding.Type GetBuildingTypeForPowerUpType(InventoryItemType in_type)
    {
        // Subtracting two enum values gives their int difference, which is cast back to a building
        // type; POWERUP_AIMLINE + 3 gives building value 3. Non-power-up input is filtered out
        // first and gives NONE.
        return IsPowerUpType(in_type) ? (VillageBuilding.Type)(in_type - InventoryItemType.POWERUP_AIMLINE) : VillageBuilding.Type.NONE;
    }

    public static VillageBuilding.Type GetBuildingTypeForPowerUpTokenType(InventoryItemType in_type)
    {
        // Tests for a token with a range comparison rather than a switch. This relies on the five
        // building currency values being consecutive.
        bool isToken = in_type >= InventoryItemType.AIMLINE_BUILDING_CURRENCY && in_type <= InventoryItemType.BOUNCY_BUILDING_CURRENCY;
        return isToken ? (VillageBuilding.Type)(in_type - InventoryItemType.AIMLINE_BUILDING_CURRENCY) : VillageBuilding.Type.NONE;
    }

    /// <summary>
    /// Fixed count that InventoryStorage walks as the integers 0 to 24 when it merges records,
    /// absorbs deltas and adds starting amounts. An item type whose value is 25 or more is not
    /// visited by those loops, so this number has to stay in step with the enum.
    /// </summary>
    public static int GetNumberOfTypes()
    {
        return 25;
    }
    
    public static InventoryItemType GetRandomPowerup()
    {
        int powerupAimlineConstant = (int)(InventoryItemType.POWERUP_AIMLINE);

        int numPowerUpTypes = 4;

        // Range with int arguments excludes its upper bound, so randomValue is 0 to 100.
        int randomValue = UnityEngine.Random.Range(0, 101);

		// randomValue % 4 is 0 to 3, so the result is POWERUP_AIMLINE plus an offset of 0 to 3;
		// randomValue 58 gives offset 2. Across the 101 possible values, offset 0 occurs 26 times
		// and offsets 1 to 3 occur 25 times each.
		InventoryItemType item = (InventoryItemType)((randomValue % (numPowerUpTypes) + powerupAimlineConstant )); 

        return item;
    }
    
    /// <summary>
    /// Recognises the four bird XP currencies; every other type returns false.
    /// </summary>
    public static bool IsXpCurrencyType(InventoryItemType in_itemType)
    {
        switch(in_itemType)
        {
            case InventoryItemType.RED_XP_CURRENCY:
            case InventoryItemType.BOMB_XP_CURRENCY:
            case InventoryItemType.CHUCK_XP_CURRENCY:
            case InventoryItemType.TERENCE_XP_CURRENCY:
                return true;
        }

        return false;
    }

    public static BirdTypes.Birds GetBirdTypeForXpCurrency(InventoryItemType in_itemType)
    {
        // The guard means the inner switch only sees XP types, and each of them has a case; any
        // other input skips to the warning below.
        if(IsXpCurrencyType(in_itemType))
        {
            switch(in_itemType)
            {
                case InventoryItemType.RED_XP_CURRENCY:
                    return BirdTypes.Birds.RED;
                case InventoryItemType.BOMB_XP_CURRENCY:
                    return BirdTypes.Birds.BOMB;
                case InventoryItemType.CHUCK_XP_CURRENCY:
                    return BirdTypes.Birds.CHUCK;
                case InventoryItemType.TERENCE_XP_CURRENCY:
                    return BirdTypes.Birds.TERENCE;
            }
        }

        // Reached only for non-XP input. It logs a warning naming the type and returns NONE rather
        // than throwing.
        LogUtils.WarningLog(string.Format("InventoryItemType::GetBirdTypeForXpCurrency - {0} is not an xp currency type", in_itemType));
        return BirdTypes.Birds.NONE;
    }
};
