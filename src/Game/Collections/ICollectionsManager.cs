using System.Collections.Generic;

namespace Game.Collections
{
	/// <summary>
	/// Collection manager instance
	/// </summary>
    public interface ICollectionsManager
    {
		/// <summary>
		/// Initialize
		/// </summary>
		void Initialize();

		/// <summary>
		/// Get item
		/// </summary>
		/// <param name="itemName">The item's name</param>
		/// <param name="showErrorLog">Show error log if item is missing</param>
		/// <returns>Item or null</returns>
		ICollectionItem GetItem(string itemName, bool showErrorLog = true);

		/// <summary>
		/// Collections count
		/// </summary>
		int Count { get; }

		/// <summary>
		/// All collections
		/// </summary>
		List<ICollection> Collections { get; }

		/// <summary>
		/// Sort collections by it's weight and return sorted collection
		/// </summary>
		/// <returns>List of collections</returns>
		List<ICollection> GetSortedCollections();

		/// <summary>
		/// Unlock item
		/// </summary>
		/// <param name="itemName">The item's name</param>
		/// <param name="chance">Chance to unlock the item</param>
		void UnlockItem(string itemName, int chance);

        /// <summary>
        /// Returns the name of the combine item by the ordinal number in the description.
        /// </summary>
        /// <param name="collectionItemName">The collection item name.</param>
        /// <param name="index">Index of the combine item in the card's description.</param>
        /// <returns>The name of the combine item by the ordinal number in the card's description.</returns>
        string GetCombineItemNameByIndex(string collectionItemName, int index);
	}
}
