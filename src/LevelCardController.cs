using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System;
using System.Linq;
using DG.Tweening;

// Manages the Level Card displayed
// The actual card itself is 3d, shown above the 3d mountain map (orthographically), and
// rendered with a perspective camera.
public class LevelCardController : MonoBehaviour, IPopup<LevelsListSystem.LevelInfo>, IPopupInternal
{
    // To make UI management easier, the level card is 3d.

    // The actual positioning of the whole object doesn't matter - only its world position -
    // but I find it helpful to have 0,0,0 local space as 'up' on the mountain.

    // So, the level card transform and the camera are translated in x.

    // By setting the level card's x position to 100, the camera is translated to x = 500.
    // By also dropping it down (to have origin closer to centre of the cylinder) and rotating it,
    // and using an isometric camera, we can make is fit over the mountain.

    // The camera below handles the rendering, including framing the level card so it is as big at possible.
    // The card itself moves in and out of frame.

    /// <summary>  
    ///   The unity animator for the Level Card. </summary>
    private Animator m_levelCardAnimator;

    /// <summary>  
    ///   The unity animation name for the turn animation. </summary>
    private const string k_turnAnim = "Turn";

    /// <summary>  
    ///   The unity animation name for the react animation. </summary>
    private const string k_reactAnim = "React";

    /// <summary>  
    ///   The unity name of the GameObject that holds the reward screen. </summary>
    private const string k_levelCardCanvas = "LevelCardCanvas";

    /// <summary>  
    ///   The unity name of the GameObject that holds the meshrenderer that is the card to frame. </summary>
    private const string k_woodPanelMesh = "WoodPanel_mesh";

    /// <summary>  
    ///   The unity name of the GameObject that holds the card camera. </summary>
    private const string k_levelCardCamera = "LevelCardCamera";

    /// <summary>  
    ///   The unity name of the GameObject that holds the 3d panel. </summary>
    private const string k_levelCardGOName = "LevelCard3DPanel";

    /// <summary>  
    ///   The unity name of the GameObject that handles the GO button. </summary>
    private const string k_goButtonName = "GoButton";

    /// <summary>  
    ///   The unity name of the GameObject that handles the Close button. </summary>
    private const string k_closeButtonName = "CloseButton";

    /// <summary>  
    ///   The unity name of the GameObject that handles the energy button. </summary>
    private const string k_energyButtonName = "EnergyHUDBar";

    /// <summary>  
    ///   The object name of a grey star object. </summary>
    private const string k_greyStarName = "StarGrey";

    /// <summary>  
    ///   The level card position when on screen. </summary>
    private const float k_cardOnScreenXPos  =   0.0f;

    /// <summary>  
    ///   The level card position when off screen. </summary>
    private const float k_cardOffScreenXPos =   100.0f;

    /// <summary>  
    ///   How long the card flip takes in seconds. </summary>
    private const float k_tweenTime =           0.5f;

    /// <summary>  
    ///   How much room to leave to the left and right of the framed level card, measured in the world. </summary>
    private const float k_framePadding =        2.5f;

    /// <summary>  
    ///   Cost to launch a level. </summary>
    public const int   k_launchLevelEnergyCost =     1;

    /// <summary>  
    ///   Controllers managing the stars. </summary>
    private LevelCardStarController[] m_starControllers;

    /// <summary>  
    ///   Controllers managing the star scrollers. </summary>
    private List<ScrollUVs> m_emptyStarUVScollers;

    /// <summary>  
    ///   WoF Controller. </summary>
    private WoFController m_wofController;

    /// <summary>  
    ///   How long between one star and the next appearing. </summary>
    private const float k_starStaggerTime =     0.3f;

    /// <summary>  
    ///   Reference to the UIController. </summary>
    private LevelCardUIController m_uiController;

    /// <summary>  
    ///   LevelInfo passed in from the LevelsListSystem. </summary>
    private LevelsListSystem.LevelInfo m_levelInfo;

    /// <summary>  
    ///   Out of energy panel that allows a player to refill energy. </summary>
    private EnergyRestockPanelController m_outOfEnergyPanel;

