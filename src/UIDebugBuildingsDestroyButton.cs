/*
 * Stores the VillageBuilding.Type that a debug destroy button stands for. UIDebugBuildingsScreen
 * sets it for each row, and it stays NONE otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UIDebugBuildingsDestroyButton : MonoBehaviour
{
    private VillageBuilding.Type m_buildingType = VillageBuilding.Type.NONE;

    public VillageBuilding.Type BuildingType
    {
        get { return m_buildingType; }
        set { m_buildingType = value; }
    }

    public void OnButtonClicked()
    {
    }
}
