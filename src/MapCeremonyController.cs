/*
 * Runs the map sequence that follows a finished level and plays reward fly-in animations on the
 * HUD. Show stores the level info, the current and next level markers, and the completion
 * callback, then disables level selection and scrolling. It then steps through the State enum one
 * value at a time. Each step calls GoToNextState, either directly or from a tween, coroutine,
 * popup or other controller's callback, until TOTAL restores input and invokes the callback.
 * Update plays idle and attract clips on the shared level indicator while no ceremony runs, and
 * keeps UI particle trails on their flying icons. AwardItemsFromUIElement is a separate path: it
 * adds rewards to storage, flies capped icon counts to HUD bars, and hands power-ups and grind to
 * their own controllers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using AnimationDurationUtils = AnimationDuration.Beagle.AnimationDurationUtils;

/*
 * Handles all the events that occur after the user clicks the 'Claim' button on the
 * level complete results screen.
 *
 */
[RequireComponent(typeof(Canvas))]
public class MapCeremonyController : SceneSingleton<MapCeremonyController>
{
    /// <summary>
    /// OnAwake instantiates this prefab once per dust slot and keeps only the ParticleSystem found
    /// in its children.
    /// </summary>
    [TooltipAttribute("Particle used to mask bird jumping from level to level")]
    public GameObject m_dustParticlePrefab;

    /// <summary>
    /// Entries are cumulative upper bounds, checked in order with a strict less-than against a roll
    /// of 1 to 99. With {20, 100}, rolls 1–19 play MapAttractAttention01 and rolls 20–99 play
    /// MapAttractAttention02. A roll that passes no entry plays nothing and returns a duration of
    /// 0.
    /// </summary>
    [Range(0, 100), TooltipAttribute("Percentage thresholds for which attract anim should play. E.g. if 40, the first anim will play 40% of the time and the second will play 60% of the time")]
    public int[] m_attractAnimThresholds = new int[] { 20, 100 };
    /// <summary>
    /// Entries are cumulative, checked in order with less-or-equal against a roll of 1 to 99. With
    /// {40, 80, 100}, rolls 1–40 play MapIdle01, 41–80 play MapIdle02 and 81–99 play MapIdle03. The
    /// entry count sets how many numbered idle clips can be chosen.
    /// </summary>
    [TooltipAttribute("Percentage thresholds for which idle anim should play. If the values are 40, 80, 100 then the first anim will play 40% of the time, the second anim will play 40% of the time and the third will play 20% of the time")]
    // Ensure that you always have three numbers here.
    public int[] m_idleAnimThresholds = new int[] { 40, 80, 100 };

    /// <summary>
    /// GoToNextState adds one to the current value, so the declaration order here is the order the
    /// steps run, not the order of the cases in GoToState. Inserting or moving a member changes the
    /// ceremony sequence, and TOTAL has to stay last because it ends the ceremony.
    /// </summary>
    private enum State
    {
        /// <summary>
        /// NONE is the value before any ceremony and the value Show resets to. Update plays
        /// indicator clips only in NONE and TOTAL.
        /// </summary>
        NONE,
        INTIAL_DELAY,
        AWARD_RANK,
        SHOW_BIRD_UNLOCKED,
        SHOW_MAP_PIECE,
        UNLOCK_NEXT_LEVEL,
        SHOW_UNLOCKED_ITEM,
        HIGHLIGHTING_CHECK,
        SHOW_RATE_APP_POPUP,
        SHOW_AD,
        SHOW_LEVEL_CARD,
        /// <summary>
        /// Reaching this value re-enables input, fires the finish events and invokes the stored
        /// completion callback.
        /// </summary>
        TOTAL
    }

    /// <summary>
    /// Argument for ExecuteCommand; TryAwardZappar is the only flag it reads.
    /// </summary>
    public class Command
    {
        public bool TryAwardZappar;
    }

    // generic anims
    private const string k_socialButtonPath = "SocialButtonPanel";
    /// <summary>
    /// OnAwake looks these up as direct children of the map canvas by name, so a renamed HUD object
    /// fails at startup.
    /// </summary>
    private const string k_premiumBarPath = "PremiumHUDBar";
    private const string k_energyBarPath = "EnergyHUDBar";
    private const string k_zapparButtonPath = "ZapparButton";
    private const string k_timedRewardButtonPath = "TimedChestPanel";
    /// <summary>
    /// At the end of AwardItemsFromUIElement, every object found under this name is destroyed.
    /// </summary>
    private const string k_animDummyTargetName = "UIPowerupTargetDummy";

    /// <summary>
    /// Loaded through AssetBundleLoaderSystem and instantiated for each zip: one icon and one
    /// particle trail.
    /// </summary>
    private const string k_individualResourcePrefab = "Map/LevelCompleteResource";
    private const string k_particleTrailPrefab = "Map/AwardParticleTrail";
    /// <summary>
    /// Loaded once in OnAwake into m_awardPrefab.
    /// </summary>
    private const string k_zapparImpactEffect = "ParticleEffects/ZapparAwardImpact";

    // level indicator-related
    private const string k_currentLevelIndicatorPrefab = "Map/LevelMarker/CurrentLevelIndicator";
    /// <summary>
    /// State names played directly on the indicator Animator.
    /// </summary>
    private const string k_indicatorArriveAnimName = "Arrive01";
    private const string k_indicatorDepartAnimName = "Depart01";
    private const string k_indicatorNoNewStarsAnimName = "NoNewStars01";
    private const string k_indicatorCongratsAnimName = "MapCongrats01";
    /// <summary>
    /// Gets a number appended, so the first clip is "MapAttractAttention01".
    /// </summary>
    private const string k_indicatorAttractAnimName = "MapAttractAttention0";
    private const string k_indicatorIdleAnimName ="MapIdle0";
    /// <summary>
    /// Prepended to the full attract clip name to look up its length, e.g.
    /// "k_RedSagaMap_MapAttractAttention01".
    /// </summary>
    private const string k_mapIndicatorAnimPrefix = "k_RedSagaMap_";
    /// <summary>
    /// Child object whose Transform the depart and arrive tweens scale.
    /// </summary>
    private const string k_levelIndicatorMeshGO = "Red_Map";

    // ceremony-related
    private const string k_powerupPrefix = "POWERUP";
    /// <summary>
    /// A building's object name is this prefix plus what follows k_powerupPrefix in the power-up
    /// enum name.
    /// </summary>
    private const string k_buildingPrefix = "VillageBuilding";
    /// <summary>
    /// Longest flight time for one icon; AwardItemsFromUIElement shortens it when there are many
    /// payouts.
    /// </summary>
    private const float k_resourceZipTime = 0.7f;
    /// <summary>
    /// Time budget shared among all payouts of one award ceremony; also passed as the time argument
    /// of the INTIAL_DELAY wait.
    /// </summary>
    private const float k_zipCeremonyTime = 3f;
    /// <summary>
    /// Used as a stagger in seconds between zip starts: the payout at index n starts at n × 0.4 s.
    /// </summary>
    private const float k_resourceZipOverlapFraction = 0.4f;
    /// <summary>
    /// Duration of the social button's grow in the map piece step.
    /// </summary>
    private const float k_socialButtonScaleUpTime = 0.5f;
    /// <summary>
    /// Peak icon scale, reached halfway through its flight.
    /// </summary>
    private const float k_resourceZipScale = 1.5f;
    /// <summary>
    /// Seconds PlayInterstitialAdAsync waits for an ad to become ready before moving on without it.
    /// </summary>
    private const float k_adWaitTime = 0.05f;
    /// <summary>
    /// Fraction of the 0.8/3 s depart window spent shrinking the mesh. With 0.3, the shrink lasts
    /// 0.08 s after a 0.187 s delay. The arrival grow lasts 0.15 s.
    /// </summary>
    private const float k_scaleTimeAugment = 0.3f;
    /// <summary>
    /// Power-up placeholder tweens run 20% longer than a normal zip.
    /// </summary>
    private const float k_powerupDurationInflator = 1.2f;

