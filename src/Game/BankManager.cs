/*
 * Keeps the game's shop catalog and handles both real-money store purchases and in-game spending
 * of diamonds or gold. Initialize reads the "prices" Lua table into static lists of donate packs,
 * bundles, hidden offers and soft-currency packs, registers their product ids with PaymentManager,
 * and starts the store. When the store reports success, the restore results fill in localized
 * prices and choose the current bundle, and then OnStoreInited(true) is raised. Real-money
 * purchases go through a transaction list: StartTransaction adds an entry, OnPurchaseEnd grants
 * currency and raises completion events, and OnValidatePurchase removes the entry and takes the
 * currency back if validation fails. Soft packs are bought directly with currency, and persisted
 * purchase counters feed the Lua Amount and Cost functions whenever those lists are rebuilt.
 */
using System;
using System.Collections.Generic;
using DataAccessLayer;
using Game.Analytics;
using JetBrains.Annotations;
using ObleNia.PaymentSystem;
using NLua;
using Telvatra.Analytics;
using UnityEngine;

namespace Game
{
  /// <summary>
  /// All state is static and shared by every caller. Initialize must run before purchases or pack
  /// updates, because it creates the purchase counters and the purchases database access that those
  /// paths use.
  /// </summary>
  public static class BankManager
  {
    public const string MostPopularBadge = "MostPopular";
    public const string BestDealBadge = "BestDeal";

    /// <summary>
    /// Raised with true from OnRestoreEnd once store prices are applied. Raised with false when
    /// InitStore finds the store already initialized.
    /// </summary>
    public static event Action<bool> OnStoreInited;
    public static event Action<Bank.Pack, PaymentState> OnPurchasePackCompleted;
    public static event Action<Bank.Bundle, PaymentState> OnPurchaseBundleCompleted;
    public static event Action<Bank.HiddenOffer, PaymentState> OnPurchaseHiddenOfferCompleted;
    /// <summary>
    /// Raised after a real-money result of success, fail, no connection or cancel, and also when a
    /// result matches no known transaction. Other payment states do not raise it.
    /// </summary>
    public static event Action<PaymentState> OnPurchaseOpFinished;

    /// <summary>
    /// AsReadOnly wraps the live list, so callers see later reloads but cannot change the catalog
    /// through this view.
    /// </summary>
    public static IList<Bank.DonatePack> DiamondsList
    {
      get { return _diamonds.AsReadOnly(); }
    }

    public static IList<Bank.DonatePack> GoldList
    {
      get { return _gold.AsReadOnly(); }
    }

    public static IList<Bank.Pack> DynamicEnergyList
    {
      get { return _dynamicEnergy.AsReadOnly(); }
    }

    public static IList<Bank.Pack> EnergyList
    {
      get { return _energy.AsReadOnly(); }
    }

    public static IList<Bank.Pack> HintsList
    {
      get { return _hints.AsReadOnly(); }
    }

    public static IList<Bank.Pack> MultiHintsList
    {
      get { return _multiHints.AsReadOnly(); }
    }

    /// <summary>
    /// The index is chosen by SelectBundlePack. At least one bundle row is needed, because the list
    /// indexer throws on an empty list.
    /// </summary>
    public static Bank.Bundle CurrentBundle
    {
      get { return _bundles[_bundleIndex]; }
    }

    #region Initialization
    /// <summary>
    /// Initialized is set only in OnInitStore after the store reports success.
    /// </summary>
    public static void Initialize()
    {
      if (Initialized)
      {
        Debug.LogError("BankManager already initialized!");
        return;
      }
      _dbAccess = new PurchasesDbAccess();
      // Each counter loads its persisted value here, and the pack updates below read those values,
      // so the counters must exist first.
      _purchaseCounters = new Dictionary<CurrencyType, PurchaseCounter>
      {
        {CurrencyType.Energy, new PurchaseCounter(CurrencyType.Energy)},
        {CurrencyType.Hints, new PurchaseCounter(CurrencyType.Hints)},
        {CurrencyType.MultiHints, new PurchaseCounter(CurrencyType.MultiHints)}
      };

      // Each sub-table is disposed after reading, and the readers dispose each row table
      // themselves.
      using (var table = ObleNia.LuaAppScriptReflection.LuaHelper.LuaObject.GetTable("prices"))
      {
        ReadBundlesFromTable(table);
        using (var diamondsTable = (LuaTable) table["Diamonds"])
        {
          ReadDonatePacksFromTable(diamondsTable, _diamonds,
            CurrencyType.Diamonds);
        }
        using (var goldTable = (LuaTable) table["Gold"])
        {
          ReadDonatePacksFromTable(goldTable, _gold, CurrencyType.Gold);
        }
        // Soft packs are evaluated with the current persisted purchase counts, so Lua Amount or
        // Cost functions can scale with how often that kind of pack was bought. Both energy lists
        // share the energy counter, while hints and multihints each use their own.
        UpdatePack(table, "DynamicEnergy", _dynamicEnergy,
          PurchaseEnergyCount.Value, EnergyPackNameFormat);
        UpdatePack(table, "Energy", _energy, PurchaseEnergyCount.Value,
          EnergyPackNameFormat);
        UpdatePack(table, "Hints", _hints, PurchaseHintsCount.Value,
          HintPackNameFormat);
        UpdatePack(table, "MultiHints", _multiHints,
          PurchaseMultiHintsCount.Value, MultiHintPackNameFormat);
      }

      // OnRegisterProduct reads the catalog lists filled above, so they are loaded before the
      // handler is attached. The handler removes itself after one run.
      PaymentManager.OnRegisterProductsEvent += OnRegisterProduct;
      PaymentManager.Initialize();
      InitStore();
    }

