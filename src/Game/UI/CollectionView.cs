using System;
using System.Collections.Generic;
using Game.Collections;
using Game.Helpers;
using Game.Helpers.ResourceTasks;
using Game.Windows;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// Row for one collection in the collections window: the title, the icons of items 2..N with
    /// their counts, the combine items and the combine button. The window's resource tasks list the
    /// item icons in item order and then the combine item icons, and the row shows each as it
    /// loads.
    /// </summary>
    public class CollectionView : MonoBehaviour
    {
        [SerializeField] protected GartevikText title;
        [SerializeField] protected List<CollectionItemIcon> itemIcons;
        [SerializeField] protected List<CombineItemIconView> combineItemIcons;
        [SerializeField] protected GartevikButton combineButton;

        private ICollection _collection;
        private List<IResourceTask> _resourceTasks;
        private Action _refreshView;

        public int Index { get; private set; }

        protected void Awake()
        {
            // -1 marks a view that has no collection assigned yet.
            Index = -1;
            combineButton.onClick.AddListener(OnClickCombine);
        }

        public void ResetIndex()
        {
            Index = -1;
        }

        public void AssignCollection(ICollection collection, int index, List<IResourceTask> resourceTasks, Action refreshView, ResourceTaskProcessor taskProcessor)
        {
            _collection = collection;
            _resourceTasks = resourceTasks;
            _refreshView = refreshView;
            Index = index;

            title.text = collection.Title;

            // The first item is the collection's own prize, so the icons start at the second.
            for (int i = 0; i < itemIcons.Count; i++)
            {
                bool used = i + 1 < collection.Items.Count;
                itemIcons[i].gameObject.SetActive(used);
                if (used)
                    itemIcons[i].Initialize(collection.Items[i + 1]);
            }

            for (int i = 0; i < combineItemIcons.Count; i++)
            {
                if (i < collection.CombineItems.Count)
                    combineItemIcons[i].Initialize(collection, collection.CombineItems[i], refreshView);
                else
                    combineItemIcons[i].Hide();
            }

            RefreshView();
        }

        public void WaitLoading()
        {
            ForEachIcon((itemIcon, combineIcon) =>
            {
                if (itemIcon != null) itemIcon.WaitLoading();
                else combineIcon.WaitLoading();
            });
        }

        /// <summary>
        /// Shows every icon whose task has finished loading, so it also serves the call the window
        /// makes when all tasks of the row were already loaded.
        /// </summary>
        public void OnLoadingDone(IResourceTask task)
        {
            ForEachIcon((itemIcon, combineIcon, iconTask) =>
            {
                if (iconTask.State != ResourceTaskState.LoadingDone) return;
                if (itemIcon != null) itemIcon.OnLoadingDone(iconTask);
                else combineIcon.OnIconResourceLoaded();
            });
        }

        public bool ContainsTask(IResourceTask task)
        {
            return _resourceTasks != null && _resourceTasks.Exists(x => x == task);
        }

        public void OnIconResourcesUnloaded()
        {
            ForEachIcon((itemIcon, combineIcon, iconTask) =>
            {
                if (itemIcon != null) itemIcon.OnBeforeUnLoading(iconTask);
                else combineIcon.OnIconResourceUnLoaded();
            });
        }

        /// <summary>
        /// Shows the current counts and whether the collection can be combined.
        /// </summary>
        public void RefreshView()
        {
            if (_collection == null) return;

            for (int i = 0; i < itemIcons.Count && i + 1 < _collection.Items.Count; i++)
            {
                itemIcons[i].SetText(Tools.NumberToString(_collection.Items[i + 1].Quantity));
            }

            for (int i = 0; i < combineItemIcons.Count && i < _collection.CombineItems.Count; i++)
            {
                combineItemIcons[i].UpdateView();
            }

            combineButton.interactable = _collection.GetPossibleCombineCount() > 0;
        }

        private void ForEachIcon(Action<CollectionItemIcon, CombineItemIconView> action)
        {
            ForEachIcon((itemIcon, combineIcon, task) => action(itemIcon, combineIcon));
        }

        /// <summary>
        /// Pairs each task of the row with its icon: item icons first, then combine item icons.
        /// </summary>
        private void ForEachIcon(Action<CollectionItemIcon, CombineItemIconView, IResourceTask> action)
        {
            if (_collection == null || _resourceTasks == null) return;

            int itemTasks = _collection.Items.Count - 1;
            for (int k = 0; k < _resourceTasks.Count; k++)
            {
                if (k < itemTasks)
                {
                    if (k < itemIcons.Count) action(itemIcons[k], null, _resourceTasks[k]);
                }
                else if (k - itemTasks < combineItemIcons.Count)
                {
                    action(null, combineItemIcons[k - itemTasks], _resourceTasks[k]);
                }
            }
        }

        /// <summary>
        /// Combining turns one of each item into the collection's prize and pays its reward; every
        /// row is then refreshed, since combine items are shared between collections.
        /// </summary>
        private void OnClickCombine()
        {
            if (_collection == null || !_collection.Combine()) return;

            CurrencyHelper.Reward(_collection.Reward);
            WinCollectionComplete window;
            WindowsManager.Instance.OpenWindow(out window);
            window.Show(_collection);

            if (_refreshView != null) _refreshView();
        }
    }
}
