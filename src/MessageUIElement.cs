/*
 * Shows one message row with a sender name, main text, action text and an avatar image, and is the
 * base for the one- and two-button message controllers. FindRefs looks up the four child
 * components once, and both Awake and Init call it, so Init works even if it runs first. Init
 * fills the texts and resolves a display name. It requests the sender's avatar only when the
 * sender is known not to be the local account. The avatar request is scheduled as a coroutine on
 * this component, and its success and failure callbacks both write a sprite into the avatar image.
 */
using System;
using TMPro;


using UnityEngine;
using UnityEngine.UI;

public class MessageUIElement : MonoBehaviour {


	private const string k_nameTextName = "NameText";
	private const string k_mainTextName = "MainText";
	private const string k_actionTextName = "ActionText";
	private const string k_avatarImageName = "Avatar";

	protected Text m_nameText;
	protected TMP_Text m_mainText;
	protected TMP_Text m_actionText;
	protected Image m_avatarImage;

	private bool m_initialised = false;

	/// <summary>
	/// Delay passed to CoroutineUtils.Schedule before the avatar request in Init.
	/// </summary>
	private float k_pullWaitTime = .5f;

	private void Awake() {
		FindRefs();
	}

	private void FindRefs() {
		// The flag makes every call after the first a no-op, so the Awake call and the Init call
		// never repeat the child lookups.
		if(m_initialised) { return; }

		m_nameText = GameObjectUtils.FindComponentFromChildObject<Text>(gameObject, k_nameTextName).GetValue();
		m_mainText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_mainTextName).GetValue();
		m_actionText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_actionTextName).GetValue();
		m_avatarImage = GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_avatarImageName).GetValue();
		m_initialised = true;
	}

	//-----------------------------------
	// Public Interface
	//-----------------------------------
	public void Init(string in_senderID, string in_senderName, string in_mainText, string in_actionText) {
		FindRefs();
		m_mainText.text = in_mainText;
		m_actionText.text = in_actionText;
		var maybeLocalId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		// Starts as true, so when no local account id is available no avatar is downloaded. For
		// example, before login this stays true and shouldDownLoadAvatar is false.
		var fromLocalUser = true;
		if (maybeLocalId.HasValue())
		{

			fromLocalUser = in_senderID.Equals(maybeLocalId.GetValue());

		}
		var shouldDownLoadAvatar = (!fromLocalUser);


		// Name fallback order: a non-empty in_senderName, then the name of the friend with id
		// in_senderID, then the literal "Someone" with a warning.
		if(!string.IsNullOrEmpty(in_senderName)) {
			m_nameText.text = in_senderName;
		} else {
			var friendManager = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager();
			var potentialFriend = friendManager.GetFriend(in_senderID);
			if(potentialFriend.HasValue()) {
				m_nameText.text = potentialFriend.GetValue().FacebookData.m_name;
			} else {
				LogUtils.WarningLog(string.Format("{0}::Init - Could not find friend {1}", GetType(), in_senderID));
				m_nameText.text = "Someone";
			}
		}
		if(shouldDownLoadAvatar) {
			// Runs as a coroutine on this component, so if the component is destroyed before the
			// delay ends, the avatar is never requested.
			StartCoroutine(
				CoroutineUtils.Schedule(
					k_pullWaitTime
					, () => {
						AppSingleton<AvatarSystem>.GetInstance().GetAvatar(
							in_senderID
							, (texture) => {

								// The callback can arrive after the row is destroyed, and Unity's
								// null comparison then catches the destroyed image.
								if(m_avatarImage != null) {
									// Uses the whole texture as the sprite rect, with a pivot at
									// its centre (0.5, 0.5).
									m_avatarImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
								} else {
									LogUtils.WarningLog(string.Format("{0}::Init - m_avatarImage is null", GetType()));
								}

							}
							, (error, defaultTexture) => {
								LogUtils.WarningLog(string.Format("{0}::Init - AsyncDownloadAvatar Failed: {1}", GetType(), error));
								if(m_avatarImage != null) {
									m_avatarImage.sprite = Sprite.Create(defaultTexture, new Rect(0, 0, defaultTexture.width, defaultTexture.height), new Vector2(0.5f, 0.5f));
								}
							}
						);
					})
				);
		}
	}
}
