/*
 * Internal marker for whether an edge is on the left or right side.
 */
namespace ClipperLib
{
    internal enum EdgeSide
    {
        esLeft,
        esRight
    };
}
