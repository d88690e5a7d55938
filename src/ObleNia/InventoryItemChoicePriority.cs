/*
 * Priority passed when generating item resource keys and returned by the cursor's override hook.
 */
namespace ObleNia
{
    public enum InventoryItemChoicePriority
    {
        Default,

        Scene,

        QuestItems
    }
}
