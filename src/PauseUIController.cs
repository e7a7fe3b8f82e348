/*
 * Drives the in-level pause popup. PopupManager shows and hides the panel; while it is open the
 * game is paused and the background blurred, and it offers audio cycling, resume, restart and
 * give-up actions. FindRefs finds the references by child name, and it runs once, from Awake or
 * from an early ShowButton call. Start hides the panel, sets the level title, decides whether
 * tutorials force the pause button hidden, and lays out the news area; the pause button then
 * reappears only when WoFDataSystem raises OnApplyComplete. While the panel is visible and the
 * game paused, Update keeps trying to show the news feed, and hiding removes it and restores the
 * loading icon.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

/// <summary>
/// @brief Represents the behaviour of the Pause UI
/// </summary>
public class PauseUIController : SceneSingleton<PauseUIController>, IPopupInternal, IPopup
{
  public delegate void Shown();
  /// <summary>
  /// Both events start with an empty handler, so they can be raised without a null check. OnShown
  /// fires from OnShow, and OnHidden fires from Hide only when the game was paused.
  /// </summary>
  public event PauseUIController.Shown OnShown = () => { };
  public delegate void Hidden();
  public event PauseUIController.Hidden OnHidden = () => { };

  public delegate void GiveUpGame();
  /// <summary>
  /// Raised by GiveUp after LeaveLevel has already unpaused the game and hidden the panel, and
  /// before objectives reset and the next scene loads.
  /// </summary>
  public event PauseUIController.GiveUpGame OnGiveUp = () => { };

  private const string k_hideableObjectName = "Panel";
  private const string k_panelContainerName  = "NewsPanel";
  private const string k_newsLoadingGO       = "LoadingBackingImage";
  private const string k_levelTextName       = "LevelText";
  private const string k_closeButtonName     = "CloseButton";
  private const string k_audioButtonName     = "AudioButton";
  private const string k_pauseButtonName     = "PauseButtonBackground";
  private const string k_giveUpButtonName    = "GiveUpButton";

  private const float k_showHideDuration = 0.5f;

  // Background images
  private const string k_audioImageName              = "AudioImage";
  private const string k_audioSpritePlayAll          = "IconVillageSound";
  private const string k_audioSpriteSFXOnly          = "IconVillageSoundEffects";
  private const string k_audioSpriteNone             = "IconVillageNoSound";

  // Level numbers
  private const int k_lastLevelNumberToHidePauseFor = 1;

  private const AdsSystem.NewsfeedPlacements k_newsFeedType = AdsSystem.NewsfeedPlacements.PAUSE;
  private TMP_Text           m_levelTitleText;
  private GameObject         m_audioButton;
  private GameObject         m_giveUpButton;
  private GameObject         m_closeButton;
  private HideableObject     m_hideable = null;
  private UISpriteSetter     m_audioSpriteSetter = null;
  private PauseSystem        m_pauseSystem = null;
  private Transform          m_pauseButtonTransform = null;
  private UnityEngine.UI.Button m_pauseButton = null;
  private BlurImageController m_blurController;
  private bool               m_initialised = false;
  /// <summary>
  /// Set in Start when a tutorial requires the pause button hidden; ShowButton then returns at once
  /// for the rest of the scene.
  /// </summary>
  private bool               m_forceHideButton = false;

  // External asset references
  private bool             m_newsInitialised = false;
  /// <summary>
  /// Lets ShowNews and HideNews each act only once per transition, so TryShowNews and HideNews are
  /// not repeated on the ads system.
  /// </summary>
  private bool             m_newsShown = false;
  private RectTransform    m_newsLoadingIcon = null;

  public override void OnAwake()
  {
    FindRefs();
  }

  private void FindRefs()
  {
    // The guard makes repeat calls harmless, because both OnAwake and ShowButton call this and
    // ShowButton may run first.
    if (m_initialised)
    {
      return;
    }

    // The pause button is searched for under the parent object, not under this popup's own
    // hierarchy.
    Maybe<GameObject> pauseButtonGO = GameObjectUtils.FindChildByName(transform.parent.gameObject, k_pauseButtonName);
    m_pauseButtonTransform = pauseButtonGO.GetValue().transform;
    m_pauseButton = m_pauseButtonTransform.GetComponentInChildren<UnityEngine.UI.Button>();

    Maybe<HideableObject> hideable = GameObjectUtils.FindComponentFromChildObject<HideableObject>(gameObject, k_hideableObjectName);
    m_hideable = hideable.GetValue();

    Maybe<GameObject> button = GameObjectUtils.FindChildByName(gameObject, k_audioButtonName);
    m_audioButton = button.GetValue();

    button = GameObjectUtils.FindChildByName(gameObject, k_giveUpButtonName);
    m_giveUpButton = button.GetValue();

    button = GameObjectUtils.FindChildByName(gameObject, k_closeButtonName);
    m_closeButton = button.GetValue();

    // retrieve the sprite setter for the audio button
    Maybe<UISpriteSetter> audioSpriteSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(m_audioButton.gameObject,
      k_audioImageName);
    m_audioSpriteSetter = audioSpriteSetter.GetValue();

    Maybe<TMP_Text> levelTitleText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_levelTextName);
    m_levelTitleText = levelTitleText.GetValue();

    m_blurController = GetComponent<BlurImageController>();

    m_newsLoadingIcon = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_newsLoadingGO).GetValueOrDefault(null);
    // Full scale keeps the loading icon visible until a news feed is actually shown, which sets
    // its scale to zero.
    m_newsLoadingIcon.localScale = Vector3.one;

    m_initialised = true;
  }

  private void Start()
  {
    // Re-enable and disable to force popout menu to hide. Awake doesn't get
    // called at the appropriate time in build environments.
    gameObject.SetActive(false);
    gameObject.SetActive(true);

    m_pauseSystem = SceneSingleton<PauseSystem>.GetInstance();

    // Start off hiding
    Hide();

    // Set the audio button sprite
    UpdateAudioButtonUI(AppSingleton<AudioSystem>.GetInstance().GetCurrentAudioState());

    string text = "ERROR";

    if (AppSingleton<LevelsListSystem>.GetInstance() != null)
    {
      LevelsListSystem.LevelInfo levelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());

      if (levelInfo != null)
      {
        // LevelIndex is zero-based, so index 0 shows as "Level 1". When there is no
        // LevelsListSystem, the title reads "Level ERROR".
        text = (levelInfo.LevelIndex + 1).ToString();
      }
      else
      {
        LogUtils.ErrorLog("ERROR - No level info found");
      }

      bool tutorial1RoomIsCompleted = AppSingleton<TutorialSystem>.GetInstance().HasTutorialCompleted("BasicGameplayTutorialLevel1Room3");
      bool challengeTutorialIsCompleted = AppSingleton<TutorialSystem>.GetInstance().HasTutorialCompleted("SocialChallengeTutorialOnShown1");
      bool isPlayingSocialChallenge = AppSingleton<SocialChallengeSystem>.GetInstance().IsPlayingChallenge();
      bool firstLevel = levelInfo != null && levelInfo.ProgressNumber <= k_lastLevelNumberToHidePauseFor;

      // Example: a level with ProgressNumber 1 whose first tutorial room is not completed hides
      // the buttons, and so does a social challenge whose tutorial is not completed. In both cases
      // the pause button's parent and the give-up button are deactivated.
      bool shouldHidePauseForTutorial = (firstLevel && !tutorial1RoomIsCompleted) || (isPlayingSocialChallenge && !challengeTutorialIsCompleted);

      if (shouldHidePauseForTutorial)
      {
        GameObject pauseButtonGO = m_pauseButton.transform.parent.gameObject;
        pauseButtonGO.SetActive(false);
        m_forceHideButton = true;
        m_giveUpButton.SetActive(false);
      }
    }
    else
    {
      LogUtils.ErrorLog("ERROR - No Levels List System found");
    }

    SetLevelTitleText(string.Format("Level {0}", text));

    // Initialize ad loading
    m_newsInitialised = AppSingleton<AdsSystem>.GetInstance().IsNewsReady(k_newsFeedType);
    InitNews();

    // The pause button is scaled out now and comes back only through ShowButton once
    // OnApplyComplete fires.
    HideButton();

    // If there is a wheel to show, call ShowButton after wheel show / if
    // there's no wheel show the buttons.
    AppSingleton<WoFDataSystem>.GetInstance().OnApplyComplete += ShowButton;
  }

  private void InitNews()
  {
    if (m_newsInitialised)
    {
      return;
    }

    RectTransform hideableRT = m_hideable.GetComponent<RectTransform>();
    RectTransform panelRT = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_panelContainerName).GetValueOrDefault(null);

    // Ratios express the news panel's size as fractions of the hideable rect. Example: a 800x400
    // panel in a 1000x1000 hideable gives widthRatio 0.8 and heightRatio 0.4.
    float heightRatio = (panelRT.rect.height / hideableRT.rect.height);
    float widthRatio = (panelRT.rect.width / hideableRT.rect.width);

    Vector3 heightAndWidthOffsets = hideableRT.worldToLocalMatrix * (hideableRT.position - panelRT.position);
    float heightOffsetRatio = heightAndWidthOffsets.y / hideableRT.rect.height;

    // With both pivots centred, yPos is the gap from the hideable's top edge to the panel's top
    // edge as a fraction. A centred 0.4-high panel gives 0.5 + 0 - 0.2 = 0.3. xPos ignores any
    // horizontal offset and centres the area, so 0.8 width gives 0.1.
    float yPos = 0.5f + heightOffsetRatio - heightRatio * 0.5f;
    float xPos = (1f - widthRatio) * 0.5f;

    AppSingleton<AdsSystem>.GetInstance().InitNews(k_newsFeedType, xPos, yPos, widthRatio, heightRatio);
    m_newsInitialised = true;
  }

  private void Update()
  {
    // Polled every frame. ShowNews is attempted only while the panel is visible and the game is
    // paused, and it is retried each frame until TryShowNews succeeds.
    if (m_newsInitialised && m_hideable.IsObjectVisible() && m_pauseSystem.IsPaused()
      && AppSingleton<AdsSystem>.GetInstance().IsNewsReady(k_newsFeedType))
    {
      ShowNews();
    }
  }

  private void ShowNews()
  {
    if (!m_newsShown && AppSingleton<AdsSystem>.GetInstance().TryShowNews(k_newsFeedType))
    {
      m_newsShown = true;
      m_newsLoadingIcon.localScale = Vector3.zero;
    }
  }

  private void HideNews()
  {
    if (m_newsShown)
    {
      AppSingleton<AdsSystem>.GetInstance().HideNews(k_newsFeedType);
      m_newsShown = false;
      m_newsLoadingIcon.localScale = Vector3.one;
    }
  }

  public override void OnRelease()
  {
    HideNews();

    // The null checks allow release after app singletons are gone. The OnApplyComplete
    // subscription made in Start is removed here.
    if ((AppSingleton<MilenorInitSystem>.GetInstance() != null))
    {
      AppSingleton<MilenorInitSystem>.GetInstance().SetForceUpdate(false);
    }

    if ((AppSingleton<WoFDataSystem>.GetInstance() != null))
    {
      AppSingleton<WoFDataSystem>.GetInstance().OnApplyComplete -= ShowButton;
    }
  }

  public void Show()
  {
    // When the game is already paused, nothing is pushed. Otherwise PushImmediate puts the popup
    // on top of the active stack and calls OnShow through its show action.
    if (m_pauseSystem.IsPaused())
    {
      return;
    }

    SceneSingleton<PopupManager>.GetInstance().PushImmediate(this);
  }

  public void OnShow()
  {
    // Reached through PopupManager's show action. The pause set here is what Update and Hide check
    // later.
    m_pauseSystem.Pause();

    // Start animation
    m_hideable.Show();
    m_blurController.ShowBlur(true);

    OnShown();

    // Paired with SetForceUpdate(false) in Hide and OnRelease.
    AppSingleton<MilenorInitSystem>.GetInstance().SetForceUpdate(true);
  }

  private void Hide()
  {
    // Start animation
    m_hideable.Hide();

    // The panel is hidden even when the game is not paused, which is how Start hides it. The
    // unpause, blur removal, OnHidden and news cleanup run only if the game was paused.
    if (!m_pauseSystem.IsPaused())
    {
      return;
    }

    m_pauseSystem.Unpause();
    m_blurController.ShowBlur(false);

    OnHidden();

    m_newsLoadingIcon.localScale = Vector3.one;
    HideNews();

    AppSingleton<MilenorInitSystem>.GetInstance().SetForceUpdate(false);
  }

  public void HideButton()
  {
    // SetUpdate(true) lets the DOTween tween ignore Time.timeScale, so it still animates while
    // paused. Disabling the Button stops clicks at once, before the scale reaches zero.
    m_pauseButtonTransform.DOScale(0f, k_showHideDuration).SetUpdate(true);
    m_pauseButton.enabled = false;
  }

  public void ShowButton()
  {
    if (m_forceHideButton)
    {
      return;
    }

    // If this is called before awake has been called, find the refs.
    FindRefs();

    // An elastic ease with amplitude 2 overshoots before settling at full scale, and the tween is
    // also independent of time scale.
    m_pauseButtonTransform.DOScale(1f, k_showHideDuration).SetEase(Ease.OutElastic, 2f).SetUpdate(true);
    m_pauseButton.enabled = true;
  }

  public bool IsButtonVisible()
  {
    // Reports the Button's enabled flag, which changes immediately, not the animated scale.
    return m_pauseButton.enabled;
  }

  private void LeaveLevel()
  {
    LevelsListSystem.LevelInfo currentLevel = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());
    // Logs a cancel event with the progress number, level name and island name, and notifies the
    // social challenge system. It then hides news and the panel and unpauses directly, without
    // going through PopupManager.
    AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.LEVEL_CANCELLED, new string[] {
        currentLevel.ProgressNumber.ToString(),
        currentLevel.LevelName,
        currentLevel.IslandName
        });
    AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.PAUSE_SCREEN_CLOSED_RESIGN, new string[] {});
    AppSingleton<SocialChallengeSystem>.GetInstance().OnLevelLeft(currentLevel);

    AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("LevelQuitted");

    HideNews();
    m_hideable.Hide();
    m_pauseSystem.Unpause();
  }

  public void GiveUp()
  {
    // Cleanup
    LeaveLevel();
    // Listeners run after cleanup, so they see an unpaused game with the panel hidden.
    OnGiveUp();

    // Reset any objectives
    AppSingleton<ObjectiveSystem>.GetInstance().ResetProgress();

    LevelsListSystem.LevelInfo levelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());

    // Go back to the map
    if (levelInfo.LevelType != LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL)
    {
      // Social challenge levels return to the challenge screen; every other level type returns to
      // the map.
      AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.MAP);
    }
    else
    {
      AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.SOCIAL_CHALLENGE_UI);
    }
  }

  public void Restart()
  {
    // Cleanup
    AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("LevelQuitted");
    AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(
      AnalyticMicroEvents.PAUSE_SCREEN_CLOSED_RESTART, new string[] {});
    // Dismissing calls OnDismiss and so Hide, which unpauses and clears the news before the scene
    // reloads.
    SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
    AppSingleton<ObjectiveSystem>.GetInstance().ResetProgress();

    if (AppSingleton<WoFDataSystem>.GetInstance() != null)
    {
      AppSingleton<WoFDataSystem>.GetInstance().OnRestart();
    }

    AppSingleton<SceneLoadSystem>.GetInstance().ReloadScene();
  }

  public void SetLevelTitleText(string in_text)
  {
    // Returns quietly when FindRefs found no title text.
    if (m_levelTitleText == null)
    {
      return;
    }

    m_levelTitleText.text = in_text;
  }

  // Button events
  public void OnClickAudioButton()
  {
    // The state is read back from AudioSystem, so the icon matches what was actually set,
    // including the SFX-only fallback.
    CycleAudioState();
    UpdateAudioButtonUI(AppSingleton<AudioSystem>.GetInstance().GetCurrentAudioState());
  }

  public void OnClickCloseButton()
  {
    AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.PAUSE_SCREEN_CLOSED_RESUME, new string[] {});
    AppSingleton<AudioSystem>.GetInstance().Play("MenuOff");

    SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
  }

  public void OnClickGiveUpButton()
  {
    GiveUp();
  }

  private void UpdateAudioButtonUI(AudioSystem.AudioState in_audioState)
  {
    if (m_audioSpriteSetter == null)
    {
      return;
    }

    // Any state other than these three leaves the current sprite unchanged.
    switch (in_audioState)
    {
      case AudioSystem.AudioState.PLAY_ALL:
        m_audioSpriteSetter.SetSprite(k_audioSpritePlayAll);
        break;

      case AudioSystem.AudioState.SFX_ONLY:
        m_audioSpriteSetter.SetSprite(k_audioSpriteSFXOnly);
        break;

      case AudioSystem.AudioState.NONE:
        m_audioSpriteSetter.SetSprite(k_audioSpriteNone);
        break;
    }
  }

  private void CycleAudioState()
  {
    // The cycle runs PLAY_ALL to SFX_ONLY to NONE and back to PLAY_ALL, except that NONE steps to
    // SFX_ONLY while external music is playing.
    switch (AppSingleton<AudioSystem>.GetInstance().GetCurrentAudioState())
    {
      case AudioSystem.AudioState.PLAY_ALL:
        AppSingleton<AudioSystem>.GetInstance().SetCurrentAudioState(AudioSystem.AudioState.SFX_ONLY);
        break;

      case AudioSystem.AudioState.SFX_ONLY:
        AppSingleton<AudioSystem>.GetInstance().SetCurrentAudioState(AudioSystem.AudioState.NONE);
        break;

      case AudioSystem.AudioState.NONE:
        // Don't turn on music if external music is playing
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
  }

  public void OnGainFocus()
  {
    // PopupManager calls this when the popup becomes top of its active stack again. OnLoseFocus
    // makes the same three buttons non-interactive while another popup covers it.
    m_audioButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
    m_giveUpButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
    m_closeButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
  }

  public void OnLoseFocus()
  {
    m_audioButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
    m_giveUpButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
    m_closeButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
  }

  // Interface methods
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
    // PopupManager calls this just before removing the popup from its active list.
    Hide();
  }

  public bool HandleBackButtonPress()
  {
    // Returning false makes PopupManager dismiss this popup on the back button, like the close
    // button but without its analytics event or sound.
    return false;
  }
}
