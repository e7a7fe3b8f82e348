/*
 * Shows a sliding XP panel for one social challenge participant and, for the local player,
 * animates pending XP into ranks and rewards. Show fills the name, avatar, challenge, score and
 * last-played text and gets rank data: from PlayerXP for the local player, from the participant
 * for fake accounts, and by a fetch otherwise. It then slides in and enters AWARDING_XP. Update
 * moves one pending point per frame through AwardPoint and pauses in DISPLAY_REWARD at each
 * completed rank. When no points remain, it saves and either stays SHOWING or banishes itself.
 * Hide grants any points still pending, slides out and ends in HIDDEN, and m_currState and
 * m_prevState carry the flow between these calls.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISocialXPPanelController : SceneSingleton<UISocialXPPanelController> 
{
	/// <summary>
	/// Seconds taken by both the slide-in and the slide-out.
	/// </summary>
	private const float k_tweenTime = 0.5f;
	/// <summary>
	/// Seconds the panel pauses on each completed rank before awarding resumes.
	/// </summary>
	private const float k_rewardDisplayTime = 0.334f;
	/// <summary>
	/// Delay before an auto-banished panel hides once awarding ends.
	/// </summary>
	private const float k_banishDelay = 1f;

	private const string k_rewardsPanelName = "RewardsPanel";
	private const string k_scoreTextName = "ScoreText";
    private const string k_nameTextName = "NameText";
    private const string k_lastPlayedTextName = "LastPlayedText";
    private const string k_challengeTitleTextName = "ChallengeTitleText";
	private const string k_avatarImageName = "AvatarImage";
	private const string k_closeButtonName = "CloseButton";

    /// <summary>
    /// XP points moved from pending to displayed per AwardPoint call, so one point per frame while
    /// awarding.
    /// </summary>
    private const int k_decrement = 1;

	private UIRewardPanelController m_rewardsPanelController;
	private UISocialRankProgressBar m_socialXpProgressBar;
	/// <summary>
	/// Player, challenge and level the panel is showing, set by Show.
	/// </summary>
	private DisplayMetadata m_currentMetadata;
	/// <summary>
	/// Rank and XP shown for the current player: built locally for the local player and fake
	/// accounts, parsed from fetched data otherwise.
	/// </summary>
	private PlayerXP.MetaData m_xpMetadata;
	private TextMeshPro m_scoreText;
	private Text m_nameText;
    private TextMeshPro m_lastPlayedText;
    private TextMeshPro m_challengeTitleText;
	private System.Action m_dismissAction = () => {};
	private GameObject m_closeButtonGO;
	private Image m_avatarImage;
	private State m_currState = State.HIDDEN;
	/// <summary>
	/// State before the last ChangeState, which SkipRewards returns to after a reward pause.
	/// </summary>
	private State m_prevState = State.HIDDEN;
	private float m_onScreenX;
	private float m_offScreenX;
	/// <summary>
	/// Seconds left in the current reward pause; reset to zero when awarding starts.
	/// </summary>
	private float m_currDisplayTime;
	/// <summary>
	/// Gates Update, so only the local player's panel runs the award animation.
	/// </summary>
	private bool m_isLocalPlayer;
	/// <summary>
	/// When set, finishing the award moves to BANISH instead of SHOWING, and the close button is
	/// hidden.
	/// </summary>
	private bool m_autoBanish;
	private BlurImageController m_blurController;
	/// <summary>
	/// Checked only by Show; clearing it does not hide a panel already on screen.
	/// </summary>
	private bool m_canShow = true;

	public override void OnAwake()
	{
		GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		FindReferences();
	}

	private void Start()
	{
		m_onScreenX = 0.0f;
		// Off-screen X is half the screen width plus the panel width: a 1080-wide screen and a
		// 600-wide panel give 540 + 600 = 1140. The near-zero-length tween places the panel there
		// at once.
		m_offScreenX = Screen.width * 0.5f + (transform as RectTransform).rect.width;
		transform.DOLocalMoveX(m_offScreenX, 0.001f, false);
	}

	private void FindReferences()
	{
		// find the progress bar component
		m_socialXpProgressBar = gameObject.GetComponentInChildren<UISocialRankProgressBar>();

		// find the score text
		Maybe <TextMeshPro> a = GameObjectUtils.FindComponentFromChildObject<TextMeshPro>(gameObject, k_scoreTextName);
		m_scoreText = a.GetValue();

		// find the name text
		Maybe <Text> b = GameObjectUtils.FindComponentFromChildObject<Text>(gameObject, k_nameTextName);
		m_nameText = b.GetValue();

        // find the last played text
        a = GameObjectUtils.FindComponentFromChildObject<TextMeshPro>(gameObject, k_lastPlayedTextName);
        m_lastPlayedText = a.GetValue();

        // find the challenge title text
        a = GameObjectUtils.FindComponentFromChildObject<TextMeshPro>(gameObject, k_challengeTitleTextName);
        m_challengeTitleText = a.GetValue();

		// find the rewards panel
		Maybe <UIRewardPanelController> c = GameObjectUtils.FindComponentFromChildObject<UIRewardPanelController>(gameObject, k_rewardsPanelName);
		m_rewardsPanelController = c.GetValue();

		// find the avatar image
		Maybe <Image> d = GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_avatarImageName);
		m_avatarImage = d.GetValue();

		// find the close button
		Maybe<GameObject> e = GameObjectUtils.FindChildByName(gameObject, k_closeButtonName);
		m_closeButtonGO = e.GetValue();

		// get the blur component
		m_blurController = GetComponentInParent<BlurImageController>();
	}

	private void Update()
	{
		// The award animation reads and changes the PlayerXP singleton, so it runs only while the
		// local player is shown.
		if(!m_isLocalPlayer)
		{
			return;
		}

		switch (m_currState)
		{
			case State.AWARDING_XP:
				// we are just increasing XP, nothing else to do
				if (AppSingleton<PlayerXP>.GetInstance().PointsToBeAwarded <= 0)
				{
					// Every pending point is displayed: auto-banish panels leave after
					// k_banishDelay and the rest stay SHOWING, and then the XP is saved and the
					// counting sound stopped.
					if(m_autoBanish)
					{
						ChangeState(State.BANISH);
					}
					else 
					{
						ChangeState(State.SHOWING);
					}
					AppSingleton<PlayerXP>.GetInstance().Save();
                    AppSingleton<AudioSystem>.GetInstance().Stop("ScoreCountLoop");
				}
				else
				{
					// A non-negative result means a rank was just completed, so its rewards are
					// listed and the panel pauses in DISPLAY_REWARD.
					int finishedRank = AwardPoint();
					if (finishedRank >= 0)
					{
						UpdateRewardsPanel( finishedRank );
						ChangeState(State.DISPLAY_REWARD);
					}
				}
				// Runs on every awarding frame, including the one that ends awarding, so the bar
				// follows each point.
				UpdateDynamicContent();
				break;

			case State.DISPLAY_REWARD:
				// count down the wait time before moving on
				if ( m_currDisplayTime > 0.0f )
				{
					// Counts down on the app time channel; once the timer crosses zero,
					// SkipRewards returns to the state saved before the pause, which is
					// AWARDING_XP when the pause came from Update.
					m_currDisplayTime -= Time.getDeltaTime(Time.Channel.APP);
					if ( m_currDisplayTime <= 0.0f )
					{
						SkipRewards();
					}
				}
				break;
		}
	}

	/// <summary>
	/// Progress is DisplayDelta over the XP needed to leave rank index DisplayRank - 1, clamped to
	/// 0..1: at rank 3 with 50 of 200 points the bar shows 0.25. Above rank 1 the text adds the
	/// total XP for the previous rank, so if that total is 300 the text reads 350.
	/// </summary>
	private void UpdateDynamicContent()
	{
		int displayRank = AppSingleton<PlayerXP>.GetInstance().DisplayRank;
		int displayDelta = AppSingleton<PlayerXP>.GetInstance().DisplayDelta;
		int xpToNextRank = AppSingleton<PlayerXP>.GetInstance().GetDeltaXPToNextSocialRank(displayRank - 1);
		int xpStep = displayDelta;
		float progress = Mathf.Clamp01((float)xpStep/ (float)xpToNextRank);
		m_socialXpProgressBar.SetProgress(progress);
		m_socialXpProgressBar.SetRank(displayRank);
		int xpLevel = displayDelta;
		if(displayRank > 1)
		{
			xpLevel += AppSingleton<PlayerXP>.GetInstance().GetTotalXpForRank(displayRank - 1);
		}
		m_socialXpProgressBar.SetXPText(xpLevel.ToString());
	}

	/// <summary>
	/// Fake accounts show the raw ID, the local player shows the nickname or Me, and friends show
	/// their Facebook name. Avatars are requested for friends and, for the local player, only when
	/// the account is a full user.
	/// </summary>
	private void UpdateStaticContent()
	{
		string hatchID = m_currentMetadata.HatchID;
		SocialChallengeParticipant participant = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(hatchID);
		bool isFakeAccount = participant.IsFakeAccount;

		string playerName = hatchID;
		if(!isFakeAccount)
		{
			Maybe <string> localID = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
			bool useAvatar = true;

			// retrieve player name
			if (localID.GetValue() == hatchID)
			{
				playerName = AppSingleton<LocalUserSystem>.GetInstance().GetNickname().GetValueOrDefault("Me");
				useAvatar = AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus() == LocalUserSystem.AccountStatus.FULL_USER;
			}
			else
			{
				Maybe <FriendsManager.Friend> friend = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager().GetFriend( hatchID );
				playerName = friend.GetValue().FacebookData.Name;
			}

			if (useAvatar)
			{
				AppSingleton<AvatarSystem>.GetInstance().GetAvatar(hatchID, (Texture2D tex) => 
				{
					SetAvatarImage(tex);
				}, 
				(string error, Texture2D defaultTex) => 
				{
					SetAvatarImage(defaultTex);
					LogUtils.WarningLog(string.Format("{0}::UpdateStaticContent - Could not retrieve avatar for ID: {1}", GetType(), hatchID));
				});
			}
		}
		m_nameText.text = playerName;
		// ChallengeIndex is zero-based, so index 0 is shown as Challenge: 1.
		m_challengeTitleText.text = string.Format("Challenge: {0}", m_currentMetadata.ChallengeIndex + 1);
		// The score is the participant's entry for the displayed level, formatted with group
		// separators.
		int xpPoints = participant.LevelScores[m_currentMetadata.LevelIndex];
		m_scoreText.text = string.Format("{0:n0}", xpPoints);
		string lastPlayedString = string.Empty;

		// Only other players get a last-played line; the local player's text is left empty.
		if(!hatchID.Equals(AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValueOrDefault<string>(string.Empty)))
		{
			//update last played date string
			long tempEpoch = participant.LastPlayedEpoch;
			System.DateTime tempDT = AppSingleton<ServerTime>.GetInstance().DateFromEpoch(tempEpoch);
	        lastPlayedString = FormatLastPlayedString(tempDT);
		}

		m_lastPlayedText.text = lastPlayedString;
	}

	// update rewards panel based on rank
	private void UpdateRewardsPanel( int in_rank )
	{
		Dictionary <InventoryItemType, int> rewardsDict = SocialXPEconomyMetadata.GetRankRewards( in_rank );
		m_rewardsPanelController.InitRewards(rewardsDict);
	}

	// set last played string based on current data
	private string FormatLastPlayedString( System.DateTime in_lastPlayedDate )
	{
		// get time difference
		System.TimeSpan difference = System.DateTime.UtcNow - in_lastPlayedDate;
		// Picks the largest whole unit of time since the date, measured against UTC now, and adds
		// an s for counts above one: 800 days gives 2 years (800 / 365), and 1 day 3 hours gives 1
		// day. A gap with no positive part, such as a future date, falls through to this default.
		string units = "999 days";

		// > 1 year ago
		if (difference.Days >= 365)
		{
			int years = difference.Days / 365;
			units = string.Format("{0} year{1}", years, years > 1 ? "s" : string.Empty);
			return string.Format("Last Played: {0} ago", units);
		}
		// > 1 day ago
		if (difference.Days > 0)
		{
			units = string.Format("{0} day{1}", difference.Days, difference.Days > 1 ? "s" : string.Empty);
			return string.Format("Last Played: {0} ago", units);
		}
		// > 1 hour ago
		if (difference.Hours > 0)
		{
			units = string.Format("{0} hour{1}", difference.Hours, difference.Hours > 1 ? "s" : string.Empty);
			return string.Format("Last Played: {0} ago", units);
		}
		// > 1 minute ago
		if (difference.Minutes > 0)
		{
			units = string.Format("{0} minute{1}", difference.Minutes, difference.Minutes > 1 ? "s" : string.Empty);
			return string.Format("Last Played: {0} ago", units);
		}
		// less than a minute ago
		if (difference.Seconds > 0)
		{
			units = string.Format("{0} second{1}", difference.Seconds, difference.Seconds > 1 ? "s" : string.Empty);
			return string.Format("Last Played: {0} ago", units);
		}
		return string.Format("Last Played: {0} ago", units);
	}

	private void ChangeState( State in_state )
	{
		// Records the outgoing state before switching so SkipRewards can return to it; SHOWING and
		// HIDDEN need no setup.
		m_prevState = m_currState;
		
		switch (in_state)
		{
			case State.BANISH:
				// The panel stays in BANISH until the scheduled Hide finishes its slide-out and
				// sets HIDDEN.
				StartCoroutine( CoroutineUtils.Schedule( k_banishDelay, () => { Hide(); } ) );
			break;

			case State.AWARDING_XP:
				// The counting sound starts only when points are pending; Update stops it once
				// they run out.
				if (AppSingleton<PlayerXP>.GetInstance().PointsToBeAwarded > 0)
				{
					AppSingleton<AudioSystem>.GetInstance().Play("ScoreCountLoop");
				}
				m_currDisplayTime = 0.0f;
			break;

			case State.DISPLAY_REWARD:
				m_currDisplayTime = k_rewardDisplayTime;
			break;
		}
		m_currState = in_state;
	}

	/// <summary>
	/// The reply is keyed by hatch ID, and the matching JSON entry is parsed into m_xpMetadata,
	/// which then drives the rank, the XP text and the rewards panel. A missing key only logs a
	/// warning and leaves the values shown before.
	/// </summary>
	private void PullXpSuccess(string in_key, Rcs.StringDict in_stringDict)
    {
        // verify that we can actually read this player's progress
        if ( in_stringDict.ContainsKey( m_currentMetadata.HatchID ) )
        {
            // parse the json data
            string playerData = in_stringDict[ m_currentMetadata.HatchID ];
            Maybe<PlayerXP.MetaData> data = JsonUtils.ParseJsonFileFromBuffer< PlayerXP.MetaData >( playerData );
            m_xpMetadata = data.GetValue();

			UpdateRankAndXp();
            UpdateRewardsPanel( m_xpMetadata.CurrentRank );
        }
        else
        {
            LogUtils.WarningLog( string.Format( "{0}::PullXpSuccess - ID not found in in_stringDict: {1}", GetType(), m_currentMetadata.HatchID ) );
        }
    }

	/// <summary>
	/// Above rank 1, the text adds the total XP for the previous rank to ToNextRank, as
	/// UpdateDynamicContent does with DisplayDelta; the bar's progress is not changed here.
	/// </summary>
	private void UpdateRankAndXp()
	{
        m_socialXpProgressBar.SetRank( m_xpMetadata.CurrentRank );
        int xpValue = m_xpMetadata.ToNextRank;
        if(m_xpMetadata.CurrentRank > 1)
        {
            xpValue = xpValue + AppSingleton<PlayerXP>.GetInstance().GetTotalXpForRank(m_xpMetadata.CurrentRank - 1);
        }
        m_socialXpProgressBar.SetXPText( xpValue.ToString() );
	}

    private void PullXpFailure(string in_key, Rcs.Storage.ErrorCode in_errorCode)
    {
        LogUtils.ErrorLog( string.Format( "{0}::PullXpFailure - Could not pull key: {1} - ErrorCode: {2}", GetType(), in_key, in_errorCode ) );
    }

	/// <summary>
	/// Wraps the whole texture in a new sprite with a centred pivot.
	/// </summary>
	public void SetAvatarImage(Texture2D in_texture)
	{
		Sprite sprite = Sprite.Create(in_texture, new Rect(0.0f, 0.0f, in_texture.width, in_texture.height), Vector2.one * 0.5f);

		m_avatarImage.sprite = sprite;
	}

	/// <summary>
	/// Does nothing while CanShow(false) is in force. A null in_dismissAction becomes a no-op so
	/// Hide can always call m_dismissAction, and the analytics push is paired with the pop in Hide.
	/// </summary>
	public void Show( DisplayMetadata in_displayMetaData, bool in_autoBanish = false, System.Action in_dismissAction = null )
	{
		if(!m_canShow)
		{
			return;
		}

		if(in_dismissAction != null)
		{
			m_dismissAction = in_dismissAction;
		}
		else 
		{
			m_dismissAction = () => {};
		}

        AppSingleton<AnalyticsEventSystem>.GetInstance().PushToUIStack( AnalyticsEventSystem.UIScreen.XP );

		m_currentMetadata = in_displayMetaData;

		m_rewardsPanelController.ClearExistingContent();

		m_closeButtonGO.SetActive(!in_autoBanish);
		m_autoBanish = in_autoBanish;

		// update our static content
		UpdateStaticContent();

		// Fills the bar from the local PlayerXP display values; UpdateRankAndXp, called below or
		// when fetched data arrives, then replaces the rank and text.
		UpdateDynamicContent();

		// Request XP data for that player
		Maybe<string> id = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		if(id.GetValue() != m_currentMetadata.HatchID)
		{
			m_isLocalPlayer = false;
			SocialChallengeParticipant sp = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(m_currentMetadata.HatchID);
			// if the XP data is on the participant, use that
			if ( sp.IsFakeAccount )
			{
				// Fake participants carry their own social rank, so their metadata is built from
				// it and the XP total for that rank, with no request.
				int requiredForRank = AppSingleton<PlayerXP>.GetInstance().GetTotalXpForRank( sp.SocialRank );

				m_xpMetadata = new PlayerXP.MetaData( sp.SocialRank, requiredForRank );
				UpdateRankAndXp();
			}
			// otherwise request it
			else
			{
				// XP for other real players is fetched, and PullXpSuccess or PullXpFailure handles
				// the reply.
				AppSingleton<PlayerXP>.GetInstance().PullOtherAccountData( new string[]{m_currentMetadata.HatchID}, PullXpSuccess, PullXpFailure );
			}
		}
		else
		{
			m_isLocalPlayer = true;
			// Built from the display rank and delta that AwardPoint advances.
			m_xpMetadata = new PlayerXP.MetaData(AppSingleton<PlayerXP>.GetInstance().DisplayRank, AppSingleton<PlayerXP>.GetInstance().DisplayDelta);
			UpdateRankAndXp();
			// update rewards panel
			UpdateRewardsPanel( m_xpMetadata.CurrentRank );
		}

		// Awarding begins only after the slide-in finishes.
		transform.DOLocalMoveX(m_onScreenX, k_tweenTime, false).SetEase(Ease.OutCubic).OnComplete(() => 
		{
			ChangeState(State.AWARDING_XP);
		});

		m_blurController.ShowBlur(true);
	}

	public void Hide( System.Action in_onComplete = null)
	{
		// Killing running tweens stops a slide-in that has not finished, whose completion would
		// otherwise switch to AWARDING_XP while the panel leaves.
		transform.DOKill();

		if (m_currState == State.AWARDING_XP || m_currState == State.DISPLAY_REWARD)
		{
			AppSingleton<AudioSystem>.GetInstance().Stop("ScoreCountLoop");
			// Closing mid-award grants the remaining points and their rank rewards at once and
			// saves, so pending XP is not dropped.
			if (m_isLocalPlayer)
			{
				AwardPendingXp();
			}
		}

		m_blurController.ShowBlur(false);

		// The state is kept, so IsShowing stays true until this slide-out finishes; then the
		// caller's callback, the dismiss action and the switch to HIDDEN run in that order.
		transform.DOLocalMoveX(m_offScreenX, k_tweenTime, false).SetEase(Ease.OutExpo).OnComplete(() => 
		{
			if(in_onComplete != null)
			{
				in_onComplete();
			}
			m_dismissAction();
			ChangeState(State.HIDDEN);
		});
		
        AppSingleton<AnalyticsEventSystem>.GetInstance().SelectivelyPopUIStack( AnalyticsEventSystem.UIScreen.XP );
	}

	/// <summary>
	/// Moves one decrement of pending XP to the display. When that finishes the displayed rank, its
	/// rewards are added and the rank goes up; returns the finished rank's index, or -1.
	/// </summary>
	private int AwardPoint()
	{
		PlayerXP xp = AppSingleton<PlayerXP>.GetInstance();
		xp.PointsToBeAwarded -= k_decrement;
		xp.DisplayDelta += k_decrement;
		int finishedRank = xp.DisplayRank - 1;
		// With DisplayRank 2 needing 100 points, the 100th point gives 0: rewards for rank index 1
		// are added, DisplayDelta becomes 0, DisplayRank becomes 3 and 1 is returned. At 99 points
		// the result is -1, and only the two counters have moved.
		int newCurrentPoints = xp.DisplayDelta - xp.GetDeltaXPToNextSocialRank(finishedRank);
		if (newCurrentPoints < 0)
		{
			return -1;
		}

		// Rewards go into the inventory storage, which saves itself on each add.
		foreach ( KeyValuePair <InventoryItemType, int> kvp in SocialXPEconomyMetadata.GetRankRewards(finishedRank) )
		{
			AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem(kvp.Key, kvp.Value);
		}
		xp.DisplayDelta = newCurrentPoints;
		xp.DisplayRank++;
		return finishedRank;
	}

	/// <summary>
	/// Drains every pending point in one call and credits rewards for each rank crossed, without
	/// the reward pause, then saves.
	/// </summary>
	private void AwardPendingXp()
	{
		while (AppSingleton<PlayerXP>.GetInstance().PointsToBeAwarded > 0)
		{
			AwardPoint();
		}
		AppSingleton<PlayerXP>.GetInstance().Save();
	}

	/// <summary>
	/// Goes back to the state saved before the pause and redraws the static content, which requests
	/// the avatar again.
	/// </summary>
	public void SkipRewards()
	{
		ChangeState( m_prevState );
		UpdateStaticContent();
	}

	public void OnClickClose()
	{
		AppSingleton<AudioSystem>.GetInstance().Play("MenuOff");
		Hide();
	}

	public void CanShow(bool in_canShow)
	{
		m_canShow = in_canShow;
	}

	/// <summary>
	/// True from the end of Show's slide-in until Hide's slide-out completes, including the BANISH
	/// delay.
	/// </summary>
	public bool IsShowing()
	{
		return m_currState != State.HIDDEN;
	}

	public enum State
	{
		SHOWING,
		HIDDEN,
		BANISH,
		AWARDING_XP,
		DISPLAY_REWARD
	}

    /// <summary>
    /// Describes what the panel shows: the participant, a zero-based challenge index and the level
    /// whose score is displayed.
    /// </summary>
    public class DisplayMetadata
    {

        public DisplayMetadata( string in_hatchID, int in_challengeIndex, int in_levelIndex )
        {
            m_hatchID = in_hatchID;
            m_challengeIndex = in_challengeIndex;
            m_levelIndex = in_levelIndex;
        }

        public string HatchID
        {
            get
            {
                return m_hatchID;
            }
        }

        public int ChallengeIndex
        {
            get
            {
                return m_challengeIndex;
            }
        }

        public int LevelIndex
        {
            get
            {
                return m_levelIndex;
            }
        }

        private string m_hatchID;

        private int m_levelIndex;

		private int m_challengeIndex = 1;
    }

}