    // dust particle constants
    private const int k_numDustParticles = 2;
    /// <summary>
    /// Dust slot played at the marker being left.
    /// </summary>
    private const int k_currentDustParticleIndex = 0;
    /// <summary>
    /// Dust slot played at the marker being reached.
    /// </summary>
    private const int k_nextDustParticleIndex = 1;
    /// <summary>
    /// Pause after the indicator arrives, and after the last reward zip before grind is handled.
    /// </summary>
    private const float k_postAwardDelay = 0.5f;

    // specific to particle trail from resources to UI
    private const float k_particleTrailDistFromCamera = 5f;

    // Change this to extend amount of time the level indicator sits idle between animations
    public const float k_indicatorTimeTilNextAttract = 5f;

    // Change this to increase or decrease the level indicator size
    private const float k_mapIndicatorScalar = 2f;
    // Change to apply LevelSelectArrow to this level
    private const int k_levelToShowLevelSelectArrow = 3;

    /// <summary>
    /// Both systems are created once and reattached to marker nodes on each unlock, not recreated.
    /// </summary>
    private ParticleSystem[] m_dustParticles = new ParticleSystem[k_numDustParticles];
    /// <summary>
    /// Maps each UI particle trail to the flying icon it follows. Update moves each trail to its
    /// icon and retires it once the icon is destroyed.
    /// </summary>
    private Dictionary<Transform, GameObject> m_particleSystemsToLeaders = new Dictionary<Transform, GameObject>();

    private Canvas m_mapCanvas;
    private RectTransform m_socialButton;
    private RectTransform m_premiumBar;
    private RectTransform m_energyBar;

    /// <summary>
    /// Current ceremony step.
    /// </summary>
    private State m_currentState;
    private GameObject m_currentLevelMarker;
    private GameObject m_nextLevelMarker;
    /// <summary>
    /// Invoked once, when the state machine reaches TOTAL.
    /// </summary>
    private Action m_onComplete;
    /// <summary>
    /// A single indicator instance, moved between markers by SetMarkerAsOccupied.
    /// </summary>
    private GameObject m_currentLevelIndicator;
    private LevelsListSystem.LevelInfo m_lastPlayedLevelInfo;
    private bool m_completed;
    private bool m_unlocked;
    /// <summary>
    /// True from Show until TOTAL. OnLevelMarkersLoaded returns early while it is set, so reloading
    /// markers does not move the indicator mid-ceremony.
    /// </summary>
    private bool m_isPlayingCeremony;

    /// <summary>
    /// Filled only by FindBuildingPositions.
    /// </summary>
    private Dictionary<InventoryItemType, Vector3> m_buildingPositions = new Dictionary<InventoryItemType, Vector3>();
    /// <summary>
    /// Set in Show from the DiffInventory social currency count and read by ShowMapPieces.
    /// </summary>
    private bool m_showMapPieceCeremony;
    /// <summary>
    /// Effect instantiated at a building position when an icon lands.
    /// </summary>
    private GameObject m_awardPrefab;

    private Animator m_currentLevelIndicatorAnimator;
    private ParticleSystem m_featherParticles;
    private Transform m_currLvlIndicatorMeshTransform;
    /// <summary>
    /// Kept so a new depart or arrive tween can kill the running one, and so OnRelease can kill it.
    /// </summary>
    private Tweener m_indicatorScaleTween;

    /// <summary>
    /// Update alternates on this flag. When the timer expires during idle, an attract clip plays
    /// and the timer takes its length. When it expires during attract, idle plays and the timer
    /// resets to 5 s. Both start false and 0, so the first Update in NONE starts an attract clip.
    /// </summary>
    private bool m_isRedAttracting;
    private float m_redAnimTimer;
    /// <summary>
    /// Set by GetNewUnlockControllerRef once the controller announces itself. ShowUnlockedItem
    /// pushes it as a popup and listens for its dismissal.
    /// </summary>
    private NewUnlockController m_newlyUnlockedItemUI;

    /// <summary>
    /// Needs the three HUD children on the canvas and m_dustParticlePrefab assigned. A missing
    /// child throws here.
    /// </summary>
    public override void OnAwake()
    {
        // get the main canvas
        m_mapCanvas = GetComponent<Canvas>();

        // find relevant UI elements
        m_socialButton = m_mapCanvas.transform.FindChild(k_socialButtonPath).GetComponent<RectTransform>();
        m_premiumBar = m_mapCanvas.transform.FindChild(k_premiumBarPath).GetComponent<RectTransform>();
        m_energyBar = m_mapCanvas.transform.FindChild(k_energyBarPath).GetComponent<RectTransform>();

        // instantiate the current level icon. Parenting the indicator makes sure that the level pip
        // offsets are in local space, so that if map node locations change the level pips will too
        m_currentLevelIndicator = Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>(k_currentLevelIndicatorPrefab));
        // The mesh child is scaled separately by the depart and arrive tweens, so the two scales
        // multiply.
        m_currentLevelIndicator.transform.localScale = Vector3.one * k_mapIndicatorScalar;
        m_currentLevelIndicatorAnimator = m_currentLevelIndicator.GetComponent<Animator>();
        m_featherParticles = m_currentLevelIndicator.GetComponentInChildren<ParticleSystem>();
        // Null when no child has that name; the depart and arrive tweens write to this transform.
        m_currLvlIndicatorMeshTransform = GameObjectUtils.FindComponentFromChildObject<Transform>(m_currentLevelIndicator, k_levelIndicatorMeshGO).GetValueOrDefault(null);

        // instantiate the particle systems for the dust puffs
        for (int i = 0; i < k_numDustParticles; i++)
        {
            m_dustParticles[i] = Instantiate(m_dustParticlePrefab).GetComponentInChildren<ParticleSystem>();
            // Stopped so they only puff when ShowUnlock or ShowIndicatorArriveAtUnlocked calls
            // Play.
            m_dustParticles[i].Stop();
        }

