// Stand-in for Stan's Assets' Android in-app billing (AndroidInAppPurchaseManager and its
// templates). Not a store: nothing is ever paid. The billing connection and the product list
// answer as a store would (the list holds what the game added), but a purchase fails and no
// product is owned, unless a test has called AndroidInAppPurchaseManager.SetProductPaid.
using System;
using System.Collections.Generic;
using SA.Common.Util;
using UnityEngine;

public enum AN_InAppType
{
    CONSUMABLE,
    NON_CONSUMABLE
}

public class AndroidNativeSettings
{
    private static readonly AndroidNativeSettings _instance = new AndroidNativeSettings();

    public static AndroidNativeSettings Instance
    {
        get { return _instance; }
    }

    public string base64EncodedPublicKey = string.Empty;
}

public class GoogleProductTemplate
{
    public string SKU;
    public AN_InAppType ProductType;
    public string Title = string.Empty;
    public string Description = string.Empty;
    public string LocalizedPrice = string.Empty;
    public float Price;
    public string PriceCurrencyCode = string.Empty;
    /// <summary>
    /// The store's record of the product; empty until the product details are retrieved.
    /// </summary>
    public string OriginalJson = string.Empty;
}

public class GooglePurchaseTemplate
{
    public string SKU;
    public string OrderId = string.Empty;
    public string Token = string.Empty;
    public string Signature = string.Empty;
}

public class BillingResult
{
    public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
    {
        Response = response;
        Message = message;
        Purchase = purchase;
    }

    public int Response { get; private set; }
    public string Message { get; private set; }
    public GooglePurchaseTemplate Purchase { get; private set; }

    public bool IsSuccess
    {
        get { return Response == AndroidInAppPurchaseManager.ResponseOk; }
    }
}

public class AndroidInventory
{
    private readonly List<GoogleProductTemplate> _products = new List<GoogleProductTemplate>();

    public List<GoogleProductTemplate> Products
    {
        get { return _products; }
    }

    public bool IsProductPurchased(string sku)
    {
        return AndroidInAppPurchaseManager.IsPaid(sku);
    }
}

/// <summary>
/// FOR TESTS ONLY: SetProductPaid(sku) is the one way to make a product paid, and only a test may
/// call it; nothing in src, stubs or host does. Without it every purchase fails and no product is
/// owned. A paid product is owned (Inventory.IsProductPurchased), its purchase succeeds, and
/// consuming it uses the payment up.
/// </summary>
public class AndroidInAppPurchaseManager
{
    internal const int ResponseOk = 0;
    private const int ResponseError = 6;

    public static event Action<BillingResult> ActionBillingSetupFinished;
    public static event Action<BillingResult> ActionRetrieveProducsFinished;
    public static event Action<BillingResult> ActionProductPurchased;
    public static event Action<BillingResult> ActionProductConsumed;

    private static readonly AndroidInAppPurchaseManager _client = new AndroidInAppPurchaseManager();
    private static readonly HashSet<string> _paid = new HashSet<string>();
    private static int _orders;

    private readonly Dictionary<string, GooglePurchaseTemplate> _purchases = new Dictionary<string, GooglePurchaseTemplate>();

    private readonly List<GoogleProductTemplate> _added = new List<GoogleProductTemplate>();
    private readonly AndroidInventory _inventory = new AndroidInventory();

    public static AndroidInAppPurchaseManager Client
    {
        get { return _client; }
    }

    /// <summary>
    /// FOR TESTS ONLY (see the class summary): marks the product paid.
    /// </summary>
    public static void SetProductPaid(string sku)
    {
        _paid.Add(sku);
    }

    internal static bool IsPaid(string sku)
    {
        return _paid.Contains(sku);
    }

    public bool IsConnected { get; private set; }

    public AndroidInventory Inventory
    {
        get { return _inventory; }
    }

    public void AddProduct(GoogleProductTemplate product)
    {
        _added.Add(product);
    }

    public void Connect()
    {
        FrameAnswers.Next(() =>
        {
            IsConnected = true;
            Raise(ActionBillingSetupFinished, new BillingResult(ResponseOk, "Billing connected (stand-in)."));
        });
    }

    public void RetrieveProducDetails()
    {
        FrameAnswers.Next(() =>
        {
            _inventory.Products.Clear();
            foreach (var product in _added)
            {
                product.OriginalJson = "{\"productId\":\"" + product.SKU + "\"}";
                _inventory.Products.Add(product);
            }

            Raise(ActionRetrieveProducsFinished, new BillingResult(ResponseOk, "Products retrieved (stand-in)."));
        });
    }

    public void Purchase(string sku)
    {
        FrameAnswers.Next(() =>
        {
            if (!IsPaid(sku))
            {
                Debug.Log("AndroidInAppPurchaseManager (stand-in): '" + sku + "' was not paid.");
                Raise(ActionProductPurchased, new BillingResult(ResponseError, "Not paid (billing stand-in).", new GooglePurchaseTemplate { SKU = sku }));
                return;
            }

            var purchase = new GooglePurchaseTemplate { SKU = sku, OrderId = "stand-in." + (++_orders) };
            _purchases[sku] = purchase;
            Raise(ActionProductPurchased, new BillingResult(ResponseOk, "Purchased.", purchase));
        });
    }

    public void Consume(string sku)
    {
        FrameAnswers.Next(() =>
        {
            GooglePurchaseTemplate purchase;
            if (!_purchases.TryGetValue(sku, out purchase))
                purchase = new GooglePurchaseTemplate { SKU = sku };
            _purchases.Remove(sku);
            if (!_paid.Remove(sku))
            {
                Raise(ActionProductConsumed, new BillingResult(ResponseError, "Not owned (billing stand-in).", purchase));
                return;
            }

            Raise(ActionProductConsumed, new BillingResult(ResponseOk, "Consumed.", purchase));
        });
    }

    private static void Raise(Action<BillingResult> handler, BillingResult result)
    {
        if (handler != null)
            handler(result);
    }
}
