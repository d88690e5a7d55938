namespace Game.Collections
{
    /// <summary>
    /// Constants for collection items and collections
    /// </summary>
    public static class CollectionConstants
    {
        /// <summary>
        /// Postfix for icon resource path
        /// </summary>
        public const string IconResSuffix = "_icon";

        /// <summary>
        /// The group name for combine items icons resources
        /// </summary>
        public const string CombineItemsResGroup = "_common_items";
    }
}
