using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#region Show State Description

/**
 * FULLSCREEN SHOW STATES
 * This technique was picked because it produces 3 potential, static resting states (actions require some transition)
 *
 * HIDDEN STATE            PARTIAL STATE                FULL STATE
 * (not visible)           (down a little)               (all the way up)
 *
 * |---------|             |---------|                 |---------|
 * |         |             |         |                 | ------> | <- Buttons
 * |         |             | ------> |                 |         |
 * |---------|             |---------|                 |---------|
 * |         | <- onscreen |         | <- onscreen     |         | <- transitions off
 * | ------> | <- Buttons  |         |                 |         |    top of screen
 * |---------|             |---------|                 |---------|
 * |         | <- offscreen|         |                 |         |
 * |         |             |         |                 |         |
 * |         |             |         |                 |         |
 * |---------|             |---------|                 |---------|
 *
 * The buttons float between an offscreen, 2x down/2
 * point and the 0 offset. This way the panel is
 * slightly decoupled from the UI. The buttons in the middle
 * of the screen are static and the panel moves around them. There
 * are tweening transitions between full, partial and hidden states, that
 * provide a user-driven experience
 *
 */

#endregion

/// <summary>
/// Controls the visibility of the power-up selection panel.
/// </summary>
public class UIPowerupSelectionController : SceneSingleton<UIPowerupSelectionController>
{
    private const string k_horizontalScrollList = "HorizontalScrollList";
    private const string k_stackableElementPath = "LevelHudUI/StackableListElement";
    private const string k_powerupBack = "HUDIconStandard";
    private const string k_specialPowerupBack = "HUDIconYes";
    private const string k_atlasPath = "InventoryUI/InventoryUI";
    private const string k_powerupSelectionButtonPrefix = "PowerupSelection_";
    private const string k_powerupIconPrefix = "PowerupIcon_";
    private const string k_powerupCounterPrefix = "PowerupCounter_";
    private const string k_backingNodeName = "Backing";
    private const string k_counterNodeName = "CountBackground";
    private const string k_fontInlineCurrencyAsset = "UIAtlases/SharedUI/SharedUI";

    [Tooltip("Small pool that for the power-up recieved ceremony")]
    public PoolsManagerComponent m_ceremonyPoolManager;
    private PoolsManagerPool m_ceremonyObjectsPool;
    private const string k_ceremonyObjectName = "CeremonyObject";
    private const string k_ceremonyPoolName = "CeremonyPool";
    private Queue<CeremonyData> m_ceremonyQueue = new Queue<CeremonyData>();
    private int m_ceremonyCount;
    private DisplayState m_currDisplayType = DisplayState.NONE;
    private const float k_tweenTime = 0.5f;
    public const float k_ceremonyDuration = 1f;
    private const float k_translateDurationSplit = 0.8f;
    private const float k_scaleInDurationSplit = 0.2f;
    private const float k_ceremonyObjStartScale = 1.5f;
    private const float k_fadeDelaySplit = 0.7f;
    private const float k_ceremonyScaleOvershoot = 1.2f;

    // Panel size/position for the anchor (it is a stationary anchor)
    private RectTransform m_rectTransform;
    private Vector2 m_onScreen;
    private Vector2 m_hiddenScreen;
    private Vector2 m_partialScreen;

    /// <summary>
    /// Types of the different displayable states.
    /// </summary>
    public enum DisplayState
    {
        HIDDEN,
        PARTIAL,
        FULL,
        IN_TRANSITION,
        NONE
    }

    /// <summary>
    /// The alignment of the power bar
    /// </summary>
    public enum BarAlignment
    {
        RIGHT,
        LEFT,
        CENTER,
        NONE
    }

    public enum Mode
    {
        MAP,
        LEVEL,
        NONE
    }

    private UIScrollPopulator m_scrollListController;

    // caching these values as they are called every frame
    private bool m_warping = false;
    // Inlining Currency into for the buy more panel
    private TMP_SpriteAsset m_inlineCurrencyAsset;

    private BarAlignment m_barAlignment = BarAlignment.NONE;
    private Mode m_mode = Mode.NONE;
    private List<InventoryItemType> m_collectedPowerUps = new List<InventoryItemType>();
    private Dictionary<UIStackableListElementController, InventoryItemType> m_buttonActions = new Dictionary<UIStackableListElementController, InventoryItemType>();

    private bool m_birdInMotion = true;
    private InventoryItemType m_showPurchasePanelForPowerup = InventoryItemType.TOTAL;

    /// <summary>   Return whether the UI is not in the hidden state. </summary>
    ///
    /// <value> True if showing, false if not. </value>
    public bool IsShowing
    {
        get { return m_currDisplayType != DisplayState.HIDDEN; }
    }

    public class CeremonyData
    {
        private InventoryItemType m_itemType = InventoryItemType.TOTAL;
        private Vector3 m_screenPoint = Vector3.zero;
        private Action m_completeAction;
        private float m_duration;
        private int m_itemAmount;

