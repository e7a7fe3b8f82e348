/*
 * Runs a mystery-box minigame in which the player spends keys to open boxes in a grid, receives
 * prizes, and sees the grid reset once every box is open. A private State value drives
 * OnStateChange, which each ChangeState call runs at once, and many transitions arrive later
 * through animation callbacks from the grid and UI controllers. Start clears the player's keys,
 * prepares the grid, runs INIT and hides the object. Activate later shows it, subscribes to input
 * and gold-chest events, and enters ACTIVATE, which reaches PLAYER_SELECT when the prize board
 * animation ends. Counters for in-flight boxes, opened boxes, restocks and running ceremonies
 * decide when taps are accepted, when the grid resets and when the continue button appears.
 */
using System;
using UnityEngine;

public class MysteryBoxSystem : SceneSingleton<MysteryBoxSystem> {
    private const string k_markerNode = "BoxPositionMarker";
    /// <summary>
    /// Number of keys TryOpenBox removes for each box it opens.
    /// </summary>
    private const int k_boxOpenKeyCost = 1;

    public delegate void ResetDelegate();
    /// <summary>
    /// Starts with an empty delegate so invoking it cannot hit a null event. It fires after the
    /// grid finishes its reset animation in the RESET state.
    /// </summary>
    public event ResetDelegate OnReset = delegate { };

    private enum State {
        NONE,
        INIT,
        ACTIVATE,
        PLAYER_SELECT,
        RESET,
        OUT_OF_KEYS,
        BUYING_KEYS
    };

    /// <summary>
    /// Holds NONE, the enum's first value, until Start moves it to INIT.
    /// </summary>
    private State m_currentState;

    private MysteryBoxGridController m_gridController;
    private MysteryBoxUIController m_mysteryBoxUIController;

    /// <summary>
    /// Counts boxes whose explode animation has finished. OnPrizeAwarded compares it with the
    /// grid's box count to decide on a reset, and RESET sets it back to zero.
    /// </summary>
    private int m_numOpenBoxes;

    private Vector3 m_prizePosition;

    private LevelsListSystem.LevelInfo m_levelInfo = null;

    /// <summary>
    /// Counts boxes opened but not yet reported by OnPrizeAwarded. The reset check waits until this
    /// falls to zero, so several boxes can animate at once.
    /// </summary>
    private int m_activeBoxes = 0;
    /// <summary>
    /// Counts successful key purchases and raises the restock price for each one.
    /// </summary>
    private int m_numberRestocks = 0;
    private InventoryItemType m_lastOpenedBoxType;

    /// <summary>
    /// Counts running gold-chest ceremonies. While it is positive, box taps are ignored and the
    /// continue button stays hidden.
    /// </summary>
    private int m_currencyCeremoniesInPlay = 0;

