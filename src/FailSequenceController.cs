/*
 * Drives the level-fail screen. After a short delayed init it caches its UI references and hides
 * itself; Activate then runs a small state machine that either offers a revive popup or shows the
 * fail panels with a retry button. ChangeState is the hub: ACTIVATE picks SHOW_REVIVE while the
 * revive count is below the permitted number, otherwise SHOW_FAIL, and closing the revive popup
 * falls back to SHOW_FAIL. A revive goes through OnReviveChoiceMade to OnRevivePressed or
 * OnReviveWatched, both ending in PerformRevive, which slides the currency bars away and hands
 * control to the lose state and the revive cutscene. Retry spends energy or opens the energy
 * restock popup, whose close callback retries again when energy was added.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Scene-scoped singleton. The revive counters are never reset in this class, so the revive limit
/// and the price increments build up over the life of the instance.
/// </summary>
public class FailSequenceController : SceneSingleton<FailSequenceController>
{
    // Node/path constants

    private const float k_offScreenX = 0;
    /// <summary>
    /// Duration of the premium bar slide-in on ACTIVATE and of both bars sliding back in
    /// PerformRevive; the energy bar slide-in under SHOW_FAIL uses its own literal 0.5f.
    /// </summary>
    private const float k_panelMoveDuration = 0.5f;

    private const float k_vignetteFadeInTime = 0.8f;

    /// <summary>
    /// Public, unlike its neighbours, so other classes can read how long FadeOutVignette takes.
    /// </summary>
    public const float k_vignetteFadeOutTime = 1.5f;

    /// <summary>
    /// Length of the fade that takes the darken overlay from 55% black to transparent in
    /// FlashScreenDarkenEffect.
    /// </summary>
    private const float k_fullscreenDarkenFadeOutTime = 0.05f;

    private const string k_cameraName = "FailCamera";

    private const string k_levelNameLabel = "LevelLabel";
    private const string k_reviveCostLabel = "PriceBacking/PriceLabel";

    /// <summary>
    /// Looked up under m_failLowerPanel, not under this transform.
    /// </summary>
    private const string k_retryCostLabel = "PriceLabel";

	/// <summary>
	/// These panel paths are resolved with FindChild, relative to this object's transform.
	/// </summary>
	private const string k_revivePanel = "UIRoot/Canvas/RevivePanel";
    private const string k_failTitlePanel = "UIRoot/Canvas/FailTitlePanel";
    private const string k_failLowerPanel = "UIRoot/Canvas/FailLowerPanel";
    private const string k_energyPanel = "UIRoot/Canvas/EnergyHUDBar";
    private const string k_premiumPanel = "UIRoot/Canvas/PremiumHUDBar";

    /// <summary>
    /// The ReviveAnimation paths are resolved with GameObject.Find, which searches the whole scene
    /// and only finds active objects, so they must be active when InitUI runs; InitUI hides them
    /// afterwards.
    /// </summary>
    private const string k_vignettePath = "ReviveAnimation/VignetteCanvas/Vignette";
    private const string k_effectPath = "ReviveAnimation/lightningEffect";

    private const string k_fullscreenDarkenCanvas = "ReviveAnimation/FullscreenDarkenCanvas";

    private const string k_freeText = "RetryButton/Free";
    private const string k_pricePanel = "RetryButton/Price";
    /// <summary>
    /// Path relative to m_failLowerPanel.
    /// </summary>
    private const string k_retryButton = "RetryButton";
    private const string k_fontInlineCurrencyAsset = "UIAtlases/SharedUI/SharedUI";

    private const string k_rainParticlesName = "ParticleEffects/Rain/CFXM2_RainHeavy";

    /// <summary>
    /// Invoke looks up the method by this string, so it must match the InitDelay method name
    /// exactly.
    /// </summary>
    private const string k_initDelayFunctionName = "InitDelay";
    private const float k_initDelayTime = 0.1f;

    // Internal data
    private SequenceState m_state;

    private Transform m_failTitlePanel;
    private Transform m_failLowerPanel;
    /// <summary>
    /// Start positions of the two HUD bars, read before any tween runs; PerformRevive tweens the
    /// bars back to these after they were slid to anchored zero.
    /// </summary>
    private Vector2 m_energyOffScreen;
    private Vector2 m_PremiumOffscreen;

    private RectTransform m_energyPanel;
	private RectTransform m_premiumPanel;


    private TMP_Text m_levelLabel;
    private TextMeshProUGUI m_retryCostLabel;
    private TextMeshProUGUI m_retryButtonLabel;

	private EnergyRestockPanelController m_energyPanelController;

    private RevivePanelController m_revivePanelController;
	private int m_numberTotalRevives = 0;
	private int m_numberPurchasedRevives = 0;

    private GameObject m_rainParticles;
    private Button m_retryButton;

    private TMP_SpriteAsset m_inlineCurrencyAsset;

    //For revive animation
    private GameObject m_vignette;
    /// <summary>
    /// Collected once in InitUI and faded together by FadeInVignette and FadeOutVignette.
    /// </summary>
    private Image[] m_vignetteImageParts;
    private GameObject m_reviveLightningEffect;
    private Image m_fullscreenDarken;

    private EnergyUsedUICeremonyController m_energyUsedUICeremony;

    //Constants
    private readonly Color k_offColour = new Color(1f, 1f, 1f, 0f);
    /// <summary>
    /// Black at 55% alpha, the starting colour of the darken flash.
    /// </summary>
    private readonly Color k_onBlackColour = new Color(0f, 0f, 0f, 0.55f);

    // Lifecycle
    void Start()
    {
		// Fetched in Start rather than in InitUI, so it is already set when the delayed init runs.
		m_energyPanelController = GetComponentInChildren<EnergyRestockPanelController>();

        //Transitioning the end of the status bar animation into our flow
        Invoke(k_initDelayFunctionName, k_initDelayTime);
    }

    /// <summary>
    /// Runs once, 0.1s after Start, through the Invoke call above.
    /// </summary>
    void InitDelay()
    {
        // Setup the UI
        ChangeState(SequenceState.INIT);
    }

    /// <summary>
    /// The object must be active before ChangeState, because SHOW_FAIL starts a coroutine and Unity
    /// cannot start coroutines on an inactive object.
    /// </summary>
    public void Activate()
    {
        gameObject.SetActive(true);

        //Subscribe to inputs
        SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Subscribe(InputSubscribers.k_UIScene, OnBackButton);

        ChangeState(SequenceState.ACTIVATE);
    }

    /// <summary>
    /// The InputSystem null check lets this run while the scene is being torn down.
    /// </summary>
    public void Deactivate()
    {
        if (SceneSingleton<InputSystem>.GetInstance() != null)
        {
            //Unsubscribe to inputs
            SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe(InputSubscribers.k_UIScene);
        }

        //Cancel coroutines and tweens
        m_failTitlePanel.DOKill(true);
        // DOKill(true) completes the scale tweens rather than stopping them midway; deactivating
        // the object next also stops the pending SHOW_FAIL coroutine.
        m_failLowerPanel.DOKill(true);

        gameObject.SetActive(false);
    }

    void InitUI()
    {
        // Setup persistent UI references
		var revivePanel = transform.FindChild(k_revivePanel);
		m_revivePanelController = revivePanel.GetComponent<RevivePanelController>();

        m_failLowerPanel = transform.FindChild(k_failLowerPanel);
        // Scaled to zero so the SHOW_FAIL tweens can pop both panels in from nothing.
        m_failLowerPanel.localScale = Vector3.zero;

        Transform retryCost = m_failLowerPanel.FindChild(k_retryCostLabel);
        var inlineCurrencyAsset = AppSingleton<TaggedResourceLoadSystem>.GetInstance().LoadUnmanagedResource<TMP_SpriteAsset>(k_fontInlineCurrencyAsset, ".asset");
        // If the asset fails to load, m_inlineCurrencyAsset stays null and that null is what the
        // revive popup receives.
        if (inlineCurrencyAsset.HasValue())
        {
            m_inlineCurrencyAsset = inlineCurrencyAsset.GetValue();
            var inlineGraphMan = retryCost.GetComponent<TMPro.InlineGraphicManager>();

            //These two lines are here to hide a bug in TMPro.  No matter what we do, the very
            // first time we add a new Sprite Asset we receive an error stating that it already
            // contains a Material.
            inlineGraphMan.enabled = false;
            inlineGraphMan.spriteAsset = inlineCurrencyAsset.GetValue();

            inlineGraphMan.enabled = true;
        }
        m_retryCostLabel = retryCost.GetComponent<TextMeshProUGUI>();


        m_failTitlePanel = transform.FindChild(k_failTitlePanel);
        m_failTitlePanel.localScale = Vector3.zero;

		m_retryButton = m_failLowerPanel.FindChild(k_retryButton).GetComponent<Button>();
        m_retryButtonLabel = m_retryButton.GetComponentInChildren<TextMeshProUGUI>();

        m_energyPanel = transform.FindChild(k_energyPanel).GetComponent<RectTransform>();
		m_premiumPanel = transform.FindChild(k_premiumPanel).GetComponent<RectTransform>();

        // Must run here, before any DOAnchorPos call moves the bars.
        m_energyOffScreen = m_energyPanel.anchoredPosition;
        m_PremiumOffscreen = m_premiumPanel.anchoredPosition;

        m_energyUsedUICeremony = m_energyPanel.GetComponent<EnergyUsedUICeremonyController>();

        m_levelLabel = m_failTitlePanel.FindChild(k_levelNameLabel).GetComponent<TMP_Text>();
		
        //Setup Level Label
        string levelLabelText = "ERROR";

        if (AppSingleton<LevelsListSystem>.GetInstance() != null)
		{
            LevelsListSystem.LevelInfo info = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());

            if (info != null)
            {
                //Convert to human-readable Level Number (add one)
                levelLabelText = (info.LevelIndex + 1).ToString();
            }
            else
            {
                LogUtils.ErrorLog("ERROR - No level info found");
            }
        }
        else
        {
            LogUtils.ErrorLog("ERROR - No Levels List System found");
        }

        // For a level whose LevelIndex is 4 this shows "Level 5".
        SetLevelLabel("Level " + levelLabelText);

        //Rain
		GameObject rain = AssetBundleLoaderSystem.LoadResource<GameObject>(k_rainParticlesName, ".prefab");
        // Instantiated once at the scene root and kept hidden until SetupFailLighting places it.
        m_rainParticles = Instantiate<GameObject>(rain);
        m_rainParticles.SetActive(false);

        //For revive animation
        m_vignette = GameObject.Find(k_vignettePath);

        // Passing false leaves out inactive Image children, so any part inactive at this point is
        // never faded.
        m_vignetteImageParts = m_vignette.GetComponentsInChildren<Image>(false);

       
        for (int i = 0; i < m_vignetteImageParts.Length; i++)
        {
            // Alpha is zeroed before hiding, so the first FadeInVignette tweens start from
            // transparent.
            m_vignetteImageParts[i].color = k_offColour;
        }
        m_vignette.SetActive(false);

        m_reviveLightningEffect = GameObject.Find(k_effectPath);
        m_reviveLightningEffect.SetActive(false);

        GameObject darkenScreen = GameObject.Find(k_fullscreenDarkenCanvas);
        darkenScreen.SetActive(false);
        // The Image is taken after the canvas is hidden; the reference stays valid, and
        // FlashScreenDarkenEffect reactivates the object itself.
        m_fullscreenDarken = darkenScreen.GetComponent<Image>();
    }

    void SetLevelLabel(string in_levelName)
    {
        m_levelLabel.text = (in_levelName);
    }


    public void SetupFailLighting(Vector3 in_birdPosition)
    {
        m_rainParticles.SetActive(true);
        // Moves the rain to the bird so the effect plays where the bird failed.
        m_rainParticles.transform.position = (in_birdPosition);
    }


    /// <summary>
    /// Each call sets m_state first; ACTIVATE then calls this method again, so m_state ends as
    /// SHOW_REVIVE or SHOW_FAIL and never stays at ACTIVATE.
    /// </summary>
    void ChangeState(SequenceState in_state)
    {
        m_state = in_state;

        switch (m_state)
        {
            case SequenceState.INIT:
                InitUI();
                // INIT leaves the whole screen hidden until Activate turns it back on.
                gameObject.SetActive(false);
                break;
            case SequenceState.ACTIVATE:
				SceneSingleton<UILevelHUDController>.GetInstance().HideUpperHUD();
				m_premiumPanel.DOAnchorPos(Vector2.zero, k_panelMoveDuration);

				// The CanvasGroup is optional; without one, only the slide-in happens.
				CanvasGroup cg = m_premiumPanel.GetComponent<CanvasGroup>();
				if (cg != null)
				{
					cg.interactable = true;
					cg.blocksRaycasts = true;
				}
				
                // Example: with 1 permitted revive, the first fail shows the revive offer (0 < 1);
                // after one revive the count is 1, so the next fail goes straight to SHOW_FAIL.
                if (m_numberTotalRevives < GeneralEconomyMetadata.GetNumberPermittedRevives())
                {
                    ChangeState(SequenceState.SHOW_REVIVE);
                }
                else
                {
					ChangeState(SequenceState.SHOW_FAIL);
                }
                break;
            case SequenceState.SHOW_REVIVE:
				SceneSingleton<CutsceneManager>.GetInstance().Request(CutsceneManager.Name.ASK_REVIVE, null);
                m_energyPanelController.EnableStoreAccess(true, false);

				// The popup gets the current cost, the currency sprite asset, OnReviveChoiceMade
				// for the button result and OnRevivePanelHidden for when it closes.
				SceneSingleton<PopupManager>.GetInstance().Push<int, TMP_SpriteAsset, System.Func<int, bool>, System.Action<int>>(
                    m_revivePanelController, PopupManager.Priority.HIGH, GetReviveCost(), m_inlineCurrencyAsset, OnReviveChoiceMade, OnRevivePanelHidden);
                break;
            case SequenceState.SHOW_FAIL:
                // When this cutscene ends it calls the lose state's TriggerNextState.
                SceneSingleton<CutsceneManager>.GetInstance().Request(CutsceneManager.Name.FAIL_SEQUENCE, SceneSingleton<ReviewLoseState>.GetInstance().TriggerNextState);

                // Re-enabled here because OnReplayClicked disables the button once energy is
                // spent.
                m_retryButton.interactable = true;
                // Builds TextMeshPro rich text: the retry energy cost followed by an inline sprite
                // tag for the energy icon, drawn from the sprite asset set in InitUI.
                m_retryCostLabel.text = string.Format("{0} <sprite={1}>", GeneralEconomyMetadata.GetRetryEnergyRequirement(), InventoryItemTypeUtils.k_inventorySpriteKeys[(int)InventoryItemType.ENERGY]);

                //Make sure Bird Selection/Play Button is hidden (unless reviving!)
                SceneSingleton<UIBirdSelectionController>.GetInstance().SetPanelDisplay(UIBirdSelectionController.DisplayOption.HIDDEN);
                SceneSingleton<UIPowerupSelectionController>.GetInstance().SetPanelDisplay(UIPowerupSelectionController.DisplayState.HIDDEN);

                //Ensure that extra moves isn't in progress
                SceneSingleton<CutsceneManager>.GetInstance().StopIfPlaying(CutsceneManager.Name.EXTRA_MOVE);

                //Show Fail panels
                StartCoroutine(CoroutineUtils.Schedule(2.5f, delegate ()
                {
                    m_energyPanel.DOAnchorPos(Vector2.zero, 0.5f);
                    m_failTitlePanel.DOScale(1f, 0.5f).SetEase(Ease.OutElastic);
                    m_failLowerPanel.DOScale(1f, 0.5f).SetEase(Ease.OutElastic).OnComplete(delegate ()
                    {
                        m_retryCostLabel.UpdateFontAsset();
                        m_retryButtonLabel.UpdateFontAsset();
                    });
                }));
                break;
        }
    }

    void RunBirdRevivedCeremony()
    {
        SceneSingleton<CutsceneManager>.GetInstance().Request(CutsceneManager.Name.REVIVE_BIRD, SceneSingleton<ReviewLoseState>.GetInstance().TriggerNextState);
    }

    /// <summary>
    /// Free while the player's highest unlocked level is below the intro level; otherwise base plus
    /// increment times purchased revives, e.g. base 10 and increment 5 after 2 purchases gives 20.
    /// GetValue assumes a highest unlocked level exists.
    /// </summary>
    int GetReviveCost()
    {
        var highestLevelIndex = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelOfAnyIsland().GetValue();
        var shouldReviveBeFree = highestLevelIndex.AbsoluteLevelIndex < GeneralEconomyMetadata.GetReviveCostIntroLevel(); // Revive is free because player has yet to discover

        return shouldReviveBeFree ? 0 :
            GeneralEconomyMetadata.GetReviveCostPremium() + GeneralEconomyMetadata.GetReviveCostPremiumIncrement() * m_numberPurchasedRevives;
    }


    /// <summary>
    /// Back is handled only while the revive offer is up, and is treated as a press of the popup's
    /// close button.
    /// </summary>
    private void OnBackButton()
    {
        switch (m_state)
        {
            case SequenceState.SHOW_REVIVE:
                OnReviveChoiceMade((int)RevivePanelController.Result.CLOSE_PRESSED);
                break;
        }
    }

    public void OnReplayClicked()
    {
        // Ignored while any popup is open, including the energy restock panel this method may
        // push.
        if (SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying())
        {
            return;
        }

        // Retrying the level has an energy cost
        if (InventoryStorageUtils.TryRemoveItem(AppSingleton<PlayerInventory>.GetInstance().GetStorage(), InventoryItemType.ENERGY, GeneralEconomyMetadata.GetRetryEnergyRequirement()))
        {
            // Disable all inputs until the replay has been initiated
            m_retryButton.interactable = false;
            // Kills every running tween in the game, not just this screen's.
            DG.Tweening.DOTween.KillAll();

            // Re-init all delegate objects (currently this is just the bird)
            SceneSingleton<ReviewLoseState>.GetInstance().OnReplayRequested();

            // Cancel the fail cutscene
            SceneSingleton<CutsceneManager>.GetInstance().StopIfPlaying(CutsceneManager.Name.FAIL_SEQUENCE);

            // Play the energy used ceremony
            m_energyUsedUICeremony.PlayEnergyUseCeremony(null);
        }
        else
        {
            // One-shot subscription: OnEnergyPanelClosed removes itself on the first close.
            m_energyPanelController.OnClosed += OnEnergyPanelClosed;
            SceneSingleton<PopupManager>.GetInstance().Push(m_energyPanelController, PopupManager.Priority.MEDIUM, GeneralEconomyMetadata.GetRetryEnergyRequirement());
        }
    }

    /// <summary>
    /// Every result, close included, first stops the last launched bird's stand-up coroutine, if
    /// there is a bird.
    /// </summary>
    bool OnReviveChoiceMade(int in_resultNum)
    {
        RevivePanelController.Result reviveResult = (RevivePanelController.Result)in_resultNum;

        Maybe<GameObject> currentBird = SceneSingleton<LauncherSystem>.GetInstance().GetLastUsedLaunchable();
        if (currentBird.HasValue())
            currentBird.GetValue().GetComponent<BirdController>().StopStandUpCoroutine();

        switch (reviveResult)
        {
            case RevivePanelController.Result.CLOSE_PRESSED:
            // Unknown results are treated as a close.
            default:
                return true;
            case RevivePanelController.Result.REVIVE_PRESSED:
                return OnRevivePressed();
            case RevivePanelController.Result.AD_WATCHED:
                return OnReviveWatched();
        }
    }
    /// <summary>
    /// The limit is checked again here, since the popup can report a press after the count has
    /// changed.
    /// </summary>
    bool OnRevivePressed()
    {
        bool success = false;

        if (m_numberTotalRevives < GeneralEconomyMetadata.GetNumberPermittedRevives())
        {
            Maybe<LevelsListSystem.LevelInfo> highestLevelIndex = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelOfAnyIsland();

            // Same test as in GetReviveCost; when it holds, the cost is 0 and
            // TrySpendPremiumCurrency is skipped by short-circuit.
            bool isBelowRevealLevel = highestLevelIndex.GetValue().AbsoluteLevelIndex < GeneralEconomyMetadata.GetReviveCostIntroLevel();

            int premiumCost = GetReviveCost();

            //Make sure we can afford it
            if (isBelowRevealLevel ||
                AppSingleton<PlayerInventory>.GetInstance().TrySpendPremiumCurrency(premiumCost, "ReviveBought"))
            {
                AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.BIRD_REVIVE_UI_REVIVED, premiumCost.ToString());
                // The purchased count goes up even for a free revive, so the first paid price
                // already includes those increments.
                m_numberPurchasedRevives++;
                m_numberTotalRevives++;

                PerformRevive();

                success = true;
            }
        }
        if (!success)
        {
            // A refused revice is not what happens here: when the limit is reached or currency is
            // short, this plays the close sound and returns false to the popup.
            AppSingleton<AudioSystem>.GetInstance().Play("CloseUI", 0f, 0);
        }

        return success;
    }
    /// <summary>
    /// An ad revive counts toward the limit but not toward the purchased count, so it does not
    /// raise the premium price.
    /// </summary>
    bool OnReviveWatched()
    {
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.BIRD_REVIVE_AD_REVIVED);
        m_numberTotalRevives++;
        PerformRevive();

        return true;
    }

    /// <summary>
    /// Reverses the fail presentation: bars slide back to their cached positions, the gameplay HUD
    /// returns, then the lose state is told before the ask cutscene stops and the revive cutscene
    /// starts.
    /// </summary>
    void PerformRevive()
    {
		m_energyPanel.DOAnchorPos(m_energyOffScreen, k_panelMoveDuration);
		m_premiumPanel.DOAnchorPos(m_PremiumOffscreen, k_panelMoveDuration);

        SceneSingleton<UIPowerupSelectionController>.GetInstance().SetPanelDisplay(UIPowerupSelectionController.DisplayState.FULL);
        SceneSingleton<UIBirdSelectionController>.GetInstance().SetPanelDisplay(UIBirdSelectionController.DisplayOption.BUTTON_ONLY);
        SceneSingleton<UILevelHUDController>.GetInstance().ShowScoreHUD();
        SceneSingleton<UILevelHUDController>.GetInstance().ShowObjectiveHUD();


        //Let the game know that the user has chosen to Revive
        SceneSingleton<ReviewLoseState>.GetInstance().OnReviveRequested();

        SceneSingleton<CutsceneManager>.GetInstance().StopIfPlaying(CutsceneManager.Name.ASK_REVIVE);

        RunBirdRevivedCeremony();
        m_rainParticles.SetActive(false);
    }

    /// <summary>
    /// Only CLOSE_PRESSED leads anywhere; other results already went through PerformRevive in
    /// OnReviveChoiceMade.
    /// </summary>
    void OnRevivePanelHidden(int in_resultNum)
    {
        RevivePanelController.Result reviveResult = (RevivePanelController.Result)in_resultNum;

        switch (reviveResult)
        {
            case RevivePanelController.Result.CLOSE_PRESSED:

                AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.BIRD_REVIVE_UI_CANCELLED);

                // If the user closes the Revive UI without reviving
                ChangeState(SequenceState.SHOW_FAIL);
                break;
        }
    }

    /// <summary>
    /// Like retry, it is blocked while a popup is open and kills all tweens before handing off to
    /// the lose state.
    /// </summary>
    public void OnReturnToMap()
    {
        if (SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying())
        {
            return;
        }

        DOTween.KillAll();

        // Re-init all delegate objects (currently this is just the bird)
        SceneSingleton<ReviewLoseState>.GetInstance().OnGoToMapPressed();

        // Cancel the fail cutscene
        SceneSingleton<CutsceneManager>.GetInstance().StopIfPlaying(CutsceneManager.Name.FAIL_SEQUENCE);

        // Restore the audio to a Map track appropriate to this level
        Maybe<ThemeTypes.Theme> themeForLevel = AppSingleton<LevelsListSystem>.GetInstance().GetThemeOfLevel(SceneLoadSystem.GetCurrentSceneName());
        // Falls back to the BEACH theme when the current scene has no theme entry.
        AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack(AppSingleton<AudioSystem>.GetInstance().GetSagaMapMusicTrackToPlay(themeForLevel.GetValueOrDefault(ThemeTypes.Theme.BEACH)), 2f, 0.5f);
    }

    public void OnPremiumBarPressed()
    {
        AppSingleton<AudioSystem>.GetInstance().Play("MenuOn", 0f, 0);
        SceneSingleton<StorefrontUISystem>.GetInstance().ShowStore();
    }

    System.Collections.IEnumerator LoadGiftUI()
    {
        yield break;
    }

    public void FadeInVignette()
    {
        m_vignette.SetActive(true);

        for (int i = 0; i < m_vignetteImageParts.Length; i++)
        {
            // SetUpdate(true) runs the fade on unscaled time, so it still animates while
            // Time.timeScale is 0.
            m_vignetteImageParts[i].DOFade(1f, k_vignetteFadeInTime).SetUpdate(true).SetEase(Ease.OutExpo);
        }
    }

    /// <summary>
    /// Only fades to transparent; the vignette object stays active until DisableEffects.
    /// </summary>
    public void FadeOutVignette()
    {
        for (int i = 0; i < m_vignetteImageParts.Length; i++)
        {
            m_vignetteImageParts[i].DOFade(0f, k_vignetteFadeOutTime).SetUpdate(true).SetEase(Ease.OutExpo);
        }
    }

    public void FlashScreenDarkenEffect()
    {
        m_fullscreenDarken.gameObject.SetActive(true);
        // Snaps to 55% black and fades out over k_fullscreenDarkenFadeOutTime; the overlay object
        // stays active until DisableEffects.
        m_fullscreenDarken.color = k_onBlackColour;

        m_fullscreenDarken.DOFade(0f, k_fullscreenDarkenFadeOutTime).SetUpdate(true);
    }

    public void FireLightningEffect(Vector3 in_position)
    {
        m_reviveLightningEffect.SetActive(true);
        m_reviveLightningEffect.transform.position = in_position;
    }

    public void DisableEffects()
    {
        m_fullscreenDarken.gameObject.SetActive(false);
        m_vignette.SetActive(false);
        m_reviveLightningEffect.SetActive(false);
    }

	/// <summary>
	/// Removes its own subscription first. A positive restock calls OnReplayClicked again, which
	/// either spends the energy or, if there is still too little, opens the panel once more.
	/// </summary>
	void OnEnergyPanelClosed(int in_energyRestocked)
	{
		m_energyPanelController.OnClosed -= OnEnergyPanelClosed;

		if (in_energyRestocked > 0)
		{
			OnReplayClicked();
		}
	}

    /// <summary>
    /// Clears the energy panel and input subscriptions, in case the singleton is released while
    /// they are still attached.
    /// </summary>
    public override void OnRelease()
    {
		if (m_energyPanelController != null)
		{
			m_energyPanelController.OnClosed -= OnEnergyPanelClosed;
		}

        if (SceneSingleton<InputSystem>.GetInstance() != null)
        {
            //Unsubscribe to inputs
            SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe(InputSubscribers.k_UIScene);
        }
    }

    private enum SequenceState
    {
        INIT,
        ACTIVATE,
        SHOW_REVIVE,
        SHOW_IAP,
        SHOW_FAIL,
    }
}
