/*
 * Fans analytics calls out to a set of provider plugins. The private constructor, reached through
 * Create, walks a fixed table of short keys and type names. It resolves each type by name and
 * instantiates it with the Config, keeping only keys listed in providerFilter when one is given.
 * Each Send method loops over ProviderList and forwards the call to every provider, or only to
 * those whose ProviderName appears in that call's providerFilter. RewardedItems and
 * PurchaseReceiptInfo are data carriers passed through unchanged with purchase events.
 */
using System;
using System.Collections.Generic;
using Telvatra.Core;

using Telvatra.Analytics;

namespace Telvatra.Analytics
{
  public class AnalyticsManager 
  {
    public List<IAnalytics> ProviderList = new List<IAnalytics>();

    /// <summary>
    /// Keys are what the constructor's filter is matched against. Values go to Type.GetType, which
    /// searches only the calling assembly and mscorlib for a name that is not assembly-qualified.
    /// </summary>
    private static Dictionary<string, string> providers = new Dictionary<string, string>
    {
      { "swrve", "Telvatra.Plugins.SwrveAnalytics" },
      { "adjust", "Telvatra.Plugins.AdjustAnalytics" },
      { "pellanoanalytics", "Telvatra.Plugins.PellaNoAnalytics" }
    };

    private AnalyticsManager(Config config, string[] providerFilter)
    {
      foreach(KeyValuePair<string, string> pp in providers)
      {
        // if there is a filter we need to look for this provider in the filter

        if (providerFilter != null)
          if (Array.Find(providerFilter, x => x == pp.Key) == null)
            continue; // skip


        // With throwOnError true, a type that cannot be found makes Create throw instead of
        // skipping that provider.
        Type providerType = Type.GetType(pp.Value, true);
        // Each type needs a public constructor taking a Config, or Activator throws; providers are
        // added in table order.
        this.ProviderList.Add((IAnalytics)Activator.CreateInstance(providerType, new object[] { config }));
      }
    }

    public static AnalyticsManager Create(Config config, string[] providerFilter = null)
    {
      return new AnalyticsManager(config, providerFilter);
    }

    public void SendEvent(string eventName, string paramA = "", string paramB = "", string paramC = "", Dictionary<string, string> customData = null, string[] providerFilter = null)
    {
      foreach(IAnalytics provider in this.ProviderList)
      {
        // A null filter passes every provider. Array.Find returns null when no string matches, so
        // an empty array excludes all of them; the same test is used by every Send method below.
        if (providerFilter != null && Array.Find(providerFilter, x => x == provider.ProviderName) == null)
          continue;

        provider.SendEvent(eventName, paramA, paramB, paramC, customData);
      }
    }

    /// <summary>
    /// Equivalent to the full overload with empty strings for the three parameters.
    /// </summary>
    public void SendEvent(string eventName, Dictionary<string, string> customData = null, string[] providerFilter = null)
    {
      foreach(IAnalytics provider in this.ProviderList)
      {
        if (providerFilter != null && Array.Find(providerFilter, x => x == provider.ProviderName) == null)
          continue;

        provider.SendEvent(eventName, string.Empty, string.Empty, string.Empty, customData);
      }
    }

    public void SendEvent(string eventName, string[] providerFilter = null)
    {
      foreach(IAnalytics provider in this.ProviderList)
      {
        if (providerFilter != null && Array.Find(providerFilter, x => x == provider.ProviderName) == null)
          continue;

        // No parameters and no custom data reach the providers from this overload.
        provider.SendEvent(eventName, string.Empty, string.Empty, string.Empty, null);
      }
    }

    public void SendVirtualEconomyEvent(string itemName, string currency, int cost, int quantity, string[] providerFilter = null)
    {
      foreach(IAnalytics provider in this.ProviderList)
      {
        if (providerFilter != null && Array.Find(providerFilter, x => x == provider.ProviderName) == null)
          continue;

        provider.SendVirtualEconomyEvent(itemName, currency, cost, quantity);
      }
    }

    public void SendCurrencyGivenEvent(string currency, int amount, string[] providerFilter = null)
    {
      foreach(IAnalytics provider in this.ProviderList)
      {
        if (providerFilter != null && Array.Find(providerFilter, x => x == provider.ProviderName) == null)
          continue;

        provider.SendCurrencyGivenEvent(currency, amount);
      }
    }

    public void SendInAppPurchaseEvent(int quantity, string productId, float cost, string localCurrency, RewardedItems rewardedItems = null, PurchaseReceiptInfo receiptInfo = null, string[] providerFilter = null)
    {
      foreach(IAnalytics provider in this.ProviderList)
      {
        if (providerFilter != null && Array.Find(providerFilter, x => x == provider.ProviderName) == null)
          continue;

        // rewardedItems and receiptInfo are forwarded unchanged, null included.
        provider.SendInAppPurchaseEvent(quantity, productId, cost, localCurrency, rewardedItems, receiptInfo);
      }
    }
  }

  public class PurchaseReceiptInfo
  {
      public string TransactionId;
      public string Receipt;
      public string ReceiptSignature;
  }


 

  public class RewardedItems
  {
    public RewardedItems()
    {
      this.Items = new List<Item>();
    }

    /// <summary>
    /// The list is created in the constructor and grows only through AddCurrency, AddItem or
    /// subclasses.
    /// </summary>
    public List<Item> Items { get; protected set; }
   
    /// <summary>
    /// Returns this so calls can chain; for example, new RewardedItems().AddCurrency("gold",
    /// 100).AddItem("sword", 1) gives two Items, and the first has IsCurrency true.
    /// </summary>
    public RewardedItems AddCurrency(string type, long amount) 
    {
      this.Items.Add(new Item(type, amount, true));
      return this;
    }
  
    public RewardedItems AddItem(string type, long amount) 
    { 
      this.Items.Add(new Item(type, amount, false));
      return this;
    }

    public class Item
    {
      public Item(string type, long amount, bool isCurrency) 
      {
        this.Type = type;
        this.Amount = amount;
        this.IsCurrency = isCurrency;
      }
      /// <summary>
      /// Set by whichever builder method added the item.
      /// </summary>
      public bool IsCurrency;
      public string Type;
      public long Amount;
    }
  }
}
