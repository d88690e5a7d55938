/*
 * Keeps the player's items as a process-wide singleton, filled from DataAccess by Initialize and
 * reached through Instance. Items are unique by name, compared case-insensitively. Every add or
 * insert goes through InternalAdd and every removal through InternalRemove, which raise OnAddItem
 * and OnRemoveItem on the static Events object. Public methods validate their arguments first and,
 * on bad input, log an error and do nothing rather than throw. Changes are written to DataAccess
 * only when a caller passes serialize as true; every other operation changes the list in memory
 * alone.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ObleNia
{
    public class Inventory : IInventory
    {
        public static IInventory Instance => _instance;

        public static IInventoryEvents Events { get; private set; }

        /// <summary>
        /// Events is created before the loading loop because InternalAdd raises OnAddItem for each
        /// stored item; those adds pass serialize false, so loading doesn't write the items back.
        /// </summary>
        public static void Initialize()
        {
            if (_instance == null)
            {
                _instance = new Inventory();
                Events = new InventoryEvents();

                var items = DataAccess.Instance.InvGetList();
                for (var i = 0; i < items.Count; i++)
                {
                    _instance.Add((string)items[i]);
                }
            }
            else
            {
                Debug.LogError("Inventory class already initialized!");
            }
        }

        /// <summary>
        /// The index must name an existing slot, so Insert can't append: with 3 items, indices 0 to
        /// 2 are accepted and 3 is rejected with a logged error.
        /// </summary>
        public void Insert(int index, string name)
        {
            if (ValidateIndexRange(index) && ValidateName(name))
            {
                var item = new InventoryItem(name);
                InternalAdd(item, false, index);
            }
        }

        public void Insert(int index, IInventoryItem inventoryItem)
        {
            if (ValidateIndexRange(index) && ValidateInvItem(inventoryItem))
            {
                InternalAdd(inventoryItem, false, index);
            }
        }

        /// <summary>
        /// The new item takes the removed item's index, raising OnRemoveItem and then OnAddItem;
        /// false means an empty name, a null item, or an existsItem that wasn't found.
        /// </summary>
        public bool Replace(string existsItem, IInventoryItem newItem)
        {
            if (ValidateName(existsItem) && ValidateInvItem(newItem))
            {
                var index = InternalRemove(existsItem, false);
                if (index != -1)
                {
                    InternalAdd(newItem, false, index);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Swaps positions in place without raising events or touching DataAccess; if both names
        /// resolve to the same item, the list is unchanged.
        /// </summary>
        public bool Exchange(string existsItem1, string existsItem2)
        {
            if (ValidateExistence(existsItem1) && ValidateExistence(existsItem2))
            {
                var index1 = IndexOf(existsItem1);
                var index2 = IndexOf(existsItem2);
                var tempItem = _items[index1];
                _items[index1] = _items[index2];
                _items[index2] = tempItem;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises no remove events and leaves the stored data as it is.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// Returns null for an out-of-range index instead of throwing, and logs nothing.
        /// </summary>
        public IInventoryItem this[int index] => index < 0 || index >= _items.Count ? null : _items[index];

        /// <summary>
        /// Case-insensitive lookup, so "Key" and "key" find the same item; returns null when there
        /// is no match.
        /// </summary>
        public IInventoryItem this[string name] => _items.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

        public void Add(string name, bool serialize = false)
        {
            if (!ValidateName(name))
            {
                return;
            }

            var item = new InventoryItem(name);
            InternalAdd(item, serialize);
        }

        public void Add(IInventoryItem inventoryItem)
        {
            if (ValidateInvItem(inventoryItem) && ValidateName(inventoryItem.Name))
            {
                InternalAdd(inventoryItem, false);
            }
        }

        public void Remove(string name, bool serialize = false)
        {
            if (ValidateName(name))
            {
                InternalRemove(name, serialize);
            }
        }

        public void Remove(int index)
        {
            if (ValidateIndexRange(index))
            {
                InternalRemove(index, false);
            }
        }

        public int Count => _items.Count;

        /// <summary>
        /// Logs an error for an empty or null name before answering false.
        /// </summary>
        public bool HasItem(string name) => ValidateName(name) && this[name] != null;

        public int IndexOf(string name)
        {
            if (!ValidateName(name)) return -1;

            return _items.FindIndex(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public int IndexOf(IInventoryItem item)
        {
            if (!ValidateInvItem(item)) return -1;

            // Matches by the list's default equality on the item object, not by name.
            return item == null ? -1 : _items.IndexOf(item);
        }

        public void UpdateResourceKeys()
        {
            _items.ForEach(x => x.GenerateResourceKeys());
        }

        /// <summary>
        /// Clearing the list and dropping the instance lets Initialize run again; that call
        /// replaces Events with a new object, so earlier subscribers stop receiving events.
        /// </summary>
        public void Destroy()
        {
            Clear();
            _instance = null;
        }

        private bool ValidateInvItem(IInventoryItem item)
        {
            if (item == null)
            {
                Debug.LogErrorFormat("{0}: Inventory item is null.", GetType().Name);
                return false;
            }

            return ValidateName(item.Name);
        }

        private bool ValidateName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                Debug.LogErrorFormat("{0}: Item name is empty or null.", GetType().Name);
                return false;
            }

            return true;
        }

        private bool ValidateIndexRange(int index)
        {
            if (index < 0 || index >= _items.Count)
            {
                Debug.LogErrorFormat("{0}: Inventory index ({1}) out of range.", GetType().Name, index);
                return false;
            }

            return true;
        }

        private bool ValidateExistence(string name)
        {
            if (!HasItem(name))
            {
                Debug.LogErrorFormat("{0}: Can't found item with name \"{1}\" in inventory.", GetType().Name, name);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The duplicate check covers every add path, so a name that differs only in case logs an
        /// error and leaves both the list and DataAccess untouched; an insertIndex below zero
        /// appends.
        /// </summary>
        private void InternalAdd(IInventoryItem item, bool serialize, int insertIndex = -1)
        {
            var name = item.Name;

            if (HasItem(name))
            {
                Debug.LogErrorFormat("{0}: Can't perform add/insert operation. Item \"{1}\" exists.",
                    GetType().Name, name);
                return;
            }

            if (insertIndex < 0)
            {
                _items.Add(item);
            }
            else
            {
                _items.Insert(insertIndex, item);
            }

            if (serialize)
            {
                DataAccess.Instance.InvAddItems(name, 1);
            }

            Events.OnAddItem.Invoke(name);
        }

        private int InternalRemove(string itemName, bool serialize)
        {
            // Returns -1 when the name is absent, which Replace uses to skip the insert.
            if (!ValidateExistence(itemName)) return -1;

            var index = IndexOf(itemName);
            return InternalRemove(index, serialize);
        }

        /// <summary>
        /// Callers must pass a valid index. The event carries the position the item held before
        /// removal: removing the second of three items reports index 1.
        /// </summary>
        private int InternalRemove(int index, bool serialize)
        {
            var name = _items[index].Name;
            _items.RemoveAt(index);

            if (serialize)
            {
                DataAccess.Instance.InvRemoveItems(name, 1);
            }

            Events.OnRemoveItem.Invoke(name, index);
            return index;
        }

        private Inventory()
        {
        }

        private static IInventory _instance;

        private readonly List<IInventoryItem> _items = new List<IInventoryItem>();

    }
}