    /// <summary>  
    ///   Play Level button game object </summary>
    private GameObject m_goButtonGO;

    /// <summary>  
    ///   Energy button game object </summary>
    private GameObject m_energyButtonGO;

    /// <summary>  
    ///   Play Level Button. </summary>
    private Button m_goButton;

    /// <summary>  
    ///   Exit button. </summary>
    private Button m_exitButton;

    /// <summary>  
    ///   Reference to tihw Attention Seeker </summary>
    private UIAttentionSeeker m_goButtonAttentionSeeker;

    /// <summary>
    ///   Event triggered when the Level Card is showing. </summary>
    public event System.Action OnLevelCardShowing = () => { };

    /// <summary>
    ///   Event triggered when the Level Card is hiding. </summary>
    public event System.Action OnLevelCardDismissing = () => { };

    /// <summary>
    ///   Camera for the card. </summary>
    private Camera m_camera;

    /// <summary>
    ///   Controller for the blur image on the map. </summary>
    private BlurImageController m_blurController;

    /// <summary>
    ///   Scroll timers for the stars. </summary>
    private List<float> m_scrollTimers;

    /// <summary>
    ///   Card has been flipped and is revealed. </summary>
    private bool m_levelCardFlipped = false;

    // energy UI used ceremonies
    private EnergyUsedUICeremonyController m_energyUsedUICeremony;

    // Position of the level card when displayed
    private static readonly Vector3 k_worldSpacePos = new Vector3(500.0f, 0.0f, 0.0f);

    private void Awake()
    {
        // Find refs
        Maybe<GameObject> cardCamera             = GameObjectUtils.FindChildByName(transform.parent.gameObject, k_levelCardCamera);
        // The card camera stays off until a card is shown; IsVisible reports this flag, so
        // enabling it anywhere else makes the card count as visible.
        m_camera                                 = cardCamera.GetValue().GetComponent<Camera>();
        m_camera.enabled = false;

        // The level card greeble is positioned at the top of the mountain - translate it away from the mountain.
        m_camera.transform.parent.position       = k_worldSpacePos;

        m_blurController = GetComponent<BlurImageController>();

        // Find other references
        Maybe<Animator> animator                 = GameObjectUtils.FindComponentFromChildObject<Animator>(gameObject, k_levelCardGOName);
        // GetValue on these lookups assumes the named child exists; the prefab must keep these
        // exact object names.
        m_levelCardAnimator = animator.GetValue();

        m_wofController                          = GetComponent<WoFController>();

        Maybe<LevelCardUIController> uiController = GameObjectUtils.FindComponentFromChildObject<LevelCardUIController>(gameObject, k_levelCardCanvas);
        m_uiController                           = uiController.GetValue();

        // Reset the star controllers
        m_starControllers                        = GetComponentsInChildren<LevelCardStarController>();
        // Reset is called here as well as in each star's own Awake, because Awake order between
        // this object and its children is not fixed.
        for (int starContIndex = 0; starContIndex < m_starControllers.Length; ++starContIndex)
        {
            m_starControllers[starContIndex].Reset();
        }

        m_outOfEnergyPanel = gameObject.GetComponentInChildren<EnergyRestockPanelController>();

        // Move it off screen to the right
        transform.DOLocalMoveX(k_cardOffScreenXPos, 0.0f);

        m_energyUsedUICeremony = gameObject.GetComponentInChildren<EnergyUsedUICeremonyController>();

        // ~~~~~~~~
        // UI BUTTONS
        // ~~~~~~~~
        Maybe<GameObject> energyUsed = GameObjectUtils.FindChildByName(gameObject, k_energyButtonName);
        m_energyButtonGO = energyUsed.GetValue();

        Maybe<GameObject> playGame = GameObjectUtils.FindChildByName(gameObject, k_goButtonName);
        m_goButtonGO = playGame.GetValue();
        m_goButton = m_goButtonGO.GetComponent<Button>();
        m_goButtonAttentionSeeker = m_goButtonGO.GetComponent<UIAttentionSeeker>();

        Maybe<GameObject> exitGame = GameObjectUtils.FindChildByName(gameObject, k_closeButtonName);
        m_exitButton = exitGame.GetValue().GetComponent<Button>();
        // ~~~~~~~~
        // END UI BUTTONS
        // ~~~~~~~~

        // UV Scrolling for the stars
        ScrollUVs[] allScrollers = gameObject.GetComponentsInChildren<ScrollUVs>();

        m_scrollTimers = new List<float>();
        m_emptyStarUVScollers = new List<ScrollUVs>();
        for (int scrollCounter = 0; scrollCounter < allScrollers.Length; ++scrollCounter)
        {
            // Only scrollers whose object name contains the grey star name take part in the shine
            // cycle, and each gets one matching timer slot, so m_scrollTimers and
            // m_emptyStarUVScollers must stay the same length and order.
            if (allScrollers[scrollCounter].name.Contains(k_greyStarName) == true)
            {
                ScrollUVs currentScroller = allScrollers[scrollCounter];
                currentScroller.enabled = false;
                currentScroller.ResetOffset();
                m_emptyStarUVScollers.Add(currentScroller);
                // A timer of -1 marks the scroller as idle; Update only ticks timers above zero.
                m_scrollTimers.Add(-1.0f);
            }
        }

        // this start star is FX using timers
        EnableGreyStarShine(false);

        // Put it off screen for now.
        TweenLevelCardX(k_cardOffScreenXPos, 0.0f);
    }

