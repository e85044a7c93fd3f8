// Stand-in for RhinoCommon (Rhino's SDK), which no registry serves: line/line, curve/curve and
// curve self intersections (exact on straight pieces, sampled then refined on curved ones),
// projection of points onto breps along a direction (against the brep's triangles), and the
// point-proximity searches of RTree (brute force). Not Rhino's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    /// <summary>
    /// Only the two points and two parameters are stored here; RhinoCommon's event also tells point
    /// hits from overlaps and carries the overlap domains on both curves.
    /// </summary>
    public class IntersectionEvent
    {
        public Point3d PointA { get; internal set; }
        public Point3d PointB { get; internal set; }
        public double ParameterA { get; internal set; }
        public double ParameterB { get; internal set; }
        public override string ToString() => $"A {ParameterA} {PointA} / B {ParameterB} {PointB}";
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>, IDisposable
    {
        readonly List<IntersectionEvent> events;
        internal CurveIntersections(List<IntersectionEvent> events) { this.events = events; }
        public int Count => events.Count;
        public IntersectionEvent this[int index] => events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public static class Intersection
    {
        /// <summary>
        /// Closest approach of two lines. a and b are parameters on lineA and lineB (0 at From,
        /// 1 at To); with finiteSegments they stay inside [0,1]. True when the closest points are
        /// within tolerance; false for parallel lines.
        /// </summary>
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b, double tolerance, bool finiteSegments)
        {
            a = b = 0;
            var d1 = lineA.Direction; var d2 = lineB.Direction;
            var cross = Vector3d.CrossProduct(d1, d2);
            if (cross.Length <= 1e-12 * d1.Length * d2.Length) return false;
            if (finiteSegments) SegmentSegment(lineA.From, lineA.To, lineB.From, lineB.To, out a, out b);
            else
            {
                var r = lineA.From - lineB.From;
                double aa = d1 * d1, e = d2 * d2, f = d2 * r, c = d1 * r, bb = d1 * d2;
                double den = aa * e - bb * bb;
                a = (bb * f - c * e) / den;
                b = (aa * f - bb * c) / den;
            }
            return lineA.PointAt(a).DistanceTo(lineB.PointAt(b)) <= tolerance;
        }

        /// <summary>
        /// With a tolerance of 0, this stub returns true only when the two infinite lines meet
        /// exactly, so skew lines give false; RhinoCommon's overload returns true for any pair of
        /// lines that are not parallel.
        /// </summary>
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b) =>
            LineLine(lineA, lineB, out a, out b, 0.0, false);

        // Closest parameters s (on p0-p1) and t (on q0-q1), both clamped to [0,1].
        internal static void SegmentSegment(Point3d p0, Point3d p1, Point3d q0, Point3d q1, out double s, out double t)
        {
            var d1 = p1 - p0; var d2 = q1 - q0; var r = p0 - q0;
            double a = d1 * d1, e = d2 * d2, f = d2 * r;
            if (a <= 1e-30 && e <= 1e-30) { s = t = 0; return; }
            if (a <= 1e-30) { s = 0; t = Clamp01(f / e); return; }
            double c = d1 * r;
            if (e <= 1e-30) { t = 0; s = Clamp01(-c / a); return; }
            double b = d1 * d2, den = a * e - b * b;
            s = den > 1e-30 ? Clamp01((b * f - c * e) / den) : 0;
            t = (b * s + f) / e;
            if (t < 0) { t = 0; s = Clamp01(-c / a); }
            else if (t > 1) { t = 1; s = Clamp01((b - c) / a); }
        }

        static double Clamp01(double x) => x < 0 ? 0 : (x > 1 ? 1 : x);

        /// <summary>
        /// overlapTolerance is never read, and every event is a single crossing point, so
        /// overlapping stretches are never reported as overlaps, unlike RhinoCommon.
        /// </summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            var events = new List<IntersectionEvent>();
            if (curveA == null || curveB == null) return new CurveIntersections(events);
            var pa = curveA.SampleParameters(); var qa = pa.Select(curveA.PointAt).ToList();
            var pb = curveB.SampleParameters(); var qb = pb.Select(curveB.PointAt).ToList();
            for (int i = 1; i < qa.Count; i++)
                for (int j = 1; j < qb.Count; j++)
                    TryPair(curveA, pa, qa, i, curveB, pb, qb, j, tolerance, events);
            return new CurveIntersections(events);
        }

        public static CurveIntersections CurveSelf(Curve curve, double tolerance)
        {
            var events = new List<IntersectionEvent>();
            if (curve == null) return new CurveIntersections(events);
            var p = curve.SampleParameters(); var q = p.Select(curve.PointAt).ToList();
            bool closed = curve.IsClosed;
            for (int i = 1; i < q.Count; i++)
                for (int j = i + 2; j < q.Count; j++)
                {
                    if (closed && i == 1 && j == q.Count - 1) continue;
                    TryPair(curve, p, q, i, curve, p, q, j, tolerance, events);
                }
            return new CurveIntersections(events);
        }

        static void TryPair(Curve ca, List<double> pa, List<Point3d> qa, int i, Curve cb, List<double> pb, List<Point3d> qb, int j,
                            double tol, List<IntersectionEvent> events)
        {
            SegmentSegment(qa[i - 1], qa[i], qb[j - 1], qb[j], out var s, out var t);
            var x = Point3d.Lerp(qa[i - 1], qa[i], s); var y = Point3d.Lerp(qb[j - 1], qb[j], t);
            bool exact = ca.IsPiecewiseLinear && cb.IsPiecewiseLinear;
            double slack = exact ? 0 : 0.25 * Math.Max(qa[i - 1].DistanceTo(qa[i]), qb[j - 1].DistanceTo(qb[j]));
            if (x.DistanceTo(y) > tol + slack) return;
            double ta = pa[i - 1] + s * (pa[i] - pa[i - 1]);
            double tb = pb[j - 1] + t * (pb[j] - pb[j - 1]);
            if (!exact)
            {
                double la = pa[Math.Max(0, i - 2)], ha = pa[Math.Min(pa.Count - 1, i + 1)];
                double lb = pb[Math.Max(0, j - 2)], hb = pb[Math.Min(pb.Count - 1, j + 1)];
                for (int k = 0; k < 12; k++)
                {
                    ta = ca.MinimiseDistance(cb.PointAt(tb), la, ha, ta);
                    tb = cb.MinimiseDistance(ca.PointAt(ta), lb, hb, tb);
                }
            }
            var A = ca.PointAt(ta); var B = cb.PointAt(tb);
            if (A.DistanceTo(B) > tol) return;
            if (events.Any(e => e.PointA.DistanceTo(A) <= tol && e.PointB.DistanceTo(B) <= tol)) return;
            events.Add(new IntersectionEvent { PointA = A, PointB = B, ParameterA = ta, ParameterB = tb });
        }

        /// <summary>
        /// Every point moved along the direction (either way) onto the breps' faces; points whose
        /// line misses all faces are left out.
        /// </summary>
        public static Point3d[] ProjectPointsToBreps(IEnumerable<Brep> breps, IEnumerable<Point3d> points, Vector3d direction, double tolerance)
        {
            var res = new List<Point3d>();
            if (breps == null || points == null || direction.Length <= 0) return res.ToArray();
            var tris = breps.Where(b => b != null).SelectMany(b => b.Triangles()).ToList();
            foreach (var p in points)
                foreach (var t in tris)
                    if (RayTriangle(p, direction, t[0], t[1], t[2], out var hit)
                        && !res.Any(r => r.DistanceTo(hit) <= tolerance))
                        res.Add(hit);
            return res.ToArray();
        }

        // Line (infinite both ways) through p along d against triangle abc (Möller-Trumbore).
        static bool RayTriangle(Point3d p, Vector3d d, Point3d a, Point3d b, Point3d c, out Point3d hit)
        {
            hit = Point3d.Unset;
            var e1 = b - a; var e2 = c - a;
            var h = Vector3d.CrossProduct(d, e2);
            double det = e1 * h;
            if (Math.Abs(det) < 1e-20) return false;
            double f = 1 / det;
            var s = p - a;
            double u = f * (s * h);
            if (u < -1e-9 || u > 1 + 1e-9) return false;
            var q = Vector3d.CrossProduct(s, e1);
            double v = f * (d * q);
            if (v < -1e-9 || u + v > 1 + 1e-9) return false;
            double t = f * (e2 * q);
            hit = p + d * t;
            return true;
        }
    }
}

namespace Rhino.Geometry
{
    /// <summary>Point proximity searches (computed directly over all pairs).</summary>
    public static class RTree
    {
        /// <summary>For each needle point, the indices of the hay points within limitDistance.</summary>
        public static IEnumerable<int[]> Point3dClosestPoints(IEnumerable<Point3d> hayPoints, IEnumerable<Point3d> needlePts, double limitDistance)
        {
            var hay = hayPoints.ToList();
            return needlePts.Select(n => Enumerable.Range(0, hay.Count).Where(i => hay[i].DistanceTo(n) <= limitDistance).ToArray()).ToList();
        }

        /// <summary>For each needle point, the indices of its amount nearest hay points, nearest first.</summary>
        public static IEnumerable<int[]> Point3dKNeighbors(IEnumerable<Point3d> hayPoints, IEnumerable<Point3d> needlePts, int amount)
        {
            var hay = hayPoints.ToList();
            return needlePts.Select(n => Enumerable.Range(0, hay.Count).OrderBy(i => hay[i].DistanceTo(n)).ThenBy(i => i).Take(amount).ToArray()).ToList();
        }
    }
}