    /// <summary>
    /// If the store is already up, only OnStoreInited(false) is raised and no purchase handlers are
    /// attached. Otherwise OnInitStore continues the flow once PaymentManager reports the init
    /// result.
    /// </summary>
    public static void InitStore()
    {
      if (PaymentManager.StoreInited)
      {
        OnStoreInitedCallback(false);
        return;
      }
      PaymentManager.OnInitEndEvent += OnInitStore;
      PaymentManager.InitStore();
    }
    #endregion

    #region Energy
    private const string EnergyPackNameFormat = "energypack{0}";
    /// <summary>
    /// Rebuilds one energy list using the current energy purchase count. PurchaseEnergy increments
    /// that count without rebuilding, so call this afterwards to get amounts and costs for the next
    /// purchase.
    /// </summary>
    public static void UpdateEnergy(bool dynamic)
    {
      using (var table = ObleNia.LuaAppScriptReflection.LuaHelper.LuaObject.GetTable("prices"))
      {
        UpdatePack(table, dynamic ? "DynamicEnergy" : "Energy",
          dynamic ? _dynamicEnergy : _energy,
          PurchaseEnergyCount.Value, EnergyPackNameFormat);
      }
    }

    /// <summary>
    /// Spends pack.Price first; if that fails, nothing is granted, the counter is unchanged and
    /// false is returned. On success two economy events are logged. For example, a 5-energy pack
    /// costing 10 diamonds logs Diamonds -10 and Energy +5.
    /// </summary>
    public static bool PurchaseEnergy(Bank.Pack pack)
    {
      if (!ModifyCurrency(pack.Currency, -pack.Price))
      {
        return false;
      }
      Player.ModifyEnergy(pack.Amount);
      ++PurchaseEnergyCount.Value;
      Statistics.Instance.EconomyEvent(pack.Currency, -pack.Price, pack.Name);
      Statistics.Instance.EconomyEvent(CurrencyType.Energy, pack.Amount,
        pack.Name);
      return true;
    }

    /// <summary>
    /// Valid only after Initialize has created the counter dictionary.
    /// </summary>
    private static PurchaseCounter PurchaseEnergyCount
    {
      get {return _purchaseCounters[CurrencyType.Energy];}
    }
    #endregion

    #region Hints
    private const string HintPackNameFormat = "hintpack{0}";
    /// <summary>
    /// Rebuilds the hints list with the hints purchase count, which PurchaseHints increments.
    /// </summary>
    public static void UpdateHints()
    {
      using (var table = ObleNia.LuaAppScriptReflection.LuaHelper.LuaObject.GetTable("prices"))
      {
        UpdatePack(table, "Hints", _hints, PurchaseHintsCount.Value,
          HintPackNameFormat);
      }
    }

    /// <summary>
    /// Follows the same flow as PurchaseEnergy, but grants hints and increments the hints counter.
    /// </summary>
    public static bool PurchaseHints(Bank.Pack pack)
    {
      if (!ModifyCurrency(pack.Currency, -pack.Price))
      {
        return false;
      }
      Player.ModifyHints(pack.Amount);
      ++PurchaseHintsCount.Value;
      Statistics.Instance.EconomyEvent(pack.Currency, -pack.Price, pack.Name);
      Statistics.Instance.EconomyEvent(CurrencyType.Hints, pack.Amount,
        pack.Name);
      return true;
    }

    private static PurchaseCounter PurchaseHintsCount
    {
      get {return _purchaseCounters[CurrencyType.Hints];}
    }
    #endregion

    #region MultiHints
    private const string MultiHintPackNameFormat = "multihintpack{0}";
    public static void UpdateMultiHints()
    {
      using (var table = ObleNia.LuaAppScriptReflection.LuaHelper.LuaObject.GetTable("prices"))
      {
        UpdatePack(table, "MultiHints", _multiHints,
          PurchaseMultiHintsCount.Value, MultiHintPackNameFormat);
      }
    }

    /// <summary>
    /// Follows the same flow as PurchaseEnergy, but grants multihints and increments the multihints
    /// counter.
    /// </summary>
    public static bool PurchaseMultiHints(Bank.Pack pack)
    {
      if (!ModifyCurrency(pack.Currency, -pack.Price))
      {
        return false;
      }
      Player.ModifyMultiHints(pack.Amount);
      ++PurchaseMultiHintsCount.Value;
      Statistics.Instance.EconomyEvent(pack.Currency, -pack.Price, pack.Name);
      Statistics.Instance.EconomyEvent(CurrencyType.MultiHints, pack.Amount,
        pack.Name);
      return true;
    }

