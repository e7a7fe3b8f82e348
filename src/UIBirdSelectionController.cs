/*
 * Runs a HUD control for swapping the bird loaded in the launcher. It has a show button that
 * slides in from the left and a panel listing the bird types left in the magazine. SetPanelDisplay
 * is the central switch: it stops running slides, sets the button state, tweens the panel and
 * button into place, enables or disables the element buttons and raises OnPanelMoved. Aiming
 * events hooked in Start, commands, clicks and the spawn cutscene all route through it. OnAwake
 * must run first because it resolves every child by name. SetBirdsAmount must fill the available
 * types before BUTTON_ONLY can offer a swap.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBirdSelectionController : SceneSingleton<UIBirdSelectionController>
{
  /// <summary>
  /// Seconds for each panel and button slide.
  /// </summary>
  private const float k_tweenTime = 0.4f;
  /// <summary>
  /// Default repeat count for PulseCount; calling it with this default gives eight grow-and-shrink
  /// cycles, because the chain runs once more at 0.
  /// </summary>
  private const int   k_countPulses = 7;
  /// <summary>
  /// Fraction of the backing height used as each element's square size.
  /// </summary>
  private const float k_birdItemHeight = 0.95f;
  /// <summary>
  /// Extra spacing as a fraction of the cell size, e.g. a 100 unit cell steps 115 units to the next
  /// element.
  /// </summary>
  private const float k_elementBuffer = 0.15f;
  /// <summary>
  /// Cap width over cap height, e.g. a 64 unit tall cap is 64 * 0.546875 = 35 units wide.
  /// </summary>
  private const float k_capAspectRatio = 0.546875f;
  /// <summary>
  /// Child object names looked up in OnAwake; renaming a child in the hierarchy breaks the lookup.
  /// </summary>
  private const string k_displayArea = "DisplayArea";
  private const string k_leftDisplayBacking = "DisplayLeft";
  private const string k_rightDisplayBacking = "DisplayRight";
  private const string k_midDisplayBacking = "DisplayMid";
  /// <summary>
  /// Loaded with the ".prefab" extension each time CreateList runs.
  /// </summary>
  private const string k_birdSelectElementPath = "LevelHudUI/BirdSelectElement";
  private const string k_magazineCount = "MagazineCount";
  private const string k_magazineTitle = "MagazineTitle";
  private const string k_showButton = "ShowButton";
  private const string k_flashImage = "BirdCeremonyFlash";
  private const string k_panel = "Panel";
  private const string k_refreshBackingName = "RefreshBacking";
  private const string k_refreshIconName = "RefreshIcon";
  private const string k_refreshExitIcon = "RefreshExitIcon";
  /// <summary>
  /// Joined with the bird type to form the highlight id of each element.
  /// </summary>
  private const string k_selectBirdButtonPrefix = "SelectBirdButton_";
  /// <summary>
  /// Clamp bounds in SetRefreshIconAlpha; greyed out means fully transparent.
  /// </summary>
  private const float k_showAlphaValue = 1.0f;
  private const float k_greyOutAlphaValue = 0.0f;
  private RectTransform       m_buttonRectTransform;
  private RectTransform       m_panelRectTransform;
  private Button              m_showButton;
  private Image               m_flash;
  private GameObject          m_refreshBacking;
  private Image               m_refreshImage;
  private Image               m_refreshExitImage;
  private List<Button>        m_birdButtons;
  private TMP_Text            m_magazineCountText;
  private TMP_Text            m_magazineTitleText;
  private RectTransform       m_displayArea;
  private RectTransform       m_leftBacking;
  private RectTransform       m_rightBacking;
  private RectTransform       m_midBacking;
  /// <summary>
  /// On/off positions are captured once in OnAwake from the authored layout.
  /// </summary>
  private Vector2             m_buttonOnScreen;
  private Vector2             m_buttonOffScreen;
  private Vector2             m_panelOnScreen;
  private Vector2             m_panelOffScreen;
  /// <summary>
  /// Starts as CLOSE, so a first request for CLOSE is skipped by SetButtonState's same-state check.
  /// </summary>
  private ButtonState         m_currButtonState = ButtonState.CLOSE;
  /// <summary>
  /// Set false only by HIDDEN; the other display options all set it true.
  /// </summary>
  private bool                m_isShowing;
  /// <summary>
  /// Filled by SetBirdsAmount; more than one entry is needed for BUTTON_ONLY to give the SWAP
  /// state.
  /// </summary>
  private List<BirdTypes.Birds> m_availableBirdTypes = new List<BirdTypes.Birds>();
  /// <summary>
  /// When false, OnBirdSpawnCutsceneFinished does nothing.
  /// </summary>
  private bool                m_isUIInteractable = true;
  /// <summary>
  /// -1 until SetMagazineCount is called.
  /// </summary>
  private int                 m_birdCount = -1;

  public delegate void InteractibilityChangedDelegate(bool in_interactive);
  /// <summary>
  /// Both events start with empty handlers, so they can be raised with no subscribers.
  /// </summary>
  public event System.Action<GameObject, bool>   OnBirdSwapped = (in_go, in_bool) => {};
  public event System.Action<DisplayOption>      OnPanelMoved = (in_opt) => {};
  public InteractibilityChangedDelegate          UIInteractibilityChanged;

  /// <summary>
  /// Carries settings for ExecuteCommand.
  /// </summary>
  public class Command
  {
    public bool UIInteractable = true;

    public Command(){}
  }

  public enum ButtonState
  {
    OFF,
    SWAP,
    CLOSE
  }

  public enum DisplayOption
  {
    SELECTION_PANEL,
    BUTTON_ONLY,
    NUMBER_ONLY,
    HIDDEN
  }

  public bool IsShowing { get { return m_isShowing; } }

  /// <summary>
  /// True when the current room's magazine reports any birds left; GetValue is called without
  /// checking that the magazine exists.
  /// </summary>
  bool AmmoAvailable { get { return SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<LauncherMagazine>().GetValue().GetTotalRemaining() > 0; } }

  /// <summary>
  /// The panel's on-screen position is the anchor origin, and its off-screen position is wherever
  /// it was authored. The button is the reverse: its authored position is on-screen, and its
  /// off-screen position is 200 units to the left of x zero.
  /// </summary>
  public override void OnAwake()
  {
    Canvas canvas = GetComponentInParent<Canvas>();

    m_displayArea = GameObjectUtils.FindComponentFromChildObject<RectTransform>(this.gameObject, k_displayArea).GetValue();

    m_rightBacking = GameObjectUtils.FindComponentFromChildObject<RectTransform>(this.gameObject, k_rightDisplayBacking).GetValue();
    
    m_leftBacking = GameObjectUtils.FindComponentFromChildObject<RectTransform>(this.gameObject, k_leftDisplayBacking).GetValue();
    
    m_midBacking = GameObjectUtils.FindComponentFromChildObject<RectTransform>(this.gameObject, k_midDisplayBacking).GetValue();

    m_magazineCountText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(this.gameObject, k_magazineCount).GetValue().GetComponent<TMP_Text>();
    
    m_magazineTitleText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(this.gameObject, k_magazineTitle).GetValue();
    
    m_flash = GameObjectUtils.FindComponentFromChildObject<Image>(this.gameObject, k_flashImage).GetValue();

    m_buttonRectTransform = GameObjectUtils.FindComponentFromChildObject<RectTransform>(this.gameObject, k_showButton).GetValueOrDefault();
    m_showButton          = m_buttonRectTransform.GetComponentInChildren<Button>();

    m_refreshBacking      = GameObjectUtils.FindChildByName(this.gameObject, k_refreshBackingName).GetValueOrDefault();
    m_refreshImage        = GameObjectUtils.FindComponentFromChildObject<Image>(this.gameObject, k_refreshIconName).GetValueOrDefault();
    m_refreshExitImage    = GameObjectUtils.FindComponentFromChildObject<Image>(this.gameObject, k_refreshExitIcon).GetValueOrDefault();

    m_panelRectTransform = GameObjectUtils.FindComponentFromChildObject<RectTransform>(this.gameObject, k_panel).GetValue();
    m_panelOnScreen      = Vector2.zero;
    m_panelOffScreen     = m_panelRectTransform.anchoredPosition;
    m_buttonOnScreen     = m_buttonRectTransform.anchoredPosition;
    
    m_buttonOffScreen    = new Vector2(-200.0f, m_buttonRectTransform.anchoredPosition.y);
    
    m_buttonRectTransform.anchoredPosition                    = m_buttonOffScreen;
    // A zero-length tween snaps the panel off-screen. SetUpdate(true) makes DOTween ignore
    // Time.timeScale, so this slide and later ones still run while the game is paused.
    m_panelRectTransform.DOAnchorPos(m_panelOffScreen, 0.0f).SetUpdate(true);
    m_isShowing               = false;
    m_birdButtons             = new List<Button>();
  }

  void Start()
  {
    // Hides the swap option as soon as aiming begins, leaving only the count.
    SceneSingleton<AimingSystem>.GetInstance().OnAimingStarted += () =>
    {
      SetPanelDisplay(DisplayOption.NUMBER_ONLY);
    };

    // After a successful shot the count stays. After a cancel, the button comes back only if the
    // current bird was never launched and has all its starting turns left.
    SceneSingleton<AimingSystem>.GetInstance().OnAimingFinished += (in_result) =>
    {
      switch (in_result)
      {
        case AimingSystem.AimingResult.SUCCEEDED:
          SetPanelDisplay(DisplayOption.NUMBER_ONLY);
          break;
        case AimingSystem.AimingResult.CANCELLED:
        {
          Maybe<GameObject> currentBird = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable();
          if (currentBird.HasValue())
          {
            BirdController birdController = currentBird.GetValue().GetComponent<BirdController>();
            TurnsController turnsController = currentBird.GetValue().GetComponent<TurnsController>();

            if (!birdController.HasBeenLaunched() && (turnsController.GetTurnsLeft() == turnsController.GetStartingTurns()))
            {
              SetPanelDisplay(DisplayOption.BUTTON_ONLY);
            }
          }
          break;
        }
      }
    };
  }

  /// <summary>
  /// A null command is ignored. Setting false turns the control off, but setting true does not
  /// re-enable the show button by itself.
  /// </summary>
  public void ExecuteCommand(Command in_command)
  {
    if (in_command != null)
    {
      m_isUIInteractable = in_command.UIInteractable;
      if (!m_isUIInteractable)
      {
        DeactivateBirdSelection();
      }
    }
  }

  /// <summary>
  /// Rebuilds the element row. Destroy is deferred to the end of the frame, so childCount does not
  /// shrink during the loop and every old child is visited.
  /// </summary>
  void CreateList()
  {
    for (int i = 0; i < m_displayArea.childCount; i++)
    {
      Destroy(m_displayArea.GetChild(i).gameObject);
    }
    m_birdButtons.Clear();

    GameObject birdSelectElementPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_birdSelectElementPath, ".prefab");

    // Grab list of remaining birds from the Launcher
    Maybe<LauncherMagazine>                magazine    = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<LauncherMagazine>();
    // Dictionary key order sets the left-to-right order of the elements.
    Dictionary<BirdTypes.Birds, int> remainingTypes = magazine.GetValue().GetRemainingBirds();

    // Sizing
    float width = m_showButton.GetComponent<RectTransform>().rect.height;
    m_leftBacking.sizeDelta   = new Vector2(width * k_capAspectRatio, width);
    m_rightBacking.sizeDelta   = m_leftBacking.sizeDelta;

    int orderIndex = 0;
    float cellSize = 0.0f;
    // Positions are measured from minus half the display area's width.
    float startPosOffsetX = m_displayArea.rect.width * -0.5f;
    foreach (BirdTypes.Birds type in remainingTypes.Keys)
    {
      int countForThisType = remainingTypes[type];
      BirdTypes.Birds birdType  = type;

      GameObject element = Instantiate(birdSelectElementPrefab);
      HighlightController highlightControllerForButton = element.GetComponent<HighlightController>();
      highlightControllerForButton.SetControllerId(k_selectBirdButtonPrefix + type.ToString());
      UIBirdSelectElementController controller = element.GetComponent<UIBirdSelectElementController>();
      // birdType is a fresh local on each pass, so each click handler selects its own type.
      controller.Init(birdType, countForThisType, () =>
      {
        OnBirdSelected(birdType);
      });

      RectTransform rectTransform   = controller.transform as RectTransform;
      rectTransform.SetParent(m_displayArea);
      // Example: a backing 64 units tall gives a 60.8 unit element and a 69.92 unit step once the
      // buffer is added.
      cellSize = m_leftBacking.rect.height * k_birdItemHeight;
      rectTransform.localScale      = Vector3.one;
      rectTransform.localRotation   = Quaternion.identity;
      rectTransform.sizeDelta       = Vector2.one * cellSize;
      // Add buffer space so buttons don't touch each other
      cellSize = cellSize + cellSize * k_elementBuffer;

      // Places each element's centre half a step in, e.g. with a 115 unit step the centres fall at
      // 57.5 and 172.5.
      float setPos = cellSize * orderIndex + cellSize * 0.5f;
      rectTransform.localPosition   = new Vector3(startPosOffsetX + setPos, 0.0f, 0.0f);
      
      m_birdButtons.Add(controller.GetComponent<Button>());
      // Elements stay unclickable until the panel finishes sliding in.
      m_birdButtons[orderIndex].enabled = false;
      
      orderIndex++;
    }

    // Setup left cap
    float wrapWidth = cellSize * remainingTypes.Count;
    // The middle strip is clamped to 0 when the two caps together are wider than the elements.
    float midSize   = Mathf.Max(0, wrapWidth - (m_leftBacking.rect.width + m_rightBacking.rect.width));
    float xPos      = m_displayArea.rect.width * -0.5f + m_leftBacking.rect.width * 0.5f;
    m_leftBacking.localPosition   = new Vector3(xPos, 0.0f, 0.0f);
    m_midBacking.sizeDelta         = new Vector2(midSize, m_leftBacking.rect.height);

    // Setup middle
    xPos = m_leftBacking.localPosition.x + m_leftBacking.rect.width * 0.5f + m_midBacking.rect.width * 0.5f;
    m_midBacking.localPosition    = new Vector3(xPos, 0.0f, 0.0f);

    // Setup right
    xPos = m_midBacking.localPosition.x + m_midBacking.rect.width * 0.5f + m_rightBacking.rect.width * 0.5f;
    m_rightBacking.localPosition   = new Vector3(xPos, 0.0f, 0.0f);
  }

  public void SetMagazineCount(int in_count)
  {
    m_birdCount = in_count;
    RefreshText();
  }

  /// <summary>
  /// The title key is chosen from the raw count: 0, 1, or anything else. The default -1 therefore
  /// shows "0" with the GT1 title.
  /// </summary>
  public void RefreshText()
  {
    string countString = Mathf.Max(0, m_birdCount).ToString();

    m_magazineCountText.text = countString;
    if (m_birdCount == 0)
    {
      m_magazineTitleText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_SWITCH_BIRD_0");
    }
    else if (m_birdCount == 1)
    {
      m_magazineTitleText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_SWITCH_BIRD_1");
    }
    else
    {
      m_magazineTitleText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_SWITCH_BIRD_GT1");
    }
  }

  public Vector3 GetRefreshIconPosition()
  {
    return m_refreshBacking.transform.position;
  }

  public RectTransform GetButtonRectTransform()
  {
    return m_buttonRectTransform;
  }

  /// <summary>
  /// Jumps the overlay to full opacity, then fades it out over one second.
  /// </summary>
  public void Flash()
  {
    m_flash.DOFade(1.0f, 0.0f).OnComplete(() =>
    {
      m_flash.DOFade(0.0f, 1.0f).SetEase(Ease.OutCubic);
    });
  }

  /// <summary>
  /// Each call grows the count to 1.3 in 0.03 s, shrinks it back over 0.2 s, then calls itself with
  /// one fewer until the value reaches 0.
  /// </summary>
  public void PulseCount(int in_recursionsLeft = k_countPulses)
  {
    m_magazineCountText.GetComponent<RectTransform>().DOScale(1.3f, 0.03f).OnComplete(() =>
        {
          m_magazineCountText.GetComponent<RectTransform>().DOScale(1.0f, 0.2f).OnComplete(() =>
            {
              if (in_recursionsLeft > 0)
              {
                PulseCount(--in_recursionsLeft);
              }
            });
        });
  }

  /// <summary>
  /// Raises a per-type event and cancels any active power-up, refreshing the power-up list. It
  /// swaps the bird only when the type differs from the current one, then always returns to
  /// BUTTON_ONLY. A current launchable is assumed to exist.
  /// </summary>
  void OnBirdSelected(BirdTypes.Birds in_birdType)
  {
    AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("BirdSelected_" + in_birdType.ToString());

    Maybe<InventoryItemType> activePowerup = SceneSingleton<PowerUpSystem>.GetInstance().GetActivePowerUpType();

    if (activePowerup.HasValue())
    {
      SceneSingleton<PowerUpSystem>.GetInstance().CancelPowerup(activePowerup.GetValue());
      SceneSingleton<UIPowerupSelectionController>.GetInstance().RefreshList();
    }

    Maybe<GameObject> currentBird = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable();
    string currentBirdName = currentBird.GetValue().name;

    if (BirdTypes.GetBirdTypeFromString(currentBirdName) != in_birdType)
    {
      Maybe<LauncherMagazine> magazine    = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<LauncherMagazine>();
      Maybe<GameObject> newBird = magazine.GetValue().SwapBird(in_birdType, currentBird.GetValue());

      if (newBird.HasValue())
      {
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.CHANGE_BIRD, new string[] { currentBirdName, newBird.GetValue().name });
        SceneSingleton<AimReminderSystem>.GetInstance().SetAimReminderActive(false, false);
        // Listeners get the newly loaded bird.
        OnBirdSwapped(newBird.GetValue(), true);
      }
    }

    SetPanelDisplay(DisplayOption.BUTTON_ONLY);
  }

  /// <summary>
  /// NUMBER_ONLY leads to the OFF state. If the state was already OFF, SetButtonState returns
  /// early, so the button is also set non-interactable here.
  /// </summary>
  public void DeactivateBirdSelection()
  {
    SetPanelDisplay(DisplayOption.NUMBER_ONLY);
    m_showButton.interactable = false;
  }

  public void OnBirdSpawnCutsceneFinished()
  {
    if (!m_isUIInteractable )
    {
      return;
    }

    // Zeroes the refresh icon's scale so that BUTTON_ONLY's elastic scale pops it back in once the
    // button arrives.
    m_refreshBacking.transform.localScale = Vector3.zero;
    SetPanelDisplay(DisplayOption.BUTTON_ONLY);
  }

  /// <summary>
  /// Skips work when the state is unchanged. SWAP and CLOSE both shrink the refresh icon over 0.2
  /// s, switch between the refresh and exit icons while it is hidden, and grow it back.
  /// </summary>
  void SetButtonState(ButtonState in_state)
  {
    if (m_currButtonState == in_state)
    {
      return;
    }

    // DOKill(false) stops the icon tweens without completing them, so a stale icon switch from an
    // earlier state never fires.
    m_refreshBacking.transform.DOKill(false);
    switch (in_state)
    {
      case ButtonState.OFF:
        m_showButton.interactable = false;
        SetRefreshIconAlpha(k_greyOutAlphaValue);
        break;
      case ButtonState.SWAP:
        m_showButton.interactable = true;
        SetRefreshIconAlpha(k_showAlphaValue);
        {
          float animTime = 0.2f;
          m_refreshBacking.transform.DOScale(0.0f, animTime).SetEase(Ease.InCubic).OnComplete(() =>
          {
            m_refreshBacking.transform.DOScale(1.0f, animTime).SetEase(Ease.OutCubic);
            m_refreshImage.enabled      = true;
            m_refreshExitImage.enabled  = false;
          });
        }
        break;
      case ButtonState.CLOSE:
        m_showButton.interactable = true;
        SetRefreshIconAlpha(k_showAlphaValue);
        {
          float animTime = 0.2f;
          m_refreshBacking.transform.DOScale(0.0f, animTime).SetEase(Ease.InCubic).OnComplete(() =>
          {
            m_refreshBacking.transform.DOScale(1.0f, animTime).SetEase(Ease.OutCubic);
            m_refreshImage.enabled      = false;
            m_refreshExitImage.enabled  = true;
          });
        }
        break;
    }

    m_currButtonState = in_state;
  }

  /// <summary>
  /// Both transforms' tweens are killed first, so a new slide starts from the current position and
  /// the OnComplete steps of interrupted slides are dropped.
  /// </summary>
  public void SetPanelDisplay(DisplayOption in_displayOption)
  {
    m_buttonRectTransform.DOKill(false);
    m_panelRectTransform.DOKill(false);
    switch(in_displayOption)
    { 
      case DisplayOption.SELECTION_PANEL:
      {
        // Open the actual panel
        CreateList();
        SetButtonState(ButtonState.CLOSE);
        m_panelRectTransform.DOAnchorPos(m_panelOnScreen, k_tweenTime).SetUpdate(true).SetEase(Ease.OutCubic).OnComplete(() =>
        {
          for (int i = 0; i < m_birdButtons.Count; ++i)
          {
            m_birdButtons[i].enabled = true;
          }
          AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("BirdSelectPanelOpened");
        });
        m_isShowing = true;
      }
      break;

      case DisplayOption.BUTTON_ONLY:
      case DisplayOption.NUMBER_ONLY:
      {
        // Hide the panel, show the button in the specified mode
        if (m_availableBirdTypes.Count > 1 && in_displayOption != DisplayOption.NUMBER_ONLY)
        {
          SetButtonState(ButtonState.SWAP);
        }
        else
        {
          SetButtonState(ButtonState.OFF);
        }

        // The steps run in sequence: the panel slides out, then the button slides in, then
        // BirdSelectReady fires and the refresh icon springs to full size.
        m_panelRectTransform.DOAnchorPos(m_panelOffScreen, k_tweenTime).SetUpdate(true).SetEase(Ease.OutCubic).OnComplete(()=>
        {
          m_buttonRectTransform.DOAnchorPos(m_buttonOnScreen, k_tweenTime).SetUpdate(true).SetEase(Ease.OutCubic).OnComplete(() =>
          {
            AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("BirdSelectReady");
            m_refreshBacking.GetComponent<RectTransform>().DOScale(1.0f, 0.6f).SetUpdate(true).SetEase(Ease.OutElastic);
          });
        });
        // Elements are disabled at once, not after the slide.
        for (int i = 0; i < m_birdButtons.Count; ++i)
        {
          m_birdButtons[i].enabled = false;
        }
        m_isShowing = true;
      }
      break;

      case DisplayOption.HIDDEN:
      {
        // Turn off button and panel
        m_buttonRectTransform.DOAnchorPos(m_buttonOffScreen, k_tweenTime).SetUpdate(true).SetEase(Ease.OutCubic);
        m_panelRectTransform.DOAnchorPos(m_panelOffScreen, k_tweenTime).SetUpdate(true).SetEase(Ease.OutCubic);
        for (int i = 0; i < m_birdButtons.Count; ++i)
        {
          m_birdButtons[i].enabled = false;
        }
        m_isShowing = false;
      }
      break;
    }

    // Listeners are told straight away, before any slide finishes.
    OnPanelMoved(in_displayOption);
  }

  void SetRefreshIconAlpha(float in_alphaValue)
  {
    // Keeps the value within [0, 1].
    in_alphaValue = Mathf.Clamp(in_alphaValue, k_greyOutAlphaValue, k_showAlphaValue);
    UISpriteSetter[] imgs = m_refreshBacking.GetComponentsInChildren<UISpriteSetter>();
    for (int i = 0; i < imgs.Length; ++i)
    {
      imgs[i].SetAlpha(in_alphaValue);
    }
  }

  public void EnableSwapping()
  {
    SetButtonState(ButtonState.SWAP);
  }

  public void DisableSwapping()
  {
    SetButtonState(ButtonState.OFF);
  }

  /// <summary>
  /// In the OFF state a click does nothing. In CLOSE, the close path first applies BUTTON_ONLY,
  /// which may set OFF when only one type exists; the following line then forces SWAP regardless.
  /// </summary>
  public void OnClickShowButton()
  {
    switch (m_currButtonState)
    {
      case ButtonState.SWAP:
        AppSingleton<AudioSystem>.GetInstance().Play("ToggleOn", 0.0f, 0);
        SetPanelDisplay(DisplayOption.SELECTION_PANEL);
        break;
      case ButtonState.CLOSE:
        // Close insead
        OnClickCloseButton();
        SetButtonState(ButtonState.SWAP);
        break;
    }
  }

  public void OnClickCloseButton()
  {
    SetPanelDisplay(DisplayOption.BUTTON_ONLY);
    AppSingleton<AudioSystem>.GetInstance().Play("CloseUI", 0.0f, 0);
  }

  /// <summary>
  /// Rebuilds the distinct type list and the count from the current magazine. Call this before
  /// BUTTON_ONLY so the SWAP decision sees fresh data.
  /// </summary>
  public void SetBirdsAmount()
  {
    //get available bird types, show panel according to availability.
    Maybe<LauncherMagazine>                magazine    = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<LauncherMagazine>();

    m_availableBirdTypes.Clear();
    foreach(BirdTypes.Birds type in magazine.GetValue().GetRemainingBirds().Keys)
    {
      if (!m_availableBirdTypes.Contains(type))
      {
        m_availableBirdTypes.Add(type);
      }
    }

    int remainingBirds = magazine.GetValue().GetTotalRemaining();
    SetMagazineCount(remainingBirds);
  }

  public override void OnRelease()
  {
    // Only the button references are dropped; the element objects stay under the display area.
    m_birdButtons.Clear();
  }
}
