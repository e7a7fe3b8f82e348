using Rcs.Payment;

/// <summary>
/// A store product paired with the IAP entry of the economy data that says what it pays out.
/// </summary>
public class Purchasable
{
    private string m_id;
    private string m_name;
    private string m_price;
    private IAPEconomyMetadata.IAP m_IAP;

    public Purchasable(Product in_product, IAPEconomyMetadata.IAP in_IAP)
        : this(in_product.GetId(), in_product.GetName(), in_product.GetPrice(), in_IAP)
    {
    }

    /// <summary>
    /// For a product known only by id and price; its name is the id.
    /// </summary>
    public Purchasable(string in_id, string in_price, IAPEconomyMetadata.IAP in_IAP)
        : this(in_id, in_id, in_price, in_IAP)
    {
    }

    private Purchasable(string in_id, string in_name, string in_price, IAPEconomyMetadata.IAP in_IAP)
    {
        m_id = in_id;
        m_name = in_name;
        m_price = in_price;
        m_IAP = in_IAP;
    }

    public string GetId()
    {
        return m_id;
    }

    public string GetName()
    {
        return m_name;
    }

    /// <summary>
    /// The price as the store shows it, with its currency.
    /// </summary>
    public string GetPrice()
    {
        return m_price;
    }

    public IAPEconomyMetadata.IAP GetIAP()
    {
        return m_IAP;
    }
}
