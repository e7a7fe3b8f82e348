/*
 * A slide-in panel listing the friends who have no pending invite, with buttons to invite them all
 * or to log in. Start parks the panel off screen, hooks the scroll controller's element callback
 * and loads the row prefab. ShowInviteList rebuilds m_data from the friends list minus pending
 * invites, then tweens the panel in. The scroll controller calls HandleOnElementChanged to fill
 * each visible row from m_data by index. HideInviteList tweens the panel out, and the display
 * state changes only when a tween completes. CanShow gates whether ShowInviteList does anything.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using TMPro;

public class UIInviteListController : SceneSingleton<UIInviteListController> {
	private const string k_inviteButtonResourcePath = "SocialChallenge/InviteFriendButton";
	private const string k_fbLoginGOName = "FacebookLogin";
	private const string k_noFirendsGOName = "NoFriendsText";
	private const string k_inviteAllButtonName = "InviteAllButton";
	private const float k_tweenTime = .5f;

	/// <summary>
	/// One row of the list: the friend's HatchID, display name and gift flag.
	/// </summary>
	public class InviteData {
		public string	HatchID = string.Empty;
		public string	Name = "Unknown";
		public bool		GiftSent = false;

		public InviteData() {}
	}

	//--- Members
	private bool m_canShow = true;
	private UIRectScrollController m_scrollController;
	private BlurImageController m_blurController;
	private GameObject m_facebookLoginGO;
	private TMP_Text m_noFriendsText;
	private float m_onScreenX;
	private float m_offScreenX;

	//--- State
	private enum DisplayState {
		HIDDEN,
		SHOWING
	}
	private DisplayState m_displayState = DisplayState.HIDDEN;

	//--- Invite Data
	InviteData[] m_data;

	//--- Invite all
	private Button m_inviteAllButton;

	//-----------------------------------
	// Monobehaviour
	//-----------------------------------
	public override void OnAwake() {
		m_blurController = GetComponentInParent<BlurImageController>();
		m_scrollController = GetComponentInChildren<UIRectScrollController>();
		m_facebookLoginGO = GameObjectUtils.FindChildByName(gameObject, k_fbLoginGOName).GetValue();
		m_facebookLoginGO.SetActive(false);
		m_noFriendsText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_noFirendsGOName).GetValue();
		m_noFriendsText.enabled = false;
		// The invite-all button is optional in the hierarchy, so this lookup yields null instead
		// of a value when the child is absent.
		m_inviteAllButton = GameObjectUtils.FindComponentFromChildObject<Button>(gameObject, k_inviteAllButtonName).GetValueOrDefault(null);
	}

	private void Start() {
		m_onScreenX = 0.0f;
		// Places the panel past the right edge: half the screen width plus the panel width. For
		// example, 1080 / 2 + 600 = 1140.
		m_offScreenX = Screen.width * 0.5f + (transform as RectTransform).rect.width;
		// A 0.001 tween duration moves the panel there almost at once.
		transform.DOLocalMoveX(m_offScreenX, 0.001f);
		m_displayState = DisplayState.HIDDEN;

		m_scrollController.OnElementChanged += HandleOnElementChanged;
		StartCoroutine(InitAsync(k_inviteButtonResourcePath));
	}

	public	override void OnRelease() {
		if(m_scrollController != null) {
			m_scrollController.OnElementChanged -= HandleOnElementChanged;
		}
	}

	private void HandleOnElementChanged(RectTransform in_element, int in_index) {
		if(m_data == null) { return; }
		// in_index must be below m_data.Length. ShowInviteList keeps this true by giving the
		// scroll controller the element count from the same array.
		var inviteData = m_data[in_index];
		in_element.GetComponent<UISocialInviteController>().Init( inviteData.HatchID
																, inviteData.Name
																, inviteData.GiftSent);
	}

	public IEnumerator InitAsync(string in_scrollElementPath) {
		// Waits for the asynchronous prefab load. The scroll controller is initialised only when
		// the load callback fires.
		yield return StartCoroutine(
			AssetBundleLoaderSystem.LoadResourceAsync<GameObject>(
				in_scrollElementPath
				, ".prefab" 
				, (in_loadedAsset) => {
					m_scrollController.Init(in_loadedAsset);
				})
		);
	}

	//-----------------------------------
	// Interface
	//-----------------------------------
	public void ShowInviteList() {
		if(!m_canShow) { return; }
		m_blurController.ShowBlur(true);

		// Re-enabled on every show, because OnClickInviteAll disables it.
		m_inviteAllButton.interactable = true;
		UpdateFacebookConnect();
		// Must run before the m_data checks below, so the list reflects the current friends and
		// pending invites.
		PopulateInviteData();
		transform.DOLocalMoveX(m_onScreenX, k_tweenTime).SetEase(Ease.OutBack).OnComplete(() => {
			// State becomes SHOWING only after the slide-in ends, so IsShowing is false during the
			// tween.
			m_displayState = DisplayState.SHOWING;
		});
		if(m_data == null || m_data.Length == 0) { 
			m_scrollController.Deactivate();
			if(AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus() == LocalUserSystem.AccountStatus.FULL_USER) {
				m_noFriendsText.enabled = false;
				m_noFriendsText.enabled = true;
			} else {
				m_noFriendsText.enabled = true;
				m_noFriendsText.enabled = false;
			}
		} else { 
			// The element count comes from m_data, which keeps the indices passed to
			// HandleOnElementChanged inside the array.
			m_scrollController.SetNumberElements(m_data.Length);
			m_scrollController.Activate();
			m_scrollController.FocusOnIndex(0);
			m_noFriendsText.enabled = false;
			m_noFriendsText.enabled = false;
		}
	}

	public void HideInviteList() {
		AppSingleton<AudioSystem>.GetInstance().Play("MenuOff");
		transform.DOLocalMoveX(m_offScreenX, k_tweenTime).SetEase(Ease.InBack).OnComplete(() => {
			m_blurController.ShowBlur(false);
			m_scrollController.Deactivate();
			// Also set only on completion, so IsShowing stays true while the panel slides out.
			m_displayState = DisplayState.HIDDEN;
			SceneSingleton<UISocialChallengeController>.GetInstance().EnablePremiumHUD(true);
		});
	}

	private void PopulateInviteData() {
		var friendsManager = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager();
		var friends = friendsManager.GetFriends();
		var inviteDataList = new List<InviteData>();

		var pendingInvites = AppSingleton<SocialChallengeSystem>.GetInstance().GetReadOnlyPendingInvitesList();
		for(int i = 0; i < friends.Length; ++i) {
			// Friends with a pending invite are left out. For example, with friends A, B and C and
			// only B pending, m_data becomes [A, C].
			if(pendingInvites.Contains(friends[i].HatchAccountId)) {
				continue;
			}
			var inviteData = new InviteData();
			// Every row starts with GiftSent false.
			inviteData.GiftSent = false;
			inviteData.Name = friends[i].FacebookData.Name;
			inviteData.HatchID = friends[i].HatchAccountId;
			inviteDataList.Add(inviteData);
		}

		m_data = inviteDataList.ToArray();
	}

	public void OnClickInviteAll() {
		AppSingleton<AudioSystem>.GetInstance().Play("SCGift");
		// Blocks repeated invite-all clicks until the next ShowInviteList.
		m_inviteAllButton.interactable = false;
		InviteAllFriends();
		HideInviteList();
	}

	public void OnClickFBConnect() {
		AppSingleton<AudioSystem>.GetInstance().Play("Select");
		// The login object is hidden during the attempt. The callback runs UpdateFacebookConnect
		// for any error code, so the object returns if the account is still not a full user.
		m_facebookLoginGO.SetActive(false);
		AppSingleton<LocalUserSystem>.GetInstance().LoginFull(null, (LocalUserSystem.ErrorCode msg) => {
			UpdateFacebookConnect();
		});
	}

	private void UpdateFacebookConnect() {
		// Login is offered for any status other than FULL_USER.
		var needsToConnect = !(AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus() == LocalUserSystem.AccountStatus.FULL_USER);
		m_facebookLoginGO.SetActive(needsToConnect);
	}

	public void InviteAllFriends() {
		var friends = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager().GetFriends();
		// Uses the same pending-invite filter as PopulateInviteData. The send result callback is
		// empty, so outcomes are not tracked here.
		var pendingInvites = AppSingleton<SocialChallengeSystem>.GetInstance().GetReadOnlyPendingInvitesList();
		for(int i = 0; i < friends.Length; ++i) {
			if(!pendingInvites.Contains(friends[i].HatchAccountId)) {
				AppSingleton<SocialChallengeSystem>.GetInstance().SendInvite(friends[i].HatchAccountId, (status, msg) => { } );
			}
		}
	}

	//-----------------------------------
	// Accessors
	//-----------------------------------
	public bool IsShowing {
		get { return m_displayState == DisplayState.SHOWING; }
	}

	public void CanShow(bool in_canShow) {
		// Only ShowInviteList reads this flag, so it does not hide a panel that is already
		// showing.
		m_canShow = in_canShow;
	}

	//-----------------------------------
	// Debug
	//-----------------------------------
	private void DebugPopulateInviteList() {
		var pendingInvites = AppSingleton<SocialChallengeSystem>.GetInstance().GetReadOnlyPendingInvitesList();
		var inviteDataList = new List<InviteData>();

		// Builds entries with ids and names "0", "1" and "2", skipping any id already in the
		// pending invites.
		for(var i = 0; i < 3; ++i) {
			var friendID = i.ToString();
			if(pendingInvites.Contains(friendID)) {
				continue;
			}
			var name = i.ToString();
			var inviteData = new InviteData();
			inviteData.Name = name;
			inviteData.HatchID = name;
			inviteData.GiftSent = false;
			inviteDataList.Add(inviteData);
		}

		m_data = inviteDataList.ToArray();
	}
}
