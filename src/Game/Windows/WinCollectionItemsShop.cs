/*
 * Fills a fixed set of shop slots with combine items and keeps sprite load tasks for their icons.
 * The tasks are released when the window is destroyed. Each call to ShowCollectionItems replaces
 * the task list before loading.
 */
using System.Collections.Generic;
using Game.Collections;
using Game.Helpers;
using Game.UI;
using ObleNia;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using ObleNia.ResourceSystem.Loading;
using ObleNia.Windows;
using UnityEngine;

namespace Game.Windows
{
    public class WinCollectionItemsShop : WinBase
    {
        [SerializeField] protected List<CombineItemShopView> items;

        private readonly List<ResourceLoadTask> _resourceLoadTasks = new List<ResourceLoadTask>(4);

        public void ShowCollectionItems(List<ICombineItem> combineItems)
        {
            LoadResources(combineItems);

            // Slots beyond combineItems.Count are hidden. With 4 slots and 3 items, slot 3 is
            // turned off.
            for (int i = 0, cnt = items.Count; i < cnt; i++)
            {
                if (i < combineItems.Count)
                {
                    items[i].AssignItem(combineItems[i]);
                }
                else
                {
                    items[i].gameObject.SetActive(false);
                }
            }
        }

        protected override void OnDestroy()
        {
            UnloadResources();
            base.OnDestroy();
        }

        private void LoadResources(List<ICombineItem> combineItems)
        {
            // если покупают несколько комбинаций подряд
            // то список ресурсов будет увеличиваться
            _resourceLoadTasks.Clear();
            const string coldPath = "_common_items";
            char delimiter = CompositeKey.delimiter;

            foreach (var combineItem in combineItems)
            {
                // The icon key is the shared common-items group, the composite key delimiter and
                // the item name.
                var resourceLoadTask = new ResourceLoadTask(ResourceType.Sprite,
                    $"{coldPath}{delimiter}{combineItem.Item.Name}", this);
                _resourceLoadTasks.Add(resourceLoadTask);
                resourceLoadTask.Load();
            }
        }

        private void UnloadResources()
        {
            // Only the tasks from the latest ShowCollectionItems call are released, because
            // LoadResources clears the list.
            foreach (var task in _resourceLoadTasks)
            {
                task.UnloadResource();
            }
        }
    }
}
