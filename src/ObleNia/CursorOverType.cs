/*
 * Lists the three regions that IGameCursor.HasCursorOver can test the cursor against.
 */
namespace ObleNia
{
    public enum CursorOverType
    {
        Scene,
        UI,
        Inventory
    }
}