    private void Start()
    {
        // disable all buttons by default
        DisableAllButtons();

        m_outOfEnergyPanel.transform.parent.gameObject.SetActive(false);
    }

    public void OnShow(LevelsListSystem.LevelInfo in_levelInfo)
    {
        ShowLevelCard(in_levelInfo);
    }

    public void OnGainFocus()
    {
        EnableAllButtons();
    }

    public void OnLoseFocus()
    {
        DisableAllButtons();
    }

    public bool AllowDismissal()
    {
        return true;
    }

    public bool AllowShow()
    {
        return true;
    }

    public void OnDismiss()
    {
        DismissLevelCard(false);
    }

    private void OnOutOfEnergyPanelClosed(int in_energyAdded)
    {
        m_outOfEnergyPanel.OnClosed -= OnOutOfEnergyPanelClosed;

        //re-enable store access
        m_outOfEnergyPanel.EnableStoreAccess(true);

        m_uiController.OnReturnFromEnergyRestock(in_energyAdded);
    }

    private void EnableGreyStarShine(bool show)
    {
        for (int scrollCtr = 0; scrollCtr < m_emptyStarUVScollers.Count; ++scrollCtr)
        {
            // Stop the star animation if any
            ScrollUVs scroller = m_emptyStarUVScollers[scrollCtr];
            // Every scroller is stopped and its timer cleared before any new schedule, so showing
            // twice does not leave two cycles running on one star.
            scroller.enabled = false;
            scroller.ResetOffset();
            m_scrollTimers[scrollCtr] = -1.0f;

            // If it needed, delay establishing the actual animation by the appropriate, schedule amount
            if (show == true)
            {
                // The index is copied so each scheduled lambda keeps its own value rather than the
                // loop variable. Stars start roughly 0.7 seconds apart, for example at 0, 0.7 and
                // 1.4 seconds for three stars.
                int scrollerIndex = scrollCtr;
                // Callbacks scheduled here are not cancelled by a later hide, so a shine started
                // just before dismissal can still switch a scroller on.
                StartCoroutine(CoroutineUtils.Schedule(scrollerIndex * 0.70000005f,
                    () =>
                {
                    scroller.ResetOffset();
                    scroller.enabled = true;
                    // Arming the timer hands the scroller over to Update, which then keeps
                    // toggling it for as long as the timer stays positive.
                    m_scrollTimers[scrollerIndex] = k_tweenTime;
                }));
            }
        }
    }

