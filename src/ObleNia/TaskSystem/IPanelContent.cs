/*
 * Panel content that holds items created from prefab names under a root transform, optionally in
 * integer groups, with typed and untyped add and get.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.TaskSystem
{
    public interface IPanelContent
    {
        Transform ItemsRoot { get; }
        bool Active { get; set; }
        void Initialize(ITaskPanel instance);    

        IPanelItem AddItem(string prefabName);
        T AddItem<T>(string prefabName) where T : IPanelItem;

        IPanelItem AddItemToGroup(string prefabName, int groupId);
        T AddItemToGroup<T>(string prefabName, int groupId) where T : IPanelItem;

        IPanelItem GetItem(int itemId);
        /// <summary>
        /// The typed GetItem also requires a reference type, unlike the typed AddItem.
        /// </summary>
        T GetItem<T>(int itemId) where T : class, IPanelItem;

        ICollection<IPanelItem> ItemsCollection { get; }

        int Count { get; }

        void RemoveItem(int itemId);

        /// <summary>
        /// Returns an int group id, the same kind of id that the group methods take.
        /// </summary>
        int AddGroup();

        void ClearGroup(int groupId);

        void RemoveGroup(int groupId);

        void Clear();
    }
}
