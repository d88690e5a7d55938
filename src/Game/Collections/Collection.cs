/*
 * Builds one collection from a Lua table: numeric-keyed strings become its items and numeric-keyed
 * {name, count} pairs become combine requirements. Items are looked up in, or added to, a
 * dictionary shared by all collections, so an item named in several places is one object. Combine
 * turns one of each of items 1 to 5 plus the combine requirements into one more of item 0.
 * UpdateSortWeight packs the combine count and quantities into Weight for sorting, and equality
 * compares names case-insensitively.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccessLayer;
using DataAccessLayer.Models;
using ObleNia.ResourceSystem;
using NLua;
using UnityEngine;

namespace Game.Collections
{
    public sealed class Collection : ICollection, System.IEquatable<Collection>, System.IDisposable
    {
        /// <summary>
        /// Sized for MaxItemsCount + 1 entries: item 0, the collection's own item, plus five parts.
        /// </summary>
        private List<ICollectionItem> _collectionItems = new List<ICollectionItem>(CollectionsManager.MaxItemsCount + 1);
        private List<ICombineItem> _combineItems = new List<ICombineItem>(CollectionsManager.MaxCombineItemsCount);
        private LuaTable _reward;

        /// <summary>
        /// Lua numbers arrive as double or long, so both key types are accepted; string entries
        /// beyond the sixth are ignored.
        /// </summary>
        public Collection(LuaTable table, IDictionary<string, ICollectionItem> items, LocaleManager.LocaleGroup localeGroup, CollectionsDbAccess collectionsDbAccess, IDictionary<string, int> collectionTiemsData)
        {
            foreach(KeyValuePair<object, object> kvp in table)
            {
                if((kvp.Key is double || kvp.Key is long) && kvp.Value is string)
                {
                    if(_collectionItems.Count < CollectionsManager.MaxItemsCount + 1)
                    {
                        var itemName = (string) kvp.Value;
                        var title = localeGroup.GetString(itemName + "_title");
                        ICollectionItem item;
                        if(items.TryGetValue(itemName, out item) == false)
                        {
                            // Adding the new item to the shared dictionary makes later collections
                            // naming the same item reuse this instance and its quantity.
                            item = new CollectionItem(itemName, this, title, collectionsDbAccess, collectionTiemsData);
                            items.Add(itemName, item);
                        }
                        // The first string entry gives the collection its Name and Title.
                        if(_collectionItems.Count == 0)
                        {
                            Name = itemName;
                            Title = title;
                        }
                        _collectionItems.Add(item);
                    }
                }
                else if((kvp.Key is double || kvp.Key is long) && kvp.Value is LuaTable)
                {
                    var innerTable = (LuaTable) kvp.Value;
                    // Only a table of exactly two entries with a string name and a numeric count
                    // counts as a combine requirement; other tables are skipped without a log.
                    if(innerTable.Keys.Count == 2 && innerTable[1] is string && (innerTable[2] is double || innerTable[2] is long))
                    {
                        var itemName = (string) innerTable[1];
                        // The count is truncated through double, so 2.0 gives 2.
                        var itemCount = (int) System.Convert.ToDouble(innerTable[2]);
                        ICollectionItem combineItem;
                        if(items.TryGetValue(itemName, out combineItem) == false)
                        {
                            combineItem = new CollectionItem(itemName, null, null, collectionsDbAccess, collectionTiemsData);
                            items.Add(itemName, combineItem);
                        }
                        _combineItems.Add(new CombineItem(combineItem, itemCount));
                    }
                }
            }

            // When only the collection's own item is listed, five parts named Name_1 to Name_5 are
            // generated, with titles looked up by the bare item name rather than with "_title".
            if(_collectionItems.Count == 1)
            {
                for(var i = 1; i <= 5; i++)
                {
                    var itemName = Name + '_' + i;
                    var collecItem = new CollectionItem(itemName, this, localeGroup.GetString(itemName), collectionsDbAccess, collectionTiemsData);
                    _collectionItems.Add(collecItem);
                    items.Add(collecItem.Name, collecItem);
                }
            }
            else if(_collectionItems.Count < CollectionsManager.MaxItemsCount + 1)
            {
                Debug.LogErrorFormat("{0}: There are not enough collection items ({1}).", GetType().Name, _collectionItems.Count);
                return;
            }

            var chanceTable = table["Chance"] as LuaTable;
            if(chanceTable == null)
            {
                Debug.LogErrorFormat("{0}: Can't found \"Chance\" data for collection \"{1}\".", GetType().Name, Name);
                return;
            }
            // Chance entries 1 to 5 go to parts 1 to 5; item 0 gets no chance here.
            for(var i = 1; i <= 5; i++)
            {
                _collectionItems[i].Chance = (int) System.Convert.ToDouble(chanceTable[i]);
            }

            _reward = table["Reward"] as LuaTable;
            if(_reward == null)
            {
                Debug.LogErrorFormat("{0}: Can't found \"Reward\" data for collection \"{1}\".", GetType().Name, Name);
            }
        }

        /// <summary>
        /// The finalizer only drops the list references; the Lua reward table is disposed only
        /// through Dispose().
        /// </summary>
        ~Collection()
        {
            Dispose(false);
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj)) return false;
            var item = obj as Collection;
            return item != null && Equals(item);
        }

        /// <summary>
        /// Names are compared ordinal case-insensitively, matching GetHashCode, so "Coins" and
        /// "coins" are the same collection.
        /// </summary>
        public bool Equals(Collection other)
        {
            if(ReferenceEquals(null, other)) return false;
            if(ReferenceEquals(this, other)) return true;
            return string.Equals(Name, other.Name, System.StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return Name != null ? System.StringComparer.OrdinalIgnoreCase.GetHashCode(Name) : 0;
        }

        #region ICollection

        public string Name { get; private set; }
        public string Title { get; private set; }
        public List<ICollectionItem> Items { get { return _collectionItems; } }
        public List<ICombineItem> CombineItems { get { return _combineItems; } }
        public LuaTable Reward { get { return _reward;} }

        /// <summary>
        /// Packs the combine count above bit 18, the summed part quantities above bit 3 and the
        /// number of non-empty parts (at most 5) in the low bits. Example: 1 combine, sum 7, 3
        /// non-empty parts gives (1&lt;&lt;18)|(7&lt;&lt;3)|3 = 262203.
        /// </summary>
        public void UpdateSortWeight()
        {
            var sumOfQuantity = 0;
            var countMoreNull = 0;
            for(var i = 1; i < _collectionItems.Count; i++)
            {
                sumOfQuantity += _collectionItems[i].Quantity;
                if(_collectionItems[i].Quantity > 0)
                    ++countMoreNull;
            }
            Weight = (uint) ((GetPossibleCombineCount() << 18) | (sumOfQuantity << 3) | (countMoreNull));
        }

        public uint Weight { get; private set; }

        /// <summary>
        /// Returns 0 unless there are exactly six items and at least one requirement; otherwise the
        /// minimum over part quantities and each held/required quotient. Example: smallest part
        /// quantity 2 and a requirement needing 3 with 7 held gives min(2, 7/3) = 2.
        /// </summary>
        public int GetPossibleCombineCount()
        {
            if(Items.Count != CollectionsManager.MaxItemsCount + 1 || CombineItems.Count < 1)
                return 0;
            var count = int.MaxValue;
            for(var i = 1; i < Items.Count; i++)
            {
                count = Mathf.Min(count, Items[i].Quantity);
                if(count == 0)
                    return count;
            }
            foreach(var combineItem in CombineItems)
            {
                count = Mathf.Min(count, combineItem.Item.Quantity / combineItem.Quantity);
                if(count == 0)
                    return count;
            }
            return count;
        }

        /// <summary>
        /// Each Quantity write goes through the item's setter and is saved at once: item 0 gains
        /// one, each part loses one, and each combine item loses its required quantity.
        /// </summary>
        public bool Combine()
        {
            if(GetPossibleCombineCount() == 0)
                return false;
            for(var i = 0; i < Items.Count; i++)
            {
                if(i == 0)
                    Items[i].Quantity += 1;
                else
                    Items[i].Quantity -= 1;
            }
            CombineItems.ForEach(x => x.Item.Quantity -= x.Quantity);
            return true;
        }
        #endregion

        public override string ToString()
        {
            return Name;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose releases the reward table; both paths drop the lists.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(_reward != null)
                {
                    _reward.Dispose();
                    _reward = null;
                }
            }

            _collectionItems = null;
            _combineItems = null;
        }
    }
}