    private static PurchaseCounter PurchaseMultiHintsCount
    {
      get {return _purchaseCounters[CurrencyType.MultiHints];}
    }
    #endregion

    #region Purchases
    /// <summary>
    /// Only packs marked Valid can start a transaction. False is also returned while another
    /// transaction is pending.
    /// </summary>
    public static bool PurchaseDonatePack(string productId)
    {
      var donatePack = FindDonatePack(productId);
      if (donatePack == null || !donatePack.Valid)
      {
        return false;
      }
      return StartTransaction(donatePack.ProductId);
    }

    public static bool PurchaseBundle(string productId)
    {
      var bundle = FindBundle(productId);
      if (bundle == null || !bundle.Valid)
      {
        return false;
      }
      return StartTransaction(bundle.ProductId);
    }

    /// <summary>
    /// A hidden offer can be bought only after OnRestoreEnd has found it among the store products
    /// and set ExistInStore.
    /// </summary>
    public static bool PurchaseHiddenOffer(string productId)
    {
      var hiddenOffer = FindHiddenOffer(productId);
      if (hiddenOffer == null || !hiddenOffer.ExistInStore)
      {
        return false;
      }
      return StartTransaction(hiddenOffer.ProductId);
    }

    /// <summary>
    /// For a successful purchase this stays true from StartTransaction until OnValidatePurchase.
    /// For a failed or cancelled purchase it stays true until OnPurchaseEnd removes the entry.
    /// </summary>
    public static bool IsTransactionInProgress
    {
      get { return _transactions.Count > 0; }
    }

    /// <summary>
    /// Tries hidden offers, then bundles, then donate packs, and the first that starts a
    /// transaction wins. An id found in one list but blocked by a pending transaction falls through
    /// to the next lookups, which then fail as well.
    /// </summary>
    public static bool Purchase(string productId)
    {
      return
        PurchaseHiddenOffer(productId) || PurchaseBundle(productId) ||
          PurchaseDonatePack(productId);
    }

    /// <summary>
    /// The entry is recorded before PaymentManager.Purchase, so OnPurchaseEnd and
    /// OnValidatePurchase can match the product id against it.
    /// </summary>
    private static bool StartTransaction(string productId)
    {
      if (_transactions.Count > 0)
      {
        Debug.LogError("BankManager: Can't start a transaction, because " +
          "the other is in process.");
        return false;
      }
      _transactions.Add(new Transaction(productId));
      PaymentManager.Purchase(productId);
      return true;
    }
    #endregion

    public static bool Initialized { get; private set; }

    /// <summary>
    /// Calls Destroy on the diamond, gold, dynamic energy, energy and hint packs. Initialized and
    /// the lists themselves are left unchanged.
    /// </summary>
    public static void Dispose()
    {
      if (!Initialized)
      {
        return;
      }
      foreach (var diamonds in _diamonds)
      {
        diamonds.Destroy();
      }
      foreach (var gold in _gold)
      {
        gold.Destroy();
      }
      foreach (var energy in _dynamicEnergy)
      {
        energy.Destroy();
      }
      foreach (var energy in _energy)
      {
        energy.Destroy();
      }
      foreach (var hint in _hints)
      {
        hint.Destroy();
      }
    }

    #region Private
    /// <summary>
    /// The sign of cost sets the direction: purchases pass -Price to spend, and grants pass
    /// +Amount. Only Diamonds and Gold are handled; any other currency returns false without
    /// touching the player. False is also returned when the Player call reports failure.
    /// </summary>
    private static bool ModifyCurrency(CurrencyType currency, int cost)
    {
      switch (currency)
      {
        case CurrencyType.Diamonds:
          if (!Player.ModifyDiamonds(cost))
          {
            return false;
          }
          break;
        case CurrencyType.Gold:
          if (!Player.ModifyGold(cost))
          {
            return false;
          }
          break;
        default:
          return false;
      }
      return true;
    }

    private static string AdjustLocalizedPrice(string source)
    {
      // Replace all non-break spaces with regular spaces.
      return source.Replace('\xA0', ' ');
    }

