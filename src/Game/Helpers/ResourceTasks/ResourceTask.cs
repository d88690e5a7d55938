/*
 * Wraps one resource load task in a state machine that the processor drives. The task moves from
 * Idle to WaitForLoading, Loading and LoadingDone, then through WaitForUnLoading and UnLoading
 * back to Idle. The Wait methods and RevertState accept only the states they move from and log an
 * error otherwise. LoadAsync and UnLoadAsync run the wrapped task's enumerators. Force flags
 * record a request to reverse direction made during work, and an optional handler hears when
 * loading ends and before unloading starts.
 */
using System;
using System.Collections;
using ObleNia.ResourceSystem.Loading;
using UnityEngine;

// ReSharper disable once CheckNamespace


namespace Game.Helpers.ResourceTasks
{
    public class ResourceTask : IResourceTask
    {
        private readonly ResourceLoadTask _resourceTask;
        private readonly IResourceTaskEventsHandler _resourceTaskEventsHandler;

        public ResourceTask(string groupName, ResourceLoadTask task, IResourceTaskEventsHandler resourceTaskEventsHandler = null)
        {
            GroupName = groupName;
            _resourceTask = task;
            _resourceTaskEventsHandler = resourceTaskEventsHandler;
            ResetState();
        }

        public string GroupName { get; private set; }

        public bool HasGroupName(string groupName)
        {
            // Case-insensitive, matching the processor's group counters.
            return String.Equals(groupName, GroupName, StringComparison.OrdinalIgnoreCase);
        }

        public ResourceTaskState State { get; private set; }

        public void ResetState()
        {
            // Without a wrapped task the state is Empty, which no Wait method accepts, so the
            // processor never queues the task.
            State = _resourceTask == null ? ResourceTaskState.Empty : ResourceTaskState.Idle;
        }

        /// <summary>
        /// Undoes only a pending wait; any other state is left as it is and logged.
        /// </summary>
        public void RevertState()
        {
            switch (State)
            {
                case ResourceTaskState.WaitForUnLoading:
                    State = ResourceTaskState.LoadingDone;
                    break;
                case ResourceTaskState.WaitForLoading:
                    State = ResourceTaskState.Idle;
                    break;
                default:
                    Debug.LogErrorFormat("ResourceTask: Can't revert state {0}", this);
                    break;
            }
        }

        public bool WaitLoading()
        {
            if (State == ResourceTaskState.Idle)
            {
                State = ResourceTaskState.WaitForLoading;
                return true;
            }

            Debug.LogErrorFormat("ResourceTask: Can't wait loading, incorrect current state. {0}", this);
            return false;
        }

        public bool WaitUnLoading()
        {
            if (State == ResourceTaskState.LoadingDone)
            {
                State = ResourceTaskState.WaitForUnLoading;
                return true;
            }

            Debug.LogErrorFormat("ResourceTask: Can't wait unloading, incorrect current state. {0}", this);
            return false;
        }

        public IEnumerator LoadAsync()
        {
            // Logs and ends without loading if the task was not queued, leaving the state
            // unchanged.
            if (State != ResourceTaskState.WaitForLoading)
            {
                Debug.LogErrorFormat("ResourceTask: Can't load async, incorrect current state. {0}", this);
                yield break;
            }

            // Stays Loading after the wrapped enumerator ends; the caller sets LoadingDone through
            // LoadingDone().
            State = ResourceTaskState.Loading;
            yield return _resourceTask.LoadAsync();
        }

        public IEnumerator UnLoadAsync()
        {
            if (State != ResourceTaskState.WaitForUnLoading)
            {
                Debug.LogErrorFormat("ResourceTask: Can't unload async, incorrect current state. {0}", this);
                yield break;
            }

            // Moves to UnLoading and notifies the handler before the wrapped unload starts; Idle
            // is set only after it ends.
            BeforeUnloading();
            yield return _resourceTask.UnLoadAsync();
            State = ResourceTaskState.Idle;
        }

        /// <summary>
        /// Synchronous load that changes no state; the processor's PreLoad sets LoadingDone
        /// afterwards.
        /// </summary>
        public void Load()
        {
            _resourceTask.Load();
        }

        /// <summary>
        /// Synchronous unload that resets the state; WaitForLoading only resets, Idle and Empty do
        /// nothing, and the processor's queues are not touched.
        /// </summary>
        public void UnLoad()
        {
            switch (State)
            {
                case ResourceTaskState.UnLoading:

                    _resourceTask.UnloadResource();
                    ResetState();

                    break;
                case ResourceTaskState.Loading:

                    _resourceTask.UnloadResource();
                    ResetState();

                    break;
                case ResourceTaskState.LoadingDone:
                case ResourceTaskState.WaitForUnLoading:

                    // Only loaded states notify the handler, since only they pass through
                    // BeforeUnloading.
                    BeforeUnloading();

                    _resourceTask.UnloadResource();
                    ResetState();

                    break;
                case ResourceTaskState.WaitForLoading:

                    ResetState();
                    break;
            }
        }


        public string ResourceKey => _resourceTask.ResourceKey;
        /// <summary>
        /// Sets any state without checks or events.
        /// </summary>
        public void ForceState(ResourceTaskState state)
        {
            State = state;
        }

        public bool ForceToLoad { get; private set; }
        public bool ForceToUnLoad { get; private set; }

        /// <summary>
        /// The two flags are exclusive: setting one clears the other.
        /// </summary>
        public void ForceLoad()
        {
            ForceToLoad = true;
            ForceToUnLoad = false;
        }

        public void ForceUnLoad()
        {
            ForceToLoad = false;
            ForceToUnLoad = true;
        }

        public void ResetForce()
        {
            ForceToLoad = false;
            ForceToUnLoad = false;
        }

        public override string ToString()
        {
            return $"[{GroupName}] - {ResourceKey} {State}";
        }

        /// <summary>
        /// Called by the processor after a load finishes, both in the coroutine and in PreLoad.
        /// </summary>
        public void LoadingDone()
        {
            State = ResourceTaskState.LoadingDone;
            if (_resourceTaskEventsHandler != null)
            {
                _resourceTaskEventsHandler.OnLoadingDone(this);
            }
        }

        private void BeforeUnloading()
        {
            State = ResourceTaskState.UnLoading;
            if (_resourceTaskEventsHandler != null)
            {
                _resourceTaskEventsHandler.OnBeforeUnLoading(this);
            }
        }
    }
}
