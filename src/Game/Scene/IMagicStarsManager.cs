using System.Collections.Generic;
using ObleNia.Scene.SceneItems;

namespace Game.Scene
{
    /// <summary>
    /// This class provides a mechanism for showing and hiding magic stars near hints scene items.
    /// </summary>
    public interface IMagicStarsManager
    {
        /// <summary>
        /// Show magic stars near the item.
        /// </summary>
        /// <param name="item">Target item.</param>
        /// <param name="magicStarName">Name of the magic star</param>
        void Show(ISceneItem item, string magicStarName);

        /// <summary>
        /// Hide magic stars near the item.
        /// </summary>
        /// <param name="item">Target scene item.</param>
        void Hide(ISceneItem item);

        /// <summary>
        /// Returns true if magic stars exist near the item.
        /// </summary>
        /// <param name="item">Target scene item.</param>
        /// <returns>True if magic stars exist</returns>
        bool IsMagicStarsExist(ISceneItem item);

		/// <summary>
		/// Get all items with magic stars
		/// </summary>
		/// <returns>Collection of items with magic star</returns>
		ICollection<ISceneItem> GetItemsWithMagicStars();

		/// <summary>
		/// Hide all magic stars
		/// </summary>
		void Clear();

		/// <summary>
		/// Unsubscribe active magic stars from all events and destroy them if needed.
		/// </summary>
		void Destroy();
	}
}
