/*
 * Runs one HUD panel for a single inventory item type. It has a counter that counts up toward the
 * stored display amount, a fading progress bar with the time until the next generated item, and a
 * drop-down message that bounces in and out. It also flies pooled copies of the icon between the
 * panel and another point. Awake finds child components by name and sets up the optional item
 * pool. Start reads the inventory, the limit and the generation rate, and subscribes to the end of
 * the gold chest ceremony. Each Update checks storage for a new target, steps the counter, runs
 * the drop-down timers, and then animates the drop-down or the progress bar, starting one only
 * once the other is fully OFF.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(RectTransform))]
public class InventoryItemHUDController : MonoBehaviour
{
    /// <summary>
    /// Child object names looked up under this panel in Awake.
    /// </summary>
    private const string k_mainTextName = "MainBarText";
    private const string k_progressBarName = "ProgressBarBacking";
    private const string k_progTextName = "ProgressBarText";
    private const string k_dropDownName = "DropDown";
    private const string k_dropDownBackingName = "Backing";
    /// <summary>
    /// Resource path of the prefab that fills the item pool in Awake.
    /// </summary>
    private const string k_itemPrefab = "InventoryUI/Item";

    //Init in Unity Editor
    public InventoryItemType m_itemType;

    //Components
    private RectTransform m_iconTransform;
    /// <summary>
    /// Its m_spriteKey is copied onto every pooled icon so the flying copy matches the panel icon.
    /// </summary>
    private UISpriteSetter m_iconSpriteSetter;
    private TMPro.TextMeshProUGUI m_mainText;
    private TMPro.TextMeshProUGUI m_progressText;
    private GameObject m_progressBar;
    /// <summary>
    /// Every Image under the progress bar, faded and enabled together with m_progressText.
    /// </summary>
    private Image[] m_progressImages;
    /// <summary>
    /// Current fade sequence; it is killed before a new one is built, so only one fade runs at a
    /// time.
    /// </summary>
    private Sequence m_progressTween;

    //Inventory
    private PlayerInventory m_inventory;

    //Drop Down State
    private Transform m_dropDownTransform = null;
    private Transform m_dropDownTextTransform = null;
    private TMPro.TextMeshProUGUI m_dropDownText = null;
    private UILocalisedTextSetter m_dropDownTextSetter = null;
    private GleamAnimator m_dropDownGleamAnimator = null;
    /// <summary>
    /// Set only by RequestDropDown and DismissDropDown; Update reads it each frame.
    /// </summary>
    private bool m_dropDownRequested = false;
    /// <summary>
    /// Flipped by the timers in Update; it is the wanted visibility, not the animation state.
    /// </summary>
    private bool m_dropDownShouldShowNow = false;
    /// <summary>
    /// Time left in the current shown or hidden phase; it can go negative for a frame so overflow
    /// carries into the next phase.
    /// </summary>
    private float m_dropDownTimer = 0;
    /// <summary>
    /// Delay before the first show; Awake sets it to m_dropDownOffScreenTime, and after it is used
    /// up it stays at zero.
    /// </summary>
    private float m_dropDownIntroductionDelayTimer = 0;
    private Sequence m_dropDownTween;

    //ObjectPool items
    private PoolsManagerPool m_inventoryItemPool = null;
    /// <summary>
    /// Number of steps a count-up is split into. For example, going from 10 to 50 gives (50 - 10) /
    /// 8 = 5, so the counter rises by 5 every 0.06 s.
    /// </summary>
    private const int k_numberIncrements = 8;
    private const float k_incrementWait = 0.06f;
    private const float k_tweenDuration = 0.25f;
    /// <summary>
    /// Upper bound on the app delta used by the drop-down timers, so one long frame advances them
    /// by at most 0.2 s.
    /// </summary>
    private const float k_maximumDeltaTime = 0.2f;
    private const int k_itemPoolSize = 5;
    /// <summary>
    /// Seconds the drop-down stays shown; at 0 it never starts showing, though hiding still runs.
    /// </summary>
    public float m_dropDownOnScreenTime = 0f;
    public float m_dropDownOffScreenTime = 0f;

    //State
    private State m_currentState = State.NONE;
    private DropDownState m_dropDownState = DropDownState.UNINITIALIZED;
    
    //Counting
    private int m_incrementDelta;
    private float m_incrementTimer = 0;
    /// <summary>
    /// Amount last read from storage; m_currentCount is the displayed value that moves toward it.
    /// </summary>
    private int m_targetAmount;
    private int m_currentCount;
    /// <summary>
    /// int.MaxValue means no limit: no "/limit" suffix and no progress bar at Start.
    /// </summary>
    private int m_limit;

    //Update
    private HashSet<string> m_disableProgressDemands = new HashSet<string>();
    /// <summary>
    /// True only when the item type has a positive generation rate; the bar is never auto-shown
    /// otherwise.
    /// </summary>
    private bool m_showProgressForThisType = false;
    /// <summary>
    /// Whether Update should show the progress bar while the drop-down is hidden.
    /// </summary>
    private bool m_shouldShowProgressNow = false;
    private ProgressState m_progressState = ProgressState.UNINITIALIZED;

    //Pool
    private Canvas m_canvas;
    
    /// <summary>
    /// The canvas lookup comes first because InitPoolTransform reads m_canvas.
    /// </summary>
    private void Awake()
    {
        //Initialise Pool
        m_canvas = GetComponentInParent<Canvas>();
        // The pool is optional; without it both tween methods call their callback at once and
        // return None.
        m_inventoryItemPool = GetComponentInChildren<PoolsManagerPool>();
        if (m_inventoryItemPool != null)
        {
            InitPoolTransform();
            GameObject poolGameObject = AssetBundleLoaderSystem.LoadResource<GameObject>(k_itemPrefab, ".prefab");
            // Creates 5 pooled items from the loaded prefab for the flying icons.
            m_inventoryItemPool.RequestPoolCreation(PoolsManagerPool.PoolPolicy.NONE, k_itemPoolSize, poolGameObject);
        }

        //Initialise components
        m_iconTransform = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, "Icon").GetValue();
        m_iconSpriteSetter = m_iconTransform.GetComponent<UISpriteSetter>();
        Maybe<TMPro.TextMeshProUGUI> mainText = GameObjectUtils.FindComponentFromChildObject<TMPro.TextMeshProUGUI>(gameObject, k_mainTextName);
        m_mainText = mainText.GetValue();
        Maybe<TMPro.TextMeshProUGUI> progressText = GameObjectUtils.FindComponentFromChildObject<TMPro.TextMeshProUGUI>(gameObject, k_progTextName);
        m_progressText = progressText.GetValue();
        Maybe<GameObject> progressBar = GameObjectUtils.FindChildByName(gameObject, k_progressBarName);
        m_progressBar = progressBar.GetValue();
        m_progressImages = m_progressBar.GetComponentsInChildren<Image>();
        // The bar starts inactive with state OFF, so the first ShowProgressBar runs a full
        // fade-in.
        m_progressBar.SetActive(false);
        m_progressState = ProgressState.OFF;

        //Tween
        m_progressTween = null;

        //Drop Down
        Maybe<GameObject> outerDropDown = GameObjectUtils.FindChildByName(gameObject, k_dropDownName);
        // The drop-down is optional; callers can check for it with IsDropDownAvailable.
        if (outerDropDown.HasValue()) 
        {
            Maybe<GameObject> dropDown = GameObjectUtils.FindChildByName(outerDropDown.GetValue(), k_dropDownBackingName);

            m_dropDownTransform = dropDown.GetValue().transform;
            m_dropDownTextTransform = GameObjectUtils.FindChildByName(m_dropDownTransform.gameObject, "Text").GetValueOrDefault(null).transform;
            m_dropDownText = m_dropDownTextTransform.GetComponent<TMPro.TextMeshProUGUI>();
            m_dropDownTextSetter = m_dropDownTextTransform.GetComponent<UILocalisedTextSetter>();
            m_dropDownGleamAnimator = m_dropDownTransform.GetComponent<GleamAnimator>();
            

            // It starts hidden with the gleam paused, matching the OFF state set below.
            m_dropDownTransform.gameObject.SetActive(false);
            m_dropDownGleamAnimator.m_paused = true;
        }
        m_dropDownState = DropDownState.OFF;
        m_dropDownTween = null;
        m_dropDownIntroductionDelayTimer = m_dropDownOffScreenTime;
    }

    /// <summary>
    /// The inventory is fetched here, so the UpdateToCurrentCount from the first OnEnable, which
    /// runs before Start, does nothing because m_inventory is still null.
    /// </summary>
    private void Start()
    {
        m_inventory = AppSingleton<PlayerInventory>.GetInstance();
        float rate = InventoryEconomyMetadata.GetGenerationRatePerMin(m_itemType);

        m_showProgressForThisType = rate > 0; //If its generating, we will show the time progress
        InitLimit();
        UpdateToCurrentCount();

        // Example: with 3 of 10 stored, progress shows at start; with no limit, or at 10/10, it
        // does not.
        if (m_currentCount < m_limit && m_limit < int.MaxValue)
        {
            m_shouldShowProgressNow = true;
        }

        //On inventory change
        {
            CurrencyCeremonyUIController currencyCeremonyUIController = SceneSingleton<CurrencyCeremonyUIController>.GetInstance();
            // The limit and amount may change when the gold chest ceremony ends, so the handler
            // reads both again.
            currencyCeremonyUIController.OnGoldChestEnded += new Action(HandleGoldChestEnded);
        }
    }

    private void OnDestroy()
    {
        // A new Action for the same instance method compares equal to the one subscribed in Start,
        // so this removes it.
        if (SceneSingleton<CurrencyCeremonyUIController>.GetInstance() != null)
        {
            SceneSingleton<CurrencyCeremonyUIController>.GetInstance().OnGoldChestEnded -= new Action(HandleGoldChestEnded);
        }
    }


    private void InitLimit()
    {
        m_limit = m_inventory.GetStorage().GetLimit(m_itemType);
    }

    /// <summary>
    /// Sets the pool rect to the canvas size and position. Update calls it again whenever this
    /// transform has changed.
    /// </summary>
    private void InitPoolTransform()
    {
        RectTransform poolTransform = m_inventoryItemPool.GetComponent<RectTransform>();
        RectTransform canvasTransform = m_canvas.GetComponent<RectTransform>();

        poolTransform.sizeDelta = canvasTransform.sizeDelta;
        poolTransform.position = canvasTransform.position;
    }

    /// <summary>
    /// Example: amount 7 with limit 10 shows "7/10"; with no limit it shows "7".
    /// </summary>
    private void SetCounterText(int in_amount)
    {
        bool hasLimit = m_limit < int.MaxValue;
        string display = in_amount.ToString();

        if (hasLimit)
        {
            display += "/" + m_limit;
        }

        m_mainText.text = display;
    }

    private void HandleGoldChestEnded()
    {
        // The limit is read again first, so the FULL check and the "/limit" text use the new
        // value.
        InitLimit();
        UpdateToCurrentCount();
    }

    #region state machine

    /// <summary>
    /// Snaps the counter to storage with no count-up whenever the panel is re-enabled.
    /// </summary>
    private void OnEnable()
    {
        UpdateToCurrentCount();
    }

    /// <summary>
    /// Entry actions run only on a real change, so asking for INCREMENTING again during a count-up
    /// keeps the current step size; NONE has no entry action.
    /// </summary>
    private void ChangeState(State in_state)
    {
        if (m_currentState == in_state)
            return;

        m_currentState = in_state;

        switch(m_currentState)
        {
            case State.INCREMENTING:
                OnIncrementing();
                break;
            case State.FULL:
                OnFull();
                break;
        }
    }

    private void OnIncrementing()
    {
        // Integer division with a floor of 1. For example, 10 to 13 gives 3 / 8 = 0, so the step
        // becomes 1.
        m_incrementDelta = Mathf.Max(1, (m_targetAmount - m_currentCount) / k_numberIncrements);
        m_incrementTimer = 0;
    }

    /// <summary>
    /// Snaps to the target, which may be above the limit, and clears the progress text, since no
    /// more items are being generated.
    /// </summary>
    private void OnFull()
    {
        m_progressText.text = string.Empty;
        m_shouldShowProgressNow = false;
        m_currentCount = m_targetAmount;
        SetCounterText(m_currentCount);
    }
#endregion

#region tween to Drop Down

    /// <summary>
    /// Spawns a pooled copy of the icon at the panel icon, moves it to the given position in 0.25
    /// s, and returns it to the pool at the end. The callback runs either when the tween completes
    /// or at once when there is no pool or no pooled object.
    /// </summary>
    public Maybe<Tweener> TweenItemPanelToWorld(Vector3 in_targetPosition, Action in_onComplete = null)
    {
        if (m_inventoryItemPool == null)
        {
            if (in_onComplete != null)
            {
                in_onComplete();
            }

            LogUtils.WarningLog("InventoryItemHUDController : TweenItemScreenToPanel - No pool present");
            return Maybe<Tweener>.None();
        }
        Vector3 targetPosition = in_targetPosition;

        // The copy spawns with zero rotation and unit scale.
        Maybe<PooledGameObject> item = m_inventoryItemPool.GetPooledObject("Item", m_iconTransform.position, Vector3.zero, Vector3.one);
        if (item.HasValue())
        {
            PooledGameObject obj = item.GetValue().GetComponent<PooledGameObject>();
            Tweener tweener;
            
            //Init Component
            RectTransform newRecTransform = obj.GetComponent<RectTransform>();
            UISpriteSetter newIconSpriteSetter = newRecTransform.GetComponentInChildren<UISpriteSetter>();
            newIconSpriteSetter.SetSprite(m_iconSpriteSetter.m_spriteKey);

            //Tween and cleanup
            tweener = newRecTransform.DOMove(targetPosition, k_tweenDuration)
            .OnComplete(() => 
            {
                obj.ReturnToPool();
                if (in_onComplete != null)
                {
                    in_onComplete();
                }
            });

            // The caller gets the tweener so it can chain or kill it; killing it skips both the
            // pool return and the callback.
            return MaybeUtils.ToMaybe(tweener);
        }
        else
        {
            if (in_onComplete != null)
            {
                in_onComplete();
            }
        }

        return Maybe<Tweener>.None();
    }

    /// <summary>
    /// The reverse flight: from a world point to the panel icon, with the same pool, sprite and
    /// callback rules as TweenItemPanelToWorld.
    /// </summary>
    public Maybe<Tweener> TweenItemWorldToPanel(Vector3 in_startPosition, Action in_onComplete = null)
    {
        if (m_inventoryItemPool == null)
        {
            if (in_onComplete != null)
            {
                in_onComplete();
            }

            LogUtils.WarningLog("InventoryItemHUDController : TweenItemScreenToPanel - No pool present");
            return Maybe<Tweener>.None();
        }
        // The start point is passed through UIUtils.WorldToCanvas before spawning, and the same
        // value is set as anchoredPosition below.
        Vector3 startPosition = (Vector3)UIUtils.WorldToCanvas(m_canvas, in_startPosition, null);

        Maybe<PooledGameObject> item = m_inventoryItemPool.GetPooledObject("Item", startPosition, Vector3.zero, Vector3.one);
        Tweener tweener = null;
        if (item.HasValue())
        {
            PooledGameObject obj = item.GetValue().GetComponent<PooledGameObject>();
            //Init Component 
            RectTransform newRecTransform = obj.GetComponent<RectTransform>();
            UISpriteSetter newIconSpriteSetter = newRecTransform.GetComponentInChildren<UISpriteSetter>();
            newRecTransform.anchoredPosition = startPosition;
            newIconSpriteSetter.SetSprite(m_iconSpriteSetter.m_spriteKey);

            //Tween and cleanup
            tweener = newRecTransform.DOMove(m_iconTransform.position, k_tweenDuration)
                .OnComplete(() =>
                {
                    obj.ReturnToPool();
                    if (in_onComplete != null)
                    {
                        in_onComplete();
                    }
                });
            return MaybeUtils.ToMaybe(tweener);
        }
        else
        {
            if (in_onComplete != null)
            {
                in_onComplete();
            }
        }

        return Maybe<Tweener>.None();
    }
    #endregion

    /// <summary>
    /// Sets both count and target from storage, with no animation; it does nothing before Start
    /// sets m_inventory.
    /// </summary>
    void UpdateToCurrentCount()
    {
        if (m_inventory != null)
        {
            m_currentCount = m_targetAmount = m_inventory.GetStorage().GetDisplayAmount(m_itemType);
            SetCounterText(m_currentCount);
        }
    }

    /// <summary>
    /// Reacts only when the storage amount differs from the last target. Example with limit 10 and
    /// count 4: storage 10 gives FULL and the bar hides; storage 6 starts a count-up; storage 2
    /// snaps down at once. It returns true when the target changed.
    /// </summary>
    bool TryUpdateTarget()
    {
        if (m_targetAmount != m_inventory.GetStorage().GetDisplayAmount(m_itemType))
        {
            m_targetAmount = m_inventory.GetStorage().GetDisplayAmount(m_itemType);
            if (m_targetAmount >= m_limit)
            {
                ChangeState(State.FULL);
                m_shouldShowProgressNow = false;
            }
            else if (m_targetAmount > m_currentCount)
            {
                ChangeState(State.INCREMENTING);
                m_shouldShowProgressNow = true;
            }
            else if (m_targetAmount < m_currentCount)
            {
                // Decreases are never animated: the state resets and the count jumps to storage.
                ChangeState(State.NONE);
                UpdateToCurrentCount();
                m_shouldShowProgressNow = true;
            }
            return true;
        }
        return false;
    }
 
    private void Update()
    {
        // The drop-down timers use the clamped app delta; the count-up below uses the unclamped
        // GAME channel.
        float deltaTimeApp = Mathf.Min(Time.getDeltaTime(Time.Channel.APP), k_maximumDeltaTime);

        if (m_inventoryItemPool != null && transform.hasChanged) 
        {
            InitPoolTransform();
        }

        TryUpdateTarget();

        switch (m_currentState)
        {
            case State.INCREMENTING:

                m_incrementTimer += Time.getDeltaTime(Time.Channel.GAME);
                if (m_incrementTimer >= k_incrementWait)
                {
                    // The modulo keeps the leftover time, so 0.07 becomes 0.01. At most one step
                    // is taken per frame.
                    m_incrementTimer %= k_incrementWait;

                    m_currentCount += m_incrementDelta;
                    SetCounterText(m_currentCount);

                    // The last step may pass the target. Below the limit the count is clamped back
                    // to the target; at the limit OnFull snaps it.
                    if (m_currentCount >= m_targetAmount)
                    {
                        if (m_targetAmount >= m_limit)
                        {
                            ChangeState(State.FULL);
                        }
                        else
                        {
                            m_currentCount = m_targetAmount;
                            SetCounterText(m_currentCount);
                            ChangeState(State.NONE);
                        }
                    }
                }
                break;

            case State.NONE:
            case State.FULL:
            default:
                break;
        }

        if (m_dropDownRequested)
        {
            // Shown phases advance only when the on-screen time is positive; hiding phases always
            // advance.
            if((m_dropDownShouldShowNow && m_dropDownOnScreenTime > 0) ||
               (!m_dropDownShouldShowNow)) //We always want to be able to hide
            {
                // The intro delay is used up first, and any overflow goes into the phase timer.
                // Example: delay 0.05 and delta 0.2 give -0.15, so the timer drops by 0.15 and the
                // delay becomes 0.
                m_dropDownIntroductionDelayTimer -= deltaTimeApp;
                if (m_dropDownIntroductionDelayTimer < 0)
                {
                    m_dropDownTimer += m_dropDownIntroductionDelayTimer;
                    m_dropDownIntroductionDelayTimer = 0;
                }

                // When a phase runs out, the length of the next phase is added and visibility
                // flips. From hidden it adds the on-screen time and shows; from shown it adds the
                // off-screen time and hides.
                if (m_dropDownIntroductionDelayTimer <= 0 && m_dropDownTimer <= 0)
                {
                    //We set how long we have to be at this time
                    if (m_dropDownShouldShowNow)
                    {
                        m_dropDownTimer += m_dropDownOffScreenTime;
                    }
                    else
                    {
                        m_dropDownTimer += m_dropDownOnScreenTime;
                    }
                    //We change state
                    m_dropDownShouldShowNow = !m_dropDownShouldShowNow;
                }
            }
        }
        else
        {
            // Dismissing resets the phase timer but not the used-up intro delay, so a later
            // request shows on the next frame.
            m_dropDownShouldShowNow = false;
            m_dropDownTimer = 0;
        }

        //Apply changes
        if (m_dropDownShouldShowNow) //We want to show the dropdown
        {
            // The drop-down and progress bar share the space: each waits until the other reaches
            // OFF before it presents.
            if (m_progressState != ProgressState.OFF)
            {
                HideProgressBar();
            }
            else
            {
                ShowDropDown();
            }
        }
        else // We dont want to show the dropdown
        {
            if (m_dropDownState != DropDownState.OFF)
            {
                HideDropDown();
            }
            else if (m_showProgressForThisType && m_shouldShowProgressNow)
            {
                ShowProgressBar();
            }
            else
            {
                HideProgressBar();
            }
        }

        // While the bar is not OFF, the countdown is recomputed every frame. Example: a rate of
        // 0.5 per minute gives 2 minutes per item; if the last item was added 30 s ago, 1.5
        // minutes, or 90 s, are left. With no last-added time the full interval is shown.
        if(m_progressState != ProgressState.OFF)
        {
            float rate = InventoryEconomyMetadata.GetGenerationRatePerMin(m_itemType);
            float timePerItem = 1 / rate; //We let this overrun

            System.DateTime now = AppSingleton<ServerTime>.GetInstance().GetServerDateTime();
            TimeSpan deltaTime = now - m_inventory.GetStorage().GetLastAddedTime(m_itemType).GetValueOrDefault(now);
            float timeLeft = timePerItem - (float)deltaTime.TotalMinutes;

            double timeLeftSeconds = timeLeft * 60;
            m_progressText.text = StringUtils.GetLongFormattedTimeStringWithFidelity(timeLeftSeconds, 2);
        }
    }

    /// <summary>
    /// Does nothing while presenting or on. From DISMISSING it kills the hide fade, whose
    /// completion then never runs, and fades back in from the current alpha.
    /// </summary>
    public void ShowProgressBar()
    {
        if (m_progressState == ProgressState.PRESENTING || m_progressState == ProgressState.ON)
        {
            return;
        }

        //Kill ALL TWEEN
        if (m_progressTween != null)
        {
            m_progressTween.Kill(false);
        }

        //Init
        m_progressBar.SetActive(true);
        m_progressTween = DOTween.Sequence();
        // The sequence is built paused and played only after the state is set to PRESENTING.
        m_progressTween.Pause();
        
        for (int i = 0; i < m_progressImages.Length; ++i)
        {
            m_progressTween.Insert(0f, m_progressImages[i].DOFade(1, 0.3f));
        }
        m_progressTween.Insert(0f, m_progressText.DOFade(1, 0.3f));


        // SetUpdate(true) makes the fade ignore Time.timeScale; ON is reached only when the fade
        // completes.
        m_progressTween.SetUpdate(true).OnComplete(() => { m_progressState = ProgressState.ON; });
        m_progressState = ProgressState.PRESENTING;
        m_progressTween.Play();
    }

    /// <summary>
    /// The mirror of ShowProgressBar: it does nothing while dismissing or off, and interrupts a
    /// fade-in.
    /// </summary>
    public void HideProgressBar()
    {
        if (m_progressState == ProgressState.DISMISSING || m_progressState == ProgressState.OFF)
        {
            return;
        }

        //Kill ALL TWEEN
        if (m_progressTween != null)
        {
            m_progressTween.Kill(false);
        }

        //Init
        m_progressTween = DOTween.Sequence();
        m_progressTween.Pause();

        for (int i = 0; i < m_progressImages.Length; ++i)
        {
            m_progressTween.Insert(0f, m_progressImages[i].DOFade(0, 0.3f));
        }
        m_progressTween.Insert(0f, m_progressText.DOFade(0, 0.3f));


        // The bar is deactivated only at the end of the fade, so it stays visible while fading
        // out.
        m_progressTween.SetUpdate(true).OnComplete(() => {
            m_progressBar.SetActive(false);
            m_progressState = ProgressState.OFF;
        });
        m_progressState = ProgressState.DISMISSING;
        m_progressTween.Play();
    }

    /// <summary>
    /// Only the first key turns the images and text off; this uses the enabled flag, separate from
    /// the fade alpha and the progress state.
    /// </summary>
    public void AddDisableProgressDemand(string in_key)
    {
        m_disableProgressDemands.Add(in_key);
        if(m_disableProgressDemands.Count == 1)
        {
            for (int i = 0; i<m_progressImages.Length; ++i)
            {
                m_progressImages[i].enabled = false;
            }
            m_progressText.enabled = false;
        }
    }

    /// <summary>
    /// Everything is turned back on only when the last key is removed; removing an unknown key
    /// while others remain does nothing.
    /// </summary>
    public void RemoveDisableProgressDemand(string in_key)
    {
        m_disableProgressDemands.Remove(in_key);
        if (m_disableProgressDemands.Count == 0)
        {
            for (int i = 0; i < m_progressImages.Length; ++i)
            {
                m_progressImages[i].enabled = true;
            }
            m_progressText.enabled = true;
        }
    }


    /// <summary>
    /// Only sets the flag; Update runs the timing and the animation.
    /// </summary>
    public void RequestDropDown()
    {
        m_dropDownRequested = true;
    }

    public void DismissDropDown()
    {
        m_dropDownRequested = false;
    }

    /// <summary>
    /// From OFF it starts collapsed at Y scale 0 and active; from DISMISSING it kills the collapse
    /// and grows from the current scale.
    /// </summary>
    private void ShowDropDown()
    {
        if (m_dropDownState == DropDownState.PRESENTING || m_dropDownState == DropDownState.ON)
        {
            return;
        }

        //initialise the transform if the change happened
        if(m_dropDownState == DropDownState.OFF)
        {
            m_dropDownTransform.localScale = new Vector3(1, 0, 1);
            m_dropDownTransform.gameObject.SetActive(true);
        }

        //Kill ALL TWEEN
        if (m_dropDownTween != null)
        {
            m_dropDownTween.Kill(false);
        }

        //Init
        m_dropDownGleamAnimator.m_paused = false;
        m_dropDownTween = DOTween.Sequence();
        m_dropDownTween.Pause();

        //Animation
        m_dropDownTween.Insert(0f, m_dropDownTransform.DOScaleY(1, 0.5f).SetEase(Ease.OutBounce));


        // The state becomes ON only after the bounce finishes; the tween ignores time scale.
        m_dropDownTween.SetUpdate(true).OnComplete(() => { m_dropDownState = DropDownState.ON; });
        m_dropDownState = DropDownState.PRESENTING;
        m_dropDownTween.Play();
    }

    /// <summary>
    /// Collapses the Y scale; deactivation and pausing the gleam wait for the tween's completion
    /// callback.
    /// </summary>
    private void HideDropDown()
    {
        if (m_dropDownState == DropDownState.DISMISSING || m_dropDownState == DropDownState.OFF)
        {
            return;
        }

        //Kill ALL TWEEN
        if (m_dropDownTween != null)
        {
            m_dropDownTween.Kill(false);
        }

        //Init
        m_dropDownTween = DOTween.Sequence();
        m_dropDownTween.Pause();

        //Animation
        m_dropDownTween.Insert(0f, m_dropDownTransform.DOScaleY(0, 0.5f).SetEase(Ease.InBack));

        m_dropDownTween.SetUpdate(true).OnComplete(() => {
            m_dropDownTransform.gameObject.SetActive(false);
            m_dropDownGleamAnimator.m_paused = true;
            m_dropDownState = DropDownState.OFF;
        });
        m_dropDownState = DropDownState.DISMISSING;
        m_dropDownTween.Play();
    }

    /// <summary>
    /// Clears the localised key and writes the text directly, unlike SetDropDownMessageKey, which
    /// stores a key and calls Refresh.
    /// </summary>
    public void SetDropDownMessageString(string in_string)
    {
        m_dropDownTextSetter.m_localisedTextKey = string.Empty;
        m_dropDownText.text = in_string;
    }

    public void SetDropDownMessageKey(string in_key)
    {
        m_dropDownTextSetter.m_localisedTextKey = in_key;
        m_dropDownTextSetter.Refresh();
    }

    /// <summary>
    /// True when Awake found the DropDown child with a Backing child.
    /// </summary>
    public bool IsDropDownAvailable()
    {
        return m_dropDownTransform != null;
    }

    private enum State
    {
        NONE,
        INCREMENTING,
        FULL
    }

    /// <summary>
    /// UNINITIALIZED holds only until Awake sets OFF; DropDownState below follows the same
    /// lifecycle.
    /// </summary>
    private enum ProgressState
    {
        UNINITIALIZED = 0,
        OFF = 1,
        PRESENTING = 2,
        ON = 3,
        DISMISSING = 4,
    }

    private enum DropDownState
    {
        UNINITIALIZED = 0,
        OFF = 1,
        PRESENTING = 2,
        ON = 3,
        DISMISSING = 4,
    }
}
