/*
 * Builds one mystery box per child of this object in Awake, taking the box prefab from an asset
 * bundle name chosen by the current level's type, and fills closed boxes with prizes. InitPrizes
 * either puts one unseen power-up that unlocks at this level into every closed box or draws prizes
 * from the level's generator. It returns the least desirable prize placed, and FindBestPrize does
 * the same scan over boxes already filled. Intro and banish animations are started by animator
 * triggers, and a state field makes repeating the current one do nothing.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class MysteryBoxGridController : MonoBehaviour
{
    //========================================================================
	// INNER CLASSES
	//========================================================================

    private enum State
    {
        /// <summary>
        /// This is the default value of m_state, so the first PlayIntro or PlayBanish call always
        /// runs.
        /// </summary>
        NONE,
        INTRO,
        BANISH
    }

    //========================================================================
	// CONSTANTS
	//========================================================================

    private const string k_positionMarkerName      = "MysteryBox_PositionMarker_{0}";
    private const string k_introTrigger            = "TriggerIntro";
    private const string k_exitTrigger             = "TriggerExit";
    private const string k_boxPrefabFormatName     = "MysteryBox/MysteryBox_{0}";

    /// <summary>
    /// Seconds waited after setting an animator trigger before the optional completion callback
    /// runs.
    /// </summary>
    private const float k_animationDuration        = 1.8f;

    //========================================================================
	// VARIABLES
	//========================================================================

    private Animator m_gridAnimator;
    /// <summary>
    /// Indexed alike with m_boxes: box i sits under marker i, and both arrays have the child count
    /// taken in Awake.
    /// </summary>
    private Transform[] m_markerPositions;
    private MysteryBoxController[] m_boxes;

    private State m_state;
    
    //========================================================================
	// UNITY
	//========================================================================

    private void Awake()
    {
        m_gridAnimator = GetComponent<Animator>();
        // Boxes are created in Awake, so m_boxes exists before any Start method calls
        // AddPrizeDelegate or InitPrizes.
        StoreMarkerPositions();
    }

    private void Start()
    {
    }

    //========================================================================
	// FUNCTIONS
	//========================================================================

    public void AddPrizeDelegate(MysteryBoxController.OnInventoryItemAwardedDelegate in_inventoryItemAwarded)
    {
        // The handler is added once per call, so calling this twice makes each box invoke it twice
        // per award.
        for(int i = 0; i < m_boxes.Length; ++i)
        {
            m_boxes[i].OnInventoryItemAwarded += in_inventoryItemAwarded;    
        }
    }

    private void StoreMarkerPositions()
    {
        // Sized before any box is added, and boxes are parented under markers rather than here, so
        // childCount stays the same through the loop.
        m_boxes = new MysteryBoxController[transform.childCount];
        m_markerPositions = new Transform[transform.childCount];
        Maybe<LevelsListSystem.LevelInfo> levelInfoMaybe = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoFromLevelName(SceneLoadSystem.GetCurrentSceneName());
        // A level not found by scene name falls back to the social challenge system's current
        // level.
        LevelsListSystem.LevelInfo levelInfo = levelInfoMaybe.GetValueOrDefault();
        if(levelInfo == null)
        {
            levelInfo = AppSingleton<SocialChallengeSystem>.GetInstance().GetCurrentLevelInfo();
        }
         
        string assetBundleName = string.Empty;
        // Any other level type leaves the name empty. For a test level the prefab path becomes
        // "MysteryBox/MysteryBox_BirdIsland".
        switch(levelInfo.LevelType)
        {
            case LevelsListSystem.LevelType.TEST_LEVEL:
                assetBundleName = "BirdIsland";
                break;
            case LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL:
                assetBundleName = "SocialChallengeLevels";
                break;
            case LevelsListSystem.LevelType.SAGA_MAP_LEVEL:
                assetBundleName = levelInfo.IslandName;
                break;
            default:
                break;
        }

        GameObject boxPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(string.Format(k_boxPrefabFormatName, assetBundleName));

        for(int i = 0; i < transform.childCount; ++i)
        {
            // Markers are numbered from 1, so child index 0 looks up MysteryBox_PositionMarker_1,
            // and every child index needs a matching marker.
            string positionName = string.Format(k_positionMarkerName, (i + 1).ToString());
            m_markerPositions[i] = transform.FindChild(positionName);
            var newBox = GameObject.Instantiate(boxPrefab).transform;

            // A zeroed local transform puts each box exactly on its marker at the prefab's own
            // size.
            newBox.SetParent(m_markerPositions[i].transform);
            newBox.localPosition    = Vector3.zero;
            newBox.localRotation    = Quaternion.identity;
            newBox.localScale       = Vector3.one;

            m_boxes[i] = newBox.gameObject.GetComponent<MysteryBoxController>();
        }

    }

    private bool IsNewItem(LevelsListSystem.LevelInfo in_levelInfo,
                           ref MysteryBoxEconomyMetadata.Generator inout_generator, 
                           out InventoryItemType out_itemType)
    {

        // Takes the first power-up or buff in the prize set whose unlock progress on this island
        // equals the level's progress number and which the player hasn't seen. The unlock table
        // must hold the island's name, since the dictionary indexer throws otherwise.
        Maybe<InventoryItemType[]> prizeSet = inout_generator.GetPrizeSet();
        if(prizeSet.HasValue())
        {
            int prizeSetCount = prizeSet.GetValue().Length;
            // should never be used
            int unlockProgressNumber = 0;
            InventoryItemType itemType = InventoryItemType.POWERUPBUFF_AIMLINE;
            for(int i = 0; i < prizeSetCount; ++i)
            {
                itemType    = prizeSet.GetValue()[i];
                if(InventoryItemTypeUtils.IsPowerUpType(itemType) || InventoryItemTypeUtils.IsPowerUpBuffType(itemType))
                {
                    Dictionary<string,int> unlockInfo = UnlockEconomyMetadata.GetUnlockInfo(itemType);
                    unlockProgressNumber    = unlockInfo[in_levelInfo.IslandName];
                    if(in_levelInfo.ProgressNumber == unlockProgressNumber && !AppSingleton<PlayerInventory>.GetInstance().HasSeenReward(itemType))
                    {
                        out_itemType        = itemType;
                        return true;
                    }
                }
            }
        }
        // With no match this out value is a placeholder, and InitPrizes ignores it because false
        // is returned.
        out_itemType = InventoryItemType.POWERUP_AIMLINE;
        return false;

    }

    public InventoryItemType InitPrizes(LevelsListSystem.LevelInfo in_levelInfo)
    {

        MysteryBoxEconomyMetadata.Generator generator           = MysteryBoxEconomyMetadata.CreateGeneratorForLevel(in_levelInfo);
        InventoryItemType newItemType                           = InventoryItemType.POWERUP_AIMLINE;

        bool isNewItem                                          = IsNewItem(in_levelInfo, ref generator, out newItemType);

        // KEYS is returned when every box is already open, since the loop then records nothing.
        InventoryItemType worstPrizeSeen                        = InventoryItemType.KEYS;
                           
        int worstDesirability                                   = System.Int32.MaxValue;

        for(int i = 0; i < GetBoxesCount(); ++i)
        {
            // don't poke the opened boxes
            if(!m_boxes[i].IsOpen())
            {
                // A new item goes into every closed box with amount 1 and desirability 0, so every
                // closed box holds the same item.
                if(isNewItem)
                {
                    m_boxes[i].SetPrize(newItemType, 1, 0);
                    worstPrizeSeen  = newItemType;
                }
                else
                {
                    InventoryEconomyMetadata.Resource resource = generator.GenerateNextPrize();
                    m_boxes[i].SetPrize(resource.Type, resource.Amount, resource.Desirability);

                    // Strict less-than keeps the first of equal lowest values: desirabilities 5,
                    // 2, 2 return the type of the second box.
                    if(resource.Desirability < worstDesirability)
                    {
                        worstPrizeSeen = resource.Type;
                        worstDesirability = resource.Desirability;
                    }
                }
            }
        }
        return worstPrizeSeen;
    }

    public InventoryItemType FindBestPrize()
    {
        // Same lowest-desirability scan as InitPrizes, but over prizes already set and skipping
        // opened boxes, so it can run again after some boxes are opened.
        InventoryItemType worstPrizeSeen                = InventoryItemType.KEYS;
                           
        int worstDesirability                           = System.Int32.MaxValue;

        for(int i = 0; i < GetBoxesCount(); ++i)
        {
            // don't poke the opened boxes
            if(!m_boxes[i].IsOpen())
            {
                if(m_boxes[i].GetDesirability() < worstDesirability)
                {
                    worstPrizeSeen          = m_boxes[i].GetItemType();
                    worstDesirability       = m_boxes[i].GetDesirability();
                }
            }
        }
        return worstPrizeSeen;
    }
    
    public void ActivateAllBoxes()
    {
    }

    public void DeactivateAllBoxes()
    {
        // Pauses bouncing on every box, active or not, whereas BeginBouncing only starts boxes
        // whose object is active.
        for(int i = 0; i < GetBoxesCount(); ++i)
        {
            m_boxes[i].PauseBounce();
        }
    }

    public void BeginBouncing()
    {
        for(int i = 0; i < GetBoxesCount(); ++i)
        {
            if(m_boxes[i].gameObject.activeSelf)
            {
                m_boxes[i].PlayBounce();
            }
        }
    }

    public void ResetBoxes()
    {
        for(int i = 0; i < GetBoxesCount(); ++i)
        {  
            m_boxes[i].Reset();
        }
    }

    public void ResetBoxesAndIntro(System.Action in_onComplete)
    {
        ResetBoxes();

        // Setting BANISH first keeps PlayIntro's guard from skipping the intro when the grid is
        // already in INTRO.
        m_state         = State.BANISH;
        PlayIntro(null);

        // A second reset runs 0.8 seconds later, shorter than k_animationDuration, and only then
        // is the caller's callback invoked.
        StartCoroutine(CoroutineUtils.ScheduleUnscaled(this, 0.8f, () =>
        {
            ResetBoxes();
            if(in_onComplete != null)
            {
                in_onComplete();
            }
        }));
    }

    public void PlayIntro(System.Action in_onComplete = null)
    {
        // Repeated calls do nothing, so the trigger, callback and sound fire once until the state
        // changes.
        if(m_state == State.INTRO)
        {
            return;
        }

        m_state = State.INTRO;

        m_gridAnimator.SetTrigger(k_introTrigger);

        if(in_onComplete != null)
        {
            // The callback waits a fixed k_animationDuration after the trigger is set, not for the
            // animation's end.
            StartCoroutine(CoroutineUtils.Schedule(k_animationDuration, in_onComplete));
        }

        AppSingleton<AudioSystem>.GetInstance().Play("MB_Onscreen");
    }

    public void PlayBanish(System.Action in_onComplete = null)
    {
        if(m_state == State.BANISH)
        {
            return;
        }
        
        m_state = State.BANISH;

        m_gridAnimator.SetTrigger(k_exitTrigger);

        if(in_onComplete != null)
        {
            StartCoroutine(CoroutineUtils.Schedule(k_animationDuration, in_onComplete));
        }
    }

    public int GetBoxesCount()
    {
        // Returns 0 before Awake has built the boxes, so loops bounded by this count do nothing
        // until then.
        return (m_boxes == null) ? 0 : m_boxes.Length;
    }
}
