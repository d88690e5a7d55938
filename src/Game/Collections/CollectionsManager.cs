/*
 * Loads all collections from a Lua script and serves item lookup, sorting and unlocking to the
 * rest of the game through the static Instance. Awake sets Instance, and Initialize must be called
 * afterwards to load the script and build everything. CreateCollections reads saved quantities,
 * loads a temporary locale group for titles, builds each collection into a case-insensitive item
 * dictionary shared by all collections, and applies the ItemsExtraParams entry. OnDestroy disposes
 * the collections and the script helper.
 */
using DataAccessLayer;
using DataAccessLayer.Models;
using ObleNia.ResourceSystem;
using NLua;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Collections
{
    public class CollectionsManager : MonoBehaviour, ICollectionsManager
    {
        /// <summary>
        /// A valid collection has MaxItemsCount + 1 items: item 0 plus five parts.
        /// </summary>
        public const int MaxItemsCount = 5;
        public const int MaxCombineItemsCount = 4;
        private const string CollectionLuaFilepath = "Chapters/_common_lua/_collections.lua";

        /// <summary>
        /// Case-insensitive and shared by all collections, so "Coin" and "coin" resolve to the same
        /// item.
        /// </summary>
        private readonly IDictionary<string, ICollectionItem> _collectionItems = new Dictionary<string, ICollectionItem>(256, System.StringComparer.OrdinalIgnoreCase);
        private readonly List<ICollection> _collections = new List<ICollection>(64);
        private readonly CollectionsDbAccess _collectionsDbAccess = new CollectionsDbAccess();
        private readonly LuaScriptHelper _luaScriptHelper = new LuaScriptHelper();

        public static ICollectionsManager Instance { get; private set; }

        private CollectionsManager()
        {
        }

        /// <summary>
        /// A second instance logs an error and leaves Instance pointing at the first.
        /// </summary>
        protected void Awake()
        {
            if(Instance != null)
            {
                Debug.LogErrorFormat("Only one instance of collections manager is allowed!");
                return;
            }

            Instance = this;
        }

        /// <summary>
        /// Instance is cleared only if it is this object, so destroying a rejected duplicate leaves
        /// the first manager registered.
        /// </summary>
        protected void OnDestroy()
        {
            if(object.ReferenceEquals(Instance, this))
                Instance = null;

            foreach(var collection in _collections)
            {
                ((System.IDisposable) collection).Dispose();
            }
            _collections.Clear();

            _luaScriptHelper.Dispose();
        }

        /// <summary>
        /// When the script does not load, nothing is built and Collections stays empty.
        /// </summary>
        public void Initialize()
        {
            _luaScriptHelper.LoadScript(ExtDataUpdater.LuaScriptsPath + CollectionLuaFilepath);

            if(_luaScriptHelper.LuaObject == null)
            {
                Debug.LogErrorFormat("{0}: Can't read collections list.", GetType().Name);
                return;
            }

            CreateCollections(_luaScriptHelper.LuaObject.GetTable("collections"));
        }

        /// <summary>
        /// Returns null for an unknown name; the error is logged only when showErrorLog is true.
        /// </summary>
        public ICollectionItem GetItem(string itemName, bool showErrorLog = true)
        {
            ICollectionItem item;
            if(_collectionItems.TryGetValue(itemName, out item) == false)
            {
                if(showErrorLog)
                    Debug.LogErrorFormat("{0}: Can't found collection item named \"{1}\".", GetType().Name, itemName);
            }
            return item;
        }

        public int Count { get { return _collections.Count; } }

        public List<ICollection> Collections { get { return _collections; } }

        /// <summary>
        /// Refreshes every Weight, then selection-sorts a copy by moving the smallest weight to the
        /// end, which orders by descending Weight. Example: weights [5, 9, 2] keep 2 last, then
        /// swap 9 forward, giving [9, 5, 2]. The order of _collections itself is left unchanged.
        /// </summary>
        public List<ICollection> GetSortedCollections()
        {
            _collections.ForEach(x => x.UpdateSortWeight());
            var collections = new List<ICollection>(_collections);
            for(var i = collections.Count - 1; i > 0; i--) 
            {
                var minIndex = i;
                var minWeight = collections[i].Weight;
                for(var j = i - 1; j >= 0; j--)
				{
                    var weight = collections[j].Weight;
                    if(weight < minWeight)
                    {
                        minWeight = weight;
                        minIndex = j;
                    }
                }
                if(i != minIndex)
                {
                    var temp = collections[i]; 
                    collections[i] = collections[minIndex]; 
                    collections[minIndex] = temp;            
                }
            }
            return collections;
        }

        /// <summary>
        /// Chance 0 clears the lock state; any other chance puts the item in the InTask state and
        /// overwrites its Chance.
        /// </summary>
        public void UnlockItem(string itemName, int chance)
        {
            var collectionItem = GetItem(itemName, true);
            if(collectionItem != null)
            {
                if(chance == 0)
                {
                    collectionItem.LockState = LockState.None;
                }
                else
                {
                    collectionItem.LockState = LockState.InTask;
                    collectionItem.Chance = chance;
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown item, for an item without a collection (combine-only items
        /// have none) or for an index outside CombineItems.
        /// </summary>
        public string GetCombineItemNameByIndex(string collectionItemName, int index)
        {
            var collectionItem = GetItem(collectionItemName, true);
            if(collectionItem != null && collectionItem.Collection != null 
                && index >= 0 && index < collectionItem.Collection.CombineItems.Count)
            {
                return collectionItem.Collection.CombineItems[index].Item.Name;
            }
            return null;
        }

        /// <summary>
        /// Saved quantities are read once before any item is created, so each CollectionItem starts
        /// from its stored value.
        /// </summary>
        private void CreateCollections(LuaTable collectionTable)
        {
            if(collectionTable == null)
            {
                Debug.LogErrorFormat("{0}: Can't found table \"collections\" in the lua file.", GetType().Name);
                return;
            }

            // Чтение локалей айтемов колекций
            var localeManager = LocaleManager.Instance;
            localeManager.LoadStrings("Assets/GameData/Collections/strings", "@items_collection_localization", false);
            var localeGroup = localeManager.GetGroup("@items_collection_localization");

            var collectionTiemsData = new Dictionary<string, int>(128);
            var collectionTiemsModel = _collectionsDbAccess.ReadAll();
            foreach(var model in collectionTiemsModel)
            {
                collectionTiemsData.Add(model.Name, model.Quantity);
            }

            // The outer using disposes the top-level table after the loop, and each sub-table is
            // disposed after it is processed.
            using(collectionTable)
            {
                foreach(KeyValuePair<object, object> kvp in collectionTable)
                {
                    var key = kvp.Key;
                    var subTable = kvp.Value as LuaTable;
                    if(subTable == null)
                    {
                        Debug.LogErrorFormat("{0}: Table is null.", GetType().Name);
                        continue;
                    }
                    if(key is double || key is long)
                    {
                        // Create collection
                        var collection = new Collection(subTable, _collectionItems, localeGroup, _collectionsDbAccess, collectionTiemsData);
                        // A rejected collection is not kept, but items it created stay in the
                        // shared dictionary.
                        if(collection.Items.Count == CollectionsManager.MaxItemsCount + 1
                            && collection.CombineItems.Count > 0 
                            && collection.Reward != null)
                        {
                            _collections.Add(collection);
                        }
                        else
                        {
                            Debug.LogErrorFormat("{0}: Collection \"{1}\" not valid, skip.", GetType().Name, collection.Name);
                        }
                    }
                    else if(key is string)
                    {
                        // Extra parameters reach only items already in the dictionary when this
                        // entry is met during enumeration.
                        if(string.Equals((string) key, "ItemsExtraParams", System.StringComparison.OrdinalIgnoreCase))
                            InitExtraParameters(subTable);
                    }
                    else
                    {
                        Debug.LogErrorFormat("{0}: Can't create collection. Invalid key type.", GetType().Name);
                    }
                    subTable.Dispose();
                }
            }
            // Освобождаем память занятую локализацией
            localeManager.DeleteGroup("@items_collection_localization");
        }

        /// <summary>
        /// Keys that match no item are skipped silently; malformed entries are logged and their
        /// tables still disposed.
        /// </summary>
        private void InitExtraParameters(LuaTable extParamsTable)
        {
            foreach(KeyValuePair<object, object> kvp in extParamsTable)
            {
                var key = kvp.Key as string;
                var subTable = kvp.Value as LuaTable;
                if(subTable == null || string.IsNullOrEmpty(key))
                {
                    Debug.LogErrorFormat("{0}: Can't read extra parameters.", GetType().Name);
                    if(subTable != null)
                        subTable.Dispose();
                    continue;
                }

                ICollectionItem item;
                if(_collectionItems.TryGetValue(key, out item))
                {
                    item.InitExtParameters(subTable);
                }
                subTable.Dispose();
            }
        }
    }
}
