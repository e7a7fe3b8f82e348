/*
 * Maps building types to their localised display names and to the scene node names where their
 * signs are placed.
 */
using UnityEngine;

public static class VillageUtils
{
    private const string k_aimlineSignNode = "aim_info";
    private const string k_stickySignNode = "sticky_info";
    private const string k_warpSignNode = "ghost_info";
    private const string k_iceWandSignNode = "freeze_info";
    private const string k_bouncySignNode = "bounce_info";

    public static string GetBuildingNameFromType(VillageBuilding.Type in_buildingType)
    {
        switch (in_buildingType)
        {
            // Each type has its own localisation key; a type without a case gets an error text
            // naming the type instead of an exception.
            case VillageBuilding.Type.AIMLINE:      return AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("AIMLINE_BUILDING_TEXT");
            case VillageBuilding.Type.BOUNCY:       return AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BOUNCY_BUILDING_TEXT");
            case VillageBuilding.Type.ICEWAND:      return AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("ICE_BUILDING_TEXT");
            case VillageBuilding.Type.STICKY:       return AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("STICKY_BUILDING_TEXT");
            case VillageBuilding.Type.WARP:         return AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("WARP_BUILDING_TEXT");
            default:
                string errorStr = "ERROR - no name found for type: " + in_buildingType.ToString();
                return errorStr;
        }
    }

    public static string GetSignNodeForBuildingType(VillageBuilding.Type in_buildingType)
    {
        switch (in_buildingType)
        {
            case VillageBuilding.Type.AIMLINE:      return k_aimlineSignNode;
            case VillageBuilding.Type.STICKY:       return k_stickySignNode;
            case VillageBuilding.Type.WARP:         return k_warpSignNode;
            case VillageBuilding.Type.ICEWAND:      return k_iceWandSignNode;
            case VillageBuilding.Type.BOUNCY:       return k_bouncySignNode;
        }

        // Types without a case fall back to the aimline sign node, so InitializeBuildingSlots
        // would place their sign there too.
        return k_aimlineSignNode;
    }
}