        m_awardPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_zapparImpactEffect);

        // register for execution
        NewUnlockController.OnComponentAvailable += GetNewUnlockControllerRef;
    }

    /// <summary>
    /// One-shot: the handler removes itself after the first delivery, so a controller announced
    /// later does not replace this reference.
    /// </summary>
    private void GetNewUnlockControllerRef(NewUnlockController in_newUnlockController)
    {
        m_newlyUnlockedItemUI = in_newUnlockController;
        NewUnlockController.OnComponentAvailable -= GetNewUnlockControllerRef;
    }

    public override void OnRelease()
    {
        if (m_newlyUnlockedItemUI != null && m_newlyUnlockedItemUI.OnPanelDismissed != null)
        {
            // Unhooks the dismissal handler, so a popup dismissed after release does not step a
            // released state machine.
            m_newlyUnlockedItemUI.OnPanelDismissed -= OnUnlockedItemPanelDismissed;
        }

        if (m_indicatorScaleTween != null)
        {
            // Killed so its setter stops writing to the indicator mesh after release.
            m_indicatorScaleTween.Kill();
            m_indicatorScaleTween = null;
        }

        // Covers the case where no NewUnlockController ever announced itself. Removing a delegate
        // that was never added does nothing in C#.
        NewUnlockController.OnComponentAvailable -= GetNewUnlockControllerRef;
    }

    /// <summary>
    /// Outside a ceremony, parks the indicator on the most relevant marker of the loaded island and
    /// may show the level select arrow.
    /// </summary>
    public void OnLevelMarkersLoaded(string in_island)
    {
        if (m_isPlayingCeremony)
        {
            // unlocking ceremony should move player to level that was just unlocked so
            // the indicator is already at the right place
            return;
        }

        // Progress number 1 is the fallback when progress data has no highest unlocked or last
        // played level.
        LevelsListSystem.LevelInfo firstLevelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForProgressNumber(in_island, 1);
        LevelsListSystem.LevelInfo lastUnlockedLevelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(in_island)
            .GetValueOrDefault(firstLevelInfo); // Only none if data is broken.
        LevelsListSystem.LevelInfo lastPlayedLevelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetLastPlayedLevelInfoForIsland(in_island).GetValueOrDefault(firstLevelInfo);
        // The indicator goes to the newly unlocked level only if the last played level is just
        // before it. Example: last played index 4 and highest unlocked 5 gives 5. Last played 2
        // with 5 unlocked stays on 2.
        LevelsListSystem.LevelInfo bestLevelInfo = (lastPlayedLevelInfo.LevelIndex == lastUnlockedLevelInfo.LevelIndex - 1) ? lastUnlockedLevelInfo : lastPlayedLevelInfo;
        LevelMarkerData bestLevelMarker = SceneSingleton<LevelMarkersSystem>.GetInstance().GetLevelMarker(bestLevelInfo.LevelName).GetValueOrDefault(null);

        // The marker may not be loaded; in that case the indicator is neither activated nor
        // placed.
        if (bestLevelMarker != null)
        {
            m_currentLevelIndicator.SetActive(true);
            bestLevelMarker.GetComponent<LevelMarkerController>().SetMarkerAsOccupied(m_currentLevelIndicator);
        }

        // Shown only when the highest unlocked level has progress number 3.
        if(lastUnlockedLevelInfo.ProgressNumber == k_levelToShowLevelSelectArrow)
        {
            ShowLevelSelectArrow(lastUnlockedLevelInfo);
        }
    }

    // for if we want to only show the complete screen
    public void ShowComplete(LevelsListSystem.LevelInfo in_lastPlayedLevelInfo, LevelProgressSystem.LevelResult in_result, Maybe<LevelMarkerData> in_currentLevelMarker, Action in_onComplete)
    {
        // Passes unlocked as false and no next marker. UNLOCK_NEXT_LEVEL then plays only the
        // nemesis ceremony, and SHOW_UNLOCKED_ITEM skips.
        Show(in_lastPlayedLevelInfo, (in_result == LevelProgressSystem.LevelResult.COMPLETED), false,
            in_currentLevelMarker.Then(x => x.gameObject).GetValueOrDefault(null),
            null,
            in_onComplete);
    }

    // for if we want to show both the complete AND unlocked ceremony
    public void ShowCompleteAndUnlocked(LevelsListSystem.LevelInfo in_lastPlayedLevelInfo, LevelProgressSystem.LevelResult in_result, Maybe<LevelMarkerData> in_currentLevelMarker, Maybe<LevelMarkerData> in_nextLevelMarker, Action in_onComplete)
    {
        Show(in_lastPlayedLevelInfo, (in_result == LevelProgressSystem.LevelResult.COMPLETED), true,
            in_currentLevelMarker.Then(x => x.gameObject).GetValueOrDefault(null),
            in_nextLevelMarker.Then(x => x.gameObject).GetValueOrDefault(null),
            in_onComplete);
    }

    /// <summary>
    /// Either marker may be null, and each step checks what it uses. Level selection stays off
    /// until TOTAL; scrolling may come back at HIGHLIGHTING_CHECK.
    /// </summary>
    private void Show(LevelsListSystem.LevelInfo in_lastPlayedLevelInfo, bool in_completed, bool in_unlocked, GameObject in_currentLevelMarker, GameObject in_nextLevelMarker, Action in_onComplete)
    {
        m_lastPlayedLevelInfo = in_lastPlayedLevelInfo;
        m_currentLevelMarker = in_currentLevelMarker;
        m_nextLevelMarker = in_nextLevelMarker;
        m_completed = in_completed;
        m_unlocked = in_unlocked;
        m_onComplete = in_onComplete;
        SceneSingleton<LevelMarkersSystem>.GetInstance().EnableLevelSelection(false);
        SceneSingleton<MapStreamingSystem>.GetInstance().EnableScrolling(false);

        if (m_completed)
        {
            if(m_currentLevelMarker != null)
            {
                LevelMarkerController currentController = m_currentLevelMarker.GetComponent<LevelMarkerController>();
                // The marker starts at rank 0 before AWARD_RANK calls ShowRankIncrease on it.
                currentController.SetRank(0);
                currentController.SetMarkerAsOccupied(m_currentLevelIndicator);
                // Pips are prepared on the marker's parent here and played on the same parent in
                // ShowUnlock.
                SceneSingleton<LevelMarkersSystem>.GetInstance().PreparePipsUnlockCeremony(currentController.transform.parent);
                // Only the SOCIAL_CURRENCY amount is checked. Any positive value turns on the map
                // piece step and hides the social button so ShowMapPieces can scale it back in.
                m_showMapPieceCeremony = AppSingleton<DiffInventory>.GetInstance().GetAmount(InventoryItemType.SOCIAL_CURRENCY) > 0;

                if(m_showMapPieceCeremony)
                {
                    SceneSingleton<UIMapHudController>.GetInstance().HideSocialButton();
                }
            }

            if(in_unlocked && m_nextLevelMarker != null)
            {
                LevelMarkerController nextController = m_nextLevelMarker.GetComponent<LevelMarkerController>();
                // The next marker is set to LOCKED now, so the pip ceremony callback in ShowUnlock
                // can switch it to UNLOCKED.
                nextController.SetState(LevelMarkerData.State.LOCKED);
                nextController.SetMarkerAsNotCurrent();
            }
        }
        // Reset to NONE because GoToState ignores a request for the state already current. A run
        // left in INTIAL_DELAY would otherwise never restart.
        m_currentState = State.NONE;
        m_isPlayingCeremony = true;

        // making sure we don't show a newsblock when we are showing the ceremony
        AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(true);

        // kick off the ceremony
        GoToState(State.INTIAL_DELAY);
    }

    /// <summary>
    /// Depends on the State values being contiguous. Any value past TOTAL falls into the default
    /// branch and does nothing.
    /// </summary>
    private void GoToNextState()
    {
        int currState = (int)m_currentState;
        currState++;
        GoToState((State)currState);
    }

    /// <summary>
    /// A request for the current state returns at once. Any other value is stored before its step
    /// runs, so a step that advances synchronously sees itself as current.
    /// </summary>
    private void GoToState(State in_state)
    {
        if (m_currentState == in_state)
        {
            return;
        }

        m_currentState = in_state;

        switch (in_state)
        {
            case State.NONE:
            default:
                break;

            case State.INTIAL_DELAY:
                // Advances once no transition is in progress, with k_zipCeremonyTime (3 s) as the
                // helper's time argument.
                StartCoroutine(CoroutineUtils.DelayUntil(
                    () => !AppSingleton<TransitionSystem>.GetInstance().IsTransitioning(),
                    GoToNextState,
                    k_zipCeremonyTime));
                // Activated here because OnLevelMarkersLoaded only activates the indicator when it
                // finds a marker.
                m_currentLevelIndicator.SetActive(true);
                break;

            case State.AWARD_RANK:
                ShowRank();
                break;

            case State.SHOW_BIRD_UNLOCKED:
                ShowBirdUnlocked();
                break;

            case State.SHOW_MAP_PIECE:
                ShowMapPieces();
                break;

            case State.SHOW_RATE_APP_POPUP:
                ShowRateAppPopup();
                break;

            case State.SHOW_AD:
                ShowAd();
                break;

            case State.UNLOCK_NEXT_LEVEL:
                ShowUnlock();
                break;

            case State.SHOW_UNLOCKED_ITEM:
                ShowUnlockedItem();
                break;
                
            case State.HIGHLIGHTING_CHECK:
                // Scrolling is turned back on before the remaining popups, unless the highlighting
                // system is active.
                if (!SceneSingleton<HighlightingSystem>.GetInstance().IsActive())
                {
                    SceneSingleton<MapStreamingSystem>.GetInstance().EnableScrolling(true);
                }

                // Advances synchronously, so SHOW_RATE_APP_POPUP starts within this same call.
                GoToNextState();
                break;

            case State.SHOW_LEVEL_CARD:
                ShowLevelCard();
                break;

            case State.TOTAL:
                // DiffInventory was read in Show; it is cleared here once the ceremony is over.
                AppSingleton<DiffInventory>.GetInstance().Reset();
                SceneSingleton<LevelMarkersSystem>.GetInstance().EnableLevelSelection(true);
                m_isPlayingCeremony = false;
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MapCeremonyFinished");
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MapCeremonyFinishedOrDidNotHappen");

                // Set up Red's animation sequence
                m_redAnimTimer = k_indicatorTimeTilNextAttract;
                m_isRedAttracting = false;
                PlayIndicatorIdleAnim();

                // show newsblock at this point
                AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);

                // Called without a null check, so every caller of Show must supply a callback.
                m_onComplete();
                break;
        }
    }

    private void Update()
    {
        // Play Red Animations at random intervals
        if (m_currentState == State.TOTAL || 
            m_currentState == State.NONE)
        {
            // Runs only when no ceremony is in progress and counts down with the game time
            // channel.
            m_redAnimTimer -= Time.getDeltaTime(Time.Channel.GAME);
            if (m_redAnimTimer <= 0)
            {
                if (m_isRedAttracting)
                {
                    PlayIndicatorIdleAnim();
                    m_redAnimTimer = k_indicatorTimeTilNextAttract;
                    m_isRedAttracting = false;
                }
                else
                {
                    // The timer takes the attract clip's length so idle resumes when the clip
                    // ends. A duration of 0 means idle plays on the next frame.
                    m_redAnimTimer = PlayIndicatorAttractAttentionAnim();
                    m_isRedAttracting = true;
                }
            }
        }

        // Move particle systems to attach to moving leader
        Dictionary<Transform, GameObject>.Enumerator particleEnumerator = m_particleSystemsToLeaders.GetEnumerator();
        while (particleEnumerator.MoveNext())
        {
            KeyValuePair<Transform, GameObject> particleSystemToLeader = particleEnumerator.Current;
            // Unity's overloaded == reports a destroyed object as null. This catches icons
            // destroyed by their zip's OnComplete.
            if (particleSystemToLeader.Value == null)
            {
                // if the leader object was destroyed, stop the system and destroy the trail
                ParticleSystem ps = particleSystemToLeader.Key.gameObject.GetComponent<ParticleSystem>();
                // New emission stops, and the object is destroyed 2 s later, so particles already
                // emitted still have that long to play out.
                ps.enableEmission = false;

                Destroy(particleSystemToLeader.Key.gameObject, 2.0f);

                m_particleSystemsToLeaders.Remove(particleSystemToLeader.Key);

                // we need to restart the iterator because we removed an element in the collection
                particleEnumerator = m_particleSystemsToLeaders.GetEnumerator();
            }
            else
            {
                // the particle trail must be in UI space, so we need to position it where the leader is in UI space
                RectTransform leaderRectTransform = particleSystemToLeader.Value.GetComponent<RectTransform>();
                // World position of the leader's local origin.
                Vector3 leaderPos = leaderRectTransform.TransformPoint(Vector3.zero);

                // then we need find the vector between the leader's Z and the camera position. We pull the point back to be in the same world position as the leader's RectTrans position
                particleSystemToLeader.Key.position = ((leaderPos - Camera.main.transform.position).normalized * k_particleTrailDistFromCamera) + Camera.main.transform.position;
            }
        }
    }

    private void PlayIndicatorIdleAnim()
    {
        // Unity's int Random.Range excludes its maximum, so the roll is 1 to 99.
        int randNum = UnityEngine.Random.Range(1, 100);
        for (int threshold = 0; threshold < m_idleAnimThresholds.Length; threshold++)
        {
            if (randNum <= m_idleAnimThresholds[threshold])
            {
                // The threshold index is zero-based, so index 0 plays "MapIdle01".
                m_currentLevelIndicatorAnimator.Play(k_indicatorIdleAnimName + (threshold + 1).ToString());
                break;
            }
        }
    }

    /// <summary>
    /// Returns the chosen clip's length in seconds, which Update uses as the time before idle
    /// resumes.
    /// </summary>
    public float PlayIndicatorAttractAttentionAnim()
    {
        float attractAnimDuration = 0f;

        int randNum = UnityEngine.Random.Range(1, 100);
        for (int threshold = 0; threshold < m_attractAnimThresholds.Length; threshold++)
        {
            // An entry of 100 catches every roll left, since the roll never exceeds 99.
            if (randNum < m_attractAnimThresholds[threshold])
            {
                string animName = k_indicatorAttractAnimName + (threshold + 1).ToString();
                m_currentLevelIndicatorAnimator.Play(animName);
                // Duration is looked up under the prefixed name, not the Animator state name.
                attractAnimDuration = AnimationDurationUtils.GetDurationByName(k_mapIndicatorAnimPrefix + animName);
                break;
            }
        }
        return attractAnimDuration;
    }

    /// <summary>
    /// Does nothing when the marker is not loaded.
    /// </summary>
    private void ShowLevelSelectArrow(LevelsListSystem.LevelInfo in_levelInfo)
    {
        LevelMarkerData levelMarker = SceneSingleton<LevelMarkersSystem>
                .GetInstance().GetLevelMarker(in_levelInfo.LevelName).GetValueOrDefault(null);
        if (levelMarker != null)
        {
            levelMarker.GetComponent<LevelMarkerController>().ShowBouncyArrow(true);
        }
    }

    private void ShowRank()
    {
        // Failed levels or a missing marker skip straight on.
        if (!m_completed || m_currentLevelMarker == null)
        {
            GoToNextState();
            return;
        }

        // The level's highest rank is passed to the marker as the rank to show.
        int starIndex = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestRankForLevel(m_lastPlayedLevelInfo);
        LevelMarkerController currentMarker = m_currentLevelMarker.GetComponent<LevelMarkerController>();
        currentMarker.ShowRankIncrease(starIndex);

        // Advancing comes before the clip choice, so any steps that advance synchronously run
        // before the Play below.
        GoToNextState();

        if(!AppSingleton<LevelProgressSystem>.GetInstance().GetHasRankIncreased())
        {
            // The clip depends on whether the progress system reports a rank increase for this
            // play.
            m_currentLevelIndicatorAnimator.Play(k_indicatorNoNewStarsAnimName);
        }
        else
        {
            m_currentLevelIndicatorAnimator.Play(k_indicatorCongratsAnimName);
        }
    }

    private void ShowBirdUnlocked()
    {
        // Looks up the unlockable for the level one index past the last played one, on the current
        // island.
        Maybe<UnlockEconomyMetadata.Unlockable> unlockableFromAnimation =
            UnlockEconomyMetadata.GetUnlockedItemForLevel(m_lastPlayedLevelInfo.LevelIndex + 1, AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland());

        // is this level where the new bird stuff should start showing?
        if (unlockableFromAnimation.HasValue())
        {
            // yes, which means we should hide the bird indicator
            Maybe<BirdTypes.Birds> bird = UnlockEconomyMetadata.TryConvertUnlockableToBird(unlockableFromAnimation.GetValue());
            if(bird.HasValue())
            {
                string refBirdName = BirdTypes.GetBirdTypeAsString(bird.GetValue());
                GameObject birdIndicator = SceneSingleton<LevelMarkersSystem>.GetInstance().GetBirdIndicator(refBirdName);
                // Only an indicator that is active in the hierarchy gets its hide ceremony.
                if(birdIndicator != null && birdIndicator.activeInHierarchy)
                {
                    BirdIndicatorController birdController = birdIndicator.GetComponent<BirdIndicatorController>();
                    birdController.StartHideCeremony();
                }
            }
        }

        // Advances at once, without waiting for the hide ceremony.
        GoToNextState();
    }

    private void ShowMapPieces()
    {
        // The step runs only when Show saw social currency and a current marker exists; otherwise
        // it advances.
        if(m_showMapPieceCeremony && m_currentLevelMarker != null)
        {
            Sequence ceremonySequence = DOTween.Sequence();

            // add the award for the social item
            AddZipToSequence(ceremonySequence,
                new Payout(InventoryItemType.SOCIAL_CURRENCY, 1),
                0,
                m_currentLevelMarker.transform.position,
                m_socialButton,
                false,
                k_resourceZipTime,
                Ease.InOutSine, Ease.InOutSine, Ease.InOutSine);

            // enable the social target, make it scale zero, and zip to full scale
            m_socialButton.gameObject.SetActive(true);
            // Zeroed after activation so the appended DOScale grows it from nothing. Append places
            // it after the zip's last tween, which ends at 0.7 s, so the grow runs from 0.7 s to
            // 1.2 s.
            m_socialButton.localScale = Vector3.zero;

            // socialButton scale up
            ceremonySequence.Append(m_socialButton.DOScale(Vector3.one, k_socialButtonScaleUpTime).SetEase(Ease.OutBack));

            // Kick off the next state
            ceremonySequence.AppendCallback(() => GoToNextState());
            // start the ceremony
            ceremonySequence.Play();
        }
        else
        {
            GoToNextState();
        }
    }

    private void ShowAd()
    {
        // No ad is attempted while a tutorial runs.
        if(!AppSingleton<TutorialSystem>.GetInstance().IsTutorialRunning())
        {
            StartCoroutine(PlayInterstitialAdAsync());
        }
        else
        {
            GoToNextState();
        }
    }

    private void ShowRateAppPopup()
    {
        int numStarsEarned = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestRankForLevel(m_lastPlayedLevelInfo);

        // All four conditions must hold: rating allowed, not already rated, metadata allows it for
        // this level's progress number and island, and at least 3 stars.
        if(GeneralEconomyMetadata.AllowedToRateApp()
            && !AppSingleton<MiscellaneousStorage>.GetInstance().HasRatedApp()
            && GeneralEconomyMetadata.ShouldDisplayRateApp(m_lastPlayedLevelInfo.ProgressNumber, m_lastPlayedLevelInfo.IslandName) 
            && numStarsEarned >= 3)
        {
            // Both popup callbacks advance, whatever the player picks.
            SceneSingleton<UIRateTheAppController>.GetInstance().Activate(GoToNextState, GoToNextState);
        }
        else
        {
            GoToNextState();
        }
    }

    private void ShowUnlock()
    {
        // Without a full completed unlock, only the nemesis ceremony plays, and the state advances
        // when it finishes.
        if(!m_completed || !m_unlocked || m_currentLevelMarker == null || m_nextLevelMarker == null)
        {
            SceneSingleton<PigNemesisController>.GetInstance().PlayNemesisCeremony(m_lastPlayedLevelInfo, GoToNextState);
            return;
        }

        LevelMarkerController nextController = m_nextLevelMarker.GetComponent<LevelMarkerController>();
        LevelMarkerController currentController = m_currentLevelMarker.GetComponent<LevelMarkerController>();

        // The next marker turns UNLOCKED from the pip ceremony's callback.
        SceneSingleton<LevelMarkersSystem>.GetInstance().PlayPipsUnlockCeremony(currentController.transform.parent, () => nextController.SetState(LevelMarkerData.State.UNLOCKED));

        // attach particle effects to indicator and play them
        currentController.AttachToCurrentLevelIndicatorNode(m_dustParticles[k_currentDustParticleIndex].gameObject);
        
        // Calculate how long it takes for the pips to arrive
        int numStarsEarned = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestRankForLevel(m_lastPlayedLevelInfo);
        // Example: 3 stars wait 3 × 0.2 + 1 = 1.6 s before the old marker stops being current; 0
        // stars wait 1 s.
        float timeToWaitToRemoveMarker = numStarsEarned * 0.2f + 1f; // Wait for all pips to travel

        StartCoroutine(CoroutineUtils.Schedule(timeToWaitToRemoveMarker, () => currentController.SetMarkerAsNotCurrent()));

        m_dustParticles[k_currentDustParticleIndex].Play();

        // Everything else waits for the nemesis ceremony.
        SceneSingleton<PigNemesisController>.GetInstance().PlayNemesisCeremony(m_lastPlayedLevelInfo, () =>
        {
            // Uses the same +2 index offset that ShowUnlockedItem uses to find the unlockable.
            SceneSingleton<LevelMarkersSystem>.GetInstance().TrySetUnlockableDisplay(false, m_lastPlayedLevelInfo.LevelIndex + 2, AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland());
            m_currentLevelIndicatorAnimator.Play(k_indicatorDepartAnimName);
            if (m_indicatorScaleTween != null)
            {
                // Killed so two tweens never write to the mesh scale at once.
                m_indicatorScaleTween.Kill();
            }

            // Shrinks the mesh from 1 to 0 over 0.3 × 0.8 / 3 = 0.08 s, after a delay of 0.7 × 0.8
            // / 3 ≈ 0.187 s. It ends at about 0.267 s, the time used by the schedule below.
            m_indicatorScaleTween = DOTween.To(
                (x) => { m_currLvlIndicatorMeshTransform.localScale = Vector3.one*x; }, 
                1, 0f, 
                k_scaleTimeAugment*0.8f/3f)
                    .SetEase(Ease.InCubic)
                    .SetDelay((1f - k_scaleTimeAugment)*0.8f/3f);

            // At 0.8/3 ≈ 0.267 s, when the shrink ends, the feathers play and the mesh is hidden.
            // The camera then moves, and ShowIndicatorArriveAtUnlocked continues the sequence.
            StartCoroutine(CoroutineUtils.Schedule(0.8f/3f, () =>
            { 
                // play the feather particles
                m_featherParticles.Play();

                // Make the indicator disappear
                m_currentLevelIndicator.GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;

                // Now move the camera
                //can't use OnCameraMoveFinished since there are times it doesn't get called (the camera telling the level markers it finished)
                SceneSingleton<MapStreamingSystem>.GetInstance().AutoMoveCameraHighestUnlocked(() => ShowIndicatorArriveAtUnlocked(nextController));
            }));
        });
    }

    private void ShowUnlockedItem()
    {
        Maybe<string> lastPlayedLevelName = AppSingleton<LevelProgressSystem>.GetInstance().GetLastPlayedLevel();
        // Needs a stored last played level, plus completion and unlock for this run.
        if (!lastPlayedLevelName.HasValue() || !m_unlocked || !m_completed)
        {
            GoToNextState();
            return;
        }
        // The level info is fetched again by the stored last played name, not taken from
        // m_lastPlayedLevelInfo.
        LevelsListSystem.LevelInfo lastPLayedLevelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(lastPlayedLevelName.GetValue());
        Maybe<UnlockEconomyMetadata.Unlockable> unlockable = UnlockEconomyMetadata.GetUnlockedItemForLevel(
            lastPLayedLevelInfo.LevelIndex + 2, lastPLayedLevelInfo.IslandName);

        // Skipped when the level has no unlockable or it was already seen on another island.
        if(!unlockable.HasValue() || UnlockEconomyMetadata.HasSeenUnlockableOnAnotherIsland(unlockable.GetValue()))
        {
            GoToNextState();
            return;
        }

        Maybe<InventoryItemType>itemType = UnlockEconomyMetadata.ConvertUnlockableToInventoryItemType(unlockable.GetValue());
        if(itemType.HasValue())
        {
            int awardAmount = UnlockEconomyMetadata.GetUnlockAwardAmount(unlockable.GetValue());
            // The item goes into inventory before the popup; amounts of zero or less add nothing.
            if (awardAmount > 0)
            {
                AppSingleton<PlayerInventory>.GetInstance().AddItem(itemType.GetValue(), awardAmount);
            }
        }

        // The step waits for the popup's dismissal, which OnUnlockedItemPanelDismissed turns into
        // GoToNextState.
        SceneSingleton<PopupManager>.GetInstance().Push(m_newlyUnlockedItemUI, PopupManager.Priority.MEDIUM, unlockable.GetValue());
        m_newlyUnlockedItemUI.OnPanelDismissed += OnUnlockedItemPanelDismissed;
    }

    private void ShowLevelCard()
    {
        if(m_unlocked &&
            m_lastPlayedLevelInfo.ProgressNumber == 1 &&
            m_lastPlayedLevelInfo.IslandName == "BirdIsland")
        {
            // FindObjectOfType returns the first active LevelCardController it finds.
            LevelCardController levelCard = (LevelCardController)FindObjectOfType(typeof(LevelCardController)) as LevelCardController;
            SceneSingleton<PopupManager>.GetInstance().Push(levelCard, 
                PopupManager.Priority.HIGH, 
                AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForProgressNumber("BirdIsland", 2));
        }

        // Advances without waiting for the card, so the remaining steps run while it is queued.
        GoToNextState();
    }

    private void OnUnlockedItemPanelDismissed()
    {
        // Advances, then unhooks, so each subscription advances the ceremony once.
        GoToNextState();
        m_newlyUnlockedItemUI.OnPanelDismissed -= OnUnlockedItemPanelDismissed;
    }

    private void ShowIndicatorArriveAtUnlocked(LevelMarkerController in_unlockedController)
    {
        // Turns the mesh renderer back on; the depart schedule turned it off.
        m_currentLevelIndicator.GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;
        in_unlockedController.AttachToCurrentLevelIndicatorNode(m_dustParticles[k_nextDustParticleIndex].gameObject);
        // Moves the shared indicator onto the newly unlocked marker.
        in_unlockedController.SetMarkerAsOccupied(m_currentLevelIndicator);

        m_currentLevelIndicatorAnimator.Play(k_indicatorArriveAnimName);
        m_featherParticles.Play();
        m_dustParticles[k_nextDustParticleIndex].Play();

        if (m_indicatorScaleTween != null)
        {
            m_indicatorScaleTween.Kill();
        }

        // Grows the mesh from 0 to 1 over 0.3 / 2 = 0.15 s.
        m_indicatorScaleTween = DOTween.To(
            (x) => { m_currLvlIndicatorMeshTransform.localScale = Vector3.one*x; }, 
            0, 1f, 
            k_scaleTimeAugment/2f)
                .SetEase(Ease.OutCubic);

        // all done!
        StartCoroutine(CoroutineUtils.Schedule(k_postAwardDelay, () => GoToNextState()));
    }

    private IEnumerator PlayInterstitialAdAsync()
    {
        float time = 0f;
        // Polls once per frame.
        while (!AppSingleton<AdsSystem>.GetInstance().IsInterstitialAdReady(AdsSystem.InterstitialAdPlacements.LEVEL_START_INTERSTITIAL))
        {
            time += Time.getDeltaTime(Time.Channel.APP);
            // With a 60 fps app channel, the wait gives up after about four frames.
            if (time > k_adWaitTime)
            {
                GoToNextState();
                yield break;
            }

            yield return null;
        }

        // Advances right after requesting the ad.
        AppSingleton<AdsSystem>.GetInstance().ShowInterstitialAd(AdsSystem.InterstitialAdPlacements.LEVEL_START_INTERSTITIAL);
        GoToNextState();
    }
    /// <summary>
    /// Builds one flying icon with a particle trail and inserts its tweens into the caller's
    /// sequence. Nothing moves until the caller plays the sequence.
    /// </summary>
    private void AddZipToSequence(Sequence inout_sequence,
        Payout in_payout,
        int in_indexInSequence,
        Vector3 in_markerPos, 
        RectTransform in_zipTarget,
        bool in_scaleZipTarget,
        float in_duration, 
        Ease in_zipEase = Ease.InOutSine, 
        Ease in_scaleUpEase = Ease.InOutSine, 
        Ease in_scaleDownEase = Ease.InOutSine)
    {
        // create a UI resource object for this payout
        GameObject resourceItem = Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>(k_individualResourcePrefab));
        // Parented to the map canvas so the canvas conversion below gives a valid anchored
        // position.
        resourceItem.transform.SetParent(m_mapCanvas.transform);

        UISpriteSetter payoutSprite = resourceItem.GetComponent<UISpriteSetter>();
        payoutSprite.SetSprite(InventoryItemTypeUtils.k_inventorySpriteKeys[(int)in_payout.Type]);

        RectTransform resourceItemRectTransform = resourceItem.GetComponent<RectTransform>();
        resourceItemRectTransform.localPosition = Vector3.zero;
        // Converts the world start position to a canvas position through the main camera.
        resourceItemRectTransform.anchoredPosition = UIUtils.WorldToCanvas(m_mapCanvas, in_markerPos, Camera.main);
        // Starts at zero scale; the tweens below grow it.
        resourceItemRectTransform.localScale = Vector3.zero;
        resourceItemRectTransform.localRotation = Quaternion.identity;

        // create a trail for this resource particle
        GameObject particceTrail = Instantiate(AssetBundleLoaderSystem.LoadResource<GameObject>(k_particleTrailPrefab));
        particceTrail.transform.SetParent(m_mapCanvas.transform);
        // The trail starts at the icon; Update moves it after that.
        particceTrail.transform.position = resourceItemRectTransform.position;
        particceTrail.transform.localScale = Vector3.one;
        particceTrail.transform.localRotation = Quaternion.identity;

        // calculate the delay until this resource zip should start
        float delay = in_indexInSequence * k_resourceZipOverlapFraction;

        // zip tween
        //  move to target
        Tweener zip = resourceItemRectTransform
            .DOMove(in_zipTarget.position, in_duration)
            .SetEase(in_zipEase)
            .OnComplete(() =>
            {
                Destroy(resourceItem);
                if(AppSingleton<PlayerInventory>.GetInstance() != null)
                {
                    AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItemToDisplay(in_payout.Type, in_payout.Quantity);
                }
            });

        // scale tweens
        Tweener zipScaleUp = resourceItemRectTransform
            .DOScale(Vector3.one * k_resourceZipScale, in_duration * 0.5f)
            .SetEase(in_scaleUpEase);

        Tweener zipScaleDown = resourceItemRectTransform
            .DOScale(Vector3.zero, in_duration * 0.5f)
            .SetEase(in_scaleDownEase);

        // add tweens to the sequence
        inout_sequence.Insert(delay, zip);
        inout_sequence.Insert(delay, zipScaleUp);
        inout_sequence.Insert(delay + in_duration * 0.5f, zipScaleDown);

        // add the particle system to the dict, so that it gets moved with the zip reward
        m_particleSystemsToLeaders.Add(particceTrail.transform, resourceItem);

        // if this resource should also scale up its target at the end, add those tweens too
        if (in_scaleZipTarget)
        {
            // The target's scale is captured when the sequence is built. When the icon lands, the
            // target grows 1.25× over 0.125 s and returns over the next 0.125 s.
            Vector3 originalScale = in_zipTarget.localScale;
            Vector3 scaledUp = originalScale * 1.25f;

            inout_sequence.Insert(delay + in_duration, in_zipTarget.DOScale(scaledUp, 0.125f).SetEase(Ease.OutBack));
            inout_sequence.Insert(delay + in_duration + 0.125f, in_zipTarget.DOScale(originalScale, 0.125f).SetEase(Ease.InBack));
        }
    }

    public bool IsCeremonyActive()
    {
        // True from Show until the state machine reaches TOTAL.
        return m_isPlayingCeremony;
    }
    public void ShowAwardItemsFromUIElement(List<InventoryEconomyMetadata.Resource> in_rewards, RectTransform in_uiElement, Action in_onComplete)
    {
        AwardItemsFromUIElement(in_rewards, in_uiElement, in_onComplete);
    }

    /// <summary>
    /// Adds all non-grind rewards but power-ups (their own ceremony adds them) to storage at once and then plays the flying icons. Each type
    /// shows at most 5 icons, so the icon count does not reflect the amount. Grind is summed up and
    /// shown at the end through CurrencyCeremonyUIController.
    /// </summary>
    public void AwardItemsFromUIElement(List<InventoryEconomyMetadata.Resource> in_rewards, RectTransform in_uiElement, Action in_onComplete)
    {
        // Grind is summed here and handed to CurrencyCeremonyUIController after the icons.
        int numGrind = 0;
        List<Payout> ceremonyPayouts = new List<Payout>();

        // Make them fly (for each unique reward, show up to 5 of that reward, so reward sizes are not indicative of the actual amount)
        Dictionary<InventoryItemType, int> rewardTypeToQuantityDictionary = new Dictionary<InventoryItemType, int>();
        for (int i = 0; i < in_rewards.Count; i++)
        {
            InventoryEconomyMetadata.Resource reward = in_rewards[i];

            // don't show grind payouts in this sequence. They need to be shown via CurrencyCeremonyUIController
            if (reward.Type == InventoryItemType.GRIND_CURRENCY)
            {
                numGrind += reward.Amount;
            }
            else
            {
                // add up the total amount of each item in the reward
                int numOfExistingItemType = rewardTypeToQuantityDictionary.TryGetValue(reward.Type).GetValueOrDefault(0);
                rewardTypeToQuantityDictionary.AddOrUpdate(reward.Type, numOfExistingItemType + reward.Amount);
            }
        }

        // go over each type of reward and divide amounts by 5
        foreach (KeyValuePair<InventoryItemType, int> rewardTypeToQuantity in rewardTypeToQuantityDictionary)
        {
            // Items go into storage before the animation; the zips only update the displayed
            // amount. Power-ups are added by their own award ceremony when it ends.
            if (!InventoryItemTypeUtils.IsPowerUpType(rewardTypeToQuantity.Key))
            {
                AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem(rewardTypeToQuantity.Key, rewardTypeToQuantity.Value, false, false, true);
            }

            // Up to 5 units fly one icon per unit, e.g. 3 energy gives three payouts of 1; an
            // amount of 0 gives none.
            if (rewardTypeToQuantity.Value <= 5)
            {
                for (int i = 0; i < rewardTypeToQuantity.Value; i++)
                {
                    ceremonyPayouts.Add(new Payout(rewardTypeToQuantity.Key, 1));
                }
            }
            else
            {
                // Spreads the amount over 5 icons, with the remainder going to the first ones.
                // Example: 12 gives 2 per icon plus a remainder of 2, so the payouts are 3, 3, 2,
                // 2, 2.
                int numPerBucket = rewardTypeToQuantity.Value / 5;
                int remainder = rewardTypeToQuantity.Value % 5;
                for (int i = 0; i < 5; i++)
                {
                    int extraAmt = ((i + 1) <= remainder) ? 1 : 0;
                    ceremonyPayouts.Add(new Payout(rewardTypeToQuantity.Key, numPerBucket + extraAmt));
                }
            }
        }

        // capture some variables to be used in the subsequent lambdas
        RectTransform elementCapture = in_uiElement;
        Action onCompleteCapture = in_onComplete;

        // set up an animation sequence
        Sequence ceremonySequence = DOTween.Sequence();

        // amount of time a zap takes
        int numPayouts = Mathf.Max(ceremonyPayouts.Count, 1);
        // Example: 10 payouts give min(3/10, 0.7) = 0.3 s each; 3 payouts give min(1, 0.7) = 0.7
        // s.
        float zipTime = Mathf.Min(k_zipCeremonyTime / numPayouts, k_resourceZipTime);

        // Increments once per payout in both branches below, so it matches i and sets each
        // payout's stagger.
        int rewardIndex = 0;
        for (int i = 0; i < ceremonyPayouts.Count; i++)
        {
            // determine where the zip should fly to
            RectTransform zipTarget = null;
            Vector3 buildingPos = Vector3.zero;
            // This flag stays true for every type except the five power-ups listed below. It
            // decides whether a flying icon is built for the payout.
            bool isPowerupType = true;

            switch (ceremonyPayouts[i].Type)
            {
                // Only ENERGY and PREMIUM_CURRENCY get a HUD target here.
                case InventoryItemType.ENERGY:
                {
                    zipTarget = m_energyBar;
                    break;
                }
                case InventoryItemType.PREMIUM_CURRENCY:
                {
                    zipTarget = m_premiumBar;
                    break;
                }
                case InventoryItemType.POWERUP_AIMLINE:
                case InventoryItemType.POWERUP_STICKY:
                case InventoryItemType.POWERUP_WARP:
                case InventoryItemType.POWERUP_ICEWAND:
                case InventoryItemType.POWERUP_BOUNCY:
                {
                    // get some meta data stuff
                    Vector3 screenPoint = Camera.main.WorldToScreenPoint(elementCapture.position);
                    InventoryItemType itemType = ceremonyPayouts[i].Type;
                    float duration = zipTime * k_powerupDurationInflator;
                    float delay = rewardIndex * k_resourceZipOverlapFraction;
                    // Copied into locals so each lambda keeps this payout's values; rewardIndex
                    // changes as the loop goes on.
                    int currRewardIndex = rewardIndex;
                    int amount = ceremonyPayouts[i].Quantity;

                    // create a dummy animation
                    ceremonySequence.Insert(delay, DOTween.To((x) =>
                    {
                    }, 0f, 1f, duration).OnStart(() => {
                        // start the power up ceremony
                        SceneSingleton<UIMapHudController>.GetInstance().HideLowerHudElements();
                        SceneSingleton<UIPowerupSelectionController>.GetInstance().QueueAndPlayAwardCeremony(
                            itemType, screenPoint, 
                            ()=> 
                            { 
                                // one powerup has been awarded, so shake all the powerups
                                // after the last one shake is done restore the hud
                                if(SceneSingleton<UIPowerupSelectionController>.GetInstance().IsShowing == false)
                                {
                                    SceneSingleton<UIMapHudController>.GetInstance().ShowHUD();
                                }
                                // Punches the source element after each power-up except the last
                                // payout.
                                if(currRewardIndex < ceremonyPayouts.Count-1)
                                {
                                    elementCapture.DOKill();
                                    elementCapture.localScale = Vector3.one;
                                    elementCapture.DOPunchScale(elementCapture.localScale * 1.1f, 0.2f, 0, 1f);
                                }
                            },
                            duration,
                            amount);
                    }));
                    
                    isPowerupType = false;
                    break;
                }
            }

            // play the zap sound
            if(AppSingleton<AudioSystem>.GetInstance() != null)
            {
                // Same stagger as the icon's launch, so the sound starts with the flight.
                float delay = rewardIndex * k_resourceZipOverlapFraction;

                // sound to play while zapping
                ceremonySequence.InsertCallback(
                        delay, 
                        () => 
                        {
                            AppSingleton<AudioSystem>.GetInstance().Play("ZapparAward");
                        }
                    );

                // impact sound at the end of zap
                ceremonySequence.InsertCallback(
                        delay + zipTime, 
                        () => 
                        {
                            AppSingleton<AudioSystem>.GetInstance().Play("ZapparAwardImpact");
                        }
                    );

                // play impact vfx only for buildings
                if (buildingPos != Vector3.zero)
                {
                    ceremonySequence.InsertCallback(
                            delay + zipTime, 
                            () => 
                            {
                                GameObject obj = Instantiate(m_awardPrefab);
                                obj.transform.position = buildingPos;
                                Destroy(obj, 2f);
                            }
                    );
                }
            }

            // don't want to add the zip if its a UI Powerup, as those have their own animation
            if(isPowerupType)
            {
                // Punches the source element as each icon launches.
                ceremonySequence.Insert(rewardIndex * k_resourceZipOverlapFraction, in_uiElement.DOPunchScale(in_uiElement.localScale * 1.1f, 0.2f, 0, 1f).OnStart(() => {
                    elementCapture.transform.localScale = elementCapture.localScale;
                    elementCapture.DOKill();
                }));
                // The post-increment gives this payout the current index before advancing it.
                AddZipToSequence(ceremonySequence, ceremonyPayouts[i], rewardIndex++, in_uiElement.position, zipTarget, false, zipTime, Ease.InQuad, Ease.InSine, Ease.InQuad);
            }
            else
            {
                // Power-ups still take an index, so later icons keep their stagger.
                rewardIndex++;
            }
        }

        // wait for the last zip and then remove any leftover powerup target dummies
        ceremonySequence.AppendCallback(() => {
            // DestroyImmediate is needed because Destroy is deferred, and Find would keep
            // returning the same object in this loop.
            for (GameObject obj = GameObject.Find(k_animDummyTargetName); obj != null; obj = GameObject.Find(k_animDummyTargetName))
            {
                DestroyImmediate(obj);
            }
        });

        // make sure to wait until reward animations complete
        ceremonySequence.AppendInterval(k_postAwardDelay);

        // handle grind (can't be in an animation sequence due to CurrencyCeremonyUIController interface)
        ceremonySequence.AppendCallback(() =>
        {
            // Runs the caller's callback first, then lifts the news block.
            Action performCallback = () =>
            {
                if (onCompleteCapture != null)
                {
                    onCompleteCapture();
                }

                AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
            };

            // Grind plays through CurrencyCeremonyUIController, with performCallback as its last
            // callback; no grind means finishing at once.
            if (numGrind > 0)
            {
                SceneSingleton<CurrencyCeremonyUIController>.GetInstance().InformIncomingGrind(numGrind);
                SceneSingleton<CurrencyCeremonyUIController>.GetInstance().PlayAwardGrindNoTweens(numGrind, Vector3.zero, () => { }, () => { }, performCallback);
            }
            else
            {
                performCallback();
            }
        });


        ceremonySequence.Play();
    }

    private void FindBuildingPositions()
    {
        // Cleared first because Dictionary.Add throws on a key that is already present.
        m_buildingPositions.Clear();

        m_buildingPositions.Add(InventoryItemType.POWERUP_AIMLINE, GetPowerupBuildingPosition(InventoryItemType.POWERUP_AIMLINE));
        m_buildingPositions.Add(InventoryItemType.POWERUP_BOUNCY, GetPowerupBuildingPosition(InventoryItemType.POWERUP_BOUNCY));
        m_buildingPositions.Add(InventoryItemType.POWERUP_ICEWAND, GetPowerupBuildingPosition(InventoryItemType.POWERUP_ICEWAND));
        m_buildingPositions.Add(InventoryItemType.POWERUP_WARP, GetPowerupBuildingPosition(InventoryItemType.POWERUP_WARP));
        m_buildingPositions.Add(InventoryItemType.POWERUP_STICKY, GetPowerupBuildingPosition(InventoryItemType.POWERUP_STICKY));
    }

    /// <summary>
    /// Example: POWERUP_AIMLINE becomes Substring(7) = "_AIMLINE", then "VillageBuilding_AIMLINE".
    /// </summary>
    private Vector3 GetPowerupBuildingPosition(InventoryItemType in_type)
    {
        // get the powerup building name from InventoryItemType
        if (!InventoryItemTypeUtils.IsPowerUpType(in_type))
        {
            // Logs an error and returns zero for types that are not power-ups.
            LogUtils.ErrorLog("Error - type is not a powerup - " + in_type);
            return Vector3.zero;
        }

        string powerupName = in_type.ToString().Substring(k_powerupPrefix.Length).ToUpper();
        powerupName = k_buildingPrefix + powerupName;

        // GameObject.Find searches active objects by name.
        return GameObject.Find(powerupName).transform.position;
    }

    public void ExecuteCommand(Command in_command)
    {
        // A command with the flag unset does nothing.
        if(in_command.TryAwardZappar)
        {
            SceneSingleton<ZapparController>.GetInstance().ShowZapparRewards(ZapparRewardConfirmController.TextContent.ITEMS_AWARDED_AFTER_TUT,
                () =>
                {
                    // Fired once the Zappar reward display reports completion.
                    AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("Zappar_RewardsComplete");
                });
        }
    }
}