    private void TweenLevelCardX(float destinationX, float time, System.Action completeAction = null)
    {
        // Tween in the x position.
        transform.DOLocalMoveX(destinationX, time).SetUpdate(true)
            .OnComplete(() =>
        {
            if (completeAction != null)
            {
                completeAction();
            }
        });
    }

    private bool IsShown()
    {
        // Exact float comparison works because the on-screen tween ends exactly on
        // k_cardOnScreenXPos, which is zero.
        return transform.localPosition.x == 0.0f;
    }

    /// <summary>
    /// Transition go button to disabled with animation
    /// </summary>
    /// <param name="in_immediateHide"> Flag: hide the button instantly rather than animated </param>
    private void HideGoButton(bool in_immediateHide = false)
    {
        if (in_immediateHide)
        {
            m_goButtonGO.transform.localScale = Vector3.zero;
        }
        else
        {
            m_goButtonGO.transform.DOScale(0, k_tweenTime);
        }

        //stop attracting attention from player
        m_goButtonAttentionSeeker.Stop();
    }

    /// <summary>
    /// Transition energy button to disabled with animation
    /// </summary>
    private void HideEnergyButton()
    {
        // The energy button has no show path here; once hidden it stays at zero scale.
        m_energyButtonGO.transform.localScale = Vector3.zero;
    }

    public void DismissLevelCard(bool in_killCard)
    {
        m_uiController.DisableCloseButton();
        // The panel's parent is deactivated at once, while the card slides out afterwards over
        // k_tweenTime.
        m_outOfEnergyPanel.EnableStoreAccess(false, true);
        m_blurController.ShowBlur(false);
        m_outOfEnergyPanel.transform.parent.gameObject.SetActive(false);

        TweenLevelCardX(k_cardOffScreenXPos, k_tweenTime,
            () =>
        {

            // Cleanup runs only after the slide-out finishes, so the stars, camera and shine stay
            // visible during the tween.
            if (m_starControllers != null)
            {
                for (int starContIndex = 0; starContIndex < m_starControllers.Length; ++starContIndex)
                {
                    m_starControllers[starContIndex].Reset();
                }
            }

            m_camera.enabled = false;
            EnableGreyStarShine(false);

            if (SceneSingleton<LevelMarkersSystem>.GetInstance() != null)
            {
                SceneSingleton<LevelMarkersSystem>.GetInstance().EnableLevelSelection(true);
            }

            if (in_killCard == true)
            {
                // Only a dismissal asked to kill the card reaches the wheel data; OnDismiss always
                // passes false.
                AppSingleton<WoFDataSystem>.GetInstance().KillLevelCard();
            }

            //generic event "Level Card Dismissed"
            AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("LevelCardDismissed");

            //level-specific event "Level {0} Card Dismissed with highest level {1}"
            Maybe<LevelsListSystem.LevelInfo> highestUnlockedLevelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(m_levelInfo.IslandName);
            // The per-level event fires only when a highest unlocked level exists on this island.
            if (highestUnlockedLevelInfo.HasValue())
            {
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("LevelCardDismissedWithHighestLevel_" + highestUnlockedLevelInfo.GetValue().ToIslandNameLevelIndexString());
            }
        });

        if (SceneSingleton<MapStreamingSystem>.GetInstance() != null)
        {
            SceneSingleton<MapStreamingSystem>.GetInstance().EnableScrolling(true);
        }

        m_uiController.Reset();

        // This pops the analytics entry that ShowLevelCard pushes, so shows and dismissals must
        // stay paired.
        AppSingleton<AnalyticsEventSystem>.GetInstance().SelectivelyPopUIStack(AnalyticsEventSystem.UIScreen.LEVEL_CARD);

        // Call out the system that the level card is hiding
        OnLevelCardDismissing();
    }

