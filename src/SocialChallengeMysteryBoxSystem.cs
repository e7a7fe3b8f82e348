/*
 * Drives the mystery box minigame of a social challenge. Activate resets the grid, fills it with
 * prizes for the current level, subscribes to pointer input and moves through INIT, PREP, INTRO
 * and PLAYER_SELECT. INTRO grants three keys and animates them and the prize board in. In
 * PLAYER_SELECT, each tap on a closed box spends one key, and opening is blocked while a
 * gold-chest ceremony plays. Once no keys remain and every opened box has awarded its prize,
 * BANISH runs the collected callback and plays the grid exit, then shows the outcome panel or the
 * challenge UI.
 */
using UnityEngine;

public class SocialChallengeMysteryBoxSystem : SceneSingleton<SocialChallengeMysteryBoxSystem>
{
    private const string k_grid = "MysteryBox_Position_Markers";
    private const string k_progressMadeExplosion = "CFXM4 Sparks Pow";
    private const float k_panelMoveDuration = 0.4f;

    /// <summary>
    /// Keys spent to open one box in TryOpenBox.
    /// </summary>
    private const int k_boxOpenKeyCost = 1;

    private MysteryBoxGridController m_gridController;
    private MysteryBoxUIController m_mysteryBoxUIController;
    private LevelsListSystem.LevelInfo m_levelInfo;
    private State m_state = State.NONE;
    private GameObject m_explosionGO;

    /// <summary>
    /// Gold-chest ceremonies currently running; boxes cannot open while this is above zero. It is
    /// floored at zero on end, so an unmatched end can't make it negative.
    /// </summary>
    private int m_currencyCeremoniesInPlay = 0;
    /// <summary>
    /// Boxes opened whose prize hasn't been awarded yet; BANISH waits for this to reach zero.
    /// </summary>
    private int m_activeBoxes = 0;

    public delegate void OnRewardsCollectedDelegate();
    /// <summary>
    /// Starts as a no-op so OnBanish always has something to call.
    /// </summary>
    private OnRewardsCollectedDelegate m_onRewardsCollected = () => { };

    /// <summary>
    /// Makes Activate ignore repeat calls until OnBanish clears it.
    /// </summary>
    private bool m_isActive = false;
    
    private enum State
    {
        NONE,
        INIT,
        PREP,
        INTRO,
        PLAYER_SELECT,
        BANISH
    }

    public override void OnAwake()
    {
        m_mysteryBoxUIController = GetComponentInChildren<MysteryBoxUIController>();
        // The grid and explosion objects are found by name, so they must exist in the scene when
        // this awakes. The explosion's position is where the key flights start in OnIntro.
        m_gridController = GameObject.Find(k_grid).GetComponent<MysteryBoxGridController>();
        m_mysteryBoxUIController.Init(m_gridController.GetBoxesCount());
        m_explosionGO = GameObject.Find(k_progressMadeExplosion);
    }

    private void Start()
    {
        AppSingleton<TransitionSystem>.GetInstance().IncrementLock("SocialChallengeMysteryBoxSystem-Start");
        // Sends grid prize awards on to the UI controller through OnInventoryItemAwarded.
        m_gridController.AddPrizeDelegate(OnInventoryItemAwarded);

        CurrencyCeremonyUIController ceremonyController = SceneSingleton<CurrencyCeremonyUIController>.GetInstance();
        if (ceremonyController != null)
        {
            ceremonyController.OnGoldChestWillTrigger += OnGoldChestStarted;
            ceremonyController.OnGoldChestEnded += OnGoldChestEnded;
        }
        AppSingleton<TransitionSystem>.GetInstance().DecrementLock("SocialChallengeMysteryBoxSystem-Start");
    }

    private void OnGoldChestStarted()
    {
        ++m_currencyCeremoniesInPlay;
    }

    private void OnGoldChestEnded()
    {
        m_currencyCeremoniesInPlay = Mathf.Max(0, m_currencyCeremoniesInPlay - 1);
    }

    private void InitPrizes()
    {
        m_gridController.InitPrizes(m_levelInfo);
    }

