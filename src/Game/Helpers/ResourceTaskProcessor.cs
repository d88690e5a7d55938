/*
 * Queues resource tasks for loading and unloading and works through them one at a time in a
 * coroutine started in Awake. It also keeps a case-insensitive count of loaded tasks per group
 * name. Load and UnLoad act on a task's current state: they cancel a pending opposite request,
 * flag a task that is mid-operation so it is queued the other way afterwards, or append an idle or
 * loaded task to a queue. The coroutine switches between the two queues when the group changes
 * while the other queue has work. It fires events around each task and raises the idle event every
 * frame while both queues are empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Game.Helpers.ResourceTasks;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

// ReSharper disable once CheckNamespace
namespace Game.Helpers
{
    public class ResourceTaskProcessor : MonoBehaviour, IResourceTaskProcessor
    {
        /// <summary>
        /// Held so StopProcessing can stop it; null after stopping.
        /// </summary>
        private IEnumerator _processingCouroutine;
        private readonly LinkedList<IResourceTask> _resourceTasksForLoad = new LinkedList<IResourceTask>();
        private readonly LinkedList<IResourceTask> _resourceTasksForUnLoad = new LinkedList<IResourceTask>();
        /// <summary>
        /// Group name to number of tasks counted as loaded; an entry is removed instead of dropping
        /// to zero.
        /// </summary>
        private readonly Dictionary<string, int> _loadedGroups = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set by ShutDownLoading and read by the coroutine before each load, which then reverts
        /// and clears both queues.
        /// </summary>
        private bool _shutdownFlag;

        public bool Load(IResourceTask task)
        {
            switch (task.State)
            {
                // A pending unload is cancelled by taking the task off the unload queue and
                // restoring LoadingDone.
                case ResourceTaskState.WaitForUnLoading:

                    if (_resourceTasksForUnLoad.Remove(task))
                    {
                        task.RevertState();
                        return true;
                    }

                    Debug.LogError("ResourceTaskProcessor. Can't remove task from unload list.");
                    return false;

                case ResourceTaskState.WaitForLoading:
                case ResourceTaskState.LoadingDone:
                    return true;

                // The task is mid-unload, so it is only flagged; the coroutine requeues it for
                // loading once the unload finishes.
                case ResourceTaskState.UnLoading:
                    task.ForceLoad();
                    return true;

                case ResourceTaskState.Idle:

                    if (task.WaitLoading())
                    {
                        // Contains walks the list and keeps a second entry for the same task out.
                        if (!_resourceTasksForLoad.Contains(task))
                        {
                            _resourceTasksForLoad.AddLast(task);
                        }
                        return true;
                    }

                    return false;

                // Empty and Loading fall here and are reported as not accepted.
                default:
                    return false;
            }
        }

        public bool UnLoad(IResourceTask task)
        {
            switch (task.State)
            {
                // Cancels a pending load by restoring Idle.
                case ResourceTaskState.WaitForLoading:
                    if (_resourceTasksForLoad.Remove(task))
                    {
                        task.RevertState();
                        return true;
                    }
                    Debug.LogError("ResourceTaskProcessor. Can't remove task from load list.");
                    return false;
                case ResourceTaskState.Idle:
                case ResourceTaskState.WaitForUnLoading:
                case ResourceTaskState.UnLoading:

                    return true;

                // Mid-load, so the task is only flagged; the coroutine queues it for unloading
                // after its load completes.
                case ResourceTaskState.Loading:

                    task.ForceUnLoad();

                    return true;

                case ResourceTaskState.LoadingDone:

                    if (task.WaitUnLoading())
                    {
                        if (!_resourceTasksForUnLoad.Contains(task))
                        {
                            _resourceTasksForUnLoad.AddLast(task);
                        }

                        return true;
                    }

                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true when at least one task was accepted; an empty collection gives false.
        /// </summary>
        public bool Load(ICollection<IResourceTask> tasks)
        {
            int resultCount = 0;
            foreach (var task in tasks)
            {
                if (Load(task))
                {
                    resultCount++;
                }

            }
            return resultCount > 0;
        }
        
        public void PreLoad(ICollection<IResourceTask> tasks)
        {
            foreach (var task in tasks)
            {
                PreLoad(task);
            }
        }

        /// <summary>
        /// Loads synchronously, outside both queues and without Load's state checks, then counts
        /// the group and marks the task done as the coroutine does; OnLoadingDone is created in
        /// Awake, so Awake must have run.
        /// </summary>
        public void PreLoad(IResourceTask task)
        {
            task.Load();

            AddItemToGroup(task);

            task.LoadingDone();
            OnLoadingDone.Invoke(task);
        }

        /// <summary>
        /// Same counting rule as the collection Load.
        /// </summary>
        public bool UnLoad(ICollection<IResourceTask> tasks)
        {
            int resultCount = 0;
            foreach (var task in tasks)
            {
                if (UnLoad(task))
                {
                    resultCount++;
                }
            }
            return resultCount > 0;
        }

        public void ClearLoadedGroups()
        {
            _loadedGroups.Clear();
        }

        /// <summary>
        /// Does nothing once stopped; otherwise drops both queues and all group counts without
        /// reverting task states, so queued tasks keep their waiting states.
        /// </summary>
        public void StopProcessing()
        {
            if (_processingCouroutine == null)
            {
                return;
            }

            StopCoroutine(_processingCouroutine);
            _processingCouroutine = null;

            _resourceTasksForLoad.Clear();
            _resourceTasksForUnLoad.Clear();

            _loadedGroups.Clear();
        }

        /// <summary>
        /// Unknown groups give 0, the default that TryGetValue writes.
        /// </summary>
        public int GetLoadedGroupItemsCount(string groupName)
        {
            int result;
            _loadedGroups.TryGetValue(groupName, out result);
            return result;
        }

        public void RemoveLoadedGroup(string groupName)
        {
            _loadedGroups.Remove(groupName);
        }

        public UnityEvent OnProcessingIdle { get; private set; }
        public UnityEvent<IResourceTask> OnLoadingDone { get; private set; }
        public UnityEvent<IResourceTask> OnBeforeUnLoading { get; private set; }

        /// <summary>
        /// Has effect only when loads are pending; the actual cancel happens in the coroutine.
        /// </summary>
        public void ShutDownLoading()
        {
            if (_resourceTasksForLoad.Count > 0)
            {
                this._shutdownFlag = true;
            }
        }

        private void OnShutDown()
        {
            this._shutdownFlag = false;
            // Reverting turns WaitForUnLoading back into LoadingDone and WaitForLoading into Idle
            // before the lists are emptied.
            foreach (var unloadTask in this._resourceTasksForUnLoad)
            {
                unloadTask.RevertState();
            }
            foreach (var loadTask in this._resourceTasksForLoad)
            {
                loadTask.RevertState();
            }
            this._resourceTasksForUnLoad.Clear();
            this._resourceTasksForLoad.Clear();
        }

        /// <summary>
        /// The events must exist before the coroutine can raise them, so they are created first.
        /// </summary>
        protected void Awake()
        {
            OnProcessingIdle = new ProcessingIdleEvent();
            OnLoadingDone = new ResourceTaskEvent();
            OnBeforeUnLoading = new ResourceTaskEvent();

            _processingCouroutine = ProcessingAsyncTasks();
            StartCoroutine(_processingCouroutine);
        }


        protected IEnumerator ProcessingAsyncTasks()
        {
            // Group of the previous batch, used to tell when the group changes.
            string lastLoadedGroup = null;
            string lastUnLoadedGroup = null;

            while (true)
            {
                IResourceTask task;

                while (_resourceTasksForLoad.Count > 0)
                {
                    // Checked between tasks, so a load already in progress always finishes first.
                    if (_shutdownFlag)
                    {
                        OnShutDown();
                        break;
                    }

                    task = _resourceTasksForLoad.First.Value;
                    _resourceTasksForLoad.RemoveFirst();

                    // Waits for the task's own enumerator; the group count and LoadingDone follow
                    // only after it ends.
                    yield return task.LoadAsync();

                    AddItemToGroup(task);

                    task.LoadingDone();
                    OnLoadingDone.Invoke(task);

                    // An UnLoad call during loading set this flag; the task is now LoadingDone, so
                    // it can be queued for unloading at once.
                    if (task.ForceToUnLoad)
                    {
                        task.ResetForce();

                        // ReSharper disable once InvertIf
                        if (task.State != ResourceTaskState.WaitForUnLoading && task.WaitUnLoading())
                        {
                            _resourceTasksForUnLoad.AddLast(task);
                        }
                    }

                    // Example: with loads for groups A, A, B and unloads pending, both A tasks run
                    // back to back, then B loads, is recorded, and the loop breaks to run the
                    // unloads.
                    if (lastLoadedGroup == null)
                    {
                        lastLoadedGroup = task.GroupName;
                    }
                    if (_resourceTasksForUnLoad.Count > 0 && !string.Equals(lastLoadedGroup, task.GroupName))
                    {
                        lastLoadedGroup = task.GroupName;
                        break;
                    }
                }

                while (_resourceTasksForUnLoad.Count > 0)
                {
                    task = _resourceTasksForUnLoad.First.Value;
                    _resourceTasksForUnLoad.RemoveFirst();

                    // Listeners are told before the unload starts, while the resource is still
                    // loaded.
                    OnBeforeUnLoading.Invoke(task);
                    yield return task.UnLoadAsync();

                    // The group count drops only once the unload has finished.
                    RemoveItemFromGroup(task);

                    // A Load call during unloading set this flag; the task is Idle again, so
                    // WaitLoading succeeds and it is queued.
                    if (task.ForceToLoad)
                    {
                        task.ResetForce();

                        // ReSharper disable once InvertIf
                        if (task.WaitLoading())
                        {
                            _resourceTasksForLoad.AddLast(task);
                        }
                    }

                    if (lastUnLoadedGroup == null)
                    {
                        lastUnLoadedGroup = task.GroupName;
                    }
                    // Mirrors the load loop: unloads of one group run together before switching
                    // back to pending loads.
                    if (_resourceTasksForLoad.Count > 0 && !string.Equals(lastUnLoadedGroup, task.GroupName))
                    {
                        lastUnLoadedGroup = task.GroupName;
                        break;
                    }
                }

                // Raised on every frame while both queues stay empty, not just once.
                while (_resourceTasksForLoad.Count == 0 && _resourceTasksForUnLoad.Count == 0)
                {
                    OnProcessingIdle.Invoke();

                    yield return new WaitForEndOfFrame();
                }
            }
        }

        /// <summary>
        /// Creates the entry at 1 for the first loaded task of a group.
        /// </summary>
        private void AddItemToGroup(IResourceTask task)
        {
            var groupName = task.GroupName;
            if (_loadedGroups.ContainsKey(groupName))
            {
                _loadedGroups[groupName] += 1;
            }
            else
            {
                _loadedGroups.Add(groupName, 1);
            }
        }

        private void RemoveItemFromGroup(IResourceTask task)
        {
            var groupName = task.GroupName;
            if (!_loadedGroups.ContainsKey(groupName))
            {
                return;
            }

            // Example: a count of 2 becomes 1, and a count of 1 removes the entry, which
            // GetLoadedGroupItemsCount then reports as 0.
            if (_loadedGroups[groupName] == 1)
            {
                _loadedGroups.Remove(groupName);
            }
            else
            {
                _loadedGroups[groupName] -= 1;
            }
        }

        /// <summary>
        /// Calls are compiled out unless the RTP_LOG symbol is defined.
        /// </summary>
        [Conditional("RTP_LOG")]
        private static void Log(string message)
        {
            Debug.LogWarning(message);
        }

        /// <summary>
        /// Concrete event types instantiated in Awake for the public event properties.
        /// </summary>
        private class ProcessingIdleEvent : UnityEvent { }

        private class ResourceTaskEvent : UnityEvent<IResourceTask> { }
    }
}
