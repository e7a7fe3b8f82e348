/*
 * Drives the animated UI of a mystery box screen: the premium and energy HUD bars, a keys panel
 * with a buy-keys flyout, a collect-rewards board, flying key sprites and a continue button. Awake
 * finds child objects by name and records their starting anchored positions, which the hide tweens
 * later return to. Init fills the key pool that MoveKeyToButton and PlayOpenWithKey take keys
 * from. Most motion uses DOTween, but the continue button is moved by hand each frame in Update,
 * from a clock that TransitionContinueButton sets. Methods share state:
 * m_buyPanelCeremonyInProgress blocks overlapping punch animations, and the looping breath tween
 * is killed and recreated as the purchase buttons open and close.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;

/// <summary>
/// Because of this attribute, GetComponent&lt;Canvas&gt; in Awake finds a Canvas; WorldToCanvas in
/// MoveKeyToButton needs it.
/// </summary>
[RequireComponent(typeof(Canvas))]
public class MysteryBoxUIController : MonoBehaviour
{
  #region Injected Types
  #endregion

  #region Enums
  private enum TransitionDirection
  {
    IN,
    OUT
  }
  #endregion

  #region Consts
  private const float k_panelMoveDuration = 0.2f;
  private const float k_prizePanelMoveDuration = 0.5f;
  private const float k_prizeBoardInDelay = 0.2f;
  private const float k_showKeysButtonEase = 1.2f;
  private const float k_premiumPanelEase = 1.2f;
  private const float k_breathScale = 1.2f;
  private const float k_breathTime = 0.5f;
  private const float k_buyKeysEntryDuration = 0.5f;
  private const int k_punchVibrato = 5;
  private const float k_continueTotalLerpTime = 0.5f;
  private const float k_collectRewardsPanelTweenTime = 0.45f;

  private const string k_keyPrefab = "MysteryBox/Key";
  private const string k_particleEffectsContainer = "ParticleEffects";
  private const string k_showKeysEffect = "ShowKeysEffect";
  private const string k_collectRewardsRoot = "CollectRewardsRoot";
  private const string k_collectRewardsText = "CollectRewardsText";
  private const string k_continueButton = "ContinueButton";
  private const string k_premiumItemHUDBar = "PremiumHUDBar";
  private const string k_energymItemHUDBar = "EnergyHUDBar";
  private const string k_keysRoot = "KeysRoot";
  private const string k_currentKeysRoot = "CurrentKeysRoot";
  private const string k_currentKeysPanel = "CurrentKeysPanel";
  private const string k_currentKeysIcon = "CurrentKeysIcon";
  private const string k_currentKeysAmount = "CurrentKeyAmount";
  private const string k_keysCost = "BuyCost";
  private const string k_buyKeysRoot = "BuyKeysRoot";
  private const string k_keysAwardAmount = "KeyAwardAmount";
  private const string k_buyKeysMainPanel = "BuyKeysMainPanel";
  private const string k_buyKeysSidePanel = "BuyKeysSidePanelRoot";
  private const string k_keyPool = "KeyPool";
  private const string k_godRay = "GodRay";

  private const string k_rewardCollectInjectionKey = "RewardCount";

  /// <summary>
  /// Off-screen anchored position the collect-rewards board slides to when the key count drops
  /// below one.
  /// </summary>
  private readonly Vector2 k_collectRewardsHiddenPos = new Vector2(0f, -300f);
  #endregion

  #region Public Properties
  #endregion

  #region Private Members
  private Tweener m_collectRewardsTween;
  private bool m_collectRewardsVisible = false;
  private Tweener m_currentKeysBreathTween = null;
  /// <summary>
  /// Holds -1 until SetCollectRewardsKeyCount first runs; RefreshText injects this value into the
  /// collect-rewards text.
  /// </summary>
  private int m_numOfKeys = -1;
  private Sequence m_buyKeysSequence = null;
  private Vector2 m_collectRewardsStartPos = Vector2.zero;
  private Vector2 m_energyPosition;
  private Vector2 m_premiumPosition;
  private Vector2 m_continueButtonPosition;
  /// <summary>
  /// Elapsed time of the hand-driven continue-button move, from 0 to k_continueTotalLerpTime;
  /// Update advances it.
  /// </summary>
  private float m_continueCurrentLerpTime = 0f;
  /// <summary>
  /// Starts as OUT, so the first HideContinueButton call does nothing and the first
  /// ShowContinueButton call runs.
  /// </summary>
  private TransitionDirection m_continueDirection = TransitionDirection.OUT;
  private MeshRenderer m_prizeBoardMeshRenderer;

  private GameObject m_keysRoot;
  private RectTransform m_currentKeysIcon;
  private RectTransform m_currentKeysRoot;
  private RectTransform m_currentKeysPanel;
  private RectTransform m_buyKeysRoot;
  private RectTransform m_buyKeysMainPanel;
  private RectTransform m_buyKeysSidePanel;
  private RectTransform m_premiumPanel;
  private RectTransform m_energyPanel;
  private RectTransform m_continueButton;
  private RectTransform m_collectRewardRoot;
  private RectTransform m_godRay;
  private TMP_Text m_collectRewardsText;
  private RectTransform m_bestItemIcon;
  private UISpriteSetter m_bestItemSprite;
  private TMP_Text m_keysCost;
  private TMP_Text m_currentKeysAmount;
  private TMP_Text m_keysAwardAmount;
  private UnityEngine.UI.Button m_buyKeysButton;
  private Canvas m_canvas;
  private bool m_continueTransitionActive = false;
  /// <summary>
  /// Set while the keys panel scales in or a box-unavailable punch plays, so PlayBoxUnavailable
  /// cannot start a second punch over a running one.
  /// </summary>
  private bool m_buyPanelCeremonyInProgress = false;
  private GameObject m_showKeysEffect;
  private string m_collectRewardsKey;
  private InventoryItemHUDController m_premiumHUDController;
  private PoolsManagerPool m_keyPool;
  #endregion

  #region MonoBehaviours
  private void Awake()
  {
    m_keyPool = transform.FindChild(k_keyPool).GetComponent<PoolsManagerPool>();
    m_canvas = GetComponent<Canvas>();
    // Hud items
    m_premiumPanel = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_premiumItemHUDBar).GetValue();
    // These rest positions are where HideInventoryPanels sends the bars back, while
    // ShowInventoryPanels moves them to anchored zero.
    m_premiumPosition = m_premiumPanel.anchoredPosition;
    m_premiumHUDController = m_premiumPanel.GetComponent<InventoryItemHUDController>();
    m_energyPanel = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_energymItemHUDBar).GetValue();
    m_energyPosition = m_energyPanel.anchoredPosition;
    Transform continueTransform = this.transform.FindChild(k_continueButton);
    // The continue button is looked up only if the child exists, and its rest x becomes the far
    // end of its slide in Update.
    if (continueTransform != null)
    {
      m_continueButton = continueTransform.GetComponent<RectTransform>();
      m_continueButtonPosition = m_continueButton.anchoredPosition;
    }
    // Keys elements
    m_keysRoot = GameObjectUtils.FindChildByName(gameObject, k_keysRoot).GetValueOrDefault(null);
    m_currentKeysRoot = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_keysRoot, k_currentKeysRoot).GetValueOrDefault(null);
    m_currentKeysPanel = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_keysRoot, k_currentKeysPanel).GetValueOrDefault(null);
    m_currentKeysAmount = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(m_keysRoot, k_currentKeysAmount).GetValueOrDefault(null);
    m_currentKeysIcon = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_keysRoot, k_currentKeysIcon).GetValueOrDefault(null);
    m_godRay = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_keysRoot, k_godRay).GetValueOrDefault(null);
    // The god ray and the whole keys root start at scale zero and stay invisible until
    // PlayBoxUnavailable or ShowKeysButton scale them up.
    m_godRay.localScale = Vector3.zero;
    m_keysRoot.transform.localScale = Vector3.zero;
    m_buyKeysRoot = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_keysRoot, k_buyKeysRoot).GetValueOrDefault(null);
    m_buyKeysMainPanel = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_keysRoot, k_buyKeysMainPanel).GetValueOrDefault(null);
    m_buyKeysButton = m_buyKeysMainPanel.GetComponent<UnityEngine.UI.Button>();
    m_keysCost = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(m_keysRoot, k_keysCost).GetValueOrDefault(null);
    m_buyKeysSidePanel = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_keysRoot, k_buyKeysSidePanel).GetValueOrDefault(null);
    m_keysAwardAmount = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(m_keysRoot, k_keysAwardAmount).GetValueOrDefault(null);
    m_buyKeysRoot.gameObject.SetActive(false);
    // Reward collection elements
    m_collectRewardRoot = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_collectRewardsRoot).GetValueOrDefault(null);
    m_collectRewardRoot.localScale = Vector3.zero;
    // Recorded after the board's scale is zeroed; PlayPrizeBoardIn tweens back to this position
    // after a hide has moved it to k_collectRewardsHiddenPos.
    m_collectRewardsStartPos = m_collectRewardRoot.anchoredPosition;
    m_collectRewardsText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(m_collectRewardRoot.gameObject, k_collectRewardsText).GetValueOrDefault(null);
  }

  private void Start()
  {
    InitParticleEffects();
  }

  public void Init(int in_keyCount)
  {
    GameObject keyPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_keyPrefab);
    m_keyPool.RequestPoolCreation(PoolsManagerPool.PoolPolicy.RECYCLE, in_keyCount, keyPrefab);
  }

  private void Update()
  {
    if (m_continueTransitionActive)
    {
      // Uses the APP time channel's delta, so the button's pace follows that channel rather than a
      // game channel.
      m_continueCurrentLerpTime += Time.getDeltaTime(Time.Channel.APP);
      if (m_continueCurrentLerpTime >= k_continueTotalLerpTime)
      {
        // Clamping makes the last frame land exactly on the end position and stops the transition.
        m_continueCurrentLerpTime = k_continueTotalLerpTime;
        m_continueTransitionActive = false;
      }
      Vector2 position = m_continueButton.anchoredPosition;
      switch (m_continueDirection)
      {
        case TransitionDirection.IN:
          // IN eases x from the rest position to 0 with overshoot; OUT eases from 0 back to the
          // rest x. Only x changes; y keeps its current value.
          position.x = EasingUtils.BackEaseOut(m_continueButtonPosition.x, 0f, m_continueCurrentLerpTime, k_continueTotalLerpTime);
          break;
        case TransitionDirection.OUT:
          position.x = EasingUtils.BackEaseIn(0f, m_continueButtonPosition.x, m_continueCurrentLerpTime, k_continueTotalLerpTime);
          break;
      }
      m_continueButton.anchoredPosition = position;
    }
  }
  #endregion

  #region Private Methods
  private void TransitionContinueButton(TransitionDirection in_direction)
  {
    // Turns the current x into the fraction of the OUT move already done, so a reversal mid-move
    // starts its clock from that point instead of snapping. Example: rest x 200 and current x 50
    // give 0.25; for IN this becomes 0.75, so the clock starts at 0.375 of 0.5 seconds. Easing
    // makes this only an approximate match.
    float percentageX = Mathf.Clamp01(m_continueButton.anchoredPosition.x / m_continueButtonPosition.x);
    switch (in_direction)
    {
      case TransitionDirection.IN:
        percentageX = 1 - percentageX;
        break;
      case TransitionDirection.OUT:
      default:
        break;
    }
    m_continueCurrentLerpTime = percentageX * k_continueTotalLerpTime;
    m_continueDirection = in_direction;
    m_continueTransitionActive = true;
  }
  #endregion

  #region Public Methods
  /// <summary>
  /// Public method to update the cost of buying a pack of keys
  /// </summary>
  /// <param name="in_cost">The value to imput in the buy keys cost display</param>
  public void SetKeysCostLabel(int in_cost)
  {
    m_keysCost.text = in_cost.ToString();
  }

  /// <summary>
  /// Link in effects
  /// </summary>
  public void InitParticleEffects()
  {
    // The effect is looked up under a ParticleEffects sibling of this canvas, through the parent,
    // not under this object.
    Transform effectsContainer = transform.parent.FindChild(k_particleEffectsContainer);
    Transform showKeysEffect = effectsContainer.FindChild(k_showKeysEffect);
    m_showKeysEffect = showKeysEffect.gameObject;
    m_showKeysEffect.SetActive(false);

    Vector3 position = m_buyKeysMainPanel.position;
    // A depth offset, the camera's z position times its z scale, is subtracted from the panel's z
    // before ScreenToWorldPoint places the effect over the buy-keys panel.
    float worldMapUIDepth = Camera.main.transform.position.z * Camera.main.transform.localScale.z;
    m_showKeysEffect.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, position.z - worldMapUIDepth));
  }

  public void SetCollectRewardsKeyCount(int in_keyCount)
  {
    // Kills a running board tween first, so a hide started here cannot fight an earlier one.
    if (m_collectRewardsTween != null)
    {
      m_collectRewardsTween.Kill();
    }

    m_numOfKeys = in_keyCount;

    // With fewer than one key the board slides out only if it is showing. The localisation key is
    // left unchanged, so RefreshText reuses the last wording with the new count.
    if (in_keyCount < 1)
    {
      if (m_collectRewardsVisible)
      {
        m_collectRewardsTween = m_collectRewardRoot.DOAnchorPos(k_collectRewardsHiddenPos, k_collectRewardsPanelTweenTime).SetEase(Ease.InOutBack);
        m_collectRewardsVisible = false;
      }
    }
    // Singular
    else if (in_keyCount == 1)
    {
      m_collectRewardsKey = "MYSTERY_BOX_COLLECT_REWARD";
    }
    // Plural
    else
    {
      m_collectRewardsKey = "MYSTERY_BOX_COLLECT_REWARDS";
    }

    RefreshText();
  }

  public void RefreshText()
  {
    // The localised string gets m_numOfKeys injected under the RewardCount placeholder, so both
    // the singular and plural keys are expected to carry it.
    m_collectRewardsText.text = NamedFormatter.Inject(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText(m_collectRewardsKey), k_rewardCollectInjectionKey, m_numOfKeys);
  }

  public void PlayPrizeBoardIn(Action in_onComplete)
  {
    // Marks the board as shown, so a later count below one slides it back out.
    m_collectRewardsVisible = true;
    m_collectRewardRoot.DOScale(1f, k_panelMoveDuration).SetEase(Ease.InOutBack);
    m_collectRewardRoot.DOAnchorPos(m_collectRewardsStartPos, k_prizePanelMoveDuration).SetEase(Ease.InOutBack).OnComplete(() =>
    {
      if (in_onComplete != null)
      {
        in_onComplete();
      }
    });
  }

  public void MoveKeyToButton(Vector3 in_from, float in_delay = 0f, Action in_onComplete = null)
  {
    // The key starts at the world point converted to canvas coordinates and flies to the
    // world-space centre of the current-keys icon.
    Vector2 canvasPos = UIUtils.WorldToCanvas(m_canvas, in_from, Camera.main);
    Vector2 toPos = m_currentKeysIcon.TransformPoint(m_currentKeysIcon.rect.center);
    Maybe<PooledGameObject> newKey = m_keyPool.GetPooledObject("Key", in_from, Vector3.zero, Vector3.one);
    RectTransform newKeyTransform = newKey.GetValue().GetComponent<RectTransform>();
    // The key's Image is disabled here, so the pooled object moves without drawing its sprite.
    newKeyTransform.GetComponent<UnityEngine.UI.Image>().enabled = false;
    newKeyTransform.anchoredPosition = canvasPos;
    newKey.GetValue().transform.DOMove(toPos, k_panelMoveDuration).SetDelay(in_delay).OnComplete(() =>
      {
        // The key goes back to the pool before the caller's callback runs, so the callback may
        // take a new key from the pool.
        newKey.GetValue().ReturnToPool();
        if (in_onComplete != null)
        {
          in_onComplete();
        }
      }
    );
  }

  public void PlayOpenWithKey(Vector3 in_worldPosition, Action in_onComplete)
  {
    // Refreshes the key label and the collect-rewards text first, so the displayed count matches
    // the inventory before the key flies.
    UpdateCurrentKeys();
    AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MysteryBox_BoxSelected");
    AppSingleton<AudioSystem>.GetInstance().Play("MB_Select");
    Maybe<PooledGameObject> newKey = m_keyPool.GetPooledObject("Key", m_currentKeysIcon.TransformPoint(m_currentKeysIcon.rect.center), Vector3.zero, Vector3.one);
    RectTransform rectTransform = newKey.GetValue().GetComponent<RectTransform>();
    rectTransform.GetComponent<UnityEngine.UI.Image>().enabled = true;
    // The target is the box's screen point, reached with DOMove over k_panelMoveDuration.
    Vector3 prizeInScreen = RectTransformUtility.WorldToScreenPoint(Camera.main, in_worldPosition);
    rectTransform.transform.DOMove(prizeInScreen, k_panelMoveDuration).OnPlay(() =>
    {
      // Disabled once the move starts and enabled again on completion, so the recycled key is back
      // to a visible state when the next caller takes it.
      rectTransform.GetComponent<UnityEngine.UI.Image>().enabled = false;
    }).OnComplete(() =>
    {
      AppSingleton<AudioSystem>.GetInstance().Play("MB_Key");
      rectTransform.GetComponent<UnityEngine.UI.Image>().enabled = true;
      newKey.GetValue().ReturnToPool();
      // Called without a null check, unlike the other callbacks, so callers must pass a callback.
      in_onComplete();
    });
  }

  public void HideBestItemPanel()
  {
    m_collectRewardRoot.DOScale(0f, k_panelMoveDuration);
  }

  public void ShowInventoryPanels()
  {
    m_energyPanel.DOAnchorPos(Vector2.zero, k_panelMoveDuration).SetEase(Ease.OutElastic, k_premiumPanelEase);

    m_premiumPanel.DOAnchorPos(Vector2.zero, k_panelMoveDuration).SetEase(Ease.OutElastic, k_premiumPanelEase);
  }

  public void HideInventoryPanels()
  {
    m_energyPanel.DOAnchorPos(m_energyPosition, k_panelMoveDuration);

    m_premiumPanel.DOAnchorPos(m_premiumPosition, k_panelMoveDuration);
  }

  public void ShowKeysButton(Action in_onComplete = null)
  {
    // The flag stays set until the scale-in finishes, so PlayBoxUnavailable returns early during
    // the entry.
    m_buyPanelCeremonyInProgress = true;
    m_showKeysEffect.SetActive(true);
    UpdateCurrentKeys();
    m_keysRoot.SetActive(true);
    m_keysRoot.transform.localScale = Vector3.zero;

    m_keysRoot.transform.DOScale(1f, k_panelMoveDuration).SetEase(Ease.OutElastic, k_showKeysButtonEase).OnComplete(() =>
      {
        // An infinite yo-yo loop; the handle is kept so ShowPurchaseButtons and OnDestroy can kill
        // it.
        m_currentKeysBreathTween = m_currentKeysPanel.transform.DOScale(k_breathScale, k_breathTime).SetLoops(-1, LoopType.Yoyo);
        m_buyPanelCeremonyInProgress = false;
        if (in_onComplete != null)
        {
          in_onComplete();
        }
      }
    );
  }

  public void HideKeysButton()
  {
    // After shrinking, the root is deactivated and its scale zeroed, which is the state
    // ShowKeysButton expects before it scales back in.
    m_keysRoot.transform.DOScale(0f, k_panelMoveDuration).OnComplete(() =>
      {
        m_keysRoot.SetActive(false);
        m_keysRoot.transform.localScale = Vector3.zero;
      }
    );
  }

  public void ShowBuyKeysCeremony(Action in_onComplete)
  {
    // The caller's callback runs before the key count refresh, once the premium item reaches the
    // keys root; it is called without a null check.
    m_premiumHUDController.TweenItemPanelToWorld(m_keysRoot.transform.position, () =>
      {
        in_onComplete();
        UpdateCurrentKeys();
      }
    );
  }

  public void PlayBoxUnavailable()
  {
    if (m_buyPanelCeremonyInProgress)
    {
      return;
    }

    m_buyPanelCeremonyInProgress = true;

    // Punch lasts 0.5 × 2/3 ≈ 0.33 s with 5 vibrations, then the scale is forced back to one so a
    // cut-short punch leaves no leftover scale.
    m_buyKeysMainPanel.transform.DOPunchScale((0.5f * Vector3.one), k_buyKeysEntryDuration * (2f / 3f), k_punchVibrato).OnComplete(() =>
      {
        m_buyKeysMainPanel.transform.localScale = Vector3.one;
      }
    );

    // The god ray punch lasts 1 s, longer than the panel punch, so only its completion clears the
    // ceremony flag and hides the ray again.
    m_godRay.transform.DOPunchScale(Vector3.one * 1.75f, 1f, 0, 1f).OnComplete(() =>
      {
        m_godRay.transform.localScale = Vector3.zero;
        m_buyPanelCeremonyInProgress = false;
      }
    );
  }

  public void ShowPurchaseButtons()
  {
    // Stops the breathing and resets the scale, so the panel shrinks from exactly one in the
    // sequence below.
    if (m_currentKeysBreathTween != null)
    {
      m_currentKeysBreathTween.Kill();
    }
    m_currentKeysPanel.localScale = Vector3.one;

    m_buyKeysRoot.gameObject.SetActive(true);
    m_buyKeysButton.enabled = true;
    // The side panel's left edge in its own local units becomes the x it slides to.
    float offsetX = m_buyKeysSidePanel.rect.min.x;
    m_buyKeysRoot.localScale = Vector3.zero;
    m_buyKeysSidePanel.localScale = Vector3.one / 2f; // So it is not visible before its turn to animate in
    // Timeline: at 0 s the root scales in with elastic ease while the current-keys panel shrinks,
    // both over 0.5 s. At 0.5 s the side panel grows from half scale over 0.2 s and slides over
    // 0.5 s. The handle is kept so HidePurchaseButtons can kill it.
    m_buyKeysSequence = DOTween.Sequence();
    // The true flag makes the sequence run on unscaled time, so it plays even when the time scale
    // is zero.
    m_buyKeysSequence.SetUpdate(UpdateType.Normal, true);
    m_buyKeysSequence.Append(m_buyKeysRoot.DOScale(1f, k_buyKeysEntryDuration).SetEase(Ease.OutElastic));
    m_buyKeysSequence.Insert(0f, m_currentKeysPanel.DOScale(0f, k_buyKeysEntryDuration).OnComplete(() =>
      {
        // Deactivated and then reset to scale one, so HidePurchaseButtons only needs to reactivate
        // it.
        m_currentKeysPanel.gameObject.SetActive(false);
        m_currentKeysPanel.localScale = Vector3.one;
      }
    ));
    m_buyKeysSequence.Insert(k_buyKeysEntryDuration, m_buyKeysSidePanel.DOScale(1f, k_panelMoveDuration));
    m_buyKeysSequence.Insert(k_buyKeysEntryDuration, m_buyKeysSidePanel.DOLocalMoveX(offsetX, k_buyKeysEntryDuration).SetEase(Ease.OutElastic));
  }

  public void HidePurchaseButtons(Action in_onComplete)
  {
    m_buyKeysButton.enabled = false;
    // Kills the panel's own tweens and the sequence, so no leftover scale tween overrides the
    // scale-in that follows.
    m_currentKeysPanel.DOKill();
    if (m_buyKeysSequence != null)
    {
      m_buyKeysSequence.Kill();
    }
    m_currentKeysPanel.localScale = Vector3.zero;   // Just before completion the sequence toggles on this object so
    // it must not be visible
    m_currentKeysPanel.gameObject.SetActive(true);
    m_currentKeysPanel.DOScale(1f, k_buyKeysEntryDuration).OnComplete(() =>
      {
        // The side panel returns to local zero, the start of its next slide to offsetX, and the
        // breathing loop is restored as in ShowKeysButton.
        m_buyKeysSidePanel.localPosition = Vector3.zero;
        m_currentKeysBreathTween = m_currentKeysPanel.transform.DOScale(k_breathScale, k_breathTime).SetLoops(-1, LoopType.Yoyo);
        if (in_onComplete != null)
        {
          in_onComplete();
        }
      }
    );
    m_buyKeysRoot.DOScale(0f, k_buyKeysEntryDuration).SetEase(Ease.InElastic);
  }

  public void ShowContinueButton()
  {
    // The direction check makes repeated calls do nothing rather than restart the clock from the
    // button's current position.
    if (m_continueDirection != TransitionDirection.IN)
    {
      m_continueButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
      TransitionContinueButton(TransitionDirection.IN);
    }
  }

  public void HideContinueButton()
  {
    if (m_continueDirection != TransitionDirection.OUT)
    {
      m_continueButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
      TransitionContinueButton(TransitionDirection.OUT);
    }
  }

  public void OnInventoryItemAwarded(InventoryItemType in_itemType, Vector3 in_boxPosition, Action in_onComplete)
  {
    // Only premium currency and energy fly to a HUD bar; for any other type nothing moves and
    // in_onComplete is never called.
    switch (in_itemType)
    {
      case InventoryItemType.PREMIUM_CURRENCY:
        m_premiumHUDController.TweenItemWorldToPanel(in_boxPosition, in_onComplete);
        break;
      case InventoryItemType.ENERGY:
        m_energyPanel.GetComponent<InventoryItemHUDController>().TweenItemWorldToPanel(in_boxPosition, in_onComplete);
        break;
    }
  }

  private void UpdateCurrentKeys()
  {
    // Reads the KEYS amount from the player's inventory, sets the label, and passes it on so the
    // board text and visibility follow the same count.
    int numKeys = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS);
    m_currentKeysAmount.text = numKeys.ToString();
    SetCollectRewardsKeyCount(numKeys);
  }
  #endregion

  #region GUI Callbacks
  public void OnContinueButtonPressed()
  {
    // Make sure all popups are closed before handling the button press.
    PopupManager popupManager = SceneSingleton<PopupManager>.GetInstance();
    if (popupManager.IsPopupDisplaying())
    {
      return;
    }

    // The sound played is named after the ContinueButton constant, the same string used to find
    // the button.
    AppSingleton<AudioSystem>.GetInstance().Play(k_continueButton);

    // Make sure to change music back to what it was.
    Maybe<ThemeTypes.Theme> theme = AppSingleton<LevelsListSystem>.GetInstance().GetThemeOfLevel(SceneLoadSystem.GetCurrentSceneName());
    // Restores the map music for the current level's theme, falling back to BEACH when no theme is
    // found.
    AppSingleton<AudioSystem>.GetInstance().PlayMusicTrack(AppSingleton<AudioSystem>.GetInstance().GetSagaMapMusicTrackToPlay(theme.GetValueOrDefault(ThemeTypes.Theme.BEACH)));

    AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.MAP);
    // The buy button is made non-interactable after the map load is requested, so it cannot be
    // pressed again while this screen is still shown.
    m_buyKeysButton.interactable = false;
  }

  public void OnBuyKeysButtonPressed()
  {
    // Make sure all popups are closed before handling the button press.
    PopupManager popupManager = SceneSingleton<PopupManager>.GetInstance();
    // Presses are ignored while any popup is showing; buying is left to
    // MysteryBoxSystem.OnBuyKeys.
    if (popupManager.IsPopupDisplaying())
    {
      return;
    }

    SceneSingleton<MysteryBoxSystem>.GetInstance().OnBuyKeys();
  }

  public void OnPremiumBarPressed()
  {
    AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
    SceneSingleton<StorefrontUISystem>.GetInstance().ShowStore();
  }
  #endregion

  public void OnDestroy()
  {
    // The breath tween loops forever, so it is killed here rather than left running after this
    // object is destroyed.
    if (m_currentKeysBreathTween != null)
    {
      m_currentKeysBreathTween.Kill();
    }
  }
}