    /*
    * Main interface for controlling mystery box
    */
    public void Activate(OnRewardsCollectedDelegate in_onCollectedDelegate = null)
    {
        if (m_isActive)
        {
            return;
        }

        m_isActive = true;
        if (in_onCollectedDelegate != null)
        {
            m_onRewardsCollected = in_onCollectedDelegate;
        }
        else
        {
            m_onRewardsCollected = () => { };
        }

        m_levelInfo = AppSingleton<SocialChallengeSystem>.GetInstance().GetCurrentLevelInfo();
        // INIT resets the boxes and sets prizes immediately, before input is subscribed. PREP then
        // hides the challenge UI and enters INTRO from the hide callback.
        ChangeState(State.INIT);
        SceneSingleton<InputSystem>.GetInstance().Subscribe(InputSubscribers.k_selecting, OnPointerDown);
        ChangeState(State.PREP);
    }

    private void ChangeState(State in_state)
    {
        // Re-entering the current state is ignored, so its handler never runs twice in a row.
        if (in_state == m_state)
        {
            return;
        }

        m_state = in_state;

        switch (m_state)
        {
            case State.INIT:
                OnInit();
                break;
            case State.PREP:
                OnPrep();
                break;
            case State.INTRO:
                OnIntro();
                break;
            case State.PLAYER_SELECT:
                OnPlayerSelect();
                break;
            case State.BANISH:
                OnBanish();
                break;
        }
    }

    public void OnInventoryItemAwarded(InventoryItemType in_itemType, Vector3 in_boxPosition, System.Action in_onComplete)
    {
        m_mysteryBoxUIController.OnInventoryItemAwarded(in_itemType, in_boxPosition, in_onComplete);
    }

    private void OnPrep()
    {
        SceneSingleton<UISocialChallengeController>.GetInstance().Hide(()=> ChangeState(State.INTRO));
    }

    private void OnInit()
    {
        m_gridController.ResetBoxes();
        InitPrizes();
    }

    private void OnIntro()
    {
        // Grants exactly 3 keys; the analytics value and the three key flights below use the same
        // count.
        AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem(InventoryItemType.KEYS, 3, false, false, false);
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.MYSTERY_BOX_STARTED, "3");

        m_mysteryBoxUIController.ShowInventoryPanels();
        // Each key starts 0.2 s after the previous one, giving delays of 0.0, 0.2 and 0.4.
        float keyDelay = 0.0f;
        for (int i = 0; i < 3; ++i)
        {
            m_mysteryBoxUIController.MoveKeyToButton(m_explosionGO.transform.position, keyDelay);
            keyDelay += 0.2f;
        }

        // The keys button appears after the panel move time (0.4 s). The grid intro starts at 1.5
        // s, and PLAYER_SELECT begins only when the prize board animation ends.
        StartCoroutine(CoroutineUtils.Schedule(k_panelMoveDuration, () => { m_mysteryBoxUIController.ShowKeysButton(); }));

