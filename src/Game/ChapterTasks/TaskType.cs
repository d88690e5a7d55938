namespace Game.ChapterTasks
{
    /// <summary>
    /// Type of tasks
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// Visit the chapter task
        /// </summary>
        Visit,

        /// <summary>
        /// Call task
        /// </summary>
        Call,

        /// <summary>
        /// Pay task
        /// </summary>
        Pay,

        /// <summary>
        /// Wait the part of chapter
        /// </summary>
        Wait,

        /// <summary>
        /// Farm items task
        /// </summary>
        FarmItems
    }
}
