/*
 * Purchase contract: Init with an IAPSystem, request the catalogue or a purchase, redeem vouchers
 * into a string list, and fetch timed or event sale items as Maybe.
 */
using Rcs;
using System.Collections.Generic;

public interface IPurchaseSystem
{
	void Init( Rcs.ServiceManager in_serviceManager, IAPSystem in_iapSystem );

	void RequestCatalogue();
	void RequestPurchase(Purchasable in_purchasable);
	void OnServiceManagerChanged( Rcs.ServiceManager in_serviceManager );
	void RedeemUnclaimedVouchers( System.Action<List<string>> in_completeDelegate);
	Maybe<SalePurchasable> TryGetTimedSaleItem();
    Maybe<SalePurchasable> TryGetEventSaleItem();
}
