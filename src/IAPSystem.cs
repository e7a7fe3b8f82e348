using System;
using System.Collections.Generic;
using Rcs;
using Rcs.Payment;

/// <summary>
/// In-app purchases through the Rcs payment service: fetches the store catalogue, matches it with
/// the IAP economy data, buys products and hands out their payouts. The outcome of the latest
/// purchase stays pending until the UI has shown it and calls ResetPendingPurchase. Results go out
/// through the static events, which the store screens subscribe to.
/// </summary>
public class IAPSystem : AppSingleton<IAPSystem>, IMilenorSystem
{
    public enum PendingPurchaseState
    {
        NONE,
        PENDING,
        SUCCESS,
        FAIL
    }

    /// <summary>
    /// Picks the message the player is shown for a failed purchase.
    /// </summary>
    public enum PurchaseFailUserMessageType
    {
        REDEEM_ERROR,
        BUSY,
        PURCHASES_DISABLED,
        CANT_CONNECT,
        CANCELLED,
        PAYMENT_ERROR,
        PRODUCT_ERROR,
        UNKNOWN_ERROR
    }

    public static event Action<List<Purchasable>> OnCatalogueFetchSuccess;
    public static event Action<string> OnCatalogueFetchFail;
    public static event Action<Purchasable> OnPurchaseSuccess;
    public static event Action<string, PurchaseFailUserMessageType> OnPurchaseFail;

    private ServicePayment m_payment = null;
    private CatalogProducts m_storeProducts = new CatalogProducts();
    private List<Purchasable> m_catalogue = new List<Purchasable>();
    private SalePurchasable m_currentSalePurchasable = null;
    private PendingPurchaseState m_pendingPurchaseState = PendingPurchaseState.NONE;
    private Purchasable m_pendingPurchase = null;

    public void Init(ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        OnServiceManagerChanged(in_serviceManager);
        in_completeDelegate();
    }

    public void InitPostSession(ServiceManager in_serviceManager, Action in_completeDelegate)
    {
        in_completeDelegate();
    }

    public void OnLocalUserChanged(string in_accountId, LocalUserSystem.AccountStatus in_status)
    {
    }

    public void OnServiceManagerChanged(ServiceManager in_serviceManager)
    {
        m_payment = (in_serviceManager != null) ? in_serviceManager.GetServicePayment() : null;
    }

    /// <summary>
    /// Answers through OnCatalogueFetchSuccess with the active products of the main catalogue
    /// that the store sells, or through OnCatalogueFetchFail.
    /// </summary>
    public void RequestCatalogue()
    {
        if (m_payment == null)
        {
            RaiseCatalogueFetchFail("No payment service");
            return;
        }

        m_payment.FetchCatalog(
            (CatalogProducts in_products) =>
            {
                m_storeProducts = in_products;
                m_catalogue = IAPEconomyMetadata.FilterMainCatalogue(in_products);
                if (OnCatalogueFetchSuccess != null)
                {
                    OnCatalogueFetchSuccess(m_catalogue);
                }
            },
            (ServicePayment.ErrorCode in_errorCode) =>
            {
                RaiseCatalogueFetchFail(in_errorCode.ToString());
            });
    }

    /// <summary>
    /// Only one purchase runs at a time; a second one while another is pending fails as BUSY.
    /// </summary>
    public void RequestPurchase(Purchasable in_purchasable)
    {
        if (m_pendingPurchaseState != PendingPurchaseState.NONE)
        {
            RaisePurchaseFail("A purchase is already pending", PurchaseFailUserMessageType.BUSY);
            return;
        }

        if (m_payment == null)
        {
            RaisePurchaseFail("No payment service", PurchaseFailUserMessageType.CANT_CONNECT);
            return;
        }

        m_pendingPurchase = in_purchasable;
        m_pendingPurchaseState = PendingPurchaseState.PENDING;

        m_payment.Purchase(in_purchasable.GetId(),
            (string in_productId) =>
            {
                AwardPurchase(in_purchasable);
                m_pendingPurchaseState = PendingPurchaseState.SUCCESS;
                if (OnPurchaseSuccess != null)
                {
                    OnPurchaseSuccess(in_purchasable);
                }
            },
            (ServicePayment.ErrorCode in_errorCode) =>
            {
                m_pendingPurchaseState = PendingPurchaseState.FAIL;
                RaisePurchaseFail(in_errorCode.ToString(), in_errorCode == ServicePayment.ErrorCode.ErrorNotPaid ? PurchaseFailUserMessageType.PAYMENT_ERROR
                    : in_errorCode == ServicePayment.ErrorCode.ErrorInvalidParameters ? PurchaseFailUserMessageType.PRODUCT_ERROR
                    : PurchaseFailUserMessageType.UNKNOWN_ERROR);
            });
    }

    public PendingPurchaseState GetPendingPurchaseState()
    {
        return m_pendingPurchaseState;
    }

    /// <summary>
    /// The name of the product last bought or tried, or empty.
    /// </summary>
    public string GetPendingPurchaseInfo()
    {
        return (m_pendingPurchase != null) ? m_pendingPurchase.GetName() : string.Empty;
    }

    public void ResetPendingPurchase()
    {
        m_pendingPurchaseState = PendingPurchaseState.NONE;
        m_pendingPurchase = null;
    }

