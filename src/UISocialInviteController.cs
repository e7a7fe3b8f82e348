/*
 * Drives one row of a friend invite list. Init looks up the row's child widgets, requests the
 * avatar, and fires two account-data pulls for the one id. Their callbacks fill in the rank and
 * the time since last played as they arrive. Tapping invite sends through the challenge system:
 * success greys the button out, and failure removes the id from the invite list.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UISocialInviteController : MonoBehaviour {

  const string k_rankTextName = "RankText";
  const string k_nameTextName = "NameText";
  const string k_lastPlayedTextName = "LastPlayedText";
  const string k_inviteButtonName = "InviteButton";
  const string k_avatarImageName = "AvatarImage";

  const string k_lastPlayedMessage = "Last Played {0} ago";

  static readonly Color k_inactiveColour = Color.magenta;

  Button m_inviteButton;
  Image m_avatarImage;
  Image m_inviteButtonImage;
  TMP_Text m_rankText;
  Text m_nameText;
  TMP_Text m_lastPlayedText;

  string m_hatchID;

  /// <summary>
  /// Lets Awake and Init each find the references, whichever runs first, without repeating the
  /// search.
  /// </summary>
  bool m_initialised = false;

  private void Awake() {
    if (!m_initialised) {
      FindReferences();
    }
  }

  private void FindReferences() {
    m_nameText = GameObjectUtils.FindComponentFromChildObject<Text>(gameObject, k_nameTextName).GetValue();
    m_rankText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_rankTextName).GetValue();

    m_lastPlayedText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_lastPlayedTextName).GetValue();

    m_inviteButtonImage = GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_inviteButtonName).GetValue();
    m_inviteButton = m_inviteButtonImage.GetComponent<Button>();

    m_avatarImage = GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_avatarImageName).GetValue();

    m_initialised = true;
  }

  /// <summary>
  /// The rank stays 1 when the reply lacks this id, and the row still shows it.
  /// </summary>
  private void OnXpPullSuccess(string in_hatchID, Rcs.StringDict in_stringDict) {
    int rank = 1; // defaults to 1 just incase
    if (in_stringDict.ContainsKey(in_hatchID)) {
      var xpData = JsonUtils.ParseJsonFileFromBuffer<PlayerXP.MetaData>(in_stringDict[in_hatchID]);
      rank = xpData.GetValue().CurrentRank;
    } else {
      LogUtils.WarningLog(GetType() + "::onXpPullSuccess - in_stringDict does not contain the key: " + in_hatchID);
    }
    m_rankText.text = rank.ToString();
  }

  /// <summary>
  /// Only SUCCESS and FAILED are handled; any other status leaves the button and the list as they
  /// are.
  /// </summary>
  void HandleInviteSent(MessageCenter.SendStatus in_status, JSONMessage in_sentMessage) {
    if (in_status == MessageCenter.SendStatus.SUCCESS) {
      NegateInviteButton();
    } else if (in_status == MessageCenter.SendStatus.FAILED) {
      AppSingleton<SocialChallengeSystem>.GetInstance().RemoveFromInviteList(m_hatchID);
    }
  }

  /// <summary>
  /// Also used when a gift was already sent, so a row built in that state can't send again.
  /// </summary>
  void NegateInviteButton() {
    m_inviteButtonImage.color = k_inactiveColour;
    m_inviteButton.interactable = false;
  }

  public void Init(string in_hatchID, string in_name, bool in_giftSent) {
    if (!m_initialised) {
      FindReferences();
    }
    m_hatchID = in_hatchID;

    AppSingleton<AvatarSystem>.GetInstance().GetAvatar(
      m_hatchID,
      SetAvatarImage,
      (string error, Texture2D defaultTex) => {
        SetAvatarImage(defaultTex);
        LogUtils.WarningLog(GetType() + "::Init - Could not pull avatar image for id: " + m_hatchID);
      }
    );

    m_nameText.text = in_name;
    // Blank until level data arrives; it stays blank if the reply lacks this id.
    m_lastPlayedText.text = string.Empty;

    // The callbacks read IDs[0] rather than the returned key, so each reply is matched to this
    // row's id.
    string[] IDs = { m_hatchID };

    AppSingleton<PlayerXP>.GetInstance().PullOtherAccountData(
      IDs,
      (key, stringDict) => { OnXpPullSuccess(IDs[0], stringDict); },
      (key, errorCode) => { LogUtils.WarningLog(GetType() + "::Init - Could not pull Xp Data. key: " + key + " - ErrorCode: " + errorCode); }
    );

    AppSingleton<LevelProgressSystem>.GetInstance().PullOtherAccountData(
      IDs,
      (key, stringDict) => { OnLevelProgressionPullSuccess(IDs[0], stringDict); },
      (key, errorCode) => { LogUtils.WarningLog(GetType() + "::Init - Could not level progression data. key: " + key + " - ErrorCode: " + errorCode); }
    );

    if (in_giftSent) {
      NegateInviteButton();
    }
  }

  private void OnLevelProgressionPullSuccess(string in_hatchID, Rcs.StringDict in_stringDict) {
    if (in_stringDict.ContainsKey(in_hatchID)) {
      var levelProgressionData = JsonUtils.ParseJsonFileFromBuffer<LevelProgressSystem.LevelProgressSaveData.PublicSaveData>(in_stringDict[in_hatchID]);
      // Elapsed time is server now minus the stored last-played epoch. It is formatted with
      // fidelity 1, so only one time unit appears in the message.
      var timeSinceLastPlayed = AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp() - levelProgressionData.GetValue().LastPlayedEpoch;
      m_lastPlayedText.text = string.Format(k_lastPlayedMessage, StringUtils.GetLongFormattedTimeStringWithFidelity(timeSinceLastPlayed, 1));
    } else {
      LogUtils.WarningLog(GetType() + "::OnLevelProgressionPullSuccess - in_stringDict does not contain the key: " + in_hatchID);
    }
  }

  public void SetAvatarImage(Texture2D in_texture) {
    // Builds a new sprite over the whole texture with a centred pivot each time an avatar arrives.
    Sprite sprite = Sprite.Create(in_texture, new Rect(0f, 0f, in_texture.width, in_texture.height), Vector2.one * 0.5f);
    m_avatarImage.sprite = sprite;
  }

  public void OnClickInviteButton() {
    AppSingleton<AudioSystem>.GetInstance().Play("SCGift");
    // The button stays active until the send callback reports success.
    AppSingleton<SocialChallengeSystem>.GetInstance().SendInvite(m_hatchID, HandleInviteSent);
  }
}