        public CeremonyData(InventoryItemType in_type, Vector3 in_screenPoint, float in_duration = k_ceremonyDuration, int in_itemAmount = 1, Action in_completeAction = null)
        {
            m_itemType = in_type;
            m_screenPoint = in_screenPoint;
            m_completeAction = in_completeAction;
            m_duration = in_duration;
            m_itemAmount = in_itemAmount;
        }

        public InventoryItemType ItemType
        {
            get { return m_itemType; }
        }

        public Vector3 ScreenPoint
        {
            get { return m_screenPoint; }
        }

        public Action CompleteAction
        {
            get { return m_completeAction; }
        }

        public float Duration
        {
            get { return m_duration; }
        }

        public int ItemAmount
        {
            get { return m_itemAmount; }
        }
    }

    public override void OnAwake()
    {
        m_rectTransform = transform.GetComponent<RectTransform>();

        Canvas canvas = GetComponentInParent<Canvas>();
        Maybe<UIScrollPopulator> listPopulator = GameObjectUtils.FindComponentFromChildObject<UIScrollPopulator>(gameObject, k_horizontalScrollList);
        m_scrollListController = listPopulator.GetValue();
    }

    public override void OnRelease()
    {
        if (m_mode == Mode.LEVEL)
        {
            RemoveLevelEventSubscriptions();
        }
    }

    private void Start()
    {
        m_ceremonyPoolManager.Init(this.transform);

        m_ceremonyObjectsPool = m_ceremonyPoolManager.TryGetPool(k_ceremonyPoolName).GetValueOrDefault(null);

        // Convert the size and position of the graphics into how the anchors need to be set for runtime
        CreateList();
        m_onScreen = m_rectTransform.anchoredPosition;
        // Offsets are measured from the authored on-screen position. For a 100-unit-tall panel,
        // hidden sits at y = -200 and partial at y = -75.
        m_hiddenScreen = new Vector2(0, -m_rectTransform.rect.height * 2f);
        m_partialScreen = new Vector2(0, -(m_rectTransform.rect.height) * 0.75f);

        // Starts hidden with buttons enabled. Because m_currDisplayType begins as NONE, this call
        // is never skipped by the same-state check.
        SetPanelDisplay(DisplayState.HIDDEN, null, true);
        AlignPowerUpSelectionBar(BarAlignment.RIGHT);
    }

    private void InitLevelEvents()
    {
        AimingSystem.GetInstance().OnAimingStarted += HandleAimingStarted;
        AimingSystem.GetInstance().OnAimingFinished += HandleAimingFinished;
        UIBirdSelectionController.GetInstance().OnPanelMoved += OnBirdPanelMoved;
        LauncherSystem.GetInstance().OnLaunchableLoaded += OnLaunchableLoaded;
        StagingInventory.GetInstance().GetStorage().OnInventoryUpdated += OnPowerupCollected;
    }

    private void RemoveLevelEventSubscriptions()
    {
        // Each singleton may already be torn down at release, so each one is checked before
        // unsubscribing.
        if (UIBirdSelectionController.GetInstance() != null)
        {
            UIBirdSelectionController.GetInstance().OnPanelMoved -= OnBirdPanelMoved;
        }

        if (LauncherSystem.GetInstance() != null)
        {
            LauncherSystem.GetInstance().OnLaunchableLoaded -= OnLaunchableLoaded;
        }

        if (StagingInventory.GetInstance() != null)
        {
            StagingInventory.GetInstance().GetStorage().OnInventoryUpdated -= OnPowerupCollected;
        }

        if (AimingSystem.GetInstance() != null)
        {
            AimingSystem.GetInstance().OnAimingStarted -= HandleAimingStarted;
            AimingSystem.GetInstance().OnAimingFinished -= HandleAimingFinished;
        }
    }

