/*
 * Adapts the iOS StoreKit plugin to IPaymentPlatform by turning its static events into
 * PaymentManager callbacks. Initialize subscribes the handlers and runs the manager's product
 * registration. InitStore calls LoadStore, and OnStoreKitInitComplete rebuilds the catalog and
 * purchased-state dictionaries before reporting the init result. Purchases and restores are
 * started on the plugin, and its transaction and restore events send the begin and end callbacks.
 * A purchased or restored transaction is parked in _paymentResult while the local receipt loads,
 * with one refresh-and-retry if it is missing. The manager then gets the result, the transaction
 * is finished, and it is validated if a receipt was loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.PaymentSystem
{
    internal class PaymentIOS : IPaymentPlatform
    {
        public bool StoreInited
        {
            // True once Initialize has run and at least one store load has succeeded.
            get { return _wasInitialized && _wasStoreInited; }
        }
        
        public ICollection<Product> Products
        {
            get { return _products.Values; }
        }
        
        public PaymentIOS(PaymentManager manager)
        {
            _manager = manager;

            _products = new Dictionary<string, Product>(256);
            _purchased = new Dictionary<string, bool>(256);
        }

        public void Initialize()
        {
            if (_wasInitialized)
            {
                Debug.LogError("PaymentManager(iOS): Error initialized!");
                return;
            }

            // Guarded by _wasInitialized, so each store handler is attached once; the receipt
            // events are subscribed per transaction instead.
            SA.IOSNative.StoreKit.PaymentManager.OnStoreKitInitComplete += OnStoreKitInitComplete;
            SA.IOSNative.StoreKit.PaymentManager.OnRestoreStarted += OnRestoreStarted;
            SA.IOSNative.StoreKit.PaymentManager.OnRestoreComplete += OnRestoreComplete;
            SA.IOSNative.StoreKit.PaymentManager.OnTransactionStarted += OnTransactionStarted;
            SA.IOSNative.StoreKit.PaymentManager.OnTransactionComplete += OnTransactionComplete;

            _manager.OnRegisterProductsCallback();

            _wasInitialized = true;
        }

        public void InitStore()
        {
            if (!_wasInitialized)
            {
                Debug.LogError("PaymentManager(iOS): Error store initialized!");
                _manager.OnInitEndCallback(PaymentState.Fail);
                return;
            }

            if (!PaymentManager.VerifyConnection)
            {
                Debug.LogError("PaymentManager(iOS): No internet connection!");
                _manager.OnInitEndCallback(PaymentState.NoInternetConnection);
                return;
            }

            // Returns silently while the catalog is loaded or a load is in flight;
            // OnStoreKitInitComplete clears _storeInitiated, so a later call can retry.
            if (_wasStoreInited || _storeInitiated)
                return;

            SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.LoadStore(false);
            _storeInitiated = true;
        }
        
        public void AddProduct(string sku, bool consumable)
        {
            // Only the id and consumable type are registered here; display name, price and
            // currency come with the store load.
            var product = new SA.IOSNative.StoreKit.Product
            {
                Id = sku,
                Type = consumable ? SA.IOSNative.StoreKit.ProductType.Consumable : SA.IOSNative.StoreKit.ProductType.Nonconsumable,
            };

            SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.AddProduct(product);
        }

        public bool FindProduct(string sku, out Product product)
        {
            return _products.TryGetValue(sku, out product);
        }

        /// <summary>
        /// Restore here is asynchronous: past the early exits, the plugin's OnRestoreStarted and
        /// OnRestoreComplete events send the begin and end callbacks, and each restored item
        /// arrives through OnTransactionComplete.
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
            
            SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.RestorePurchases();
        }
        
        public bool IsPurchased(string sku)
        {
            bool isPurchased; 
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
            
            if (!PaymentManager.VerifyConnection)
            {
                _manager.OnPurchaseBeginCallback(sku);
                var result = new PaymentResult(sku, PaymentState.NoInternetConnection, restored: false, null);
                _manager.OnPurchaseEndCallback(result);
                return;
            }
            
            var purchased = false;
            // Rejects SKUs outside the catalog and SKUs already owned; SecurePurchase keeps
            // consumables false, so only non-consumables are refused after purchase.
            if (!_purchased.TryGetValue(sku, out purchased) || purchased)
            {
                _manager.OnPurchaseBeginCallback(sku);
                var result = new PaymentResult(sku, PaymentState.Fail, restored: false, null);
                _manager.OnPurchaseEndCallback(result);
                return;
            }
            
            // No begin callback is sent on this path; OnTransactionStarted sends it when the
            // plugin starts the transaction.
            SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.BuyProduct(sku);
        }

        /// <summary>
        /// Records ownership only for cataloged SKUs: non-consumables become true, while
        /// consumables stay false and remain buyable.
        /// </summary>
        private void SecurePurchase(string sku)
        {
            Product product;
            if (!_products.TryGetValue(sku, out product))
                return;

            _purchased[sku] = !product.Consumable;
        }

        private void OnStoreKitInitComplete(SA.Common.Models.Result result)
        {
            // Both dictionaries are cleared before the result is checked, so a failed load leaves
            // an empty catalog.
            _products.Clear();
            _purchased.Clear();

            var state = PaymentState.Success;
            if (result.IsSucceeded)
            {
                var paymentManager = SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance;
                foreach (var p in paymentManager.Products)
                {
                    // Unavailable products are left out of the catalog, so FindProduct and
                    // Purchase treat them as unknown.
                    if (!p.IsAvailable)
                        continue;

                    var product = new Product
                    {
                        Sku = p.Id,
                        Name = p.DisplayName,
                        Description = p.Description,
                        LocalizedPrice = p.LocalizedPrice,
                        Consumable = p.Type == SA.IOSNative.StoreKit.ProductType.Consumable,
                        PriceCurrencyCode = p.CurrencyCode,
                        Price = p.Price,
                    };

                    // Dictionary.Add throws on a repeated id within one load; purchased state
                    // starts false until a transaction completes.
                    _products.Add(product.Sku, product);
                    _purchased.Add(product.Sku, false);
                }

                _wasStoreInited = true;
            }
            else
            {
                Debug.LogErrorFormat("PaymentManager(iOS): Error store initialized! [({0}) {1}]", result.Error.Code, result.Error.Message);
                state = PaymentState.Fail;
            }

            _manager.OnInitEndCallback(state);
            // Cleared after reporting on both paths, so InitStore can load again.
            _storeInitiated = false;
        }
        private void OnRestoreStarted()
        {
            _manager.OnRestoreBeginCallback();
        }
        private void OnRestoreComplete(SA.IOSNative.StoreKit.RestoreResult restoreResult)
        {
            // Only the overall outcome is reported here; individual restored items are handled in
            // OnTransactionComplete with the Restored state.
            if (!restoreResult.IsSucceeded)
            {
                _manager.OnRestoreEndCallback(PaymentState.Fail);
                return;
            }

            _manager.OnRestoreEndCallback(PaymentState.Success);
        }
        private void OnTransactionStarted(string purId)
        {
            _manager.OnPurchaseBeginCallback(purId);
        }
        private void OnTransactionComplete(SA.IOSNative.StoreKit.PurchaseResult response)
        {
            // Any state other than the three handled cases stays Fail.
            var paymentState = PaymentState.Fail;
            var isRestored = false;
            switch (response.State)
            {
                case SA.IOSNative.StoreKit.PurchaseState.Purchased:
                    SecurePurchase(response.ProductIdentifier);
                    paymentState = PaymentState.Success;
                    break;

                case SA.IOSNative.StoreKit.PurchaseState.Restored:
                    SecurePurchase(response.ProductIdentifier);
                    paymentState = PaymentState.Success;
                    isRestored = true;
                    break;

                case SA.IOSNative.StoreKit.PurchaseState.Deferred:
                    paymentState = PaymentState.Pending;
                    break;
            }

            if (paymentState == PaymentState.Success)
            {
                var receiptInfo = new PaymentReceipt
                {
                    TransactionId = response.TransactionIdentifier,
                };
                
                // The result waits in a field across the async receipt callbacks, and the attempt
                // counter restarts at zero for each transaction.
                _paymentResult = new PaymentResult(response.ProductIdentifier, paymentState, isRestored, receiptInfo);
                _receiptRetrieveAttempt = 0;
                RetrieveLocalReceipt();
            }
            else
            {
                // Pending and Fail end at once, with no receipt and without finishing the
                // transaction here.
                var result = new PaymentResult(response.ProductIdentifier, paymentState, restored: false, null);
                _manager.OnPurchaseEndCallback(result);
            }
        }
        private void RetrieveLocalReceipt()
        {
            // The load starts before the handler is attached, and the handler detaches itself on
            // each call, so every retrieval subscribes afresh.
            SA.Common.Pattern.Singleton<ISN_Security>.Instance.RetrieveLocalReceipt();
            ISN_Security.OnReceiptLoaded += HandleOnReceiptLoaded;
        }
        private void HandleOnReceiptLoaded(ISN_LocalReceiptResult result)
        {
            ISN_Security.OnReceiptLoaded -= HandleOnReceiptLoaded;
            // Counts loads for the retry rule: a first missing receipt makes this 1 and starts a
            // refresh, and a successful refresh loads once more; a second missing receipt makes it
            // 2, so the next refresh completion ends the purchase instead of loading again.
            _receiptRetrieveAttempt++;
            
            // The object cast compares the reference itself, bypassing any equality operator the
            // result type defines.
            if ((object)result == null)
            {
                SA.Common.Pattern.Singleton<ISN_Security>.Instance.StartReceiptRefreshRequest();
                ISN_Security.OnReceiptRefreshComplete += HandleOnReceiptRefreshComplete;
            }
            else
            {
                // The raw receipt bytes are stored as Base64, then the result is reported, the
                // transaction finished and the result validated, in that order, before the field
                // is cleared.
                _paymentResult.ReceiptInfo.Receipt = Convert.ToBase64String(result.Receipt);
                _manager.OnPurchaseEndCallback(_paymentResult);
                SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.FinishTransaction(_paymentResult.ProductId);
                _manager.ValidatePurchase("apple", _paymentResult);
                _paymentResult = null;
            }
        }
        private void HandleOnReceiptRefreshComplete(SA.Common.Models.Result res)
        {
            ISN_Security.OnReceiptRefreshComplete -= HandleOnReceiptRefreshComplete;
            // A further load is allowed only after the first refresh succeeds; a failed refresh,
            // or one after the second load, reports the result without receipt text and finishes
            // the transaction without calling ValidatePurchase.
            if (res.IsSucceeded && _receiptRetrieveAttempt == 1)
            {
                RetrieveLocalReceipt();
            }
            else
            {
                _manager.OnPurchaseEndCallback(_paymentResult);
                SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.FinishTransaction(_paymentResult.ProductId);
            }
        }

        private readonly PaymentManager _manager;
        
        private readonly Dictionary<string, Product> _products;
        /// <summary>
        /// Holds one entry per cataloged SKU, true once a non-consumable has been purchased or
        /// restored.
        /// </summary>
        private readonly Dictionary<string, bool> _purchased;

        private bool _wasInitialized;
        private bool _wasStoreInited;
        /// <summary>
        /// True from LoadStore until OnStoreKitInitComplete runs, and blocks overlapping loads.
        /// </summary>
        private bool _storeInitiated;

        /// <summary>
        /// The successful transaction waiting for its receipt; reset to null after a receipt has
        /// been loaded and handled.
        /// </summary>
        private PaymentResult _paymentResult;
        private int _receiptRetrieveAttempt;
    }
}