    /// <summary>
    /// OnReset handlers run in the order added: refill prizes, restart bouncing, and then return to
    /// PLAYER_SELECT only if keys remain. With zero keys the state stays RESET, so taps open
    /// nothing.
    /// </summary>
    public override void OnAwake() {
        m_mysteryBoxUIController = GetComponentInChildren<MysteryBoxUIController>();
        m_gridController = GetComponentInChildren<MysteryBoxGridController>();
        
        OnReset += InitPrizes;
        OnReset += m_gridController.BeginBouncing;
        OnReset += () => {
            if (AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS) > 0) {
                ChangeState(State.PLAYER_SELECT);
            }
        };
    }

    /// <summary>
    /// Removes every key the player currently holds, so the session starts with a key count of
    /// zero.
    /// </summary>
    private void Start() {
        int keys = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS);
        AppSingleton<PlayerInventory>.GetInstance().GetStorage().RemoveItem(InventoryItemType.KEYS, keys);
        m_gridController.AddPrizeDelegate(OnInventoryItemAwarded);
        m_mysteryBoxUIController.Init(m_gridController.GetBoxesCount());
        // Must be set before ChangeState(INIT), because OnInit passes this level info to the
        // grid's InitPrizes.
        m_levelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());

        m_numberRestocks = 0;
        ChangeState(State.INIT);
        m_mysteryBoxUIController.InitParticleEffects();
        // Hides the object and fires MysteryBoxFinished even at startup; nothing shows until
        // Activate is called.
        Deactivate();
    }

    public void Activate() {
        gameObject.SetActive(true);
        AppSingleton<AnalyticsEventSystem>.GetInstance().PushToUIStack(AnalyticsEventSystem.UIScreen.MYSTERY_BOX);
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.MYSTERY_BOX_STARTED, new string[]{ AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS).ToString() });
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MysteryBoxStarted");
        // A GameObject with this name must exist in the scene, since its position is read without
        // a null check.
        GameObject markerNode = GameObject.Find(k_markerNode);
        m_gridController.transform.position = markerNode.transform.position;
        // Pointer release is routed to OnPointerUp and the keyboard back action to OnBackButton.
        // Deactivate removes both subscriptions.
        SceneSingleton<InputSystem>.GetInstance().Subscribe(InputSubscribers.k_selecting, null, null, OnPointerUp);
        SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Subscribe(InputSubscribers.k_UIScene, OnBackButton);
        CurrencyCeremonyUIController currencyCeremony = SceneSingleton<CurrencyCeremonyUIController>.GetInstance();
        if (currencyCeremony) {
            currencyCeremony.OnGoldChestWillTrigger += OnGoldChestStarted;
            currencyCeremony.OnGoldChestEnded += OnGoldChestEnded;
        }
        ChangeState(State.ACTIVATE);
    }

    private void Deactivate() {
        if (SceneSingleton<InputSystem>.GetInstance() != null) {
            SceneSingleton<InputSystem>.GetInstance().Unsubscribe(InputSubscribers.k_selecting);
            SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe(InputSubscribers.k_UIScene);
        }
        gameObject.SetActive(false);
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MysteryBoxFinished");
        CurrencyCeremonyUIController currencyCeremony = SceneSingleton<CurrencyCeremonyUIController>.GetInstance();
        if (currencyCeremony) {
            currencyCeremony.OnGoldChestWillTrigger -= OnGoldChestStarted;
            currencyCeremony.OnGoldChestEnded -= OnGoldChestEnded;
        }
    }

    private void InitPrizes() {
        m_gridController.InitPrizes(m_levelInfo);
    }

    private void ChangeState(State in_newState) {
        m_currentState = in_newState;
        OnStateChange();
    }

    /// <summary>
    /// Per-key price grows linearly with each restock and is then multiplied by the keys granted
    /// per restock. With premium 10, increment 5, two restocks and 3 keys, the cost is (10 + 5*2) *
    /// 3 = 60.
    /// </summary>
    private int GetKeyRestockCost() {
        return (GeneralEconomyMetadata.GetMysteryBoxKeyCostPremium() + GeneralEconomyMetadata.GetMysteryBoxKeyCostPremiumIncrement() * m_numberRestocks) * GeneralEconomyMetadata.GetMysteryBoxKeyRestockAmount();
    }

    private void OnInit() {
        m_mysteryBoxUIController.SetKeysCostLabel(GetKeyRestockCost());
        InitPrizes();
    }

    private void OnStateChange() {
        switch (m_currentState) {
        case State.INIT:
            OnInit();
            break;
        case State.ACTIVATE:
            // The event name is the fixed prefix followed by the level's island and index string.
            AppSingleton<GameEventSystem>.GetInstance().TriggerEvent( string.Format( "{0}{1}", "MysteryBox_BoxStartedPrefix_", m_levelInfo.ToIslandNameLevelIndexString() ) );
            Vector3 targetPos = SceneSingleton<WinSequenceController>.GetInstance().transform.position;
            // Keeps only the z depth of the win sequence and centres x and y at zero.
            transform.position = new Vector3(0, 0, targetPos.z);
            m_mysteryBoxUIController.ShowInventoryPanels();
            m_mysteryBoxUIController.ShowKeysButton(null);
            m_gridController.PlayIntro(null);
            // PLAYER_SELECT is reached only from this callback, so taps made during the intro are
            // rejected by TryOpenBox.
            m_mysteryBoxUIController.PlayPrizeBoardIn(() =>
            {
                ChangeState(State.PLAYER_SELECT);
            });
            break;
        case State.PLAYER_SELECT:
            m_gridController.BeginBouncing();
            AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MysteryBox_SceneReady");
            SceneSingleton<CurrencyCeremonyUIController>.GetInstance().ShowStandardView();
            break;
        case State.RESET:
            // The counter is cleared before the grid animates, and OnReset fires once the reset
            // and intro complete.
            m_numOpenBoxes = 0;
            m_gridController.ResetBoxesAndIntro(() =>
            {
                OnReset();
            });
            break;
        case State.OUT_OF_KEYS:
            // Purchase buttons appear only when keys are unlocked, but the boxes are deactivated
            // in either case.
            if (AreKeysUnlocked()) {
                m_mysteryBoxUIController.ShowPurchaseButtons();
            }
            m_gridController.DeactivateAllBoxes();
            break;
        default:
            break;
        }
    }

    private void OnBackButton() {
        // The back key acts only in OUT_OF_KEYS, where it stands in for pressing continue.
        if (m_currentState == State.OUT_OF_KEYS) {
            m_mysteryBoxUIController.OnContinueButtonPressed();
        }
    }

    private void OnPointerUp(Vector2 in_inputPos) {
        if (!TryOpenBox(in_inputPos)) {
            // TryOpenBox also returns false for taps that hit no box. The unavailable feedback
            // plays only when the player has no keys and no purchase is in progress.
            if (AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS) == 0 && m_currentState != State.BUYING_KEYS) {
                m_mysteryBoxUIController.PlayBoxUnavailable();
                AppSingleton<AudioSystem>.GetInstance().Play("MB_NoMoreKeys", 0f, 0);
            }
        }
    }

    private bool TryOpenBox(Vector2 in_inputPos) {
        Ray ray = Camera.main.ScreenPointToRay(in_inputPos);
        RaycastHit hit;
        // A box can open only in PLAYER_SELECT, with no ceremony running and no popup shown, when
        // a ray within 100 units hits the SELECTABLE layer. Any other hit or state returns false.
        if (m_currentState == State.PLAYER_SELECT && m_currencyCeremoniesInPlay <= 0 && !SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying() && Physics.Raycast(ray, out hit, 100.0f, LayerUtils.LayerToMask(LayerConstant.SELECTABLE))) {
            GameObject hitBoxNode = hit.collider.gameObject;
            switch (hitBoxNode.tag)
            {
            case "MysteryBox":
                MysteryBoxController boxController = hitBoxNode.GetComponent<MysteryBoxController>();
                // A key is removed only for a closed box. Tapping an open box, or a failed
                // removal, plays the box's unavailable animation instead.
                if (!boxController.IsOpen() && InventoryStorageUtils.TryRemoveItem(AppSingleton<PlayerInventory>.GetInstance().GetStorage(), InventoryItemType.KEYS, k_boxOpenKeyCost)) {
                    // Spending the last key switches to OUT_OF_KEYS right away, which deactivates
                    // all boxes while this box's animation carries on.
                    if (AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS) == 0) {
                        ChangeState(State.OUT_OF_KEYS);                        
                    }
                    m_activeBoxes++;
                    if (boxController.GetPrize().m_itemType == InventoryItemType.GRIND_CURRENCY) {
                        CurrencyCeremonyUIController currencyUIController = SceneSingleton<CurrencyCeremonyUIController>.GetInstance();
                        // Grind currency prizes announce their amount to the ceremony controller
                        // before the box animation starts.
                        currencyUIController.InformIncomingGrind(boxController.GetPrize().m_amount);
                    }
                    boxController.Open();
                    // The callback chain runs key animation, then explode, then counts the box as
                    // opened and starts the award. The award later reports back through
                    // OnPrizeAwarded.
                    m_mysteryBoxUIController.PlayOpenWithKey(boxController.transform.position, () =>
                    {
                        boxController.PlayExplode(() =>
                        {
                            OnBoxOpened();
                            boxController.PlayAwardPrize(OnPrizeAwarded);
                            m_lastOpenedBoxType = boxController.GetItemType();
                        } );
                    });
                    boxController.PauseBounce();
                    return true;
                } else {
                    boxController.PlayUnavailable();
                }
                break;
            }
        }
        return false;
    }

    private void OnGoldChestStarted() {
        ++m_currencyCeremoniesInPlay;
        HideContinueButton();
    }

    private void OnGoldChestEnded() {
        // Clamping at zero keeps an unmatched end event from driving the counter negative.
        m_currencyCeremoniesInPlay = Mathf.Max(0, m_currencyCeremoniesInPlay - 1);
        TryShowContinueButton();
    }

    public void OnInventoryItemAwarded(InventoryItemType in_itemType, Vector3 in_boxPosition, Action in_onComplete) {
        m_mysteryBoxUIController.OnInventoryItemAwarded(in_itemType, in_boxPosition, in_onComplete);
    }

    private void OnBoxOpened() {
        ++m_numOpenBoxes;
    }

    private void OnPrizeAwarded(InventoryItemType in_typeAwarded, int in_amountAwarded) {
        // While this tutorial runs, the grid's prizes are refilled after each award.
        if (AppSingleton<TutorialSystem>.GetInstance().IsTutorialRunning("AimLinePowerupTokenTutorial")) {
            m_gridController.InitPrizes(m_levelInfo);
        }
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("MysteryBoxPrizeAwarded_" + m_lastOpenedBoxType.ToString());
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.MYSTERY_BOX_OPEN, new string[]{ InventoryItemTypeUtils.Convert(in_typeAwarded), in_amountAwarded.ToString() });
        --m_activeBoxes;
        // A reset needs both no boxes still in flight and every box opened. For example, with 9
        // boxes and 9 opened, the last award drops m_activeBoxes from 1 to 0 and enters RESET.
        if (m_activeBoxes > 0) {
            return;
        }
        if (m_numOpenBoxes >= m_gridController.GetBoxesCount()) {
            ChangeState(State.RESET);
        }
    }

    public void OnBuyKeys() {
        int costToRefill = GetKeyRestockCost();
        // The premium currency spend is checked last, so the || short-circuit charges the player
        // only when keys are unlocked and the count is zero.
        if (AreKeysUnlocked() && AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS) == 0 &&
            AppSingleton<PlayerInventory>.GetInstance().TrySpendPremiumCurrency(costToRefill, "MysteryBox - BuyKeys")) {
            ChangeState(State.BUYING_KEYS);
            // The count rises before SetKeysCostLabel runs in the callback, so the label shows the
            // price of the next restock.
            m_numberRestocks++;
            AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.KEYS_RESTOCKED, new string[]{ 
                GeneralEconomyMetadata.GetMysteryBoxKeyRestockAmount().ToString(),
                costToRefill.ToString()
            } );
            AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem(InventoryItemType.KEYS, GeneralEconomyMetadata.GetMysteryBoxKeyRestockAmount(), false, false, false);
            HideContinueButton();
            m_mysteryBoxUIController.HidePurchaseButtons(() =>
            {
                m_mysteryBoxUIController.PlayPrizeBoardIn(null);
                m_mysteryBoxUIController.ShowBuyKeysCeremony(() =>
                {
                    AppSingleton<AudioSystem>.GetInstance().Play("MB_BuyKeys", 0f, 0);
                    m_gridController.ActivateAllBoxes();
                    m_gridController.BeginBouncing();
                    m_mysteryBoxUIController.SetKeysCostLabel(GetKeyRestockCost());
                    // Taps are accepted again only after the purchase ceremony finishes; until
                    // then BUYING_KEYS blocks box opening and the no-keys feedback.
                    ChangeState(State.PLAYER_SELECT);
                });
            });
        } else if (!AppSingleton<AudioSystem>.GetInstance().IsAudioPlaying("MB_NoMoreKeys")) {
            AppSingleton<AudioSystem>.GetInstance().Play("MB_NoMoreKeys", 0f, 0);
        }
    }

    public override void OnRelease() {
        if (SceneSingleton<InputSystem>.GetInstance() != null) {
            SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe(InputSubscribers.k_UIScene);
        }
        CurrencyCeremonyUIController currencyCeremony = SceneSingleton<CurrencyCeremonyUIController>.GetInstance();
        if( currencyCeremony ) {
            currencyCeremony.OnGoldChestWillTrigger -= OnGoldChestStarted;
            currencyCeremony.OnGoldChestEnded -= OnGoldChestEnded;
        }
        // Only InitPrizes is removed from OnReset here.
        OnReset -= InitPrizes;
    }

    public bool AreKeysUnlocked() {
        // The comparison is strict. With an unlock level of 5, the highest unlocked level count
        // must be at least 6.
        return (AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelCountOfAnyIsland() > GeneralEconomyMetadata.GetMysteryBoxKeysUnlockLevel());
    }

    public void ShowContinueButton() {
        m_mysteryBoxUIController.ShowContinueButton();
    }

    public void HideContinueButton() {
        m_mysteryBoxUIController.HideContinueButton();
    }

    /// <summary>
    /// Shows the continue button only when the player has no keys, the powerup selection view is
    /// hidden and no gold-chest ceremony is running. Returns whether the button was shown.
    /// </summary>
    public bool TryShowContinueButton() {
        if (AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS) <= 0 &&
            !SceneSingleton<UIPowerupSelectionController>.GetInstance().IsShowing &&
            m_currencyCeremoniesInPlay <= 0) {
            ShowContinueButton();
            return true;
        }
        return false;
    }
}
