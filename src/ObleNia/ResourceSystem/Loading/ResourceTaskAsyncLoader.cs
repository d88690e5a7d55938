/*
 * Tracks loading progress across a sequence of scenes, each with a list of resource load tasks.
 * StartScenesLoading sets the scene total and BeginSceneLoading resets the per-scene state.
 * ExecuteAsyncLoading gathers tasks from the helper's queue-builder components, LoadSceneResources
 * runs them one at a time, and FinishSceneLoading advances the scene counter. Progress events from
 * every resource manager update the current scene's partial progress, which GetLoadingProgress
 * folds into one overall fraction.
 */
namespace ObleNia.ResourceSystem.Loading
{
    using System.Collections;
    using System.Collections.Generic;

    using Internal;

    using UnityEngine;
    using UnityEngine.Events;

    public class ResourceTaskAsyncLoader : IResourceTaskAsyncLoader
    {
        private bool _startAsyncLoading;

        private float _currentSceneProgress;
        private float _totalSceneProgress;
        private float _resourcesBaseProgressInCurrentScene;
        private float _resourcesProgressInCurrentScene;
        private int _resourcesCountInCurrentScene;

        private readonly List<ResourceLoadTask> _taskForLoading = new List<ResourceLoadTask>(7);

        public void SubscibeEvents()
        {
            foreach (var resm in ResManagerProvider.GetAll())
            {
                resm.Events.OnLoadingProgress.AddListener(OnResourceLoadingProgress);
            }
        }

        public void UnSubscibeEvents()
        {
            foreach (var resm in ResManagerProvider.GetAll())
            {
                resm.Events.OnLoadingProgress.RemoveListener(OnResourceLoadingProgress);
            }
        }

        public void StartScenesLoading(int scenesCount)
        {
            _currentSceneProgress = 0f;
            _totalSceneProgress = scenesCount;
        }

        public void BeginSceneLoading()
        {
            _startAsyncLoading = false;
            _resourcesBaseProgressInCurrentScene = 0f;
            _resourcesProgressInCurrentScene = 0f;
            _resourcesCountInCurrentScene = 0;
            _taskForLoading.Clear();
        }

        public void FinishSceneLoading()
        {
            _currentSceneProgress++;
        }

        public bool HasAsyncLoading()
        {
            return _startAsyncLoading;
        }

        public IEnumerator LoadSceneResources()
        {
            if (_taskForLoading.Count > 0)
            {
                foreach (var resourceLoadTask in _taskForLoading)
                {
                    yield return resourceLoadTask.LoadAsync();
                    // The base counts completed tasks, so a later progress event reports that
                    // count plus the fraction done of the task in flight.
                    ++_resourcesBaseProgressInCurrentScene;
                }
            }
        }

        public void ExecuteAsyncLoading(ScenesManagerHelperBegin helper)
        {
            _taskForLoading.Clear();
            var loadingQueueBuilders = helper.GetComponents<ILoadingQueueBuilder>();
            foreach (var resourcesLoader in loadingQueueBuilders)
            {
                _taskForLoading.AddRange(resourcesLoader.GetResourcesForLoading());
            }

            // The extra one leaves a share for the scene's own async operation, whose progress
            // GetLoadingProgress adds to the resources' progress.
            _resourcesCountInCurrentScene = _taskForLoading.Count + 1;
            _startAsyncLoading = true;
        }

        public float GetLoadingProgress(AsyncOperation async)
        {
            var progress = _currentSceneProgress;
            if (_resourcesCountInCurrentScene > 0)
            {
                var resourcesProgress = _resourcesProgressInCurrentScene;
                if (async != null)
                {
                    resourcesProgress += async.progress;
                }

                // Example: with one of two scenes done and three tasks (count 4), resource
                // progress 1.5 plus async 0.5 gives (1 + 2/4) / 2 = 0.75.
                progress += resourcesProgress / _resourcesCountInCurrentScene;
            }

            return progress / _totalSceneProgress;
        }

        private void OnResourceLoadingProgress(ResourceType resourceType, string key, float progress)
        {
            // The event's type and key are ignored; the progress value is taken as the fraction of
            // whichever task is loading now.
            _resourcesProgressInCurrentScene = _resourcesBaseProgressInCurrentScene + progress;
        }
    }
}
