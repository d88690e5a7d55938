/*
 * Selects the boolean operation applied to subject and clip polygons.
 */
namespace ClipperLib
{
    public enum ClipType
    {
        ctIntersection,
        ctUnion,
        ctDifference,
        ctXor
    };
}
