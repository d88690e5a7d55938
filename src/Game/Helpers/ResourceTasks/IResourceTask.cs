using System.Collections;

namespace Game.Helpers.ResourceTasks
{
    /// <summary>
    /// Resource task state
    /// </summary>
    public enum ResourceTaskState
    {
        /// <summary>
        /// Resource task is in empty state, just instanciated
        /// </summary>
        Empty,

        /// <summary>
        /// Resource task is in idle state, waiting for loading or unloading
        /// </summary>
        Idle,

        /// <summary>
        /// Resource task is in a processing queue, waiting a time for physical loading
        /// </summary>
        WaitForLoading,

        /// <summary>
        /// The second state in processing queue when the task instance loaded any resources
        /// </summary>
        Loading,

        /// <summary>
        /// Resource task is in a processing queue, waiting a time for physical unloading
        /// </summary>
        WaitForUnLoading,

        /// <summary>
        /// The second state in processing queue when the task instance is unloading any resources
        /// </summary>
        UnLoading,

        /// <summary>
        /// All resources of the task is loaded into memory. This state is useful for UI synchronization.
        /// </summary>
        LoadingDone
    }

    /// <summary>
    /// ResourceTask interface for instanciate any kind of resource capable tasks. It designed to describe any resource loading task even if it does not need any async operation.
    /// </summary>
    public interface IResourceTask
    {
        /// <summary>
        /// Get group name of the resource to load or unload
        /// </summary>
        string GroupName { get; }

        /// <summary>
        /// Check if task has the group name
        /// </summary>
        /// <param name="groupName">Any group name</param>
        /// <returns>True if task has the group name</returns>
        bool HasGroupName(string groupName);

        /// <summary>
        /// Property of the resource task current state
        /// </summary>
        /// <returns>Current state</returns>
        ResourceTaskState State { get; }

        /// <summary>
        /// Reset state of the task, set it as not loaded
        /// </summary>
        void ResetState();

        /// <summary>
        /// Force the task to set 'not loaded' state. If task already loaded - will remember that as loaded, if not - will remember it as not.
        /// </summary>
        void RevertState();

        /// <summary>
        /// Wait for loading only if already loaded else do nothing
        /// </summary>
        /// <returns>True if task should wait loading</returns>
        bool WaitLoading();

        /// <summary>
        /// Wait for unloading only if already unloaded else do nothing
        /// </summary>
        /// <returns>True if task should wait unloading</returns>
        bool WaitUnLoading();

        /// <summary>
        /// Coroutine for async loading
        /// </summary>
        /// <returns>IEnumerator coroutine for unity</returns>
        IEnumerator LoadAsync();

        /// <summary>
        /// Set loading is done and change state
        /// </summary>
        void LoadingDone();

        /// <summary>
        /// Coroutine for async unloading
        /// </summary>
        /// <returns>IEnumerator coroutine for unity</returns>
        IEnumerator UnLoadAsync();

        /// <summary>
        /// Perform the immediatelly syncronous loading. Task should directly switch to 'Loaded' state.
        /// </summary>
        void Load();

        /// <summary>
        /// Perform the immediatelly syncronous unloading. Task should directly switch to 'Unloaded' state.
        /// </summary>
        void UnLoad();

        /// <summary>
        /// Get the resource path
        /// </summary>
        string ResourceKey { get; }

        /// <summary>
        /// Force the task to set exact state
        /// </summary>
        void ForceState(ResourceTaskState state);

        /// <summary>
        /// Flag for forced loading
        /// </summary>
        bool ForceToLoad { get; }

        /// <summary>
        /// Flag for forced unloading
        /// </summary>
        bool ForceToUnLoad { get; }

        /// <summary>
        /// Force the task to perform the loading sequence with ignoring other flags (shared obejcts count, etc...)
        /// </summary>
        void ForceLoad();

        /// <summary>
        /// Force the task to perform the unloading sequence with ignoring other flags (shared obejcts count, etc...)
        /// </summary>
        void ForceUnLoad();

        /// <summary>
        /// Force the task to forget about any force operation
        /// </summary>
        void ResetForce();
    }

    /// <summary>
    /// Resource task events handler
    /// </summary>
    public interface IResourceTaskEventsHandler
    {
        /// <summary>
        /// Loading done event handler
        /// </summary>
        /// <param name="task">Task instance which from loading complete has raised the event</param>
        void OnLoadingDone(IResourceTask task);
        /// <summary>
        /// Before unloading event handler
        /// </summary>
        /// <param name="task">Task instance which before unloading has raised the event</param>
        void OnBeforeUnLoading(IResourceTask task);
    }
}
