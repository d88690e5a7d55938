/*
 * Adapts the Android billing plugin to IPaymentPlatform by turning its static events into
 * PaymentManager callbacks. Initialize subscribes the handlers and runs the manager's product
 * registration. InitStore then connects, OnBillingSetupFinished requests product details, and
 * OnRetrieveProducsFinished rebuilds the catalog and purchased-state dictionaries before reporting
 * the init result. A successful purchase goes to Consume for consumables and straight to
 * FinishTransaction otherwise, and a successful consume also ends in FinishTransaction, which
 * reports success and asks the manager to validate. Three flags track setup: handlers subscribed,
 * catalog loaded and connect in flight.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.PaymentSystem
{
    internal class PaymentAndroid : IPaymentPlatform
    {
        /// <summary>
        /// True once Initialize has run and at least one product retrieval has succeeded.
        /// </summary>
        public bool StoreInited
        {
            get { return _wasInitialized && _wasStoreInited; }
        }

        public ICollection<Product> Products
        {
            // Returns the dictionary's live value view, so callers see each later rebuild done in
            // OnRetrieveProducsFinished.
            get { return _products.Values; }
        }

        public PaymentAndroid(PaymentManager manager)
        {
            _manager = manager;

            _products = new Dictionary<string, Product>(256);
            _purchased = new Dictionary<string, bool>(256);

            // The plugin's public key is assigned at construction, ahead of the Connect call in
            // InitStore.
            AndroidNativeSettings.Instance.base64EncodedPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
        }

        public void Initialize()
        {
            // A second call is refused so the plugin events are never subscribed twice, which
            // would deliver each billing result to the handlers twice.
            if (_wasInitialized)
            {
                Debug.LogError("PaymentManager(Android): Error initialized!");
                return;
            }

            AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingSetupFinished;
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProducsFinished;
            AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
            AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;

            _manager.OnRegisterProductsCallback();

            _wasInitialized = true;
        }

        public void InitStore()
        {
            if (!_wasInitialized)
            {
                Debug.LogError("PaymentManager(Android): Error store initialized!");
                _manager.OnInitEndCallback(PaymentState.Fail);
                return;
            }

            if (!PaymentManager.VerifyConnection)
            {
                Debug.LogWarning("PaymentManager(Android): No internet connection!");
                _manager.OnInitEndCallback(PaymentState.NoInternetConnection);
                return;
            }

            // Returns silently while the catalog is loaded or a connect is in flight; the setup
            // and retrieval handlers clear _storeInitiated, so InitStore can be retried after a
            // failure.
            if (_wasStoreInited || _storeInitiated)
                return;

            AndroidInAppPurchaseManager.Client.Connect();
            _storeInitiated = true;
        }

        public void AddProduct(string sku, bool consumable)
        {
            // Only the SKU and consumable type are registered here; title, price and currency are
            // filled in from the store during retrieval.
            var product = new GoogleProductTemplate
            {
                SKU = sku,
                ProductType = consumable ? AN_InAppType.CONSUMABLE : AN_InAppType.NON_CONSUMABLE,
            };

            AndroidInAppPurchaseManager.Client.AddProduct(product);
        }

        public bool FindProduct(string sku, out Product product)
        {
            // Finds only products returned by the last retrieval, not every SKU given to
            // AddProduct.
            return _products.TryGetValue(sku, out product);
        }


        /// <summary>
        /// Restore works synchronously from the cached inventory, and each path calls
        /// OnRestoreBeginCallback before OnRestoreEndCallback.
        /// </summary>
        public void RestorePurchases()
        {
            if (!_wasInitialized || !_wasStoreInited)
            {
                _manager.OnRestoreBeginCallback();
                _manager.OnRestoreEndCallback(PaymentState.Fail);
                return;
            }

            if (!PaymentManager.VerifyConnection)
            {
                _manager.OnRestoreBeginCallback();
                _manager.OnRestoreEndCallback(PaymentState.NoInternetConnection);
                return;
            }

            _manager.OnRestoreBeginCallback();
            foreach (var product in _products)
            {
                var sku = product.Value.Sku;
                if (!AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(sku))
                    continue;

                // Owned non-consumables are reported at once as restored successes; owned
                // consumables are consumed instead, and their result arrives later through
                // OnProductConsumed with restored set to false.
                _purchased[sku] = true;
                if (!product.Value.Consumable)
                {
                    var result = new PaymentResult(sku, PaymentState.Success, restored: true, null);
                    _manager.OnPurchaseEndCallback(result);
                }
                else
                    AndroidInAppPurchaseManager.Client.Consume(sku);
            }
            // Success is reported once the loop ends, even while consume requests started inside
            // it are still pending.
            _manager.OnRestoreEndCallback(PaymentState.Success);
        }

        public bool IsPurchased(string sku)
        {
            bool isPurchased;
            // SKUs missing from the catalog count as not purchased.
            return _purchased.TryGetValue(sku, out isPurchased) && isPurchased;
        }

        public void Purchase(string sku)
        {
            if (!_wasInitialized || !_wasStoreInited)
            {
                _manager.OnPurchaseBeginCallback(sku);
                var result = new PaymentResult(sku, PaymentState.Fail, restored: false, null);
                _manager.OnPurchaseEndCallback(result);
                return;
            }

            // Connectivity is judged by the billing client's own connection here, not by
            // PaymentManager.VerifyConnection as in InitStore and RestorePurchases.
            if (!AndroidInAppPurchaseManager.Client.IsConnected)
            {
                _manager.OnPurchaseBeginCallback(sku);
                var result = new PaymentResult(sku, PaymentState.NoInternetConnection, restored: false, null);
                _manager.OnPurchaseEndCallback(result);
                return;
            }

            // Rejects SKUs outside the catalog and SKUs already marked purchased; a non-consumable
            // bought earlier stays true and fails here, while a consumable is reset to false by
            // OnProductConsumed and can be bought again.
            if (!_purchased.TryGetValue(sku, out var purchased) || purchased)
            {
                _manager.OnPurchaseBeginCallback(sku);
                var result = new PaymentResult(sku, PaymentState.Fail, restored: false, null);
                _manager.OnPurchaseEndCallback(result);
                return;
            }

            // The plugin purchase starts before OnPurchaseBeginCallback; the matching end callback
            // comes later from OnProductPurchased or OnProductConsumed.
            AndroidInAppPurchaseManager.Client.Purchase(sku);
            _manager.OnPurchaseBeginCallback(sku);
        }

        /// <summary>
        /// First step of the async init chain: on success it requests product details and leaves
        /// the init result to OnRetrieveProducsFinished; on failure it reports Fail and clears the
        /// in-flight flag so InitStore can retry.
        /// </summary>
        private void OnBillingSetupFinished(BillingResult result)
        {
            if (!result.IsSuccess)
            {
                Debug.LogErrorFormat("PaymentManager(Android): Error store initialized! [{0}]", result.Message);
                _manager.OnInitEndCallback(PaymentState.Fail);
                _storeInitiated = false;
                return;
            }

            AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
        }
        private void OnRetrieveProducsFinished(BillingResult result)
        {
            // Both dictionaries are cleared before the result is checked, so a failed retrieval
            // leaves an empty catalog.
            _products.Clear();
            _purchased.Clear();

            var state = PaymentState.Success;
            if (result.IsSuccess)
            {
                var inventory = AndroidInAppPurchaseManager.Client.Inventory;
                foreach (var p in inventory.Products)
                {
                    // Entries without original JSON are skipped and never enter the catalog.
                    if (string.IsNullOrEmpty(p.OriginalJson))
                        continue;

                    var product = new Product
                    {
                        Sku = p.SKU,
                        Name = p.Title,
                        Description = p.Description,
                        LocalizedPrice = p.LocalizedPrice,
                        Consumable = p.ProductType == AN_InAppType.CONSUMABLE,
                        PriceCurrencyCode = p.PriceCurrencyCode,
                        Price = p.Price,
                    };

                    // Dictionary.Add throws on a SKU repeated within one inventory; purchased
                    // state starts false and changes only through later purchase, restore or
                    // consume events.
                    _products.Add(product.Sku, product);
                    _purchased.Add(product.Sku, false);
                }

                _wasStoreInited = true;
            }
            else
            {
                Debug.LogErrorFormat("PaymentManager(Android): Error store initialized! [{0}]", result.Message);
                state = PaymentState.Fail;
            }

            // Reported on both paths, after which the in-flight flag is cleared so a later
            // InitStore can connect again.
            _manager.OnInitEndCallback(state);
            _storeInitiated = false;
        }
        private void OnProductPurchased(BillingResult response)
        {
            // A purchase for a SKU outside the catalog is reported as Fail, using the SKU from the
            // response.
            if (!_products.TryGetValue(response.Purchase.SKU, out var product))
            {
                var paymentResult = new PaymentResult(response.Purchase.SKU, PaymentState.Fail, restored: false, null);
                _manager.OnPurchaseEndCallback(paymentResult);
                return;
            }

            // This response code is checked before IsSuccess and reported as Cancel rather than
            // Fail.
            if (response.Response == -1005)
            {
                var paymentResult = new PaymentResult(response.Purchase.SKU, PaymentState.Cancel, restored: false, null);
                _manager.OnPurchaseEndCallback(paymentResult);
                return;
            }

            if (!response.IsSuccess)
            {
                var paymentResult = new PaymentResult(product.Sku, PaymentState.Fail, restored: false, null);
                _manager.OnPurchaseEndCallback(paymentResult);
                return;
            }

            // Marked purchased before consuming; OnProductConsumed sets it back to false, so a
            // consumable reads true only while its consume is pending.
            _purchased[product.Sku] = true;
            if (product.Consumable)
                AndroidInAppPurchaseManager.Client.Consume(product.Sku);
            else
                FinishTransaction(response.Purchase);
        }
        private void OnProductConsumed(BillingResult response)
        {
            if (!_products.TryGetValue(response.Purchase.SKU, out var product))
            {
                var paymentResult = new PaymentResult(response.Purchase.SKU, PaymentState.Fail, restored: false, null);
                _manager.OnPurchaseEndCallback(paymentResult);
                return;
            }

            // Reset before the success check, so even a failed consume leaves the SKU buyable
            // again through Purchase.
            _purchased[product.Sku] = false;

            if (!response.IsSuccess)
            {
                var paymentResult = new PaymentResult(product.Sku, PaymentState.Fail, restored: false, null);
                _manager.OnPurchaseEndCallback(paymentResult);
                return;
            }

            FinishTransaction(response.Purchase);
        }
        /// <summary>
        /// Builds the receipt from the purchase's signature, order id and token, reports success to
        /// the manager, then passes the same result to ValidatePurchase with the platform tag.
        /// </summary>
        private void FinishTransaction(GooglePurchaseTemplate purchase)
        {
            var receipt = new PaymentReceipt
            {
                ReceiptSignature = purchase.Signature,
                TransactionId = purchase.OrderId,
                Receipt = purchase.Token,
            };

            var paymentResult = new PaymentResult(purchase.SKU, PaymentState.Success, restored: false, receipt);
            _manager.OnPurchaseEndCallback(paymentResult);
            _manager.ValidatePurchase("google", paymentResult);
        }

        private readonly PaymentManager _manager;

        private readonly Dictionary<string, Product> _products;
        /// <summary>
        /// Holds one entry per cataloged SKU, true while the SKU is owned or its consume is
        /// pending.
        /// </summary>
        private readonly Dictionary<string, bool> _purchased;

        private bool _wasInitialized;
        private bool _wasStoreInited;
        /// <summary>
        /// True from InitStore's Connect until setup fails or retrieval finishes, and blocks
        /// overlapping connects.
        /// </summary>
        private bool _storeInitiated;
    }
}
