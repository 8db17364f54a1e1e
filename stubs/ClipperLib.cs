// Replacement for the old ClipperLib API, which no registry here serves: only the members that
// AFS2GridGenerator calls. The clipping itself is handed on to the Clipper2 package (Clipper2Lib).
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace ClipperLib
{
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>Bounds of the added polygons: top is the smallest Y, bottom the largest.</summary>
    public struct IntRect
    {
        public long left;
        public long top;
        public long right;
        public long bottom;
    }

    public enum PolyType { ptSubject, ptClip }

    public enum ClipType { ctIntersection }

    public enum PolyFillType { pftNonZero }

    public class Clipper
    {
        private readonly Paths64 subjects = new Paths64();
        private readonly Paths64 clips = new Paths64();

        public bool AddPolygon(List<IntPoint> polygon, PolyType polyType)
        {
            var path = new Path64(polygon.ConvertAll(point => new Point64(point.X, point.Y)));
            (polyType == PolyType.ptSubject ? subjects : clips).Add(path);
            return true;
        }

        public IntRect GetBounds()
        {
            Rect64 bounds = Clipper2Lib.Clipper.GetBounds(new Paths64(subjects.Concat(clips)));
            return new IntRect { left = bounds.left, top = bounds.top, right = bounds.right, bottom = bounds.bottom };
        }

        /// <summary>Fills solution with the intersection of the subjects and the clips (non-zero fill).</summary>
        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            solution.Clear();
            foreach (Path64 path in Clipper2Lib.Clipper.Intersect(subjects, clips, FillRule.NonZero))
                solution.Add(path.ConvertAll(point => new IntPoint(point.X, point.Y)));
            return true;
        }
    }
}
