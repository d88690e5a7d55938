namespace Game.Collections
{
	/// <summary>
	/// Represent the single item to combine
	/// </summary>
    public interface ICombineItem
    {
		/// <summary>
		/// Describe collection Item
		/// </summary>
		ICollectionItem Item { get; }

		/// <summary>
		/// Сombine quantity
		/// </summary>
		int Quantity { get; }
    }
}
