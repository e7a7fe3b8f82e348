/*
 * Loads the storefront UI scene additively on demand and pushes its controller onto the popup
 * manager, or pushes a sales popup that already exists in the loaded scene. One state field tracks
 * which of the two is showing. Purchase success and failure events from the IAP system are
 * subscribed in Start and removed in OnRelease. Each handler hides the loading bar on whichever UI
 * is current and shows a one-button message box whose OK callback resets the pending purchase.
 * ShowStore and ShowSale only act from UNLOADED, so only one of them can open at a time, and
 * DestroyStore and OnSaleHide return the state to UNLOADED.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Responsible for loading the Storefront UI onto the map scene
/// </summary>
public class StorefrontUISystem : SceneSingleton<StorefrontUISystem>
{
    /// <summary>
    /// Scene loaded additively by LoadStore, so the map scene stays loaded underneath it.
    /// </summary>
    private const string k_storefrontUISceneName = "UIStorefront";
    /// <summary>
    /// Root object searched for once the store scene has loaded; DestroyStore destroys it as a
    /// whole.
    /// </summary>
    private const string k_storefrontRootObject = "StorefrontCanvas";
    /// <summary>
    /// Looked up in the scenes already loaded, not in the storefront scene, so ShowSale works
    /// without LoadStore.
    /// </summary>
    private const string k_salesRootName = "SalesCanvas";
    
    private GameObject m_storefrontRootObject = null;
    private StorefrontUIController m_storefrontUIController = null;
    private SalesUIController m_salesUIController = null;
    private IAPSystem m_purchaseSystem;

    /// <summary>
    /// One state is shared by the store and sales flows; any value other than UNLOADED counts as
    /// showing.
    /// </summary>
    private State m_currentState = State.UNLOADED;

    private enum State
    {
        UNLOADED,
        /// <summary>
        /// Held while the additive load runs, so repeated ShowStore calls cannot start a second
        /// load.
        /// </summary>
        LOADING,
        STOREFRONT,
        SALES,
    }

    #region Monobehaviour

    void Start()
    {
        // Cached so the message box callbacks can reset the pending purchase.
        m_purchaseSystem = AppSingleton<IAPSystem>.GetInstance();

        // These are static events, so the handlers stay attached until OnRelease removes them.
        IAPSystem.OnPurchaseSuccess += OnPurchaseSuccess;
        IAPSystem.OnPurchaseFail += OnPurchaseFailed;
    }

    #endregion

    public void ShowStore()
    {
        // In LOADING, STOREFRONT or SALES the call does nothing.
        if (m_currentState == State.UNLOADED)
        {
            StartCoroutine(LoadStore());
        }
    }

    public bool IsShowing()
    {
        // LOADING also returns true, so callers see the store as showing before its scene has
        // finished loading.
        return m_currentState != State.UNLOADED;
    }

    public void ShowSale()
    {
        // Find the SalesUIController instance in the current scene and cache it
        if(m_salesUIController == null)
        {
            // The controller is cached on the first call even when the state check below blocks
            // showing, and is reused on later calls.
            GameObject salesRootObj = GameObject.Find(k_salesRootName);
            m_salesUIController = salesRootObj.GetComponent<SalesUIController>();
        }

        if (m_currentState == State.UNLOADED)
        {
            // After this push the popup stays in SALES until OnSaleHide returns the state to
            // UNLOADED.
            SceneSingleton<PopupManager>.GetInstance().PushImmediate(m_salesUIController);
            m_currentState = State.SALES;
        }
    }

    public void OnSaleHide()
    {
        // Returning to UNLOADED lets ShowStore or ShowSale open again; the HUD button stun is
        // cleared only when a HUD instance exists.
        m_currentState = State.UNLOADED;

        if(SceneSingleton<UIMapHudController>.GetInstance() != null)
        {
            SceneSingleton<UIMapHudController>.GetInstance().ResetButtonStun();
        }
    }

    private IEnumerator LoadStore()
    {
        // Set before the load starts, so ShowStore calls made during the load are rejected.
        m_currentState = State.LOADING;

        AsyncOperation asyncOp = Application.LoadLevelAdditiveAsync(k_storefrontUISceneName);

        // Polls once per frame until the additive load reports done.
        while (!asyncOp.isDone)
        {
            yield return null;
        }

        // STOREFRONT is set before the lookups, so the purchase handlers and DestroyStore treat
        // the store as shown from this point on.
        m_currentState = State.STOREFRONT;
        // Find the StorefrontUIController instance in the current scene and cache it
        m_storefrontRootObject = GameObject.Find(k_storefrontRootObject);
        m_storefrontUIController = m_storefrontRootObject.GetComponent<StorefrontUIController>();

        // put it into the popup manager so the back button listener works
        SceneSingleton<PopupManager>.GetInstance().PushImmediate(m_storefrontUIController);

        yield break;
    }

    public void DestroyStore()
    {
        // During LOADING this does nothing and the state is kept, because the root object has not
        // yet been found.
        if (m_currentState == State.STOREFRONT && m_storefrontRootObject != null)
        {
            Destroy(m_storefrontRootObject);
            m_currentState = State.UNLOADED;
        }
    }

    /// <summary>
    /// Handler for IAPSystem.OnPurchaseFail. It hides the loading bar of the current UI, if any,
    /// maps the failure type to a localisation key and shows the text with an OK button.
    /// </summary>
    public void OnPurchaseFailed(string in_error, IAPSystem.PurchaseFailUserMessageType in_failMessageType)
    {
        LogUtils.WarningLog(string.Format("Purchase failed, error: {0}", in_error));

        // Hide the loading screen
        if (m_currentState == State.STOREFRONT && m_storefrontUIController != null)
        {
            m_storefrontUIController.HideLoadingBar();
        }
        else if (m_currentState == State.SALES && m_salesUIController != null)
        {
            m_salesUIController.HideLoadingBar();
        }

        string localisedMessage = string.Empty;

        // PAYMENT_ERROR, PRODUCT_ERROR, UNKNOWN_ERROR and any unlisted value all use the
        // PURCHASE_FAILED text.
        switch (in_failMessageType)
        {
            case IAPSystem.PurchaseFailUserMessageType.REDEEM_ERROR:
                localisedMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PURCHASE_REDEEM_ERROR");
                break;
            case IAPSystem.PurchaseFailUserMessageType.BUSY:
                localisedMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PURCHASE_BUSY");
                break;
            case IAPSystem.PurchaseFailUserMessageType.PURCHASES_DISABLED:
                localisedMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PURCHASES_DISABLED");
                break;
            case IAPSystem.PurchaseFailUserMessageType.CANT_CONNECT:
                localisedMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PURCHASE_CANT_CONNECT");
                break;
            case IAPSystem.PurchaseFailUserMessageType.CANCELLED:
                localisedMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PURCHASE_CANCELLED");
                break;
            case IAPSystem.PurchaseFailUserMessageType.PAYMENT_ERROR:
                localisedMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PURCHASE_FAILED");
                break;
            case IAPSystem.PurchaseFailUserMessageType.PRODUCT_ERROR:
                localisedMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PURCHASE_FAILED");
                break;
            case IAPSystem.PurchaseFailUserMessageType.UNKNOWN_ERROR:
            default:
                localisedMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PURCHASE_FAILED");
                break;
        }

        // This second log adds the failure type to the error text. The box is shown even when
        // neither the store nor the sales UI is current.
        LogUtils.WarningLog("StorefrontUISystem::OnPurchaseFailed - " + in_failMessageType + " - " + in_error);

        // Popup the message
        AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox(localisedMessage,
            AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OKAY"),
            () => { m_purchaseSystem.ResetPendingPurchase(); }, true);
    }

    /// <summary>
    /// Handler for IAPSystem.OnPurchaseSuccess. A popup is shown only while the store or the sales
    /// UI is current; otherwise nothing is shown and this code does not reset the pending purchase.
    /// </summary>
    public void OnPurchaseSuccess(Purchasable in_purchasable)
    {
        string localisedMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PURCHASE_COMPLETE_TEXT");
        // The "item" placeholder in the localised text is replaced with the purchased item's name.
        localisedMessage = NamedFormatter.Inject(localisedMessage, "item", in_purchasable.GetName());

        // Hide the loading screen - and show the success popup
        if (m_currentState == State.STOREFRONT && m_storefrontUIController != null)
        {
            m_storefrontUIController.HideLoadingBar();

            AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox(localisedMessage,
                AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OKAY"),
                () => { m_purchaseSystem.ResetPendingPurchase(); }, true);
        }
        else if (m_currentState == State.SALES && m_salesUIController != null)
        {
            m_salesUIController.HideLoadingBar();

            // For sales, the OK callback also hides the sales popup and refreshes the HUD sales
            // button after resetting the pending purchase.
            AppSingleton<MessageBoxSystem>.GetInstance().RequestOneButtonMessageBox(localisedMessage,
                AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OKAY"),
                () => 
                {
                    m_purchaseSystem.ResetPendingPurchase();
                    m_salesUIController.Hide(); 
                    SceneSingleton<UIMapHudController>.GetInstance().UpdateSalesButton();
                }, true);
        }
    }

    public override void OnRelease()
    {
        // m_purchaseSystem is assigned in Start just before the subscriptions, and that assignment
        // is what this check tests.
        if (m_purchaseSystem != null)
        {

            // Removing the handlers stops the static events from calling into this released
            // instance.
            IAPSystem.OnPurchaseSuccess -= OnPurchaseSuccess;
            IAPSystem.OnPurchaseFail -= OnPurchaseFailed;
        }
    }
}