    // ReSharper disable once SuggestBaseTypeForParameter
    private static void ReadDonatePacksFromTable(LuaTable table,
      ICollection<Bank.DonatePack> collection, CurrencyType currencyType)
    {
      // Old packs are destroyed before the list is cleared and refilled in row order.
      foreach (var donatePack in collection)
      {
        donatePack.Destroy();
      }
      collection.Clear();
      foreach (LuaTable row in table.Values)
      {
        // Lua numbers arrive as doubles and the int cast truncates, so 99.9 becomes 99. The amount
        // column is named after the currency enum, for example "Gold" for the gold list.
        var amount = (int) Convert.ToDouble(row[currencyType.ToString()]);
        var price = (int) Convert.ToDouble(row["Price"]);
        var productId = (string) row["ProductID"];
        var badgeName = (string) row["Badge"];
        // Matching is ordinal and case-sensitive. "BestDeal" gives 1, "MostPopular" gives 2, and a
        // missing or other badge gives 0.
        var badgeType =
          string.Equals(badgeName, BestDealBadge, StringComparison.Ordinal)
          ? 1
          : string.Equals(badgeName, MostPopularBadge,
            StringComparison.Ordinal)
            ? 2
            : 0;
        // The display name is the short product id, the part after the last dot.
        var pack = new Bank.DonatePack(ExtractShortProductId(productId), currencyType,
          amount, price, productId, badgeType);
        collection.Add(pack);
        row.Dispose();
      }
    }

    /// <summary>
    /// Bundles are rebuilt from the Bundles sub-table and hidden offers are appended from
    /// HiddenOffers. The current bundle then resets to the first.
    /// </summary>
    private static void ReadBundlesFromTable(LuaTable table)
    {
      foreach (var bundle in _bundles)
      {
        bundle.Destroy();
      }
      _bundles.Clear();
      using (var bundlesTable = (LuaTable) table["Bundles"])
      {
        foreach (LuaTable row in bundlesTable.Values)
        {
          var diamonds = (int) Convert.ToDouble(row["Diamonds"]);
          var gold = (int) Convert.ToDouble(row["Gold"]);
          var price = (int) Convert.ToDouble(row["Price"]);
          var productId = (string) row["ProductID"];
          // Indexes are 1-based in row order: the first bundle gets 1, the second gets 2.
          var index = _bundles.Count + 1;
          var bundle = new Bank.Bundle(ExtractShortProductId(productId), diamonds,
            gold, price, productId, index);
          _bundles.Add(bundle);
          row.Dispose();
        }
      }

      using (var hiddenOffersTable = (LuaTable) table["HiddenOffers"])
      {
        foreach (LuaTable row in hiddenOffersTable.Values)
        {
          var productId = (string) row["ProductID"];
          // A missing Diamonds or Gold value becomes 0. Price and ProductID have no default.
          var diamonds = (int) Convert.ToDouble(row["Diamonds"] ?? 0d);
          var gold = (int) Convert.ToDouble(row["Gold"] ?? 0d);
          var price = (int) Convert.ToDouble(row["Price"]);
          var hiddenOffer = new Bank.HiddenOffer(productId, ExtractShortProductId(productId), diamonds, gold, price);
          _hiddenOffers.Add(hiddenOffer);
          row.Dispose();
        }
      }
      _bundleIndex = 0;
    }

    /// <summary>
    /// Picks the first bundle with no recorded purchase, but never goes past the last one. With
    /// three bundles, bundlesCount is 2. If only bundle 0 was bought, the index stops at 1. If
    /// bundles 0 and 1 were bought, the loop ends at 2, the last bundle, whatever its own count is.
    /// </summary>
    private static void SelectBundlePack()
    {
      var bundlesCount = _bundles.Count > 0 ? _bundles.Count - 1 : 0;
      for (_bundleIndex = 0; _bundleIndex < bundlesCount; ++_bundleIndex)
      {
        var bundle = _bundles[_bundleIndex];
        // Counts come from the purchases database, which FinalizePurchase updates on each success.
        var purchasesCount = _dbAccess.GetPurchasesCount(bundle.ProductId);
        if (purchasesCount == 0)
        {
          break;
        }
      }
    }

    // ReSharper disable once SuggestBaseTypeForParameter
    private static void ReadPacksFromTable(LuaTable table,
      ICollection<Bank.Pack> collection, int purchaseCount,
      string packNameFormat)
    {
      // The list is cleared without destroying the old packs.
      collection.Clear();
      var values = table.Values;
      // Pack names are numbered from 1 in row order, for example "hintpack1", "hintpack2".
      var i = 1;
      foreach (LuaTable row in values)
      {
        // The OnPurchase function is handed to the pack as is, while the Amount and Cost functions
        // are disposed after being called.
        var onPurchase = row["OnPurchase"] as LuaFunction;
        var amountFunction = row["Amount"] as LuaFunction;
        int amount;
        if (amountFunction != null)
        {
          // A Lua Amount function is called with the purchase count, and its first return value is
          // used.
          amount = (int) Convert.ToDouble(amountFunction.Call(purchaseCount)[0]);
          amountFunction.Dispose();
        }
        else
        {
          amount = (int) Convert.ToDouble(row["Amount"]);
        }
        var costFunction = row["Cost"] as LuaFunction;
        int cost;
        if (costFunction != null)
        {
          // Cost follows the same rule as Amount: a function is called with the purchase count,
          // otherwise the field is read as a number.
          cost = (int) Convert.ToDouble(costFunction.Call(purchaseCount)[0]);
          costFunction.Dispose();
        }
        else
        {
          cost = (int) Convert.ToDouble(row["Cost"]);
        }
        var isGold = row["IsGold"];
        // A missing IsGold field means the pack costs diamonds.
        var currency = isGold != null && (bool) isGold ? CurrencyType.Gold : CurrencyType.Diamonds;
        var pack = new Bank.Pack(string.Format(packNameFormat, i++), currency,
          amount, cost, String.Empty, onPurchase);
        collection.Add(pack);
        row.Dispose();
      }
    }

