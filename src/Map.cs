/*
 * Drives the saga map scene. Awake and Start hook the map into transition, streaming and input
 * systems, choose the current island and start streaming its segments. Level markers are loaded
 * and unloaded per segment. Each frame, once no transition is loading, Update drains pending
 * first-play and level-complete progress events. It turns them into map ceremonies, analytics
 * events and the Pig Island unlock. Pointer callbacks turn a short tap on a level marker into a
 * selection, and OnDestroy withdraws download permission and removes the handlers.
 */
using Rcs;
using System;
using UnityEngine;

/// <summary>
/// Adding Map to a GameObject makes Unity add a LevelMarkersSystem component to it as well.
/// </summary>
[RequireComponent(typeof(LevelMarkersSystem))]
public class Map : MonoBehaviour
{
    /// <summary>
    /// Squared threshold, whose square root is 0.005, passed with the squared drag distance to
    /// MathUtils in OnPointerDragEvent to decide when a press has become a drag.
    /// </summary>
    private const float k_selectThresholdScreenFractionSqrd = 0.000025f;

    /// <summary>
    /// Set on pointer down from LevelMarkersSystem, cleared by a drag past the threshold, and read
    /// on pointer up to decide whether to raycast for a marker.
    /// </summary>
    private bool m_canSelectLevel = true;
    private Vector2 m_startSelectionPosition = Vector2.zero;

    /// <summary>
    /// Parallel to k_adjustProgressLevels: the event at index i is tracked when the level at index
    /// i is crossed, so both arrays must keep the same length and order.
    /// </summary>
    private readonly static AppTrack.Event[] k_adjustProgressEvents = new AppTrack.Event[] {
        AppTrack.Event.TutorialPassed,
        AppTrack.Event.PlayerProgress1,
        AppTrack.Event.PlayerProgress2,
        AppTrack.Event.PlayerProgress3,
        AppTrack.Event.PlayerProgress4,
        AppTrack.Event.PlayerProgress5
    };

    /// <summary>
    /// Progress numbers compared in OnLevelUnlocked against the previous and current unlocked
    /// progress.
    /// </summary>
    private readonly static int[] k_adjustProgressLevels = new int[] { 1, 10, 20, 30, 40, 50 };

    private UIMapHudController m_mapHudController;
    private LevelCardController m_levelCardController;

    /// <summary>
    /// Stays empty until Start reads the current island; OnLoaded, Update and the ceremony checks
    /// all use it.
    /// </summary>
    private string m_islandName = string.Empty;

    /// <summary>
    /// Set once any ceremony branch or the fallback has run, and never cleared, so the fallback's
    /// avatar progress and finished event happen at most once per Map instance.
    /// </summary>
    private bool m_hasCeremonyTriggered;

    /// <summary>
    /// Registered in Awake, which Unity runs before any Start, so these handlers are in place
    /// before Start begins streaming and segment callbacks can arrive; OnDestroy removes them.
    /// </summary>
    private void Awake()
    {
        AppSingleton<TransitionSystem>.GetInstance().OnLoaded += OnLoaded;
        SceneSingleton<MapStreamingSystem>.GetInstance().OnLoadedEarly += InitLevelMarkerObjects;
        SceneSingleton<MapStreamingSystem>.GetInstance().OnUnloaded += UnloadMarkerObjects;
    }

