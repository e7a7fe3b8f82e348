/*
 * Drives one player's marker in the social challenge UI, showing either an invite button or the
 * participant's name, score, avatar and gift button. Child widgets are looked up by name once,
 * from Awake or Init, whichever runs first. Init then resolves the participant's display name,
 * picks the display state and schedules an avatar download. Score changes tween the text through
 * SetScore, and the marker slides in and out through Show and Hide. The gift button sends a gift
 * and greys itself out once the send succeeds, and m_hatchID, set by Init, is shared by the gift,
 * avatar and state code.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class UISocialPlayerMarkerController : MonoBehaviour
{

	/// <summary>
	/// Child object names searched for by FindLocalReferences; each lookup uses these exact names.
	/// </summary>
	private const string k_nametext = "NameText";

	private const string k_scoreText = "ScoreText";

	private const string k_avatarImage = "AvatarImage";

	private const string k_avatarButton = "AvatarBacking";

	private const string k_inviteButton = "InviteButton";

	private const string k_giftButton = "GiftButton";

	private const string k_rankText = "RankText";

	private const string k_textPanelName = "TextPanel";

	private const string k_scoreParticlesName = "ScoreParticles";
	
	private Image m_avatarImage;

	private Text m_nameText;

	private TMP_Text m_scoreText;

	private GameObject m_textPanel;

	private Button m_inviteButton;

	private Button m_avatarButton;

	private Button m_giftButton;

	private ParticleSystem m_scoreParticles;

	private RectTransform m_rectTransform;

	/// <summary>
	/// Anchored position Hide slides to: 200 units left of Vector2.zero, the resting position Show
	/// slides back to.
	/// </summary>
	private readonly Vector2 k_offScreenLeft = new Vector2(-200, 0);

	private const float k_panelMoveDuration = 0.4f;

	private const float k_avatarPullWaitTime = 0.5f;

	/// <summary>
	/// Starts as a no-op, so an avatar click before SetAvatarButtonCallback only plays the sound.
	/// </summary>
	private System.Action m_avatarClickDelegate = () => { };

	/// <summary>
	/// Tint for a gift button that can no longer be pressed; white marks it pressable.
	/// </summary>
	private static readonly Color k_disbledColour = Color.magenta;

	private static readonly Color k_enabledColour = Color.white;

	/// <summary>
	/// Set at the end of FindLocalReferences so the child lookups run once, whether Awake or Init
	/// comes first.
	/// </summary>
	private bool m_initialised = false;

	/// <summary>
	/// Participant ID given to Init; read by the avatar download, the gift send and the gift-sent
	/// check in ChangeState.
	/// </summary>
	private string m_hatchID;

	/// <summary>
	/// Localisation key of the shown name, kept so RefreshText can re-read it; set to empty for
	/// friends, whose names are not localised.
	/// </summary>
	private string m_playerKey;

	private void Awake()
	{
		if(!m_initialised)
		{
			FindLocalReferences();
			// Awake resets to INVITE only when Init has not already run and set the state.
			ChangeState( DisplayState.INVITE );
		}
	}

	/// <summary>
	/// Caches each child widget by name and stops the score particles, so the marker starts without
	/// them playing.
	/// </summary>
	private void FindLocalReferences()
	{
		// set the local rect transform ref
		m_rectTransform = GetComponent< RectTransform >();

		// set name reference
		Maybe<Text> a = GameObjectUtils.FindComponentFromChildObject< Text >( this.gameObject, k_nametext );
		m_nameText = a.GetValue();

		// set score reference
		Maybe<TMP_Text> b = GameObjectUtils.FindComponentFromChildObject < TMP_Text >( this.gameObject, k_scoreText );
		m_scoreText = b.GetValue();

		// set avatar image reference
		Maybe<Image> c = GameObjectUtils.FindComponentFromChildObject< Image >( this.gameObject, k_avatarImage );
		m_avatarImage = c.GetValue();

		// set invite button reference
		Maybe<Button> d = GameObjectUtils.FindComponentFromChildObject< Button >( this.gameObject, k_inviteButton );
		m_inviteButton = d.GetValue();

		// set avatar button reference
		d = GameObjectUtils.FindComponentFromChildObject< Button >( this.gameObject, k_avatarButton );
		m_avatarButton = d.GetValue();

		// set the gift button reference
		d = GameObjectUtils.FindComponentFromChildObject< Button >( this.gameObject, k_giftButton );
		m_giftButton = d.GetValue();

		// set the text panel reference
		Maybe<GameObject> e = GameObjectUtils.FindChildByName( this.gameObject, k_textPanelName );
		m_textPanel = e.GetValue();

		// set the score particles ref
		Maybe<ParticleSystem> f = GameObjectUtils.FindComponentFromChildObject< ParticleSystem>( this.gameObject, k_scoreParticlesName );
		m_scoreParticles = f.GetValue();
		ShowScoreParticles(false);


		m_initialised = true;
	}

	/// <summary>
	/// AVATAR makes the gift button pressable only when no gift has been recorded for m_hatchID, so
	/// m_hatchID must be set before this state is chosen; INVITE hides everything but the invite
	/// button.
	/// </summary>
	private void ChangeState( DisplayState in_state )
	{
		switch( in_state )
		{
			case DisplayState.AVATAR:
			{
				m_textPanel.SetActive( true );

				m_avatarButton.gameObject.SetActive( true );

				m_giftButton.gameObject.SetActive( true );
				SetGiftButtonState(!AppSingleton<SocialChallengeSystem>.GetInstance().HasGiftBeenSent(m_hatchID));

				m_inviteButton.gameObject.SetActive( false );
			}
			break;
			case DisplayState.INVITE:
			{
				m_textPanel.SetActive( false );

				m_avatarButton.gameObject.SetActive( false );

				m_giftButton.gameObject.SetActive( false );

				m_inviteButton.gameObject.SetActive( true );
			}
			break;
		}
	}

	/// <summary>
	/// Only full-user accounts fetch avatars, and fake participants keep their current image; on
	/// failure the system's default texture is shown and a warning logged.
	/// </summary>
	private void PullAvatarImage()
	{
		if(AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus() == LocalUserSystem.AccountStatus.FULL_USER)
		{
			if ( AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant( m_hatchID ).IsFakeAccount )
			{
				return;
			}
			AppSingleton<AvatarSystem>.GetInstance().GetAvatar(m_hatchID, (Texture2D tex) => 
			{
				SetAvatarImage(tex);
			}, 
			(string error, Texture2D defaultTex) => 
			{
				SetAvatarImage(defaultTex);
				LogUtils.WarningLog(string.Format("{0}::AssembleAvatars - Could not download avatar for ID {1}. Error: {2}", GetType(), m_hatchID, error));
			});
		}
	}

	/// <summary>
	/// Wraps the whole texture in a new sprite with a centred pivot; each call creates a fresh
	/// Sprite.
	/// </summary>
	private void SetAvatarImage(Texture2D in_texture)
	{
		Sprite sprite = Sprite.Create(in_texture, new Rect(0, 0, in_texture.width, in_texture.height), new Vector2(0.5f, 0.5f));
		m_avatarImage.sprite = sprite;

		LogUtils.WarningLog("Avatar image set for ID: " + m_hatchID);
	}

	/// <summary>
	/// Tweens over 0.4 seconds after in_delay seconds; Hide uses the same timing toward
	/// k_offScreenLeft.
	/// </summary>
	public void Show( float in_delay = 0.0f )
	{
		m_rectTransform.DOAnchorPos( Vector2.zero, k_panelMoveDuration, false ).SetDelay( in_delay );
	}

	public void Hide( float in_delay = 0.0f )
	{
		m_rectTransform.DOAnchorPos( k_offScreenLeft, k_panelMoveDuration, false ).SetDelay( in_delay );
	}

	public void ShowScoreParticles ( bool in_show )
	{
		if ( in_show )
		{
			m_scoreParticles.Play();
		}
		else
		{
			m_scoreParticles.Stop();
		}
	}

	/// <summary>
	/// Fake accounts show the raw ID, the local player shows the localised PLAYER_ID_NAME text, and
	/// friends show their Facebook name. An ID that is neither the local account nor a known friend
	/// sets failed, which shows the invite state and calls in_failedAction if one is given.
	/// </summary>
	public void Init( string in_hatchID, int in_initScore, System.Action in_failedAction )
	{
		if(!m_initialised)
		{
			FindLocalReferences();
		}

		m_hatchID = in_hatchID;
		Maybe <string> ourID = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		// collect the player info
		SocialChallengeParticipant u = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant( in_hatchID );
		bool failed = false;
		bool isLocalPlayer = false;
		string playerName = in_hatchID;

		if(!u.IsFakeAccount)
		{
			if (in_hatchID == ourID.GetValue())
			{
				playerName = AppSingleton<LocalisationSystem>.GetInstance().GetResource().GetText("PLAYER_ID_NAME");
				m_playerKey = "PLAYER_ID_NAME";
				isLocalPlayer = true;
				m_giftButton.gameObject.SetActive(false);
			}
			else 
			{
				Maybe <FriendsManager.Friend> friend = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager().GetFriend( in_hatchID );
				
				if ( friend.HasValue() )
				{
					playerName = friend.GetValue().FacebookData.Name;
					m_playerKey = string.Empty;
				}
				else
				{
					LogUtils.ErrorLog(GetType() + "::Init can't find the friend with hatchId: " + in_hatchID);
					failed = true;
				}
			}

		}


		if ( failed )
		{
			// could not find info on ID
			ChangeState( DisplayState.INVITE );

			if ( in_failedAction != null )
			{
				in_failedAction();
			}
		}
		else
		{
			// assign the state
			ChangeState( DisplayState.AVATAR );
			// ChangeState(AVATAR) re-enables the gift button, so the local player's button has to
			// be hidden again after the state change.
			if ( isLocalPlayer )
			{
				m_giftButton.gameObject.SetActive( false );
			}

			// set the player name
			m_nameText.text = playerName;

			// set the initial score
			m_scoreText.text = in_initScore.ToString();

			// delay pulling the avatar image so that we don't peg the menu on load up
			StartCoroutine( CoroutineUtils.Schedule( k_avatarPullWaitTime, () => { PullAvatarImage(); } ) );

		}
	}

	/// <summary>
	/// Re-reads the localised name for the local player; names with no key, such as friends'
	/// Facebook names, are left as they are.
	/// </summary>
	private void RefreshText()
	{
		if(!string.IsNullOrEmpty(m_playerKey))
		{
			m_nameText.text = AppSingleton<LocalisationSystem>.GetInstance().GetResource().GetText(m_playerKey);
		}
	}

	/// <summary>
	/// Tweens a float from in_startVal to in_score with InOutCubic easing and writes it each step
	/// truncated to int with group separators; for example, 1234.7 shows as 1,234 in an English
	/// culture. in_completeAction runs when the tween completes.
	/// </summary>
	public void SetScore( int in_score, float in_duration = 0.0f, int in_startVal = 0, System.Action in_completeAction = null )
	{
		DOTween.To(x => { m_scoreText.text = ( (int)x ).ToString("n0"); }, in_startVal, in_score, in_duration ).SetEase( Ease.InOutCubic ).OnComplete( () => 
			{
				if ( in_completeAction != null )
				{
					in_completeAction();
				}
			} );
	}

	/// <summary>
	/// Replaces the click handler; the new delegate is invoked on every later avatar click.
	/// </summary>
	public void SetAvatarButtonCallback( System.Action in_delegate )
	{
		m_avatarClickDelegate = in_delegate;
	}

	/// <summary>
	/// Opens the scene's invite list, turns off the premium HUD and plays the menu sound.
	/// </summary>
	public void OnClickInviteButton()
	{
		SceneSingleton<UIInviteListController>.GetInstance().ShowInviteList();
		SceneSingleton<UISocialChallengeController>.GetInstance().EnablePremiumHUD(false);
		AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
	}

	public void OnClickAvatarButton()
	{
		// invoke the callback
		m_avatarClickDelegate();
		AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
	}

	/// <summary>
	/// Sends a generic gift to m_hatchID under the local user's name or its fallback. Only a
	/// SUCCESS status greys the button and records the gift, which keeps the button disabled on
	/// later ChangeState(AVATAR) calls.
	/// </summary>
	public void OnClickGiftButton()
	{
		AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
		AppSingleton<GiftingSystem>.GetInstance().SendGift(m_hatchID, MessageCenter.GetLocalUserNameOrFallback(), GiftingSystem.GiftingMessage.Specification.GENERIC, null, (MessageCenter.SendStatus status, JSONMessage msg) => 
		{
			if(status == MessageCenter.SendStatus.SUCCESS)
			{
				// Unity's overloaded null check is false for a destroyed button, so a reply that
				// arrives after the marker is gone skips the button update but still records the
				// gift.
				if(m_giftButton !=null)
				{
					SetGiftButtonState(false);
				}

				SocialChallengeParticipant participant = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(m_hatchID);
				if(participant != null)
				{
					AppSingleton<SocialChallengeSystem>.GetInstance().RecordGiftSent(participant.HatchID);
				}
			}
		});
	}

	/// <summary>
	/// true makes the button pressable with a white tint; false blocks it and tints it magenta.
	/// </summary>
	public void SetGiftButtonState(bool in_state)
	{
		m_giftButton.interactable = in_state;
		m_giftButton.GetComponent<Image>().color = in_state ? k_enabledColour : k_disbledColour;
	}

	private enum DisplayState
	{
		INVITE,
		AVATAR
	}

}
