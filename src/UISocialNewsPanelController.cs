/*
 * Runs a popup that hosts a pause-placement news feed inside a scaled panel. The feed's screen
 * rectangle is worked out from a child display panel and registered with the ads system once.
 * Showing the popup scales it in, blurs behind it, and shows a loading icon. Update then waits for
 * the feed to be ready before showing it once. Dismissing or destroying the popup hides the feed
 * again.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UISocialNewsPanelController : MonoBehaviour, IPopup {
  private const string k_displayPanelName = "NewsDisplayPanel";
  private const string k_loadingIconName = "LoadingBacking";
  private const float k_scaleDuration = 0.15f;

  private const AdsSystem.NewsfeedPlacements k_newsPlacementType = AdsSystem.NewsfeedPlacements.PAUSE;

  public enum PanelState {
    NONE,
    HIDDEN,
    SHOWN
  }

  RectTransform m_rectTransform;
  RectTransform m_loadingIcon;
  BlurImageController m_blurController;

  bool m_newsInitialised;
  bool m_newsShown;

  /// <summary>
  /// Starts as NONE, so the first ChangeState(HIDDEN) in Start is not skipped as a repeat.
  /// </summary>
  PanelState m_currentState;

  private void Awake() {
    m_rectTransform = transform as RectTransform;
    m_loadingIcon = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_loadingIconName).GetValueOrDefault();
    m_blurController = GetComponentInParent<BlurImageController>();
  }

  void Start() {
    m_newsInitialised = AppSingleton<AdsSystem>.GetInstance().IsNewsReady(AdsSystem.NewsfeedPlacements.PAUSE);
    InitNews();
    // Hides the popup almost instantly when it first starts.
    ChangeState(PanelState.HIDDEN, 0.001f);
  }

  private void OnDestroy() {
    if (m_newsShown) {
      AppSingleton<AdsSystem>.GetInstance().HideNews(AdsSystem.NewsfeedPlacements.PAUSE);
    }
  }

  /// <summary>
  /// Skips registration if the feed already reported ready at Start.
  /// </summary>
  private void InitNews() {
    if (m_newsInitialised) {
      return;
    }
    var newsArea = m_rectTransform;
    var displayPanel = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_displayPanelName).GetValueOrDefault();

    // Size is a fraction of the popup: a 400-high panel in a 1000-high area gives 0.4.
    var newsHeight = displayPanel.rect.height / newsArea.rect.height;
    var newsWidth = displayPanel.rect.width / newsArea.rect.width;

    var localDisplayPanelPosition = newsArea.worldToLocalMatrix * (newsArea.position - displayPanel.position);
    var displayPositionPercent = (localDisplayPanelPosition.y / newsArea.rect.height);

    // For a panel centred in the area, the offset is 0, so Y = 0.5 - h/2 and X = (1 - w)/2; the
    // feed is centred both ways.
    var statusPositionY = 0.5f + displayPositionPercent - (newsHeight * 0.5f);
    var statusPositionX = (1f - newsWidth) * 0.5f;

    AppSingleton<AdsSystem>.GetInstance().InitNews(AdsSystem.NewsfeedPlacements.PAUSE, statusPositionX, statusPositionY, newsWidth, newsHeight);
    m_newsInitialised = true;
  }

  void ChangeState(PanelState in_newState, float in_scaleDuration = k_scaleDuration) {
    if (in_newState == m_currentState) {
      return;
    }

    m_currentState = in_newState;
    switch (m_currentState) {
      case PanelState.HIDDEN:
        if (m_newsInitialised) {
          AppSingleton<AdsSystem>.GetInstance().HideNews(AdsSystem.NewsfeedPlacements.PAUSE);
        }
        // Restores the loading icon so the next show starts with it visible.
        m_loadingIcon.localScale = Vector3.one;
        m_rectTransform.DOScale(Vector3.zero, in_scaleDuration).SetEase(Ease.OutCubic);
        m_blurController.ShowBlur(false);
        m_newsShown = false;
        break;
      case PanelState.SHOWN:
        // SHOWN does not set m_newsShown; Update shows the feed once it is ready.
        InitNews();
        m_loadingIcon.localScale = Vector3.one;
        m_rectTransform.localScale = Vector3.one;
        m_blurController.ShowBlur(true);
        break;
    }
  }

  void Update() {
    // Checks readiness every frame while shown, and the flag stops it after the first show.
    if (m_newsInitialised && !m_newsShown && m_currentState == PanelState.SHOWN && AppSingleton<AdsSystem>.GetInstance().IsNewsReady(AdsSystem.NewsfeedPlacements.PAUSE)) {
      m_newsShown = true;
      AppSingleton<AdsSystem>.GetInstance().TryShowNews(AdsSystem.NewsfeedPlacements.PAUSE);
      m_loadingIcon.DOScale(Vector3.zero, k_scaleDuration).SetEase(Ease.OutCubic);
    }
  }

  public void OnClickCloseButton() {
    SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
  }

  public bool AllowDismissal() {
    return true;
  }

  public bool AllowShow() {
    return true;
  }

  public void OnShow() {
    ChangeState(PanelState.SHOWN);
  }

  public void OnGainFocus() {
  }

  public void OnLoseFocus() {
  }

  public void OnDismiss() {
    AppSingleton<AudioSystem>.GetInstance().Play("MenuOff");
    ChangeState(PanelState.HIDDEN);
  }
  public bool HandleBackButtonPress() {
    // Returns false for every back-button press.
    return false;
  }
}