    // Use this for initialization
    void Start()
    {
        // All three pointer callbacks are registered under the k_selecting key and each checks HUD
        // interactability before acting.
        SceneSingleton<InputSystem>.GetInstance().Subscribe(
                    InputSubscribers.k_selecting,
                    OnPointerDownEvent,
                    OnPointerDragEvent,
                    OnPointerUpEvent);

        SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Subscribe(InputSubscribers.k_UIScene, OnBackButton);

        AppSingleton<VirtualGiftingSystem>.GetInstance().TryAwardFakeParticipantGifts();

        m_levelCardController = FindObjectOfType<LevelCardController>();

        m_mapHudController = FindObjectOfType<UIMapHudController>();

        m_islandName = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();

        // Init receives the island before StartStreaming is called, so when streaming calls
        // InitLevelMarkerObjects for a segment the markers system already knows which island it
        // belongs to.
        SceneSingleton<LevelMarkersSystem>.GetInstance().Init(m_islandName);

        SceneSingleton<MapStreamingSystem>.GetInstance().StartStreaming(m_islandName);

        //Make sure we allow downloads on the Map
        MultiPartDownloadSystem multiPart = AppSingleton<MultiPartDownloadSystem>.GetInstance();
        // The instance is fetched again after the null check; downloads are allowed only while the
        // map exists, and OnDestroy sets the permission back to false.
        if (multiPart != null)
        {
            AppSingleton<MultiPartDownloadSystem>.GetInstance().SetDownloadPermission(true);
        }

        AppSingleton<WoFDataSystem>.GetInstance().ClearCurrentOutcome();

        // Double check we have a new challenge.
        if (!AppSingleton<SocialChallengeSystem>.GetInstance().IsChallengeActive() && AppSingleton<PlayerInventory>.GetInstance().CanAfford(1, InventoryItemType.SOCIAL_CURRENCY))
        {
            // A new challenge is created only when none is active and the player can afford one
            // unit of social currency.
            AppSingleton<SocialChallengeSystem>.GetInstance().CreateNewChallenge();
        }

        AppSingleton<SocialChallengeSystem>.GetInstance().SetLocalParticipantNotInChallenge();

        AppSingleton<ContentTriggeringSystem>.GetInstance().UpdateSagaMapLevelBundlesStatus();
        // The swap button starts hidden; TryUnlockPigIsland on the next line shows it again when
        // its condition holds.
        SceneSingleton<UIMapHudController>.GetInstance().ShowIslandSwapButton(false);

        SceneSingleton<UIPowerupSelectionController>.GetInstance().Init(UIPowerupSelectionController.Mode.MAP);

        TryUnlockPigIsland();
    }

    /// <summary>
    /// Unlocks Pig Island and shows the swap button when the highest unlocked Bird Island level
    /// index plus one reaches the economy unlock level, or when Pig Island already has an unlocked
    /// level at index 0 or more. For example, with an unlock level of 10, a Bird index of 9 passes
    /// because 9 + 1 &gt;= 10. The unlock and the new-content flag happen only when the island is
    /// not yet unlocked, but the button is shown every time the condition holds.
    /// </summary>
    private void TryUnlockPigIsland()
    {
        Maybe<LevelsListSystem.LevelInfo> highestUnlockedBirdLevel = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo("BirdIsland");
        Maybe<LevelsListSystem.LevelInfo> highestUnlockedPigLevel = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo("PigIsland");
        if (highestUnlockedBirdLevel.GetValue().LevelIndex + 1 >= GeneralEconomyMetadata.GetIslandSwapButtonUnlockLevel() ||
            (highestUnlockedPigLevel.HasValue() && highestUnlockedPigLevel.GetValue().LevelIndex >= 0))
        {
            if (!AppSingleton<LevelProgressSystem>.GetInstance().IsIslandUnlocked("PigIsland"))
            {
                AppSingleton<LevelProgressSystem>.GetInstance().UnlockIsland("PigIsland");
                AppSingleton<MiscellaneousStorage>.GetInstance().SetNewPlayableIslandContent(true);
            }
            SceneSingleton<UIMapHudController>.GetInstance().ShowIslandSwapButton(true);
        }
    }

    /// <summary>
    /// Runs when the transition system finishes loading: starts the ambience loops, tells the
    /// ceremony and nemesis controllers which island's markers are present, and fires a start event
    /// named after the highest unlocked level when there is one.
    /// </summary>
    private void OnLoaded()
    {
        AppSingleton<AudioSystem>.GetInstance().Play("AmbienceGeneral");
        AppSingleton<AudioSystem>.GetInstance().Play("AmbienceLightWaves");
        SceneSingleton<MapCeremonyController>.GetInstance().OnLevelMarkersLoaded(m_islandName);
        SceneSingleton<PigNemesisController>.GetInstance().OnLevelMarkersLoaded(m_islandName);

        Maybe<LevelsListSystem.LevelInfo> highestUnlockedLevel = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(m_islandName);
        if (highestUnlockedLevel.HasValue())
        {
            AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MapStartedWithHighestLevel_" + highestUnlockedLevel.GetValue().ToIslandNameLevelIndexString());
        }

        // Manually trigger a plugin payload check in case a saga plugin finished downloading but its modal could not be shown
        // because a saga map wasn't the scene at the time.
        AppSingleton<PluginHandler>.GetInstance().TryShowPendingPayloadUnlocks();
    }

