/*
 * Drop choices for an item held by the cursor; Drop is the zero default.
 */
namespace ObleNia.Scene
{
    public enum CursorItemDropTypes
    {
        Drop,
        DropToOrigin,
        DropToOriginAsActive,
        DropToOriginAsInactive
    }
}
