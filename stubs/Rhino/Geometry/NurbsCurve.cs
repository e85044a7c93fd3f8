// Stand-in for RhinoCommon (Rhino's SDK), which no registry serves: non-rational NURBS curves
// evaluated by de Boor's algorithm, with knot insertion (for sub-curves), joining and degree
// raising of straight pieces; plus the control point list. Not Rhino's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public struct ControlPoint
    {
        public ControlPoint(Point3d location) { Location = location; Weight = 1.0; }
        public Point3d Location { get; set; }
        public double Weight { get; set; }
        public override string ToString() => Location.ToString();
    }

    /// <summary>A non-rational B-spline curve. Knots are kept as the full vector (count + degree + 1 values).</summary>
    public class NurbsCurve : Curve
    {
        internal int degree;
        internal Point3d[] cps;
        internal double[] knots;

        internal NurbsCurve(int degree, Point3d[] controlPoints, double[] knotVector)
        {
            if (knotVector.Length != controlPoints.Length + degree + 1)
                throw new ArgumentException("knot count must be point count + degree + 1");
            this.degree = degree; cps = controlPoints; knots = knotVector;
        }

        public override int Degree => degree;
        public int Order => degree + 1;
        public NurbsCurvePointList Points => new NurbsCurvePointList(this);

        /// <summary>Clamped uniform knot vector for count points of the given degree over [t0, t1].</summary>
        internal static double[] ClampedUniformKnots(int count, int degree, double t0, double t1)
        {
            var k = new double[count + degree + 1];
            int spans = count - degree;
            for (int i = 0; i < k.Length; i++)
            {
                if (i <= degree) k[i] = t0;
                else if (i >= count) k[i] = t1;
                else k[i] = t0 + (t1 - t0) * (i - degree) / spans;
            }
            return k;
        }

        internal static NurbsCurve FromLine(Line line)
        {
            double l = line.Length;
            if (l <= 0) l = 1;
            return new NurbsCurve(1, new[] { line.From, line.To }, new[] { 0, 0, l, l });
        }

        public override Interval Domain
        {
            get => new Interval(knots[degree], knots[cps.Length]);
            set
            {
                var old = Domain;
                if (old.Length == 0 || value.Length == 0) return;
                for (int i = 0; i < knots.Length; i++) knots[i] = value.ParameterAt(old.NormalizedParameterAt(knots[i]));
            }
        }

        int FindSpan(double t)
        {
            int n = cps.Length;
            if (t >= knots[n]) return n - 1;
            for (int k = n - 1; k > degree; k--) if (knots[k] <= t) return k;
            return degree;
        }

        /// <summary>de Boor's algorithm.</summary>
        public override Point3d PointAt(double t)
        {
            var dom = Domain;
            t = Math.Max(dom.T0, Math.Min(dom.T1, t));
            int p = degree, k = FindSpan(t);
            var d = new Point3d[p + 1];
            for (int j = 0; j <= p; j++) d[j] = cps[j + k - p];
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    double lo = knots[j + k - p], hi = knots[j + 1 + k - r];
                    double alpha = hi == lo ? 0 : (t - lo) / (hi - lo);
                    d[j] = Point3d.Lerp(d[j - 1], d[j], alpha);
                }
            return d[p];
        }

        public override bool Reverse()
        {
            // The knots are mirrored inside [first knot, last knot] (x becomes a + b − x), so the
            // curve keeps its domain. For example, knots 0,0,2,5,5 become 0,0,3,5,5. RhinoCommon's
            // Curve.Reverse instead changes the domain from [a, b] to [-b, -a].
            double a = knots[0], b = knots[knots.Length - 1];
            Array.Reverse(cps);
            knots = knots.Reverse().Select(x => a + b - x).ToArray();
            return true;
        }

        public override NurbsCurve ToNurbsCurve() => (NurbsCurve)Duplicate();

        internal override List<double> SampleParameters()
        {
            var dom = Domain;
            var distinct = knots.Where(k => k >= dom.T0 && k <= dom.T1).Distinct().OrderBy(k => k).ToList();
            int per = degree == 1 ? 1 : 24;
            var res = new List<double>();
            for (int i = 0; i + 1 < distinct.Count; i++)
                for (int s = 0; s < per; s++) res.Add(distinct[i] + (distinct[i + 1] - distinct[i]) * s / per);
            res.Add(dom.T1);
            return res;
        }

        internal override bool IsPiecewiseLinear => degree == 1;

        public override bool TryGetPolyline(out Polyline polyline)
        {
            if (degree != 1) { polyline = null; return false; }
            polyline = new Polyline(cps);
            return true;
        }

        public override Curve[] DuplicateSegments()
        {
            if (degree != 1) return base.DuplicateSegments();
            return Enumerable.Range(0, cps.Length - 1)
                .Select(i => (Curve)new LineCurve(new Line(cps[i], cps[i + 1]), knots[i + 1], knots[i + 2])).ToArray();
        }

        public override bool ChangeClosedCurveSeam(double t)
        {
            if (!IsClosed) return false;
            var dom = Domain;
            if (t <= dom.T0 || t >= dom.T1) return true;
            var a = Trim(t, dom.T1);
            var b = Trim(dom.T0, t);
            var joined = Concatenate(new List<NurbsCurve> { a, b });
            if (joined == null) return false;
            joined.Domain = new Interval(t, t + dom.Length);
            degree = joined.degree; cps = joined.cps; knots = joined.knots;
            return true;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < cps.Length; i++) cps[i] = xform * cps[i];
            return true;
        }

        public override GeometryBase Duplicate() => new NurbsCurve(degree, (Point3d[])cps.Clone(), (double[])knots.Clone());

        /// <summary>Boehm knot insertion, once.</summary>
        internal void InsertKnot(double u)
        {
            int p = degree, n = cps.Length, k = FindSpan(u);
            var q = new Point3d[n + 1];
            for (int i = 0; i <= n; i++)
            {
                if (i <= k - p) q[i] = cps[i];
                else if (i >= k + 1) q[i] = cps[i - 1];
                else
                {
                    double den = knots[i + p] - knots[i];
                    double alpha = den == 0 ? 0 : (u - knots[i]) / den;
                    q[i] = Point3d.Lerp(cps[i - 1], cps[i], alpha);
                }
            }
            var nk = new List<double>(knots);
            nk.Insert(k + 1, u);
            cps = q; knots = nk.ToArray();
        }

        int Multiplicity(double u) => knots.Count(x => x == u);

        void InsertToMultiplicity(double u, int m)
        {
            for (int s = Multiplicity(u); s < m; s++) InsertKnot(u);
        }

        /// <summary>The piece over [a, b], exact: knots a and b are raised to full multiplicity and the outside dropped.</summary>
        internal NurbsCurve Trim(double a, double b)
        {
            var dom = Domain;
            a = Math.Max(a, dom.T0); b = Math.Min(b, dom.T1);
            if (b - a <= 1e-12 * Math.Max(1, dom.Length)) return null;
            var c = (NurbsCurve)Duplicate();
            int p = degree;
            if (b < dom.T1)
            {
                c.InsertToMultiplicity(b, p);
                int e = Array.IndexOf(c.knots, b);
                var kn = c.knots.Take(e + p).ToList(); kn.Add(b);
                c.cps = c.cps.Take(e).ToArray();
                c.knots = kn.ToArray();
            }
            if (a > dom.T0)
            {
                c.InsertToMultiplicity(a, p);
                int j = Array.IndexOf(c.knots, a);
                var kn = new List<double> { a }; kn.AddRange(c.knots.Skip(j));
                c.cps = c.cps.Skip(j - 1).ToArray();
                c.knots = kn.ToArray();
            }
            return c;
        }

        /// <summary>The same straight spans as a curve of a higher degree (exact for degree 1).</summary>
        internal NurbsCurve RaiseLinear(int p)
        {
            if (degree != 1 || p <= 1) return (NurbsCurve)Duplicate();
            int n = cps.Length;
            var pts = new List<Point3d>();
            var kn = new List<double>();
            for (int r = 0; r <= p; r++) kn.Add(knots[1]);
            for (int i = 0; i < n - 1; i++)
            {
                for (int s = 0; s < p; s++) pts.Add(Point3d.Lerp(cps[i], cps[i + 1], (double)s / p));
                if (i < n - 2) for (int r = 0; r < p; r++) kn.Add(knots[i + 2]);
            }
            pts.Add(cps[n - 1]);
            for (int r = 0; r <= p; r++) kn.Add(knots[n]);
            return new NurbsCurve(p, pts.ToArray(), kn.ToArray());
        }

        /// <summary>
        /// Brings curves to one degree: straight (degree 1) pieces are raised to the highest degree;
        /// if other degrees still differ, every piece is replaced by a degree-1 curve through 33 samples.
        /// </summary>
        internal static List<NurbsCurve> MakeSameDegree(List<NurbsCurve> curves)
        {
            if (curves.Count == 0) return curves;
            int max = curves.Max(c => c.degree);
            var raised = curves.Select(c => c.degree == 1 ? c.RaiseLinear(max) : c).ToList();
            if (raised.All(c => c.degree == max)) return raised;
            return curves.Select(c => c.Resampled(32)).ToList();
        }

        internal NurbsCurve Resampled(int spans)
        {
            var dom = Domain;
            var pts = Enumerable.Range(0, spans + 1).Select(i => PointAt(dom.ParameterAt((double)i / spans))).ToArray();
            return new NurbsCurve(1, pts, ClampedUniformKnots(pts.Length, 1, dom.T0, dom.T1));
        }

        /// <summary>Joins same-degree curves end to end; each next curve's parameters continue after the previous one.</summary>
        internal static NurbsCurve Concatenate(List<NurbsCurve> pieces)
        {
            pieces = pieces.Where(c => c != null).ToList();
            if (pieces.Count == 0) return null;
            int p = pieces[0].degree;
            var pts = pieces[0].cps.ToList();
            var kn = pieces[0].knots.ToList();
            foreach (var c in pieces.Skip(1))
            {
                if (c.degree != p) throw new ArgumentException("Concatenate needs one degree");
                double shift = kn[kn.Count - 1] - c.knots[0];
                kn.RemoveAt(kn.Count - 1);
                pts.AddRange(c.cps.Skip(1));
                kn.AddRange(c.knots.Skip(p + 1).Select(x => x + shift));
            }
            return new NurbsCurve(p, pts.ToArray(), kn.ToArray());
        }

        /// <summary>Inserts knots so both curves (same degree, same domain) share one knot vector.</summary>
        internal static void MergeKnots(NurbsCurve a, NurbsCurve b)
        {
            foreach (var u in b.knots.Distinct().ToList())
            {
                if (u <= a.Domain.T0 || u >= a.Domain.T1) continue;
                a.InsertToMultiplicity(u, b.Multiplicity(u));
            }
            foreach (var u in a.knots.Distinct().ToList())
            {
                if (u <= b.Domain.T0 || u >= b.Domain.T1) continue;
                b.InsertToMultiplicity(u, a.Multiplicity(u));
            }
        }
    }
}

namespace Rhino.Geometry.Collections
{
    /// <summary>The control points of a NURBS curve.</summary>
    public class NurbsCurvePointList : IEnumerable<ControlPoint>
    {
        readonly NurbsCurve owner;
        internal NurbsCurvePointList(NurbsCurve curve) { owner = curve; }

        public int Count => owner.cps.Length;
        public ControlPoint this[int index]
        {
            get => new ControlPoint(owner.cps[index]);
            // Only the location of the assigned value is stored and its weight is dropped, so the
            // curve stays non-rational and the getter always reports a weight of 1. RhinoCommon
            // keeps the weight that is set on a control point.
            set => owner.cps[index] = value.Location;
        }

        public IEnumerator<ControlPoint> GetEnumerator() => owner.cps.Select(p => new ControlPoint(p)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
