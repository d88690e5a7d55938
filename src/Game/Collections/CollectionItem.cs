/*
 * Represents one collection item whose quantity is persisted: it starts from the saved quantities
 * passed in, and every change is written back through CollectionsDbAccess. InitExtParameters adds
 * chance, cost and currency from a Lua table after construction.
 */
using DataAccessLayer;
using DataAccessLayer.Models;
using JetBrains.Annotations;
using ObleNia.ResourceSystem;
using NLua;
using System.Collections.Generic;

namespace Game.Collections
{
    public class CollectionItem : ICollectionItem
    {
        private readonly CollectionsDbAccess _collectionsDbAccess;
        private int _quantity;

        public CollectionItem(string itemName, [CanBeNull] ICollection collection, [CanBeNull] string title, CollectionsDbAccess collectionsDbAccess,
            IDictionary<string, int> collectionTiemsData)
        {
            Name = itemName;
            Collection = collection;
            Title = title;
            _collectionsDbAccess = collectionsDbAccess;
            // TryGetValue leaves _quantity at 0 when no saved quantity exists for this name.
            collectionTiemsData.TryGetValue(itemName, out _quantity);
        }

        #region Implementation of ICollectionItem

        public string Name { get; private set; }
        public string Title { get; private set; }
        public CurrencyType Currency { get; private set; }
        public int Cost { get; private set; }

        /// <summary>
        /// Every set triggers a save, even when the value is unchanged, so Combine issues one write
        /// per item it touches.
        /// </summary>
        public int Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                Save();
            }
        }

        public int Chance { get; set; }
        public int TaskChance { get; set; }
        public LockState LockState { get; set; }
        public ICollection Collection { get; private set; }

        /// <summary>
        /// Chance and Cost change only when the entry is numeric; Currency is always reset, to Gold
        /// only when IsGold is the boolean true and to Diamonds otherwise, including when IsGold is
        /// absent.
        /// </summary>
        public void InitExtParameters(LuaTable paramsTable)
        {
            var chance = paramsTable["Chance"];
            if(chance is double || chance is long)
                Chance = (int) System.Convert.ToDouble(chance);
            var cost = paramsTable["Cost"];
            if(cost is double || cost is long)
                Cost = (int) System.Convert.ToDouble(cost);
            var isGold = paramsTable["IsGold"];
            if(isGold is bool && (bool) isGold)
                Currency = CurrencyType.Gold;
            else
                Currency = CurrencyType.Diamonds;
        }

        #endregion

        private void Save()
        {
            _collectionsDbAccess.SetCollectionData(new CollectionModel
            {
                Name = Name,
                Quantity = Quantity
            });
        }
    }
}
