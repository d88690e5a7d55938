/*
 * Lists all collections in a recycling scroll view and loads the icons of visible collections
 * through a shared task processor. SelectCollectionsList builds one task list per collection, in
 * the same order as _collections. SetupView binds a recycled view to an index and first releases
 * the tasks of its previous index. Finished tasks come back through OnLoadingDone, which hands
 * each one to the view that owns it or unloads it. A sort toggle waits for the processor to go
 * idle, then unloads every view and rebuilds the lists.
 */
using System;
using System.Collections.Generic;
using Game.Analytics;
using Game.Collections;
using Game.Helpers.ResourceTasks;
using Game.UI;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using ObleNia.ResourceSystem.Loading;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public class WinCollections : WinBase, IResourceTaskEventsHandler
    {
        [SerializeField] protected Toggle sortToggle;
        [SerializeField] protected Transform childContainer;
        [SerializeField] protected CollectionView collectionPrefab;
        [SerializeField] protected Helpers.ResourceTaskProcessor taskProcessor;
        [SerializeField] protected CollectionsOptimizedScrollView optimizedScrollView;

        private IList<ICollection> _collections;
        /// <summary>
        /// Parallel to _collections: entry i holds the icon tasks for _collections[i], so both
        /// lists are rebuilt together.
        /// </summary>
        private List<List<IResourceTask>> _resourceTasks;

        private readonly ICollectionsManager _manager = CollectionsManager.Instance;

        private bool SortingEnabled => sortToggle.isOn;

        protected override void Initialize(params object[] args)
        {
            base.Initialize();
            // The spinner stays loaded for the window's lifetime and is released in OnDestroy.
            ResManagerProvider.Get<IGraphUiResource>().LoadResource("spinner_white", this);
            _resourceTasks = new List<List<IResourceTask>>(_manager.Collections.Count);
            SelectCollectionsList();
            optimizedScrollView.Initialize();
            optimizedScrollView.SetDelegates(CreateView, SetupView);
            optimizedScrollView.ListSize = _manager.Count;
            optimizedScrollView.OnRectTransformChanged();

            sortToggle.onValueChanged.AddListener(_ => OnChnageSortOrder());
        }

        private void SelectCollectionsList()
        {
            _resourceTasks.Clear();
            _collections = SortingEnabled ? _manager.GetSortedCollections() : _manager.Collections;
            foreach (var collection in _collections)
            {
                var resourceTasks = new List<IResourceTask>(9);
                var items = collection.Items;

                string icons = collection.Name + "_icon";
                // Icon tasks start at item index 1, so items[0] gets none. With 9 items this makes
                // 8 tasks before the combine item icons are added.
                for (int i = 1; i < items.Count; i++)
                {
                    var resourceLoadTask = new ResourceLoadTask(ResourceType.Sprite, $"{icons}{CompositeKey.delimiter}{items[i].Name}", collection);
                    resourceTasks.Add(new ResourceTask(collection.Name, resourceLoadTask, this));
                }

                const string coldPath = "_common_items_icon";

                foreach (var combineItem in collection.CombineItems)
                {
                    var resourceLoadTask = new ResourceLoadTask(ResourceType.Sprite,
                        $"{coldPath}{CompositeKey.delimiter}{combineItem.Item.Name}", collection);
                    resourceTasks.Add(new ResourceTask(collection.Name, resourceLoadTask, this));
                }

                _resourceTasks.Add(resourceTasks);
            }
        }

        private CollectionView CreateView(RectTransform parent)
        {
            var v = Instantiate(collectionPrefab, parent, false);
            var r = v.GetComponent<RectTransform>();
            r.anchorMin = new Vector2(0.0f, 1.0f);
            r.anchorMax = new Vector2(1.0f, 1.0f);
            r.pivot = new Vector2(0.0f, 1.0f);
            return v;
        }

        private void SetupView(CollectionView view, int index)
        {
            var collection = _collections[index];

            UnloadViewResources(view);

            List<IResourceTask> resourceTasks = _resourceTasks[index];

            // A negative Index means the view is not bound to any collection. Preloading happens
            // only then, and not while a sort change is pending, because the toggle is
            // non-interactable during that time.
            if (sortToggle.interactable && view.Index < 0)
            {
                taskProcessor.PreLoad(resourceTasks);
            }

            view.AssignCollection(collection, index, resourceTasks, RefreshView, taskProcessor);

            // If every task is already done, the view finishes at once with the first task.
            // Otherwise it shows its waiting state until OnLoadingDone delivers the tasks.
            if (taskProcessor.Load(resourceTasks))
            {
                if (resourceTasks.TrueForAll(x => x.State == ResourceTaskState.LoadingDone))
                {
                    view.OnLoadingDone(resourceTasks[0]);
                }
                else
                {
                    view.WaitLoading();
                }
            }
            else
            {
                Debug.LogWarningFormat("LOAD ERROR {0}", resourceTasks[0]);
            }
        }

        private void UnloadViewResources(CollectionView view)
        {
            // An unbound view holds no tasks to release.
            if (view.Index < 0) return;
            var resourceTasks = _resourceTasks[view.Index];

            if (taskProcessor.UnLoad(resourceTasks))
            {
                view.OnIconResourcesUnloaded();
            }
            else
            {
                Debug.LogWarningFormat("UNLOAD ERROR {0}", resourceTasks[0]);
            }
        }

        protected override void OnDestroy()
        {
            Statistics.Instance.Event("Blastworks.collection_exit");

            // Processing stops first. Then every task of every collection is unloaded, not only
            // the tasks of views that are currently bound.
            taskProcessor.StopProcessing();
            foreach (var task in _resourceTasks)
            {
                foreach (var item in task)
                {
                    item.UnLoad();
                }
            }

            ResManagerProvider.Get<IGraphUiResource>().UnLoadResource("spinner_white", this);

            base.OnDestroy();
        }

        private void RefreshView()
        {
            foreach (var pref in optimizedScrollView.Prefabs)
            {
                pref.RefreshView();
            }
        }

        /// <summary>
        /// The toggle is disabled so it cannot be changed again meanwhile. The actual reorder runs
        /// only once the processor reports idle.
        /// </summary>
        private void OnChnageSortOrder()
        {
            sortToggle.interactable = false;
            taskProcessor.OnProcessingIdle.AddListener(ChangingSortOrder);
        }

        private void ChangingSortOrder()
        {
            // Each bound view drops its icons and tasks and is reset before the lists are rebuilt,
            // because its old index would point into the replaced task lists.
            foreach (var view in optimizedScrollView.Prefabs)
            {
                if (view.Index < 0) continue;
                view.OnIconResourcesUnloaded();
                view.WaitLoading();
                List<IResourceTask> resourceTasks = _resourceTasks[view.Index];
                foreach (var task in resourceTasks)
                {
                    task.UnLoad();
                }
                view.ResetIndex();
            }

            // The processor's loaded groups are cleared, the lists are rebuilt in the new order
            // and the scroll view rebinds its views. Only after that is the listener removed and
            // the toggle enabled again.
            taskProcessor.ClearLoadedGroups();
            SelectCollectionsList();
            optimizedScrollView.OnRectTransformChanged();
            taskProcessor.OnProcessingIdle.RemoveListener(ChangingSortOrder);
            sortToggle.interactable = true;
        }

        /// <summary>
        /// The first view that holds the finished task receives it. If no view holds it, for
        /// example because its view was rebound to another index, the task is unloaded.
        /// </summary>
        public void OnLoadingDone(IResourceTask task)
        {
            foreach (var pref in optimizedScrollView.Prefabs)
            {
                if (pref.ContainsTask(task))
                {
                    pref.OnLoadingDone(task);
                    return;
                }
            }
            if (!taskProcessor.UnLoad(task))
            {
                Debug.LogWarningFormat("FORCE UNLOAD ERROR {0}", task);
            }
        }

        /// <summary>
        /// Left empty, because no window state depends on a task before it unloads.
        /// </summary>
        public void OnBeforeUnLoading(IResourceTask task)
        {
        }
    }
}