    /// <summary>   Creates a list of the power ups in the HUD. </summary>
    private void CreateList()
    {
        // clear the old cache of what we have worked with
        m_collectedPowerUps.Clear();

        // clear the old element list from our scrolling container
        m_scrollListController.Clear();

        // load the list element prefab
        GameObject stackableElementObj =
            AssetBundleLoaderSystem.LoadResource<GameObject>(k_stackableElementPath, ".prefab");
        
        List<InventoryItemType> powerUpsInOrder = GetPowerupsInUnlockOrder();

        for (int i = 0; i < powerUpsInOrder.Count; i++)
        {
            InventoryItemType powerType = powerUpsInOrder[i];
            if (InventoryItemTypeUtils.IsPowerUpType(powerType))
            {
                // clone into our inventory
                var item = UnityEngine.Object.Instantiate(stackableElementObj);
                item.name = powerType.ToString();

                // Add Highlight Control Id's
                HighlightController controller = item.GetComponent<HighlightController>();
                controller.SetControllerId(k_powerupSelectionButtonPrefix + item.name);

                Maybe<GameObject> childObj;
                childObj = GameObjectUtils.FindChildByName(item, k_backingNodeName);
                controller = childObj.GetValue().GetComponent<HighlightController>();
                controller.SetControllerId(k_powerupIconPrefix + item.name);

                childObj = GameObjectUtils.FindChildByName(item, k_counterNodeName);
                controller = childObj.GetValue().GetComponent<HighlightController>();
                controller.SetControllerId(k_powerupCounterPrefix + item.name);

                // Check if this is a Buff + Powerup
                InventoryItemType buffForPowerup = InventoryItemTypeUtils.GetBuffForPowerUp(powerType);
                // An icon is combined only when the player owns both the power-up and its buff. It
                // then uses the buff sprite and the special backing.
                bool hasPowerup = InventoryStorageUtils.GetPlayerAndStagedStorageCount(powerType) > 0;
                bool hasBuff = InventoryStorageUtils.GetPlayerAndStagedStorageCount(buffForPowerup) > 0;
                bool showCombined = hasPowerup && hasBuff;
                
                // Set The Icon
                string sharedSpriteKey = InventoryItemTypeUtils.k_inventorySpriteKeys[(int) (showCombined ? buffForPowerup : powerType)];

                // Get Item + Player Counts, then update unlock status for 'Buy More' icon
                int currPlayerCount = InventoryStorageUtils.GetPlayerAndStagedStorageCount(powerType);
                bool isUnlockable = UnlockEconomyMetadata.IsPowerupUnlocked(powerType) || currPlayerCount > 0;
                
                // Setup Button
                UIStackableListElementController stackableItem = item.GetComponent<UIStackableListElementController>();
                // Add throws on a duplicate key. A second CreateList call would reuse nothing,
                // since this dictionary is not cleared here.
                m_buttonActions.Add(stackableItem, powerType);
                // The buy-more flag is set only when the power-up is unlocked but none are held,
                // in either player or staged storage.
                stackableItem.Init(k_atlasPath, sharedSpriteKey, currPlayerCount, isUnlockable && currPlayerCount <= 0, (UIStackableListElementController element) => { PowerUpSelected(element); });
                stackableItem.SetBackgroundAsync(showCombined ? k_specialPowerupBack : k_powerupBack, showCombined);

                // add to our list
                m_scrollListController.AddItem(item);

                // refresh the new element
                RefreshElement(powerType);
            }
        }
    }

    /// <summary>   Refreshes a single icon. Updates stacks, states, etc. </summary>
    ///
    /// <param name="in_powerType"> Type of the in power. </param>
    ///
    private void RefreshElement(InventoryItemType in_powerType)
    {
        Maybe<GameObject> listElement = m_scrollListController.GetElement(in_powerType.ToString());

        if (!listElement.HasValue())
        {
            return;
        }

        UIStackableListElementController item = listElement.GetValue().GetComponent<UIStackableListElementController>();
        int playerCount = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(in_powerType);

        int stagedInventoryCount = 0;
        if (StagingInventory.GetInstance() != null)
        {
            stagedInventoryCount += StagingInventory.GetInstance().GetStorage().GetAmount(in_powerType);
        }

        int totalCount = playerCount + stagedInventoryCount;
        bool isUnlockable = UnlockEconomyMetadata.IsPowerupUnlocked(in_powerType) || totalCount > 0;

        // Setting Stack Size
        item.SetCount(totalCount);

        // Setting State
        bool highlighted = false;
        // With no PowerUpSystem present, as in map mode, availability depends only on the count.
        bool available = PowerUpSystem.GetInstance() == null || totalCount > 0;

        if (PowerUpSystem.GetInstance() != null)
        {
            Maybe<InventoryItemType> activePower = PowerUpSystem.GetInstance().GetActivePowerUpType();

            if (activePower.HasValue())
            {
                highlighted = activePower.GetValue() == in_powerType;
            }

            // While any power-up is active, only the active one stays available and every other
            // one is dimmed.
            available = (!activePower.HasValue() && totalCount > 0) || highlighted;
        }

        item.SetHighlight(highlighted);
        item.SetHighlightColor(PowerUpUtils.GetColor(in_powerType));
        item.SetSemiTransparent(!available);

        // set interactible / clickable if we are warping (the master override)
        if (m_birdInMotion || m_warping)
        {
            item.SetSemiTransparent(!highlighted);
            item.SetClickable(false);
        }
        else
        {
            item.SetSemiTransparent(!isUnlockable);
            // Locked power-ups with no stock are not clickable. Unlocked ones stay clickable at
            // zero so they can open the purchase panel.
            item.SetClickable(isUnlockable || totalCount > 0);
        }

        item.SetBuyMore(isUnlockable && totalCount <= 0);

        // A staged collection plays the count animation only once. Remove returns false when the
        // type was not collected.
        if (m_collectedPowerUps.Remove(in_powerType))
        {
            item.PlayCountUpdateAnim();
        }
    }

