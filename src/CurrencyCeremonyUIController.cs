/*
 * Runs the on-screen ceremony for earning grind currency. Coin sprites fly from a reward position
 * to a HUD bar that slides in from off-screen, while the progress bar tweens toward the current
 * gold chest's coin threshold. The coins are added to the player's storage partway through the
 * flight. When the stored amount reaches that threshold, a chest card appears; the player taps it,
 * an explosion plays, and the reward either flies to the premium HUD bar or is handed to the
 * powerup selection controller. Start must run before anything else, because it finds every child
 * object, fills the coin and overlay pools and parks the HUD bar. InformIncomingGrind raises
 * m_numCeremoniesRunning and EndCeremony lowers it, hiding the UI only when it reaches zero, so
 * the two calls must pair up.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Derives from SceneSingleton, the same base this code uses to reach InputSystem and other scene
/// controllers through GetInstance.
/// </summary>
public class CurrencyCeremonyUIController : SceneSingleton<CurrencyCeremonyUIController>
{
    /// <summary>
    /// Raised by InformIncomingGrind when the running pending total would trigger a chest ceremony.
    /// It starts with an empty handler so invoking it with no subscribers does not throw.
    /// </summary>
    public event System.Action OnGoldChestWillTrigger = () => { };
    /// <summary>
    /// Raised only when EndCeremony runs with in_wasGoldChestActive set, after the backing panel
    /// has finished fading out.
    /// </summary>
    public event System.Action OnGoldChestEnded = () => { };

    /// <summary>
    /// Child object names looked up by name in Start; if a child is renamed in the hierarchy, its
    /// lookup there fails.
    /// </summary>
    private const string k_panel = "CurrencyCeremonyPanel";
    private const string k_premiumHUDBarName = "PremiumHUDBar";
    /// <summary>
    /// Both icon names are "Icon", but each is searched under a different parent, so they do not
    /// collide.
    /// </summary>
    private const string k_premiumHUDBarIconName = "Icon";

    private const string k_grindHUDBarName = "GrindHUDBar";
    private const string k_grindHUDBarIconName = "Icon";
    private const string k_grindHUDBarFlashName = "Flash";

    private const string k_chestCeremonyCardName = "ChestCeremonyCard";
    private const string k_chestName = "Chest";
    private const string k_rewardCeremonyCard = "RewardCeremonyCard";
    private const string k_currencyImage = "CurrencyImage";

    /// <summary>
    /// Resource paths loaded once in Start to build the coin and coin-pile pools.
    /// </summary>
    private const string k_coinPrefabPath = "InventoryUI/GrindCurrencyUI";
    private const string k_coinMultiplePrefabPath = "InventoryUI/GrindMultipleCurrencyUI";

    private const string k_explosionAnimationName = "ExplosionAnim";

    /// <summary>
    /// The only inventory type this controller counts toward the chest and adds during a coin
    /// award.
    /// </summary>
    private const InventoryItemType k_ceremonyType = InventoryItemType.GRIND_CURRENCY;

    /// <summary>
    /// The reward bounces by half of this on each side of its start position, so 50 units down and
    /// 50 up.
    /// </summary>
    private readonly Vector3 k_rewardMoveBy = new Vector3(0, 100f, 0);

    /// <summary>
    /// Fraction of the straight line from start to grind icon at which the curved path's middle
    /// waypoint sits, before k_coinSwingAmount shifts it left.
    /// </summary>
    private const float k_coinSwingTime = 0.375f;
    private const float k_coinSwingAmount = 100f;
    private const float k_ceremonyOffScreenOffset = -700f;

    /// <summary>
    /// Sized as 3 ceremony slots times 5 coins; slot n owns pool entries n*5 to n*5+4.
    /// </summary>
    private const int k_maxNumCoinSprites = 15;
    private const int k_maxNumCoinSpritesPerReward = 5;
    /// <summary>
    /// Duration of the progress bar tween and of the empty filler tween in PlayAwardGrindNoTweens,
    /// which sets that sequence's length.
    /// </summary>
    public const float k_totalCoinAwardTime = 1.25f;
    private const float k_coinTravelTime = 0.25f;
    private const float k_coinSizeOnArrival = 0.2f;
    private const float k_fadeTime = 0.3f;

    private const float k_shakeStrength = 0.1f;
    private const int k_shakeVibrato = 1;

    /// <summary>
    /// Duration of the HUD bar slide-in, and of its slide-out in EndCeremony.
    /// </summary>
    private const float k_grindBarEntryTime = 0.3f;

    /// <summary>
    /// Yoyo loop count for the premium reward bounce; also feeds m_rewardExitScaleDelay.
    /// </summary>
    private const int k_rewardBounceLoops = 5;

    /// <summary>
    /// Delay between tapping the chest and swapping the chest card for the reward card; also added
    /// to m_rewardExitScaleDelay.
    /// </summary>
    private const float k_explosionMaskDelay = 0.3f;

    /// <summary>
    /// Screen.width is read once, when the component starts. The bar is parked two screen
    /// widths to the right.
    /// </summary>
    private float k_grindHUDOffScreenOffset;
    /// <summary>
    /// Layout applied to the grind HUD bar by ShowStandardView. Anchors and pivot put the bar's
    /// top-right corner near the screen's top-right corner.
    /// </summary>
    private readonly Vector2 k_hudSizeDelta = new Vector2(200f, 130f);
    private readonly Vector2 k_hudAnchorMin = new Vector2(0.98f, 0.925f);
    private readonly Vector2 k_hudAnchorMax = new Vector2(0.98f, 0.925f);

    private const float k_rewardStartScale = 0.8f;
    private const float k_rewardScaletime = 0.3f;
    /// <summary>
    /// Two waypoints: the swung middle point and the grind bar icon.
    /// </summary>
    private const int k_grindAwardPathLength = 2;
    private const float k_progressBarDelay = 0.2f;
    private const float k_showEaseOvershoot = 0.25f;
    /// <summary>
    /// Number of coin-pile overlays, which is also the number of ceremony slots that
    /// in_ceremonyIndex can select (0 to 2).
    /// </summary>
    private const int k_numPileCoinsOverlays = 3;
    /// <summary>
    /// Pause in the exit sequence before EndCeremony runs.
    /// </summary>
    private const float k_endCeremonyDelay = 1f;

    /// <summary>
    /// A launched coin grows to scale 2 and then shrinks to 0.5, each step taking
    /// k_coinScaleUpTime.
    /// </summary>
    private const float k_coinMaxScale = 2f;
    private const float k_coinMinScale = 0.5f;
    private const float k_coinScaleUpFraction = 0.5f;
    private const float k_coinScaleUpTime = 0.125f;

    private const float k_iconMaxScale = 0.5f;
    private const float k_iconScaleTime = 0.2f;
    private const int k_iconVibrato = 1;

    private const float k_flashMaxScale = 3f;
    private const float k_flashScaleTime = 0.2f;
    private const int k_flashVibrato = 1;

    private const int k_numToFlash = 3;
    private const float k_ceremonDuration = 0.1f;

    private UnityEngine.UI.Image m_backingPanel;
    /// <summary>
    /// Saved in Start so EndCeremony can restore the panel after DOFade has taken its alpha to
    /// zero.
    /// </summary>
    private Color m_backingPanelColor;

    private GameObject m_grindHUDBar;
    private UIProgressBar m_grindProgress;

    private GleamAnimator m_grindBarIconGleam;
    private GameObject m_grindBarIcon;
    private GameObject m_grindBarFlash;
    /// <summary>
    /// World position of the premium bar icon, read once in Start; the premium reward flies toward
    /// a point derived from it.
    /// </summary>
    private Vector3 m_premiumBarCoinPos = Vector3.zero;
    /// <summary>
    /// Pool of coin sprites reused by every ceremony; entries are activated per coin and
    /// deactivated when their fade ends.
    /// </summary>
    private GameObject[] m_coins = new GameObject[k_maxNumCoinSprites];
    /// <summary>
    /// Coin-pile overlays that show the remaining count of an award; m_grindRewardTextLabels holds
    /// each overlay's label at the same index.
    /// </summary>
    private GameObject[] m_pileOfCoins = new GameObject[k_numPileCoinsOverlays];
    private TMP_Text[] m_grindRewardTextLabels = new TMP_Text[k_numPileCoinsOverlays];

    /// <summary>
    /// Next overlay slot handed out by ShowGrindAwardIcon, cycling 0, 1, 2, 0.
    /// </summary>
    private int m_pileOfCoinsIconIndex = 0;

    private CanvasGroup m_premiumHUDBarGroup;

    [Header("Chest Tween Attributes")]
    public float m_chestEntryTweenTime = 0.3f;
    public float m_chestBounceTweenTime = 2f;
    public float m_rewardBounceTweenTime = 2f;
    /// <summary>
    /// Computed in SetupCoinBoxTweens as the time at which the premium reward starts shrinking.
    /// </summary>
    private float m_rewardExitScaleDelay;

    private GameObject m_chestCard;
    private GameObject m_chestIcon;
    private GameObject m_rewardItem;
    private UISpriteSetter m_rewardImageSpriteSetter;
    /// <summary>
    /// Saved before a chest ceremony and restored in EndCeremony, because the reward sequence moves
    /// the sprite.
    /// </summary>
    private Vector3 m_spriteSetterOriginalPosition = Vector3.zero;

    private InventoryItemType m_rewardType;
    private int m_rewardAmount;
    private InventoryStorage m_playerStorage;
    private GoldChestCeremonySystem m_goldChestCeremonySystem;
    /// <summary>
    /// Chest data for the next chest to open, filled lazily by GetRequiredCoinsForGoldChestCeremony
    /// while m_economyCached is false.
    /// </summary>
    private GoldChestEconomyMetadata.GoldChestMetadata.Chest m_chest;
    private bool m_economyCached;

    /// <summary>
    /// Tween handles are kept so later calls can play them or kill them before starting
    /// replacements.
    /// </summary>
    private Sequence m_chestEntrySequence;
    private Sequence m_rewardSequence;
    private Sequence m_exitSequence;
    private Tweener m_grindHUDBarMove;
    private Tweener m_grindShakeScale;
    private Tweener m_grindPunchScale;
    private Tweener m_grindFlashPunchScale;
    private SpriteAnimator m_explosionAnimation;

    /// <summary>
    /// Coins announced through InformIncomingGrind but not yet added to storage; each award
    /// subtracts its amount, and EndCeremony resets it to zero.
    /// </summary>
    private int m_pendingCoinsCount;
    /// <summary>
    /// Count of ceremonies announced but not yet ended; the UI is torn down only when it drops back
    /// to zero.
    /// </summary>
    private int m_numCeremoniesRunning;

    private void Start()
    {
        // Off-screen x for the HUD bar, two screen widths out, read once here.
        k_grindHUDOffScreenOffset = Screen.width * 2f;
        GameObject prefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_coinPrefabPath);

        m_backingPanel = GameObjectUtils.FindComponentFromChildObject<UnityEngine.UI.Image>(gameObject, k_panel).GetValue();
        m_backingPanelColor = m_backingPanel.color;

        m_grindHUDBar = GameObjectUtils.FindChildByName(gameObject, k_grindHUDBarName).GetValue();
        m_grindProgress = m_grindHUDBar.GetComponent<UIProgressBar>();

        m_grindBarIcon = GameObjectUtils.FindChildByName(m_grindHUDBar, k_grindHUDBarIconName).GetValue();
        m_grindBarIconGleam = m_grindBarIcon.GetComponent<GleamAnimator>();

        m_grindBarFlash = GameObjectUtils.FindChildByName(m_grindHUDBar, k_grindHUDBarFlashName).GetValue();

        // The premium bar starts invisible and ignores input; it is only faded in for a premium
        // chest reward.
        m_premiumHUDBarGroup = GameObjectUtils.FindChildByName(gameObject, k_premiumHUDBarName).GetValue().GetComponent<CanvasGroup>();
        m_premiumBarCoinPos = GameObjectUtils.FindChildByName(m_premiumHUDBarGroup.gameObject, k_premiumHUDBarIconName).GetValue().transform.position;
        m_premiumHUDBarGroup.alpha = 0f;
        m_premiumHUDBarGroup.interactable = false;
        m_premiumHUDBarGroup.blocksRaycasts = false;

        m_chestCard = GameObjectUtils.FindChildByName(gameObject, k_chestCeremonyCardName).GetValue();
        m_chestIcon = GameObjectUtils.FindChildByName(m_chestCard, k_chestName).GetValue();

        m_rewardItem = GameObjectUtils.FindChildByName(gameObject, k_rewardCeremonyCard).GetValue();
        m_rewardImageSpriteSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(m_rewardItem, k_currencyImage).GetValue();

        // Zero duration snaps the HUD bar to its off-screen position before any ceremony runs.
        BanishGrindUI(0f);

        m_playerStorage = AppSingleton<PlayerInventory>.GetInstance().GetStorage();
        m_goldChestCeremonySystem = AppSingleton<GoldChestCeremonySystem>.GetInstance();

        m_explosionAnimation = GameObjectUtils.FindComponentFromChildObject<SpriteAnimator>(gameObject, k_explosionAnimationName).GetValue() as SpriteAnimator;

        // Coins are parented next to the HUD bar, so they share its canvas and world-space
        // positions line up with the icon.
        for (int i = 0; i < m_coins.Length; i++)
        {
            m_coins[i] = Instantiate(prefab);
            m_coins[i].transform.SetParent(m_grindHUDBar.transform.parent);
            m_coins[i].SetActive(false);
        }

        GameObject coinMultiplePrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_coinMultiplePrefabPath);
        for (int i = 0; i < k_numPileCoinsOverlays; i++)
        {
            m_pileOfCoins[i] = Instantiate(coinMultiplePrefab);
            m_pileOfCoins[i].transform.localScale = Vector3.one;
            m_pileOfCoins[i].transform.SetParent(m_grindHUDBar.transform.parent);
            // Each label is cached at the same index as its overlay, so ShowGrindAwardIcon and the
            // shake callbacks can set text without searching.
            m_grindRewardTextLabels[i] = m_pileOfCoins[i].GetComponentInChildren<TMP_Text>();
            m_pileOfCoins[i].SetActive(false);
        }

        // The backing panel stays hidden until StartCoinChestCeremony shows it.
        m_backingPanel.gameObject.SetActive(false);
    }

    public void ShowStandardView()
    {
        // Reapplies the HUD layout, then parks the bar off-screen. The next award sees a non-zero
        // anchoredPosition and slides it in.
        RectTransform tHudRect = m_grindHUDBar.GetComponent<RectTransform>();
        tHudRect.sizeDelta = k_hudSizeDelta;
        tHudRect.anchorMin = k_hudAnchorMin;
        tHudRect.anchorMax = k_hudAnchorMax;
        tHudRect.pivot = Vector2.one;

        tHudRect.anchoredPosition = new Vector2(k_grindHUDOffScreenOffset, 0);
        BanishGrindUI(0f);
    }

    /// <summary>
    /// Shows the next overlay slot at in_position with the amount as text, popping it from scale
    /// zero with an elastic ease. It returns the slot used; the award methods' in_ceremonyIndex
    /// selects that same overlay and coin block.
    /// </summary>
    public int ShowGrindAwardIcon(int in_amount, Vector3 in_position, float in_scaleInTime)
    {
        int coinOverlayIndex = m_pileOfCoinsIconIndex;
        // Scale and colour are reset because an earlier ceremony may have faded this overlay to
        // transparent.
        m_pileOfCoins[coinOverlayIndex].transform.localScale = Vector3.zero;
        m_pileOfCoins[coinOverlayIndex].transform.position = in_position;
        m_grindRewardTextLabels[coinOverlayIndex].text = in_amount.ToString();
        Image coinImage = m_pileOfCoins[coinOverlayIndex].GetComponent<Image>();
        coinImage.color = Color.white;
        m_pileOfCoins[coinOverlayIndex].SetActive(true);
        m_pileOfCoins[coinOverlayIndex].transform.DOScale(1f, in_scaleInTime).SetEase(Ease.OutElastic);
        int returnCoinOverlayIndex = m_pileOfCoinsIconIndex;
        // Pre-increment then wrap: with index 2, 3 % 3 gives 0.
        m_pileOfCoinsIconIndex = ++m_pileOfCoinsIconIndex % k_numPileCoinsOverlays;
        return returnCoinOverlayIndex;
    }

    /// <summary>
    /// The trigger check uses the cumulative pending amount. Announcing 30 and then 20 checks 50 on
    /// the second call, even though no coins have been stored yet.
    /// </summary>
    public void InformIncomingGrind(int in_amount)
    {
        m_pendingCoinsCount += in_amount;
        m_numCeremoniesRunning++;

        if(AppSingleton<GoldChestCeremonySystem>.GetInstance().WillGrindAmountTriggerCeremony(m_pendingCoinsCount))
        {
            OnGoldChestWillTrigger();
        }
    }

    /// <summary>
    /// Same award flow as BuildGrindCeremony but without flying coin sprites. The sequence holds
    /// only callbacks and an empty 1.25 s tween, so completion lands after the progress bar fill;
    /// it plays by itself once the bar is on screen.
    /// </summary>
    public void PlayAwardGrindNoTweens(int in_amount, Vector3 in_position, System.Action in_onCoinsMoving,
        System.Action in_onAllCoinsAwarded, System.Action in_onComplete = null, int in_ceremonyIndex = 0)
    {
        int coinsForChest = GetRequiredCoinsForGoldChestCeremony();

        int startingCoinCount = m_playerStorage.GetAmount(k_ceremonyType);
        Sequence coinAwardSequence = DOTween.Sequence();

        // Progress is the stored amount over the chest threshold, for example 40 of 100 gives 0.4.
        m_grindProgress.SetProgress((float)startingCoinCount/coinsForChest);

        // Killing with complete set finishes the previous punch at its end state before a new one
        // starts, so the punches do not stack on a half-punched scale.
        if(m_grindPunchScale != null)
        {
            m_grindPunchScale.Kill(true);
        }

        if(m_grindFlashPunchScale != null)
        {
            m_grindFlashPunchScale.Kill(true);
        }

        m_grindPunchScale = m_grindBarIcon.transform.DOPunchScale(Vector3.one * k_iconMaxScale, k_iconScaleTime, k_iconVibrato)
        .SetUpdate(true);

        m_grindFlashPunchScale = m_grindBarFlash.transform.DOPunchScale(Vector3.one * k_flashMaxScale, k_flashScaleTime, k_flashVibrato)
            .SetUpdate(true);

        // Paused so nothing runs until the HUD bar is in place; the code at the end of the method
        // plays it.
        coinAwardSequence.Pause();
        // At the end, the gleam stops, the caller is told all coins landed, the chest check runs,
        // and this slot's overlay fades out and is deactivated if it is showing.
        coinAwardSequence.OnComplete(() =>
        {
            m_grindBarIconGleam.enabled = false;

            in_onAllCoinsAwarded();
            TryAwardCoinChest(in_onComplete);

            int coinOverlayIndexSubCapture = in_ceremonyIndex;

            if (m_pileOfCoins[coinOverlayIndexSubCapture].activeSelf)
            {
                m_pileOfCoins[coinOverlayIndexSubCapture].GetComponent<Image>()
                    .DOFade(0, k_fadeTime).SetUpdate(true)
                    .OnComplete(() => { m_pileOfCoins[coinOverlayIndexSubCapture].SetActive(false); });
            }
        });

        coinAwardSequence.AppendCallback(() =>
        {
            in_onCoinsMoving();
        });

        coinAwardSequence.InsertCallback(k_coinTravelTime, () =>     //After we've flown to the HUD bar.
        {
            // Coins enter storage at 0.25 s, after the flight time, so the stored amount matches
            // what has visibly arrived.
            m_playerStorage.AddItem(k_ceremonyType, in_amount, false, false, false);
            m_pendingCoinsCount -= in_amount;
        });

        coinAwardSequence.InsertCallback(0, () =>
        {
            // Fills from start/required to (start+amount)/required; for example 40 stored plus 30
            // awarded against 100 tweens 0.4 to 0.7 over 1.25 s.
            m_grindProgress.TweenToProgress((float)startingCoinCount/coinsForChest, 
                ((float)startingCoinCount + (float)in_amount) / coinsForChest, k_totalCoinAwardTime, 0f);
        });
        // Empty tween whose only job is to stretch the sequence to 1.25 s.
        coinAwardSequence.Insert(0,
            DOTween.To(v => { }, 0, 1, k_totalCoinAwardTime));

        RectTransform hudHandle = m_grindHUDBar.GetComponent<RectTransform>();
        //this allows the panel to jump to the hudElement position if it's currently off-screen.  = Vector2.zero
        if (hudHandle.anchoredPosition == Vector2.zero)
        {
            m_grindBarIconGleam.enabled = true;
            coinAwardSequence.Play();
        }
        else
        {
            m_grindHUDBarMove = hudHandle.DOAnchorPos(Vector2.zero, k_grindBarEntryTime, true)
                .SetUpdate(true).SetEase(Ease.OutBack, k_showEaseOvershoot);
            m_grindHUDBarMove.OnComplete(() =>
            {
                m_grindBarIconGleam.enabled = true;
                coinAwardSequence.Play();
            });
        }

    }

    /// <summary>
    /// Plays a BuildGrindCeremony sequence, sliding the HUD bar in first if it is off-screen. The
    /// sequence is built only after the bar has arrived, because coin paths read the icon's current
    /// world position when they are built.
    /// </summary>
    public void PlayAwardGrindCeremony(int in_amount, Vector3 in_position, System.Action in_onCoinsMoving,
        System.Action in_onAllCoinsAwarded, System.Action in_onComplete = null, int in_ceremonyIndex = 0)
    {
        RectTransform hudHandle = m_grindHUDBar.GetComponent<RectTransform>();
        //this allows the panel to jump to the hudElement position if it's currently off-screen.  = Vector2.zero
        if (hudHandle.anchoredPosition == Vector2.zero)
        {
            m_grindBarIconGleam.enabled = true;
            Sequence builtGrindCeremony = BuildGrindCeremony(in_amount, in_position, in_onCoinsMoving, in_onAllCoinsAwarded, 
                in_onComplete, in_ceremonyIndex);
            builtGrindCeremony.Play();
        }
        else
        {
            // Completes any slide already in progress, so only one move tween drives the bar.
            m_grindHUDBarMove.Kill(true);

            m_grindHUDBarMove = hudHandle.DOAnchorPos(Vector2.zero, k_grindBarEntryTime, true)
                .SetUpdate(true).SetEase(Ease.OutBack, k_showEaseOvershoot);
            m_grindHUDBarMove.OnComplete(() =>
            {
                m_grindBarIconGleam.enabled = true;
                Sequence builtGrindCeremony = BuildGrindCeremony(in_amount, in_position, in_onCoinsMoving, in_onAllCoinsAwarded,
                    in_onComplete, in_ceremonyIndex);
                builtGrindCeremony.Play();
            });
        }
    }
    
    /// <summary>
    /// Builds and returns a paused sequence that an award with in_ceremonyIndex uses; the caller
    /// must Play it. It repeats the progress, storage and overlay steps of PlayAwardGrindNoTweens
    /// and adds up to five flying coins taken from this slot's block of the pool.
    /// </summary>
    public Sequence BuildGrindCeremony(int in_amount, Vector3 in_position, System.Action in_onCoinsMoving, 
        System.Action in_onAllCoinsAwarded, System.Action in_onComplete = null, int in_ceremonyIndex = 0)
    {
        // The threshold is read before the award is stored, so the ratios below use the pre-award
        // total.
        int coinsForChest = GetRequiredCoinsForGoldChestCeremony();
        
        int startingCoinCount = m_playerStorage.GetAmount(k_ceremonyType);
        Sequence coinAwardSequence = DOTween.Sequence();

        m_grindProgress.SetProgress((float)startingCoinCount / coinsForChest);

        if(m_grindPunchScale != null)
        {
            m_grindPunchScale.Kill(true);
        }

        if(m_grindFlashPunchScale != null)
        {
            m_grindFlashPunchScale.Kill(true);
        }

        m_grindPunchScale = m_grindBarIcon.transform.DOPunchScale(Vector3.one * k_iconMaxScale, k_iconScaleTime, k_iconVibrato)
            .SetUpdate(true);

        m_grindFlashPunchScale = m_grindBarFlash.transform.DOPunchScale(Vector3.one * k_flashMaxScale, k_flashScaleTime, k_flashVibrato)
            .SetUpdate(true);

        coinAwardSequence.Pause();
        coinAwardSequence.OnComplete(() =>
        {
            m_grindBarIconGleam.enabled = false;

            in_onAllCoinsAwarded();
            TryAwardCoinChest(in_onComplete);

            int coinOverlayIndexSubCapture = in_ceremonyIndex;

            if (m_pileOfCoins[coinOverlayIndexSubCapture].activeSelf)
            {
                m_pileOfCoins[coinOverlayIndexSubCapture].GetComponent<Image>()
                    .DOFade(0, k_fadeTime).SetUpdate(true)
                    .OnComplete(() => { m_pileOfCoins[coinOverlayIndexSubCapture].SetActive(false); });
            }
        });

        coinAwardSequence.AppendCallback(() =>
        {
            in_onCoinsMoving();
            Debug.Log("[A] sequence started");
        });

        coinAwardSequence.InsertCallback(k_coinTravelTime, () =>     //After we've flown to the HUD bar.
        {
            m_playerStorage.AddItem(k_ceremonyType, in_amount, false, false, false);
            m_pendingCoinsCount -= in_amount;
        });

        coinAwardSequence.InsertCallback(0, () =>
        {
            // Unlike the no-tween version, this fill starts after k_progressBarDelay.
            m_grindProgress.TweenToProgress((float)startingCoinCount/coinsForChest, 
                ((float)startingCoinCount + (float)in_amount) / coinsForChest, k_totalCoinAwardTime, k_progressBarDelay);
        });

        // Caps the visible coins per award at 5; an award of 12 shows 5 coins and an award of 3
        // shows 3.
        int numToShow = Mathf.Clamp(in_amount, 0, k_maxNumCoinSpritesPerReward);
        // Spreads launches over one second: 5 coins launch at 0, 0.2, 0.4, 0.6 and 0.8 s.
        float coinTotalTimeStep = 1f / numToShow; 
        // Each overlay shake lasts three quarters of the launch gap, 0.15 s for 5 coins.
        float shakeTimeStep = coinTotalTimeStep * 0.75f;
        
        //we need to iterate on the amount of the award, but only create a limited number of visual element.
        int awardCapture = in_amount;
        for (int i = 0; i < numToShow; i++)
        {
            // Slot 2 uses pool coins 10 to 14, so concurrent ceremonies in different slots never
            // share a sprite.
            int offsetForCoinIndex = in_ceremonyIndex * k_maxNumCoinSpritesPerReward;
            int coinIndex = i + offsetForCoinIndex;
            float timeStepForCoin = coinTotalTimeStep * i;
            // Colour, position and scale are reset because the pooled coin may have been faded and
            // shrunk by an earlier ceremony.
            m_coins[coinIndex].SetActive(true);

            Image coinImage = m_coins[coinIndex].GetComponent<Image>();
            coinImage.color = Color.white;

            RectTransform coinRect = m_coins[coinIndex].GetComponent<RectTransform>();
            coinRect.position = in_position;
            coinRect.localScale = Vector3.zero;

            Vector3[] coinTravelPath = new Vector3[k_grindAwardPathLength];
            Vector3 grindBarPosition = m_grindBarIcon.transform.position;

            // The middle waypoint sits 37.5% of the way to the icon and is pulled 100 units left,
            // so the Catmull-Rom path curves instead of going straight.
            coinTravelPath[0] = in_position + (grindBarPosition - in_position) * k_coinSwingTime;
            coinTravelPath[0].x -= k_coinSwingAmount;
            coinTravelPath[1] = grindBarPosition;

            //step 1: travel to the grind bar visual element.
            //  - for the first few coins, we also flash the grind bar.
            if(i < 3)
            {
                coinAwardSequence.Insert(timeStepForCoin, coinRect
                .DOPath(coinTravelPath, k_coinTravelTime, PathType.CatmullRom, PathMode.Full3D, 10, null)
                .SetUpdate(true));

                coinAwardSequence.InsertCallback(timeStepForCoin + k_coinTravelTime, () =>
                {
                    if(m_grindPunchScale != null)
                    {
                        m_grindPunchScale.Kill(true);
                    }

                    m_grindPunchScale = m_grindBarIcon.transform.DOPunchScale(Vector3.one * k_iconMaxScale, k_iconScaleTime, k_iconVibrato)
                    .SetUpdate(true);
                });

                coinAwardSequence.InsertCallback(timeStepForCoin + k_coinTravelTime, () =>
                {
                    if(m_grindFlashPunchScale != null)
                    {
                        m_grindFlashPunchScale.Kill(true);
                    }

                    m_grindFlashPunchScale = m_grindBarFlash.transform.DOPunchScale(Vector3.one * k_flashMaxScale, k_flashScaleTime, k_flashVibrato)
                    .SetUpdate(true);
                });

            }
            //after those, only the icon punches.
            else
            {
                coinAwardSequence.Insert(timeStepForCoin, coinRect
                .DOPath(coinTravelPath, k_coinTravelTime, PathType.CatmullRom, PathMode.Full3D, 10, null)
                .SetUpdate(true));

                coinAwardSequence.InsertCallback(timeStepForCoin + k_coinTravelTime, () =>
                {
                    if(m_grindPunchScale != null)
                    {
                        m_grindPunchScale.Kill(true);
                    }

                    m_grindPunchScale = m_grindBarIcon.transform.DOPunchScale(Vector3.one * k_iconMaxScale, k_iconScaleTime, k_iconVibrato)
                    .SetUpdate(true);
                });
            }

            //step 2: animate the coin growing and shrinking as it takes off.
            coinAwardSequence.Insert(timeStepForCoin, coinRect
            .DOScale(Vector3.one * k_coinMaxScale, k_coinScaleUpTime)
            .SetUpdate(true));

            // Shrinking starts when growing ends, 0.125 s after launch.
            coinAwardSequence.Insert(timeStepForCoin + k_coinScaleUpTime, coinRect
            .DOScale(Vector3.one * k_coinMinScale, k_coinScaleUpTime)
            .SetUpdate(true));

            //step 3: hide the coin when reaching the HUD bar.
            coinAwardSequence.Insert(timeStepForCoin + k_coinTravelTime, coinImage
                .DOFade(0, k_fadeTime)
                .SetUpdate(true)
                .OnComplete(() =>
                {
                    coinRect.gameObject.SetActive(false);
                }));

            //step 4: update the count on the temporary icon we've overlayed the HUD element to display the count remaining.
            if(m_pileOfCoins[in_ceremonyIndex].activeSelf)
            {
                int indexCapture = i;
                coinAwardSequence.InsertCallback(timeStepForCoin, () =>
                {
                    if (m_grindShakeScale != null)
                    {
                        m_grindShakeScale.Kill(true);
                    }

                    m_grindShakeScale = m_pileOfCoins[in_ceremonyIndex].transform
                            .DOShakeScale(shakeTimeStep)
                            .OnPlay(() =>
                            {
                                if (m_pileOfCoins[in_ceremonyIndex].activeSelf)
                                {
                                    // Each visible coin stands for amount/shown coins, at least 1.
                                    // For 12 coins shown as 5 that is 2, so the label reads 10, 8,
                                    // 6, 4 after each launch.
                                    int tPerElem = Mathf.Max(awardCapture / numToShow, 1);
                                    int numRemaining = (awardCapture - (indexCapture + 1) * tPerElem);

                                    // The last coin forces 0, because integer division leaves a
                                    // remainder; for 12 the formula would otherwise end at 2.
                                    if (indexCapture == numToShow - 1)
                                    {
                                        numRemaining = 0;
                                    }

                                    m_grindRewardTextLabels[in_ceremonyIndex].text = numRemaining.ToString();
                                }
                            })
                            .SetUpdate(true);
                });
            }
        }

        return coinAwardSequence;
    }

    /// <summary>
    /// If storage has reached the threshold, the chest ceremony starts with a wrapped callback.
    /// That wrapper drops the UI panel keyboard subscription before calling in_onComplete, and it
    /// also runs if that keyboard input fires. Otherwise the award ends through EndCeremony.
    /// </summary>
    private void TryAwardCoinChest(System.Action in_onComplete)
    {
        if (m_playerStorage.GetAmount(k_ceremonyType) >= GetRequiredCoinsForGoldChestCeremony())
        {
            System.Action onComplete = () =>
            {
                if (SceneSingleton<InputSystem>.GetInstance() != null)
                {
                    SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe(InputSubscribers.k_UIPanel);
                }

                if (in_onComplete != null)
                {
                    in_onComplete();
                }
            };

            SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Subscribe(InputSubscribers.k_UIPanel, () => { onComplete(); });

            // The reward sprite's position is saved before the reward tweens move it; EndCeremony
            // puts it back.
            m_spriteSetterOriginalPosition = m_rewardImageSpriteSetter.transform.localPosition;

            StartCoinChestCeremony(onComplete);
        }
        else
        {
            EndCeremony(in_onComplete);
        }
    }

    private int GetRequiredCoinsForGoldChestCeremony()
    {
        if (!m_economyCached)
        {
            // Opened count plus one gives the next chest: after 2 chests the index is 3. Past the
            // last chest in the economy, the last one is reused.
            int currentChestIndex = m_goldChestCeremonySystem.GetNumberOfChestsOpened() + 1;

            if (currentChestIndex > GoldChestEconomyMetadata.GetNumberOfChestsInEconomy())
            {
                currentChestIndex = GoldChestEconomyMetadata.GetNumberOfChestsInEconomy();
            }

            m_chest = GoldChestEconomyMetadata.GetGoldChestValue(currentChestIndex).GetValue();

            // Stays cached until a chest is opened, when AwardContents or the powerup callback
            // clears the flag.
            m_economyCached = true;
        }

        return m_chest.coinsRequired;
    }

    /// <summary>
    /// Sets the reward card image, shows the panel, builds all chest tweens, deducts the coins, and
    /// then plays the chest entry. The entry must be built before it is played.
    /// </summary>
    private void StartCoinChestCeremony(System.Action in_onComplete)
    {
        m_rewardType = InventoryItemTypeUtils.Convert(m_chest.boxItem);
        m_rewardAmount = m_chest.boxItemAmount;
        SetRewardCardInventoryImage(m_rewardType, m_rewardAmount);

        m_backingPanel.gameObject.SetActive(true);

        SetupCoinBoxTweens(in_onComplete);

        // Only the threshold is deducted, so any excess carries over: 130 stored against 100
        // required leaves 30.
        m_playerStorage.RemoveItem(k_ceremonyType, m_chest.coinsRequired);
        m_chestEntrySequence.Play();
    }

    private void SetupCoinBoxTweens(System.Action in_onComplete)
    {
        // With the default inspector values this is (5 + 1) * 2 + 0.3 = 12.3 s into the reward
        // sequence.
        m_rewardExitScaleDelay = (k_rewardBounceLoops + 1) * m_rewardBounceTweenTime + k_explosionMaskDelay;

        m_chestCard.SetActive(true);
        m_rewardItem.SetActive(false);
        RectTransform chestRectTransform = m_chestCard.GetComponent<RectTransform>();
        // The chest card starts at the grind icon's position with scale zero. It then moves to its
        // local origin while growing to full size.
        chestRectTransform.anchoredPosition = m_grindBarIcon.transform.position;
        chestRectTransform.localScale = Vector3.zero;

        m_chestEntrySequence = DOTween.Sequence();
        m_chestEntrySequence.Pause();
        m_chestEntrySequence.Append(chestRectTransform.DOLocalMove(Vector3.zero, m_chestEntryTweenTime, true).SetUpdate(true));
        m_chestEntrySequence.Insert(0, chestRectTransform.transform.DOScale(1f, m_chestEntryTweenTime).SetUpdate(true));
        m_chestEntrySequence.OnComplete(() =>
        {
            // Once the chest has arrived it shakes in an endless loop until it is tapped.
            m_chestIcon.transform.DOShakeScale(m_chestBounceTweenTime, 0.1f, 1).SetLoops(-1).SetUpdate(true);
        });

        Vector3 rewardPos = m_rewardImageSpriteSetter.transform.localPosition;
        // With k_rewardMoveBy at 100, bouncePos is 50 units below the reward's start and
        // chestBouncePos is 50 units above it.
        Vector3 bouncePos = rewardPos - (k_rewardMoveBy / 2);
        Vector3 chestBouncePos = rewardPos + (k_rewardMoveBy / 2);

        m_rewardImageSpriteSetter.transform.localScale = k_rewardStartScale * Vector3.one;
        m_rewardSequence = DOTween.Sequence();
        switch (m_rewardType)
        {
            // Premium reward, with default times: the bar fades in over 0.5 s. The reward scales
            // to 1 by 0.3 s, drops to bouncePos by 1.3 s, yoyos for 5 loops until 11.3 s, and
            // moves to the premium target by 11.6 s. It shrinks to 0.3 from 12.3 s, and
            // AwardContents runs when the sequence ends.
            case InventoryItemType.PREMIUM_CURRENCY:
                m_rewardSequence.Insert(0, m_premiumHUDBarGroup.DOFade(1f, 0.5f).SetUpdate(true)
                    .OnComplete(() =>
                    {
                        // Input is enabled on the bar only after it is fully visible.
                        m_premiumHUDBarGroup.interactable = true;
                        m_premiumHUDBarGroup.blocksRaycasts = true;
                    }));
                m_rewardSequence.Append(m_rewardImageSpriteSetter.transform.DOScale(1f, k_rewardScaletime).SetUpdate(true));
                m_rewardSequence.Append(m_rewardImageSpriteSetter.transform.DOLocalMove(bouncePos, m_rewardBounceTweenTime / 2f).SetUpdate(true));
                m_rewardSequence.Append(m_rewardImageSpriteSetter.transform.DOLocalMove(chestBouncePos, m_rewardBounceTweenTime)
                    .SetLoops(k_rewardBounceLoops, LoopType.Yoyo).SetUpdate(true));

                Vector3 premiumCoinTarget = m_premiumBarCoinPos;
                RectTransform premiumHUDRect = m_premiumHUDBarGroup.gameObject.GetComponent<RectTransform>();
                // The target is shifted by half of the bar's offsetMin on x and y.
                premiumCoinTarget.x += premiumHUDRect.offsetMin.x * 0.5f;
                premiumCoinTarget.y += premiumHUDRect.offsetMin.y * 0.5f;

                m_rewardSequence.Append(m_rewardImageSpriteSetter.transform.DOLocalMove(premiumCoinTarget, m_chestEntryTweenTime).SetUpdate(true));
                m_rewardSequence.Insert(m_rewardExitScaleDelay, m_rewardImageSpriteSetter.transform.DOScale(0.3f, m_chestEntryTweenTime).SetUpdate(true));
                m_rewardSequence.OnComplete(AwardContents);
                break;
            // Powerup rewards hand off to UIPowerupSelectionController. A 0.1 s empty tween's
            // OnStart passes the reward card's screen position, and that controller's callback
            // records the opened chest, clears the economy cache, logs analytics and plays the
            // exit sequence.
            case InventoryItemType.POWERUP_AIMLINE:
            case InventoryItemType.POWERUP_WARP:
            case InventoryItemType.POWERUP_ICEWAND:
            case InventoryItemType.POWERUP_BOUNCY:
            case InventoryItemType.POWERUPBUFF_STICKY:
                // The reward card is hidden at scale zero because the powerup controller shows its
                // own ceremony.
                m_rewardItem.transform.localScale = Vector3.zero;
                m_rewardSequence.Append(
                    DOTween.To((x) => { }, 0f, 1f, 0.1f)
                        .OnStart(() =>
                        {
                            // find the canvas we're parented under so we don't have to hardcode a reference (the canvas root could move/what if we reuse this script with  another canvas?)
                            var parentCanvas = this.gameObject.GetComponentInParent<UnityEngine.Canvas>();
                            Vector3 heroSelectImageCenter = UIUtils.CanvasToScreenPoint(parentCanvas, m_rewardItem.transform.position);
                            SceneSingleton<UIPowerupSelectionController>.GetInstance().ShowPowerupAwardCeremony(m_rewardType, heroSelectImageCenter,
                                () =>
                                {
                                    m_goldChestCeremonySystem.OnGoldChestOpened();
                                    m_economyCached = false;
                                    AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.GOLDEN_MYSTERY_BOX_OPENED, InventoryItemTypeUtils.Convert(m_rewardType), m_rewardAmount.ToString(), m_chest.coinsRequired.ToString());
                                    m_exitSequence.Play();
                                }, 1f, m_rewardAmount);
                        }));
                break;
            // Any other reward type only logs a warning, and the reward sequence gets no tweens.
            default:
                LogUtils.WarningLog(string.Format("{0}::SetupCointBoxTweens - No reward sequence for type: {1}", GetType(), m_rewardType));
                break;
        }

        // SetUpdate(true) makes these DOTween tweens run independently of Time.timeScale, as every
        // tween in this class does.
        m_rewardSequence.SetUpdate(true);
        m_rewardSequence.Pause();

        // Waits k_endCeremonyDelay and then ends the ceremony with the gold chest flag set, so
        // OnGoldChestEnded is raised.
        m_exitSequence = DOTween.Sequence();
        m_exitSequence.AppendInterval(k_endCeremonyDelay);
        m_exitSequence.OnComplete(() => { EndCeremony(in_onComplete, true); });
        m_exitSequence.SetUpdate(true);
        m_exitSequence.Pause();
    }

    public void OnClickChestButton()
    {
        // The explosion starts at once, with ShowReward passed to the animator's Play call. The
        // card swap below waits k_explosionMaskDelay.
        m_explosionAnimation.Play(0f, 0f, float.MaxValue, ShowReward);

        StartCoroutine(CoroutineUtils.Schedule(k_explosionMaskDelay, () =>
        {
            m_chestCard.SetActive(false);
            m_rewardItem.SetActive(true);
        }));
    }

    private void ShowReward()
    {
        m_rewardSequence.Play();
    }

    /// <summary>
    /// Adds the chest contents to storage and advances the opened-chest count. Clearing the cache
    /// makes the next threshold lookup use the next chest; then it logs analytics and starts the
    /// exit.
    /// </summary>
    private void AwardContents()
    {
        m_playerStorage.AddItem(m_rewardType, m_rewardAmount, false, false, false);
        m_goldChestCeremonySystem.OnGoldChestOpened();
        m_economyCached = false;
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.GOLDEN_MYSTERY_BOX_OPENED, InventoryItemTypeUtils.Convert(m_rewardType), m_rewardAmount.ToString(), m_chest.coinsRequired.ToString());
        m_exitSequence.Play();
    }

    /// <summary>
    /// Slides the HUD bar to the off-screen x with an InBack ease; a duration of zero snaps it
    /// there.
    /// </summary>
    private void BanishGrindUI(float in_duration)
    {
        var hudRectTransform = m_grindHUDBar.GetComponent<RectTransform>();
        var offset = Vector2.zero;
        offset.x = k_grindHUDOffScreenOffset;

        hudRectTransform.DOAnchorPos(offset, in_duration, true).SetUpdate(true).SetEase(Ease.InBack);
    }

    private void EndCeremony(System.Action in_onComplete, bool in_wasGoldChestActive = false)
    {
        // While other announced ceremonies are still running, only the caller's callback runs and
        // the UI stays up for them.
        m_numCeremoniesRunning--;
        if (m_numCeremoniesRunning > 0)
        {
            if (in_onComplete != null)
            {
                in_onComplete();
            }
            return;
        }

        BanishGrindUI(k_grindBarEntryTime);

        // The premium bar is faded out and stops taking input right away, without waiting for its
        // fade to finish.
        m_premiumHUDBarGroup.DOFade(0, k_ceremonDuration).SetUpdate(true);
        m_premiumHUDBarGroup.interactable = false;
        m_premiumHUDBarGroup.blocksRaycasts = false;

        Image rewardImage = m_rewardImageSpriteSetter.GetComponent<Image>();
        rewardImage.DOFade(0, k_fadeTime).SetUpdate(true);

        m_backingPanel.DOFade(0, k_fadeTime).SetUpdate(true).OnComplete(() =>
        {
            m_backingPanel.gameObject.SetActive(false);
            // Colours are restored after the fades because they leave alpha at zero, which would
            // make the panel and reward image invisible the next time they are shown.
            m_backingPanel.color = m_backingPanelColor;
            rewardImage.color = Color.white;

            if (in_wasGoldChestActive)
            {
                OnGoldChestEnded();
            }

            m_rewardImageSpriteSetter.transform.localPosition = m_spriteSetterOriginalPosition;
            // Cleared at the end so the next round of InformIncomingGrind calls starts counting
            // from zero.
            m_pendingCoinsCount = 0;
            if (in_onComplete != null)
            {
                in_onComplete();
            }
        });

    }

    /// <summary>
    /// Gets the UISpriteSetter for the reward card image
    /// and passes it the sprite key representing the inventoryItemType
    /// </summary>
    public void SetRewardCardInventoryImage(InventoryItemType in_inventoryItemType = InventoryItemType.GRIND_CURRENCY, int in_amount = 0)
    {
        // Also records the type and amount as the current reward. The sprite key array is indexed
        // by the enum's integer value, so its order must follow the enum's values.
        m_rewardType = in_inventoryItemType;
        m_rewardAmount = in_amount;
        string spriteName = InventoryItemTypeUtils.k_inventorySpriteKeys[(int) in_inventoryItemType];
        m_rewardImageSpriteSetter.SetSprite(spriteName);
    }

    /// <summary>
    /// Opens the storefront through StorefrontUISystem and plays the "MenuOn" sound through
    /// AudioSystem.
    /// </summary>
    public void ShowStore()
    {
        SceneSingleton<StorefrontUISystem>.GetInstance().ShowStore();
        AppSingleton<AudioSystem>.GetInstance().Play("MenuOn", 0f, 0);
    }
}
