/*
 * Shows one friend's row for asking that friend for energy, with a cooldown after each request.
 * Init finds the child widgets and reads the friend's stored timer end. It compares that time with
 * server time to show either the ask button or a countdown. It also starts two async pulls: the
 * avatar, and the friend's progress, which fills in the last-played text. Clicking the button
 * sends a gift request and shows a loading icon; the send callback then either stores a new timer
 * and counts down, or returns to the ask button with a message box. Update ticks the countdown and
 * switches back to asking once it reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyRequestElementController : MonoBehaviour {
  private const string k_avatarImageName = "AvatarImage";
  private const string k_timerTextName   = "TimerText";
  private const string k_askButtonName   = "AskButton";
  private const string k_timerPanelName  = "TimerImage";
  
  private const string k_lastPlayedTextName  = "LastPlayedText";
  private const string k_nameTextName        = "NameText";
  private const string k_dividerGOName       = "DividerImage";
  private const string k_loadingIconName     = "LoadingImage";

  /// <summary>
  /// Quantity of energy put into the payout of each request.
  /// </summary>
  private const int k_requestAmount = 1;

  private Image     m_avatarImage;
  private Button    m_askButton;
  private GameObject m_divider;
  private GameObject m_loadingIcon;
  private GameObject m_timerPanel;
  private TMPro.TMP_Text m_timerText;
  private Text      m_nameText;
  private TMPro.TMP_Text m_lastPlayedText;
  /// <summary>
  /// Set by FindRefs so that Awake and Init, whichever runs first, only search the hierarchy once.
  /// </summary>
  private bool      m_initialised;
  /// <summary>
  /// Server Unix timestamp at which the ask cooldown ends; Init and Update compare it with
  /// ServerTime.
  /// </summary>
  private long      m_endTime;
  private string    m_hatchID;
  /// <summary>
  /// Age of the friend's last play (server now minus their last-played epoch), not an absolute
  /// time.
  /// </summary>
  private long      m_lastPlayedTime;

  private void Awake() {
    if (!m_initialised) {
      FindRefs();
    }
  }

  /// <summary>
  /// Starts as SENDING so Init's first ChangeState, which only picks TIMER or ASK, is never skipped
  /// as a same-state change.
  /// </summary>
  private DisplayState m_displayState  = DisplayState.SENDING;

  /// <summary>
  /// Caches the widgets by child name; ChangeState, Update and Init then use these fields directly.
  /// </summary>
  private void FindRefs() {
    Maybe<Image>  image_res     = GameObjectUtils.FindComponentFromChildObject<Image>(gameObject,      k_avatarImageName);

    m_avatarImage = image_res.GetValue();

    Maybe<TMPro.TMP_Text>  timerText_res   = GameObjectUtils.FindComponentFromChildObject<TMPro.TMP_Text>(gameObject, k_timerTextName  );
    Maybe<Text>  nameText_res    = GameObjectUtils.FindComponentFromChildObject<Text>(gameObject,  k_nameTextName   );
    Maybe<TMPro.TMP_Text>  lastPlayedText_res   = GameObjectUtils.FindComponentFromChildObject<TMPro.TMP_Text>(gameObject, k_lastPlayedTextName);

    m_timerText = timerText_res.GetValue();
    m_nameText = nameText_res.GetValue();
    m_lastPlayedText = lastPlayedText_res.GetValue();

    Maybe<GameObject>  timerPanel_res     = GameObjectUtils.FindChildByName(gameObject,      k_timerPanelName);
    Maybe<GameObject>  loadingIcon_res     = GameObjectUtils.FindChildByName(gameObject,      k_loadingIconName);
    Maybe<GameObject>  divider_res  = GameObjectUtils.FindChildByName(gameObject,          k_dividerGOName);

    m_timerPanel = timerPanel_res.GetValue();
    m_loadingIcon = loadingIcon_res.GetValue();
    m_divider = divider_res.GetValue();

    Maybe<Button>  ask_res     = GameObjectUtils.FindComponentFromChildObject<Button>(gameObject,      k_askButtonName);

    m_askButton = ask_res.GetValue();

    m_initialised = true;
  }

  private void Update() {
    if (m_displayState == DisplayState.TIMER) {
      // Example: end 1000 and server 940 give 60 seconds, formatted with fidelity 1; at 1000 or
      // later the row switches to ASK.
      long secondsRemaining = m_endTime - AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp();
      string timeString = string.Empty;
      if (secondsRemaining <= 0) {
        ChangeState(DisplayState.ASK);
      }
      else {
        timeString = StringUtils.GetLongFormattedTimeStringWithFidelity(secondsRemaining, 1); 
      }

      // Runs after ChangeState, so on expiry the now hidden timer text is also blanked.
      m_timerText.text = timeString;
    }
  }

  private void ChangeState(DisplayState in_state) {
    // Re-entering the current state would re-read the timer end and toggle the same objects again.
    if (in_state == m_displayState) {
      return;
    }

    switch (in_state) {
      case DisplayState.ASK:
        m_askButton.gameObject.SetActive(true);
        m_timerPanel.SetActive(false);
        m_timerText.gameObject.SetActive(false);
        m_loadingIcon.SetActive(false);
        break;
      case DisplayState.TIMER:
        m_askButton.gameObject.SetActive(false);
        m_timerPanel.SetActive(true);
        m_timerText.gameObject.SetActive(true);
        m_loadingIcon.SetActive(false);
        // Read from storage here because entering TIMER after a send needs the timer OnRequestSent
        // has just stored.
        m_endTime = AppSingleton<FriendsStorageSystem>.GetInstance().GetTimerEndTime(m_hatchID);
        break;
      case DisplayState.SENDING:
        m_askButton.gameObject.SetActive(false);
        m_timerPanel.SetActive(true);
        m_timerText.gameObject.SetActive(false);
        m_loadingIcon.SetActive(true);
        break;
    }

    m_displayState = in_state;
  }

  public void Init(string in_hatchID, bool in_showDivider) {
    if (!m_initialised) {
      FindRefs();
    }

    m_hatchID = in_hatchID;

    FriendsManager friendsDlg = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager();
    Maybe<FriendsManager.Friend>  friend_res  = friendsDlg.GetFriend(m_hatchID);

    m_endTime = AppSingleton<FriendsStorageSystem>.GetInstance().GetTimerEndTime(m_hatchID);
    // An end time later than now resumes the countdown; one equal to or before now shows the ask
    // button.
    DisplayState state = (m_endTime > AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp()) ? DisplayState.TIMER : DisplayState.ASK;
    ChangeState(state);

    m_nameText.text = friend_res.GetValue().FacebookData.Name;

    AppSingleton<AvatarSystem>.GetInstance().GetAvatar(
      m_hatchID,
      new AvatarSystem.DownloadedDelegate(SetAvatarImage),
      new AvatarSystem.FailedDelegate((error, tex2D) => {
          LogUtils.WarningLog(string.Format("{0}::Init - Could not pull avatar image. ErrorCode: {1}", GetType(), error));
          SetAvatarImage(tex2D);
        })
    );  

    // A single-element array, so the success callback can look up this friend's entry by the same
    // ID.
    string[] IDs = new string[] {m_hatchID};

    AppSingleton<LevelProgressSystem>.GetInstance().PullOtherAccountData(
      IDs,
      (key, stringDict) => {
        OnProgressPullSuccess(IDs[0], stringDict);
      },
      (key, errorCode) => {
        LogUtils.WarningLog(string.Format("{0}::Init - Could not pull progression. ErrorCode: {1}", GetType(), errorCode));
      }
    );

    // Cleared here; it is filled in only if the progress pull succeeds with this friend's entry.
    m_lastPlayedText.text = string.Empty;


    ShowDivider(in_showDivider);
  }

  private void OnProgressPullSuccess(string in_hatchID, Rcs.StringDict in_stringDict) {
    if (in_stringDict.ContainsKey(in_hatchID)) {
      Maybe<LevelProgressSystem.LevelProgressSaveData.PublicSaveData> levelProgress_res = JsonUtils.ParseJsonFileFromBuffer <LevelProgressSystem.LevelProgressSaveData.PublicSaveData>(in_stringDict[in_hatchID]);
      // Example: server now 10000 and last-played epoch 6400 give 3600, which is passed to the
      // localised time text.
      long lastPlayedDiff = AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp() - levelProgress_res.GetValue().LastPlayedEpoch;
      string lastPlayedText = AppSingleton<LocalisationSystem>.GetInstance().GetTimeText("LAST_PLAYED_TIME", lastPlayedDiff);

      m_lastPlayedText.text = lastPlayedText;
      m_lastPlayedTime = lastPlayedDiff;
    }
    else {
      LogUtils.WarningLog(string.Format("{0}::OnLevelProgressionPullSuccess - in_stringDict does not contain the key: {1}", GetType(), in_hatchID));
    }
  }

  private void RefreshText() {
    m_lastPlayedText.text = AppSingleton<LocalisationSystem>.GetInstance().GetTimeText("LAST_PLAYED_TIME", m_lastPlayedTime);
  }

  private void SetAvatarImage(Texture2D in_texture) {
    // Uses the whole texture, with the pivot at its centre.
    m_avatarImage.sprite = Sprite.Create(in_texture, new Rect(0, 0, in_texture.width, in_texture.height), Vector2.one * 0.5f);
  }
  
  private void OnRequestSent(MessageCenter.SendStatus in_sendStatus, JSONMessage in_sentMessage) {
    switch (in_sendStatus) {
    case MessageCenter.SendStatus.SUCCESS: {
        // The timer must be stored before ChangeState, since entering TIMER reads the end time
        // back from storage.
        AppSingleton<FriendsStorageSystem>.GetInstance().AddNewEnergyRequestTimer(m_hatchID);
        ChangeState(DisplayState.TIMER);
        break;
      }
    case MessageCenter.SendStatus.FAILED: {
        // Back to ASK so the player can try again after dismissing the message.
        ChangeState(DisplayState.ASK);
        AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox(
          AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("NO_INTERNET_ACCESS_TEXT"),
          AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OKAY"),
          () => {},
          true
        );
        break;
      }
    }
  }
  
  public void ShowDivider(bool in_show) {
    m_divider.SetActive(in_show);
  }
  
  public void OnClickAskButton() {
    AppSingleton<GiftingSystem>.GetInstance().SendRequest(
      m_hatchID,
      GiftingSystem.GiftingMessage.Specification.SPECIFIC,
      new Payout(InventoryItemType.ENERGY, k_requestAmount),
      OnRequestSent
      );
    
    // Shows the loading icon and hides the button until OnRequestSent reports success or failure.
    ChangeState(DisplayState.SENDING);
  }

  /// <summary>
  /// The row's three views: the ask button, the loading icon on the timer panel, or the countdown.
  /// </summary>
  private enum DisplayState {
    ASK,
    SENDING,
    TIMER,
  }

}