    /// <summary>
    /// Call back for power up button clicks.
    /// </summary>
    /// <param name="in_listItem">power up that was selected</param>
    private void PowerUpSelected(UIStackableListElementController in_listItem)
    {
        // Throws if the element was not registered in CreateList.
        InventoryItemType selectedPower = m_buttonActions[in_listItem];
        int currCount = InventoryStorageUtils.GetPlayerAndStagedStorageCount(selectedPower);

        // Owning any copy applies the power-up. Otherwise any active power-up is removed and the
        // purchase panel is toggled for this type.
        if (currCount > 0)
        {
            if (UIPowerupPurchasePanelController.GetInstance().GetShowState() == UIPowerupPurchasePanelController.ShowState.ACTIVE)
            {
                UIPowerupPurchasePanelController.GetInstance().OnClosePressed();
            }

            PowerUpSystem.GetInstance().Apply(selectedPower);
            GameEventSystem.GetInstance().TriggerEvent("PowerupEnabled_" + selectedPower.ToString());
        }
        else
        {
            // Always remove the other powerup
            PowerUpSystem.GetInstance().RemoveActivePowerUp();

            // Was already active, show or hide purchase panel logic
            if (UIPowerupPurchasePanelController.GetInstance().GetShowState() == UIPowerupPurchasePanelController.ShowState.ACTIVE)
            {
                // Active, so we show a new panel or close
                if (UIPowerupPurchasePanelController.GetInstance().GetItemType() != selectedPower)
                {
                    // Clear the show state
                    UIPowerupPurchasePanelController.GetInstance().OnClosePressed();

                    // Power-up selected is different, show new panel
                    RequestShowPurchasePanel(selectedPower);
                }
                else
                {
                    UIPowerupPurchasePanelController.GetInstance().OnClosePressed();
                }
            }
            else
            {
                // Was good, show purchase panel for target
                RequestShowPurchasePanel(selectedPower);
            }
        }
        RefreshList();
    }

    /// <summary>
    /// Called when the bird selection moves to various points.
    /// </summary>
    /// <param name="in_option">The new display option of the bird selection panel.</param>
    private void OnBirdPanelMoved(UIBirdSelectionController.DisplayOption in_option)
    {
        switch (in_option)
        {
            case UIBirdSelectionController.DisplayOption.BUTTON_ONLY:
                {
                    SetPanelDisplay(DisplayState.FULL);
                    break;
                }
            case UIBirdSelectionController.DisplayOption.SELECTION_PANEL:
                {
                    SetPanelDisplay(DisplayState.HIDDEN);
                    break;
                }
            case UIBirdSelectionController.DisplayOption.HIDDEN:
            default:
                break;
        }
    }

    private void HandleAimingStarted()
    {
        SetPanelDisplay(DisplayState.PARTIAL);
    }

    private void HandleAimingFinished(AimingSystem.AimingResult in_aimingResult)
    {
        SetPanelDisplay(DisplayState.FULL);
    }

    void RequestShowPurchasePanel(InventoryItemType in_powerup)
    {
        m_showPurchasePanelForPowerup = in_powerup;

        if (TryShowPurchasePanel())
        {
            UILevelHUDController.GetInstance().ShowPremiumHUD();
        }
    }

    bool TryShowPurchasePanel()
    {
        // TOTAL serves as the "no pending request" marker. The request is held until the purchase
        // panel reports READY, then cleared once shown.
        if (m_showPurchasePanelForPowerup != InventoryItemType.TOTAL &&
            UIPowerupPurchasePanelController.GetInstance().GetShowState() == UIPowerupPurchasePanelController.ShowState.READY)
        {
            int powerupPackAmount = InventoryEconomyMetadata.GetPackSize(m_showPurchasePanelForPowerup);
            int powerupPackCost = InventoryEconomyMetadata.GetPackCost(m_showPurchasePanelForPowerup);
            UIPowerupPurchasePanelController.GetInstance().Init(m_showPurchasePanelForPowerup, powerupPackAmount, powerupPackCost, OnPurchasePanelDecision, OnPurchasePanelDismissed);

            UIPowerupPurchasePanelController.GetInstance().Show();
            m_showPurchasePanelForPowerup = InventoryItemType.TOTAL;
            return true;
        }

        return false;
    }

    bool OnPurchasePanelDecision(UIPowerupPurchasePanelController.Result in_result)
    {
        switch (in_result)
        {
            case UIPowerupPurchasePanelController.Result.GET_PRESSED:
                {
                    return true;
                }
            case UIPowerupPurchasePanelController.Result.CLOSE_PRESSED:
            default:
                {
                    return true;
                }
        }
    }

