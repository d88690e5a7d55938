using System.Collections.Generic;
using NLua;

namespace Game.Collections
{
    /// <summary>
    /// Represent collection (cards, mask, animals, dekor)
    /// </summary>
    public interface ICollection
    {
        /// <summary>
        /// Name of the collection
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Title of the collection
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Collection items
        /// </summary>
        List<ICollectionItem> Items { get; }

        /// <summary>
        /// All combine items
        /// </summary>
        List<ICombineItem> CombineItems { get; }

        /// <summary>
        /// The Reward for completion the collection
        /// </summary>
        LuaTable Reward { get; }

        /// <summary>
        /// Count sort weight of the collection
        /// </summary>
        void UpdateSortWeight();

        /// <summary>
        /// Return collection's sort weight
        /// </summary>
        uint Weight { get; }

        /// <summary>
        /// Returns the number of possible combines if possible
        /// </summary>
        int GetPossibleCombineCount();

        /// <summary>
        /// Combine methods
        /// </summary>
        /// <returns>True if ok</returns>
        bool Combine();
    }
}