        StartCoroutine(CoroutineUtils.Schedule(1.5f, () => { m_gridController.PlayIntro(() =>
        {
            m_mysteryBoxUIController.PlayPrizeBoardIn(() => 
            {
                ChangeState(State.PLAYER_SELECT);
            });
        }); }));
    }

    private void OnPlayerSelect()
    {
        m_gridController.BeginBouncing();
    }

    private void OnBanish()
    {
        if (m_onRewardsCollected != null)
        {
            m_onRewardsCollected();
        }

        // Always replaced by one of the two branches below.
        System.Action finishAction = () => { };

        if (AppSingleton<SocialChallengeSystem>.GetInstance().IsChallengeComplete())
        {
            // The outcome panel is looked up by name, and only when the challenge is complete.
            GameObject outcomePanel = GameObject.Find("ChallengeOutcomePanel");
            UIChallengeOutcomePanelController panelController = outcomePanel.GetComponent<UIChallengeOutcomePanelController>();
            finishAction = () => { panelController.Show(UIChallengeOutcomePanelController.ChallengeOutcome.WIN); };
        }
        else
        {
            finishAction = () => { SceneSingleton<UISocialChallengeController>.GetInstance().Show(null, true); };
        }

        m_gridController.PlayBanish(finishAction);
        m_mysteryBoxUIController.HideInventoryPanels();
        m_mysteryBoxUIController.HideKeysButton();
        m_mysteryBoxUIController.HideBestItemPanel();
        SceneSingleton<InputSystem>.GetInstance().Unsubscribe(InputSubscribers.k_selecting);
        // Clearing m_isActive and returning to NONE lets a later Activate run the whole sequence
        // again.
        m_isActive = false;
        ChangeState(State.NONE);
    }

    private void OnPointerDown(Vector2 in_inputPos)
    {
        // Taps outside PLAYER_SELECT are ignored.
        if (m_state == State.PLAYER_SELECT)
        {
            TryOpenBox(in_inputPos);
        }        
    }

    private bool TryOpenBox(Vector2 in_inputPos)
    {
        // The tap ray is cast up to 100 units against the SELECTABLE layer only.
        Ray ray = Camera.main.ScreenPointToRay(in_inputPos);
        RaycastHit hitInfo;

        // do not allow open box while any currency ceremony in play
        if (m_currencyCeremoniesInPlay <= 0 && Physics.Raycast(ray, out hitInfo, 100.0f, LayerUtils.LayerToMask(LayerConstant.SELECTABLE)))
        {
            GameObject hitBox = hitInfo.collider.gameObject;
            string tag = hitBox.tag;
            if (tag == "MysteryBox")
            {
                MysteryBoxController boxController = hitBox.GetComponent<MysteryBoxController>();
                // IsOpen is checked before the key is taken, so tapping an open box costs nothing.
                // When TryRemoveItem returns false, nothing opens, yet a MysteryBox hit still
                // returns true.
                if (!boxController.IsOpen() && InventoryStorageUtils.TryRemoveItem(AppSingleton<PlayerInventory>.GetInstance().GetStorage(), InventoryItemType.KEYS, k_boxOpenKeyCost))
                {
                    // Counted before the animation chain starts, so BANISH can't begin while this
                    // box's prize is pending.
                    ++m_activeBoxes;
                    if (boxController.GetPrize().m_itemType == InventoryItemType.GRIND_CURRENCY)
                    {
                        CurrencyCeremonyUIController ceremonyController = SceneSingleton<CurrencyCeremonyUIController>.GetInstance();
                        // A grind currency prize announces its amount to the ceremony controller
                        // before the box opens.
                        ceremonyController.InformIncomingGrind(boxController.GetPrize().m_amount);
                    }
                    boxController.Open();
                    // The chain runs the key animation, then the explosion, then the award, whose
                    // OnPrizeAwarded callback lowers the count.
                    m_mysteryBoxUIController.PlayOpenWithKey(boxController.transform.position, () =>
                    {
                        boxController.PlayExplode(() => { boxController.PlayAwardPrize(OnPrizeAwarded); });
                    });
                    boxController.PauseBounce();
                }
                return true;
            }
        }

        // Reached on a miss, on a hit that isn't a box, or while a ceremony plays; a MysteryBox
        // hit returns earlier, even without a key.
        AppSingleton<AudioSystem>.GetInstance().Play("MB_NoMoreKeys");
        return false;
    }

    private void OnPrizeAwarded(InventoryItemType in_typeAwarded, int in_amountAwarded)
    {
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.MYSTERY_BOX_OPEN, InventoryItemTypeUtils.Convert(in_typeAwarded), in_amountAwarded.ToString());
        --m_activeBoxes;
        // Example: with 0 keys left and two boxes opened back to back, the first award leaves 1
        // active box and waits. The second award brings the count to 0 and starts BANISH.
        if (AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.KEYS) <= 0 && m_activeBoxes <= 0)
        {
            ChangeState(State.BANISH);
        }
    }

    public override void OnRelease()
    {
        // The input system may already be gone when this is released, so it is checked before
        // unsubscribing.
        if (SceneSingleton<InputSystem>.GetInstance() != null)
        {
            SceneSingleton<InputSystem>.GetInstance().Unsubscribe(InputSubscribers.k_selecting);
        }

        CurrencyCeremonyUIController ceremonyController = SceneSingleton<CurrencyCeremonyUIController>.GetInstance();
        if (ceremonyController != null)
        {
            ceremonyController.OnGoldChestWillTrigger -= OnGoldChestStarted;
            ceremonyController.OnGoldChestEnded -= OnGoldChestEnded;
        }
    }    

}