    void OnPurchasePanelDismissed(UIPowerupPurchasePanelController.Result in_result)
    {
        switch (in_result)
        {
            case UIPowerupPurchasePanelController.Result.GET_PRESSED:
                {
                    RefreshList();
                    break;
                }
            case UIPowerupPurchasePanelController.Result.CLOSE_PRESSED:
            default:
                {
                    break;
                }
        }

        // TryShow will return true if the panel is already in the right state and will show it
        // In the case where you only navigate away from the purchase panel, it will return false so we show the score HUD again
        if (!TryShowPurchasePanel())
        {
            UILevelHUDController.GetInstance().ShowScoreHUD();
        }
    }

    /// <summary>
    /// Called when this level bird is loaded from NextLaunchable().
    /// This occurs when:
    ///   you die,
    ///   you launch a bird,
    ///   you skip,
    ///   you click restart from the post-game UI.
    /// 
    /// This function is meant for specific initialization when a new
    /// bird / pawn is placed in the level and ready to begin
    /// </summary>
    private void OnLaunchableLoaded()
    {
        // This runs once per loaded launchable, so each launchable gets its own handlers.
        LauncherSystem.GetInstance().GetCurrentLaunchable().Select((launchable) =>
        {
            launchable.GetComponent<Launcherball>().OnReadyToAim += () => { SetBirdInMotion(false); };
            launchable.GetComponent<ExhaustedEvent>().OnExhausted += (GameObject in_exhaustedLaunchable) => {
                // This unsubscribes RefreshList, which was never subscribed. The lambda added
                // above stays attached.
                in_exhaustedLaunchable.GetComponent<Launcherball>().OnReadyToAim -= RefreshList;
                m_birdInMotion = false;
            };
            launchable.GetComponent<Launcherball>().OnLaunched += () => { SetBirdInMotion(true); };
        });
    }