    /// <summary>
    /// Streaming names the segment; marker objects for that segment are created through
    /// LevelMarkersSystem.
    /// </summary>
    private void InitLevelMarkerObjects(string in_segmentName)
    {
        SceneSingleton<LevelMarkersSystem>.GetInstance().Load(in_segmentName);
    }

    /// <summary>
    /// Mirror of InitLevelMarkerObjects for segments that streaming has unloaded.
    /// </summary>
    private void UnloadMarkerObjects(string in_segmentName)
    {
        SceneSingleton<LevelMarkersSystem>.GetInstance().Unload(in_segmentName);
    }

    /// <summary>
    /// Auto-consume is updated every frame, but progress events are consumed only while no
    /// transition is loading, so ceremonies do not start under a loading screen.
    /// </summary>
    void Update()
    {
        AppSingleton<PlayerInventory>.GetInstance().UpdateAutoConsume();

        if (!AppSingleton<TransitionSystem>.GetInstance().IsLoading())
        {
            AppSingleton<LevelProgressSystem>.GetInstance().ConsumeFirstPlayEvent(() =>
            {
                // A first play is handled as unlocking from progress 0 to 1. No adjust event fires
                // for it, because level 1 is not below 1 in the range check.
                OnLevelUnlocked(m_islandName, 0, 1);
                PlayerPrefs.SetInt("ZapparShowInitialButton", 0);
                PlayerPrefs.Save();
            });

            AppSingleton<LevelProgressSystem>.GetInstance().ConsumeLevelCompleteEvent((LevelsListSystem.LevelInfo completedLevelInfo,
                                                                                        LevelProgressSystem.LevelResult result,
                                                                                        int prevUnlockedLevel,
                                                                                        int currUnlockedLevel) =>
            {
                SceneSingleton<LevelMarkerAvatarSystem>.GetInstance().ProgressAvatars(result);
                PlayerPrefs.SetInt("ZapparShowInitialButton", 0);
                PlayerPrefs.Save();

                // Only a completed saga map level on the island currently shown gets a ceremony;
                // any other completion just fires the finished event and tries mini events.
                if (completedLevelInfo.LevelType == LevelsListSystem.LevelType.SAGA_MAP_LEVEL && completedLevelInfo.IslandName == m_islandName)
                {
                    // For example, going from 5 to 6 unlocks a level and plays the
                    // complete-and-unlocked ceremony, while a replay that leaves both at 6 plays
                    // only ShowComplete.
                    bool didPlayerUnlockLevels = currUnlockedLevel > prevUnlockedLevel;
                    Maybe<LevelMarkerData> completedLevelMarkerData = SceneSingleton<LevelMarkersSystem>.GetInstance().GetLevelMarker(completedLevelInfo.LevelName);

                    m_hasCeremonyTriggered = true;
                    if (didPlayerUnlockLevels)
                    {
                        // The level at the new progress number supplies the marker the unlock
                        // ceremony moves to.
                        LevelsListSystem.LevelInfo unlockedLevelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForProgressNumber(completedLevelInfo.IslandName, currUnlockedLevel);
                        Maybe<LevelMarkerData> unlockedLevelMarkerData = SceneSingleton<LevelMarkersSystem>.GetInstance().GetLevelMarker(unlockedLevelInfo.LevelName);
                        // Buttons are re-enabled only in the ceremony's completion callback, after
                        // OnLevelUnlocked has run.
                        m_mapHudController.EnableButtons(false); // done here instead of listening for event so it doesn't get enabled before the ceremony starts. its possible a save happened in progress

                        SceneSingleton<MapCeremonyController>.GetInstance().ShowCompleteAndUnlocked(completedLevelInfo,
                                                                                                    result,
                                                                                                    completedLevelMarkerData,
                                                                                                    unlockedLevelMarkerData,
                                                                                                    () =>
                                                                                                    {
                                                                                                        OnLevelUnlocked(completedLevelInfo.IslandName, prevUnlockedLevel, currUnlockedLevel);
                                                                                                        m_mapHudController.EnableButtons(true);
                                                                                                        SceneSingleton<UIMediaCenterController>.GetInstance().TryDisplayNewMiniEvents();
                                                                                                    });

                        // Called right away rather than in the ceremony callback, so the island
                        // unlock and swap button can appear while the ceremony is still playing.
                        TryUnlockPigIsland();
                    }
                    else
                    {
                        SceneSingleton<MapCeremonyController>.GetInstance().ShowComplete(completedLevelInfo, result, completedLevelMarkerData, () =>
                        {
                            SceneSingleton<UIMediaCenterController>.GetInstance().TryDisplayNewMiniEvents();
                        });
                    }
                }
                else
                {
                    AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MapCeremonyFinishedOrDidNotHappen");
                    m_hasCeremonyTriggered = true;
                    SceneSingleton<UIMediaCenterController>.GetInstance().TryDisplayNewMiniEvents();
                }

            }, () =>
            {
                // This can happen if the player progressed in store from somewhere else than saga so we make sure avatar counters get incremented still.
                if (!m_hasCeremonyTriggered)
                {
                    // No level result exists on this path, so avatars progress with
                    // LevelResult.NONE; setting the flag keeps later frames from repeating this.
                    SceneSingleton<LevelMarkerAvatarSystem>.GetInstance().ProgressAvatars(LevelProgressSystem.LevelResult.NONE);
                    AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MapCeremonyFinishedOrDidNotHappen");
                    m_hasCeremonyTriggered = true;
                    SceneSingleton<UIMediaCenterController>.GetInstance().TryDisplayNewMiniEvents();
                }
            });
        }
    }

