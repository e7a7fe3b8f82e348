/*
 * Shows a modal offer for one powerup or a pack of powerups priced in premium currency, and
 * reports what the player chose. OnAwake caches child components by hierarchy path and loads the
 * inline currency sprite asset. Start works out the offscreen distance and parks the panel. Init
 * must run before Show: it stores the item, quantity, price and both callbacks, and builds text
 * and sprite keys from the item type and whether the quantity is one. Show builds fresh DOTween
 * sequences, slides the panel in and blocks finger input. Get or Close asks m_onChoiceMade whether
 * to hide; if so, Hide plays the disassembly and OnHidden resets the panel and calls
 * m_onDismissed.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPowerupPurchasePanelController : SceneSingleton<UIPowerupPurchasePanelController>
{
	/// <summary>
	/// The choice passed to both m_onChoiceMade and m_onDismissed.
	/// </summary>
	public enum Result
	{
		GET_PRESSED,
		CLOSE_PRESSED
	}

	/// <summary>
	/// UNINITIALIZED until Start first calls ResetToHidden, READY while parked offscreen, ACTIVE
	/// from Show until OnHidden resets the panel.
	/// </summary>
	public enum ShowState
	{
		UNINITIALIZED,
		READY,
		ACTIVE
	}

    // In-process constants.
    private const string k_fontInlineCurrencyAsset = "UIAtlases/SharedUI/SharedUI";

    // Strings used when the name of the powerup is requested. Must match up with the entries in the text keys csv
    private const string k_aimlineNameInTextKeys = "AIMLINE";
    private const string k_iceWandNameInTextKeys = "ICE";
    private const string k_warpNameInTextKeys = "GHOST";
    private const string k_stickyNameInTextKeys = "STICKY";
    private const string k_bouncyNameInTextKeys = "BEACHBALL";

    // Strings used when a buff powerup is being referred to. Must match up with the entries in the text keys csv
    private const string k_aimlineBuffNameInTextKeys = "SUPER_AIMLINE";
    private const string k_iceWandBuffNameInTextKeys = "SUPER_ICE";
    private const string k_warpBuffNameInTextKeys = "SUPER_GHOST";
    private const string k_stickyBuffNameInTextKeys = "SUPER_STICKY";
    private const string k_bouncyBuffNameInTextKeys = "SUPER_BEACHBALL";

    // Strings used when title and description of the panel is asking for a single something. Must match up with the entries in the text keys csv
    private const string k_singleTitleTextKeySuffix = "_POWERUP";
    /// <summary>
    /// Init joins a name key with one of these suffixes. For ICEWAND with quantity 3 the title key
    /// is ICE_PACK and the description key is ICE_PACK_DESCRIPTION; with quantity 1 they are
    /// ICE_POWERUP and ICE_POWERUP_DESCRIPTION.
    /// </summary>
    private const string k_packTitleTextKeySuffix = "_PACK";
    private const string k_singleDescriptionTextKeySuffix = "_POWERUP_DESCRIPTION";
    private const string k_packDescriptionTextKeySuffix = "_PACK_DESCRIPTION";

    // Strings used when the name of the powerup is requested for sprite looking. Must match up with the entries in the sprite keys csv
    private const string k_aimlineNameInSpriteKeys = "AimLine";
    private const string k_iceWandNameInSpriteKeys = "Freeze";
    private const string k_warpNameInSpriteKeys = "Warp";
    private const string k_stickyNameInSpriteKeys = "Sticky";
    private const string k_bouncyNameInSpriteKeys = "Bounce";

    // Strings used when a buff powerup is being referred to for sprite lookup. Must match up with the entries in the sprite keys csv
    private const string k_aimlineBuffNameInSpriteKeys = "AimLine";
    /// <summary>
    /// Buff sprite names equal the plain ones, so a buff and its plain powerup show the same image.
    /// </summary>
    private const string k_iceWandBuffNameInSpriteKeys = "Freeze";
    private const string k_warpBuffNameInSpriteKeys = "Warp";
    private const string k_stickyBuffNameInSpriteKeys = "Sticky";
    private const string k_bouncyBuffNameInSpriteKeys = "Bounce";

    // Strings used when a the sprite referring to the pack itself is being used
    private const string k_singleSpritePrefix = "HUDIconPowerUp_Token";
    /// <summary>
    /// The prefix goes before the sprite name: a single warp gives HUDIconPowerUp_TokenWarp, a pack
    /// of 5 gives PackPowerUpWarp.
    /// </summary>
    private const string k_packSpritePrefix = "PackPowerUp";

    // Keys used for disabling/enabling various concerns
    const string k_disableFingerKey = "PowerupPurchasePanel";

	private ShowState m_showState = ShowState.UNINITIALIZED;

	//transforms
	private Transform m_titleTransform                  = null;
	private RectTransform m_mainPanel                   = null;
	private Transform m_packImageTransform              = null;
	private Transform m_descriptionTextTransform        = null;
	private Transform m_packSizeTransform               = null;
	private Transform m_priceTransform                  = null;
	private Transform m_closeButtonTransform            = null;
	private Transform m_getButtonTransform              = null;
	private Transform m_titleFlash                      = null;
	private Transform m_priceFlash                      = null;

	//setters
	private UILocalisedTextSetter m_titleTextSetter         = null;
	private UILocalisedTextSetter m_descriptionTextSetter   = null;
	private TMP_Text m_packSizeText                         = null;
	private TMP_Text m_priceText                            = null;
	private Image m_packImage                               = null;
	private UISpriteSetter m_packImageSetter                = null;
	private Button m_getButton                              = null;
	private Button m_closeButton                            = null;

	private InlineGraphicManager m_priceInlineGraphicManager = null;

	//animators
	private UIAttentionSeeker m_getButtonAttentionSeeker = null;

	//animations
	Sequence m_assembleSequence = null;
	Sequence m_disassembleSequence = null;

    // Results
	System.Action<Result> m_onDismissed= null;
	System.Func<Result, bool> m_onChoiceMade = null;

	//misc.
	private float m_offscreenX = 0.0f;

	/// <summary>
	/// Timings in seconds for the assembly sequence; the contents start scaling at 0.25s, slightly
	/// before the 0.3s slide-in ends.
	/// </summary>
	private float k_panelInStart                    = 0.0f;
	private float k_panelInDuration                 = 0.3f;
	private float k_panelContentsScaleUpStart       = 0.25f;
	private float k_panelContentsScaleUpDuration    = 0.3f;

	/// <summary>
	/// Set in OnAwake only if the load succeeded; when null, Init leaves the price graphic
	/// manager's sprite asset as it is.
	/// </summary>
	private TMP_SpriteAsset m_inlineCurrencyAsset   = null;

	/// <summary>
	/// Set by Init and read by OnGetPressed to spend the currency, send analytics and grant the
	/// items.
	/// </summary>
	InventoryItemType m_itemType;
	int m_packSize;
	int m_packCost;


#region SceneSingleton 
	//init references to children
	public override void OnAwake()
	{
		// Children are found by path, so renaming or moving them in the prefab breaks these
		// lookups, and a missing child throws on the next call.
		m_titleTransform            = transform.FindChild("MainPanel/TitleBacking");
		m_titleTextSetter           = m_titleTransform.FindChild("TitleLabel").GetComponent<UILocalisedTextSetter>();

		m_mainPanel                 = transform.FindChild("MainPanel").GetComponent<RectTransform>();
		m_packImageTransform        = transform.FindChild("MainPanel/PackImage");
		m_packImageSetter           = m_packImageTransform.GetComponent<UISpriteSetter>();

		m_getButtonTransform        = transform.FindChild("MainPanel/GetButton");
		m_getButton                 = m_getButtonTransform.GetComponent<Button>();

		m_descriptionTextTransform  = transform.FindChild("MainPanel/DescriptionLabel");
		m_descriptionTextSetter     = m_descriptionTextTransform.GetComponent<UILocalisedTextSetter>();
		m_packSizeTransform         = transform.FindChild("MainPanel/PackSizeLabel");
		m_packSizeText              = m_packSizeTransform.GetComponent<TMP_Text>();

		m_priceTransform            = transform.FindChild("MainPanel/PriceBacking");
		m_priceText                 = m_priceTransform.GetComponentInChildren<TMP_Text>();

		m_closeButtonTransform      = transform.FindChild("MainPanel/CloseButton");
		m_closeButton               = m_closeButtonTransform.GetComponent<Button>();

		m_priceTransform            = transform.FindChild("MainPanel/PriceBacking");
		m_priceFlash                = transform.FindChild("MainPanel/PriceFlash");
		m_priceInlineGraphicManager = m_priceTransform.GetComponentInChildren<InlineGraphicManager>();

		m_getButtonAttentionSeeker  = m_getButton.GetComponent<UIAttentionSeeker>(); 

	 	// The manager is disabled before its sprite asset is assigned and enabled again
	 	// afterwards; Init repeats the same pattern on the price manager.
	 	Maybe<TMP_SpriteAsset> spriteAsset = AppSingleton<TaggedResourceLoadSystem>.GetInstance().LoadUnmanagedResource<TMP_SpriteAsset>(k_fontInlineCurrencyAsset,".asset");
		if (spriteAsset.HasValue())
		{
			m_inlineCurrencyAsset = spriteAsset.GetValue();
            InlineGraphicManager inlineGraphicManager = m_priceText.GetComponent<InlineGraphicManager>();
			inlineGraphicManager.enabled = false;
		    inlineGraphicManager.spriteAsset = spriteAsset.GetValue();
			inlineGraphicManager.enabled = true;
		}
	}

	//calculate dynamic locations
	public void Start()
	{
		Canvas canvas               =  GetComponentInParent<Canvas>();
		RectTransform canvasRect    =  canvas.GetComponent<RectTransform>();

		// Parks the panel well past the canvas edge. With a 1080-wide canvas and an 800-wide panel
		// this gives 540 + 960 = 1500, so the panel waits at x = -1500 and leaves toward x =
		// +1500.
		m_offscreenX = ((canvasRect.rect.width * 0.5f) + (GetComponent<RectTransform>().rect.width * 1.2f));

		// Moves the state from UNINITIALIZED to READY.
		ResetToHidden();
	}
		
	//landing place for all out-of-view animations
	void ResetToHidden()
	{
		// Zero scale is the starting value for every DOScale in the assembly sequence, so these
		// must be reset before each Show.
		m_titleTransform.localScale         = Vector3.zero;
		m_priceFlash.localScale             = Vector3.zero;
		m_packImageTransform.localScale     = Vector3.zero;
		m_packSizeTransform.localScale      = Vector3.zero;
		m_descriptionTextTransform.localScale = Vector3.zero;
		m_priceTransform.localScale         = Vector3.zero;
		m_closeButtonTransform.localScale   = Vector3.zero;
		m_closeButton.interactable          = false;

		m_getButtonTransform.localScale     = Vector3.zero;
		m_getButton.interactable            = false;

		m_mainPanel.anchoredPosition        = new Vector2(-m_offscreenX, 0.0f);

		// Stopped here as well as in Hide, because the assembly sequence's completion starts it.
		m_getButtonAttentionSeeker.Stop();

		m_mainPanel.gameObject.SetActive(false);
		m_showState = ShowState.READY;
	}

	//set up animation
	Sequence BuildAssemblySequence()
	{
		// Created paused so it does not autoplay; Show starts it.
		Sequence seq = DOTween.Sequence ();
		seq.Pause();

		// Timeline: the panel slides in over 0–0.3s, items pop in staggered by 0.05s from 0.25s,
		// the close button finishes at 0.8s, and the price flash runs from 0.75s to 1.2s.
		seq.Insert(k_panelInStart,                         m_mainPanel.DOAnchorPos(Vector2.zero, k_panelInDuration).SetEase(Ease.OutBack));
		seq.Insert(k_panelContentsScaleUpStart,            m_titleTransform.DOScale(1.0f, k_panelContentsScaleUpDuration).SetEase(Ease.OutBack));
		seq.Insert(k_panelContentsScaleUpStart + (0.05f),  m_packImageTransform.DOScale(1.0f, k_panelContentsScaleUpDuration).SetEase(Ease.OutBack));
		seq.Insert(k_panelContentsScaleUpStart + (0.05f),  m_packSizeTransform.DOScale(1.0f, k_panelContentsScaleUpDuration).SetEase(Ease.OutBack));
		seq.Insert(k_panelContentsScaleUpStart + (0.10f),  m_descriptionTextTransform.DOScale(1.0f, k_panelContentsScaleUpDuration).SetEase(Ease.OutBack));
        seq.Insert(k_panelContentsScaleUpStart + (0.15f), m_getButton.transform.DOScale(1.0f, k_panelContentsScaleUpDuration).SetEase(Ease.OutBack));
		// OnUpdate is chained on the sequence that Insert returns, so the price text is marked
		// dirty on every update of the whole sequence and redraws while its backing scales.
		seq.Insert(k_panelContentsScaleUpStart + (0.20f),  m_priceTransform.DOScale(1.0f, k_panelContentsScaleUpDuration).SetEase(Ease.OutBack)).OnUpdate(() => {
			m_priceText.SetAllDirty();
		});
        seq.Insert(k_panelContentsScaleUpStart + (0.25f), m_closeButton.transform.DOScale(1.0f, k_panelContentsScaleUpDuration).SetEase(Ease.OutBack));
		// Two yoyo loops of 0.225s each take the flash from zero up to 1.75 and back to zero.
		seq.Insert(k_panelContentsScaleUpStart + (0.5f),  m_priceFlash.transform.DOScale(1.75f, k_panelContentsScaleUpDuration * 0.75f).SetLoops(2, LoopType.Yoyo));
		return seq;
	}

	//set up animation
	Sequence BuildDisassemblySequence()
	{
		// Scales every duration: the title shrinks over 0.1s, and the panel starts leaving at 0.1s
		// and slides for 0.14s, finishing at about 0.24s.
		float TransitionMultiplier = .4f; //TweakValue

		Sequence seq = DOTween.Sequence ();
		seq.Pause();
		seq.Append(m_titleTransform.DOScale(0f,0.25f * TransitionMultiplier).SetEase(Ease.OutExpo));
		// Only the title and the panel animate out; the other items keep their scale while the
		// panel slides away.
		seq.Insert(0.1f, m_mainPanel.DOAnchorPos(new Vector3(m_offscreenX, 0f, 0f), 0.35f * TransitionMultiplier).SetEase(Ease.InBack)).OnComplete(() => {
			m_priceTransform.localScale          = Vector3.zero;
			m_getButton.transform.localScale     = Vector3.zero;
			m_descriptionTextTransform.localScale= Vector3.zero;
			m_closeButton.transform.localScale   = Vector3.zero;
		});
		return seq;
	}
#endregion

	//using result and key.init meta objects and visuals
	public void Init(InventoryItemType in_type, int in_quantity, int in_premiumPrice, System.Func<Result, bool> in_onChoiceMade, System.Action<Result> in_onDismissed)
	{
		// m_onChoiceMade and m_onDismissed are called without null checks, so both must be
		// supplied before the buttons or OnHidden can fire.
		m_onChoiceMade = in_onChoiceMade;
		m_onDismissed = in_onDismissed;

		m_itemType = in_type;
		m_packSize = in_quantity;
		m_packCost = in_premiumPrice;

        // Set strings for this powerup
        m_titleTextSetter.m_localisedTextKey = GetTextKeyNameForPowerup(m_itemType) + (m_packSize == 1 ? k_singleTitleTextKeySuffix : k_packTitleTextKeySuffix);
        m_titleTextSetter.Refresh();

        m_descriptionTextSetter.m_localisedTextKey = GetTextKeyNameForPowerup(m_itemType) + (m_packSize == 1 ? k_singleDescriptionTextKeySuffix : k_packDescriptionTextKeySuffix);
        m_descriptionTextSetter.Refresh();

		// Shows the quantity as, for example, "x 3".
		m_packSizeText.SetText("x " + m_packSize.ToString());
        m_descriptionTextSetter.Refresh();

		// A type not handled by the lookups gives an empty name, so the key is just the prefix;
		// the text keys likewise become a bare suffix.
		m_packImageSetter.m_spriteKey = (m_packSize == 1 ? k_singleSpritePrefix : k_packSpritePrefix) + GetSpriteKeyNameForPowerup(m_itemType);
        m_packImageSetter.Refresh();

		// A positive price shows the amount followed by a TextMesh Pro sprite tag naming
		// k_inventorySpriteKeys[0]; zero or a negative price shows the localised PANEL_FREE text.
		if (m_packCost > 0)
		{		
			if(m_inlineCurrencyAsset != null){
				m_priceInlineGraphicManager.enabled = false;
				m_priceInlineGraphicManager.spriteAsset = m_inlineCurrencyAsset;
				m_priceInlineGraphicManager.enabled = true;
			}

			m_priceText.SetText(string.Format("{0} <sprite={1}>"
				, m_packCost
				, InventoryItemTypeUtils.k_inventorySpriteKeys[0]));
		} else {
			m_priceText.SetText(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PANEL_FREE") );
		}
	}

	//transitioning to show state
	public void Show()
	{
		// Resetting first lets a repeated Show start from the parked position. Both sequences are
		// rebuilt on each Show because OnHidden discards them.
		ResetToHidden();

		m_assembleSequence      = BuildAssemblySequence();
		m_disassembleSequence   = BuildDisassemblySequence();

		m_closeButton.interactable = true;
		m_getButton.interactable = true;

		// SetUpdate(true) runs the tween on unscaled time, so it still animates when
		// Time.timeScale is zero.
		m_assembleSequence.SetUpdate(true).OnComplete(() => {
			m_getButtonAttentionSeeker.Play();
		});

		m_mainPanel.gameObject.SetActive(true);
		m_assembleSequence.Play();

		// Paired with RemoveDisableDemand in Hide under the same key; a Show that is never
		// followed by Hide leaves finger input disabled.
		SceneSingleton<FingerSystem>.GetInstance().AddDisableDemand(k_disableFingerKey);

		AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");

		m_showState = ShowState.ACTIVE;
	}

	//animate away and when set exec callback
	void Hide(TweenCallback in_onHidden)
	{
		// Hiding during assembly first jumps it to its end. That fires its OnComplete and starts
		// the attention seeker, which is why Stop comes after this.
		if ((m_assembleSequence != null) && (m_assembleSequence.IsPlaying()))
		{
			m_assembleSequence.Complete();
		}

		m_closeButton.interactable = false;
		m_getButton.interactable = false;

		m_getButtonAttentionSeeker.Stop();

		SceneSingleton<FingerSystem>.GetInstance().RemoveDisableDemand(k_disableFingerKey);

		// Relies on the sequence built by the latest Show; in_onHidden runs once the panel has
		// left the screen.
		m_disassembleSequence.SetUpdate(true).OnComplete(in_onHidden);
		m_disassembleSequence.Play();
	}

	//cleanup animations when done
	public override void OnRelease()
	{
		// After OnHidden both sequences are null, so this only kills tweens still alive when the
		// panel is released mid-show.
		if (m_disassembleSequence != null)
		{
			m_disassembleSequence.Kill();
		}
		if (m_assembleSequence != null)
		{
			m_assembleSequence.Kill();
		}
	}

	//callback for user pressing Get Button
	public void OnGetPressed()
	{
		// The spend reason is the enum name plus "Bought", for example POWERUP_WARPBought. If the
		// spend fails, nothing else happens and the panel stays open.
		if(AppSingleton<PlayerInventory>.GetInstance().TrySpendPremiumCurrency(m_packCost, m_itemType.ToString() + "Bought")){
			AnalyticsEventSystem.TrySendPurchasedEvent(m_itemType, m_packSize, m_packCost);
			AppSingleton<PlayerInventory>.GetInstance().AddItem(m_itemType,m_packSize);

			// The callback's return value decides whether the panel hides. False leaves it open
			// with its buttons active, even though the currency has already been spent and the
			// items granted.
			bool sendAnalytics = m_onChoiceMade(Result.GET_PRESSED);
			if(sendAnalytics) Hide(delegate { OnHidden(Result.GET_PRESSED); });
		}
	}

	//callback for user pressing Close Button
	public void OnClosePressed()
	{
		// The close sound plays even when the callback keeps the panel open.
		AppSingleton<AudioSystem>.GetInstance().Play("CloseUI");
		
		bool sendAnalytics = m_onChoiceMade(Result.CLOSE_PRESSED);
		if(sendAnalytics) Hide(delegate { OnHidden(Result.CLOSE_PRESSED); });
	}

	//actual release of the screen and notify whomever we need to
	private void OnHidden(UIPowerupPurchasePanelController.Result in_result)
	{
		// Resets to READY and drops both sequences before notifying, so m_onDismissed may call
		// Init and Show again straight away.
		ResetToHidden();
		
		m_assembleSequence = null;
		m_disassembleSequence = null;

		m_onDismissed(in_result);
	}

    // Getters
    public ShowState GetShowState() { return m_showState; }
    public InventoryItemType GetItemType() { return m_itemType; }

    /// <summary>
    /// Maps the five powerups and their five buff forms to text key names; any other type gives an
    /// empty string.
    /// </summary>
    public string GetTextKeyNameForPowerup(InventoryItemType in_powerup)
    {
        switch(in_powerup)
        {
            case InventoryItemType.POWERUP_AIMLINE:
                return k_aimlineNameInTextKeys;
            case InventoryItemType.POWERUP_BOUNCY:
                return k_bouncyNameInTextKeys;
            case InventoryItemType.POWERUP_ICEWAND:
                return k_iceWandNameInTextKeys;
            case InventoryItemType.POWERUP_STICKY:
                return k_stickyNameInTextKeys;
            case InventoryItemType.POWERUP_WARP:
                return k_warpNameInTextKeys;
            case InventoryItemType.POWERUPBUFF_AIMLINE:
                return k_aimlineBuffNameInTextKeys;
            case InventoryItemType.POWERUPBUFF_BOUNCY:
                return k_bouncyBuffNameInTextKeys;
            case InventoryItemType.POWERUPBUFF_ICEWAND:
                return k_iceWandBuffNameInTextKeys;
            case InventoryItemType.POWERUPBUFF_STICKY:
                return k_stickyBuffNameInTextKeys;
            case InventoryItemType.POWERUPBUFF_WARP:
                return k_warpBuffNameInTextKeys;
        }
        return string.Empty;
    }

    /// <summary>
    /// Same mapping for sprite key names; any other type gives an empty string, leaving only the
    /// prefix.
    /// </summary>
    public string GetSpriteKeyNameForPowerup(InventoryItemType in_powerup)
    {
        switch (in_powerup)
        {
            case InventoryItemType.POWERUP_AIMLINE:
                return k_aimlineNameInSpriteKeys;
            case InventoryItemType.POWERUP_BOUNCY:
                return k_bouncyNameInSpriteKeys;
            case InventoryItemType.POWERUP_ICEWAND:
                return k_iceWandNameInSpriteKeys;
            case InventoryItemType.POWERUP_STICKY:
                return k_stickyNameInSpriteKeys;
            case InventoryItemType.POWERUP_WARP:
                return k_warpNameInSpriteKeys;
            case InventoryItemType.POWERUPBUFF_AIMLINE:
                return k_aimlineBuffNameInSpriteKeys;
            case InventoryItemType.POWERUPBUFF_BOUNCY:
                return k_bouncyBuffNameInSpriteKeys;
            case InventoryItemType.POWERUPBUFF_ICEWAND:
                return k_iceWandBuffNameInSpriteKeys;
            case InventoryItemType.POWERUPBUFF_STICKY:
                return k_stickyBuffNameInSpriteKeys;
            case InventoryItemType.POWERUPBUFF_WARP:
                return k_warpBuffNameInSpriteKeys;
        }
        return string.Empty;
    }
}
