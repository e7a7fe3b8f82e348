/*
 * Runs a store popup through two state machines that must both finish before the list goes live.
 * On show, the catalogue state moves from missed-purchase notices to a catalogue request. On the
 * IAPSystem success event it moves on to voucher redemption and then INITIALISED, while a failed
 * fetch lands in ERROR with a retry box. Meanwhile Start loads and sizes the list element prefab
 * in a coroutine. Whichever of the two ends last moves the store to ACTIVE, which animates the
 * priority panels in and fills the scroll list through HandleOnElementChanged. Dismissal sets
 * HIDDEN, which blocks every later store state change, slides the panel out and then destroys the
 * store.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;

public class StorefrontUIController : MonoBehaviour, IPopup {

	/// <summary>
	/// HIDDEN is terminal, because ChangeStoreState ignores every request once it is reached;
	/// ACTIVE is the only state whose entry runs any work.
	/// </summary>
	private enum StoreState {
		INACTIVE,
		PENDING,
		ACTIVE,
		HIDDEN
	}

	/// <summary>
	/// The field starts at INACTIVE, the enum default, so a first request for INACTIVE does
	/// nothing, since ChangeCatalogueState skips unchanged states.
	/// </summary>
	private enum IAPInitialisationState {
		INACTIVE,
		MISSED_PURCHASES, 
		LOADING_CATALOGUE,
		REDEEMING_VOUCHERS,
		ERROR,
		INITIALISED
	}
	private const string k_uiRoot = "StorefrontUI";
	private const string k_storeIconName = "Background/StoreIcon";

	private const string k_scrollRectName = "ScrollList";
	private const string k_storefrontElementPath = "Storefront/StorefrontElement";

	private const string k_storefrontPriorityElementLeft = "StorefrontPriorityElementLeft";
	private const string k_storefrontPriorityElementRight = "StorefrontPriorityElementRight";

	private const string k_loadingBarName = "Loading";
	private const string k_hideableObjectName = "StorefrontUI";
	private const string k_loadingAnimName = "LoadingAnim";

	private const string k_priorityCustomTextNameLeft = "StorefrontUI/Background/RibbonBGLeft/CustomText";
	private const string k_priorityCustomTextNameRight = "StorefrontUI/Background/RibbonBGRight/CustomText";

	/// <summary>
	/// Item height is the scroll rect's height divided by this count; for example, an 800 unit tall
	/// list gives 200 unit items.
	/// </summary>
	private const int k_numItemsVisible = 4;

	private const float k_debugMessageDuration = 3.0f;

	private const float k_priorityProductBounceTime = 0.1f;
	private const float k_priorityProductShakeStrength = 0.1f;
	private const int k_priorityProductShakeVibrato = 1;

	private const float k_panelSlideDuration = 0.5f;
	private const float k_priorityPanelEntryBounceDuration = 0.3f;

	private GameObject m_storefrontUIRoot;
	private GameObject m_storeIcon;

	private GameObject m_elementPrefab;

	private GameObject m_priorityInsertLeft;
	private GameObject m_priorityInsertRight;

	private TMPro.TextMeshProUGUI m_priorityLeftCustomText;
	private TMPro.TextMeshProUGUI m_priorityRightCustomText;

	private IAPSystem m_purchaseSystem;

	private GameObject m_loadingBar;
	private TMPro.TMP_Text m_loadingText;

	private UIRectScrollController m_scrollController;

	private HideableObject m_hideable;
	private LoadingAnimController m_loadingAnimController;
	private BlurImageController m_blurController;

	private StoreState m_storeState = StoreState.PENDING;

	private Purchasable[] m_catalogue;

	/// <summary>
	/// InitScrollRectAsync clears this when it starts and sets it again once the list has its
	/// prefab; OnCatalogueInitialised checks it so that activation waits for the list.
	/// </summary>
	private bool m_isScrollInitialised = true;
	private GleamAnimator m_gleamController;

	private IAPInitialisationState m_iapInitialisationState;

	private void Awake() {
		FindReferences();
	}

	private void Start() {
		m_loadingBar.SetActive(false);

		IAPSystem.OnCatalogueFetchSuccess += OnFetchSuccess;
		IAPSystem.OnCatalogueFetchFail += OnFetchFailed;

		m_scrollController.OnElementChanged += HandleOnElementChanged;

		StartCoroutine(InitScrollRectAsync(k_storefrontElementPath));
		// SetUpdate(true) makes the tween run on unscaled time, so it still plays while
		// Time.timeScale is zero.
		m_storefrontUIRoot.transform.DOLocalMoveX(0, k_panelSlideDuration).SetEase(Ease.OutBack).SetUpdate(true);
	}

	private IEnumerator InitScrollRectAsync(string in_scrollElementPath) {
		m_isScrollInitialised = false;
		GameObject itemPrefab = null;

		// The load callback stores the prefab in the local that the following lines resize.
		yield return StartCoroutine(AssetBundleLoaderSystem.LoadResourceAsync<GameObject>(in_scrollElementPath, ".prefab", (in_loadedAsset) => {
			itemPrefab = in_loadedAsset;
		}));

		Vector2 newSizeDelta = itemPrefab.GetComponent<RectTransform>().sizeDelta;
		newSizeDelta.y = m_scrollController.GetComponent<RectTransform>().rect.height / k_numItemsVisible;
		// The loaded prefab's own RectTransform is resized, so every list item built from it
		// shares this height.
		itemPrefab.GetComponent<RectTransform>().sizeDelta = newSizeDelta;

		yield return null;

		// A store dismissed during loading is HIDDEN, and then the list is left
		// uninitialised.
		if(m_storeState != StoreState.HIDDEN)
		{
			// A store dismissed during loading is already HIDDEN, so its list is left without a
			// prefab.
			m_scrollController.Init(itemPrefab);

			//Disable the scrol controller until it has received some content.
			m_scrollController.Deactivate();
			m_isScrollInitialised = true;

			// This is one of the two paths to ACTIVE; it covers a catalogue that finished before
			// the list was ready.
			if(m_iapInitialisationState == IAPInitialisationState.INITIALISED && m_catalogue != null)
			{
				ChangeStoreState(StoreState.ACTIVE);
			}
		}
	}

	/// <summary>
	/// Called through the scroll controller's OnElementChanged event, this refills the element from
	/// m_catalogue at the given index and hides the divider only at index 0. Because the list count
	/// excludes the priority items moved to the array's tail, the indices reach only the
	/// non-priority items.
	/// </summary>
	private void HandleOnElementChanged(RectTransform in_element, int in_index) {
		if(m_catalogue == null || m_catalogue.Length == 0) {
			return;
		}

		StorefrontElementController storeElement = in_element.GetComponent<StorefrontElementController>();
		storeElement.Initialise(m_catalogue[in_index], in_index != 0);
		storeElement.SetPurchaseAttemptCallback(OnPurchaseAttempt);
	}

	private void FindReferences() {
		m_blurController = GetComponent<BlurImageController> ();

		Maybe<UIRectScrollController> scrollMaybe = GameObjectUtils.FindComponentFromChildObject<UIRectScrollController>(gameObject, k_scrollRectName);
		m_scrollController = scrollMaybe.GetValue();

		m_elementPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_storefrontElementPath, ".prefab");

		Maybe<GameObject> loadingMaybe = GameObjectUtils.FindChildByName(gameObject, k_loadingBarName);
		m_loadingBar = loadingMaybe.GetValue();
		m_loadingText = m_loadingBar.GetComponentInChildren<TMPro.TMP_Text>();

		var hideableMaybe = GameObjectUtils.FindComponentFromChildObject<HideableObject>(gameObject, k_hideableObjectName);
		m_hideable = hideableMaybe.GetValue();

		var animMaybe = GameObjectUtils.FindComponentFromChildObject<LoadingAnimController>(gameObject, k_loadingAnimName);
		m_loadingAnimController = animMaybe.GetValue();

		m_purchaseSystem = AppSingleton<IAPSystem>.GetInstance();

		m_priorityInsertLeft = GameObjectUtils.FindChildByName(gameObject, k_storefrontPriorityElementLeft).GetValue();
		m_priorityInsertRight = GameObjectUtils.FindChildByName(gameObject, k_storefrontPriorityElementRight).GetValue();

		Transform root = transform.FindChild (k_uiRoot);
		m_storefrontUIRoot = root.gameObject;

		Transform storeIcon = m_storefrontUIRoot.transform.FindChild(k_storeIconName);
		m_storeIcon = storeIcon.gameObject;

		Transform priorityLeft = gameObject.transform.FindChild(k_priorityCustomTextNameLeft);
		m_priorityLeftCustomText = priorityLeft.gameObject.GetComponent<TMPro.TextMeshProUGUI>();

		Transform priorityRight = gameObject.transform.FindChild(k_priorityCustomTextNameRight);
		m_priorityRightCustomText = priorityRight.gameObject.GetComponent<TMPro.TextMeshProUGUI>();

		// The ribbon backings and priority inserts start hidden; ExtractAndInitPriorityProducts
		// and the ACTIVE state switch them on once there is data.
		Transform parent = m_priorityLeftCustomText.transform.parent;
		parent.gameObject.SetActive(false);
		parent = m_priorityRightCustomText.transform.parent;
		parent.gameObject.SetActive(false);

		m_priorityInsertLeft.SetActive(false);
		m_priorityInsertRight.SetActive(false);

		m_gleamController = GetComponent<GleamAnimator> ();
	}

	public void OnShow() {
		m_hideable.Show();
		m_blurController.ShowBlur (true);

		// Starts the catalogue sequence, which then advances through message box callbacks and
		// IAPSystem events.
		ChangeCatalogueState(IAPInitialisationState.MISSED_PURCHASES);

		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.STORE_VISIT);
		AppSingleton<AnalyticsEventSystem>.GetInstance().PushToUIStack(AnalyticsEventSystem.UIScreen.STORE);

        AppSingleton<MilenorInitSystem>.GetInstance().SetForceUpdate(true);

		// Loops forever as a yoyo, rocking the icon 20 degrees about its local z axis and back
		// over 1.5 second legs on unscaled time.
		m_storeIcon.transform.DORotate(new Vector3(0, 0, 20f), 1.5f, RotateMode.LocalAxisAdd).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
		m_gleamController.Play();
	}

	public void OnGainFocus() { }
	public void OnLoseFocus() { }

	public bool AllowDismissal() {
		return true;
	}

	public bool AllowShow() {
		return true;
	}

	public void OnDismiss() {
		// The guard stops a second dismissal from repeating the slide-out and scheduling a second
		// destroy.
		if(m_storeState == StoreState.HIDDEN) {
			return;
		}

		ChangeStoreState(StoreState.HIDDEN);

		AppSingleton<AnalyticsEventSystem>.GetInstance().SelectivelyPopUIStack(AnalyticsEventSystem.UIScreen.STORE);
        AppSingleton<MilenorInitSystem>.GetInstance().SetForceUpdate(false);

		// Slides the panel 1.5 screen widths to the left; CloseAfterDelay is scheduled after the
		// same duration, so the store is destroyed once the slide ends.
		Tweener tweener = m_storefrontUIRoot.transform.DOLocalMoveX(-Screen.width * 1.5f, k_panelSlideDuration).SetEase(Ease.InBack).SetUpdate(true);
		m_blurController.ShowBlur(false);
		m_gleamController.Stop();

		StartCoroutine(CoroutineUtils.Schedule(k_panelSlideDuration, CloseAfterDelay));

		if (SceneSingleton<UIMapHudController>.GetInstance() != null) {
			SceneSingleton<UIMapHudController>.GetInstance().ResetButtonStun();
		}
	}

	private void ChangeStoreState(StoreState in_newState) {
		// Once HIDDEN is set, a late catalogue or list callback cannot reactivate a store that is
		// being dismissed.
		if(m_storeState == in_newState || m_storeState == StoreState.HIDDEN) {
			return;
		}

		m_storeState = in_newState;
		switch(m_storeState) {
			case StoreState.ACTIVE:
				//Scale in the priority elements
				m_priorityInsertLeft.transform.parent.DOScale(Vector3.one, k_priorityPanelEntryBounceDuration).SetEase(Ease.InOutBounce).OnComplete(() => {
					m_priorityInsertRight.transform.parent.DOScale(Vector3.one, k_priorityPanelEntryBounceDuration).SetEase(Ease.InOutBounce);
					});

				//Check for priority custom text and bounce them too
				if(m_priorityRightCustomText.text != string.Empty)
				{
					(m_priorityLeftCustomText.transform.parent).gameObject.SetActive(true);
					(m_priorityRightCustomText.transform.parent).gameObject.SetActive(true);
					m_priorityLeftCustomText.transform.parent.localScale = Vector3.zero;
					m_priorityRightCustomText.transform.parent.localScale = Vector3.zero;
					m_priorityLeftCustomText.transform.parent.DOScale(Vector3.one, k_priorityPanelEntryBounceDuration).SetEase(Ease.InOutBounce).OnComplete(() => {
						m_priorityRightCustomText.transform.parent.DOScale(Vector3.one, k_priorityPanelEntryBounceDuration).SetEase(Ease.InOutBounce);
					});	
				}
				else if(m_priorityLeftCustomText.text != string.Empty)
				{
					(m_priorityLeftCustomText.transform.parent).gameObject.SetActive(true);
					m_priorityLeftCustomText.transform.parent.localScale = Vector3.zero;
					m_priorityLeftCustomText.transform.parent.DOScale(Vector3.one, k_priorityPanelEntryBounceDuration).SetEase(Ease.InOutBounce);	
				}

				m_scrollController.Activate();
				// The focus index is half the whole catalogue array, priority items included; for
				// example, 7 items give index 3. The small downward velocity then sets the list
				// moving.
				m_scrollController.FocusOnIndex((m_catalogue.Length > 0) ? m_catalogue.Length / 2 : 0);
				m_scrollController.AddVelocity(new Vector2(0, -10f));
	
				break;

			default:
				break;
		}
	}

	private void ChangeCatalogueState(IAPInitialisationState in_newState) {
		// A state requested twice runs its work only once; a retry that goes from ERROR to
		// LOADING_CATALOGUE is a change, so the catalogue is requested again.
		if(m_iapInitialisationState == in_newState) {
			return;
		}

		m_iapInitialisationState = in_newState;

		switch(m_iapInitialisationState) {
			case IAPInitialisationState.MISSED_PURCHASES:
				DisplayMissedPurchases();
				break;

			case IAPInitialisationState.LOADING_CATALOGUE:
				ShowLoadingBar(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("IAP_LOADING_STORE"));
				m_purchaseSystem.RequestCatalogue();
				break;

			case IAPInitialisationState.REDEEMING_VOUCHERS:
				ShowLoadingBar(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("IAP_CHECKING_PURCHASES"));
				RedeemVouchers();
				break;

			case IAPInitialisationState.INITIALISED:
				OnCatalogueInitialised();
				break;

			case IAPInitialisationState.ERROR:
				HideLoadingBar();
				break;

			case IAPInitialisationState.INACTIVE:
				HideLoadingBar();
				Hide();
				break;
		}
	}

	private void RedeemVouchers() {
		// INITIALISED follows at once when nothing was redeemed, and otherwise only after OK is
		// pressed on the box that lists the redeemed items.
		m_purchaseSystem.RedeemUnclaimedVouchers((redeemed) => {
			bool hasRedeemedItems = false;

			if(redeemed != null && redeemed.Count > 0) {
				hasRedeemedItems = true;
			}

			if(hasRedeemedItems) {		
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("REDEEMED_PURCHASES_TEXT"));
				// The box text is the localised heading followed by each redeemed entry on its own
				// line.
				for(int index = 0; index < redeemed.Count; index++) {
					stringBuilder.Append(redeemed[index]);
					stringBuilder.Append("\n");
				}

				HideLoadingBar();

				AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox(stringBuilder.ToString(), 
					AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OKAY"), () => {
						ChangeCatalogueState(IAPInitialisationState.INITIALISED);
				}, true);

				//Clean up just in case.
				m_purchaseSystem.ResetPendingPurchase();
			}else {
				ChangeCatalogueState(IAPInitialisationState.INITIALISED);
			}
		});
	}

	/// <summary>
	/// Does nothing when the scene has no PopupManager.
	/// </summary>
	public void Hide() {
		if(SceneSingleton<PopupManager>.GetInstance() != null) {
			SceneSingleton<PopupManager>.GetInstance().DismissPopup (this);
		}
	}

	private void CloseAfterDelay() {
		m_hideable.Hide();
		SceneSingleton<StorefrontUISystem>.GetInstance().DestroyStore();
	}

	private void DisplayMissedPurchases() {
		var state = m_purchaseSystem.GetPendingPurchaseState();
		string item = m_purchaseSystem.GetPendingPurchaseInfo();

		// Both message boxes share this action, so after OK the pending purchase is cleared and
		// the catalogue request begins; any other pending state goes straight to the request
		// without a box.
		Action action = () => {
			m_purchaseSystem.ResetPendingPurchase();
			ChangeCatalogueState(IAPInitialisationState.LOADING_CATALOGUE);
		};
		switch(state) {
			case IAPSystem.PendingPurchaseState.SUCCESS:
				HideLoadingBar();
				string uv = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PREVIOUS_PURCHASE_COMPLETE_TEXT");
				// The pending item's info fills the item placeholder in the localised text.
				uv = NamedFormatter.Inject(uv, "item", item);
				AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox(uv, 
					AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OKAY"), action, true);
				break;

			case IAPSystem.PendingPurchaseState.FAIL:
				HideLoadingBar();
				uv = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PREVIOUS_PURCHASE_FAILED_TEXT");
				uv = NamedFormatter.Inject(uv, "item", item);
				AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox(uv, 
					AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OKAY"), action, true);
				break;

			default:
				ChangeCatalogueState(IAPInitialisationState.LOADING_CATALOGUE);
				break;
		}
	}

	public void OnPurchaseAttempt(Purchasable in_purchasable) {
		// A visible loading bar means another request is running, and a pending state other than
		// NONE means an earlier purchase is unresolved; in either case the press is dropped.
		if(!m_loadingBar.activeSelf && m_purchaseSystem.GetPendingPurchaseState() == IAPSystem.PendingPurchaseState.NONE) {
			ShowLoadingBar(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("IAP_PURCHASING"));
			m_purchaseSystem.RequestPurchase(in_purchasable);
		}
	}

	public void OnFetchSuccess(List<Purchasable> in_catalogue) {
		// An empty or null catalogue leaves m_catalogue unset, so OnCatalogueInitialised never
		// activates the store, yet voucher redemption still runs below.
		if(in_catalogue == null || in_catalogue.Count <= 0) {
			ChangeStoreState(StoreState.INACTIVE);

			m_scrollController.Deactivate();
		} else {
			// Sorting by uiOrder sets the list order; ExtractAndInitPriorityProducts then moves up
			// to two priority items to the tail, and the list is given the count without them.
			List <Purchasable> sortedCatalogue = in_catalogue
				.OrderBy(o=>o.GetIAP().uiOrder)
				.ToList();

			//Filter the priority items out of the catalogue
			int priorityItemAmount = ExtractAndInitPriorityProducts(ref sortedCatalogue);

			//Convert our sortedCatalogue back down to an array for faster access.
			m_catalogue = sortedCatalogue.ToArray();

			m_scrollController.SetNumberElements(m_catalogue.Length - priorityItemAmount);
		}

		ChangeCatalogueState(IAPInitialisationState.REDEEMING_VOUCHERS);
	}

	/// <summary>
	/// Finds the two lowest promoPriority values in one pass, binds them to the right and left
	/// inserts, and moves each to the end of the list. With priorities [5,2,7,1], first ends at
	/// index 3 with 1 and second at index 1 with 2. Moving the second gives [5,7,1,2] and shifts
	/// firstIndex to 2, moving the first gives [5,7,2,1], and 2 is returned. The strict comparisons
	/// mean an item with promoPriority int.MaxValue is never chosen, and on ties the earlier index
	/// becomes first.
	/// </summary>
	private int ExtractAndInitPriorityProducts(ref List<Purchasable> out_catalogue) {
		int first = int.MaxValue;
		int second = int.MaxValue;

		int firstIndex = -1;
		int secondIndex = -1;

		//Isolate the top 2 items
		for (int i = 0; i < out_catalogue.Count; i++)
		{
			var currentIAP = out_catalogue[i].GetIAP();
			int checkPriority = currentIAP.promoPriority;
			if (checkPriority < first)
			{
				// A new lowest value pushes the previous lowest down to second before taking its
				// place.
				secondIndex = firstIndex;
				second = first;

				firstIndex = i;
				first = checkPriority;
				continue;
			}

			if(checkPriority < second)
			{
				secondIndex = i;
				second = checkPriority;
			}
		}

		//If we've got a second priority product, initialise it.
		if(secondIndex > -1) {
			m_priorityInsertRight.SetActive(true);
			StorefrontElementController storeElement = m_priorityInsertRight.GetComponent<StorefrontElementController>();
			storeElement.Initialise(out_catalogue[secondIndex], false);
			storeElement.SetPurchaseAttemptCallback(OnPurchaseAttempt);

			Purchasable item = out_catalogue[secondIndex];
			out_catalogue.Remove(item);
			out_catalogue.Add(item);
			// Removing the second item shifts every later item down by one, so a first index
			// beyond it must follow.
			if(firstIndex > secondIndex) {
				firstIndex--;
			}

			// Banner text stays empty when the IAP has none, because the ACTIVE state tests these
			// texts for emptiness to choose which ribbons to show.
			m_priorityRightCustomText.text = (item.GetIAP().bannerText == string.Empty) ? string.Empty : AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText(item.GetIAP().bannerText);
		}

		if(firstIndex > -1) {
			m_priorityInsertLeft.SetActive(true);
			StorefrontElementController storeElement = m_priorityInsertLeft.GetComponent<StorefrontElementController>();
			storeElement.Initialise(out_catalogue[firstIndex], false);
			storeElement.SetPurchaseAttemptCallback(OnPurchaseAttempt);

			Purchasable item = out_catalogue[firstIndex];
			out_catalogue.Remove(item);
			out_catalogue.Add(item);
			m_priorityLeftCustomText.text = (item.GetIAP().bannerText == string.Empty) ? string.Empty : AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText(item.GetIAP().bannerText);
		}

		//Return how many elements we've extracted.
		if(secondIndex > -1) {
			return 2;
		}else if(firstIndex > -1) {
			return 1;
		} else {
			return 0;
		}
	}

	public void OnFetchFailed(string in_error) {
		ChangeStoreState(StoreState.INACTIVE);

		m_scrollController.Deactivate();
		ChangeCatalogueState(IAPInitialisationState.ERROR);

		HideLoadingBar();
		LogUtils.WarningLog("StorefrontUIController::OnFetchFailed - " + in_error);
		// The box offers a retry, which requests the catalogue again, or Hide, which dismisses the
		// popup.
		AppSingleton<MessageBoxSystem>.GetInstance().RequestTwoButtonsMessageBox(AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("ERROR_NO_SERVER_ACCESS"), 
			AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("RETRY_TEXT"), () => {
				ChangeCatalogueState(IAPInitialisationState.LOADING_CATALOGUE);
		}, Hide, false);
		
	}

	/// <summary>
	/// This is the second path to ACTIVE; activation waits here until the list prefab is ready and
	/// a catalogue has been stored.
	/// </summary>
	private void OnCatalogueInitialised() {
		HideLoadingBar();

		if(m_isScrollInitialised && m_catalogue != null) {
			ChangeStoreState(StoreState.ACTIVE);
		}
	}

	public void ShowLoadingBar(string in_message) {
		if(m_loadingBar != null) {
			m_loadingBar.SetActive(true);
			m_loadingAnimController.Activate();
			m_loadingText.text = in_message;
		}
	}

	public void HideLoadingBar() {
		if(m_loadingBar != null) {
			m_loadingBar.SetActive(false);
		}
	}

	private void OnDestroy() {
		if(m_purchaseSystem != null) {
			// These IAPSystem events are static, so handlers left attached would keep calling into
			// this destroyed store.
			IAPSystem.OnCatalogueFetchSuccess -= OnFetchSuccess;
			IAPSystem.OnCatalogueFetchFail -= OnFetchFailed;
		}

		if(m_scrollController != null)
		{
			m_scrollController.OnElementChanged -= HandleOnElementChanged;
		}
	}

	public bool HandleBackButtonPress()
	{
		return false;
	}
}
