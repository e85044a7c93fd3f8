// Stand-in for RhinoCommon (Rhino's SDK), which no registry serves: Line, Polyline and the
// Point3dList collection, computed exactly. Not Rhino's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;
using Rhino.Geometry;

namespace Rhino.Collections
{
    /// <summary>A list of points (a plain List of Point3d with First/Last accessors).</summary>
    public class Point3dList : List<Point3d>
    {
        public Point3dList() { }
        public Point3dList(int initialCapacity) : base(initialCapacity) { }
        public Point3dList(IEnumerable<Point3d> collection) : base(collection ?? Enumerable.Empty<Point3d>()) { }
        public Point3dList(params Point3d[] initialPoints) : base(initialPoints ?? new Point3d[0]) { }

        public Point3d First
        {
            get => this[0];
            set => this[0] = value;
        }
        public Point3d Last
        {
            get => this[Count - 1];
            set => this[Count - 1] = value;
        }

        public BoundingBox BoundingBox => new BoundingBox(this);

        public void Add(double x, double y, double z) => Add(new Point3d(x, y, z));

        public void Transform(Transform xform)
        {
            for (int i = 0; i < Count; i++) this[i] = xform * this[i];
        }
    }
}

namespace Rhino.Geometry
{
    public struct Line : IEquatable<Line>
    {
        public Point3d From { get; set; }
        public Point3d To { get; set; }

        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(Point3d start, Vector3d span) { From = start; To = start + span; }
        public Line(double x0, double y0, double z0, double x1, double y1, double z1)
        { From = new Point3d(x0, y0, z0); To = new Point3d(x1, y1, z1); }

        public double FromX { get => From.X; set => From = new Point3d(value, From.Y, From.Z); }
        public double FromY { get => From.Y; set => From = new Point3d(From.X, value, From.Z); }
        public double FromZ { get => From.Z; set => From = new Point3d(From.X, From.Y, value); }
        public double ToX { get => To.X; set => To = new Point3d(value, To.Y, To.Z); }
        public double ToY { get => To.Y; set => To = new Point3d(To.X, value, To.Z); }
        public double ToZ { get => To.Z; set => To = new Point3d(To.X, To.Y, value); }

        public Vector3d Direction => To - From;
        public double Length => From.DistanceTo(To);
        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });

        public void Flip() { var f = From; From = To; To = f; }
        public Point3d PointAt(double t) => Point3d.Lerp(From, To, t);

        /// <summary>Parameter of the closest point on the infinite line (0 at From, 1 at To).</summary>
        public double ClosestParameter(Point3d testPoint)
        {
            var d = Direction;
            double l2 = d.SquareLength;
            return l2 == 0 ? 0 : ((testPoint - From) * d) / l2;
        }

        public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(testPoint);
            if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
            return PointAt(t);
        }

        public double DistanceTo(Point3d testPoint, bool limitToFiniteSegment) => ClosestPoint(testPoint, limitToFiniteSegment).DistanceTo(testPoint);

        public bool Transform(Transform xform)
        {
            From = xform * From;
            To = xform * To;
            return true;
        }

        public NurbsCurve ToNurbsCurve() => NurbsCurve.FromLine(this);

        public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(Line a, Line b) => !(a == b);
        public bool Equals(Line other) => this == other;
        public override bool Equals(object obj) => obj is Line l && this == l;
        public override int GetHashCode() => From.GetHashCode() ^ (To.GetHashCode() * 31);
        public override string ToString() => $"{From},{To}";
    }

    /// <summary>An ordered list of points read as connected straight segments.</summary>
    public class Polyline : Point3dList
    {
        public Polyline() { }
        public Polyline(int initialCapacity) : base(initialCapacity) { }
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

        /// <summary>
        /// Only the point count is checked here, so a two-point polyline whose points coincide
        /// counts as valid; RhinoCommon's Polyline.IsValid also requires that no point is invalid
        /// and that no segment has zero length.
        /// </summary>
        public bool IsValid => Count >= 2;
        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) <= RhinoMath.ZeroTolerance;
        public int SegmentCount => Math.Max(0, Count - 1);
        public double Length
        {
            get
            {
                double l = 0;
                for (int i = 1; i < Count; i++) l += this[i - 1].DistanceTo(this[i]);
                return l;
            }
        }


        /// <summary>Average of the vertices; a closing point that repeats the first is counted once.</summary>
        public Point3d CenterPoint()
        {
            if (Count == 0) return Point3d.Unset;
            int n = IsClosed ? Count - 1 : Count;
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < n; i++) { x += this[i].X; y += this[i].Y; z += this[i].Z; }
            return new Point3d(x / n, y / n, z / n);
        }

        /// <summary>Point at a parameter: integer part picks the segment, fraction runs along it.</summary>
        public Point3d PointAt(double t)
        {
            if (Count == 0) return Point3d.Unset;
            if (Count == 1) return this[0];
            int i = (int)Math.Floor(t);
            if (i < 0) i = 0;
            if (i > Count - 2) i = Count - 2;
            return Point3d.Lerp(this[i], this[i + 1], t - i);
        }

        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
        public NurbsCurve ToNurbsCurve() => new PolylineCurve(this).ToNurbsCurve();
        public Polyline Duplicate() => new Polyline(this);
    }
}
