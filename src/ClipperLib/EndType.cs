/*
 * Treats a path as closed, or as open with butt, square or round ends.
 */
namespace ClipperLib
{
    public enum EndType
    {
        etClosedPolygon,
        etClosedLine,
        etOpenButt,
        etOpenSquare,
        etOpenRound
    };
}
