/*
 * Pairs a collection item with the quantity one Collection.Combine call consumes from it; both are
 * fixed at construction.
 */
namespace Game.Collections
{
    public class CombineItem : ICombineItem
    {
        public CombineItem(ICollectionItem item, int quantity)
        {
            Item = item;
            Quantity = quantity;
        }

        #region ICombineItem

        public ICollectionItem Item { get; private set; }
        public int Quantity { get; private set; }

        #endregion
    }
}
