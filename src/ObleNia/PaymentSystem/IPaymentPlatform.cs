/*
 * Internal store contract for registering SKUs as consumable or not, initializing the store, and
 * finding, checking, buying or restoring products.
 */
using System.Collections.Generic;

namespace ObleNia.PaymentSystem
{
    interface IPaymentPlatform
    {
        bool StoreInited { get; }
        ICollection<Product> Products { get; }

        void Initialize();
        void InitStore();
        void RestorePurchases();
        void AddProduct(string sku, bool consumable);
        bool FindProduct(string sku, out Product product);
        bool IsPurchased(string sku);
        void Purchase(string sku);
    }
}
