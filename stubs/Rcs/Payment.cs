// Stand-in for the Rcs SDK's store (ServicePayment, and Rcs.Payment's Product and CatalogProducts). The catalogue
// holds the products that the host or a test adds to ServicePayment.Catalog (none by default), and the store
// answers unpaid: a purchase fails with ErrorNotPaid unless a test has set ServicePayment.PaymentsApproved.
using System.Collections.Generic;

namespace Rcs.Payment
{
    public class Product
    {
        private readonly string m_id;
        private readonly string m_name;
        private readonly string m_price;

        public Product(string in_id, string in_name, string in_price)
        {
            m_id = in_id;
            m_name = in_name;
            m_price = in_price;
        }

        public string GetId() { return m_id; }
        public string GetName() { return m_name; }
        /// <summary>The price as the store shows it, with its currency.</summary>
        public string GetPrice() { return m_price; }
    }

    public class CatalogProducts : List<Product>
    {
    }
}

namespace Rcs
{
    public class ServicePayment
    {
        public enum ErrorCode
        {
            ErrorNotPaid,
            ErrorInvalidParameters,
            ErrorOther
        }

        public delegate void CatalogCallback(Payment.CatalogProducts in_products);
        public delegate void PurchaseSuccessCallback(string in_productId);
        public delegate void ErrorCallback(ErrorCode in_errorCode);
        public delegate void VouchersCallback(StringList in_productIds);

        /// <summary>The products on sale; empty unless the host or a test adds some.</summary>
        public static Payment.CatalogProducts Catalog { get; } = new Payment.CatalogProducts();

        /// <summary>False: nothing is paid for. Only a test's own call sets it.</summary>
        public static bool PaymentsApproved { get; set; }

        public void FetchCatalog(CatalogCallback in_successCallback, ErrorCallback in_errorCallback)
        {
            Payment.CatalogProducts products = new Payment.CatalogProducts();
            products.AddRange(Catalog);
            if (in_successCallback != null) in_successCallback(products);
        }

        public void Purchase(string in_productId, PurchaseSuccessCallback in_successCallback, ErrorCallback in_errorCallback)
        {
            if (!Catalog.Exists(p => p.GetId() == in_productId))
            {
                if (in_errorCallback != null) in_errorCallback(ErrorCode.ErrorInvalidParameters);
            }
            else if (!PaymentsApproved)
            {
                if (in_errorCallback != null) in_errorCallback(ErrorCode.ErrorNotPaid);
            }
            else if (in_successCallback != null)
            {
                in_successCallback(in_productId);
            }
        }

        /// <summary>Products paid for but not yet handed out: none, as every purchase is settled at once.</summary>
        public void FetchUnclaimedVouchers(VouchersCallback in_successCallback, ErrorCallback in_errorCallback)
        {
            if (in_successCallback != null) in_successCallback(new StringList());
        }
    }
}