    /// <summary>
    /// Starts notifications for the new progress number, fires an unlock event named after that
    /// level, and tracks each adjust milestone crossed by this unlock.
    /// </summary>
    private void OnLevelUnlocked(string in_islandName, int in_prevUnlockedLevel, int in_currUnlockedLevel)
    {
        AppSingleton<NotificationSystem>.GetInstance().TryStartNotifications(in_currUnlockedLevel);

        LevelsListSystem.LevelInfo lastUnlockedLevelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForProgressNumber(in_islandName, in_currUnlockedLevel);
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("LevelUnlocked_" + lastUnlockedLevelInfo.ToIslandNameLevelIndexString());

        //For every exact level player unlocked, trigger analytics event.
        for (int i = 0; i < k_adjustProgressLevels.Length; ++i)
        {
            // A milestone counts when prev <= milestone < curr. For example, prev 9 and curr 11
            // tracks PlayerProgress1 for level 10, and prev 1 and curr 2 tracks TutorialPassed.
            if (k_adjustProgressLevels[i] >= in_prevUnlockedLevel && k_adjustProgressLevels[i] < in_currUnlockedLevel)
            {
                AppSingleton<AnalyticsEventSystem>.GetInstance().TrackAdjustEvent(k_adjustProgressEvents[i]);
            }
        }
    }

    /// <summary>
    /// Each system is null-checked before its handlers are removed, so teardown continues when a
    /// system is already gone.
    /// </summary>
    void OnDestroy()
    {
        MultiPartDownloadSystem multiPart = AppSingleton<MultiPartDownloadSystem>.GetInstance();
        if (multiPart != null)
        {
            AppSingleton<MultiPartDownloadSystem>.GetInstance().SetDownloadPermission(false);
        }

        if (SceneSingleton<MapStreamingSystem>.GetInstance() != null)
        {
            SceneSingleton<MapStreamingSystem>.GetInstance().OnLoadedEarly -= InitLevelMarkerObjects;
            SceneSingleton<MapStreamingSystem>.GetInstance().OnUnloaded -= UnloadMarkerObjects;
        }

        if (SceneSingleton<InputSystem>.GetInstance() != null)
        {
            SceneSingleton<InputSystem>.GetInstance().Unsubscribe(InputSubscribers.k_selecting);
            SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe(InputSubscribers.k_selecting);
        }

        if (AppSingleton<TransitionSystem>.GetInstance() != null)
        {
            AppSingleton<TransitionSystem>.GetInstance().OnLoaded -= OnLoaded;
        }
    }