    // ReSharper disable once SuggestBaseTypeForParameter
    private static void UpdatePack(LuaTable table, string tableName,
      ICollection<Bank.Pack> collection, int purchaseCount,
      string packNameFormat)
    {
      using (var packTable = (LuaTable) table[tableName])
      {
        ReadPacksFromTable(packTable, collection, purchaseCount, packNameFormat);
      }
    }

    /// <summary>
    /// Registers every real-money product id (diamonds, gold, bundles, hidden offers) and then
    /// unsubscribes, so registration happens once per subscription.
    /// </summary>
    private static void OnRegisterProduct()
    {
      foreach (var diamonds in _diamonds)
      {
        PaymentManager.AddProduct(diamonds.ProductId);
      }
      foreach (var gold in _gold)
      {
        PaymentManager.AddProduct(gold.ProductId);
      }
      foreach (var bundle in _bundles)
      {
        PaymentManager.AddProduct(bundle.ProductId);
      }
      foreach (var hiddenOffer in _hiddenOffers)
      {
        PaymentManager.AddProduct(hiddenOffer.ProductId);
      }
      PaymentManager.OnRegisterProductsEvent -= OnRegisterProduct;
    }

    private static void OnPurchaseBegin([CanBeNull] string sku)
    {
      // The analytics event name ends with the short product id.
      Statistics.Instance.Event("iap.started." + ExtractShortProductId(sku));
    }

    /// <summary>
    /// Matches a store result to a catalog item and a pending transaction. It then grants currency,
    /// records the purchase and raises events, or reports the failure.
    /// </summary>
    private static void OnPurchaseEnd(PaymentResult result)
    {
      string pId = result.ProductId;

      Bank.DonatePack donatePack = FindDonatePack(pId);
      Bank.Bundle bundle = FindBundle(pId);
      Bank.HiddenOffer hiddenOffer = FindHiddenOffer(pId);

      bool resultHasProduct = donatePack != null ||
        bundle != null || hiddenOffer != null;

      // Restored results only disable the matching donate pack or bundle. They grant nothing and
      // raise no events.
      if (result.Restored)
      {
        if (donatePack != null)
        {
          donatePack.Disable();
        }
        else if (bundle != null)
        {
          bundle.Disable();
        }
        else
        {
          Debug.LogErrorFormat("BankManager: Can't found product {0} for " +
            "restore.", pId);
        }
        return;
      }

      PaymentState resultState = result.State;
      var transaction = FindTransaction(pId);
      // A result for a known product with no pending transaction gets one created here, so it is
      // handled and later validated like a normal purchase.
      if (transaction == null)
      {
        if (resultHasProduct)
        {
          transaction = new Transaction(pId);
          _transactions.Add(transaction);
          Debug.LogWarning("BankManager: Restore transaction for product: " + pId);
        }
      }

      if (transaction != null)
      {
        if (resultHasProduct)
        {
          switch (resultState)
          {
          // On success the transaction is left in place; OnValidatePurchase removes it and can
          // revoke the grant.
          case PaymentState.Success:
            Statistics.Instance.Event("iap.receipt_available."
              + ExtractShortProductId(transaction.ProductId));
            if (donatePack != null)
            {
              ModifyCurrency(donatePack.Currency, donatePack.Amount);
              OnPurchasePackCompletedCallback(donatePack, resultState);

              Statistics.Instance.EconomyEvent(donatePack.Currency, donatePack.Amount, donatePack.Name);

              TrackRevenue(donatePack, result);
            }
            else if (bundle != null)
            {
              // Amount1 is granted as diamonds and Amount2 as gold.
              ModifyCurrency(CurrencyType.Diamonds, bundle.Amount1);
              ModifyCurrency(CurrencyType.Gold, bundle.Amount2);
              OnPurchaseBundleCompletedCallback(bundle, resultState);

              Statistics.Instance.EconomyEvent(CurrencyType.Diamonds, bundle.Amount1, bundle.Name);
              Statistics.Instance.EconomyEvent(CurrencyType.Gold, bundle.Amount2, bundle.Name);

              TrackRevenue(bundle, result);
            }
            else
            {
              ModifyCurrency(CurrencyType.Diamonds, hiddenOffer.Diamonds);
              ModifyCurrency(CurrencyType.Gold, hiddenOffer.Gold);
              OnPurchaseHiddenOfferCompletedCallback(hiddenOffer, resultState);

              Statistics.Instance.EconomyEvent(CurrencyType.Diamonds, hiddenOffer.Diamonds, hiddenOffer.Name);
              Statistics.Instance.EconomyEvent(CurrencyType.Gold, hiddenOffer.Gold, hiddenOffer.Name);

              TrackRevenue(hiddenOffer, result);
            }

            break;
          // Nothing is granted, but the completion event still fires so listeners learn the
          // outcome.
          case PaymentState.Fail:
          case PaymentState.NoInternetConnection:
          case PaymentState.Cancel:
            if (donatePack != null)
            {
              OnPurchasePackCompletedCallback(donatePack, resultState);
            }
            else if (bundle != null)
            {
              OnPurchaseBundleCompletedCallback(bundle, resultState);
            }
            else
            {
              OnPurchaseHiddenOfferCompletedCallback(hiddenOffer, resultState);
            }

            // Cancellations are not reported as errors.
            if (resultState != PaymentState.Cancel)
            {
              Statistics.Instance.Event("iap.error." + ExtractShortProductId(transaction.ProductId));
            }

            _transactions.Remove(transaction);
            break;
          // Any other state leaves the transaction pending and raises no events.
          default:
            return;
          }
          OnPurchaseOpFinishedCallback(resultState);
          return;
        }
      }
      // Reached when the product is unknown, or when no transaction was found or created.
      Debug.LogErrorFormat("BankManager: Unknown transaction. Product: \"{0}\".", result.ProductId);
      OnPurchaseOpFinishedCallback(resultState);
    }