    /// <summary>
    /// Set the buttons interactable
    /// </summary>
    private void SetContentButtonsEnabled(bool in_enabled)
    {
        Button[] buttons = m_scrollListController.GetComponentsInChildren<Button>();
        if (buttons != null)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].interactable = in_enabled;
            }
        }
    }

    private void TurnOffAllBuyableIcons()
    {
        List<GameObject> elements = m_scrollListController.GetElements();

        for (int i = 0; i < elements.Count; i++)
        {
            UIStackableListElementController child = elements[i].GetComponent<UIStackableListElementController>();
            child.SetBuyMore(false);
        }
    }

    /// <summary>
    /// Call me to set play the power-up award ceremony graphics
    /// </summary>
    private void PlayPowerupAwardCeremony(CeremonyData in_data)
    {
        CeremonyData data = in_data;
        TurnOffAllBuyableIcons();

        // Get the powerup object from the scroll list elements (we duplicate this)
        GameObject powerObject = m_scrollListController.GetElement(data.ItemType.ToString()).GetValueOrDefault(null);

        // Generate a game power up object on top of the screen space UI canvas
        Maybe<PooledGameObject> poolObj = m_ceremonyObjectsPool.GetPooledObject(k_ceremonyObjectName, Vector3.zero, Vector3.zero, Vector3.zero);
        RectTransform prizeRect = poolObj.GetValue().GetComponent<RectTransform>();
        UISpriteSetter prizeSprite = prizeRect.GetComponent<UISpriteSetter>();

        prizeSprite.SetSprite(InventoryItemTypeUtils.k_inventorySpriteKeys[(int)data.ItemType]);

        // fetch the image to reset alpha reset (to undo the tweens we may have done it ourselves)
        Image prizeImage = prizeSprite.GetComponent<Image>();
        prizeImage.SetAlpha(1f);

        // Setting Count
        UIStackableListElementController stackableItem = powerObject.GetComponent<UIStackableListElementController>();
        stackableItem.SetSemiTransparent(false);

        int playerCount = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(data.ItemType);
        int stagedCount = StagingInventory.GetInstance() == null ? 0 : StagingInventory.GetInstance().GetStorage().GetAmount(data.ItemType);

        stackableItem.SetCount(playerCount + stagedCount);

        // put the prize in the right position
        Canvas canvas = transform.GetComponentInParent<Canvas>();
        Vector3 newPosition = canvas.ScreenPointToCanvas(data.ScreenPoint);

        prizeRect.SetParent(canvas.transform);
        prizeRect.localPosition = newPosition;
        prizeRect.localRotation = Quaternion.identity;

        // set the alignment of the bar
        BarAlignment prevAlignment = this.CurrentAlignment;
        AlignPowerUpSelectionBar(BarAlignment.CENTER);

        float timer = 0f;

        System.Action moveAction = () =>
        {
            float scaleInDuration = data.Duration * k_translateDurationSplit;
            float fadeDelay = scaleInDuration * k_fadeDelaySplit;

            Vector3 targetPosition = Vector3.zero;
            targetPosition = canvas.WorldToCanvas(powerObject.transform.position, canvas.worldCamera);

            // Shoot upwards towards the power up
            prizeRect.DOLocalMove(targetPosition, data.Duration).SetEase(Ease.InOutCubic)
                .OnUpdate(() => {
                    // The timer uses the GAME time channel, but the tween itself runs on DOTween's
                    // default update. The two clocks can drift if game time is scaled.
                    timer += Time.getDeltaTime(Time.Channel.GAME);
                    if (timer > fadeDelay)
                    {
                        // The fade starts at 70% of the 80% split. With a 1 second duration,
                        // fadeDelay is 0.56 s and alpha reaches 0 at 0.8 s, before the 1 s move
                        // ends.
                        float alpha = EasingUtils.SmoothSmoothSmoothStep(1f, 0f, (timer - fadeDelay) / (scaleInDuration - fadeDelay));
                        prizeImage.SetAlpha(alpha);
                    }
                })
                .OnComplete(() =>
                {
                    // The decrement happens before the comparison. The Max keeps the count from
                    // going negative when completions outnumber the increments.
                    m_ceremonyCount = Mathf.Max(0, --m_ceremonyCount);
                    // While other ceremonies are running or queued, the bar stays up and only the
                    // callback runs. The last one slides the bar back to hidden and restores the
                    // earlier alignment.
                    if (m_ceremonyCount > 0 || m_ceremonyQueue.Count > 1)
                    {
                        if (data.CompleteAction != null)
                        {
                            // For queued ceremonies this callback is the wrapper built in
                            // QueueAndPlayAwardCeremony. It dequeues and starts the next entry,
                            // which chains the queue.
                            data.CompleteAction();
                        }
                    }
                    else
                    {
                        // slide back to hidden, when we are done
                        SetPanelDisplay(DisplayState.HIDDEN, () =>
                        {
                            if (data.CompleteAction != null)
                            {
                                data.CompleteAction();
                            }

                            AlignPowerUpSelectionBar(prevAlignment);
                        }, true);
                    }

                    // trigger the inventory update for that powerup
                    AppSingleton<PlayerInventory>.GetInstance().AddItem(data.ItemType, data.ItemAmount, false);

                    stackableItem.SetCount(AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(data.ItemType)
                        + (StagingInventory.GetInstance() == null ? 0 : StagingInventory.GetInstance().GetStorage().GetAmount(data.ItemType)));

                    poolObj.GetValue().ReturnToPool();
                });
        };

        float scaleInDurationSplit = data.Duration * k_scaleInDurationSplit;
        prizeRect.DOScale(k_ceremonyObjStartScale, scaleInDurationSplit).SetEase(Ease.OutBounce, k_ceremonyScaleOvershoot).OnComplete(() =>
        {
            // Reveal the board if we need to
            if (!IsShowing)
            {
                if (MysteryBoxSystem.GetInstance() != null)
                {
                    MysteryBoxSystem.GetInstance().HideContinueButton();
                }
                // If the bar is hidden it is first slid fully up, then the flight starts. Buttons
                // are disabled during this slide so nothing can be tapped mid-ceremony.
                SetPanelDisplay(DisplayState.FULL, moveAction, false);
            }
            else
            {
                moveAction();
            }
        });

        // Indicate that we have to wait until we finish this
        m_ceremonyCount++;
    }

    private void PlayNextCeremonyInQueue()
    {
        CeremonyData data = m_ceremonyQueue.Peek();
        PlayPowerupAwardCeremony(data);
    }

    /// <summary>
    /// Refreshes every power-up element in the list based on the
    /// player's current inventory
    /// </summary>
    public void RefreshList()
    {
        int totalPowerupCount = 0;
        
        for (int i = 0, count = InventoryItemTypeUtils.GetNumberOfTypes(); i < count; ++i)
        {
            InventoryItemType newType = (InventoryItemType)i;
            if (InventoryItemTypeUtils.IsPowerUpType(newType))
            {
                RefreshElement(newType);
                totalPowerupCount++;
            }
        }
    }


    /// <summary>   Sets the panel display. </summary>
    ///
    /// <param name="in_displayType">       Type of the in display. </param>
    /// <param name="in_complete">          (Optional) Called when the transition has finished. </param>
    /// <param name="in_buttonsEnabled">    (Optional) True if to enable the buttons on the panel. </param>
    ///
    public void SetPanelDisplay(DisplayState in_displayType, Action in_complete = null, bool in_buttonsEnabled = true)
    {
        // A request for the state already reached is ignored, and so is its in_complete callback.
        // A request made mid-transition always restarts, because the current state is
        // IN_TRANSITION.
        if (m_currDisplayType == in_displayType)
        {
            return;
        }

        // Finishes any running slide, so its completion still runs, and a new target always wins.
        // The state is set to IN_TRANSITION just below, so the early return cannot fire until the
        // new tween completes.
        m_rectTransform.DOKill(true);

        // transition into a new state
        m_currDisplayType = DisplayState.IN_TRANSITION;
        Vector2 initialPosition = Vector2.zero;
        switch(in_displayType)
        {
            case DisplayState.FULL:
                initialPosition = m_onScreen;
                break;
            case DisplayState.PARTIAL:
                initialPosition = m_partialScreen;
                break;
            case DisplayState.HIDDEN:
                initialPosition = m_hiddenScreen;
                break;
            case DisplayState.IN_TRANSITION:
            case DisplayState.NONE:
            default:
                LogUtils.ErrorLog(string.Format("{0}::SetPanelDisplay - No display option for state: {1}", GetType(), in_displayType));
                return;
        }

        // Need to update it now whether we are hidden or not, the purchase panel can change the count underneath it
        if (UIPowerupPurchasePanelController.GetInstance().GetShowState() == UIPowerupPurchasePanelController.ShowState.ACTIVE)
        {
            UIPowerupPurchasePanelController.GetInstance().OnClosePressed();
        }

        // Disabling buttons also skips the refresh, so counts can stay stale during ceremony
        // slides.
        SetContentButtonsEnabled(in_buttonsEnabled);

        // Make sure to refresh the list count or it will lag behind the logic
        if (in_buttonsEnabled)
        {
            RefreshList();
        }
            
        DisplayState cachedTargetState = in_displayType;
        m_rectTransform.DOAnchorPos(initialPosition, k_tweenTime)
            .SetEase(Ease.OutCubic)
            .SetUpdate(isIndependentUpdate: true)
            .OnComplete(() =>
            {
                // The target state is written only here, on completion. Until then IsShowing reads
                // true because IN_TRANSITION is not HIDDEN, even when the panel is sliding toward
                // hidden.
                m_currDisplayType = cachedTargetState;
                if (in_complete != null)
                {
                    in_complete();
                }
            });
    }

    /// <summary>
    /// Sets the warping active.
    /// </summary>
    /// <param name="in_warping">Whether to warp.</param>
    public void SetWarpingActive(bool in_warping)
    {
        m_warping = in_warping;

        RefreshList();
    }

    public void SetBirdInMotion(bool in_inMotion)
    {
        m_birdInMotion = in_inMotion;
        RefreshList();
    }

    /// <summary>
    /// Mark that the spawn group cutscene has started
    /// </summary>
    public void OnBirdSpawnCutsceneStarted()
    {
        SetBirdInMotion(true);
    }

    /// <summary>
    /// Mark that the spawn group cutscene has finished
    /// </summary>
    public void OnBirdSpawnCutsceneFinished()
    {
        SetBirdInMotion(false);
        SetWarpingActive(false);
    }

    /// <summary>
    /// Gets the powerups in unlock order. We sort on display to 
    /// make sure new array sizes still work with this metric.
    /// </summary>
    /// <returns>The in unlock order.</returns>
    public List<InventoryItemType> GetPowerupsInUnlockOrder()
    {
        List<InventoryItemType> powerUpsInOrder = new List<InventoryItemType>();

        // Only type values 0 to 24 are scanned, regardless of GetNumberOfTypes. Power-ups beyond
        // that range never get a list element.
        for (int type = 0; type < 25; type++)
        {
            InventoryItemType currentType = (InventoryItemType)type;
            if (!InventoryItemTypeUtils.IsPowerUpType(currentType))
            {
                continue;
            }

            // Get the Island Index
            string islandAssetName = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();
            // The indexer fails if the current island has no entry in this power-up's unlock info.
            int islandIndex = UnlockEconomyMetadata.GetUnlockInfo(currentType)[islandAssetName];

            // Sort into the correct order based on its current island index
            bool inserted = false;
            for (int orderedList = 0; orderedList < powerUpsInOrder.Count; ++orderedList)
            {
                InventoryItemType powerUpInTheList = powerUpsInOrder[orderedList];

                // Get Island Index
                int selectedPowerUpsIslandIndex = UnlockEconomyMetadata.GetUnlockInfo(powerUpInTheList)[islandAssetName];

                // Found the list with a greater amount so lets use it
                if (selectedPowerUpsIslandIndex >= islandIndex)
                {
                    powerUpsInOrder.Insert(orderedList, currentType);
                    inserted = true;
                    break;
                }
            }
            
            // If we didn't add it get added to the end of the list
            if (!inserted)
            {
                powerUpsInOrder.Add(currentType);
            }
        }

        return powerUpsInOrder;
    }

    /// <summary>
    /// Queues the award ceremony such that only a single ceremony 
    /// plays at once, and they all happen one after another (instead
    /// of all at once). 
    /// </summary>
    /// <param name="in_itemType">In item type.</param>
    /// <param name="in_screenPoint">In screen point.</param>
    /// <param name="in_completeAction">In complete action.</param>
    /// <param name="in_duration">In duration.</param>
    /// <param name="in_itemAmount">In item amount.</param>
    public void QueueAndPlayAwardCeremony(InventoryItemType in_itemType, Vector3 in_screenPoint, Action in_completeAction = null,
        float in_duration = k_ceremonyDuration, int in_itemAmount = 1)
    {
        Action completeAction = () =>
        {
            if (in_completeAction != null)
            {
                in_completeAction();
            }

            // The current entry stays at the head while it plays and is removed here, so anything
            // left in the queue is a later request.
            m_ceremonyQueue.Dequeue();
            if (m_ceremonyQueue.Count > 0)
            {
                PlayNextCeremonyInQueue();
            }
        };

        m_ceremonyQueue.Enqueue(new CeremonyData(in_itemType, in_screenPoint, in_duration, in_itemAmount, completeAction));

        // If its the only one, play it now, otherwise once the complete is fired it'll play
        if (m_ceremonyQueue.Count <= 1)
        {
            PlayNextCeremonyInQueue();
        }
    }
    
    /// <summary>
    /// Shows the power-up ceremony graphics. This generates a game view
    /// object and tweens it across to our HUD.
    /// </summary>
    /// <param name="in_itemType">Category of power up (this is its name).</param>
    /// <param name="in_screenPoint">Screen location of the power-up (where it started).</param>
    public void ShowPowerupAwardCeremony(InventoryItemType in_itemType, Vector3 in_screenPoint,
        Action in_completeAction = null, float in_duration = k_ceremonyDuration, int in_itemAmount = 1)
    {
        // This bypasses the queue, so several calls can fly at once. Only m_ceremonyCount
        // coordinates when the bar hides.
        PlayPowerupAwardCeremony(new CeremonyData(in_itemType, in_screenPoint, in_duration, in_itemAmount, in_completeAction));
    }

    /// <summary>
    /// Gets the current alignment of the power bar
    /// </summary>
    public BarAlignment CurrentAlignment { get { return m_barAlignment; } }

    /// <summary>
    /// Aligns the power bar on the screen
    /// </summary>
    public void AlignPowerUpSelectionBar(BarAlignment in_alignment)
    {
        // already aligned
        if (in_alignment == m_barAlignment)
        {
            return;
        }

        m_barAlignment = in_alignment;
        float anchorMax;
        float anchorMin;
        switch (m_barAlignment)
        {
            // Unknown values fall back to LEFT. NONE is only the initial value and never matches a
            // real request, so the first call always applies.
            default:
            case BarAlignment.LEFT:
                anchorMin = 0f;
                anchorMax = 0.18f;
                break;
            case BarAlignment.RIGHT:
                anchorMin = 0.18f;
                anchorMax = 1f;
                break;
            case BarAlignment.CENTER:
                // A 0.09 inset on each side keeps the centred bar the same width as the side
                // alignments, which cover 0.82 of the width.
                float nudge = 0.09f;
                anchorMin = nudge;
                anchorMax = 1f - nudge;
                break;
        }

        RectTransform rectTransform = transform as RectTransform;
        rectTransform.anchorMax = new Vector2(anchorMax, rectTransform.anchorMax.y);
        rectTransform.anchorMin = new Vector2(anchorMin, rectTransform.anchorMin.y);

        // we have to ensure this position gets moved fast, because otherwise the Set Canvas can
        // miss it (if the right alignment needs the move).
        rectTransform.DOLocalMoveX(0f, 0.001f);
        // Zero sizeDelta makes the rect fill exactly the anchor span set above.
        rectTransform.sizeDelta = Vector3.zero;
    }

    /// <summary>
    /// Called to initialize this powerup panel
    /// </summary>
    public void Init(Mode in_mode)
    {
        // Repeating the same mode does nothing, so level events are never subscribed twice.
        if (in_mode == m_mode)
        {
            return;
        }

        // remove old subscriptions
        if (m_mode == Mode.LEVEL)
        {
            RemoveLevelEventSubscriptions();
        }

        // Init in level mode
        if (in_mode == Mode.LEVEL)
        {
            InitLevelEvents();
        }

        m_mode = in_mode;
    }

    /// <summary>
    /// Called when the staged inventory is updated
    /// </summary>
    /// <param name="in_type">Type of the power-up</param>
    /// <param name="in_oldAmount">Amt before increase</param>
    /// <param name="in_newAmount">Amt after increase</param>
    public void OnPowerupCollected(InventoryItemType in_type, int in_oldAmount, int in_newAmount)
    {
        // disregard non-power ups
        if (!InventoryItemTypeUtils.IsPowerUpType(in_type))
        {
            return;
        }

        // not contained in the list - add it
        if (!m_collectedPowerUps.Contains(in_type))
        {
            m_collectedPowerUps.Add(in_type);
        }
    }
}
