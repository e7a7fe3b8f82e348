/*
 * Drives one building slot: it names the type the slot accepts, hosts spawned buildings under an
 * animated construction node, toggles the lock popup and plays the construction sequence. Start
 * snaps already-built slots to the end of the construction animation.
 * PlayConstructBuildingAnimation starts dust and the animator trigger, then after a fixed delay
 * stops the dust, starts the building's idle animation and calls back.
 */
using UnityEngine;
using System;
using DG.Tweening;

/*
 * This just points to this particular building
 */
public class VillageMarkerController : MonoBehaviour
{
    [Tooltip("Type of building that can go here")]
    public VillageBuilding.Type m_type;

    private Animator                m_animationController;
    private ParticleSystem          m_dustParticleSystem;
    private UILockedBuildingPopupController m_popUpController;
    private Transform               m_constructionNode;

    private const string k_constructedAnimationState = "Activate";
    private const string k_constructAnimationTrigger = "ToActivate";

    // Use this for initialization
    void Awake()
    {
        m_animationController   = GetComponentInChildren<Animator>();
        m_dustParticleSystem    = GetComponentInChildren<ParticleSystem>();
        m_popUpController       = GetComponentInChildren<UILockedBuildingPopupController>();
        // The construction node is the Animator's first child, so a spawned building moves with
        // the animated hierarchy.
        m_constructionNode      = m_animationController.transform.GetChild(0);
    }

    void Start()
    {
        VillageBuilding.State currentState = VillageBuildingSystem.GetInstance().GetBuildingState(m_type);

        if( currentState == VillageBuilding.State.BUILT )
        {
            EnterBuiltAnimationState();
        }
    }

    // Instantiate the actual building
    public GameObject InstantiateBuilding(GameObject in_prefab)
    {
        GameObject building = GameObject.Instantiate(in_prefab);
        building.name = in_prefab.name;

        building.transform.SetParent(m_constructionNode);
        building.transform.localPosition = Vector3.zero;
        building.transform.localRotation = Quaternion.identity;

        return building;
    }

    public void ShowLock()
    {
        if (m_popUpController != null)
        {
            m_popUpController.ShowPopup(true);
        }
    }

    public void HideLock()
    {
        if (m_popUpController != null)
        {
            m_popUpController.ShowPopup(false); 
        }
    }

    void EnterBuiltAnimationState()
    {
        // Normalised time 1.0 on layer 0 jumps straight to the end of the Activate state, showing
        // the finished pose without playing it.
        m_animationController.Play(k_constructedAnimationState, 0, 1.0f);
    }

    public void PlayConstructBuildingAnimation(Action in_onComplete)
    {
        m_dustParticleSystem.Play();

        m_animationController.SetTrigger(k_constructAnimationTrigger);

        StartCoroutine(
        CoroutineUtils.Schedule(37.0f/30.0f, () => {
            OnBuildingConstructed();
            in_onComplete();
        }));
    }
    
    void OnBuildingConstructed()
    {
        m_dustParticleSystem.Stop();

        // Start the building idle animation
        VillageBuildingController buildingController = GetComponentInChildren<VillageBuildingController>();
        buildingController.PlayIdleAnimation();
    }


}
