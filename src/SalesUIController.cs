/*
 * Runs a sale popup. On show it slides its root in and fades the backing, then shows a loading bar
 * and requests the store catalogue. On a successful fetch it fills texts and icons from the
 * current event or timed sale and plays a paused tween sequence that pops the elements in. Start
 * finds the children by name and builds that sequence, which is rebuilt after each slide-in so the
 * elements restart hidden. m_waitingOnFetch ties the static catalogue events to this popup's own
 * request, and m_exitEnabled blocks dismissal until the build finishes or an error box appears;
 * dismissal reverses the animations and ExitScreen tears down.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// The IPopup members below are the entry points for showing, focus and dismissal; Hide asks
/// PopupManager to dismiss this popup rather than hiding it directly.
/// </summary>
public class SalesUIController : MonoBehaviour, IPopup
{
    /// <summary>
    /// Computed once from the screen size when the component starts, so a later resolution or
    /// orientation change does not move the off-screen target; 1.5x is far enough past either edge
    /// to hide the panel whatever its anchoring.
    /// </summary>
    private Vector2 k_offscreen;

    #region Constants
    /// <summary>
    /// Loaded in Start through AssetBundleLoaderSystem with a ".prefab" extension;
    /// PopulateExtraAwards creates one instance per bonus payout.
    /// </summary>
    private const string k_bonusItemPrefabPath = "Storefront/SaleBonusAward";

    private const int k_maxBonusItemsToShow = 2;

    // Fade time used by background image and buttons
    private const float k_fadeInTime = 0.5f;

    // Tweening time used by the various tween animations
    private const float k_tweenIncrementTime = 0.25f;

    // Tweening time for the big sale flash effect
    private const float k_bigSaleFlashHalfTime = 0.1f;

    // Game object names
    private const string k_rootName = "SalesRoot";
    private const string k_panelName = "Background";
    private const string k_blurBackingName = "BackingFill";

    private const string k_saleTitleName = "SaleTitle";

    private const string k_birdCharacterName = "Bird";

    private const string k_mainSaleItemShineName = "SaleShine";

    private const string k_mainSaleItemSmallIconName = "MainSaleItemSmallIcon";

    private const string k_mainSaleAmountName = "MainSaleAmount";
    private const string k_referenceSaleAmountName = "PrevMainSaleAmount";

    private const string k_dividerLineName = "Divider";
    private const string k_plusTextName = "PlusText";

    private const string k_bonusAreaName = "BonusArea";

    private const string k_insetPanelName = "InsetPanel";

    private const string k_exitButtonName = "ExitButton";

    private const string k_godRayName = "GodRay";

    private const string k_discountStickerName = "DiscountBacking";

    private const string k_timerName = "TimerText";

    private const string k_buyButtonName = "BuyButton";

    private const string k_loadingBarName = "Loading";
    private const string k_loadingAnimName = "LoadingAnim";

    /// <summary>
    /// Used for both the slide-in and the slide-out; it equals k_fadeInTime, so the backing fade
    /// ends together with the slide.
    /// </summary>
    private const float k_panelSlideDuration = 0.5f;

    #endregion

    #region Member Variables
    private Image m_backingPanel;

    private GameObject m_rootObject;

    private GameObject m_birdCharacter;

    private GameObject m_dividerLine;

    private GameObject m_bonusArea;

    private Image m_exitButtonImage;
    private Button m_exitButton;

    private Image m_insetPanel;

    private GameObject m_godRay;

    private TMP_Text m_saleTitle;

    private TMP_Text m_plusText;

    /// <summary>
    /// Small version of the main award icon used in the prefix to the sale amount
    /// </summary>
    private UISpriteSetter m_mainSaleItemSmallIcon;

    private TMP_Text m_mainSaleAmount;
    private TMP_Text m_referenceSaleAmount;
    private TMP_Text m_discountText;

    private TMP_Text m_saleTimerText;

    private TMP_Text m_buyButtonText;

    private TMP_Text m_loadingText;
    
    /// <summary>
    /// Stays null until a fetch finds a sale; Update refreshes the timer only once it is set.
    /// </summary>
    private SalePurchasable m_currentSaleItem = null;

    private BlurImageController m_blurController = null;
    private IAPSystem m_purchaseSystem;

    private GameObject m_loadingBar;

    private GameObject m_discountSticker;

    private GameObject m_buyButtonGO;

    private Button m_buyButton;

    /// <summary>
    /// Built paused by ConstructSequence at slots that are multiples of k_tweenIncrementTime,
    /// played by PlayBuildUI and killed in ExitScreen.
    /// </summary>
    private Sequence m_buildSequence;

    private GameObject m_bonusItemPrefab;
    /// <summary>
    /// Instances created by PopulateExtraAwards, kept so ClearBonusItems can destroy them before a
    /// rebuild and on exit.
    /// </summary>
    private List<GameObject> m_bonusItems = new List<GameObject>();

    /// <summary>
    /// True only between the catalogue request made after the backing fade and the first success or
    /// failure event; the events are static, so this flag makes the handlers ignore fetches this
    /// popup did not ask for.
    /// </summary>
    private bool m_waitingOnFetch = false;

    private LoadingAnimController m_loadingAnimController;

    /// <summary>
    /// Captured in OnShow before the rocking tween starts; OnDismiss restores it after killing that
    /// tween, so each show begins from the same angle.
    /// </summary>
    private Quaternion m_initialDiscountRotation;

    /// <summary>
    /// Read by AllowDismissal; set true when the exit button finishes fading in or an error box is
    /// shown, and false on show and at the start of OnDismiss.
    /// </summary>
    private bool m_exitEnabled = false;

    private GleamAnimator m_gleamController;

    /// <summary>
    /// Authored scale of the god ray, read in Start; the build sequence grows the ray back to this
    /// instead of to one.
    /// </summary>
    private Vector3 m_initialGodRayScale = Vector3.zero;

    #endregion Member Variables

    #region Instantiation

    private void Start()
    {
        // Example: on a 1920x1080 screen this is (2880, 1620), so the buy button is parked at y
        // -1620 and the root slides out to x -2880.
        k_offscreen = new Vector2(Screen.width * 1.5f, Screen.height * 1.5f);
		// Children are found by the names in the constants above, so renaming an object in the
		// prefab means changing the matching constant.
		m_loadingBar = GameObjectUtils.FindChildByName( gameObject, k_loadingBarName ).GetValue();
        m_loadingText = m_loadingBar.GetComponentInChildren<TMP_Text>();
        m_birdCharacter = GameObjectUtils.FindChildByName( gameObject, k_birdCharacterName ).GetValue();
        m_rootObject = GameObjectUtils.FindChildByName( gameObject, k_rootName ).GetValue();

        m_dividerLine = GameObjectUtils.FindChildByName( gameObject, k_dividerLineName ).GetValue();
		m_bonusArea = GameObjectUtils.FindChildByName( gameObject, k_bonusAreaName ).GetValue();

        m_godRay = GameObjectUtils.FindChildByName( gameObject, k_godRayName ).GetValue();
        m_initialGodRayScale = m_godRay.transform.localScale;

        m_saleTitle = GameObjectUtils.FindComponentFromChildObject<TMP_Text>( gameObject, k_saleTitleName ).GetValue();
        // Each text, icon, sticker and button is hidden here; ConstructSequence turns it back on
        // at zero scale so the sequence can pop it in.
        m_saleTitle.gameObject.SetActive(false);
        m_plusText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>( gameObject, k_plusTextName ).GetValue();
        m_plusText.gameObject.SetActive(false);

        m_mainSaleAmount = GameObjectUtils.FindComponentFromChildObject<TMP_Text>( gameObject, k_mainSaleAmountName ).GetValue();
        m_mainSaleAmount.gameObject.SetActive(false);

        m_referenceSaleAmount = GameObjectUtils.FindComponentFromChildObject<TMP_Text>( gameObject, k_referenceSaleAmountName ).GetValue();
        m_referenceSaleAmount.gameObject.SetActive(false);

        m_discountSticker = GameObjectUtils.FindChildByName( gameObject, k_discountStickerName ).GetValue();
        m_discountText = m_discountSticker.GetComponentInChildren<TMP_Text>();
        m_discountSticker.SetActive(false);

        m_saleTimerText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>( gameObject, k_timerName ).GetValue();
        m_saleTimerText.gameObject.SetActive(false);

        m_buyButtonGO = GameObjectUtils.FindChildByName( gameObject, k_buyButtonName ).GetValue();
        m_buyButtonText = m_buyButtonGO.GetComponentInChildren<TMP_Text>();
        m_buyButton = m_buyButtonGO.GetComponentInChildren<Button>();
        m_buyButtonGO.SetActive(false);

        m_mainSaleItemSmallIcon = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>( gameObject, k_mainSaleItemSmallIconName ).GetValue();
        m_mainSaleItemSmallIcon.gameObject.SetActive(false);

        m_backingPanel = GameObjectUtils.FindComponentFromChildObject<Image>( gameObject, k_panelName ).GetValue();

        m_exitButtonImage = GameObjectUtils.FindComponentFromChildObject<Image>( gameObject, k_exitButtonName ).GetValue();
        m_exitButton = m_exitButtonImage.GetComponent<Button>();

        m_insetPanel = GameObjectUtils.FindComponentFromChildObject<Image>( gameObject, k_insetPanelName ).GetValue();

        m_bonusItemPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_bonusItemPrefabPath, ".prefab");

        m_purchaseSystem = AppSingleton<IAPSystem>.GetInstance();

        m_blurController = GetComponent<BlurImageController>();

        m_loadingAnimController = GameObjectUtils.FindComponentFromChildObject<LoadingAnimController>( gameObject, k_loadingAnimName ).GetValue();

		m_gleamController = gameObject.GetComponent<GleamAnimator>();

        m_loadingBar.SetActive(false);

        // Built here so the elements are put into their zero-scale start state before the root is
        // hidden; OnShowSlideInComplete builds it again for every show.
        ConstructSequence();

        m_rootObject.SetActive(false);

        // These events are static on IAPSystem, so OnDestroy has to remove the handlers or they
        // outlive this component.
        IAPSystem.OnCatalogueFetchSuccess += OnFetchSuccess;
        IAPSystem.OnCatalogueFetchFail += OnFetchFailed;
    }

    void Update()
    {
        if (m_currentSaleItem != null)
        {
            // Refreshes the countdown every frame from the difference between the sale's expiry
            // and the current server time.
            m_saleTimerText.text = StringUtils.GetFormattedTimeString(m_currentSaleItem.GetExpirytime() - AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp() );
        }
    }

    #endregion Instantiation

    #region IPopupInternal implementation

    public void OnShow()
    {
        // The root must be active before its tweens run; it slides from its current local x, which
        // after an earlier dismissal is -k_offscreen.x, to 0 with an overshoot ease.
        m_rootObject.SetActive(true);

        // Slide in panel
        m_rootObject.transform.DOLocalMoveX(0, k_panelSlideDuration).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(OnShowSlideInComplete);

        // Alpha is zeroed first so the fade always starts from transparent; SetUpdate(true) runs
        // this fade and the slide on unscaled time, so they play even when Time.timeScale is zero.
        Color backingColor = m_backingPanel.color;
        backingColor.a = 0;
        m_backingPanel.color = backingColor;
        m_backingPanel.DOFade(1.0f, k_fadeInTime).SetUpdate(true).OnComplete(() =>
            {
                ShowLoadingBar(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "LOADING_TEXT" ));

                // The flag is set in the same callback as the request, so catalogue events
                // arriving before the fade ends are ignored.
                m_waitingOnFetch = true;
                m_purchaseSystem.RequestCatalogue();
            });

        m_initialDiscountRotation = m_discountSticker.transform.rotation;
        // Dismissal stays blocked until the build sequence finishes fading in the exit button or
        // an error box is shown.
        m_exitEnabled = false;
    }

    public void OnGainFocus()
    {
        // Both buttons become non-interactive while the popup lacks focus and interactive again
        // when it regains it.
        m_buyButton.interactable = true;
        m_exitButton.interactable = true;
    }

    public void OnLoseFocus()
    {
        m_buyButton.interactable = false;
        m_exitButton.interactable = false;
    }

    public bool AllowDismissal()
    {
        return m_exitEnabled;
    }

    public bool AllowShow()
    {
        return true;
    }

    public void OnDismiss()
    {
        // Cleared first so AllowDismissal reports false while the hide animation plays.
        m_exitEnabled = false;

        // Every hide tween lasts 0.25s; the slide-out starts only when the timer text's shrink
        // completes, so the popup is gone about 0.75s after this call.
        const float hideAnimationDuraton = k_tweenIncrementTime;

        RectTransform birdRectTransform = m_birdCharacter.GetComponent<RectTransform>();
        birdRectTransform.DOScale(Vector3.zero, hideAnimationDuraton).SetEase(Ease.InBack);

        RectTransform buyRecTransform = m_buyButtonGO.GetComponent<RectTransform>();
        Vector2 buyButtonPos = buyRecTransform.anchoredPosition;
        // The button keeps its x and drops to -k_offscreen.y, the spot ConstructSequence starts it
        // from; the true argument snaps the motion to whole pixels.
        buyButtonPos.y = -k_offscreen.y;
        buyRecTransform.DOAnchorPos( buyButtonPos, hideAnimationDuraton, true ).SetEase(Ease.InBack);

        m_insetPanel.DOFade(0, hideAnimationDuraton);
        m_exitButtonImage.DOFade(0, hideAnimationDuraton);

        m_saleTitle.transform.DOScale(Vector3.zero, hideAnimationDuraton).SetEase(Ease.InBack);

        m_godRay.transform.DOScale(Vector3.zero, hideAnimationDuraton).SetEase(Ease.InBack);
        m_mainSaleItemSmallIcon.transform.DOScale(Vector3.zero, hideAnimationDuraton).SetEase(Ease.InBack);

        m_dividerLine.transform.DOScale(Vector3.zero, hideAnimationDuraton);

        m_referenceSaleAmount.transform.DOScale(Vector3.zero, hideAnimationDuraton);
        // The sticker still carries its endless rocking tween, so after the shrink every tween on
        // its transform is killed and the stored rotation is put back for the next show.
        m_discountSticker.transform.DOScale(Vector3.zero, hideAnimationDuraton).SetEase(Ease.InBack).OnComplete( () =>
            {
                m_discountSticker.transform.DOKill();
                m_discountSticker.transform.rotation = m_initialDiscountRotation;
            });

        m_mainSaleAmount.transform.DOScale(Vector3.zero, hideAnimationDuraton).SetEase(Ease.InBack);

        m_plusText.transform.DOScale(Vector3.zero, hideAnimationDuraton).SetEase(Ease.InBack);

        // Bonus instances only shrink here; they are destroyed in ExitScreen.
        for (int i = 0; i < m_bonusItems.Count; ++i)
        {
             m_bonusItems[i].transform.DOScale(Vector3.zero, hideAnimationDuraton).SetEase(Ease.InBack);
        }

        m_gleamController.Stop();

        // This tween's completion drives the rest of the exit: backing fade and slide-out on
        // unscaled time, then ExitScreen once the root is off screen.
        m_saleTimerText.transform.DOScale(Vector3.zero, hideAnimationDuraton).SetEase(Ease.InBack).OnComplete(() =>
            {
                m_backingPanel.DOFade(0.0f, k_fadeInTime).SetUpdate(true);
                m_rootObject.transform.DOLocalMoveX(-k_offscreen.x, k_panelSlideDuration).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
                    {
                        ExitScreen();
                    });
            });

        // reset stun on map hud buttons if needed
        if( null != SceneSingleton<UIMapHudController>.GetInstance() )
        {
            // Runs only when a map HUD exists in the current scene.
            SceneSingleton<UIMapHudController>.GetInstance().ResetButtonStun();
        }
    }

    #endregion IPopupInternal implementation

    #region Display

    private void OnShowSlideInComplete()
    {
        // Rebuilding after the slide returns each element to zero scale or alpha and replaces
        // m_buildSequence, so PlayBuildUI plays a fresh copy each show; the blur turns on once the
        // panel is in place.
        ConstructSequence();
        m_blurController.ShowBlur( true );
    }

    private void OnFetchSuccess(List<Purchasable> in_catalogue)
    {
        // Ignores events unless this popup made the request, and clears the flag at once so a
        // repeated event is not handled twice.
        if (m_waitingOnFetch)
        {
            m_waitingOnFetch = false;

            // The metadata decides which kind of sale is live; for any value other than EVENT or
            // TIMED the Maybe stays empty and the error branch runs.
            IAPEconomyMetadata.SaleType availableSale = IAPEconomyMetadata.GetAvailableSaleType();
            Maybe<SalePurchasable> saleItemToDisplay = Maybe<SalePurchasable>.None();

            switch (availableSale)
            {
                case IAPEconomyMetadata.SaleType.EVENT:
                    saleItemToDisplay = m_purchaseSystem.TryGetEventSaleItem();
                    break;

                case IAPEconomyMetadata.SaleType.TIMED:
                    saleItemToDisplay = m_purchaseSystem.TryGetTimedSaleItem();
                    break;

                default:
                    // intentionally left empty
                    break;
            }

            if (saleItemToDisplay.HasValue())
            {
                m_currentSaleItem = saleItemToDisplay.GetValue();
                AppSingleton<IAPSystem>.GetInstance().UpdateCurrentSalePurchasable(m_currentSaleItem);
                PlayBuildUI();
            }
            else
            {
                // No sale to show: the loading bar goes, a one-button box offers a close whose
                // callback is Hide, and exit is enabled so dismissal can go through even though
                // the build never ran.
                HideLoadingBar();
                
                AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "CANT_LOAD_SALE_TEXT" ), 
                                                                                        AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "CLOSE_BUTTON_TEXT" ), 
                                                                                        Hide, true);
                m_exitEnabled = true;
            }
        }
    }

    private void OnFetchFailed(string in_errorMsg)
    {
        // Same error path as an empty sale result, gated by the same request flag.
        if (m_waitingOnFetch)
        {
            HideLoadingBar();
            m_waitingOnFetch = false;
            AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox( AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "CANT_LOAD_SALE_TEXT" ), 
                                                                                     AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "CLOSE_BUTTON_TEXT" ), 
                                                                                     Hide, true );
            m_exitEnabled = true;
        }
    }

    private void PlayBuildUI()
    {
        HideLoadingBar();

        // Payout 0 of the sale IAP is the headline award: its Type, cast to int, indexes the
        // sprite key table and its Quantity fills the main amount, so the sale needs at least one
        // payout.
        string resourceItemSpriteKey = InventoryItemTypeUtils.k_inventorySpriteKeys[ (int)m_currentSaleItem.GetSaleIAP().m_payouts[0].Type ];

        m_saleTitle.text = m_currentSaleItem.GetName();
        // birds image is a sprite
        m_birdCharacter.GetComponent<UISpriteSetter>().SetSprite( m_currentSaleItem.GetSaleIAP().spriteKey );
		m_mainSaleItemSmallIcon.SetSprite( resourceItemSpriteKey );

        m_mainSaleAmount.text = m_currentSaleItem.GetSaleIAP().m_payouts[0].Quantity.ToString();
        
        m_referenceSaleAmount.text = m_currentSaleItem.GetSaleIAP().referenceText;

        // discountText is used as a localisation key, while referenceText is shown as given.
        m_discountText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( m_currentSaleItem.GetSaleIAP().discountText );
        // Filled now so the timer has a value before the sequence scales it in; Update keeps it
        // current afterwards.
        m_saleTimerText.text = StringUtils.GetFormattedTimeString(m_currentSaleItem.GetExpirytime()- AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp() );
        m_buyButtonText.text = m_currentSaleItem.GetPrice();

		// Plays the sequence rebuilt in OnShowSlideInComplete, starting the staggered pop-in
		// traced in ConstructSequence.
		m_buildSequence.Play();
    }

    private void ConstructSequence()
    {
        // sequence is a slot counter: each group is inserted at (sequence - 1) *
        // k_tweenIncrementTime and each tween lasts one increment. Traced: bird and inset at 0s;
        // title, god ray, small icon, divider and reference amount at 0.25s; sticker and main
        // amount at 0.5s; plus text at 0.75s; bonus awards and timer at 1.0s; buy button, final
        // animations and exit fade at 1.25s, so exit enables at 1.5s.
        int sequence = 1;

        m_buildSequence = DOTween.Sequence();
        // Paused so building it does not start it; PlayBuildUI plays it once the sale data is
        // filled in.
        m_buildSequence.Pause();

        RectTransform tempRectTransform;

        // Animate the bird
        tempRectTransform = m_birdCharacter.GetComponent<RectTransform>();
        // Each element is forced to zero scale or alpha before its tween is inserted, so a rebuild
        // also hides anything left visible from a previous show.
        tempRectTransform.localScale = Vector3.zero;

        m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, tempRectTransform.DOScale( Vector3.one, k_tweenIncrementTime ).SetEase(Ease.OutBack));

        // Animate the whole back panel
        Color initialColor = m_insetPanel.color;
        initialColor.a = 0;
        m_insetPanel.color = initialColor;
        m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, m_insetPanel.DOFade(1, k_tweenIncrementTime));
        sequence++;

        // Animate the title
        tempRectTransform = m_saleTitle.gameObject.GetComponent<RectTransform>();
        tempRectTransform.localScale = Vector3.zero;
        tempRectTransform.gameObject.SetActive(true);
        m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, tempRectTransform.DOScale( Vector3.one, k_tweenIncrementTime ).SetEase(Ease.OutBack));

        // Animate the main item
        tempRectTransform = m_godRay.gameObject.GetComponent<RectTransform>();
        tempRectTransform.localScale = Vector3.zero;
        tempRectTransform.gameObject.SetActive(true);        
        // The god ray grows to its authored scale rather than to one.
        m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, tempRectTransform.DOScale( m_initialGodRayScale, k_tweenIncrementTime ).SetEase(Ease.OutBack));

		// Animate the main item small icon
		tempRectTransform = m_mainSaleItemSmallIcon.gameObject.GetComponent<RectTransform>();
		tempRectTransform.localScale = Vector3.zero;
		tempRectTransform.gameObject.SetActive(true);        
		m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, tempRectTransform.DOScale( Vector3.one, k_tweenIncrementTime ).SetEase(Ease.OutBack));

        tempRectTransform = m_dividerLine.GetComponent<RectTransform>();
        tempRectTransform.localScale = Vector3.zero;
        tempRectTransform.gameObject.SetActive(true);        
        m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, tempRectTransform.DOScale( Vector3.one, k_tweenIncrementTime ));

        tempRectTransform = m_referenceSaleAmount.gameObject.GetComponent<RectTransform>();
        tempRectTransform.localScale = Vector3.zero;
        tempRectTransform.gameObject.SetActive(true);        
        m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, tempRectTransform.DOScale( Vector3.one, k_tweenIncrementTime ));
        sequence++;

        // Animate the discount sticker
        tempRectTransform = m_discountSticker.GetComponent<RectTransform>();
        tempRectTransform.localScale = Vector3.zero;
        tempRectTransform.gameObject.SetActive(true);
        m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, tempRectTransform.DOScale( Vector3.one, k_tweenIncrementTime ).SetEase(Ease.OutBack));
        // Starts the endless rock as the sticker begins to grow; that tween runs outside the
        // sequence, so only OnDismiss stops it.
        m_buildSequence.InsertCallback( (sequence - 1) * k_tweenIncrementTime, StartRotatingDiscountSign);

        // Animate the main sale amount
        tempRectTransform = m_mainSaleAmount.GetComponent<RectTransform>();
        tempRectTransform.localScale = Vector3.zero;
        tempRectTransform.gameObject.SetActive(true);
        m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, tempRectTransform.DOScale( Vector3.one, k_tweenIncrementTime ).SetEase(Ease.OutBack));
        sequence++;

        tempRectTransform = m_plusText.GetComponent<RectTransform>();
        tempRectTransform.localScale = Vector3.zero;
        tempRectTransform.gameObject.SetActive(true);
        m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, tempRectTransform.DOScale( Vector3.one, k_tweenIncrementTime ).SetEase(Ease.OutBack));
        sequence++;

        // Bonus items are created at 1.0s, when the payouts are read, and animate in with their
        // own tweens.
        m_buildSequence.InsertCallback( (sequence - 1) * k_tweenIncrementTime, PopulateExtraAwards);

        tempRectTransform = m_saleTimerText.GetComponent<RectTransform>();
        tempRectTransform.localScale = Vector3.zero;
        tempRectTransform.gameObject.SetActive(true);
        m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, tempRectTransform.DOScale( Vector3.one, k_tweenIncrementTime ).SetEase(Ease.OutBack));
        sequence++;

        tempRectTransform = m_buyButtonGO.GetComponent<RectTransform>();

        // Parked below the screen, then raised to an anchored position of zero, so it comes to
        // rest on its anchor point rather than where it was authored.
        Vector2 buyButtonPos = tempRectTransform.anchoredPosition;
        buyButtonPos.y = -k_offscreen.y;
        tempRectTransform.anchoredPosition = buyButtonPos;
        m_buyButtonGO.SetActive(true);
        m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, tempRectTransform.DOAnchorPos( Vector2.zero, k_tweenIncrementTime, false ).SetEase(Ease.OutBack));
        m_buildSequence.InsertCallback( (sequence - 1) * k_tweenIncrementTime, StartFinalAnimations);

        Color exitButtonColor = m_exitButtonImage.color;
        exitButtonColor.a = 0;
        m_exitButtonImage.color = exitButtonColor;
        // The exit fade is the last tween; its completion is what enables dismissal.
        m_buildSequence.Insert( (sequence - 1) * k_tweenIncrementTime, m_exitButtonImage.DOFade(1, k_tweenIncrementTime).OnComplete(() =>
                {
                    m_exitEnabled = true;
                }));
        
        // Runs on every update of the sequence while it plays.
        m_buildSequence.OnUpdate(SetTweenTextDirty);
    }

    private void StartFinalAnimations()
    {
        // Pulses the buy button between its scale and 1.075, 1.5s each way, without end; -1 loops
        // with Yoyo reverses each pass.
        m_buyButtonGO.transform.DOScale(1.075f, 1.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
		m_gleamController.Play();
    }

    private void StartRotatingDiscountSign()
    {
        // Adds 10 degrees about local z over 1s, then yoyos back, forever, rocking between the
        // angle captured in OnShow and that angle plus 10.
        m_discountSticker.transform.DORotate(new Vector3(0,0,10.0f), 1.0f, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
    }

    private void SetTweenTextDirty()
    {
        // Marks these texts' layout dirty on each sequence update so their layout is rebuilt while
        // they scale in.
        m_mainSaleAmount.SetLayoutDirty();
        m_referenceSaleAmount.SetLayoutDirty();
        m_saleTimerText.SetLayoutDirty();
        m_plusText.SetLayoutDirty();
    }

    private void PopulateExtraAwards()
    {
        // Clears first so a replayed sequence does not stack duplicate bonus items.
        ClearBonusItems();

        List<Payout> payoutList = m_currentSaleItem.GetIAP().m_payouts;

        // Payout 0 is the headline award, so bonus items are payouts 1 to Count - 1; for example
        // three payouts give two items at indices 1 and 2, and zero or one payouts give none.
        int bonusItemsDisplayed = payoutList.Count - 1; // -1 as we don't care about the first in this case
        if (bonusItemsDisplayed > 0)
        {

            for (int i = 1; i <= bonusItemsDisplayed; ++i)
            {
                GameObject item = GameObject.Instantiate( m_bonusItemPrefab ); 
                m_bonusItems.Add(item);

                RectTransform itemTransform = item.GetComponent<RectTransform>();
                itemTransform.SetParent( m_bonusArea.transform );

                TMP_Text itemText = item.GetComponentInChildren<TMP_Text>();
                // Quantity is shown prefixed with x, e.g. a quantity of 5 reads x5.
                itemText.text = string.Format("x{0}", payoutList[i].Quantity);
                
                UISpriteSetter itemImage = item.GetComponentInChildren<UISpriteSetter>();
                itemImage.SetSprite( InventoryItemTypeUtils.k_inventorySpriteKeys[ (int)payoutList[i].Type ] );
                
                // Starts at zero scale and grows over one increment on its own tween, outside the
                // build sequence.
                itemTransform.localScale = Vector3.zero;
                itemTransform.DOScale(1.0f, k_tweenIncrementTime);
            }
        }
    }

    #endregion Display

    #region Callbacks

    public void Hide()
    {
        // Does nothing when the scene has no PopupManager; otherwise dismissal goes through the
        // manager, which is how the error box's close button ends the popup.
        if( null != SceneSingleton<PopupManager>.GetInstance() )
        {
            SceneSingleton<PopupManager>.GetInstance().DismissPopup( this );
        }
    }

    private void ExitScreen()
    {
        // Runs after the slide-out: bonus instances are destroyed, and the sequence is killed
        // without completing so its end state is not applied. Then the root and blur are turned
        // off and the storefront is told the sale closed.
        ClearBonusItems();

        m_buildSequence.Kill(false);

        m_rootObject.SetActive(false);

        m_blurController.ShowBlur( false );

        SceneSingleton<StorefrontUISystem>.GetInstance().OnSaleHide();
    }

    public void OnPurchasePressed()
    {
        // Sends the current sale to the purchase system and shows the loading bar with the
        // purchasing text.
        m_purchaseSystem.RequestPurchase( m_currentSaleItem );
        ShowLoadingBar(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText( "PURCHASING_TEXT" ));
    }
    #endregion Callbacks

    #region Helper Functions

    public void ShowLoadingBar(string in_message)
    {
        // The null check covers calls made before Start has looked up the bar.
        if (m_loadingBar != null)
        {
            m_loadingBar.SetActive(true);
            m_loadingAnimController.Activate();
            m_loadingText.text = in_message;
        }
    }

    public void HideLoadingBar()
    {
        if (m_loadingBar != null)
        {
            m_loadingBar.SetActive(false);
        }
    }

    #endregion Helper Functions

    #region Housekeeping

    private void ClearBonusItems()
    {
        // Destroys from the end of the list; Unity's Destroy takes effect at the end of the frame,
        // and the list is cleared so later passes start empty.
        for (int i = m_bonusItems.Count - 1; i >= 0; --i)
        {
            Destroy(m_bonusItems[i]);
        }
        m_bonusItems.Clear();
    }

    private void OnDestroy()
    {
        // Pairs with the subscriptions at the end of Start.
        IAPSystem.OnCatalogueFetchSuccess -= OnFetchSuccess;
        IAPSystem.OnCatalogueFetchFail -= OnFetchFailed;
    }

    #endregion Housekeeping

    public bool HandleBackButtonPress()
    {
        return false;
    }
}
