/*
 * Runs the full-screen media popup. A MediaState picks which child panel is shown, whether the
 * background is blurred, and whether the bottom buttons panel slides in. The PopupManager drives
 * it through the IPopup methods: OnShow enters a state, and OnDismiss returns to NONE and restores
 * the map HUD. Events from MessageCenter and AdsSystem, subscribed in Start and removed in
 * OnRelease, update the mail count badge and the new-content icons on the buttons. Entering EVENT
 * can swap the music track, and leaving it restores the saved one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

/***
 * UIMediaCenterController handles controlling the views that take over the full screen
 * and are not overlayping only part of the screen.
 */
public class UIMediaCenterController :
	SceneSingleton<UIMediaCenterController>,
	IPopup<UIMediaCenterController.MediaState, bool>
{
	public enum MediaState
	{
		NONE,
		XPROMO,
		INBOX,
		EVENT,
		CPL,
		MAIN_MENU_XPROMO
	}

	private const string k_buttonPanelName = "ButtonsPanel";
	private const string k_messageCenterGOName = "InboxPanel";
	private const string k_xPromoPanelName = "XPromoPanel";
	private const string k_cplPanelName = "CplPanel";
	private const string k_eventPanelName = "EventPanel";
	private const string k_mainMenuCrossPromoName = "MainMenuCrossPromo";
	private const string k_newMessageIndicatorName = "MailCountImage";
	private const string k_newXPromoIconsName = "NewXPromoIcon";
	private const string k_newCplIconsName = "NewCplIcon";
	private const string k_newEventIconName = "NewEventIcon";
	private const string k_xPromoButtonName = "MediaXPromoButton";
	private const string k_cplButtonName = "MediaCplButton";
	private const string k_mailButtonName = "MediaMailButton";
	private const string k_eventButtonName = "MediaEventButton";
	private const string k_buttonImageName = "Icon";
	private const string k_activeBackingSprite = "HUDIconVillage";
	private const string k_inactiveBackingSprite = "ContainerRanking02";

	private const float k_buttonPanelTweenTime = 0.3f;
	private const float k_scaleTweenTime = 0.2f;
	private const float k_inactiveAlpha = 0.4f;
	private const float k_activeAlpha = 1.0f;
	private const float k_alphaTime = 0.3f;

	/// <summary>
	/// Blur behind the panels; ChangeState turns it on for every state but NONE.
	/// </summary>
	private BlurImageController m_blurController;

	/// <summary>
	/// Anchored Y targets for sliding the buttons panel in and out, set in Start.
	/// </summary>
	private float m_buttonPanelOnY;
	private float m_buttonPanelOffY;

	/// <summary>
	/// Unread mail shown on the inbox badge; it grows with each message batch and resets to 0 on
	/// opening the inbox.
	/// </summary>
	private int m_newMailCount;
	private bool m_isNewXPromo;
	private bool m_isNewCpl;
	private bool m_isNewEvent;
	/// <summary>
	/// Track that was playing before the event music started; it is restored on leaving EVENT.
	/// </summary>
	private string m_prevMapMusic = string.Empty;
	/// <summary>
	/// True only between starting the event music and restoring m_prevMapMusic.
	/// </summary>
	private bool m_deLaSouldMusicPlaying;

	private RectTransform m_buttonsPanel;
	private Transform m_newMailIndicator;
	private TMP_Text m_newMailCountText;
	private RectTransform m_newXPromoIcon;
	private RectTransform m_newCplIcon;
	private RectTransform m_newEventIcon;
	private GameObject m_xPromoButton;
	private GameObject m_cplButton;
	private GameObject m_mailButton;
	private GameObject m_eventButton;
	
	private MediaState m_currState = MediaState.NONE;
	private UIMessageCenterController m_messageCenterController;
	private UINewsfeedController m_xPromoController;
	private UINewsfeedController m_cplfeedController;
	private UINewsfeedController m_eventFeedController;
	private UICrossPromoController m_mainMenuXPromoController;
	/// <summary>
	/// Panel of the current state, or null in NONE; ChangeState dismisses it before picking the
	/// next one.
	/// </summary>
	private UIMediaPanelController m_currentPanel;

	public MediaState CurrentState { get { return m_currState; } }

	public override void OnAwake()
	{
		FindRefs();
	}

	private void FindRefs()
	{
		m_blurController = this.GetComponent<BlurImageController>();
		m_buttonsPanel = GameObjectUtils.FindComponentFromChildObject<RectTransform>(this.gameObject,
			k_buttonPanelName).GetValueOrDefault(null);
		m_messageCenterController = GameObjectUtils.FindComponentFromChildObject<UIMessageCenterController>(this.gameObject,
			k_messageCenterGOName).GetValueOrDefault(null);
		m_xPromoController = GameObjectUtils.FindComponentFromChildObject<UINewsfeedController>(this.gameObject,
			k_xPromoPanelName).GetValueOrDefault(null);
		m_cplfeedController = GameObjectUtils.FindComponentFromChildObject<UINewsfeedController>(this.gameObject,
			k_cplPanelName).GetValueOrDefault(null);
		m_eventFeedController = GameObjectUtils.FindComponentFromChildObject<UINewsfeedController>(this.gameObject,
			k_eventPanelName).GetValueOrDefault(null);
		m_mainMenuXPromoController = GameObjectUtils.FindComponentFromChildObject<UICrossPromoController>(this.gameObject,
			k_mainMenuCrossPromoName).GetValueOrDefault(null);
		m_newMailIndicator = GameObjectUtils.FindComponentFromChildObject<Transform>(this.gameObject,
			k_newMessageIndicatorName).GetValueOrDefault(null);
		m_newMailCountText = m_newMailIndicator.GetComponentInChildren<TMP_Text>();
		// The icon and button lookups search under m_buttonsPanel, so it must be found first.
		m_newXPromoIcon = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_buttonsPanel.gameObject,
			k_newXPromoIconsName).GetValueOrDefault(null);
		m_newCplIcon = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_buttonsPanel.gameObject,
			k_newCplIconsName).GetValueOrDefault(null);
		m_newEventIcon = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_buttonsPanel.gameObject,
			k_newEventIconName).GetValueOrDefault(null);
		m_xPromoButton = GameObjectUtils.FindChildByName(m_buttonsPanel.gameObject,
			k_xPromoButtonName).GetValueOrDefault(null);
		m_cplButton = GameObjectUtils.FindChildByName(m_buttonsPanel.gameObject,
			k_cplButtonName).GetValueOrDefault(null);
		m_mailButton = GameObjectUtils.FindChildByName(m_buttonsPanel.gameObject,
			k_mailButtonName).GetValueOrDefault(null);
		m_eventButton = GameObjectUtils.FindChildByName(m_buttonsPanel.gameObject,
			k_eventButtonName).GetValueOrDefault(null);
	}

	private void Start()
	{
		m_buttonPanelOnY = 0.0f;
		// The off position is 1.5 panel heights below the anchor, so a panel 200 units tall slides
		// to -300.
		m_buttonPanelOffY = m_buttonsPanel.rect.height * -1.5f;
		AppSingleton<MessageCenter>.GetInstance().OnMessagesChanged += HandleMessageChanged;
		AppSingleton<AdsSystem>.GetInstance().OnNewContentHandlerUpdate += HandleNewContentUpdate;
		m_blurController.ShowBlur(false);
		UpdateCPLButton();
		UpdateEventButton();
		UpdateXPromoButton();
		// The badge reads m_newMailCount, which is still 0 here, not the argument.
		UpdateMailButton(0);
		// m_currState already starts as NONE, so this call returns early; the explicit ShowBlur
		// and ShowButtonsPanel calls set the hidden look instead.
		ChangeState(MediaState.NONE);
		ShowButtonsPanel(false);
	}

	public bool TryDisplayNewMiniEvents()
	{
		bool didDisplay = false;

		// Nothing is pushed while a transition is loading, a highlight or tutorial is running, or
		// the mini-event state is DO_NOT_DISPLAY or NONE.
		if (!AppSingleton<TransitionSystem>.GetInstance().IsLoading() &&
			!SceneSingleton<HighlightingSystem>.GetInstance().IsActive() &&
			!AppSingleton<TutorialSystem>.GetInstance().IsTutorialRunning() &&
			AppSingleton<AdsSystem>.GetInstance().MiniEventState != AdsSystem.MiniEventStates.DO_NOT_DISPLAY &&
			AppSingleton<AdsSystem>.GetInstance().MiniEventState != AdsSystem.MiniEventStates.NONE)
		{
			MediaState eventState = MediaState.NONE;
			PopupManager.Priority popupPriority = PopupManager.Priority.LOW;

			// The cross-promo is checked first and gets HIGHEST priority; the event feed is used
			// only when the promo case does not match and the state asks for mini events.
			if (AppSingleton<AdsSystem>.GetInstance().IsCrossPromoReady(AdsSystem.CrossPromoPlacements.MAIN_MENU) &&
			   AppSingleton<AdsSystem>.GetInstance().MiniEventState == AdsSystem.MiniEventStates.DISPLAY_CROSS_PROMO)
			{
				eventState = MediaState.MAIN_MENU_XPROMO;
				didDisplay = true;
				popupPriority = PopupManager.Priority.HIGHEST;
			}
			else if (AppSingleton<AdsSystem>.GetInstance().IsNewsReady(AdsSystem.NewsfeedPlacements.EVENT) &&
					 AppSingleton<AdsSystem>.GetInstance().MiniEventState == AdsSystem.MiniEventStates.DISPLAY_MINI_EVENTS)
			{
				eventState = MediaState.EVENT;
				didDisplay = true;
				popupPriority = PopupManager.Priority.HIGH;
			}

			if (didDisplay)
			{
				// A popup is pushed only when one of the two cases matched.
				SceneSingleton<PopupManager>.GetInstance().Push(this, popupPriority,
					eventState, false);
			}
		}

		return didDisplay;
	}

	public void OnShow(MediaState in_state, bool in_showButtonsPanel)
	{
		ChangeState(in_state);
		// This call overrides the ShowButtonsPanel inside ChangeState, so in_showButtonsPanel has
		// the final say, INBOX included.
		ShowButtonsPanel(in_showButtonsPanel);
		// Marking mini events as handled makes TryDisplayNewMiniEvents refuse until something sets
		// another state.
		AppSingleton<AdsSystem>.GetInstance().MiniEventState = AdsSystem.MiniEventStates.DO_NOT_DISPLAY;
	}

	/**
	 * Will get called when new messages are downloaded from server
	 */
	private void HandleMessageChanged(List<JSONMessage> in_newMessages)
	{
		// An empty batch leaves the badge untouched; otherwise only the messages the inbox panel
		// counts as displayable are added.
		if (in_newMessages.Count > 0)
		{
			m_newMailCount += GetNumDisplayableMessages(in_newMessages);
			UpdateMailButton(m_newMailCount);
		}
	}

	private void HandleNewContentUpdate(string in_placement, int in_newCount)
	{
		// The placement string is matched against the ads system's name table, indexed by the
		// NewsfeedPlacements value.
		if (in_placement.Equals(AdsSystem.k_newsfeedPlacements[(int)AdsSystem.NewsfeedPlacements.XPROMO]))
		{
			// If you are on the xpromo screen, newContent shouldn't display the notifier icon
			m_isNewXPromo = ((in_newCount > 0) && (CurrentState != MediaState.XPROMO));
			// A zero count clears the flag, shrinking the icon to 0.
			UpdateXPromoButton();
		}
		else if (in_placement.Equals(AdsSystem.k_newsfeedPlacements[(int)AdsSystem.NewsfeedPlacements.CPL]))
		{
			// If you are on the CPL screen, newContent shouldn't display the notifier icon
			m_isNewCpl = ((in_newCount > 0) && (CurrentState != MediaState.CPL));
			UpdateCPLButton();
		}
		else if (in_placement.Equals(AdsSystem.k_newsfeedPlacements[(int)AdsSystem.NewsfeedPlacements.EVENT]))
		{
			// If you are on the event screen, newContent shouldn't display the notifier icon
			m_isNewEvent = ((in_newCount > 0) && (CurrentState != MediaState.EVENT));
			UpdateEventButton();
		}
	}

	private void InitButtonsPanel()
	{
		// Feed buttons show only for feeds with news ready; the mail button is not touched here.
		m_xPromoButton.SetActive(AppSingleton<AdsSystem>.GetInstance().IsNewsReady(
			m_xPromoController.m_newsType));
		m_cplButton.SetActive(AppSingleton<AdsSystem>.GetInstance().IsNewsReady(
			m_cplfeedController.m_newsType));
		m_eventButton.SetActive(AppSingleton<AdsSystem>.GetInstance().IsNewsReady(
			m_eventFeedController.m_newsType));
		// Matches the strip's width to the current panel, so m_currentPanel must be set.
		m_buttonsPanel.sizeDelta = new Vector2(
			(m_currentPanel.transform as RectTransform).sizeDelta.x, m_buttonsPanel.sizeDelta.y);

		// Counts active direct children; each one gets an equal slice of the anchor range.
		int count = 0;
		for (int j = 0; j < m_buttonsPanel.childCount; j++)
		{
			if (m_buttonsPanel.GetChild(j).gameObject.activeSelf)
			{
				count++;
			}
		}
		float posAmt = 1.0f / count;
		// count * posAmt is 1, so xPos starts at 0; with 3 buttons posAmt is about 0.333 and the
		// anchors are 0-0.333, 0.333-0.667 and 0.667-1.
		float xPos = 0.5f - ((count * posAmt) * 0.5f);
		for (int i = 0; i < m_buttonsPanel.childCount; i++)
		{
			if (m_buttonsPanel.GetChild(i).gameObject.activeSelf)
			{
				RectTransform button = m_buttonsPanel.GetChild(i).GetComponent<RectTransform>();
				AspectRatioFitter aspectRatioFitter = button.GetComponent<AspectRatioFitter>();

				button.anchorMin = new Vector2(xPos, button.anchorMin.y);
				button.anchorMax = new Vector2(xPos + posAmt, button.anchorMax.y);
				button.anchoredPosition = Vector2.zero;
				// Width is the height times the child's AspectRatioFitter ratio, so every active
				// child needs one.
				button.sizeDelta = new Vector2(button.rect.height * aspectRatioFitter.aspectRatio, button.sizeDelta.y);

				xPos += posAmt;
			}
		}
	}

	private void UpdateMailButton(int in_newMailCount)
	{
		// Killing first lets a new count interrupt a running bounce.
		m_newMailIndicator.DOKill();

		if (m_newMailCount > 0)
		{
			m_newMailIndicator.DOScale(1.0f, k_scaleTweenTime).SetEase(Ease.OutBounce);

			m_newMailCountText.text = m_newMailCount.ToString();
		}
		else
		{
			m_newMailIndicator.DOScale(0.0f, k_scaleTweenTime).SetEase(Ease.InBounce);
			m_newMailCountText.text = "0";
		}
	}

	private void UpdateXPromoButton()
	{
		m_newXPromoIcon.DOKill();

		// The new-content icon grows to 1 when flagged and shrinks to 0 otherwise; the CPL and
		// event icons follow the same rule.
		float scale = m_isNewXPromo ? 1.0f : 0.0f;
		m_newXPromoIcon.DOScale(scale, k_scaleTweenTime).SetEase(Ease.OutCubic);
	}

	private void UpdateCPLButton()
	{
		m_newCplIcon.DOKill();

		float scale = m_isNewCpl ? 1.0f : 0.0f;
		m_newCplIcon.DOScale(scale, k_scaleTweenTime).SetEase(Ease.OutCubic);
	}

	private void UpdateEventButton()
	{
		m_newEventIcon.DOKill();

		float scale = m_isNewEvent ? 1.0f : 0.0f;
		m_newEventIcon.DOScale(scale, k_scaleTweenTime).SetEase(Ease.OutCubic);
	}

	private void ShowButtonsPanel(bool in_show)
	{
		float panelY = in_show ? m_buttonPanelOnY : m_buttonPanelOffY;
		// Kills any slide in progress so rapid show and hide calls end at the latest target.
		m_buttonsPanel.DOKill();
		m_buttonsPanel.DOAnchorPosY(panelY, k_buttonPanelTweenTime)
			.SetEase(Ease.OutCubic);
		if (in_show)
		{
			// Only on show: the layout is rebuilt, the current screen's button is dimmed with the
			// inactive backing, and the others are set to full.
			InitButtonsPanel();
			SetButtonActiveState(m_mailButton, CurrentState != MediaState.INBOX);
			SetButtonActiveState(m_xPromoButton, CurrentState != MediaState.XPROMO);
			SetButtonActiveState(m_cplButton, CurrentState != MediaState.CPL);
			SetButtonActiveState(m_eventButton, CurrentState != MediaState.EVENT);
		}
	}

	private void OnApplicationPause(bool in_paused)
	{
		// On resume, the cross-promo feed is pushed at HIGH priority when news is ready and no
		// highlight, tutorial or other popup is active.
		if (!in_paused &&
			AppSingleton<AdsSystem>.GetInstance().IsNewsReady(AdsSystem.NewsfeedPlacements.XPROMO) &&
			!SceneSingleton<HighlightingSystem>.GetInstance().IsActive() &&
			!AppSingleton<TutorialSystem>.GetInstance().IsTutorialRunning() &&
			!SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying())
		{
			SceneSingleton<PopupManager>.GetInstance().Push(this, PopupManager.Priority.HIGH,
				MediaState.XPROMO, false);
		}
	}
    
	private void SetButtonActiveState(GameObject in_buttonGO, bool in_activeState)
	{
		// The button must have a child named Icon with an Image.
		Image iconImg = GameObjectUtils.FindComponentFromChildObject<Image>(
			                in_buttonGO, k_buttonImageName).GetValue();
		// Active icons fade to 1 and inactive ones to 0.4, over 0.3 seconds.
		float iconAlpha = in_activeState ? k_activeAlpha : k_inactiveAlpha;
		iconImg.DOFade(iconAlpha, k_alphaTime).SetEase(Ease.OutCubic);

		UISpriteSetter spriteSetter = in_buttonGO.GetComponent<UISpriteSetter>();
		string backingString = in_activeState ? k_activeBackingSprite : k_inactiveBackingSprite;
		spriteSetter.SetSprite(backingString);
	}

	private void ChangeState(MediaState in_state)
	{
		if (in_state == m_currState)
		{
			return;
		}
		// Leaving EVENT restores the saved music before m_currState changes.
		if (m_currState == MediaState.EVENT)
		{
			TryPlaySagaMapAudio();
		}
		m_currState = in_state;

		// The old panel is dismissed before the new one is shown, even when the next state is
		// NONE.
		if (m_currentPanel != null)
		{
			m_currentPanel.Dismiss();
		}

		bool darkenBackground = true;
		bool showMediaButtons = true;

		// Every state but NONE blurs the background; MAIN_MENU_XPROMO also keeps the buttons panel
		// hidden.
		switch (m_currState)
		{
			case MediaState.NONE:
			{
				darkenBackground = false;
				showMediaButtons = false;
				m_currentPanel = null;
				break;
			}
			case MediaState.INBOX:
			{
				darkenBackground = true;
				showMediaButtons = true;
				m_currentPanel = m_messageCenterController;
				break;
			}
			case MediaState.EVENT:
			{
				darkenBackground = true;
				showMediaButtons = true;
				m_currentPanel = m_eventFeedController;
				TryPlayDeLaSoulAudio();
				break;
			}
			case MediaState.XPROMO:
			{
				darkenBackground = true;
				showMediaButtons = true;
				m_currentPanel = m_xPromoController;
				break;
			}
			case MediaState.CPL:
			{
				darkenBackground = true;
				showMediaButtons = true;
				m_currentPanel = m_cplfeedController;
				break;
			}
			case MediaState.MAIN_MENU_XPROMO:
			{
				darkenBackground = true;
				showMediaButtons = false;
				m_currentPanel = m_mainMenuXPromoController;
				break;
			}
		}

		if (m_currentPanel != null)
		{
			m_currentPanel.Show();
		}
		m_blurController.ShowBlur(darkenBackground);
		ShowButtonsPanel(showMediaButtons);
	}

	private bool TryPlayDeLaSoulAudio()
	{
		if (GeneralEconomyMetadata.IsDeLaSoulActive())
		{
			// Saves the current track first so TryPlaySagaMapAudio can restore it.
			m_prevMapMusic = AppSingleton<AudioSystem>.GetInstance().GetCurrentMusicTrack();
			AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack("DeLaSoulTrack", 1f, -0.1f);
			m_deLaSouldMusicPlaying = true;
			return true;
		}
		return false;
	}

	private bool TryPlaySagaMapAudio()
	{
		// Restores only when the event music was started, so leaving EVENT without it leaves the
		// music alone.
		if (m_deLaSouldMusicPlaying)
		{
			AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack(m_prevMapMusic, 1f, -0.1f);
			m_deLaSouldMusicPlaying = false;
			return true;
		}
		return false;
	}

	public void OnClickInbox()
	{
		AudioSystem.GetInstance().Play("Select", 0f, 0);
		ChangeState(MediaState.INBOX);
		// Reset after the state change; the badge then shrinks to 0.
		m_newMailCount = 0;
		UpdateMailButton(m_newMailCount);
	}

	public void OnClickXPromo()
	{
		// This needs to be done before the state changes for proper button state behavior
		m_isNewXPromo = false;
		UpdateXPromoButton();
		AudioSystem.GetInstance().Play("Select", 0f, 0);
		ChangeState(MediaState.XPROMO);
	}

	public void OnClickCPL()
	{
		// This needs to be done before the state changes for proper button state behavior
		m_isNewCpl = false;
		UpdateCPLButton();
		AudioSystem.GetInstance().Play("Select", 0f, 0);
		ChangeState(MediaState.CPL);
	}

	public void OnClickEvent()
	{
		AudioSystem.GetInstance().Play("Select", 0f, 0);
		// The event flag is cleared after the state change, unlike XPROMO and CPL, which clear
		// theirs before it.
		ChangeState(MediaState.EVENT);
		m_isNewEvent = false;
		UpdateEventButton();
	}

	public void OnClickClose()
	{
		AudioSystem.GetInstance().Play("Select", 0f, 0);
		DismissAllPanels();
	}

	public void DismissAllPanels()
	{
		// Checks for a missing PopupManager before dismissing.
		if (SceneSingleton<PopupManager>.GetInstance() != null)
		{
			SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
		}
	}

	public int GetNumDisplayableMessages(List<JSONMessage> in_newMessages)
	{
		// Delegates to the inbox panel, which decides which messages count.
		return m_messageCenterController.GetNumDisplayableMessages(in_newMessages);
	}

	public void ShowMediaCenter()
	{
		// Opens on the inbox at MEDIUM priority.
		SceneSingleton<PopupManager>.GetInstance().Push(this, PopupManager.Priority.MEDIUM, MediaState.INBOX,
			true);
	}

	public void OnGainFocus()
	{
		// stubbed
	}

	public void OnLoseFocus()
	{
		// stubbed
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
		// Restores the map HUD, then returns to NONE, which dismisses the panel, removes the blur,
		// hides the buttons and restores music after EVENT, then resets the HUD button stun.
		SceneSingleton<UIMapHudController>.GetInstance().ShowHUD();
		ChangeState(MediaState.NONE);
		SceneSingleton<UIMapHudController>.GetInstance().ResetButtonStun();
	}

	public bool HandleBackButtonPress()
	{
		return false;
	}

	public override void OnRelease()
	{
		// Removes the handlers added in Start; either singleton may already be null at release.
		MessageCenter messageCenter = AppSingleton<MessageCenter>.GetInstance();
		if (messageCenter != null)
		{
			messageCenter.OnMessagesChanged -= HandleMessageChanged;
		}
		AdsSystem adsSystem = AppSingleton<AdsSystem>.GetInstance();
		if (adsSystem != null)
		{
			adsSystem.OnNewContentHandlerUpdate -= HandleNewContentUpdate;
		}
	}
}
