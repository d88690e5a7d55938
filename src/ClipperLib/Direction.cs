/*
 * Internal choice between the two horizontal directions: right-to-left or left-to-right.
 */
namespace ClipperLib
{
    internal enum Direction
    {
        dRightToLeft,
        dLeftToRight
    };
}
