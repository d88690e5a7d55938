/*
 * Shows the paintings collection as a recycled scroll list whose rows load their preview sprites
 * on demand. Initialize builds one task list per painting, at the same index as in the manager's
 * Paintings list, and hands the scroll view a row factory and a row setup callback. SetupView
 * unloads the tasks of whatever painting a reused row showed before and loads the new painting's
 * tasks. Finished loads come back through OnLoadingDone, which passes each task to the row holding
 * it or releases it if no row does. OnDestroy stops processing and unloads every task and the
 * frame resource taken in Initialize.
 */
using System;
using System.Collections.Generic;
using Game.Analytics;
using Game.Helpers;
using Game.Helpers.ResourceTasks;
using Game.Paintings;
using Game.UI;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using ObleNia.ResourceSystem.Loading;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public class WinPaintings : ObleNia.Windows.WinBase, IResourceTaskEventsHandler
    {
        [SerializeField]
        protected GameObject paintContainer;

        [SerializeField]
        protected PaintView paintPrefab;

        [SerializeField]
        protected ScrollRect scrollRect;

        [SerializeField]
        protected ObleNia.UI.GartevikTextButton btnTopCollectors;

        [SerializeField]
        protected ResourceTaskProcessor taskProcessor;

        [SerializeField]
        protected PaintingsOptimizedScrollView optimizedScrollView;

        /// <summary>
        /// True only while an authentication started from the button is pending; it lets the auth
        /// callback open the leaderboard and tells OnDestroy that a listener is still registered.
        /// </summary>
        private bool _showLeaderBoard;
        private readonly IPaintingsManager _paintingsManager = PaintingsManager.Instance;
        /// <summary>
        /// One single-task list per painting, aligned by index with Paintings; SetupView and
        /// OnDestroy both rely on that alignment.
        /// </summary>
        private List<List<IResourceTask>> _resourceTasks;

        protected override void Initialize(params object[] args)
        {
            base.Initialize();

            // Loaded with this window as owner and released in OnDestroy with the same key and
            // owner.
            ResManagerProvider.Get<IGraphUiResource>().LoadResource("painting_frame_preview", this);

            var count = _paintingsManager.Paintings.Count;
            _resourceTasks = new List<List<IResourceTask>>(count);
            foreach (var painting in _paintingsManager.Paintings)
            {
                // Each preview sprite key combines the painting name plus "_preview" with a
                // "background" part, and the painting travels with its load task.
                var taskKey = new CompositeKey(painting.Name + "_preview", "background");
                var loadTask = new ResourceLoadTask(ResourceType.Sprite, taskKey.FullKey, painting);

                _resourceTasks.Add(new List<IResourceTask>
                {
                    new ResourceTask(painting.Name, loadTask, this)
                });
            }

            // The delegates and list size are set before OnRectTransformChanged, so the rows it
            // lays out are made by CreateView and filled by SetupView for the right count.
            optimizedScrollView.Initialize();
            optimizedScrollView.SetDelegates(CreateView, SetupView);
            optimizedScrollView.ListSize = count;
            optimizedScrollView.OnRectTransformChanged();

            _showLeaderBoard = false;
            btnTopCollectors.onClick.AddListener(OnClickTopCollectors);
            btnTopCollectors.gameObject.SetActive(true);
        }

        protected override void OnDestroy()
        {
            Statistics.Instance.Event("Cyrenix.collection_exit");
            // A pending authentication listener is removed here so its callback cannot run on a
            // destroyed window.
            if (_showLeaderBoard)
            {
                _showLeaderBoard = false;
                GameCenterProvider.Instance.OnAuthenticateEnd.RemoveListener(GameCenterAuthHadler);
            }
            // Processing stops first, then the tasks of every painting are unloaded, whether or
            // not a row ever showed them.
            taskProcessor.StopProcessing();

            foreach (var task in _resourceTasks)
            {
                foreach (var resourceTask in task)
                {
                    resourceTask.UnLoad();
                }
            }

            ResManagerProvider.Get<IGraphUiResource>().UnLoadResource("painting_frame_preview", this);

            base.OnDestroy();
        }

        private PaintView CreateView(RectTransform parent)
        {
            // Passing false keeps the prefab's local layout under the new parent instead of its
            // world position.
            var view = Instantiate(paintPrefab, parent, false);

            RectTransform rt = view.GetComponent<RectTransform>();

            // Anchors span the top edge and the pivot is top-left, so the row's width follows its
            // parent and its anchored y is measured from the top.
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(1, 1);
            rt.pivot = new Vector2(0, 1);

            return view;
        }

        /// <summary>
        /// Called whenever the scroll view binds a row to a painting index; a negative view.Index
        /// marks a row that has never held a painting.
        /// </summary>
        private void SetupView(PaintView view, int index)
        {
            IPainting painting = _paintingsManager.Paintings[index];
            List<IResourceTask> paintingsTasks = _resourceTasks[index];

            // The old index is saved before AssignPainting overwrites it, because it decides
            // between PreLoad and Load below.
            int prevIndex = view.Index;
            if (view.Index >= 0)
            {
                view.DestroyView();
                // A reused row's previous painting gives up its tasks; a failed unload is only
                // logged.
                if (!taskProcessor.UnLoad(_resourceTasks[view.Index]))
                {
                    Debug.LogWarningFormat("UNLOAD ERROR {0}", _resourceTasks[view.Index][0]);
                }
            }

            view.AssignPainting(painting, index, paintingsTasks);

            // Paintings with no found fragments load no preview. Example: a row that showed index
            // 3 and is rebound to index 7 unloads the tasks of 3 and calls Load for 7, while a
            // fresh row bound to index 0 uses PreLoad.
            if (painting.FoundedFragments > 0)
            { 
                if (prevIndex < 0)
                {
                    taskProcessor.PreLoad(paintingsTasks);
                }
                else  if (!taskProcessor.Load(paintingsTasks))
                {
                    Debug.LogWarningFormat("LOAD ERROR {0}", paintingsTasks[0]);
                }
            }
        }

        private void OnClickTopCollectors()
        {
            var gameCenter = GameCenterProvider.Instance;
            // When the service is unavailable, the window waits for OnAuthenticateEnd only if
            // RestoreAuthenticate returns true.
            if (gameCenter.Available)
            {
                gameCenter.ShowLeaderboard();
            }
            else
            {
                if (gameCenter.RestoreAuthenticate())
                {
                    _showLeaderBoard = true;
                    gameCenter.OnAuthenticateEnd.AddListener(GameCenterAuthHadler);
                }
            }
        }

        private void GameCenterAuthHadler(bool result)
        {
            // The listener removes itself on any result, so each request triggers it at most once.
            GameCenterProvider.Instance.OnAuthenticateEnd.RemoveListener(GameCenterAuthHadler);
            // The board opens only if authentication succeeded, the request is still marked
            // pending and the service now reports availability.
            if (result && _showLeaderBoard && GameCenterProvider.Instance.Available)
            {
                _showLeaderBoard = false;
                GameCenterProvider.Instance.ShowLeaderboard();
            }
        }

        public void OnLoadingDone(IResourceTask task)
        {
            // The first row whose ContainsTask matches receives the finished task.
            foreach (var prefab in optimizedScrollView.Prefabs)
            {
                if (prefab.ContainsTask(task))
                {
                    prefab.OnLoadingDone(task);
                    return;
                }
            }
            // No current row holds the task, for example because its row was rebound during the
            // load, so the loaded resource is released at once.
            if (!taskProcessor.UnLoad(task))
            {
                Debug.LogWarningFormat("FORCE UNLOAD ERROR {0}", task);
            }
        }

        public void OnBeforeUnLoading(IResourceTask task)
        {
            // does nothing for now
        }
    }
}
