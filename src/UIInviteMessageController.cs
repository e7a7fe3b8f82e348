/*
 * An invite message popup that shows a title and contents and forwards accept and decline clicks
 * to actions set in Init. Awake finds the two text children, so Init must run after Awake.
 */
using UnityEngine;
using TMPro;

public class UIInviteMessageController : MonoBehaviour {
	//--- Consts
	private const string k_messageTextName = "MessageText";
	private const string k_messageTitleTextName = "TitleText";

	//--- Members
	private System.Action OnDeclineClicked = delegate() { };
	private System.Action OnAcceptClicked = delegate() { };

	private TMP_Text m_messageContentsText;
	private TMP_Text m_messageTitleText;

	//-----------------------------------
	// Monobehaviour
	//-----------------------------------
	private void Awake() {
		m_messageTitleText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_messageTitleTextName).GetValue();
		m_messageContentsText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_messageTextName).GetValue();
	}

	public void Init(string in_title, string in_contents, System.Action in_acceptAction, System.Action in_declineAction) {
		OnAcceptClicked = in_acceptAction;
		OnDeclineClicked = in_declineAction;
		m_messageTitleText.text = in_title;
		m_messageContentsText.text = in_contents;
	}

	public void OnClickAccept() {
		OnAcceptClicked();
	}

	public void OnClickDecline() {
		OnDeclineClicked();
	}
}
