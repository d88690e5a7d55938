/*
 * Base for a panel content view that owns panel items, keyed both by item id and by group id.
 * Initialize must run first: it binds the owning panel, picks the root for new items and puts the
 * pre-placed ExistingItems into a default group. New items are instantiated from prefabs the panel
 * looks up by name, given the next item id and parented under ItemsRoot. Every item added here
 * goes into one group map and into itemsById together, and the removal paths take it out of both
 * while destroying its GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.TaskSystem
{
	public abstract class PanelContentAbstract : MonoBehaviour, IPanelContent
    {
        [Tooltip("Если не задано, то корнем будет объект, на котором находится контент")]
        [SerializeField]
        protected Transform itemsRoot;

        /// <summary>
        /// Panel passed to Initialize; _AddItemToGroup asks it for prefabs, so adding items before
        /// Initialize fails.
        /// </summary>
        protected ITaskPanel taskPanelInstance;

        /// <summary>
        /// Next item id to hand out; ids start at 0, grow by one per item, and only Clear resets
        /// the counter.
        /// </summary>
        protected int itemIdCounter;
        /// <summary>
        /// Next group id; AddGroup returns it and then increments it.
        /// </summary>
        protected int groupIdCounter;

        /// <summary>
        /// Items already placed under the content, supplied by subclasses, which Initialize
        /// registers without instantiating anything.
        /// </summary>
        protected abstract IEnumerable<IPanelItem> ExistingItems { get; }

        public Transform ItemsRoot { get; protected set; }

		public virtual void Initialize(ITaskPanel instance)
		{
            taskPanelInstance = instance;

            ItemsRoot = itemsRoot != null ? itemsRoot : transform;
            
            // Создаем группу по умолчанию
            int groupId = AddGroup();
            var group = groups[groupId];

            // Добавляем существующие в группу по умолчанию
            foreach (var item in ExistingItems)
            {
                // Existing items are re-parented to their current parent, so they stay where they
                // were placed rather than moving under ItemsRoot.
                item.Initialize(itemIdCounter, ((MonoBehaviour)item).transform.parent);

                group.Add(itemIdCounter, item);
                itemsById.Add(itemIdCounter, item);

                itemIdCounter++;
            }
        }

        /// <summary>
        /// Each call creates a fresh group holding only the new item. A missing prefab still uses
        /// up a group id and leaves that group empty.
        /// </summary>
        public virtual T AddItem<T>(string prefabName) where T : IPanelItem
        {
            return (T) _AddItemToGroup(prefabName, AddGroup());
        }

        public virtual IPanelItem AddItem(string prefabName)
        {
            return _AddItemToGroup(prefabName, AddGroup());
        }

        public T AddItemToGroup<T>(string prefabName, int groupId) where T : IPanelItem
        {
            return (T) _AddItemToGroup(prefabName, groupId);
        }

        public IPanelItem AddItemToGroup(string prefabName, int groupId)
        {
            return _AddItemToGroup(prefabName, groupId);
        }

        public virtual IPanelItem GetItem(int itemId)
        {
            IPanelItem item;
            if (itemsById.TryGetValue(itemId, out item)) return item;

            Debug.LogErrorFormat("PanelContent: item with id {0} doesn't exist!", itemId);
            return null;
        }

        /// <summary>
        /// Uses as, so an item of another type returns null without a log, while a missing id logs
        /// through GetItem.
        /// </summary>
        public virtual T GetItem<T>(int itemId) where T : class, IPanelItem
        {
            return GetItem(itemId) as T;
        }

        /// <summary>
        /// A live view of the id map's values, which changes as items are added or removed.
        /// </summary>
        public ICollection<IPanelItem> ItemsCollection
        {
            get { return itemsById.Values; }
        }

        public int Count { get { return itemsById.Count; } }

        /// <summary>
        /// Searches the groups for the id. The item's GameObject is destroyed together with its
        /// component.
        /// </summary>
        public virtual void RemoveItem(int itemId)
        {
            foreach (var group in groups.Values)
            {
                IPanelItem item;
                if (false == group.TryGetValue(itemId, out item)) continue;

                // Unity defers Destroy until the end of the frame, but the item leaves both maps
                // immediately.
                Destroy(((MonoBehaviour)item).gameObject);
                group.Remove(itemId);
                itemsById.Remove(itemId);
                return;
            }

            Debug.LogErrorFormat("PanelContent: item with id {0} doesn't exist!", itemId);
        }

        public virtual int AddGroup()
        {
            // The counter only moves forward, so each new key is unique and Dictionary.Add never
            // meets a duplicate from here.
            groups.Add(groupIdCounter, new Dictionary<int, IPanelItem>());
            return groupIdCounter++;
        }

        public virtual void ClearGroup(int groupId)
        {
            _ClearGroup(groupId, 0);
        }

        public virtual void RemoveGroup(int groupId)
        {
            _ClearGroup(groupId, 1);
        }

        public virtual void Clear()
        {
            // Mode 2 destroys each group's items without changing the group map while it is being
            // enumerated; the map is emptied afterwards in one step.
            foreach(int groupId in groups.Keys) _ClearGroup(groupId, 2);

            groups.Clear();
            itemsById.Clear();
            // Item ids restart at 0, while groupIdCounter keeps its value, so the next AddGroup
            // does not reuse id 0.
            itemIdCounter = 0;
        }

        public virtual bool Active { get { return gameObject.activeInHierarchy; } set { gameObject.SetActive(value); } }

        protected IPanelItem _AddItemToGroup(string prefabName, int groupId)
        {
            // The prefab is looked up first, so a bad name logs once and the group is never
            // checked.
            var prefab = taskPanelInstance.GetItemPrefab(prefabName);

            if (null != prefab)
            {
                var group = GetGroup(groupId);

                if (null != group)
                {
                    // Instantiate clones the prefab component together with its GameObject;
                    // Initialize then gives the clone the current counter value as its id.
                    var item = (IPanelItem)Instantiate((MonoBehaviour)prefab);
                    item.Initialize(itemIdCounter, ItemsRoot);

                    group.Add(itemIdCounter, item);
                    itemsById.Add(itemIdCounter, item);

                    // Incremented only after both maps have used the same key.
                    itemIdCounter++;

                    return item;
                }
            }
            else Debug.LogErrorFormat("PanelContent: prefab with name '{0}' doesn't exist!!", prefabName);

            return null;
        }

        /// <summary>
        /// Returns null with a logged error for an unknown id, and callers treat null as "do
        /// nothing".
        /// </summary>
        protected Dictionary<int, IPanelItem> GetGroup(int groupId)
        {
            Dictionary<int, IPanelItem> group;
            if (groups.TryGetValue(groupId, out group)) return group;

            Debug.LogErrorFormat("PanelContent: Group with id {0} doesn't exist!", groupId);
            return null;
        }

        /// <summary>
        /// Mode 0 empties the group but keeps it, mode 1 removes it, and mode 2 leaves the group
        /// map to the caller. The item GameObjects are destroyed.
        /// </summary>
        protected void _ClearGroup(int groupId, int mode)
        {
            Dictionary<int, IPanelItem> group = GetGroup(groupId);
            if (null == group) return;

            // Removal from itemsById uses item.Id, so it depends on each item reporting the id it
            // was registered under, which Initialize sets.
            foreach (IPanelItem item in group.Values)
            {
                itemsById.Remove(item.Id);
                Destroy(((MonoBehaviour)item).gameObject);
            }

            // Mode 2 and any other value leave the group map as it is.
            if (1 == mode) groups.Remove(groupId);
            else if (0 == mode) group.Clear();
        }

        /// <summary>
        /// Group id to (item id to item); itemsById holds the same items in one flat map for direct
        /// lookup.
        /// </summary>
        protected readonly Dictionary<int, Dictionary<int, IPanelItem>> groups = new Dictionary<int, Dictionary<int, IPanelItem>>();
        protected readonly Dictionary<int, IPanelItem> itemsById = new Dictionary<int, IPanelItem>();
    }
}