    public void ShowOnlyWoF(LevelsListSystem.LevelInfo in_LevelInfo, System.Action in_completeAction = null)
    {
        // Flipping first sets m_levelCardFlipped, which suppresses the React animation and keeps
        // the store button non-interactable on focus.
        PlayLevelCardFlipAnimation();

        m_levelInfo = in_LevelInfo;
        m_camera.enabled = true;
        HideGoButton(true);
        HideEnergyButton();

        // The card waits 0.6 seconds of unscaled time, which matches the flip delay used by
        // HideButtons in DisplayWheelOfFortune, before sliding in.
        StartCoroutine(CoroutineUtils.ScheduleUnscaled(this, 0.6f,
            () =>
        {
            TweenLevelCardX(k_cardOnScreenXPos, k_tweenTime,
                () =>
            {
                if (in_completeAction != null)
                {
                    in_completeAction();
                }
            });
        }));
    }

    public void RefreshText()
    {
        if (m_levelInfo != null)
        {
            m_uiController.SetLevelTitleText(AppSingleton<LocalisationSystem>.GetInstance().GetLevelNumText(m_levelInfo.ProgressNumber));
        }
    }

    private void ShowLevelCard(LevelsListSystem.LevelInfo in_levelInfo)
    {
        m_camera.enabled = true;
        m_blurController.ShowBlur(true);

        // activate parent of panel
        m_outOfEnergyPanel.transform.parent.gameObject.SetActive(true);

        m_outOfEnergyPanel.EnableStoreAccess(true, true);

        SceneSingleton<MapStreamingSystem>.GetInstance().EnableScrolling(false);
        SceneSingleton<LevelMarkersSystem>.GetInstance().EnableLevelSelection(false);

        // Move the level card in
        TweenLevelCardX(k_cardOnScreenXPos, k_tweenTime,
            () =>
        {
            // The highest rank sets how many stars play, so it must not exceed
            // m_starControllers.Length or indexing throws.
            int starsShown = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestRankForLevel(in_levelInfo);
            for (int starIndex = 0; starIndex < starsShown; ++starIndex)
            {
                // Stars start k_starStaggerTime apart, for example at 0, 0.3 and 0.6 seconds for
                // three stars. Every star triggers React when it finishes, so the animation
                // restarts once per star.
                m_starControllers[starIndex].PlayTranslationInAnim(k_starStaggerTime * starIndex,
                    () =>
                {
                    // We need the last star animation stopped to have a concept of when to end the diagonal shine
                    PlayLevelCardReactAnimation();
                });
            }

            EnableGreyStarShine(true);
            m_uiController.EnableCloseButton();

            //generic event "Level Card Shown"
            AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("LevelCardShown");

            //level-specific event "Level {0} Card Shown with highest level {1}"
            Maybe<LevelsListSystem.LevelInfo> highestUnlockedLevelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(in_levelInfo.IslandName);
            if (highestUnlockedLevelInfo.HasValue())
            {
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("LevelCardShownWithHighestLevel_" + highestUnlockedLevelInfo.GetValue().ToIslandNameLevelIndexString());
            }
        });

        // These setup steps run right away, before the slide-in callback, so the card's text and
        // icons are filled in while it moves.
        m_levelInfo = in_levelInfo;
        m_uiController.SetLevelTitleText(NamedFormatter.Inject(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("LEVEL_TEXT"), "number", m_levelInfo.ProgressNumber));
        m_uiController.SetupLeaderboardDisplay(m_levelInfo.LevelName);
        m_uiController.SetBestScoreText(AppSingleton<LevelProgressSystem>.GetInstance().GetHighestScoreForLevel(m_levelInfo));

        LevelConfig config = LevelConfigUtil.Load(m_levelInfo.LevelName);
        ObjectiveUtils.ObjectiveTypes lastObjectiveType = ObjectiveUtils.ObjectiveTypes.NONE;
        // Room numbers passed to the objective loader start at 1, while the loop index starts at
        // 0.
        for (int i = 0; i < config.GetNumberRooms(); i++)
        {
            Maybe<RoomObjectiveData> objData = ObjectiveUtils.LoadObjectiveForRoom(m_levelInfo.LevelName, i + 1);
            if (objData.HasValue())
            {
                lastObjectiveType = objData.GetValue().ObjectiveType;

                // The target keys are read with GetValue, so any room that has objective data must
                // also provide display name keys.
                foreach (string targetKey in objData.GetValue().GetTargetDisplayNameKeys().GetValue())
                {
                    m_uiController.AssignObjectiveIcon(lastObjectiveType, targetKey);
                }
            }
        }

        // The wheel is initialised on every show so that a later PlayLevel spins for this level.
        m_wofController.Init(m_levelInfo);

        AppSingleton<AnalyticsEventSystem>.GetInstance().PushToUIStack(AnalyticsEventSystem.UIScreen.LEVEL_CARD);

        // Call out the system that the level card is showing
        OnLevelCardShowing();
    }

