// Stand-in for the Clipper class of the polygon clipping library whose enums lie in src/ClipperLib,
// handing the work on to the Clipper2 package. Only the members the game calls.
using System.Collections.Generic;
using C2 = Clipper2Lib;

namespace ClipperLib
{
    public class Clipper
    {
        private readonly C2.Clipper64 _clipper = new C2.Clipper64();

        public Clipper()
        {
        }

        // The game passes 0: no options.
        public Clipper(int initOptions)
        {
        }

        public bool AddPath(List<IntPoint> path, PolyType polyType, bool closed)
        {
            Add(new C2.Paths64 { ToPath64(path) }, polyType, closed);
            return path.Count > (closed ? 2 : 1);
        }

        public bool AddPaths(List<List<IntPoint>> paths, PolyType polyType, bool closed)
        {
            var result = false;
            var paths64 = new C2.Paths64(paths.Count);
            foreach (var path in paths)
            {
                paths64.Add(ToPath64(path));
                result |= path.Count > (closed ? 2 : 1);
            }
            Add(paths64, polyType, closed);
            return result;
        }

        // The solution list is emptied first, then filled with the closed result paths. The added
        // paths stay until Clear. Clipper2 takes one fill rule for both sets: the subject's.
        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            solution.Clear();
            var result = new C2.Paths64();
            if (!_clipper.Execute(ToClipType(clipType), ToFillRule(subjFillType), result))
                return false;
            foreach (var path64 in result)
            {
                var path = new List<IntPoint>(path64.Count);
                foreach (var pt in path64)
                    path.Add(new IntPoint(pt.X, pt.Y));
                solution.Add(path);
            }
            return true;
        }

        public void Clear()
        {
            _clipper.Clear();
        }

        // Signed: positive for one winding, negative for the other.
        public static double Area(List<IntPoint> poly)
        {
            return C2.Clipper.Area(ToPath64(poly));
        }

        private static C2.Path64 ToPath64(List<IntPoint> path)
        {
            var path64 = new C2.Path64(path.Count);
            foreach (var pt in path)
                path64.Add(new C2.Point64(pt.x, pt.y));
            return path64;
        }

        // Clipper2 takes open paths as subjects only.
        private void Add(C2.Paths64 paths, PolyType polyType, bool closed)
        {
            if (polyType == PolyType.ptClip)
                _clipper.AddClip(paths);
            else if (closed)
                _clipper.AddSubject(paths);
            else
                _clipper.AddOpenSubject(paths);
        }

        private static C2.ClipType ToClipType(ClipType clipType)
        {
            switch (clipType)
            {
                case ClipType.ctIntersection: return C2.ClipType.Intersection;
                case ClipType.ctUnion: return C2.ClipType.Union;
                case ClipType.ctDifference: return C2.ClipType.Difference;
                case ClipType.ctXor: return C2.ClipType.Xor;
            }
            throw new ClipperException("Unknown clip type: " + clipType);
        }

        private static C2.FillRule ToFillRule(PolyFillType fillType)
        {
            switch (fillType)
            {
                case PolyFillType.pftEvenOdd: return C2.FillRule.EvenOdd;
                case PolyFillType.pftNonZero: return C2.FillRule.NonZero;
                case PolyFillType.pftPositive: return C2.FillRule.Positive;
                case PolyFillType.pftNegative: return C2.FillRule.Negative;
            }
            throw new ClipperException("Unknown fill type: " + fillType);
        }
    }
}
