/*
 * Holds one platform store object, chosen once in Initialize from AppGlobal.Platform, and forwards
 * each static call to it; before Initialize, or on a platform with no store, those calls do
 * nothing and queries give false, null or an empty list. The store object receives the single
 * PaymentManager instance and reports back through its internal callbacks, which log and raise the
 * matching static events. Validation runs apart from the store: ValidatePurchase posts the receipt
 * as a coroutine and raises OnValidatePurchaseEvent when the answer comes, on a later frame.
 */
using System;
using System.Collections.Generic;
using ObleNia.Web;
using UnityEngine;

namespace ObleNia.PaymentSystem
{
    /// <summary>
    /// Static facade over the store of the current platform (AppGlobal.Platform). The platform
    /// reports back through the instance callbacks, which raise the static events. A successful
    /// purchase is then checked by the validation server, and OnValidatePurchaseEvent tells
    /// whether it passed; a purchase that can't be checked does not pass.
    /// </summary>
    public class PaymentManager
    {
        #region Events

        public static event Action OnRegisterProductsEvent;
        public static event Action<PaymentState> OnInitEndEvent;
        public static event Action<PaymentState> OnRestoreEndEvent;
        public static event Action<string> OnPurchaseBeginEvent;
        public static event Action<PaymentResult> OnPurchaseEndEvent;
        public static event Action<string, bool> OnValidatePurchaseEvent;

        #endregion

        private static PaymentManager _instance;
        private static IPaymentPlatform _platform;

        /// <summary>
        /// Reports only whether the device has a network route, not whether the store or validation
        /// server answers.
        /// </summary>
        public static bool VerifyConnection { get { return (Application.internetReachability != NetworkReachability.NotReachable); } }
        public static bool StoreInited { get { return _platform != null && _platform.StoreInited; } }
        /// <summary>
        /// A fresh empty array is returned on each call when there is no platform, so callers may
        /// iterate without a null check.
        /// </summary>
        public static ICollection<Product> Products { get { return _platform == null ? new Product[0] : _platform.Products; } }

        //----------------------------------------
        // Methods
        //----------------------------------------
        public static void Initialize()
        {
            // A second call keeps the first instance and platform, so platform selection happens
            // once per run.
            if (_instance != null)
            {
                Debug.LogErrorFormat("PaymentManager: Re-initialize!");
                return;
            }

            _instance = new PaymentManager();

            switch (AppGlobal.Platform)
            {
                // Android and Amazon builds share one store implementation; any other platform
                // leaves _platform null.
                case AppGlobal.Platforms.Android:
                case AppGlobal.Platforms.Amazon:
                    _platform = new PaymentAndroid(_instance);
                    break;
                case AppGlobal.Platforms.IOS:
                    _platform = new PaymentIOS(_instance);
                    break;
            }

            if (_platform != null)
            {
                _platform.Initialize();
            }
        }

        public static void InitStore()
        {
            if (_platform != null)
            {
                _platform.InitStore();
            }
        }

        /// <summary>
        /// Every product the bank sells is a pack of currency, bought again and again, so each is
        /// consumable.
        /// </summary>
        public static void AddProduct(string sku)
        {
            if (_platform != null)
            {
                _platform.AddProduct(sku, true);
            }
        }

        public static bool FindProduct(string sku, out Product product)
        {
            product = null;
            // With no platform the out value stays null and the result is false.
            return _platform != null && _platform.FindProduct(sku, out product);
        }

        public static void Purchase(string sku)
        {
            if (_platform != null)
            {
                _platform.Purchase(sku);
            }
        }

        public static void RestorePurchases()
        {
            if (_platform != null)
            {
                _platform.RestorePurchases();
            }
        }

        //----------------------------------------
        // Callbacks
        //----------------------------------------
        internal void OnRegisterProductsCallback()
        {
            // An event with no subscribers is null, hence the check before each raise.
            if (OnRegisterProductsEvent != null)
            {
                OnRegisterProductsEvent();
            }
        }

        internal void OnInitEndCallback(PaymentState state)
        {
            Debug.LogFormat("PaymentManager: OnInitEndCallback {0}", state);

            if (OnInitEndEvent != null)
            {
                OnInitEndEvent(state);
            }
        }

        internal void OnRestoreBeginCallback()
        {
            // The start of a restore is logged only; no event is raised for it.
            Debug.Log("PaymentManager: OnRestoreBeginCallback");
        }

        internal void OnRestoreEndCallback(PaymentState state)
        {
            Debug.LogFormat("PaymentManager: OnRestoreEndCallback {0}", state);

            if (OnRestoreEndEvent != null)
            {
                OnRestoreEndEvent(state);
            }
        }

        internal void OnPurchaseBeginCallback(string sku)
        {
            Debug.LogFormat("PaymentManager: OnPurchaseBeginCallback {0}", sku);

            if (OnPurchaseBeginEvent != null)
            {
                OnPurchaseBeginEvent(sku);
            }
        }

        internal void OnPurchaseEndCallback(PaymentResult result)
        {
            Debug.LogFormat("PaymentManager: OnPurchaseEndCallback {0} {1}", result.ProductId, result.State);

            if (OnPurchaseEndEvent != null)
            {
                OnPurchaseEndEvent(result);
            }
        }

        /// <summary>
        /// Sends the receipt to the validation server. No receipt, a failed request or a rejected
        /// answer all report the purchase as not valid.
        /// </summary>
        internal void ValidatePurchase(string platform, PaymentResult result)
        {
            // A new request per validation; the callback closure keeps it to parse this answer.
            IValidationRequest request = new Game.ValidationRequest();
            var payload = request.GetRequestPayload(platform, result);
            // Without a payload nothing is sent and the purchase is reported not valid at once,
            // within this call.
            if (payload == null)
            {
                OnValidatePurchaseCallback(result.ProductId, false);
                return;
            }

            var http = new HttpConnection(sender =>
            {
                // Passes only when data arrived and Parsing accepts it for this product; an error
                // state or a rejected body gives false.
                bool valid = sender.State == HttpConnection.States.DataReceived && request.Parsing(result.ProductId, sender.Data);
                OnValidatePurchaseCallback(result.ProductId, valid);
            });
            var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
            // The request runs as a coroutine, so ValidatePurchase returns before the result is
            // known.
            CoroutineStarter.StartCoroutine(http.Request(request.Uri, "POST", headers, payload));
        }

        /// <summary>
        /// Static because the events it raises are static; the lambda above calls it without
        /// needing the instance.
        /// </summary>
        private static void OnValidatePurchaseCallback(string sku, bool valid)
        {
            Debug.LogFormat("PaymentManager: OnValidatePurchaseCallback {0} {1}", sku, valid);

            if (OnValidatePurchaseEvent != null)
            {
                OnValidatePurchaseEvent(sku, valid);
            }
        }
    }
}