    [CanBeNull]
    private static Transaction FindTransaction(string sku)
    {
      return _transactions.Find(
        x => string.Equals(x.ProductId, sku, StringComparison.Ordinal));
    }

    /// <summary>
    /// Ends a transaction after receipt validation. An unknown sku is ignored.
    /// </summary>
    private static void OnValidatePurchase(string sku, bool valid)
    {
      var transaction = FindTransaction(sku);
      if (transaction == null)
      {
        return;
      }
      _transactions.Remove(transaction);
      // The grant stands when validation passed or the transaction had validation disabled;
      // Transaction defaults to enabled.
      if (valid || !transaction.ValidationEnabled)
      {
        return;
      }
      // Reverses the grant from OnPurchaseEnd by applying the same amounts negated, checking
      // donate packs, then bundles, then hidden offers.
      var donatePack = FindDonatePack(sku);
      if (donatePack != null)
      {
        ModifyCurrency(donatePack.Currency, -donatePack.Amount);
        return;
      }
      var bundle = FindBundle(sku);
      if (bundle != null)
      {
        Player.ModifyDiamonds(-bundle.Amount1);
        Player.ModifyGold(-bundle.Amount2);
        return;
      }
      var hiddenOffer = FindHiddenOffer(sku);
      if (hiddenOffer != null)
      {
        Player.ModifyDiamonds(-hiddenOffer.Diamonds);
        Player.ModifyGold(-hiddenOffer.Gold);
      }
    }

    // ReSharper disable once InconsistentNaming
    private static void OnStoreInitedCallback(bool inited)
    {
      // The handler is copied to a local so an unsubscribe between the null check and the call
      // cannot leave it null.
      var handler = OnStoreInited;
      if (handler != null)
      {
        handler(inited);
      }
    }

    private static void OnPurchasePackCompletedCallback(Bank.Pack pack,
      PaymentState state)
    {
      FinalizePurchase(pack.ProductId, state);
      var handler = OnPurchasePackCompleted;
      if (handler != null)
      {
        handler(pack, state);
      }
    }

    private static void OnPurchaseBundleCompletedCallback(Bank.Bundle bundle,
      PaymentState state)
    {
      // The purchase is recorded before SelectBundlePack runs, so the bundle just bought counts as
      // purchased and selection moves past it.
      FinalizePurchase(bundle.ProductId, state);
      if (state == PaymentState.Success)
      {
        SelectBundlePack();
      }
      var handler = OnPurchaseBundleCompleted;
      if (handler != null)
      {
        handler(bundle, state);
      }
    }

    private static void OnPurchaseHiddenOfferCompletedCallback(Bank.HiddenOffer hiddenOffer, PaymentState state)
    {
      FinalizePurchase(hiddenOffer.ProductId, state);
      var handler = OnPurchaseHiddenOfferCompleted;
      if (handler != null)
      {
        handler(hiddenOffer, state);
      }
    }

    /// <summary>
    /// Only successes are written to the purchases database.
    /// </summary>
    private static void FinalizePurchase(string productId, PaymentState state)
    {
      if (state == PaymentState.Success)
      {
        _dbAccess.AddPurchase(productId);
      }
    }

    private static void OnPurchaseOpFinishedCallback(PaymentState state)
    {
      var handler = OnPurchaseOpFinished;
      if (handler != null)
      {
        handler(state);
      }
    }

