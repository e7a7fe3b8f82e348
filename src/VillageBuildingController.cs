/*
 * Holds a building's type and its child Animator, which Awake freezes at speed 0 until
 * PlayIdleAnimation starts it at normal speed.
 */
using UnityEngine;

public class VillageBuildingController : MonoBehaviour
{
    private VillageBuilding.Type m_buildingType;
    private Animator m_animator;

    private void Awake()
    {
        m_animator = GetComponentInChildren<Animator>();
        m_animator.speed = 0.0f;
    }

    public void Init(VillageBuilding.Type in_type)
    {
        m_buildingType = in_type;
    }

    public void PlayIdleAnimation()
    {
        m_animator.speed = 1.0f;
    }

    public VillageBuilding.Type BuildingType
    {
        get
        {
            return m_buildingType;
        }
    }
}
