namespace CI.TaskParallel
{
    /// <summary>
    /// States of a running task represented by a <see cref="UnityTask"/>.
    /// </summary>
    public enum UnityTaskState
    {
        /// <summary>
        /// Created.
        /// </summary>
        Created,

        /// <summary>
        /// Running.
        /// </summary>
        Running,

        /// <summary>
        /// Completed the execution of its inner task.
        /// </summary>
        Finished,

        /// <summary>
        /// Task was stopped.
        /// </summary>
        Aborted,

        /// <summary>
        /// Encountered an error whilst running its inner task.
        /// </summary>
        Faulted
    }
}