    /// <summary>
    /// Copies store prices onto the matching catalog items, with non-break spaces replaced. It
    /// marks hidden offers found in the store, then chooses the current bundle and announces the
    /// store as ready.
    /// </summary>
    private static void OnRestoreEnd(PaymentState result)
    {
      PaymentManager.OnRestoreEndEvent -= OnRestoreEnd;
      ICollection<Product> products = PaymentManager.Products;
      foreach (Product product in products)
      {
        string sku = product.Sku;
        var record = _diamonds.Find(x =>
          string.Equals(x.ProductId, sku, StringComparison.Ordinal));
        if (record != null)
        {
          record.SetLocalizedPrice(AdjustLocalizedPrice(product.LocalizedPrice));
          continue;
        }
        record = _gold.Find(x =>
          string.Equals(x.ProductId, sku, StringComparison.Ordinal));
        if (record != null)
        {
          record.SetLocalizedPrice(AdjustLocalizedPrice(product.LocalizedPrice));
          continue;
        }
        var bundle = _bundles.Find(x =>
          string.Equals(x.ProductId, sku, StringComparison.Ordinal));
        // There is no continue after a bundle match, so the same sku is still checked against the
        // hidden offers.
        if (bundle != null)
        {
          bundle.SetLocalizedPrice(
            AdjustLocalizedPrice(product.LocalizedPrice));
        }
        var hiddenOffer = _hiddenOffers.Find(x =>
          string.Equals(x.ProductId, sku, StringComparison.Ordinal));
        if (hiddenOffer != null)
        {
          hiddenOffer.ExistInStore = true;
        }
      }
      // The current bundle is picked before listeners are told the store is ready.
      SelectBundlePack();
      OnStoreInitedCallback(true);
    }

    /// <summary>
    /// Runs once per InitStore request. On failure it returns with no purchase handlers attached
    /// and Initialized left false.
    /// </summary>
    private static void OnInitStore(PaymentState result)
    {
      PaymentManager.OnInitEndEvent -= OnInitStore;
      if (result != PaymentState.Success)
      {
        return;
      }
      PaymentManager.OnValidatePurchaseEvent += OnValidatePurchase;
      PaymentManager.OnPurchaseBeginEvent += OnPurchaseBegin;
      PaymentManager.OnPurchaseEndEvent += OnPurchaseEnd;
      PaymentManager.OnRestoreEndEvent += OnRestoreEnd;
      PaymentManager.RestorePurchases();
      // Set as soon as restore is requested. OnStoreInited(true) is raised from OnRestoreEnd, not
      // here.
      Initialized = true;
    }

    /// <summary>
    /// Returns the text after the last dot: "a.b.pack1" gives "pack1". An id with no dot is
    /// returned unchanged.
    /// </summary>
    [NotNull]
    private static string ExtractShortProductId([NotNull] string productId)
    {
      int startIndex = productId.LastIndexOf('.');
      return startIndex == -1 ? productId : productId.Substring(startIndex + 1);
    }
    #endregion

    #region Find
    [CanBeNull]
    private static Bank.DonatePack FindDonatePack([NotNull] string sku)
    {
      // The diamonds list is searched before the gold list.
      var pack = _diamonds.Find(x =>
        string.Equals(x.ProductId, sku, StringComparison.Ordinal));
      if (pack != null)
      {
        return pack;
      }
      pack = _gold.Find(x => string.Equals(x.ProductId, sku, StringComparison.Ordinal));
      return pack;
    }

    [CanBeNull]
    private static Bank.Bundle FindBundle(string sku)
    {
      return _bundles.Find(x =>
        string.Equals(x.ProductId, sku, StringComparison.Ordinal));
    }

    [CanBeNull]
    private static Bank.HiddenOffer FindHiddenOffer(string sku)
    {
      return
        _hiddenOffers.Find(x => string.Equals(x.ProductId, sku, StringComparison.Ordinal));
    }
    #endregion

    #region Revenue Tracking
    /// <summary>
    /// Only donate packs are reported; any other Pack does nothing here.
    /// </summary>
    private static void TrackRevenue(Bank.Pack pack, PaymentResult result)
    {
      if (pack is Bank.DonatePack)
      {
        string resourceType = Constants.Currency[pack.Currency].LuaName;
        var rewardedItems = new RewardedItems();
        rewardedItems.AddCurrency(resourceType, pack.Amount);
        InternalTrackRevenue(pack.ProductId, resourceType, pack.Name,
          (int)pack.Price, result.ReceiptInfo, rewardedItems);
      }
    }

    /// <summary>
    /// Revenue is sent only when PaymentManager knows the product, with its store price and
    /// currency code alongside the configured price. Exceptions from the analytics call are logged
    /// and swallowed, so the grant already made stands.
    /// </summary>
    private static void InternalTrackRevenue(string productId, string resourceType, string productName, int configPrice, PaymentReceipt receiptInfo, RewardedItems items)
    {
      Product product;
      if (PaymentManager.FindProduct(productId, out product))
      {
        try
        {
          Statistics.Instance.TrackRevenue(resourceType, productId, productName, configPrice,
            product.Price,
            product.PriceCurrencyCode, receiptInfo, items);
        }
        catch (Exception e)
        {
          Debug.LogError(e);
        }
      }
      else
      {
        Debug.LogErrorFormat("BankManager.TrackRevenue: Product \"{0}\" not found.", productId);
      }
    }
    #endregion

