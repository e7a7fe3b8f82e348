/*
 * Runs a popup panel that offers the player three ways to get energy: watching a reward ad, asking
 * friends through a request sub-panel, or a refill paid in premium currency (free below an intro
 * level). ShowPanel decides whether the refill is free, refreshes the heading, button states,
 * rewards and costs, then slides the panel in from the left; when that tween finishes,
 * ScaleElements builds a staggered list of Scaler tweens that Update advances every frame. The
 * button handlers set m_energyToAdd and ask PopupManager to dismiss the panel. OnDismiss, the
 * interface's dismissal hook, calls Hide, which slides the panel out to the right, shrinks the
 * elements, parks the panel back on the left and raises OnClosed with the energy gained. Update
 * also polls the inventory each frame, redrawing the button states when energy changes and
 * dismissing the panel once energy reaches the amount the level needs.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using DG.Tweening;
using System;
using UnityEngine.UI;

public class EnergyRestockPanelController : MonoBehaviour, IPopup<int>, IPopupInternal
{
    /// <summary>
    /// Object names and child paths resolved in Awake and in ScaleElements; renaming anything in
    /// the hierarchy breaks these lookups. The premium HUD bar and energy HUD bar names are
    /// searched under the parent object, not under this panel.
    /// </summary>
    private const string k_premiumHUDBarName = "PremiumHUDBar";
    private const string k_mainPanelObjectPath = "MainPanel";
    private const string k_requestEnergyPanelName = "RequestEnergyPanel";
    private const string k_energyBarHUDItem = "EnergyHUDBar";

    private const string k_mainEnergyIcon = "MainPanel/EnergyIcon";
    private const string k_closeButton = "MainPanel/CloseButton";
    /// <summary>
    /// Passed to AddDisableProgressDemand when the panel is shown and to
    /// RemoveDisableProgressDemand after it hides, so both calls must use the same key for the
    /// demand to balance.
    /// </summary>
    private const string k_disableProgressKey = "EnergyRestockPanelController";

    private const string k_headingTextObjectPath = "MainPanel/Heading/HeadingText";

    private const string k_upperBGObjectPath = "MainPanel/UpperBG";
    private const string k_timeRemainingTextObjectPath = "MainPanel/UpperBG/TextLineTime";
    private const string k_moreTimeTextObjectPath = "MainPanel/UpperBG/TextLine1";
    private const string k_moreTimeShadowObjectPath = "MainPanel/UpperBG/ShadowImage";

    private const string k_askButtonObjectPath = "MainPanel/AskPanel/AskButton";
    private const string k_askButtonTextObjectPath = "MainPanel/AskPanel/AskButton/Text";
    private const string k_askAmountImageObjectPath = "MainPanel/AskPanel/EnergyIcon";
    private const string k_energyIconAskPanelStarburstObjectPath = "MainPanel/AskPanel/EnergyIconStarburst";
    private const string k_askAmountObjectPath = "MainPanel/AskPanel/AskEnergyAmount";
    private const string k_askFBButtonObjectPath = "MainPanel/AskPanel/FBAskButton";

    private const string k_watchButtonObjectPath = "MainPanel/WatchPanel/WatchButton";
    private const string k_watchButtonTextObjectPath = "MainPanel/WatchPanel/WatchButton/Text";
    private const string k_tvIconObjectPath = "MainPanel/WatchPanel/TVIcon";
    private const string k_watchAmountObjectPath = "MainPanel/WatchPanel/WatchEnergyAmount";
    private const string k_watchAmountImageObjectPath = "MainPanel/WatchPanel/EnergyIcon";
    private const string k_energyIconWatchPanelStarburstObjectPath = "MainPanel/WatchPanel/EnergyIconStarburst";

    private const string k_lowerBGObjectPath = "MainPanel/LowerBG";
    private const string k_refillAmountTextObjectPath = "MainPanel/LowerBG/SpeechImage/Text";
    private const string k_redImageObjectPath = "MainPanel/LowerBG/Red";
    private const string k_refillButtonObjectPath = "MainPanel/LowerBG/RefillButton";
    private const string k_refillTextObjectPath = "MainPanel/LowerBG/RefillButton/Text";
    private const string k_energyIconLowerBGPath = "MainPanel/LowerBG/EnergyIcon";
    private const string k_energyIconLowerBGStarburstObjectPath = "MainPanel/LowerBG/EnergyIconStarburst";
    private const string k_premiumCostTextObjectPath = "MainPanel/LowerBG/PremiumCost";
    private const string k_premiumCostImageObjectPath = "MainPanel/LowerBG/PremiumCost/Image";
    private const string k_fullTextObjectPath = "MainPanel/LowerBG/FullText";
    /// <summary>
    /// These two are found by name anywhere below this object through FindChildByName, not by a
    /// MainPanel-relative path.
    /// </summary>
    private const string k_freePanelName = "FreeText";
    private const string k_speechBubble = "SpeechImage";
    private const string k_speechBubbleText = "SpeechImage/Text";

    /// <summary>
    /// Used for both the slide in and the slide out.
    /// </summary>
    private const float k_panelSlideDuration = 0.3f;
    /// <summary>
    /// Anchored position of the panel while on screen; IsShown compares against it exactly.
    /// </summary>
    private static readonly Vector2 k_onPos = Vector2.zero;

    /// <summary>
    /// Starts with an empty delegate so it can be invoked without a null check; it receives
    /// m_energyToAdd once the slide out has finished.
    /// </summary>
    public event Action<int> OnClosed = delegate {};

    private Transform m_mainEnergyIcon;
    private Transform m_closeButtonTransform;
    private UILocalisedTextSetter m_headingTextSetter;
    private TMP_Text m_moreInText;
    private TMP_Text m_timeRemainingText;
    private RectTransform m_panelTransform;
    private GameObject m_mainPanel;
    private GameObject m_upperBG;
    private GameObject m_freeText;
    private GameObject m_speechBubble;

    /// <summary>
    /// Premium price of the refill, set in UpdateRewardsAndCosts and spent in OnRefillPressed; it
    /// is 0 when the refill is free or energy is already at the limit.
    /// </summary>
    private int m_restockEnergyCost = 0;
    private int m_restockEnergyReward = 0;
    private int m_askEnergyReward = 0;
    private int m_watchEnergyReward = 0;
    /// <summary>
    /// Energy reported through OnClosed. Only successful watch and refill actions set it; closing
    /// and auto-dismissal reset it to 0, and OnDismiss treats 0 as a cancelled restock for
    /// analytics.
    /// </summary>
    private int m_energyToAdd = 0;
    /// <summary>
    /// Threshold passed to ShowPanel; Update dismisses the panel when the energy amount climbs from
    /// below it to at or above it.
    /// </summary>
    private int m_energyRequiredForLevel = 1;
    private RequestEnergyPanelController m_requestEnergyPanel;
    private Transform m_lowerBG;
    private TMP_Text m_premiumCost;
    private TMP_Text m_watchReward;
    private TMP_Text m_askReward;
    private TMP_Text m_refillButtonText;
    private TMP_Text m_refillAmountText;
    private Transform m_askEnergyIcon;
    private Transform m_watchEnergyIcon;
    private TMP_Text m_watchButtonText;

    /// <summary>
    /// Two screen widths left and right of the centre, measured once in Awake. The panel enters
    /// from the left, leaves to the right, and is then snapped back to the left.
    /// </summary>
    private float m_offscreenLeft;
    private float m_offscreenRight;
    /// <summary>
    /// Set in ShowPanel from the player's highest unlocked level; it makes the refill cost nothing
    /// and disables the watch and ask options.
    /// </summary>
    private bool m_isFree;
    /// <summary>
    /// True from the start of Hide until its slide out completes; while it is set, ShowPanel
    /// returns early, AllowShow refuses and Update skips auto-dismissal.
    /// </summary>
    private bool m_isClosing = false;

    /// <summary>
    /// Rebuilt by each ScaleElements call and stepped in Update. Clearing it drops any unfinished
    /// tweens, which leaves their transforms at whatever scale they had reached.
    /// </summary>
    private List<Scaler> m_scaleTweens = new List<Scaler>();

    private enum ScaleDirection
    {
        SHRINK = 0,
        GROW = 1
    }

    /// <summary>
    /// Energy amount seen on the previous frame; Update uses it to detect changes and the upward
    /// crossing of m_energyRequiredForLevel.
    /// </summary>
    private int m_previousEnergyAmount = 0;
    /// <summary>
    /// Energy limit minus the current amount, worked out in UpdateRewardsAndCosts; it can be 0 or
    /// negative when storage is full.
    /// </summary>
    private int m_energyToFill;

    private CanvasGroup m_premiumHUDBarGroup;
    private InventoryItemHUDController m_energyHUDController;
    private UIAttentionSeeker m_refillButtonAttentionSeeker;
    private Button m_refillButton;
    /// <summary>
    /// Public, so Unity serialises it and it can be set in the inspector. When true,
    /// EnableStoreAccess and SetStoreButtonInteractable leave the premium HUD bar untouched.
    /// </summary>
    public bool m_sharedPremiumBar = false;
    /// <summary>
    /// The current slide tween. It is killed before a new slide starts so show and hide cannot run
    /// at the same time, and it is cleared when a slide completes.
    /// </summary>
    private Tweener m_tweener;

    private void Awake()
    {
        m_panelTransform = GetComponent<RectTransform>();

        // FindChildByName returns a Maybe, and GetValueOrDefault(null) leaves the field null when
        // no child with that name exists.
        m_freeText = GameObjectUtils.FindChildByName(gameObject, k_freePanelName).GetValueOrDefault(null);
        m_speechBubble = GameObjectUtils.FindChildByName(gameObject, k_speechBubble).GetValueOrDefault(null);
        m_refillButtonAttentionSeeker = transform.FindChild(k_refillButtonObjectPath).GetComponent<UIAttentionSeeker>();
        m_mainPanel = transform.FindChild(k_mainPanelObjectPath).gameObject;
        // The visible content stays inactive until ShowPanel turns it on.
        m_mainPanel.SetActive(false);

        // Based on Screen.width at Awake time, so the offsets do not follow later changes in
        // resolution.
        m_offscreenLeft = Screen.width * -2.0f;
        m_offscreenRight = Screen.width * 2.0f;
        m_panelTransform.anchoredPosition = Vector2.right * m_offscreenLeft;

        m_headingTextSetter = transform.FindChild(k_headingTextObjectPath).GetComponent<UILocalisedTextSetter>();
        m_upperBG = transform.FindChild(k_upperBGObjectPath).gameObject;
        m_timeRemainingText = transform.FindChild(k_timeRemainingTextObjectPath).GetComponent<TMP_Text>();

        m_premiumCost = transform.FindChild(k_premiumCostTextObjectPath).GetComponent<TMP_Text>();
        m_watchReward = transform.FindChild(k_watchAmountObjectPath).GetComponent<TMP_Text>();
        m_watchEnergyIcon = transform.FindChild(k_watchAmountImageObjectPath);
        m_askReward = transform.FindChild(k_askAmountObjectPath).GetComponent<TMP_Text>();
        m_askEnergyIcon = transform.FindChild(k_askAmountImageObjectPath);
        m_refillButtonText = transform.FindChild(k_refillTextObjectPath).GetComponent<TMP_Text>();
        m_refillAmountText = transform.FindChild(k_refillAmountTextObjectPath).GetComponent<TMP_Text>();
        m_refillButton = transform.FindChild(k_refillButtonObjectPath).GetComponent<Button>();
        m_lowerBG = transform.FindChild(k_lowerBGObjectPath);
        Maybe<RequestEnergyPanelController> temp = GameObjectUtils.FindComponentFromChildObject<RequestEnergyPanelController>(gameObject, k_requestEnergyPanelName);
        m_requestEnergyPanel = temp.GetValue();
        // Shrinks the request sub-panel to zero over 0.1s so it starts hidden; OnAskPressed opens
        // it through its own ShowPanel.
        m_requestEnergyPanel.transform.DOScale(0.0f, 0.1f);
        m_watchButtonText = transform.FindChild(k_watchButtonTextObjectPath).GetComponent<TMP_Text>();
        // The premium bar and the energy HUD bar are looked up under this panel's parent, so the
        // panel has to sit next to them in the HUD hierarchy.
        Maybe<CanvasGroup> tempGroup = GameObjectUtils.FindComponentFromChildObject<CanvasGroup>(transform.parent.gameObject, k_premiumHUDBarName);
        m_premiumHUDBarGroup = tempGroup.GetValue();
        // Hides the premium bar at once (no fade) until the panel is shown.
        EnableStoreAccess(false, false);

        m_mainEnergyIcon = transform.FindChild(k_mainEnergyIcon);
        m_closeButtonTransform = transform.FindChild(k_closeButton);
        Maybe<InventoryItemHUDController> tempHUDItem = GameObjectUtils.FindComponentFromChildObject<InventoryItemHUDController>(transform.parent.gameObject, k_energyBarHUDItem);
        m_energyHUDController = tempHUDItem.GetValue();
    }

    private void Start()
    {
        m_watchButtonText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_WATCH");
        // Seeds the previous amount so the first Update does not see a change in energy.
        m_previousEnergyAmount = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY);

        // Shrink scalers run from 1 to 0 in 0.001s, so within the first frames the animated
        // children are at zero scale and ready to grow; the starbursts are zeroed directly.
        ScaleElements(ScaleDirection.SHRINK);
    }

    /// <summary>
    /// Both focus handlers refresh the three button states from the inventory; only the close
    /// button's interactable flag differs between them.
    /// </summary>
    public void OnGainFocus()
    {
        UpdateWatchButtonState();
        UpdateAskButtonState();
        UpdateRefillButtonState();
        m_closeButtonTransform.GetComponent<Button>().interactable = true;
    }

    public void OnLoseFocus()
    {
        UpdateWatchButtonState();
        UpdateAskButtonState();
        UpdateRefillButtonState();
        m_closeButtonTransform.GetComponent<Button>().interactable = false;
    }

    public void OnDismiss()
    {
        // Zero here means no watch or refill succeeded: the close button was used or Update
        // auto-dismissed the panel.
        if(m_energyToAdd == 0)
        {
            AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.ENERGY_RESTOCK_UI_CANCELLED);
        }
        AppSingleton<AudioSystem>.GetInstance().Play("CloseUI", 0f, 0);
        // OnClosed reads m_energyToAdd only after the slide out ends, then resets it so the next
        // showing starts from zero.
        Hide(()=>{
            OnClosed(m_energyToAdd);
            m_energyToAdd = 0;
        });
    }

    public void OnShow(int in_energyCost)
    {
        ShowPanel(in_energyCost);
    }

    public bool AllowDismissal()
    {
        return true;
    }

    public bool AllowShow()
    {
        IPopupInternal displayedPopup = SceneSingleton<PopupManager>.GetInstance().GetDisplayedPopup();
        // The check uses an exact type comparison, so only a LevelCardController itself, not a
        // subclass, may be on screen when this panel opens.
        return !m_isClosing && (displayedPopup == null || displayedPopup.GetType() == typeof(LevelCardController));
    }

    /// <summary>
    /// Each reward is capped by the energy still missing. For example, with limit 5, amount 2 and a
    /// premium restock of 5, m_energyToFill is 3 and the refill reward is 3. The cost is the
    /// conversion cost times 3, and because that reward is not less than 3 the button reads
    /// BUTTON_REFILL; with a restock of 2 it would read BUTTON_GET.
    /// </summary>
    private void UpdateRewardsAndCosts()
    {
        m_energyToFill = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetLimit(InventoryItemType.ENERGY) - AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY);
        m_restockEnergyReward = Mathf.Min(GeneralEconomyMetadata.GetEnergyRestockFromPremiumAmount(), m_energyToFill);
        m_askEnergyReward = Mathf.Min(GeneralEconomyMetadata.GetEnergyRestockFromGiftAmount(), m_energyToFill);
        m_watchEnergyReward = Mathf.Min(GeneralEconomyMetadata.GetEnergyRestockFromVideoAmount(), m_energyToFill);

        // When storage is full the cost text is blanked and the cost set to 0, and the capped
        // rewards drop to 0 or below, which hides the watch and ask amounts further down.
        if (m_energyToFill <= 0)
        {
            m_premiumCost.text = string.Empty;
            m_restockEnergyCost = 0;
        }
        else if (m_isFree)
        {
            m_restockEnergyCost = 0;
            m_premiumCost.text = m_restockEnergyCost.ToString();
        }
        else
        {
            // Max with 1 keeps the price positive whenever energy is missing, even if the
            // conversion cost times the reward comes to 0.
            m_restockEnergyCost = Mathf.Max(InventoryEconomyMetadata.GetPremiumConversionCost(InventoryItemType.ENERGY) * m_restockEnergyReward, 1);

            m_premiumCost.text = m_restockEnergyCost.ToString();
        }

        m_watchReward.text = "+" + m_watchEnergyReward.ToString();
        m_askReward.text = "+" + m_askEnergyReward.ToString();
        // In free mode the speech bubble shows localised text in place of the "+N" amount.
        m_refillAmountText.text = m_isFree ? AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PANEL_ENERGY_SPEECH_TEXT") : "+" + m_restockEnergyReward;
        m_refillButtonText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText(m_restockEnergyReward < m_energyToFill ? "BUTTON_GET" : "BUTTON_REFILL");

        m_watchReward.gameObject.SetActive(m_watchEnergyReward > 0);
        m_watchEnergyIcon.gameObject.SetActive(m_watchEnergyReward > 0);

        m_askReward.gameObject.SetActive(m_askEnergyReward > 0);
        m_askEnergyIcon.gameObject.SetActive(m_askEnergyReward > 0);

        // The free label and speech bubble replace the premium cost, so exactly one of the two is
        // visible.
        m_freeText.SetActive(m_isFree);
        m_speechBubble.SetActive(m_isFree);
        m_premiumCost.gameObject.SetActive(!m_isFree);
    }

    /// <summary>
    /// Dims and disables the watch controls unless all of these hold: the state is not forced off,
    /// the refill is not free, energy is below the limit, the ads system exists and an EXTRA_ENERGY
    /// reward ad is ready. EnableUI dims the controls but leaves them visible.
    /// </summary>
    private void UpdateWatchButtonState(bool in_forceDisabled = false)
    {
        Transform watchButton = transform.FindChild(k_watchButtonObjectPath);
        Transform tvIcon = transform.FindChild(k_tvIconObjectPath);
        Transform watchAmount = transform.FindChild(k_watchAmountObjectPath);
        Transform watchButtonText = transform.FindChild(k_watchButtonTextObjectPath);

        bool enableState = !in_forceDisabled && (!m_isFree && AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY) < AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetLimit(InventoryItemType.ENERGY)
                && AppSingleton<AdsSystem>.GetInstance() != null && AppSingleton<AdsSystem>.GetInstance().IsRewardAdReady(AdsSystem.RewardAdPlacements.EXTRA_ENERGY));

        EnableUI(watchButton, enableState);
        EnableUI(tvIcon, enableState);
        EnableUI(watchButtonText, enableState);
        EnableUI(watchAmount, enableState);
        EnableUI(m_watchEnergyIcon, enableState);
    }

    private void UpdateAskButtonState(bool in_forceDisabled = false)
    {
        Transform askButton = transform.FindChild(k_askButtonObjectPath);
        Transform askFBButton = transform.FindChild(k_askFBButtonObjectPath);
        Transform askButtonText = transform.FindChild(k_askButtonTextObjectPath);
        Transform askAmount = transform.FindChild(k_askAmountObjectPath);

        // Besides the common energy checks, asking needs a full user account.
        bool enableState = !in_forceDisabled && (!m_isFree && AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY) < AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetLimit(InventoryItemType.ENERGY)
                && AppSingleton<LocalUserSystem>.GetInstance() != null && AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus() == LocalUserSystem.AccountStatus.FULL_USER);

        FriendsManager friendsManager = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager();
        // An empty friends array turns asking off; a null friends manager or a null array leaves
        // the earlier result unchanged.
        if(friendsManager != null)
        {
            FriendsManager.Friend[] friends =friendsManager.GetFriends();
            if(friends != null && friends.Length == 0)
            {
                enableState = false;
            }
        }
        

        EnableUI(askButton, enableState);
        EnableUI(askFBButton, enableState);
        EnableUI(askButtonText, enableState);
        EnableUI(askAmount, enableState);
        EnableUI(m_askEnergyIcon, enableState);
    }

    /// <summary>
    /// Unlike watch and ask, the refill is not blocked in free mode; it only needs energy below the
    /// limit. The whole lower background, children included, is dimmed together, and the attention
    /// effect runs only while the refill is enabled.
    /// </summary>
    private void UpdateRefillButtonState(bool in_forceDisabled = false)
    {
        bool enableState = !in_forceDisabled && AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY) < AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetLimit(InventoryItemType.ENERGY);
        m_refillButtonAttentionSeeker.enabled = enableState;
        EnableUI(m_lowerBG, enableState, true);
    }

    /// <summary>
    /// Sets alpha to 1 when enabled or 0.6 when disabled, keeping each colour's RGB, and switches
    /// Button interactability to match. With in_children, GetComponentsInChildren also covers the
    /// object itself but skips inactive children, so hidden elements keep their old alpha.
    /// </summary>
    private void EnableUI(Transform in_object, bool in_enabled, bool in_children = false)
    {
        float alphaValue = in_enabled ? 1.0f : 0.6f;
        Image[] images = null;
        Button[] buttons = null;
        TMP_Text[] texts = null;

        if(in_children)
        {
            images = in_object.GetComponentsInChildren<Image>();
            buttons = in_object.GetComponentsInChildren<Button>();
            texts = in_object.GetComponentsInChildren<TMP_Text>();
        }
        else
        {
            images = in_object.GetComponents<Image>();
            buttons = in_object.GetComponents<Button>();
            texts = in_object.GetComponents<TMP_Text>();
        }
        

        for(int i = 0; i < images.Length; ++i)
        {
            Color tempColor = images[i].color;
            Color newColor = new Color(tempColor.r, tempColor.g, tempColor.b, alphaValue);
            images[i].color = newColor;
        }
        for(int i = 0; i < texts.Length; ++i)
        {
            Color tempColor = texts[i].color;
            Color newColor = new Color(tempColor.r, tempColor.g, tempColor.b, alphaValue);
            texts[i].color = newColor;
        }

        for(int i = 0; i < buttons.Length; ++i)
        {
            buttons[i].interactable = in_enabled;
        }
    }

    /// <summary>
    /// Queues one Scaler per element, spaced by an offset that mostly grows by 0.05s per group, so
    /// elements pop in top to bottom. delayByType is actually the tween duration: 0.15s when
    /// growing and 0.001s when shrinking, which makes the shrink effectively instant while still
    /// going through Update. The last Scaler argument sets the back-ease overshoot.
    /// </summary>
    private void ScaleElements(ScaleDirection in_direction)
    {
        m_scaleTweens.Clear();

        float start = 0;
        float target = 0;
        float delayByType = 0.1f;

        float delay = 0;

        switch(in_direction)
        {
            case ScaleDirection.GROW:
                delayByType = 0.15f;
                target = 1;
                start = 0;
                break;
            case ScaleDirection.SHRINK:
                delayByType = 0.001f;
                target = 0;
                start = 1;
                break;
        }

        // The main icon starts at offset 0, and the more-time text at 0.05s. The time text and its
        // shadow share 0.10s, because the offset does not advance between them.
        m_scaleTweens.Add(new Scaler(m_mainEnergyIcon, start, target, delayByType, delay, 5.10474f));
        delay += 0.05f;

        Transform tempTransform = transform.FindChild(k_moreTimeTextObjectPath);
        m_scaleTweens.Add(new Scaler(tempTransform, start, target, delayByType, delay));
        delay += 0.05f;

        m_scaleTweens.Add(new Scaler(m_timeRemainingText.transform, start, target, delayByType, delay));

        tempTransform = transform.FindChild(k_moreTimeShadowObjectPath);
        m_scaleTweens.Add(new Scaler(tempTransform, start, target, delayByType, delay));
        delay += 0.05f;

        tempTransform = transform.FindChild(k_askFBButtonObjectPath);
        m_scaleTweens.Add(new Scaler(tempTransform, start, target, delayByType, delay));
        delay += 0.05f;

        tempTransform = transform.FindChild(k_askButtonObjectPath);
        // The ask button and ask amount share one offset; the amount runs 1.25 times longer with a
        // larger overshoot.
        m_scaleTweens.Add(new Scaler(tempTransform, start, target, delayByType, delay, 2.212054f));

        tempTransform = transform.FindChild(k_askAmountObjectPath);
        m_scaleTweens.Add(new Scaler(tempTransform, start, target, delayByType * 1.25f, delay, 5.10474f));
        delay += 0.05f;

        // When growing, each starburst gets two scalers on the same transform: one grows it from 0
        // to 1, and a second, delayed by the first one's duration, shrinks it back, so it flashes
        // once. When shrinking it is just zeroed.
        if(in_direction == ScaleDirection.GROW)
        {
            Transform tempStarburstPosition = transform.FindChild(k_energyIconAskPanelStarburstObjectPath);
            m_scaleTweens.Add(new Scaler(tempStarburstPosition, start, target, delayByType, delay, 8.5079f));
            m_scaleTweens.Add(new Scaler(tempStarburstPosition, target, start, delayByType, delay + delayByType));
        }
        else if(in_direction == ScaleDirection.SHRINK)
        {
            Transform tempStarburstPosition = transform.FindChild(k_energyIconAskPanelStarburstObjectPath);
            tempStarburstPosition.localScale = Vector3.zero;
        }

        tempTransform = transform.FindChild(k_tvIconObjectPath);
        m_scaleTweens.Add(new Scaler(tempTransform, start, target, delayByType, delay));
        delay += 0.05f;

        tempTransform = transform.FindChild(k_watchButtonObjectPath);
        m_scaleTweens.Add(new Scaler(tempTransform, start, target, delayByType * 1.3f, delay, 2.977765f));

        tempTransform = transform.FindChild(k_watchAmountObjectPath);
        m_scaleTweens.Add(new Scaler(tempTransform, start, target, delayByType * 1.25f, delay, 5.10474f));
        delay += 0.05f;


        if (in_direction == ScaleDirection.GROW)
        {
            Transform tempStarburstPosition = transform.FindChild(k_energyIconWatchPanelStarburstObjectPath);
            m_scaleTweens.Add(new Scaler(tempStarburstPosition, start, target, delayByType, delay, 8.5079f));
            m_scaleTweens.Add(new Scaler(tempStarburstPosition, target, start, delayByType, delay + delayByType));
        }
        else if(in_direction == ScaleDirection.SHRINK)
        {
            Transform tempStarburstPosition = transform.FindChild(k_energyIconWatchPanelStarburstObjectPath);
            tempStarburstPosition.localScale = Vector3.zero;
        }

        // Traced for GROW, the refill button starts at offset 0.35s and lasts 0.15 × 1.5 = 0.225s,
        // so it completes 0.575s after the first Update step.
        tempTransform = transform.FindChild(k_refillButtonObjectPath);
        Scaler refillScaler = new Scaler(tempTransform, start, target, delayByType * 1.5f, delay, 5.10474f);
        m_scaleTweens.Add(refillScaler);
        // This group advances 0.1s, so with GROW the red image follows at 0.45s, the premium cost
        // at 0.50s and the full text at 0.55s.
        delay += 0.1f;

        // Only when growing does the end of the refill animation raise OutOfEnergyDialogOpened and
        // start the attention effect; shrinking stops that effect right away.
        if(in_direction == ScaleDirection.GROW)
        {
            refillScaler.SetOnComplete(()=>
            {
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("OutOfEnergyDialogOpened");
                m_refillButtonAttentionSeeker.Play();
            });
        }
        else
        {
            m_refillButtonAttentionSeeker.Stop();
        }


        tempTransform = transform.FindChild(k_redImageObjectPath);
        m_scaleTweens.Add(new Scaler(tempTransform, start, target, delayByType * 1.5f, delay, 5.10474f));
        delay += 0.05f;

        m_scaleTweens.Add(new Scaler(m_premiumCost.transform, start, target, delayByType, delay));
        delay += 0.05f;

        tempTransform = transform.FindChild(k_fullTextObjectPath);
        m_scaleTweens.Add(new Scaler(tempTransform, start, target, delayByType * 1.25f, delay, 5.10474f));
        delay += 0.05f;

        if (in_direction == ScaleDirection.GROW)
        {
            Transform fullStarburst = transform.FindChild(k_energyIconLowerBGStarburstObjectPath);
            m_scaleTweens.Add(new Scaler(fullStarburst, start, target, delayByType, delay, 8.5079f));
            m_scaleTweens.Add(new Scaler(fullStarburst, target, start, delayByType, delay + delayByType));
        }
        else if(in_direction == ScaleDirection.SHRINK)
        {
            Transform fullStarburst = transform.FindChild(k_energyIconLowerBGStarburstObjectPath);
            fullStarburst.localScale = Vector3.zero;
        }

        // The free label and the lower starburst share the 0.60s offset; the speech bubble follows
        // at 0.65s.
        m_scaleTweens.Add(new Scaler(m_freeText.transform, start, target, delayByType, delay));

        delay += 0.05f;
        m_scaleTweens.Add(new Scaler(m_speechBubble.transform, start, target, delayByType * 1.5f, delay, 5.95553f));
        delay += 0.05f;
    }

    /// <summary>
    /// Ignored while a slide out is running. The button states are set before
    /// UpdateRewardsAndCosts, and m_energyToFill, which that call produces, is read further down.
    /// </summary>
    public void ShowPanel(int in_energyRequiredForLevel)
    {
        if(m_isClosing)
        {
            return;
        }

        Maybe<LevelsListSystem.LevelInfo> level = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelOfAnyIsland();

        // The panel is free while the highest unlocked level's absolute index is below the intro
        // level; GetValue assumes such a level exists.
        m_isFree = level.GetValue().AbsoluteLevelIndex < GeneralEconomyMetadata.GetEnergyCostIntroLevel();

        m_energyHUDController.AddDisableProgressDemand(k_disableProgressKey);
        UpdateHeading();
        m_mainPanel.SetActive(true);
        EnableStoreAccess(true);

        UpdateWatchButtonState();
        UpdateAskButtonState();
        UpdateRefillButtonState();

        UpdateRewardsAndCosts();

        // The generation time is multiplied by 60 to match the seconds value the same formatter
        // receives from TotalSeconds in Update.
        m_timeRemainingText.text = StringUtils.GetLongFormattedTimeStringWithFidelity(AppSingleton<PlayerInventory>.GetInstance().GetTimeTilItemGenerated(InventoryItemType.ENERGY) * 60f, 2);

        // Killing the old tween stops a pending slide out from overriding this slide in.
        if(m_tweener != null)
        {
            m_tweener.Kill();
        }

        // Slides in with a 0.1s delay and an OutBack ease. On completion SetAllDirty makes the
        // TextMeshPro labels rebuild with their new values before the grow animation begins.
        m_tweener = m_panelTransform.DOAnchorPos(k_onPos, k_panelSlideDuration).SetEase(Ease.OutBack).SetDelay(0.1f).OnComplete(()=>
        {
            m_premiumCost.SetAllDirty();
            m_watchReward.SetAllDirty();
            m_askReward.SetAllDirty();
            m_refillAmountText.SetAllDirty();
            m_refillButtonText.SetAllDirty();

            ScaleElements(ScaleDirection.GROW);
            m_tweener = null;
        });

        // The free-refill event fires only if energy is actually missing.
        if(m_isFree && m_energyToFill > 0)
        {
            AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("OutOfEnergyDialogPushedButFree");
        }

        m_energyRequiredForLevel = in_energyRequiredForLevel;
    }

    /// <summary>
    /// m_isClosing is set first so Update and ShowPanel keep out for the whole slide. The
    /// completion delegate runs before the flag is cleared, so a ShowPanel call made from an
    /// OnClosed handler is ignored.
    /// </summary>
    private void Hide(Action in_completionDelegate)
    {
        m_isClosing = true;

        AppSingleton<GameEventSystem>.GetInstance ().TriggerEvent ("OutOfEnergyDialogClosed");
        AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
        if(m_tweener != null)
        {
            m_tweener.Kill();
        }

        // After sliding out to the right, the panel is hidden and snapped back to the left edge,
        // so the next ShowPanel slides in from the left again.
        m_tweener = m_panelTransform.DOAnchorPos(Vector2.right * m_offscreenRight, k_panelSlideDuration).SetEase(Ease.InBack).OnComplete(()=>
        {
            m_mainPanel.SetActive(false);
            m_panelTransform.anchoredPosition = Vector2.right * m_offscreenLeft;

            EnableStoreAccess(false);
            ScaleElements(ScaleDirection.SHRINK);
            m_energyHUDController.RemoveDisableProgressDemand(k_disableProgressKey);

            in_completionDelegate();
            m_isClosing = false;
            m_tweener = null;
        });
    }

    /// <summary>
    /// Runs whenever the component is enabled, including while MainPanel is inactive, because only
    /// that child is switched off.
    /// </summary>
    private void Update()
    {
        m_timeRemainingText.text = StringUtils.GetLongFormattedTimeStringWithFidelity(AppSingleton<PlayerInventory>.GetInstance().GetTimeTilItemGenerated(InventoryItemType.ENERGY) * 60f, 2);

        // While the ad is cooling down, the watch button shows the remaining cooldown; if the
        // formatter returns an empty string it falls back to the localised watch label.
        if(!AppSingleton<AdsSystem>.GetInstance().IsRewardAdReady(AdsSystem.RewardAdPlacements.EXTRA_ENERGY))
        {
            TimeSpan timeRemaining = AppSingleton<AdsSystem>.GetInstance().GetRemainingRewardCooldown(AdsSystem.RewardAdPlacements.EXTRA_ENERGY);
            m_watchButtonText.text = StringUtils.GetLongFormattedTimeStringWithFidelity(timeRemaining.TotalSeconds, 2);
            if (m_watchButtonText.text == string.Empty)
            {
                m_watchButtonText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_WATCH");
            }
        }
        else
        {
            m_watchButtonText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_WATCH");
        }

        // A change in energy refreshes the heading and all three buttons; the reward and cost
        // texts stay as UpdateRewardsAndCosts last left them.
        if(m_previousEnergyAmount != AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY))
        {
            UpdateHeading();
            UpdateAskButtonState();
            UpdateWatchButtonState();
            UpdateRefillButtonState();
        }

        // Fires only on an upward crossing. With a requirement of 5, going from 4 to 5 dismisses
        // the panel, while staying at 6 does not fire again. Zeroing m_energyToAdd makes OnClosed
        // report 0 and OnDismiss log a cancel.
        if(!m_isClosing && AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY) >= m_energyRequiredForLevel
           && m_previousEnergyAmount < m_energyRequiredForLevel)
        {
            m_energyToAdd = 0;
            SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
        }

        m_previousEnergyAmount = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY);

        // Finished scalers are skipped; the rest advance by the APP time channel's delta.
        for(int i = 0 ; i < m_scaleTweens.Count; ++i)
        {
            if(!m_scaleTweens[i].Completed)
            {
                m_scaleTweens[i].UpdateScaling(Time.getDeltaTime(Time.Channel.APP));
            }
        }
    }

    /// <summary>
    /// Picks one of three headings: empty (amount 0), full (amount exactly equal to the limit) or
    /// partial (anything else, including above the limit). The upper background with the refill
    /// timer is hidden only when full.
    /// </summary>
    private void UpdateHeading()
    {
        int currAmount = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY);

        if(currAmount == 0)
        {
            m_headingTextSetter.m_localisedTextKey = "PANEL_HEADLINE_ENERGY";
            m_headingTextSetter.Refresh();
            m_upperBG.SetActive(true);
        }
        else if(currAmount == AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetLimit(InventoryItemType.ENERGY))
        {
            m_headingTextSetter.m_localisedTextKey = "PANEL_HEADLINE_ENERGY_FULL";
            m_headingTextSetter.Refresh();
            m_upperBG.SetActive(false);
        }
        else
        {
            m_headingTextSetter.m_localisedTextKey = "PANEL_HEADLINE_ENERGY_PARTIAL";
            m_headingTextSetter.Refresh();
            m_upperBG.SetActive(true);
        }
    }

    public void OnClosedPressed()
    {
        m_energyToAdd = 0;
        SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
    }
    /// <summary>
    /// Opens the request sub-panel and shrinks the close button and main icon to zero over 0.2s;
    /// the callback handed to the sub-panel scales them back to 1.
    /// </summary>
    public void OnAskPressed()
    {
        System.Action shrinkCallback = delegate()
        {
            m_closeButtonTransform.DOScale(1.0f, 0.2f).SetEase(Ease.OutCubic);
            m_mainEnergyIcon.DOScale(1.0f, 0.2f).SetEase(Ease.OutCubic);
        };

        m_requestEnergyPanel.ShowPanel(true, shrinkCallback);
        m_closeButtonTransform.DOScale(0, 0.2f).SetEase(Ease.OutCubic);
        m_mainEnergyIcon.DOScale(0, 0.2f).SetEase(Ease.OutCubic);
    }
    public void OnWatchPressed()
    {
        // Unlike the refill, no AddItem call is made here; the reward amount goes to ShowRewardAd
        // inside a Payout. The first callback handles success and dismisses with that amount; the
        // second only logs a warning and leaves the panel open.
        AppSingleton<AdsSystem>.GetInstance().ShowRewardAd(AdsSystem.RewardAdPlacements.EXTRA_ENERGY, new Payout(InventoryItemType.ENERGY, m_watchEnergyReward),
        ()=>
        {
            AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.ENERGY_RESTOCK_UI_RESTOCKED, m_watchEnergyReward.ToString(), "0", "adwatch");
            AppSingleton<AudioSystem>.GetInstance().Play("Collect", 0f, 0);
            m_energyToAdd = m_watchEnergyReward;
            SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
        },
        ()=>
        {
            LogUtils.WarningLog("Extra energy reward Ad unsuccessful");
        });
    }
    public void OnRefillPressed()
    {
        // The reward is recomputed from the current inventory, but the price charged is
        // m_restockEnergyCost as worked out in UpdateRewardsAndCosts during ShowPanel.
        m_restockEnergyReward = Mathf.Min(GeneralEconomyMetadata.GetEnergyRestockFromPremiumAmount(), AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetLimit(InventoryItemType.ENERGY) - AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY));

        bool success = (m_isFree ? true : AppSingleton<PlayerInventory>.GetInstance().TrySpendPremiumCurrency(m_restockEnergyCost, "Buying More Energy"));

        if (success)
        {
            // The button is the text's parent; disabling it keeps it from being pressed again
            // while the panel slides out.
            m_refillButtonText.transform.parent.GetComponent<Button>().interactable = false;
            AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem(InventoryItemType.ENERGY, m_restockEnergyReward, true, false, false);
            AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.ENERGY_RESTOCK_UI_RESTOCKED, m_restockEnergyReward.ToString(), m_restockEnergyCost.ToString(), "purchase");
            AppSingleton<AudioSystem>.GetInstance().Play("Collect", 0f, 0);
            m_energyToAdd = m_restockEnergyReward;
            SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
        }
        else
        {
            // A failed premium spend only plays a sound; the panel stays open and no energy is
            // added.
            AppSingleton<AudioSystem>.GetInstance().Play("ToggleOn", 0f, 0);
        }
    }

    /// <summary>
    /// Alpha fades over 0.4s when in_fade is set, but the scale jumps straight to 1 or 0, so a
    /// faded hide collapses the bar at once. Interactable and blocksRaycasts follow in_enabled.
    /// </summary>
    public void EnableStoreAccess(bool in_enabled, bool in_fade = false)
    {
        if(m_sharedPremiumBar)
        {
            return;
        }

        float targetAlpha = in_enabled ? 1.0f : 0.0f;
        float fadeDuration = in_fade ? 0.4f : 0.0f;

        m_premiumHUDBarGroup.DOFade(targetAlpha, fadeDuration);
        m_premiumHUDBarGroup.transform.localScale = Vector3.one * targetAlpha;
        m_premiumHUDBarGroup.interactable = in_enabled;
        m_premiumHUDBarGroup.blocksRaycasts = in_enabled;
    }

    /// <summary>
    /// Forces the scale back to 1 and switches input on or off, leaving the CanvasGroup alpha as it
    /// is.
    /// </summary>
    public void SetStoreButtonInteractable(bool in_enabled)
    {
        if(m_sharedPremiumBar)
        {
            return;
        }

        m_premiumHUDBarGroup.transform.localScale = Vector3.one;
        m_premiumHUDBarGroup.interactable = in_enabled;
        m_premiumHUDBarGroup.blocksRaycasts = in_enabled;
    }

    public void ShowStore()
    {
        SceneSingleton<StorefrontUISystem>.GetInstance().ShowStore();
        AppSingleton<AudioSystem>.GetInstance().Play("MenuOn", 0f, 0);
    }

    /// <summary>
    /// An exact comparison, so it is true only when the panel sits exactly at k_onPos, as it does
    /// after the slide in completes.
    /// </summary>
    public bool IsShown()
    {
        return m_panelTransform.anchoredPosition == k_onPos;
    }

    public bool HandleBackButtonPress()
    {
        return false;
    }

    /// <summary>
    /// A tween driven by hand for uniform scale. Time starts at minus the delay, and until it
    /// reaches 0 the transform is left alone. It then follows a back-ease-out curve from the start
    /// scale to the end scale and runs an optional callback once on completion.
    /// </summary>
    public class Scaler
    {
        private Transform m_transform;
        private float m_duration;
        private float m_currTime;
        private float m_endScale;
        private float m_startScale;
        /// <summary>
        /// The constructor's default overshoot matches this initial value.
        /// </summary>
        private float m_overshoot = 1.70158f;
        private System.Action m_completeAction;
        public Scaler(Transform in_transform, float in_startScale, float in_endScale, float in_duration, float in_delay = 0, float in_overshoot = 1.70158f)
        {
            // A negative delay is logged and treated as 0.
            if(in_delay < 0)
            {
                LogUtils.WarningLog(string.Format("{0}::Ctor - delay cannot be less than 0", GetType()));
                in_delay = 0;
            }

            m_transform = in_transform;
            m_startScale = in_startScale;
            m_endScale = in_endScale;
            m_duration = in_duration;
            m_currTime = 0.0f - in_delay;
            m_overshoot = in_overshoot;
        }

        public bool Completed
        {
            get
            {
                // Time is clamped to the duration, so it ends exactly equal. With zero duration
                // and zero delay a Scaler is already complete when built, and Update never applies
                // its scale.
                return m_currTime >= m_duration;
            }
        }
        public void UpdateScaling(float in_deltaTime)
        {
            // Example: duration 0.15 and delay 0.1 start at -0.1, stay untouched for 0.1s, then
            // ease over the next 0.15s.
            m_currTime = Mathf.Min(m_duration, m_currTime + in_deltaTime);

            if(m_currTime < 0)
            {
                return;
            }

            float scale = EasingUtils.BackEaseOut(m_startScale, m_endScale, m_currTime, m_duration, m_overshoot);

            m_transform.localScale = Vector3.one * scale;

            // The callback is cleared after it runs so it fires only once, even if UpdateScaling
            // is called again.
            if(m_completeAction != null && Completed)
            {
                m_completeAction();
                m_completeAction = null;
            }
        }

        public void SetOnComplete(System.Action in_completeAction)
        {
            m_completeAction = in_completeAction;
        }
    }
}
