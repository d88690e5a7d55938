namespace Game.Migration.Models
{
    /// <summary>
    /// Internal task progress state.
    /// </summary>
    public enum CaseTaskState
    {
        /// <summary>
        /// Wait for call to start time or chapter progress.
        /// </summary>
        WaitStart, 
        /// <summary>
        /// Wait until time or chapter progrees
        /// </summary>
        TimerInProgress,
        /// <summary>
        /// End of timeout trigger task
        /// </summary>
        TimerFinish,
        /// <summary>
        /// Task for payment
        /// </summary>
        WaitPay
    }
}