    private void Update()
    {
        // Tick the star manager to maintain the scheduled (hacky) UV animation.
        float deltaTime = Time.getDeltaTime(Time.Channel.APP);
        // Each shine cycles through two phases, 0.5 seconds enabled (k_tweenTime) and 2.5 seconds
        // disabled (k_framePadding), reusing those constants as durations.
        for (int timerIndex = 0; timerIndex < m_scrollTimers.Count; ++timerIndex)
        {
            if (m_scrollTimers[timerIndex] > 0.0f)
            {
                m_scrollTimers[timerIndex] -= deltaTime;

                if (m_scrollTimers[timerIndex] <= 0.0f)
                {
                    ScrollUVs currentScroller = m_emptyStarUVScollers[timerIndex];
                    currentScroller.ResetOffset();
                    if (currentScroller.enabled == true)
                    {
                        currentScroller.enabled = false;
                        m_scrollTimers[timerIndex] = k_framePadding;
                    }
                    else
                    {
                        currentScroller.enabled = true;
                        m_scrollTimers[timerIndex] = k_tweenTime;
                    }
                }
            }
        }
    }

    private void PlayLevelCardFlipAnimation()
    {
        m_levelCardAnimator.Play(k_turnAnim, 0, 0.0f);
        m_levelCardFlipped = true;
    }

    private void PlayLevelCardReactAnimation()
    {
        // if we flipped the card we need to destory this
        if (!m_levelCardFlipped)
        {
            // React is skipped once the card has been flipped for the wheel; nothing in this class
            // sets m_levelCardFlipped back to false.
            m_levelCardAnimator.Play(k_reactAnim, 0, 0.0f);
        }
    }

    /// <summary>
    /// Enable All Buttons on the LevelCard
    /// </summary>
    public void EnableAllButtons()
    {
        m_goButton.interactable = true;
        m_exitButton.interactable = true;
        m_outOfEnergyPanel.EnableStoreAccess(true);

        // After a flip, regaining focus keeps the store button disabled while other buttons come
        // back.
        if (m_levelCardFlipped)
        {
            m_outOfEnergyPanel.SetStoreButtonInteractable(false);
        }
    }

    /// <summary>
    /// Disable all buttons on the LevelCard
    /// </summary>
    public void DisableAllButtons()
    {
        m_goButton.interactable = false;
        m_exitButton.interactable = false;
        m_outOfEnergyPanel.EnableStoreAccess(false);
    }

    public void PlayLevel()
    {
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("SagaMap_LevelLaunched");

        // if WoF can and should roll, do so
        if (AppSingleton<WoFDataSystem>.GetInstance().ShouldSpinOnLevel(m_levelInfo) == true)
        {
            AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("WheelOfFortuneStarted");
            DisplayWheelOfFortune();
        }
        else
        {
            ProgressToLevel();
        }
    }

    private void ProgressToLevel()
    {
        // Call for the loading screen
        Maybe<ThemeTypes.Theme> theme = AppSingleton<LevelsListSystem>.GetInstance().GetThemeOfLevel(m_levelInfo.LevelName);
        // The beach track plays if the level has no theme.
        AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack(AppSingleton<AudioSystem>.GetInstance().GetLevelMusicTrackToPlay(theme.GetValueOrDefault(ThemeTypes.Theme.BEACH)), 4.0f, 1.75f);
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("SagaMapExited");
        AppSingleton<SceneLoadSystem>.GetInstance().LoadLevel(m_levelInfo.LevelName);
    }

