/*
 * Runs the social challenge screen: it finds its UI parts in OnAwake, subscribes to inventory,
 * message, blur and back-key events in Start, and on every OnShown rebuilds the avatars, ribbon,
 * score markers and progress bar before starting either a tutorial or the score ceremony.
 * ChangeState is the central state machine: CEREMONY counts each participant's new score into
 * their marker and then into the team bar, one after another, and ends in IDLE, which may move on
 * to MYSTERY_BOX when rewards are waiting. Update polls the remaining time and switches to
 * OUTCOME_LOSE once it runs out while idle. The fields m_currentState, m_ceremoneyQueued and
 * m_hasWatchedRewardAd are shared across these paths and decide which buttons and HUD elements
 * show. OnRelease removes the subscriptions made in Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;


/// <summary>
/// Scene-wide single instance, so other scene objects can reach it through
/// SceneSingleton&lt;UISocialChallengeController&gt;.GetInstance().
/// </summary>
public class UISocialChallengeController : SceneSingleton<UISocialChallengeController>
{

	const string k_playButtonName = "PlayButton";
	const string k_mapButton = "MapButton";
	const string k_videoButton = "VideoButton";
	const string k_newsfeedPanelName = "Newsfeed";
	const string k_timeRemainingTextName = "TimeRemainingText";
	const string k_challengeNumberText = "SocialChallengeCountText";
	const string k_challengeTitleText = "SocialChallengeTitleText";
	const string k_premCostText = "CostText";
	const string k_outcomePanelGOName = "ChallengeOutcomePanel";
	const string k_progressExplosion = "ProgressExplosion";
	const string k_infoPanelExplosion = "InfoPanelExplosion";
	const string k_infoPanel = "InfoPanel";
	const string k_participantsPanelName = "SocialPlayerCanvases";
	const string k_premiumHUDBar = "PremiumHUDBar";
	const string k_ribbonGOName = "RibbonImage";
	const string k_progressBarName = "TargetScoreProgressBar";
	const string k_premiumImageName = "PremiumImage";
	const string k_inviteList = "InviteList";

	const string k_defaultTitle = "SocialChallenge";

	/// <summary>
	/// Price of the buy-in and of the reward-ad payout, and the number shown on the cost text.
	/// </summary>
	const int k_premiumCost = 1;
	/// <summary>
	/// Seconds a participant marker takes to count from its displayed score up to its level score
	/// during the ceremony.
	/// </summary>
	const float k_scoreTweenTime = 0.75f;
	
	/// <summary>
	/// Seconds for the info panel and buttons to slide in on Show or out on Hide.
	/// </summary>
	const float k_panelMoveDuration = 0.4f;

	#region tutorials

	/// <summary>
	/// Tutorial keys are this prefix followed by 1, 2 or 3; see TryLaunchOnShownTutorial.
	/// </summary>
	const string k_tutorialKeyPrefix = "SocialChallengeTutorialOnShown";

	#endregion

	#region GameEvents

	public const string k_collectPressedGameEventKey = "SocialChallengeCollectPressed"; // int: targetScore    
	public const string k_socialCeremonyCompleteEventKey = "SocialCeremonyComplete";

	#endregion

	/// <summary>
	/// Ribbon sprites for the stages of a challenge; OnShown picks one in proportion to how far the
	/// current level is through the level count.
	/// </summary>
	static readonly string[] k_ribbonSpriteNames = {
		"TreasureHuntTitle02a",
		"TreasureHuntTitle02b",
		"TreasureHuntTitle02c",
		"TreasureHuntTitle02d",
		"TreasureHuntTitle02e"
	};

	const string k_debugGOName = "DebugOptions";

	Button m_playButton;
	Button m_videoButton;
	RectTransform m_infoPanel;
	RectTransform m_mapButtonRectTransform;
	/// <summary>
	/// Anchor offsets that Hide tweens to so the panels leave the screen; Show tweens them back to
	/// zero.
	/// </summary>
	readonly Vector2 k_offScreenLeft = new Vector2(-1000, 0);
	readonly Vector2 k_offScreenBottom = new Vector2(0, -1000);
	TMP_Text m_timeRemainingText;
	TMP_Text m_challengeNumberText;
    TMP_Text m_challengeTitleText;
    TMP_Text m_playButtonText;
	CanvasGroup m_premiumHudGroup;
	Image m_premiumImage;
	TMP_Text m_premCostText;
	UISpriteSetter m_ribbonSetter;
	/// <summary>
	/// Marker 0 is reserved for the local player and markers from 1 on hold the other participants
	/// in list order, so their order must match AssembleAvatars and GetMarkerIndex.
	/// </summary>
	UISocialPlayerMarkerController[] m_teamPlayerMarkers;
	GameObject m_participantsPanel;
	UISocialChallengeProgressBar m_progerssBar;
	GameObject m_progressExplosion;
	GameObject m_infoPanelExplosion;
	UIChallengeOutcomePanelController m_outcomePanel;
	UIInviteListController m_inviteListController;
	/// <summary>
	/// Cached participant count, refreshed in OnShown; ResetData and the ceremony loop stop at this
	/// bound.
	/// </summary>
	int m_participantCount;
	BlurImageController m_blurController;

	/// <summary>
	/// Starts as NONE, which HandleOnMessagesChanged treats like IDLE.
	/// </summary>
	ScreenState m_currentState;
	/// <summary>
	/// Set when a ceremony is asked for while one is running; CeremonyComplete then runs another
	/// pass instead of going idle.
	/// </summary>
	bool m_ceremoneyQueued = false;
	/// <summary>
	/// True after a reward ad paid out; hides the premium HUD and icon until PlaySocialChallenge
	/// clears it.
	/// </summary>
	bool m_hasWatchedRewardAd = false;
	/// <summary>
	/// Non-null only while the quit box opened by the back key keeps time stopped; cleared when the
	/// player picks the second option.
	/// </summary>
	TimeScaleSystem.TimeProfileRequest m_timeProfileRequest;

	UISocialNewsPanelController m_newsPanelController;

	bool m_showingDebugMenu = false;
	GameObject m_debugGO;

	public enum ScreenState
	{
		NONE,
		IDLE,
		CEREMONY,
		MYSTERY_BOX,
		XP_PANEL,
		OUTCOME_LOSE
	}

	/// <summary>
	/// The transition lock is held for the whole lookup so that no scene transition runs while the
	/// UI references are half set; increment and decrement must stay paired.
	/// </summary>
	public override void OnAwake()
	{
		AppSingleton<TransitionSystem>.GetInstance().IncrementLock("UISocialChallengeController-OnAwake");

		//MonoBehavior
		m_infoPanel = transform.FindChild(k_infoPanel).GetComponent<RectTransform>();
		m_mapButtonRectTransform = transform.FindChild(k_mapButton).GetComponent<RectTransform>();

		m_playButton = gameObject.FindComponentFromChildObject<Button>(k_playButtonName).GetValue();
		m_playButtonText = m_playButton.gameObject.GetComponentInChildren<TMP_Text>();
		m_videoButton = gameObject.FindComponentFromChildObject<Button>(k_videoButton).GetValue();
		m_timeRemainingText = gameObject.FindComponentFromChildObject<TMP_Text>(k_timeRemainingTextName).GetValue();
		m_challengeNumberText = gameObject.FindComponentFromChildObject<TMP_Text>(k_challengeNumberText).GetValue();
        m_challengeTitleText = gameObject.FindComponentFromChildObject<TMP_Text>(k_challengeTitleText).GetValue();
		m_premCostText = gameObject.FindComponentFromChildObject<TMP_Text>(k_premCostText).GetValue();

		m_participantsPanel = GameObject.Find(k_participantsPanelName);
		m_progerssBar = GameObject.Find(k_progressBarName).GetComponent<UISocialChallengeProgressBar>();
		m_teamPlayerMarkers = m_participantsPanel.GetComponentsInChildren<UISocialPlayerMarkerController>();

		m_outcomePanel = GameObject.Find(k_outcomePanelGOName).GetComponent<UIChallengeOutcomePanelController>();
		m_inviteListController = gameObject.FindComponentFromChildObject<UIInviteListController>(k_inviteList).GetValue();
		m_blurController = GetComponentInParent<BlurImageController>();
		m_premiumImage = gameObject.FindComponentFromChildObject<Image>(k_premiumImageName).GetValue();
		m_ribbonSetter = gameObject.FindComponentFromChildObject<UISpriteSetter>(k_ribbonGOName).GetValue();
		m_debugGO = GameObjectUtils.FindChildByName(this.gameObject, k_debugGOName).GetValueOrDefault(null);

		m_premiumHudGroup = gameObject.FindComponentFromChildObject<CanvasGroup>(k_premiumHUDBar).GetValue();
		// The HUD starts hidden; entering IDLE fades it in if the tutorial and ad conditions allow
		// it.
		EnablePremiumHUD(false);

		m_newsPanelController = gameObject
			.FindComponentFromChildObject<UISocialNewsPanelController>(k_newsfeedPanelName)
			.GetValueOrDefault(null);

		//Effects
		InitParticleEffects();

		AppSingleton<TransitionSystem>.GetInstance().DecrementLock("UISocialChallengeController-OnAwake");
	}

	private void HandleOnMessagesChanged(List<JSONMessage> in_messages)
	{
		//When messages change, some may be the start of the ceremony. If we are idle, we go to the ceremony state
		//It is important to keep this independent of Logged In apis stage. Social Challenges and the rest of the app
		//only get updated on LoggedInApis (and after player Login), so if messages are created server side it is very
		//likely that we will not be in the idle state in preparation for the incoming member updates. 
		if(m_currentState == ScreenState.IDLE || m_currentState == ScreenState.NONE)
		{
			ChangeState(ScreenState.CEREMONY);
		}
	}

	/// <summary>
	/// Fades the header and play-button texts out while blur is on and back in when it is off,
	/// starting from the time text's current alpha so a fade that is cut short continues from where
	/// it stopped.
	/// </summary>
	public void HandleOnBlurEnable(bool in_enabled)
	{
		float opacity = in_enabled ? 0.0f : 1.0f;
		float startOpacity = m_timeRemainingText.color.a;
		DOTween.To( x => 
		{
			m_timeRemainingText.alpha = x;
			m_challengeNumberText.alpha = x;
			m_challengeTitleText.alpha = x;
			m_playButtonText.alpha = x;
		}, startOpacity, opacity, 0.6f).SetEase(Ease.InOutQuart);
	}

	/// <summary>
	/// Setup waits until after OnAwake so every reference is already cached; OnShown at the end
	/// builds the first display and may start the ceremony.
	/// </summary>
	void Start()
	{	
		m_timeRemainingText.text = string.Empty;
		AppSingleton<PlayerInventory>.GetInstance().GetStorage().OnInventoryUpdated += HandleInventoryUpdated;
		AppSingleton<MessageCenter>.GetInstance().OnMessagesChanged += HandleOnMessagesChanged;
		AppSingleton<BlurSystem>.GetInstance().OnBlurEnable += HandleOnBlurEnable;
		m_showingDebugMenu = AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI();
		m_debugGO.SetActive(m_showingDebugMenu);
		OnShown();

		AppSingleton<AnalyticsEventSystem>.GetInstance().PushToUIStack(AnalyticsEventSystem.UIScreen.SOCIAL);
		SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Subscribe( InputSubscribers.k_UIScene, OnBackButtonPressed );
	}

	/// <summary>
	/// The info panel explosion is placed at the info panel's screen position, with its depth
	/// shifted by the camera's z times its z scale, and stays inactive until GoToMysteryBox enables
	/// it.
	/// </summary>
	void InitParticleEffects()
	{
		m_progressExplosion = m_progerssBar.transform.parent.FindChild(k_progressExplosion).gameObject;

		Vector3 infoPanelPos = m_infoPanel.position;
		float offset = Camera.main.transform.position.z * Camera.main.transform.localScale.z;
		m_infoPanelExplosion = GameObject.Find(k_infoPanelExplosion);
		m_infoPanelExplosion.SetActive(false);
		m_infoPanelExplosion.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(infoPanelPos.x, infoPanelPos.y, infoPanelPos.z- offset));
	}

	/// <summary>
	/// On resume, the pause news panel is pushed only if one is ready, no highlight or tutorial is
	/// running, and the screen is idle, so it never covers a ceremony or a reward.
	/// </summary>
	void OnApplicationPause(bool in_paused)
	{
		if(!in_paused
			&& AppSingleton<AdsSystem>.GetInstance().IsNewsReady(AdsSystem.NewsfeedPlacements.PAUSE)
			&& !SceneSingleton<HighlightingSystem>.GetInstance().IsActive()
			&& !AppSingleton<TutorialSystem>.GetInstance().IsTutorialRunning()
			&& m_currentState == ScreenState.IDLE)
		{
			SceneSingleton<PopupManager>.GetInstance().Push(m_newsPanelController, PopupManager.Priority.MEDIUM);
		}
	}

	/// <summary>
	/// Re-entering the current state does nothing, except that asking for CEREMONY again marks a
	/// queued pass, so ceremony requests made mid-count are not lost.
	/// </summary>
	public void ChangeState(ScreenState in_state)
	{
		if(m_currentState == in_state)
		{
			if(in_state == ScreenState.CEREMONY)
			{
				m_ceremoneyQueued = true;
			}
			return;
		}
		m_currentState = in_state;
		switch (m_currentState)
		{
			// A lost challenge closes the invite list and premium HUD, and UpdateButtons then
			// shows the buttons the challenge state still allows.
			case ScreenState.OUTCOME_LOSE:
				m_outcomePanel.Show(UIChallengeOutcomePanelController.ChallengeOutcome.LOSE);
				if(m_inviteListController.IsShowing)
				{
					m_inviteListController.HideInviteList();
				}
				EnablePremiumHUD(false);
				UpdateButtons();
				break;
			// Idle re-enables the invite list and XP panel that the ceremony turned off, announces
			// that the ceremony is done, and moves straight on to the mystery box when rewards are
			// pending.
			case ScreenState.IDLE:
				UpdateButtons();
				AppSingleton<GameEventSystem>.GetInstance().TriggerEvent(k_socialCeremonyCompleteEventKey);
				m_inviteListController.CanShow(true);
				SceneSingleton<UISocialXPPanelController>.GetInstance().CanShow(true);
				EnablePremiumHUD(true);
				if (AppSingleton<SocialChallengeSystem>.GetInstance().AreRewardsWaiting())
				{
					// A nested ChangeState, so m_currentState ends up as MYSTERY_BOX, not IDLE.
					ChangeState(ScreenState.MYSTERY_BOX);
				}
			break;
			case ScreenState.CEREMONY:
				BeginCeremony();
			break;
			case ScreenState.MYSTERY_BOX:
				GoToMysteryBox();
			break;
			// The XP panel hides only the premium HUD; the dismiss action passed to ShowXPPanel
			// decides where the screen goes next.
			case ScreenState.XP_PANEL:
				EnablePremiumHUD(false);
			break;
		}
	}

	/// <summary>
	/// Polled every frame; any negative remaining time counts as expired.
	/// </summary>
	void Update()
	{
		TimeSpan elapsedTime = AppSingleton<SocialChallengeSystem>.GetInstance().GetRemainingTimeSpan();
		if (elapsedTime.TotalSeconds >= 0)
		{
			m_timeRemainingText.text = StringUtils.GetFormattedTimeString(elapsedTime.TotalSeconds);
		}
		// This last condition will stop the challenge outcome panel from popping up multiple times
		// if it hasn't been removed because a message hasn't arrived
		else if (!m_outcomePanel.IsShowing() && m_currentState == ScreenState.IDLE)
		{
			ChangeState(ScreenState.OUTCOME_LOSE);
		}
	}
		
	/// <summary>
	/// Time is stopped once per open quit box; the cached request keeps a second press from
	/// creating a second request while the first is held.
	/// </summary>
	void OnBackButtonPressed()
	{
		if (m_timeProfileRequest == null)
		{
			m_timeProfileRequest = SceneSingleton<TimeScaleSystem>.GetInstance().CreateTimeStopTimeProfileRequest(this.gameObject);
		}

		string messageText = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("QUIT_MESSAGE");
		
		// The box is matched by its text, so repeated back presses do not stack copies of the same
		// quit prompt.
		if (!AppSingleton<MessageBoxSystem>.GetInstance().IsBoxActive(messageText))
		{
			AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(true);
			AppSingleton<MessageBoxSystem>.GetInstance().RequestImmediateTwoButtonsMessageBox(
				messageText,
				AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_YES"),
				() => { Application.Quit(); },
				() => 
				{ 
					m_timeProfileRequest.Unrequest();
					m_timeProfileRequest = null;
					AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
				},
				true);
		}
	}

	/// <summary>
	/// Sets displayed scores to zero so the next ceremony counts each participant up from nothing
	/// to their full level score.
	/// </summary>
	private void ResetData()
	{
		for (int i = 0; i < m_participantCount; ++i)
		{
			AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipantsList()[i]).DisplayScore = 0;
		}
		m_progerssBar.ResetEffects();
	}

	/// <summary>
	/// Slides the panels and buttons back on screen; in_onComplete runs when the info panel tween
	/// finishes, and markers appear one after another with a 0.2 s gap, so the third marker starts
	/// at 0.4 s.
	/// </summary>
	public void Show(Action in_onComplete = null, bool in_resetData = false)
	{
		if(in_resetData)
		{
			ResetData();
		}

		m_infoPanel.DOAnchorPos(Vector2.zero, k_panelMoveDuration).OnComplete(
			() => 
			{
				if(in_onComplete != null)
				{
					in_onComplete();
				}
			});
		m_playButton.GetComponent<RectTransform>().DOAnchorPos(Vector2.zero, k_panelMoveDuration);
		m_videoButton.GetComponent<RectTransform>().DOAnchorPos(Vector3.zero,k_panelMoveDuration);
		m_mapButtonRectTransform.DOAnchorPos(Vector2.zero, k_panelMoveDuration);

		float delay = 0;
		for(int i = 0; i < m_teamPlayerMarkers.Length; ++i)
		{
			m_teamPlayerMarkers[i].Show(delay);
			delay += 0.2f;
		}
		OnShown();
	}

	/// <summary>
	/// Reverse of Show: in_onComplete runs after the info panel leaves, and all markers hide at
	/// once with no stagger.
	/// </summary>
	public void Hide(Action in_onComplete = null)
	{
		m_infoPanel.DOAnchorPos(k_offScreenLeft, k_panelMoveDuration).OnComplete(
			() =>
			{
				if(in_onComplete != null)
				{
					in_onComplete();
				}
			});
		m_videoButton.GetComponent<RectTransform>().DOAnchorPos(k_offScreenBottom, k_panelMoveDuration);
		m_playButton.GetComponent<RectTransform>().DOAnchorPos(k_offScreenBottom, k_panelMoveDuration);
		m_mapButtonRectTransform.DOAnchorPos(k_offScreenBottom, k_panelMoveDuration);

		for(int i = 0; i < m_teamPlayerMarkers.Length; ++i)
		{
			m_teamPlayerMarkers[i].Hide(0.0f);
		}
	}

	/// <summary>
	/// Clears competing UI before counting scores; if XP points are pending, the local player's XP
	/// panel shows first with auto-banish and its dismiss action starts the score count at
	/// participant 0.
	/// </summary>
	private void BeginCeremony()
	{
		if(m_inviteListController.IsShowing)
		{
			m_inviteListController.HideInviteList();
		}
		m_inviteListController.CanShow(false);

		EnablePremiumHUD(false);

		int participantIndex = 0;
		int levelIndex = AppSingleton<SocialChallengeSystem>.GetInstance().GetCurrentLevelIndex();

		if(AppSingleton<PlayerXP>.GetInstance().PointsToBeAwarded > 0)
		{
			EnablePremiumHUD(false);

			// Show the Social XP panel
			var localID = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
			// ShowXPPanel moves the state to XP_PANEL, so during this path the state is no longer
			// CEREMONY when the counting starts.
			ShowXPPanel(localID.GetValue(), 
				participantIndex, 
				AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(localID.GetValue()).CurrentLevelIndex, 
				() => { UpdateMemberScore(0, levelIndex); }, 
				true);
		}
		else
		{
			UpdateMemberScore(0, levelIndex);
		}
	}

	/// <summary>
	/// Animates participants one at a time in list order. Each step waits for the marker tween and
	/// then the bar tween before calling itself for the next index, so the bar receives deltas in
	/// sequence. The local player is driven through marker 0 and the others from 1, as in
	/// AssembleAvatars.
	/// </summary>
	private void UpdateMemberScore(int in_participantIndex, int in_levelIndex)
	{
		SceneSingleton<UISocialXPPanelController>.GetInstance().CanShow(false);
		SocialChallengeParticipant participant = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipantsList()[in_participantIndex]);
		int currentScore = participant.DisplayScore;
		// The animation shows only the gain since the last ceremony; for example DisplayScore 40
		// and a level score of 100 give a delta of 60, the marker counts 40 to 100, and the bar is
		// then fed 60.
		int deltaScore = participant.LevelScores[in_levelIndex] - currentScore;
		int markerIndex = GetMarkerIndex(in_participantIndex);

		// If the participant has no score to increment by then exit, we also can't show score particles on participants of 0.
		if (deltaScore > 0)
		{
			m_teamPlayerMarkers[markerIndex].ShowScoreParticles(true);
			AppSingleton<AudioSystem>.GetInstance().Play("ScoreCountLoop");

			m_teamPlayerMarkers[markerIndex].SetScore(
				deltaScore + currentScore, 
				k_scoreTweenTime, 
				currentScore, 
				() => 
				{
					//Callback for score complete:
					m_teamPlayerMarkers[markerIndex].ShowScoreParticles(false);
					AppSingleton<AudioSystem>.GetInstance().Stop("ScoreCountLoop");

					// DisplayScore is updated only after the marker tween, so a ceremony that is
					// cut short counts the same gain again next time.
					participant.DisplayScore = participant.LevelScores[in_levelIndex];
					// Particles start from the marker with z pulled back by 10.
					Vector3 particlePos = m_teamPlayerMarkers[markerIndex].transform.position - new Vector3(0, 0, 10);

					AppSingleton<AudioSystem>.GetInstance().Play("SCBarLoop");
					m_progerssBar.BeginProgressCeremony(deltaScore, particlePos, () => 
						{
							AppSingleton<AudioSystem>.GetInstance().Stop("SCBarLoop");

							// Advancing inside the bar callback keeps participants strictly one
							// after another, and the last one leads into CeremonyComplete.
							in_participantIndex++;
							if(in_participantIndex < m_participantCount)
							{
								UpdateMemberScore(in_participantIndex, in_levelIndex);
							}
							else
							{
								CeremonyComplete();
							}
						});
				});
		}
		else
		{
			// A zero or negative delta skips this participant without any tween, sound or bar
			// update.
			in_participantIndex++;
			if(in_participantIndex < m_participantCount)
			{
				UpdateMemberScore(in_participantIndex, in_levelIndex);
			}
			else
			{
				CeremonyComplete();
			}
		}
	}

	/// <summary>
	/// Marker 0 belongs to the local player and the other players follow from 1 in list order, as in
	/// AssembleAvatars.
	/// </summary>
	private int GetMarkerIndex(int in_participantIndex)
	{
		List<string> participants = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipantsList();
		string localID = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValue();
		// For the list [A, local, B], A maps to 1, the local player to 0, and B to 2, because one
		// non-local entry comes before B.
		if (participants[in_participantIndex] == localID)
		{
			return 0;
		}

		int markerIndex = 1;
		for (int i = 0; i < in_participantIndex; ++i)
		{
			if (participants[i] != localID)
			{
				markerIndex++;
			}
		}
		return markerIndex;
	}

	/// <summary>
	/// One queued pass is served by running BeginCeremony again directly without going through
	/// ChangeState; the state stays what it was until a pass ends with nothing queued.
	/// </summary>
	private void CeremonyComplete()
	{
		if(m_ceremoneyQueued)
		{
			m_ceremoneyQueued = false;
			BeginCeremony();
		}
		else
		{
			ChangeState(ScreenState.IDLE);
		}
	}

	/// <summary>
	/// With no active challenge the whole participants panel is hidden and no markers are set up.
	/// </summary>
	void AssembleAvatars()
	{
		if(!AppSingleton<SocialChallengeSystem>.GetInstance().IsChallengeActive())
		{
			m_participantsPanel.SetActive(false);
			return;
		}
		else
		{
			m_participantsPanel.SetActive(true);
		}

		var localID = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		// Both this value and challengeIndex below read the local participant's CurrentLevelIndex,
		// and every avatar's XP panel receives them.
		int currentLevelIndex = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(localID.GetValue()).CurrentLevelIndex;

		// j = 1 skips the marker reserved for the local player
		var participants = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipantsList();
		var challengeIndex = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(localID.GetValue()).CurrentLevelIndex;

		// i walks the participant list and j hands out non-local markers from 1, matching
		// GetMarkerIndex.
		for (int i = 0, j = 1; i < participants.Count; ++i)
		{
			string nickName;
			string hatchID = participants[i];
			
			if (participants[i] == localID.GetValue())
			{
				nickName = MessageCenter.GetLocalUserNameOrFallback();

				// The local marker's failure callback does nothing, unlike other participants,
				// whose failure removes them through AccountRetrievalFailed.
				m_teamPlayerMarkers[0].Init(localID.GetValue(), 0, () => { });
				m_teamPlayerMarkers[0].SetAvatarButtonCallback(() =>
					{ 
						ShowXPPanel(
							localID.GetValue(), 
							challengeIndex,
							currentLevelIndex,
							() =>
							{
								// Closing the XP panel opened from an avatar returns the screen to
								// idle and restores the premium HUD.
								ChangeState(ScreenState.IDLE);
								EnablePremiumHUD(true);
							});
					});
			}
			else if (j < m_teamPlayerMarkers.Length)
			{
				nickName = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(hatchID).DisplayName;
				m_teamPlayerMarkers[j].Init(hatchID, 0, () => { AccountRetrievalFailed(nickName, hatchID); } );
				m_teamPlayerMarkers[j].SetAvatarButtonCallback(() => 
						{ 
							ShowXPPanel(
								hatchID,
								challengeIndex,
								currentLevelIndex,
								() => 
								{ 
									ChangeState(ScreenState.IDLE);
									EnablePremiumHUD(true);
								});
						});

				j++;
			}
			else
			{
				// Participants beyond the available markers are logged and not displayed.
				LogUtils.ErrorLog(string.Format("{0}::AssembleAvatars - Index of or range", GetType()));
			}
		}
	}


	/// <summary>
	/// Puts the screen in XP_PANEL before showing the panel; in_autoBanish is passed through, and
	/// only the ceremony path sets it to true.
	/// </summary>
	void ShowXPPanel(string in_hatchID, 
		int in_challengeIndex,
		int in_currentLvlIndex, 
		Action in_dismissAction = null, 
		bool in_autoBanish = false)
	{
		ChangeState(ScreenState.XP_PANEL);
		SceneSingleton<UISocialXPPanelController>.GetInstance().Show(new UISocialXPPanelController.DisplayMetadata(in_hatchID, in_challengeIndex, in_currentLvlIndex),
			in_autoBanish,
			in_dismissAction);
	}

	/// <summary>
	/// Shows a one-button message box and drops the participant whose account could not be loaded
	/// from the challenge.
	/// </summary>
	void AccountRetrievalFailed(string in_accountName, string in_hatchID)
	{
		var localID = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		string messageKey = String.Empty;
		string message = AppSingleton<LocalisationSystem>.GetInstance().GetResource().GetText(messageKey);
		string ok = AppSingleton<LocalisationSystem>.GetInstance().GetResource().GetText("BUTTON_OKAY");

		AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox(
			message, ok, () => { }, true);

		AppSingleton<SocialChallengeSystem>.GetInstance().RemoveParticipant(in_hatchID);
	}

	/// <summary>
	/// Called from Start, Show, inventory updates and accepted invites, so each refresh rebuilds
	/// avatars and scores from SocialChallengeSystem and then starts a tutorial or a ceremony
	/// request.
	/// </summary>
	void OnShown()
	{
		AssembleAvatars();
		m_timeRemainingText.transform.parent.gameObject.SetActive(AppSingleton<SocialChallengeSystem>.GetInstance().IsChallengeActive());
		m_participantCount = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipantsList().Count;

		int currentLevelIndex = AppSingleton<SocialChallengeSystem>.GetInstance().GetCurrentLevelIndex();
		// Level indices are zero-based, so the displayed challenge number is one higher.
		m_challengeNumberText.text = (currentLevelIndex + 1).ToString();

		int totalChallengeCount = AppSingleton<SocialChallengeSystem>.GetInstance().GetCurrentChallengeLevelCount();
		// Integer division maps levels onto the five ribbons: level index 3 of 10 gives 3*5/10 =
		// 1, and level index 9 of 10 gives 45/10 = 4; the clamp keeps indices past the last level
		// on the final sprite.
		int ribbonIndex = Mathf.Clamp(currentLevelIndex * k_ribbonSpriteNames.Length / totalChallengeCount, 0, k_ribbonSpriteNames.Length - 1); 
		string newRibbonSprite = k_ribbonSpriteNames[ribbonIndex];
		m_ribbonSetter.SetSprite(newRibbonSprite);

		// Buttons stay hidden until UpdateButtons runs when the state reaches IDLE or
		// OUTCOME_LOSE, so they do not appear while a ceremony is still counting.
		m_playButton.gameObject.SetActive(false);
		m_videoButton.gameObject.SetActive(false);
		m_mapButtonRectTransform.gameObject.SetActive(false);

		float challengeTargetScore = AppSingleton<SocialChallengeSystem>.GetInstance().GetCurrentTargetScore();
		float currentScore = 0;
		// Markers and bar show the already displayed scores; the ceremony then adds whatever each
		// participant gained since then.
		for (int i = 0; i < m_participantCount; i++)
		{
			int currentChallengeScore = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipantsList()[i]).DisplayScore;
			currentScore += currentChallengeScore; 
			m_teamPlayerMarkers[GetMarkerIndex(i)].SetScore(currentChallengeScore);
		}

		// For a displayed total of 150 against a target of 200 the bar sits at 0.75, and the texts
		// read 150 and 200; a total past the target is held at a full bar.
		float progressPosition = Mathf.Clamp01(currentScore / challengeTargetScore);
		m_progerssBar.SetProgress(progressPosition);
		m_progerssBar.SetScoreTexts((int)currentScore, (int)challengeTargetScore);

		// When a tutorial launches, the ceremony is not requested on this pass.
		if(!TryLaunchOnShownTutorial())
		{
			ChangeState(ScreenState.CEREMONY);
		}
	}

	/// <summary>
	/// Tutorials are offered only to the challenge owner while time remains and no other tutorial
	/// runs; the first uncompleted one of three is started, and true means one was launched.
	/// </summary>
	bool TryLaunchOnShownTutorial()
	{
		if(AppSingleton<TutorialSystem>.GetInstance().IsTutorialRunning()
			|| AppSingleton<SocialChallengeSystem>.GetInstance().IsLocalUserOwner() == false
			|| AppSingleton<SocialChallengeSystem>.GetInstance().GetRemainingTimeSpan().TotalSeconds <= 0)
		{
			return false;
		}

		// There are several tutorials, though they all are triggered by this controller
		int numberOfOnShownTutorials = 3;
		for(int index = 0; index < numberOfOnShownTutorials; ++index)
		{
			// Keys are numbered from 1 but event labels from 0: if tutorial 1 is done and 2 is
			// not, the key checked is the prefix plus 2 and the event fired is SocialUIOnShown_1.
			string localTutorialKey = $"{k_tutorialKeyPrefix}{index+1}";
			string challengeLabel = $"{"SocialUIOnShown_"}{index}";

			if(!AppSingleton<TutorialSystem>.GetInstance().HasTutorialCompleted(localTutorialKey))
			{
				AppSingleton<GameEventSystem>.GetInstance().TriggerEvent(challengeLabel);
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Only social currency changes that leave the player able to pay the cost refresh the screen;
	/// other items and amounts too low to afford are ignored.
	/// </summary>
	void HandleInventoryUpdated(InventoryItemType in_type, int in_oldAmount, int in_newAmount)
	{
		if (in_type == InventoryItemType.SOCIAL_CURRENCY && AppSingleton<PlayerInventory>.GetInstance().CanAfford(k_premiumCost, InventoryItemType.SOCIAL_CURRENCY))
		{
			OnShown();
		}
	}

	/// <summary>
	/// Play shows for an active challenge unless rewards are waiting, it is ending, or in its grace
	/// period. Video also needs a ready ad, not WAITING_TO_PLAY, and IsVideoPlayAvailable. The
	/// premium icon needs Play shown, no watched ad, the first tutorial done, and not
	/// WAITING_TO_PLAY.
	/// </summary>
	void UpdateButtons()
	{
		SocialChallengeSystem socialChallengeSystem = AppSingleton<SocialChallengeSystem>.GetInstance();
		var isChallengeActive = socialChallengeSystem.IsChallengeActive();
		bool showPlayButton = isChallengeActive;
		SocialChallengeSystem.ChallengeState challengeState = socialChallengeSystem.GetChallengeState();
        
		bool showVideoPlayButton = AppSingleton<AdsSystem>.GetInstance().IsRewardAdReady(AdsSystem.RewardAdPlacements.RETRY_CHALLENGE);
		bool showLaunchXIcon = !m_hasWatchedRewardAd && AppSingleton<TutorialSystem>.GetInstance().HasTutorialCompleted("SocialChallengeTutorialOnShown1");

		if (isChallengeActive)
		{
			switch (challengeState)
			{
				case SocialChallengeSystem.ChallengeState.REWARDS_WAITING:
				case SocialChallengeSystem.ChallengeState.ENDING:
				case SocialChallengeSystem.ChallengeState.GRACE_PERIOD:
					showPlayButton = false;
					showVideoPlayButton = false;
					break;
				case SocialChallengeSystem.ChallengeState.WAITING_TO_PLAY:
					showVideoPlayButton = false;
					showLaunchXIcon = false;
					break;
				default:
					break;
			}
		}

		m_playButton.gameObject.SetActive(showPlayButton);
        
		m_premCostText.text = k_premiumCost.ToString();

		m_videoButton.gameObject.SetActive(showVideoPlayButton && socialChallengeSystem.IsVideoPlayAvailable());
		m_premiumImage.gameObject.SetActive(showPlayButton && showLaunchXIcon);
		// The map button is always shown, giving a way out in every challenge state.
		m_mapButtonRectTransform.gameObject.SetActive(true);
	}

	/// <summary>
	/// Any running fade is killed first so a newer request wins. Showing needs no watched ad and
	/// the first on-shown tutorial completed, or the HUD stays hidden even when in_enabled is true.
	/// </summary>
	public void EnablePremiumHUD(bool in_enabled)
	{
		m_premiumHudGroup.DOKill();
		in_enabled = in_enabled && !m_hasWatchedRewardAd && AppSingleton<TutorialSystem>.GetInstance().HasTutorialCompleted("SocialChallengeTutorialOnShown1");

		float opacity;
		Ease  easeType;
		if(in_enabled)
		{
			opacity = 1.0f;
			easeType = Ease.OutQuad;
			m_premiumHudGroup.interactable = true;
			// The scale is restored before fading in because a finished fade-out leaves it at
			// zero.
			m_premiumHudGroup.transform.localScale = Vector3.one;
		}
		else
		{
			m_premiumHudGroup.interactable = false;
			opacity = 0.0f;
			easeType = Ease.InQuad;
		}

		m_premiumHudGroup.DOFade(opacity, 0.3f)
			.SetEase(easeType)
			.OnComplete(() => 
				{
					if(!in_enabled)
					{
						m_premiumHudGroup.transform.localScale = Vector3.zero;
					}
				});
		// Input is switched at once rather than after the fade, so a fading-out HUD cannot be
		// tapped.
		m_premiumHudGroup.interactable = in_enabled;
		m_premiumHudGroup.blocksRaycasts = in_enabled;
	}

	/// <summary>
	/// A watched ad pays out the premium cost, marks the ad used for this round, hides the premium
	/// icon and turns off further video plays until the next PlaySocialChallenge clears the flag
	/// here.
	/// </summary>
	public void OnClickVideoButton()
	{
		AppSingleton<AudioSystem>.GetInstance().Play("Select");
		AppSingleton<AdsSystem>.GetInstance().ShowRewardAd(
			AdsSystem.RewardAdPlacements.RETRY_CHALLENGE,
			new Payout(InventoryItemType.PREMIUM_CURRENCY, k_premiumCost),
			() => 
			{
				m_hasWatchedRewardAd = true;
				m_premiumImage.gameObject.SetActive(false);
				AppSingleton<SocialChallengeSystem>.GetInstance().SetVideoPlayAvailable(false);

				AppSingleton<AudioSystem>.GetInstance().Play("Collect");
			},
			() => { LogUtils.WarningLog("Play social challenge reward Ad unsuccessful" ); }
		);
	}

	/// <summary>
	/// The gating check receives this method as a retry, so the click runs again once content is
	/// ready; play needs one social currency in stock.
	/// </summary>
	public void OnClickPlaySocialChallenge()
	{
		AppSingleton<AudioSystem>.GetInstance().Play("Select");
		if (AppSingleton<SocialChallengeSystem>.GetInstance().CheckContentGating(
			delegate
			{
				OnClickPlaySocialChallenge();
			}) == AssetDownloadGatingDialog.State.READY
			&& AppSingleton<PlayerInventory>.GetInstance().CanAfford(1, InventoryItemType.SOCIAL_CURRENCY))
		{
			//If Challenge is not started then it's a buy in
			if (AppSingleton<SocialChallengeSystem>.GetInstance().GetChallengeState() == SocialChallengeSystem.ChallengeState.WAITING_FOR_TEAM)
			{
				if (AppSingleton<PlayerInventory>.GetInstance().TrySpendPremiumCurrency(k_premiumCost, "Social Challenge - Buy in"))
				{
					PlaySocialChallenge();
				}
			}
			else
			{
				PlaySocialChallenge();
			}
		}
	}

    /// <summary>
    /// Clears the watched-ad flag so the premium HUD can show again for the new round, then hands
    /// control to SocialChallengeSystem with the level music.
    /// </summary>
    private void PlaySocialChallenge()
    {
        m_hasWatchedRewardAd = false;
		AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("PlaySocialChallenge");
		AppSingleton<AudioSystem>.GetInstance().Play("PlaySoc");
		AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack("LevelSocialMusic", 4, 1.75f);
		AppSingleton<SocialChallengeSystem>.GetInstance().PlaySocialChallenge();
	}

	public void OnClickMapButton()
	{
		AppSingleton<AudioSystem>.GetInstance().Play("MenuOff");
		// Stops the score count loop in case the player leaves during a ceremony, before the map
		// scene loads.
		AppSingleton<AudioSystem>.GetInstance().Stop("ScoreCountLoop");
		AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.MAP);
	}

	public void OnInviteAccepted(string in_ID)
	{
		OnShown();
	}

	/// <summary>
	/// Each system is checked for null before unsubscribing, so teardown continues when a system
	/// instance is not available.
	/// </summary>
	public override void OnRelease()
	{
		if(m_premiumHudGroup != null)
		{
			m_premiumHudGroup.DOKill();
		}

		if (AppSingleton<PlayerInventory>.GetInstance() != null)
		{
			AppSingleton<PlayerInventory>.GetInstance().GetStorage().OnInventoryUpdated -= HandleInventoryUpdated;
		}
		if (AppSingleton<AnalyticsEventSystem>.GetInstance() != null)
		{
			AppSingleton<AnalyticsEventSystem>.GetInstance().SelectivelyPopUIStack(AnalyticsEventSystem.UIScreen.SOCIAL);
		}
		if(SceneSingleton<InputSystem>.GetInstance() != null)
		{
			SceneSingleton<InputSystem>.GetInstance().Unsubscribe(InputSubscribers.k_selecting);
			SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe( InputSubscribers.k_UIScene );
		}
		if(AppSingleton<BlurSystem>.GetInstance() != null)
		{
			AppSingleton<BlurSystem>.GetInstance().OnBlurEnable -= HandleOnBlurEnable;
		}
		if(AppSingleton<MessageCenter>.GetInstance() != null)
		{
			AppSingleton<MessageCenter>.GetInstance().OnMessagesChanged -= HandleOnMessagesChanged;
		}
	}

	/// <summary>
	/// The reward sequence fires at set times: sounds and the bar explosion now, the info panel
	/// explosion and the mystery box at 0.3 s, and the bar loop sound and explosion stop at 2.0 s;
	/// the collect event fires at once, before either delay.
	/// </summary>
	private void GoToMysteryBox()
	{
		// When the box reports collection, the current level info is handed back to
		// SocialChallengeSystem.OnRewardsCollected.
		SocialChallengeMysteryBoxSystem.OnRewardsCollectedDelegate rewardsCollected = () => 
		{
			var info = AppSingleton<SocialChallengeSystem>.GetInstance().GetCurrentLevelInfo();

			AppSingleton<SocialChallengeSystem>.GetInstance().OnRewardsCollected(info);
		};

		AppSingleton<AudioSystem>.GetInstance().Play("Select");
		AppSingleton<AudioSystem>.GetInstance().Play("SCGift");
		m_progressExplosion.SetActive(true);
		AppSingleton<AudioSystem>.GetInstance().Play("SCBarLoop");

		// The invite list and XP panel are closed so they do not sit over the mystery box.
		if(m_inviteListController.IsShowing)
		{
			m_inviteListController.HideInviteList();
		}
		if(SceneSingleton<UISocialXPPanelController>.GetInstance().IsShowing())
		{
			SceneSingleton<UISocialXPPanelController>.GetInstance().Hide();
		}

		StartCoroutine(CoroutineUtils.Schedule(0.3f, () => 
			{ 
				AppSingleton<AudioSystem>.GetInstance().Play("SocToMB"); 
				m_infoPanelExplosion.SetActive(true);
				SceneSingleton<SocialChallengeMysteryBoxSystem>.GetInstance().Activate(rewardsCollected);
			}));		
		StartCoroutine(CoroutineUtils.Schedule(2.0f, () => 
			{
				AppSingleton<AudioSystem>.GetInstance().Stop("SCBarLoop");
				m_progressExplosion.SetActive(false);
			}));
		AppSingleton<GameEventSystem>.GetInstance().TriggerEvent(k_collectPressedGameEventKey);
	}

	public void ShowStore()
	{
		SceneSingleton<StorefrontUISystem>.GetInstance().ShowStore();
		AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
	}

	/// <summary>
	/// Debug aid: gives the first fake participant 999999 for the current level with a display
	/// score of 0, so the next ceremony counts that whole amount.
	/// </summary>
	private void SendMockUpdate()
	{
		var socialChallenge = AppSingleton<SocialChallengeSystem>.GetInstance();

		var participantsList = socialChallenge.GetParticipantsList().ToArray();
		SocialChallengeParticipant fakeParticipant = null;

		for (int i = 0; i < participantsList.Length; ++i)
		{
			if(socialChallenge.GetParticipant(participantsList[i]).IsFakeAccount)
			{
				fakeParticipant = socialChallenge.GetParticipant(participantsList[i]);
				break;
			}
		}

		if(fakeParticipant != null)
		{
			fakeParticipant.LevelScores[socialChallenge.GetCurrentLevelIndex()] = 999999;
			fakeParticipant.DisplayScore = 0;
			socialChallenge.DebugUpdate(fakeParticipant);

			// Only runs when a fake participant exists; otherwise nothing changes.
			ChangeState(ScreenState.CEREMONY);
		}
	}

	/// <summary>
	/// Debug aid, active only while the debug menu is shown: sets the local player's level score to
	/// 110% of the target, so a target of 200 becomes 220, then starts a ceremony to count it.
	/// </summary>
	public void DebugCompleteChallenge()
	{
		if(!m_showingDebugMenu)
		{
			return;
		}

		var localID = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		SocialChallengeParticipant playerScore = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(localID.GetValue());
		if (playerScore != null)
		{
			int progressNumber = AppSingleton<SocialChallengeSystem>.GetInstance().GetCurrentTargetScore();
			playerScore.LevelScores[playerScore.CurrentLevelIndex] = (int)(progressNumber*1.1f);

			ChangeState(ScreenState.CEREMONY);
		}
	}
}
