namespace CI.TaskParallel
{
    /// <summary>
    /// Interface for task, that can be implemented as a coroutine
    /// </summary>
    public interface IUnityTask
    {
        /// <summary>
        /// Start the task
        /// </summary>
        void Start();
    }
}
