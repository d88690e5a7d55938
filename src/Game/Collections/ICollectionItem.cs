using NLua;

namespace Game.Collections
{
    /// <summary>
    /// Collection item lock states
    /// </summary>
    public enum LockState
    {
        /// <summary>
        /// NULL state
        /// </summary>
        None,
        /// <summary>
        /// Locked by creating on task execution
        /// </summary>
        InTask,
        /// <summary>
        /// Locked by over quantity limit
        /// </summary>
        Full
    }

    /// <summary>
    /// Item of game collection
    /// </summary>
    public interface ICollectionItem
    {
        /// <summary>
        /// Item's name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Item's title
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Currency
        /// </summary>
        CurrencyType Currency { get; }

        /// <summary>
        /// Item's cost
        /// </summary>
        int Cost { get; }

        /// <summary>
        /// Quantity of items
        /// </summary>
        int Quantity { get; set; }

        /// <summary>
        /// Chance of dropping (0..100)
        /// </summary>
        int Chance { get; set; }

        /// <summary>
        /// Chance to drop on task (0..100)
        /// </summary>
        int TaskChance { get; set; }

        /// <summary>
        /// The lock state
        /// </summary>
        LockState LockState { get; set; }

        /// <summary>
        /// Collection of this item
        /// </summary>
        ICollection Collection { get; }

        /// <summary>
        /// Init collection extended parameters from table
        /// </summary>
        /// <param name="paramsTable">The table</param>
        void InitExtParameters(LuaTable paramsTable);
    }
}