    /// <summary>
    /// Bundles are reported with the resource type "bundle", listing the diamonds and gold granted.
    /// </summary>
    private static void TrackRevenue(Bank.Bundle bundle, PaymentResult result)
    {
      var rewardedItems = new RewardedItems();
      rewardedItems.AddCurrency(
        Constants.Currency[CurrencyType.Diamonds].LuaName,
        bundle.Amount1);
      rewardedItems.AddCurrency(
        Constants.Currency[CurrencyType.Gold].LuaName,
        bundle.Amount2);
      InternalTrackRevenue(bundle.ProductId,
        "bundle", bundle.Name, (int)bundle.Price, result.ReceiptInfo, rewardedItems);
    }

    /// <summary>
    /// Hidden offers are reported with the same "bundle" resource type as bundles.
    /// </summary>
    private static void TrackRevenue(Bank.HiddenOffer hiddenOffer, PaymentResult result)
    {
      var rewardedItems = new RewardedItems();
      rewardedItems.AddCurrency(
        Constants.Currency[CurrencyType.Diamonds].LuaName,
        hiddenOffer.Diamonds);
      rewardedItems.AddCurrency(
        Constants.Currency[CurrencyType.Gold].LuaName,
        hiddenOffer.Gold);
      InternalTrackRevenue(hiddenOffer.ProductId,
        "bundle", hiddenOffer.Name, (int)hiddenOffer.Price, result.ReceiptInfo, rewardedItems);
    }

    /// <summary>
    /// Persists a per-currency purchase count under a global key made from the currency's Lua name
    /// plus "_purchases_count".
    /// </summary>
    private sealed class PurchaseCounter
    {
      public PurchaseCounter(CurrencyType currency)
      {
        _dbFieldName = Constants.Currency[currency].LuaName +
          "_purchases_count";
        // A missing value defaults to 0.
        _value = (int) DataAccess.Instance.GlobalValueGet(_dbFieldName, 0);
      }

      public int Value
      {
        get { return _value; }
        set
        {
          // Every set writes through to the global store, so each ++Value is saved at once.
          _value = value;
          DataAccess.Instance.GlobalValueSet(_dbFieldName, value);
        }
      }

      private readonly string _dbFieldName;
      private int _value;
    }

    /// <summary>
    /// A pending store purchase, identified only by its product id.
    /// </summary>
    public class Transaction : IEquatable<Transaction>
    {
      public Transaction(string productId, bool validating = true)
      {
        ProductId = productId;
        ValidationEnabled = validating;
      }

      public bool ValidationEnabled { get; private set; }

      public string ProductId { get; private set; }

      public override bool Equals(object obj)
      {
        return Equals(obj as Transaction);
      }

      /// <summary>
      /// Equality is an ordinal ProductId compare, so List.Remove drops the first entry with the
      /// same id.
      /// </summary>
      public bool Equals(Transaction other)
      {
        if (ReferenceEquals(null, other))
        {
          return false;
        }
        if (ReferenceEquals(this, other))
        {
          return true;
        }
        return string.Equals(ProductId, other.ProductId, StringComparison.Ordinal);
      }

      public override int GetHashCode()
      {
        // A null ProductId hashes to 0, matching Equals for two null ids.
        return ProductId == null ? 0 : ProductId.GetHashCode();
      }
    }

    /// <summary>
    /// 32 is only the starting capacity; the list grows as needed.
    /// </summary>
    private static readonly List<Bank.DonatePack> _diamonds =
      new List<Bank.DonatePack>(32);

    private static readonly List<Bank.DonatePack> _gold =
      new List<Bank.DonatePack>(32);

    private static readonly List<Bank.Bundle> _bundles =
      new List<Bank.Bundle>(32);

    private static readonly List<Bank.HiddenOffer> _hiddenOffers =
      new List<Bank.HiddenOffer>(32);

    private static readonly List<Bank.Pack> _dynamicEnergy =
      new List<Bank.Pack>(32);
    private static readonly List<Bank.Pack> _energy = new List<Bank.Pack>(32);
    private static readonly List<Bank.Pack> _hints = new List<Bank.Pack>(32);
    private static readonly List<Bank.Pack> _multiHints = new List<Bank.Pack>(32);
    /// <summary>
    /// Created in Initialize and null until then.
    /// </summary>
    private static IDictionary<CurrencyType, PurchaseCounter> _purchaseCounters;

    /// <summary>
    /// Pending real-money purchases. StartTransaction refuses to add while this list is non-empty.
    /// </summary>
    private static readonly List<Transaction> _transactions =
      new List<Transaction>();

    /// <summary>
    /// Created in Initialize. It records successful purchases and supplies the counts that
    /// SelectBundlePack reads.
    /// </summary>
    private static PurchasesDbAccess _dbAccess;

    /// <summary>
    /// Index into _bundles for CurrentBundle. It is reset to 0 on reload and moved by
    /// SelectBundlePack.
    /// </summary>
    private static int _bundleIndex;
  }
}