    /// <summary>
    /// Hands out products that were paid for but not yet delivered, and answers with their names;
    /// null when the service cannot be asked.
    /// </summary>
    public void RedeemUnclaimedVouchers(Action<List<string>> in_completeDelegate)
    {
        if (m_payment == null)
        {
            in_completeDelegate(null);
            return;
        }

        m_payment.FetchUnclaimedVouchers(
            (StringList in_productIds) =>
            {
                List<string> redeemed = new List<string>();
                for (int i = 0; i < in_productIds.Count; ++i)
                {
                    Purchasable purchasable = m_catalogue.Find(element => element.GetId() == in_productIds[i]);
                    if (purchasable != null)
                    {
                        AwardPurchase(purchasable);
                        redeemed.Add(purchasable.GetName());
                    }
                    else
                    {
                        LogUtils.WarningLog("IAPSystem::RedeemUnclaimedVouchers - unknown product " + in_productIds[i]);
                    }
                }
                in_completeDelegate(redeemed);
            },
            (ServicePayment.ErrorCode in_errorCode) =>
            {
                LogUtils.WarningLog("IAPSystem::RedeemUnclaimedVouchers - " + in_errorCode);
                in_completeDelegate(null);
            });
    }

    /// <summary>
    /// The active timed sale, if the store sells its product. Read after a catalogue fetch.
    /// </summary>
    public Maybe<SalePurchasable> TryGetTimedSaleItem()
    {
        Maybe<string> saleID = IAPEconomyMetadata.GetAvailableSaleID();
        if (!saleID.HasValue() || IAPEconomyMetadata.GetAvailableSaleType() != IAPEconomyMetadata.SaleType.TIMED)
        {
            return Maybe<SalePurchasable>.None();
        }

        IAPEconomyMetadata.TimedIAP timedIAP = Array.Find(IAPEconomyMetadata.GetTimedIAPs(), element => element.productId == saleID.GetValue());
        return (timedIAP != null) ? CreateSalePurchasable(timedIAP, timedIAP.expiryTime) : Maybe<SalePurchasable>.None();
    }

    /// <summary>
    /// The active event sale, if the store sells its product. Read after a catalogue fetch.
    /// </summary>
    public Maybe<SalePurchasable> TryGetEventSaleItem()
    {
        Maybe<string> saleID = IAPEconomyMetadata.GetAvailableSaleID();
        if (!saleID.HasValue() || IAPEconomyMetadata.GetAvailableSaleType() != IAPEconomyMetadata.SaleType.EVENT)
        {
            return Maybe<SalePurchasable>.None();
        }

        IAPEconomyMetadata.EventIAP eventIAP = Array.Find(IAPEconomyMetadata.GetEventIAPs(), element => element.productId == saleID.GetValue());
        Maybe<double> expiryTime = AppSingleton<SalesProgressSystem>.GetInstance().GetExpiryTimeForEventSale(saleID.GetValue());
        return (eventIAP != null && expiryTime.HasValue()) ? CreateSalePurchasable(eventIAP, expiryTime.GetValue()) : Maybe<SalePurchasable>.None();
    }

    public void UpdateCurrentSalePurchasable(SalePurchasable in_salePurchasable)
    {
        m_currentSalePurchasable = in_salePurchasable;
    }

    /// <summary>
    /// The sale last shown, or null.
    /// </summary>
    public SalePurchasable GetCurrentSalePurchasable()
    {
        return m_currentSalePurchasable;
    }

    private Maybe<SalePurchasable> CreateSalePurchasable(IAPEconomyMetadata.SaleIAP in_saleIAP, double in_expiryTime)
    {
        Product product = m_storeProducts.Find(element => element.GetId() == in_saleIAP.productId);
        return (product != null) ? Maybe<SalePurchasable>.Some(new SalePurchasable(product, in_saleIAP, in_expiryTime)) : Maybe<SalePurchasable>.None();
    }

    /// <summary>
    /// Adds every payout, over the inventory limits, counts a sale purchase against its limit and
    /// reports IAP_PURCHASED with the product id followed by type and amount pairs.
    /// </summary>
    private void AwardPurchase(Purchasable in_purchasable)
    {
        List<string> analyticsParams = new List<string>();
        analyticsParams.Add(in_purchasable.GetId());

        List<Payout> payouts = in_purchasable.GetIAP().m_payouts;
        for (int i = 0; i < payouts.Count; ++i)
        {
            AppSingleton<PlayerInventory>.GetInstance().AddItem(payouts[i].Type, payouts[i].Quantity, true);
            analyticsParams.Add(payouts[i].Type.ToString());
            analyticsParams.Add(payouts[i].Quantity.ToString());
        }

        if (in_purchasable is SalePurchasable)
        {
            AppSingleton<SalesProgressSystem>.GetInstance().InformSalePurchase(in_purchasable.GetId());
        }

        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.IAP_PURCHASED, analyticsParams.ToArray());
    }

    private void RaiseCatalogueFetchFail(string in_error)
    {
        LogUtils.WarningLog("IAPSystem::RequestCatalogue failed: " + in_error);
        if (OnCatalogueFetchFail != null)
        {
            OnCatalogueFetchFail(in_error);
        }
    }

    private void RaisePurchaseFail(string in_error, PurchaseFailUserMessageType in_messageType)
    {
        if (OnPurchaseFail != null)
        {
            OnPurchaseFail(in_error, in_messageType);
        }
    }
}
