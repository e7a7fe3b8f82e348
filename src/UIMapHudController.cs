/*
 * Runs the map-screen HUD canvas. OnAwake finds its child buttons, panels and texts by name and
 * caches them. Start subscribes to inventory, message, level-card and ads events and sets the
 * first button states. Update refreshes the social challenge and sale countdowns every frame. Most
 * click handlers go through TryStunButtons, a single flag that blocks further guarded presses
 * until ResetButtonStun clears it. A two-bit mask tracks UI and raycast interactability, and
 * OnRelease removes the event subscriptions that Start made.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// OnAwake reads this Canvas and assigns the main camera to it, so the component must be present.
/// </summary>
[RequireComponent(typeof(Canvas))]
public class UIMapHudController : SceneSingleton<UIMapHudController>
{
	/// <summary>
	/// OnAwake and the sprite calls use string literals equal to these constants, not the constants
	/// themselves, so renaming a child in the scene means changing both the literal and the
	/// constant.
	/// </summary>
	private const string k_socialButtonPanelName = "SocialButtonPanel";

	private const string k_socialTimerText = "SocialTimerText";

	private const string k_socialChallengeNameText = "SocialChallengeNameText";

	private const string k_socialTimerPanelName = "SocialTimerPanel";

	private const string k_toonsTVButtonName = "ToonsTVButton";

	private const string k_mailButtonName = "MailButton";

	private const string k_mailNotifyImageName = "NotificationImage";

	private const string k_zapparButtonName = "ZapparButton";

	private const string k_digimarcButtonName = "DigimarcButton";

	private const string k_digimarcOnIndicatorName = "DigimarcOnIndicator";

	private const string k_socialChallengeUIName = "SocialChallengePanel";

	private const string k_gotoMapButtonName = "LastLevelButton";

	private const string k_gotoMapButtonLowerName = "LastLevelButtonLower";

	private const string k_settingsGroupName = "Settings";

	private const string k_audioButtonName = "AudioButton";

	private const string k_audioImageName = "AudioImage";

	private const string k_saleButtonName = "SaleButton";

	private const string k_saleTimerName = "TimerText";

	private const string k_saleTimerBackingName = "TimerBacking";

	private const string k_audioSpritePlayAll = "IconVillageSound";

	private const string k_audioSpriteSFXOnly = "IconVillageSoundEffects";

	private const string k_audioSpriteNone = "IconVillageNoSound";

	private const string k_islandSwapButton = "IslandSelectButton";

	private const string k_islandSwapGroup = "IslandSelectGroup";

	private const float k_villageNotificationScaleTime = 0.25f;

	private const float k_villageNotificationMaxScale = 1.5f;

	private const string k_googlePlayButtonName = "GooglePlayButton";

	private const string k_googlePlayButtonIconName = "GooglePlayImage";

	private const string k_activeGooglePlaySprite = "games_controller";

	private const string k_inactiveGooglePlayeSprite = "games_controller_grey";

	private const string k_premiumBarName = "PremiumHUDBar";

	private const string k_energyBarName = "EnergyHUDBar";

	/// <summary>
	/// Looked up with GetValueOrDefault(null), so it can be null; SetGooglePlayButtonState checks
	/// it before use.
	/// </summary>
	private GameObject m_googelPlayButton;

	private UISpriteSetter m_googePlayIconSetter;

	/// <summary>
	/// Shown only while a social challenge is active, as decided by UpdateSocialButton.
	/// </summary>
	private GameObject m_socialButtonPanel;

	/// <summary>
	/// Update shows or hides this panel every frame, depending on whether a challenge is running.
	/// </summary>
	private RectTransform m_socialTimerPanel;

	private TMP_Text m_socialTimerText;

	private UnityEngine.UI.Button m_audioButton;

	private UISpriteSetter m_audioSpriteSetter;

	private UnityEngine.UI.Image m_mailNotifyImage;

	private GameObject m_settingsGroup;

	private GameObject m_mailGroup;

	private GameObject m_zapparGroup;

	private GameObject m_islandSelectionButton;

	private GameObject m_islandSwapGroup;

	private UIButtonInteractionController m_gotoMapButton;

	private GameObject m_gotoMapLowerButton;

	private GameObject m_saleButton;

	private GameObject m_toonsButton;

	private GameObject m_premiumBar;

	private GameObject m_energyBar;

	private GameObject m_digimarcButton;

	private GameObject m_digimarcOnIndicator;

	private UnityEngine.UI.Button m_zapparButton;

	private GameObject m_saleTimerBacking;

	/// <summary>
	/// The sale timer text and its backing are optional children of the sale button, so every use
	/// in Update checks them for null.
	/// </summary>
	private TMP_Text m_saleTimerText;

	/// <summary>
	/// Set by UpdateSalesButton and cleared by HideHUD; it gates the sale countdown in Update.
	/// </summary>
	private bool m_saleActive;

	private LevelCardController m_levelCardController;

	/// <summary>
	/// Stays false until the PluginHandler callback from Start reports compatibility. ShowHUD and
	/// EnableButtons read it, so the Zappar button stays hidden and disabled on incompatible
	/// devices.
	/// </summary>
	private bool m_zapparCompatibile;

	/// <summary>
	/// Bit mask of Interactability flags: 1 is UI and 2 is raycast. It starts at 0 and becomes 3 in
	/// OnAwake.
	/// </summary>
	private int m_interactability;

	/// <summary>
	/// Guard flag used by TryStunButtons. It is cleared only by ResetButtonStun.
	/// </summary>
	private bool m_areButtonsStunned;

	/// <summary>
	/// Invoked only when the UI bit actually changes, with its new value; raycast changes never
	/// raise it.
	/// </summary>
	public UIMapHudController.InteractibilityChangedDelegate UIInteractibilityChanged;

	public override void OnAwake()
	{
		// Both bits start clear, so these two calls leave the mask at 3. The UI call also raises
		// UIInteractibilityChanged(true) for any listener already attached.
		this.SetInteractibility(UIMapHudController.Interactability.RaycastInteractable, true);
		this.SetInteractibility(UIMapHudController.Interactability.UIInteractable, true);
		// Lookups ending in GetValueOrDefault(null) may leave the field null; those ending in
		// GetValue are used below without null checks.
		this.m_socialButtonPanel = GameObjectUtils.FindChildByName(base.gameObject, "SocialButtonPanel").GetValueOrDefault(null);
		this.m_socialTimerPanel = GameObjectUtils.FindComponentFromChildObject<RectTransform>(base.gameObject, "SocialTimerPanel").GetValue();
		this.m_settingsGroup = GameObjectUtils.FindChildByName(base.gameObject, "Settings").GetValue();
		this.m_mailGroup = GameObjectUtils.FindChildByName(base.gameObject, "MailButton").GetValue();
		this.m_mailNotifyImage = GameObjectUtils.FindComponentFromChildObject<UnityEngine.UI.Image>(base.gameObject, "NotificationImage").GetValue();
		this.m_zapparGroup = GameObjectUtils.FindChildByName(base.gameObject, "ZapparButton").GetValue();
		this.m_zapparButton = this.m_zapparGroup.GetComponent<UnityEngine.UI.Button>();
		this.m_islandSelectionButton = GameObjectUtils.FindChildByName(base.gameObject, "IslandSelectButton").GetValue();
		this.m_islandSwapGroup = GameObjectUtils.FindChildByName(base.gameObject, "IslandSelectGroup").GetValue();
		this.m_audioButton = GameObjectUtils.FindComponentFromChildObject<UnityEngine.UI.Button>(base.gameObject, "AudioButton").GetValue();
		// Searched under the audio button rather than the whole canvas.
		this.m_audioSpriteSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(this.m_audioButton.gameObject, "AudioImage").GetValue();
		// Searched under the social button panel, so that panel must be found first.
		this.m_socialTimerText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(this.m_socialButtonPanel, "SocialTimerText").GetValue();
		this.m_gotoMapButton = GameObjectUtils.FindChildByName(base.gameObject, "LastLevelButton").GetValue().GetComponent<UIButtonInteractionController>();
		this.m_gotoMapLowerButton = GameObjectUtils.FindChildByName(base.gameObject, "LastLevelButtonLower").GetValue();
		this.m_saleButton = GameObjectUtils.FindChildByName(base.gameObject, "SaleButton").GetValue();
		// Both sale timer parts are searched under the sale button, so it must be resolved before
		// them.
		this.m_saleTimerText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(this.m_saleButton, "TimerText").GetValueOrDefault(null);
		this.m_saleTimerBacking = GameObjectUtils.FindChildByName(this.m_saleButton, "TimerBacking").GetValueOrDefault(null);
		this.m_digimarcButton = GameObjectUtils.FindChildByName(base.gameObject, "DigimarcButton").GetValue();
		this.m_digimarcOnIndicator = GameObjectUtils.FindChildByName(base.gameObject, "DigimarcOnIndicator").GetValue();
		this.m_toonsButton = GameObjectUtils.FindChildByName(base.gameObject, "ToonsTVButton").GetValue();
		Canvas canvas = base.GetComponent<Canvas>();
		// Gives the canvas the main camera for rendering and for UI event raycasts when it uses
		// camera space.
		canvas.worldCamera = Camera.main;
		// The mail badge starts hidden. New ads content or a message change can show it later.
		this.UpdateMailButton(false);
		this.m_googePlayIconSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(base.gameObject, "GooglePlayImage").GetValueOrDefault(null);
		this.m_googelPlayButton = GameObjectUtils.FindChildByName(base.gameObject, "GooglePlayButton").GetValueOrDefault(null);
		this.m_energyBar = GameObjectUtils.FindChildByName(base.gameObject, "EnergyHUDBar").GetValueOrDefault(null);
		this.m_premiumBar = GameObjectUtils.FindChildByName(base.gameObject, "PremiumHUDBar").GetValueOrDefault(null);
	}

	private void Start()
	{
		// These subscriptions use method groups, so the matching -= in OnRelease removes the same
		// handlers.
		AppSingleton<PlayerInventory>.GetInstance().GetStorage().OnInventoryUpdated += new InventoryStorage.InventoryUpdatedDelegate(this.HandleOnInventoryUpdated);
		AppSingleton<MessageCenter>.GetInstance().OnMessagesChanged += new Action<List<JSONMessage>>(this.HandleMessageChanged);
		AppSingleton<AnalyticsEventSystem>.GetInstance().ChangeRoot(AnalyticsEventSystem.UIScreen.MAP);
		// A press cycles the audio state and plays a click sound.
		this.m_audioButton.onClick.AddListener(delegate { this.OnAudioButtonPressed(); });
		this.UpdateAudioUI(AppSingleton<AudioSystem>.GetInstance().GetCurrentAudioState());
		this.UpdateSocialButton();
		this.UpdateSalesButton();
		this.UpdateDigimarcMicIndicatorStatus();
		// Showing a level card hides the HUD, and dismissing it restores the HUD through ShowHUD.
		this.m_levelCardController = UnityEngine.Object.FindObjectOfType<LevelCardController>();
		this.m_levelCardController.OnLevelCardShowing += new Action(this.HideHUD);
		this.m_levelCardController.OnLevelCardDismissing += new Action(this.ShowHUD);
		AdsSystem instance = AppSingleton<AdsSystem>.GetInstance();
		if (instance != null)
		{
			instance.OnNewContentHandlerUpdate += new AdsSystem.NewContentHandlerUpdate(this.HandleOnNewContentRecieved);
		}
		this.SetGooglePlayButtonState();
		// The callback may arrive later. Until it does, m_zapparCompatibile is false and the
		// button's visibility comes from the scene.
		AppSingleton<PluginHandler>.GetInstance().RequestZapparCompatibility(delegate(bool in_compatible)
		{
			this.m_zapparCompatibile = in_compatible;
			this.m_zapparButton.gameObject.SetActive(in_compatible);
		});
	}

	private void SetGooglePlayButtonState()
	{
		if (this.m_googelPlayButton != null)
		{
			this.m_googelPlayButton.SetActive(true);
		}
		bool isAuthenticated = AppSingleton<AchievementSystem>.GetInstance().IsAuthenticated();
		// The grey controller sprite marks an unauthenticated player; once authenticated, the
		// coloured sprite is used.
		string spriteName = (!isAuthenticated) ? "games_controller_grey" : "games_controller";
		if (this.m_googePlayIconSetter != null)
		{
			this.m_googePlayIconSetter.SetSprite(spriteName);
		}
	}

	/// <summary>
	/// Succeeds only when no stun is in place and no popup is showing, and then sets the stun. A
	/// caller that gets true must later call ResetButtonStun, or every other guarded button stays
	/// blocked.
	/// </summary>
	public bool TryStunButtons()
	{
		if (this.m_areButtonsStunned || SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying())
		{
			return false;
		}
		this.m_areButtonsStunned = true;
		return true;
	}

	public void ResetButtonStun()
	{
		this.m_areButtonsStunned = false;
	}

	private void HandleOnNewContentRecieved(string in_placement, int in_count)
	{
		// Reacts only to placements 0 and 3 of k_newsfeedPlacements with a positive count. This
		// path can only turn the mail badge on, never off.
		if ((in_placement.Equals(AdsSystem.k_newsfeedPlacements[0]) || in_placement.Equals(AdsSystem.k_newsfeedPlacements[3])) && in_count > 0)
		{
			this.UpdateMailButton(true);
		}
	}

	public void UpdateSalesButton()
	{
		// A sale counts as active for any sale type other than NONE, and the button's visibility
		// follows that.
		this.m_saleActive = (IAPEconomyMetadata.GetAvailableSaleType() != IAPEconomyMetadata.SaleType.NONE);
		this.m_saleButton.SetActive(this.m_saleActive);
	}

	private void Update()
	{
		if (AppSingleton<SocialChallengeSystem>.GetInstance().IsChallengeActive())
		{
			// SetActive is called only when the state differs, so an unchanged panel is not
			// toggled again each frame.
			if (!this.m_socialTimerPanel.gameObject.activeSelf)
			{
				this.m_socialTimerPanel.gameObject.SetActive(true);
			}
			// Passes remaining seconds, so a challenge with 90 seconds left sends 90 to the
			// formatter.
			this.m_socialTimerText.text = StringUtils.GetFormattedTimeString(AppSingleton<SocialChallengeSystem>.GetInstance().GetRemainingTimeSpan().TotalSeconds);
		}
		else if (this.m_socialTimerPanel.gameObject.activeSelf)
		{
			this.m_socialTimerPanel.gameObject.SetActive(false);
		}
		if (this.m_saleActive && AppSingleton<IAPSystem>.GetInstance().GetCurrentSalePurchasable() != null)
		{
			// Remaining seconds are the expiry time minus the server's Unix timestamp. For
			// example, expiry 1000 and server time 940 give 60. When the result is zero or below,
			// nothing is updated, so the text keeps its last value.
			double num = AppSingleton<IAPSystem>.GetInstance().GetCurrentSalePurchasable().GetExpirytime() - AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp();
			if (num > 0.0)
			{
				if (this.m_saleTimerBacking != null && !this.m_saleTimerBacking.activeSelf)
				{
					this.m_saleTimerBacking.SetActive(true);
				}
				if (this.m_saleTimerText != null)
				{
					this.m_saleTimerText.text = StringUtils.GetFormattedTimeString(num);
				}
			}
		}
		else if (this.m_saleTimerText != null && this.m_saleTimerText.text.Length > 0)
		{
			if (this.m_saleTimerBacking != null)
			{
				this.m_saleTimerBacking.SetActive(false);
			}
			this.m_saleTimerText.text = string.Empty;
		}
	}

	/// <summary>
	/// Each source is checked before unsubscribing, because singletons or the level card controller
	/// may already be gone during teardown.
	/// </summary>
	public override void OnRelease()
	{
		if (AppSingleton<PlayerInventory>.GetInstance() != null)
		{
			AppSingleton<PlayerInventory>.GetInstance().GetStorage().OnInventoryUpdated -= new InventoryStorage.InventoryUpdatedDelegate(this.HandleOnInventoryUpdated);
		}
		if (AppSingleton<MessageCenter>.GetInstance() != null)
		{
			AppSingleton<MessageCenter>.GetInstance().OnMessagesChanged -= new Action<List<JSONMessage>>(this.HandleMessageChanged);
		}
		if (this.m_levelCardController != null)
		{
			this.m_levelCardController.OnLevelCardShowing -= new Action(this.HideHUD);
			this.m_levelCardController.OnLevelCardDismissing -= new Action(this.ShowHUD);
		}
		AdsSystem instance = AppSingleton<AdsSystem>.GetInstance();
		if (instance != null)
		{
			instance.OnNewContentHandlerUpdate -= new AdsSystem.NewContentHandlerUpdate(this.HandleOnNewContentRecieved);
		}
	}

	public void OnSocialClick()
	{
		// The stun is not reset here; a scene load for the social challenge UI follows.
		if (!this.TryStunButtons())
		{
			return;
		}
		AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("SagaMapExited");
		AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.SOCIAL_CHALLENGE_UI);
		AppSingleton<AudioSystem>.GetInstance().Play("MenuOn", 0f, 0);
		AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack("SocialMusic", 1f, -0.1f);
	}

	private void UpdateSocialButton()
	{
		this.m_socialButtonPanel.SetActive(AppSingleton<SocialChallengeSystem>.GetInstance().IsChallengeActive());
	}

	private void UpdateMailButton(bool in_newContent)
	{
		this.m_mailNotifyImage.gameObject.SetActive(in_newContent);
	}

	private void HandleOnInventoryUpdated(InventoryItemType in_type, int in_oldAmount, int in_newAmount)
	{
		// Runs on any inventory change, whatever the item type. It creates a challenge only when
		// none is active and at least one social currency is affordable, then fires the received
		// and digested events in that order.
		if (!AppSingleton<SocialChallengeSystem>.GetInstance().IsChallengeActive() && AppSingleton<PlayerInventory>.GetInstance().CanAfford(1, InventoryItemType.SOCIAL_CURRENCY))
		{
			AppSingleton<SocialChallengeSystem>.GetInstance().CreateNewChallenge();
			AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("SocialCurrencyReceived");
			AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("SocialCurrencyDigested");
			this.UpdateSocialButton();
		}
	}

	private void HandleMessageChanged(List<JSONMessage> in_newMessages)
	{
		// Ignores empty lists and updates nothing while the mail group is hidden, for example
		// after HideHUD. The badge shows when the media center counts at least one displayable
		// message.
		if (in_newMessages.Count > 0 && this.m_mailGroup.activeInHierarchy)
		{
			this.UpdateMailButton(SceneSingleton<UIMediaCenterController>.GetInstance().GetNumDisplayableMessages(in_newMessages) > 0);
		}
	}

	public void HideSocialButton()
	{
		this.m_socialButtonPanel.SetActive(false);
	}

	public void OnClickMailButton()
	{
		if (!this.TryStunButtons())
		{
			return;
		}
		AppSingleton<AudioSystem>.GetInstance().Play("Select", 0f, 0);
		// The badge is cleared before the media center opens, and the stun is left set.
		this.UpdateMailButton(false);
		SceneSingleton<UIMediaCenterController>.GetInstance().ShowMediaCenter();
	}

	public void OnClickedGooglePlay()
	{
		// An authenticated player sees achievements; otherwise a connection is started. The icon
		// sprite is not refreshed here.
		if (AppSingleton<AchievementSystem>.GetInstance().IsAuthenticated())
		{
			AppSingleton<AchievementSystem>.GetInstance().ShowAchievements();
		}
		else
		{
			AppSingleton<AchievementSystem>.GetInstance().Connect();
		}
	}

	public void OnClickInfoButton()
	{
		// Not stun-guarded, so it can open the credits popup while other buttons are blocked.
		SceneSingleton<PopupManager>.GetInstance().Push(SceneSingleton<CreditsScreenManager>.GetInstance(), PopupManager.Priority.MEDIUM);
	}

	public void OnClickZapparButton()
	{
		if (!this.TryStunButtons())
		{
			return;
		}
		AppSingleton<AudioSystem>.GetInstance().Play("Select", 0f, 0);
		SceneSingleton<ZapparController>.GetInstance().StartZappar(ZapparRewardConfirmController.TextContent.ITEMS_AWARDED_NORMAL);
	}

	public void OnClickSaleButton()
	{
		if (!this.TryStunButtons())
		{
			return;
		}
		SceneSingleton<StorefrontUISystem>.GetInstance().ShowSale();
		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.OFFER_BUTTON_PRESSED, new string[0]);
	}

	public void HideLowerHudElements()
	{
		// Hides only the island swap group and the Digimarc button; everything else is left as it
		// is.
		this.m_islandSwapGroup.SetActive(false);
		this.m_digimarcButton.SetActive(false);
	}

	/// <summary>
	/// Leaves the Digimarc and go-to-map buttons alone. Clearing m_saleActive makes the next Update
	/// clear the sale timer.
	/// </summary>
	public void HideHUD()
	{
		this.m_premiumBar.SetActive(false);
		this.m_energyBar.SetActive(false);
		this.m_settingsGroup.SetActive(false);
		this.m_mailGroup.SetActive(false);
		this.m_toonsButton.SetActive(false);
		this.m_zapparGroup.SetActive(false);
		this.m_islandSwapGroup.SetActive(false);
		this.m_socialButtonPanel.SetActive(false);
		this.m_saleButton.SetActive(false);
		this.m_saleActive = false;
	}

	public void ShowHUD()
	{
		this.m_premiumBar.SetActive(true);
		this.m_energyBar.SetActive(true);
		this.m_settingsGroup.SetActive(true);
		this.m_mailGroup.SetActive(true);
		this.m_toonsButton.SetActive(true);
		this.m_digimarcButton.SetActive(true);
		// The Zappar group returns only if the device reported compatibility.
		this.m_zapparGroup.SetActive(this.m_zapparCompatibile);
		Maybe<LevelsListSystem.LevelInfo> highestUnlockedLevelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo("BirdIsland");
		Maybe<LevelsListSystem.LevelInfo> highestUnlockedLevelInfo2 = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo("PigIsland");
		// LevelIndex appears zero-based here, hence the +1. With an unlock level of 10 and a
		// highest Bird Island index of 9, 9+1 >= 10 shows the button. Any unlocked Pig Island
		// level also shows it. The Bird Island result is read without HasValue, so at least one
		// level must be unlocked there. If the test fails, the group stays hidden from HideHUD.
		if (highestUnlockedLevelInfo.GetValue().LevelIndex + 1 >= GeneralEconomyMetadata.GetIslandSwapButtonUnlockLevel() || (highestUnlockedLevelInfo2.HasValue() && highestUnlockedLevelInfo2.GetValue().LevelIndex >= 0))
		{
			this.ShowIslandSwapButton(true);
		}
		this.UpdateSocialButton();
		this.UpdateSalesButton();
		this.m_zapparButton.gameObject.SetActive(this.m_zapparCompatibile);
	}

	public void ShowIslandSwapButton(bool in_show)
	{
		this.m_islandSwapGroup.SetActive(in_show);
		if (in_show)
		{
			// The button's contents are refreshed every time the group is shown.
			UIIslandSwapButton uiislandSwapButton = this.m_islandSelectionButton.GetComponent<UIIslandSwapButton>();
			uiislandSwapButton.UpdateContents();
		}
	}

	public void ShowStore()
	{
		// When the energy restock popup is on screen, the store opens without checking or setting
		// the stun. Otherwise TryStunButtons must succeed.
		if (!(SceneSingleton<PopupManager>.GetInstance().GetDisplayedPopup() is EnergyRestockPanelController) && !this.TryStunButtons())
		{
			return;
		}
		SceneSingleton<StorefrontUISystem>.GetInstance().ShowStore();
		AppSingleton<AudioSystem>.GetInstance().Play("MenuOn", 0f, 0);
	}

	public void OnClickJumpToMap()
	{
		// Blocked while a level card is visible or a map ceremony runs; this handler uses no stun.
		if (!this.m_levelCardController.IsVisible() && !SceneSingleton<MapCeremonyController>.GetInstance().IsCeremonyActive())
		{
			SceneSingleton<MapStreamingSystem>.GetInstance().AutoMoveCameraHighestUnlocked();
			AppSingleton<AudioSystem>.GetInstance().Play("Select", 0f, 0);
			AppSingleton<AudioSystem>.GetInstance().Play("TransitionWoosh", 0f, 0);
			AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("GoToHighestLevelButtonPressed");
		}
	}

	public void OnClickJumpToVillage()
	{
		if (!this.m_levelCardController.IsVisible() && !SceneSingleton<MapCeremonyController>.GetInstance().IsCeremonyActive())
		{
			SceneSingleton<MapStreamingSystem>.GetInstance().AutoMoveCameraToVillage();
			AppSingleton<AudioSystem>.GetInstance().Play("Select", 0f, 0);
			AppSingleton<AudioSystem>.GetInstance().Play("TransitionWoosh", 0f, 0);
			AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.VILLAGE_BUTTON_MAP_PRESSED, new string[0]);
		}
	}

	public void OnClickIslandSwitch()
	{
		if (!this.TryStunButtons())
		{
			return;
		}
		MiscellaneousStorage instance = AppSingleton<MiscellaneousStorage>.GetInstance();
		// Clears the new-island-content flag before switching.
		if (instance.GetNewPlayableIslandContent())
		{
			instance.SetNewPlayableIslandContent(false);
		}
		AppSingleton<AudioSystem>.GetInstance().Play("Select", 0f, 0);
		AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("SagaMapExited");
		AppSingleton<SceneLoadSystem>.GetInstance().SwitchIsland();
		// The stun is cleared, but the buttons are then disabled, so further presses are blocked
		// by disabled Button components instead of the flag.
		this.ResetButtonStun();
		this.EnableButtons(false);
	}

	public void OnClickDigimarc()
	{
		if (this.TryStunButtons())
		{
			AppSingleton<DigimarcStateSystem>.GetInstance().StartTutorialFlow();
			// The stun is released right after the Digimarc flow starts, so other buttons work
			// again at once.
			this.ResetButtonStun();
		}
	}

	public void ShowGotoMapButton(bool in_visible)
	{
		if (in_visible)
		{
			// Uses the button controller's Enable and Disable instead of SetActive.
			this.m_gotoMapButton.Enable();
		}
		else
		{
			this.m_gotoMapButton.Disable();
		}
	}

	public void ShowGotoMapLowerButton(bool in_visible)
	{
		this.m_gotoMapLowerButton.SetActive(in_visible);
	}

	public bool IsGotoLatestUpperButtonVisible()
	{
		// Reads activeSelf of the upper button's object, which this class never sets directly.
		return this.m_gotoMapButton.gameObject.activeSelf;
	}

	public bool IsGotoLatestButtonLowerVisible()
	{
		return this.m_gotoMapLowerButton.gameObject.activeSelf;
	}

	/// <summary>
	/// Unrecognised states fall back to the full-sound icon.
	/// </summary>
	public void UpdateAudioUI(AudioSystem.AudioState in_audioState)
	{
		switch (in_audioState)
		{
		case AudioSystem.AudioState.PLAY_ALL:
			this.m_audioSpriteSetter.SetSprite("IconVillageSound");
			break;
		case AudioSystem.AudioState.SFX_ONLY:
			this.m_audioSpriteSetter.SetSprite("IconVillageSoundEffects");
			break;
		case AudioSystem.AudioState.NONE:
			this.m_audioSpriteSetter.SetSprite("IconVillageNoSound");
			break;
		default:
			this.m_audioSpriteSetter.SetSprite("IconVillageSound");
			break;
		}
	}

	public void OnAudioButtonPressed()
	{
		this.CycleAudioState();
		AppSingleton<AudioSystem>.GetInstance().Play("Select", 0f, 0);
	}

	/// <summary>
	/// The cycle is PLAY_ALL, then SFX_ONLY, then NONE, then back to PLAY_ALL. From NONE it goes to
	/// SFX_ONLY instead when external music is playing, so game music is not turned on over it. Any
	/// other state is left unchanged, but the icon is still refreshed.
	/// </summary>
	private void CycleAudioState()
	{
		switch (AppSingleton<AudioSystem>.GetInstance().GetCurrentAudioState())
		{
		case AudioSystem.AudioState.PLAY_ALL:
			AppSingleton<AudioSystem>.GetInstance().SetCurrentAudioState(AudioSystem.AudioState.SFX_ONLY);
			break;
		case AudioSystem.AudioState.SFX_ONLY:
			AppSingleton<AudioSystem>.GetInstance().SetCurrentAudioState(AudioSystem.AudioState.NONE);
			break;
		case AudioSystem.AudioState.NONE:
			if (!AppSingleton<AudioSystem>.GetInstance().IsExternalMusicPlaying())
			{
				AppSingleton<AudioSystem>.GetInstance().SetCurrentAudioState(AudioSystem.AudioState.PLAY_ALL);
			}
			else
			{
				AppSingleton<AudioSystem>.GetInstance().SetCurrentAudioState(AudioSystem.AudioState.SFX_ONLY);
			}
			break;
		}
		this.UpdateAudioUI(AppSingleton<AudioSystem>.GetInstance().GetCurrentAudioState());
	}

	/// <summary>
	/// Acts only on a real transition of a single flag. For example, with the mask at 3, turning UI
	/// off gives 2 and raises the event with false; repeating the call does nothing. A combined
	/// value such as 3 matches no branch, so it is a no-op.
	/// </summary>
	private void SetInteractibility(UIMapHudController.Interactability in_type, bool in_state)
	{
		if (in_state)
		{
			if (in_type == UIMapHudController.Interactability.UIInteractable && (this.m_interactability & 1) == 0)
			{
				this.m_interactability |= (int)in_type;
				if (this.UIInteractibilityChanged != null)
				{
					this.UIInteractibilityChanged(true);
				}
			}
			else if (in_type == UIMapHudController.Interactability.RaycastInteractable && (this.m_interactability & 2) == 0)
			{
				this.m_interactability |= (int)in_type;
			}
		}
		else if (in_type == UIMapHudController.Interactability.UIInteractable && (this.m_interactability & 1) != 0)
		{
			this.m_interactability &= ~(int)in_type;
			if (this.UIInteractibilityChanged != null)
			{
				this.UIInteractibilityChanged(false);
			}
		}
		else if (in_type == UIMapHudController.Interactability.RaycastInteractable && (this.m_interactability & 2) != 0)
		{
			this.m_interactability &= ~(int)in_type;
		}
	}

	public bool CheckInteractability(UIMapHudController.Interactability in_type)
	{
		// For a combined flag value, this returns true if any one of its bits is set.
		return (this.m_interactability & (int)in_type) != 0;
	}

	public void ExecuteCommand(UIMapHudController.Command in_command)
	{
		// A null command changes nothing. A default Command turns both kinds of interactability
		// on.
		if (in_command != null)
		{
			this.SetInteractibility(UIMapHudController.Interactability.RaycastInteractable, in_command.RaycastInteractable);
			this.SetInteractibility(UIMapHudController.Interactability.UIInteractable, in_command.UIInteractable);
		}
	}

	/// <summary>
	/// Toggles Button.enabled rather than activating objects, so hidden buttons stay hidden. The
	/// goto-map button goes through ShowGotoMapButton instead.
	/// </summary>
	public void EnableButtons(bool in_enabled)
	{
		this.EnableGameObjectButton(this.m_socialButtonPanel, in_enabled);
		this.EnableGameObjectButton(this.m_settingsGroup, in_enabled);
		this.EnableGameObjectButton(this.m_mailGroup, in_enabled);
		this.EnableGameObjectButton(this.m_zapparGroup, in_enabled);
		this.EnableGameObjectButton(this.m_islandSelectionButton, in_enabled);
		this.ShowGotoMapButton(in_enabled);
		this.EnableGameObjectButton(this.m_gotoMapLowerButton, in_enabled);
		this.EnableGameObjectButton(this.m_saleButton, in_enabled);
		this.EnableGameObjectButton(this.m_digimarcButton, in_enabled);
		this.EnableGameObjectButton(this.m_toonsButton, in_enabled);
		this.m_audioButton.enabled = in_enabled;
		// Even when enabling, the Zappar button stays disabled unless the device is compatible.
		this.m_zapparButton.enabled = (in_enabled ? this.m_zapparCompatibile : false);
	}

	private void EnableGameObjectButton(GameObject in_object, bool in_enabled)
	{
		// Missing objects and objects without a Button are skipped silently.
		if (in_object == null)
		{
			return;
		}
		UnityEngine.UI.Button button = in_object.GetComponent<UnityEngine.UI.Button>();
		if (button == null)
		{
			return;
		}
		button.enabled = in_enabled;
	}

	public Vector3 GetIslandSelectPosition()
	{
		RectTransform rectTransform = this.m_islandSelectionButton.transform as RectTransform;
		// Returns the button's position in its parent's local space, not world space.
		return rectTransform.parent.InverseTransformPoint(rectTransform.position);
	}

	public GameObject GetZapparButton()
	{
		return this.m_zapparButton.gameObject;
	}

	public void UpdateDigimarcMicIndicatorStatus()
	{
		// The indicator mirrors the Digimarc state only when this is called, as Start does once.
		this.m_digimarcOnIndicator.SetActive(AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcActive());
	}

	/// <summary>
	/// The values are single bits and are combined in m_interactability.
	/// </summary>
	[Flags]
	public enum Interactability
	{
		UIInteractable = 1,
		RaycastInteractable = 2
	}

	/// <summary>
	/// Both fields default to true, so a new Command enables everything.
	/// </summary>
	public class Command
	{
		public bool UIInteractable = true;

		public bool RaycastInteractable = true;
	}

	/// <summary>
	/// Receives the new value of the UI interactability bit.
	/// </summary>
	public delegate void InteractibilityChangedDelegate(bool in_interactive);
}