    /// <summary>
    /// Shows a quit confirmation unless a box with the same localised text is already open, which
    /// keeps repeated back presses from stacking boxes. News blocking is turned on while the box is
    /// open; the yes action quits and the other action lifts the block.
    /// </summary>
    private void OnBackButton()
    {
        string quitLocalised = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("QUIT_MESSAGE");
        if (!AppSingleton<MessageBoxSystem>.GetInstance().IsBoxActive(quitLocalised))
        {
            AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(true);
            AppSingleton<MessageBoxSystem>.GetInstance().RequestImmediateTwoButtonsMessageBox(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("QUIT_MESSAGE"),
                AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_YES"),
                () =>
                {
                    // Quit the app!
                    UnityEngine.Application.Quit();
                },
                () =>
                {
                    AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
                }, true);
        }
    }

    /// <summary>
    /// Records where the press began and whether selection is currently allowed. Nothing is
    /// recorded while the HUD is not raycast-interactable.
    /// </summary>
    void OnPointerDownEvent(Vector2 in_position)
    {
        if (!SceneSingleton<UIMapHudController>.GetInstance().CheckInteractability(UIMapHudController.Interactability.RaycastInteractable))
        {
            return;
        }

        m_startSelectionPosition = in_position;
        m_canSelectLevel = SceneSingleton<LevelMarkersSystem>.GetInstance().IsLevelSelectionEnabled();
    }

    void OnPointerDragEvent(Vector2 in_position)
    {
        if (!SceneSingleton<UIMapHudController>.GetInstance().CheckInteractability(UIMapHudController.Interactability.RaycastInteractable))
        {
            return;
        }

        // Squared lengths are compared so no square root is needed; once the limit is passed,
        // selection stays off until the next pointer down.
        if (MathUtils.DoesScreenDistanceExceedThresholdFractionSqrd(Vector2.SqrMagnitude(in_position - m_startSelectionPosition),
                                                                    k_selectThresholdScreenFractionSqrd))
        {
            m_canSelectLevel = false;
        }
    }

    void OnPointerUpEvent(Vector2 in_position)
    {
        if (!SceneSingleton<UIMapHudController>.GetInstance().CheckInteractability(UIMapHudController.Interactability.RaycastInteractable))
        {
            return;
        }

        // The ray is limited to 100 units and to the SELECTABLE layer; hits without the
        // LevelMarker tag are ignored.
        if (m_canSelectLevel)
        {
            //Handle pointer tap on terrain first...
            Ray ray = Camera.main.ScreenPointToRay(in_position);
            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(ray, out hit, 100.0f, LayerUtils.LayerToMask(LayerConstant.SELECTABLE)))
            {
                GameObject hitObject = hit.collider.gameObject;
                if (hitObject.tag.Equals("LevelMarker"))
                {
                    HandleLevelMarkerSelection(hitObject);
                }
            }
        }
    }

    /// <summary>
    /// Reacts to a tapped marker by its state: MISSING shows a one-button notice unless the same
    /// notice is already open, UNLOCKED fires selection events and sounds and opens the level card,
    /// and any other state only plays the MenuOff sound.
    /// </summary>
    private void HandleLevelMarkerSelection(GameObject in_hitObject)
    {
        LevelMarkerData levelMarkerData = in_hitObject.GetComponent<LevelMarkerData>();
        switch (levelMarkerData.CurrentState)
        {
            case LevelMarkerData.State.MISSING:

                string localisedMore_Levels_Soon = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("MORE_LEVELS_SOON");
                if (!AppSingleton<MessageBoxSystem>.GetInstance().IsBoxActive(localisedMore_Levels_Soon))
                {
                    AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("MORE_LEVELS_SOON"), 
                        AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OK"), null, true);
                }
                break;
            case LevelMarkerData.State.UNLOCKED:

                LevelsListSystem.LevelInfo selectedLevelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(levelMarkerData.LevelName);
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("SagaMap_LevelSelected_" + selectedLevelInfo.ToIslandNameLevelIndexString());
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("SagaMap_LevelSelected");
                AppSingleton<AudioSystem>.GetInstance().Play("Select");
                AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
                // The level card controller located in Start is pushed at high priority with the
                // selected level's info.
                SceneSingleton<PopupManager>.GetInstance().Push(m_levelCardController, PopupManager.Priority.HIGH, selectedLevelInfo);
                break;
            default:

                AppSingleton<AudioSystem>.GetInstance().Play("MenuOff");

                break;
        }
    }
}
