/*
 * Corner join styles for offsetting, plus the fill rules that decide which regions count as
 * inside.
 */
namespace ClipperLib
{
    public enum JoinType
    {
        jtSquare,
        jtRound,
        jtMiter
    };

    public enum PolyFillType
    {
        pftEvenOdd,
        pftNonZero,
        pftPositive,
        pftNegative
    };
}
