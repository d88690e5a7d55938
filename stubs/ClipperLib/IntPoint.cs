// Stand-in for the IntPoint struct of the polygon clipping library whose enums lie in src/ClipperLib
// (this copy names its coordinates x and y). Only the members the game calls.
namespace ClipperLib
{
    public struct IntPoint
    {
        public long x;
        public long y;

        public IntPoint(long x, long y)
        {
            this.x = x;
            this.y = y;
        }

        // Fractions are dropped, as a cast to an integer drops them.
        public IntPoint(float x, float y)
        {
            this.x = (long)x;
            this.y = (long)y;
        }
    }
}
