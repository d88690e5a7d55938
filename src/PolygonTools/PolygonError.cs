/*
 * Polygon validation results; NoError is listed first, so it is the zero default.
 */
namespace PolygonTools
{
    public enum PolygonError
    {
        NoError,
        InvalidAmountOfVertices,
        NotSimple,
        NotCounterClockWise,
        NotConvex,
        AreaTooSmall,
        SideTooSmall
    }
}
