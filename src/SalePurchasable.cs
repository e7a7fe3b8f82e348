using Rcs.Payment;

/// <summary>
/// A product on sale for a limited time, with the sale entry of the economy data.
/// </summary>
public class SalePurchasable : Purchasable
{
    private IAPEconomyMetadata.SaleIAP m_saleIAP;
    private double m_expiryTime;

    /// <summary>
    /// in_expiryTime is a Unix time in seconds, as the server time gives it.
    /// </summary>
    public SalePurchasable(Product in_product, IAPEconomyMetadata.SaleIAP in_saleIAP, double in_expiryTime)
        : base(in_product, in_saleIAP)
    {
        m_saleIAP = in_saleIAP;
        m_expiryTime = in_expiryTime;
    }

    public IAPEconomyMetadata.SaleIAP GetSaleIAP()
    {
        return m_saleIAP;
    }

    public double GetExpirytime()
    {
        return m_expiryTime;
    }
}
