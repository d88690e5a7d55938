/*
 * An integer grid point with component-wise + and -, and value equality: ==, both Equals overloads
 * and the hash all compare only x and y, so equal Points match as dictionary keys.
 */
using System;

namespace ObleNia.Types
{
    /// <summary>
    /// A whole-number point or offset on a grid; equal when both coordinates are equal.
    /// </summary>
    [Serializable]
    public struct Point : IEquatable<Point>
    {
        public int x;
        public int y;

        public Point(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static Point operator +(Point a, Point b)
        {
            return new Point(a.x + b.x, a.y + b.y);
        }

        public static Point operator -(Point a, Point b)
        {
            return new Point(a.x - b.x, a.y - b.y);
        }

        public static bool operator ==(Point a, Point b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Point a, Point b)
        {
            return !(a == b);
        }

        public bool Equals(Point other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of another type gives false before the unboxing cast runs.
            return obj is Point && this == (Point)obj;
        }

        public override int GetHashCode()
        {
            // Scaling x by 397 before the xor keeps swapped coordinates apart: (1,2) hashes to
            // 397^2 = 399, while (2,1) hashes to 794^1 = 795.
            return (x * 397) ^ y;
        }
    }
}