    private void DisplayWheelOfFortune()
    {
        PlayLevelCardFlipAnimation();
        HideGoButton();
        m_uiController.HideButtons(0.6f);

        //disable store access while WoF spinning
        m_outOfEnergyPanel.EnableStoreAccess(true);
        m_outOfEnergyPanel.SetStoreButtonInteractable(false);

        m_wofController.RequestSpinWheel(ProgressToLevel);

    }

    private void FrameLevelCard()
    {
        // Make it as big as we can.
        Maybe<GameObject> cardCameraObj  = GameObjectUtils.FindChildByName(transform.parent.gameObject, k_levelCardCamera);
        Camera cardCamera                = cardCameraObj.GetValue().GetComponent<Camera>();

        // The actual UI component that is the background
        Maybe<GameObject> meshRendererObj  = GameObjectUtils.FindChildByName(gameObject, k_woodPanelMesh);

        // The card and camera are zeroed first so that the mesh bounds are measured in a known
        // pose.
        transform.localPosition = Vector3.zero;
        cardCamera.transform.localPosition = Vector3.zero;

        MeshRenderer woodMeshRenderer      = meshRendererObj.GetValue().GetComponent<MeshRenderer>();
        float halfFOV                            = CameraUtils.GetHorizontalFieldOfView(cardCamera) * 0.5f;

        halfFOV                                 *= Mathf.Deg2Rad;

        // Pad it out slightly
        float halfWidth                          = k_framePadding + (0.5f * woodMeshRenderer.bounds.size.x);
        // distance = halfWidth / tan(halfFOV). For example, a 10 unit panel with a 60 degree
        // horizontal FOV gives 7.5 / tan(30°), about 13.
        float distanceToPanel                    = halfWidth / (Mathf.Tan(halfFOV));

        // The card is left off-screen at the framing depth, ready for the x tween.
        transform.localPosition = new Vector3(k_cardOffScreenXPos, 0.0f, -distanceToPanel);
    }

    public void DisplayOutOfEnergy()
    {
        // The handler removes itself when the panel closes, so each call adds exactly one
        // subscription.
        m_outOfEnergyPanel.OnClosed += OnOutOfEnergyPanelClosed;

        SceneSingleton<PopupManager>.GetInstance().PushImmediate(m_outOfEnergyPanel, k_launchLevelEnergyCost);
    }

    public bool IsVisible()
    {
        return m_camera.enabled;
    }

    public void PlayEnergyCeremony(System.Action in_onComplete)
    {
        m_energyUsedUICeremony.PlayEnergyUseCeremony(in_onComplete);
    }

    private void OnDestroy()
    {
        if (m_outOfEnergyPanel != null)
        {
            m_outOfEnergyPanel.OnClosed -= OnOutOfEnergyPanelClosed;
        }
    }

    /// <summary>
    /// Requests the download of the level for this Card, if download on demand has been enables
    /// </summary>
    private void RequestLevelAssets()
    {
        AppSingleton<ContentTriggeringSystem>.GetInstance().RequestSagaMapLevelBundleDownload(m_levelInfo);
    }
    
    /// <summary>
    /// Checks with the AssetDownloadingDialog if this items download status
    /// </summary>
    /// <param name="in_onReady"> callback for when asset is available to utilize </param>
    public AssetDownloadGatingDialog.State CheckContentGating(System.Action in_onReady)
    {        
        AssetDownloadGatingDialog.State state = AssetDownloadGatingDialog.State.READY;

        // We don't care about levels which are in the base application - they are never gated.
        if( LevelsListSystem.BaseApplicationContainsLevel( m_levelInfo.LevelName ) == false )
        {
            // Level keys are lower-cased before gating. Levels that ship in the base application
            // are always treated as READY.
            state = AppSingleton<AssetDownloadGatingDialog>.GetInstance().TryToGateForKeys(new string[]{m_levelInfo.LevelName.ToLower()}, () => { }, in_onReady);
        }

        return state;
    }
    
    /// <summary>
    /// Called when back button clicked on android - returns true if level card closed by the call
    /// </summary>
    public bool HandleBackButtonPress()
    {
        return false;
    }
}
