// Stand-in for RhinoCommon (Rhino's SDK), which no registry serves: the Curve base class with the
// members the plug-in calls (evaluation, length, closest point, join, offset, polyline test).
// Curved pieces are measured on a fine sampling; straight pieces are exact. Not Rhino's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum CurveOffsetCornerStyle { None = 0, Sharp = 1, Round = 2, Smooth = 3, Chamfer = 4 }

    public abstract class Curve : GeometryBase
    {
        /// <summary>Default join tolerance used when none is given.</summary>
        internal const double DefaultJoinTolerance = 0.0021;

        public abstract Interval Domain { get; set; }
        public abstract Point3d PointAt(double t);
        public abstract bool Reverse();
        public abstract NurbsCurve ToNurbsCurve();

        /// <summary>Increasing parameters whose points, joined straight, follow the curve (exact for straight pieces).</summary>
        internal abstract List<double> SampleParameters();
        /// <summary>True when the curve is straight between consecutive sample parameters, with a linear parameterisation there.</summary>
        internal virtual bool IsPiecewiseLinear => false;

        public Point3d PointAtStart => PointAt(Domain.T0);
        public Point3d PointAtEnd => PointAt(Domain.T1);
        public Curve DuplicateCurve() => (Curve)Duplicate();

        public override bool IsValid => Domain.IsIncreasing && PointAtStart.IsValid;
        public virtual int Degree => ToNurbsCurve().Degree;
        public virtual bool IsPeriodic => false;
        public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) <= RhinoMath.ZeroTolerance && GetLength() > RhinoMath.ZeroTolerance;

        public bool IsLinear() => IsLinear(RhinoMath.ZeroTolerance);
        public bool IsLinear(double tolerance)
        {
            var a = PointAtStart; var b = PointAtEnd;
            if (a.DistanceTo(b) <= tolerance) return false;
            var l = new Line(a, b);
            return SamplePoints().All(p => l.DistanceTo(p, true) <= tolerance);
        }

        public virtual Curve[] DuplicateSegments() => new[] { DuplicateCurve() };
        public virtual bool TryGetPolyline(out Polyline polyline) { polyline = null; return false; }
        public virtual bool ChangeClosedCurveSeam(double t) => false;

        /// <summary>The part of the curve over subdomain, as a NURBS curve (exact knot insertion).</summary>
        public NurbsCurve ToNurbsCurve(Interval subdomain) => ToNurbsCurve()?.Trim(subdomain.Min, subdomain.Max);

        internal List<Point3d> SamplePoints() => SampleParameters().Select(PointAt).ToList();
        internal override IEnumerable<Point3d> BoxPoints() => SamplePoints();

        public double GetLength()
        {
            var p = SamplePoints();
            double l = 0;
            for (int i = 1; i < p.Count; i++) l += p[i - 1].DistanceTo(p[i]);
            return l;
        }

        /// <summary>Parameter at a fraction (0..1) of the curve's length.</summary>
        public bool NormalizedLengthParameter(double s, out double t)
        {
            var prm = SampleParameters();
            var pts = prm.Select(PointAt).ToList();
            var cum = new double[pts.Count];
            for (int i = 1; i < pts.Count; i++) cum[i] = cum[i - 1] + pts[i - 1].DistanceTo(pts[i]);
            double total = cum[cum.Length - 1];
            double target = s * total;
            t = prm[0];
            if (total <= 0) return false;
            if (target <= 0) { t = prm[0]; return true; }
            if (target >= total) { t = prm[prm.Count - 1]; return true; }
            for (int i = 1; i < cum.Length; i++)
            {
                if (cum[i] < target) continue;
                double seg = cum[i] - cum[i - 1];
                double f = seg <= 0 ? 0 : (target - cum[i - 1]) / seg;
                t = prm[i - 1] + f * (prm[i] - prm[i - 1]);
                if (!IsPiecewiseLinear) t = RefineLengthParameter(prm[i - 1], prm[i], target - cum[i - 1], t);
                return true;
            }
            t = prm[prm.Count - 1];
            return true;
        }

        // Within one sample interval, finds the parameter whose chord-summed length from ta equals len.
        double RefineLengthParameter(double ta, double tb, double len, double guess)
        {
            const int n = 16;
            var pa = PointAt(ta);
            double acc = 0; var prev = pa; double prevT = ta;
            for (int k = 1; k <= n; k++)
            {
                double tk = ta + (tb - ta) * k / n;
                var pk = PointAt(tk);
                double d = prev.DistanceTo(pk);
                if (acc + d >= len && d > 0) return prevT + (tk - prevT) * (len - acc) / d;
                acc += d; prev = pk; prevT = tk;
            }
            return guess;
        }

        public Point3d PointAtNormalizedLength(double length)
        {
            NormalizedLengthParameter(length, out var t);
            return PointAt(t);
        }

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            var prm = SampleParameters();
            var pts = prm.Select(PointAt).ToList();
            t = prm[0];
            double best = double.MaxValue;
            int bi = 0;
            for (int i = 1; i < pts.Count; i++)
            {
                var seg = new Line(pts[i - 1], pts[i]);
                double f = Math.Max(0, Math.Min(1, seg.ClosestParameter(testPoint)));
                double d = seg.PointAt(f).DistanceTo(testPoint);
                if (d < best) { best = d; bi = i; t = prm[i - 1] + f * (prm[i] - prm[i - 1]); }
            }
            if (pts.Count == 1) return true;
            if (!IsPiecewiseLinear)
            {
                double a = prm[Math.Max(0, bi - 2)], b = prm[Math.Min(prm.Count - 1, bi + 1)];
                t = MinimiseDistance(testPoint, a, b, t);
            }
            return true;
        }

        internal double MinimiseDistance(Point3d p, double a, double b, double guess)
        {
            const double g = 0.6180339887498949;
            double c = b - g * (b - a), d = a + g * (b - a);
            double fc = PointAt(c).DistanceTo(p), fd = PointAt(d).DistanceTo(p);
            for (int i = 0; i < 60; i++)
            {
                if (fc < fd) { b = d; d = c; fd = fc; c = b - g * (b - a); fc = PointAt(c).DistanceTo(p); }
                else { a = c; c = d; fc = fd; d = a + g * (b - a); fd = PointAt(d).DistanceTo(p); }
            }
            double r = 0.5 * (a + b);
            return PointAt(r).DistanceTo(p) <= PointAt(guess).DistanceTo(p) ? r : guess;
        }

        public static Curve CreateControlPointCurve(IEnumerable<Point3d> points, int degree)
        {
            var pts = points?.ToArray() ?? new Point3d[0];
            if (pts.Length < 2 || degree < 1) return null;
            int p = Math.Min(degree, pts.Length - 1);
            return new NurbsCurve(p, pts, NurbsCurve.ClampedUniformKnots(pts.Length, p, 0, 1));
        }

        public static Curve CreateControlPointCurve(IEnumerable<Point3d> points) => CreateControlPointCurve(points, 3);

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, DefaultJoinTolerance);

        /// <summary>Chains curves whose ends meet within tolerance, reversing pieces where needed.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            if (joinTolerance <= 0) joinTolerance = DefaultJoinTolerance;
            var pool = (inputCurves ?? Enumerable.Empty<Curve>()).Where(c => c != null).Select(c => c.DuplicateCurve()).ToList();
            var result = new List<Curve>();
            while (pool.Count > 0)
            {
                var chain = new List<Curve> { pool[0] };
                pool.RemoveAt(0);
                bool grown = true;
                while (grown && pool.Count > 0)
                {
                    grown = false;
                    var start = chain[0].PointAtStart;
                    var end = chain[chain.Count - 1].PointAtEnd;
                    if (start.DistanceTo(end) <= joinTolerance && (chain.Count > 1 || chain[0].IsClosed)) break;
                    for (int i = 0; i < pool.Count; i++)
                    {
                        var c = pool[i];
                        if (c.PointAtStart.DistanceTo(end) <= joinTolerance) chain.Add(c);
                        else if (c.PointAtEnd.DistanceTo(end) <= joinTolerance) { c.Reverse(); chain.Add(c); }
                        else if (c.PointAtEnd.DistanceTo(start) <= joinTolerance) chain.Insert(0, c);
                        else if (c.PointAtStart.DistanceTo(start) <= joinTolerance) { c.Reverse(); chain.Insert(0, c); }
                        else continue;
                        pool.RemoveAt(i);
                        grown = true;
                        break;
                    }
                }
                result.Add(chain.Count == 1 ? chain[0] : new PolyCurve(chain));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Offsets the curve in a plane: each straight span moves by distance along
        /// (span direction × plane normal) and neighbouring spans meet at mitred (sharp) corners.
        /// Curved input is first followed by its sampling. Returns one PolylineCurve.
        /// </summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            var pts = TryGetPolyline(out var pl) ? pl.ToList() : SamplePoints();
            var clean = new List<Point3d>();
            foreach (var p in pts) if (clean.Count == 0 || clean[clean.Count - 1].DistanceTo(p) > RhinoMath.ZeroTolerance) clean.Add(p);
            // Fewer than two distinct points gives an empty array here, unlike Rhino's Offset,
            // which returns null when it fails.
            if (clean.Count < 2) return new Curve[0];
            bool closed = clean.Count > 2 && clean[0].DistanceTo(clean[clean.Count - 1]) <= Math.Max(tolerance, RhinoMath.ZeroTolerance);
            if (closed) clean.RemoveAt(clean.Count - 1);
            int n = clean.Count;
            int segCount = closed ? n : n - 1;
            var offs = new Line[segCount];
            for (int i = 0; i < segCount; i++)
            {
                var a = clean[i]; var b = clean[(i + 1) % n];
                var dir = Vector3d.Unit(b - a);
                var side = Vector3d.Unit(Vector3d.CrossProduct(dir, plane.Normal)) * distance;
                offs[i] = new Line(a + side, b + side);
            }
            // cornerStyle is never read, so every inner corner is a sharp mitre, unlike Rhino,
            // which rounds, smooths or chamfers corners when asked; tolerance only decides whether
            // the input counts as closed.
            var result = new List<Point3d>();
            for (int i = 0; i < n; i++)
            {
                bool hasPrev = closed || i > 0, hasNext = closed || i < n - 1;
                if (!hasPrev) { result.Add(offs[0].From); continue; }
                if (!hasNext) { result.Add(offs[segCount - 1].To); continue; }
                var prev = offs[(i - 1 + segCount) % segCount];
                var next = offs[i % segCount];
                result.Add(Mitre(prev, next, plane));
            }
            if (closed) result.Add(result[0]);
            return new Curve[] { new PolylineCurve(result) };
        }

        static Point3d Mitre(Line a, Line b, Plane plane)
        {
            plane.ClosestParameter(a.From, out var ax, out var ay);
            plane.ClosestParameter(a.To, out var bx, out var by);
            plane.ClosestParameter(b.From, out var cx, out var cy);
            plane.ClosestParameter(b.To, out var dx, out var dy);
            double r1x = bx - ax, r1y = by - ay, r2x = dx - cx, r2y = dy - cy;
            double den = r1x * r2y - r1y * r2x;
            if (Math.Abs(den) < 1e-12) return a.To;
            double s = ((cx - ax) * r2y - (cy - ay) * r2x) / den;
            double z = (a.To - plane.Origin) * plane.ZAxis;
            return plane.PointAt(ax + s * r1x, ay + s * r1y, z);
        }
    }

    /// <summary>A curve that is one straight segment.</summary>
    public class LineCurve : Curve
    {
        Line line;
        Interval domain;

        public LineCurve(Line line) { this.line = line; double l = line.Length; domain = new Interval(0, l > 0 ? l : 1); }
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
        public LineCurve(Line line, double t0, double t1) { this.line = line; domain = new Interval(t0, t1); }

        public Line Line { get => line; set => line = value; }
        public override Interval Domain { get => domain; set => domain = value; }
        public override Point3d PointAt(double t) => line.PointAt(domain.NormalizedParameterAt(t));
        /// <summary>
        /// The domain stays as it was here, unlike Rhino, where reversing a curve on [a,b] leaves
        /// it on [-b,-a], so after a reverse PointAt(t) gives other points than in Rhino.
        /// </summary>
        public override bool Reverse() { line.Flip(); return true; }
        public override NurbsCurve ToNurbsCurve() =>
            new NurbsCurve(1, new[] { line.From, line.To }, new[] { domain.T0, domain.T0, domain.T1, domain.T1 });
        internal override List<double> SampleParameters() => new List<double> { domain.T0, domain.T1 };
        internal override bool IsPiecewiseLinear => true;
        public override bool IsClosed => false;
        public override bool TryGetPolyline(out Polyline polyline) { polyline = new Polyline(new[] { line.From, line.To }); return true; }
        public override bool Transform(Transform xform) { line.Transform(xform); return true; }
        public override GeometryBase Duplicate() => new LineCurve(line, domain.T0, domain.T1);
    }

    /// <summary>A curve through a list of points joined by straight spans; vertex i sits at parameter i by default.</summary>
    public class PolylineCurve : Curve
    {
        List<Point3d> pts;
        double[] prm;

        public PolylineCurve(IEnumerable<Point3d> points)
        {
            pts = points?.ToList() ?? new List<Point3d>();
            prm = Enumerable.Range(0, pts.Count).Select(i => (double)i).ToArray();
        }
        public PolylineCurve() : this(Enumerable.Empty<Point3d>()) { }
        PolylineCurve(List<Point3d> points, double[] parameters) { pts = points; prm = parameters; }

        public Point3d Point(int index) => pts[index];
        public Polyline ToPolyline() => new Polyline(pts);

        public override bool IsValid => pts.Count >= 2 && Domain.IsIncreasing;
        public override Interval Domain
        {
            get => pts.Count == 0 ? new Interval(0, 0) : new Interval(prm[0], prm[prm.Length - 1]);
            set
            {
                var old = Domain;
                if (old.Length == 0) return;
                for (int i = 0; i < prm.Length; i++) prm[i] = value.ParameterAt(old.NormalizedParameterAt(prm[i]));
            }
        }

        public override Point3d PointAt(double t)
        {
            if (pts.Count == 0) return Point3d.Unset;
            if (pts.Count == 1) return pts[0];
            int i = 0;
            while (i < prm.Length - 2 && t > prm[i + 1]) i++;
            double span = prm[i + 1] - prm[i];
            return Point3d.Lerp(pts[i], pts[i + 1], span == 0 ? 0 : (t - prm[i]) / span);
        }

        public override bool Reverse()
        {
            double a = prm[0], b = prm[prm.Length - 1];
            pts.Reverse();
            // Parameters are mirrored inside the same domain rather than negated as in Rhino: for
            // parameters [0,1,2,3], a=0 and b=3, the reversed list [3,2,1,0] maps through a+b-x
            // back to [0,1,2,3], where Rhino would give [-3,-2,-1,0].
            prm = prm.Reverse().Select(x => a + b - x).ToArray();
            return true;
        }

        public override NurbsCurve ToNurbsCurve()
        {
            if (pts.Count < 2) return null;
            var knots = new List<double> { prm[0] };
            knots.AddRange(prm);
            knots.Add(prm[prm.Length - 1]);
            return new NurbsCurve(1, pts.ToArray(), knots.ToArray());
        }

        internal override List<double> SampleParameters() => prm.ToList();
        internal override bool IsPiecewiseLinear => true;
        public override bool TryGetPolyline(out Polyline polyline) { polyline = new Polyline(pts); return true; }

        public override Curve[] DuplicateSegments() =>
            Enumerable.Range(0, Math.Max(0, pts.Count - 1)).Select(i => (Curve)new LineCurve(new Line(pts[i], pts[i + 1]), prm[i], prm[i + 1])).ToArray();

        public override bool ChangeClosedCurveSeam(double t)
        {
            if (!IsClosed) return false;
            var d = Domain;
            if (t <= d.T0 || t >= d.T1) return true;
            int i = 0;
            while (i < prm.Length - 2 && t > prm[i + 1]) i++;
            var split = PointAt(t);
            var newPts = new List<Point3d> { split };
            var newPrm = new List<double> { t };
            for (int k = i + 1; k < pts.Count; k++) { newPts.Add(pts[k]); newPrm.Add(prm[k]); }
            for (int k = 1; k <= i; k++) { newPts.Add(pts[k]); newPrm.Add(prm[k] + d.Length); }
            newPts.Add(split); newPrm.Add(t + d.Length);
            for (int k = newPts.Count - 2; k > 0; k--) if (newPrm[k] == newPrm[k - 1]) { newPts.RemoveAt(k); newPrm.RemoveAt(k); }
            pts = newPts; prm = newPrm.ToArray();
            return true;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < pts.Count; i++) pts[i] = xform * pts[i];
            return true;
        }

        public override GeometryBase Duplicate() => new PolylineCurve(pts.ToList(), (double[])prm.Clone());
    }

    /// <summary>Curves joined end to end; each segment keeps its own parameter span, laid one after the other.</summary>
    public class PolyCurve : Curve
    {
        readonly List<Curve> segs = new List<Curve>();
        double start;
        double scale = 1.0;

        public PolyCurve() { }
        internal PolyCurve(IEnumerable<Curve> segments)
        {
            foreach (var s in segments) segs.Add(s);
            start = segs.Count > 0 ? segs[0].Domain.T0 : 0;
        }

        public int SegmentCount => segs.Count;
        public bool Append(Curve curve) { if (curve == null) return false; if (segs.Count == 0) start = curve.Domain.T0; segs.Add(curve.DuplicateCurve()); return true; }

        double RawLength => segs.Sum(s => s.Domain.Length);

        public override Interval Domain
        {
            get => new Interval(start, start + RawLength * scale);
            set
            {
                double raw = RawLength;
                if (raw <= 0) return;
                start = value.T0;
                scale = value.Length / raw;
            }
        }

        // Segment index and local parameter for a polycurve parameter.
        int Locate(double t, out double local)
        {
            double s = start;
            for (int i = 0; i < segs.Count; i++)
            {
                var d = segs[i].Domain;
                double e = s + d.Length * scale;
                if (t <= e || i == segs.Count - 1)
                {
                    local = d.T0 + (t - s) / scale;
                    local = Math.Max(d.T0, Math.Min(d.T1, local));
                    return i;
                }
                s = e;
            }
            local = 0;
            return -1;
        }

        public override Point3d PointAt(double t)
        {
            int i = Locate(t, out var local);
            return i < 0 ? Point3d.Unset : segs[i].PointAt(local);
        }

        public override bool Reverse()
        {
            segs.Reverse();
            // As with the other curves in this stub, the overall domain is kept and each segment
            // keeps its own domain, unlike Rhino, where the reversed polycurve's domain becomes
            // [-b,-a].
            foreach (var s in segs) s.Reverse();
            return true;
        }

        public override NurbsCurve ToNurbsCurve()
        {
            if (segs.Count == 0) return null;
            var pieces = NurbsCurve.MakeSameDegree(segs.Select(s => s.ToNurbsCurve()).Where(n => n != null).ToList());
            var joined = NurbsCurve.Concatenate(pieces);
            if (joined != null) joined.Domain = Domain;
            return joined;
        }

        internal override List<double> SampleParameters()
        {
            var res = new List<double>();
            double s = start;
            foreach (var seg in segs)
            {
                var d = seg.Domain;
                foreach (var t in seg.SampleParameters())
                {
                    double g = s + (t - d.T0) * scale;
                    if (res.Count == 0 || g > res[res.Count - 1]) res.Add(g);
                }
                s += d.Length * scale;
            }
            return res;
        }

        internal override bool IsPiecewiseLinear => segs.All(s => s.IsPiecewiseLinear);

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline();
            foreach (var s in segs)
            {
                if (!s.TryGetPolyline(out var p)) { polyline = null; return false; }
                foreach (var q in p) if (polyline.Count == 0 || polyline[polyline.Count - 1].DistanceTo(q) > RhinoMath.ZeroTolerance) polyline.Add(q);
            }
            return polyline.Count >= 2;
        }

        public override Curve[] DuplicateSegments() => segs.SelectMany(s => s.DuplicateSegments()).ToArray();

        public override bool ChangeClosedCurveSeam(double t)
        {
            if (!IsClosed) return false;
            var dom = Domain;
            int i = Locate(t, out var local);
            var seg = segs[i];
            var pieces = new List<Curve>();
            if (local > seg.Domain.T0 && local < seg.Domain.T1)
            {
                pieces.Add(seg.ToNurbsCurve(new Interval(local, seg.Domain.T1)));
                pieces.AddRange(segs.Skip(i + 1));
                pieces.AddRange(segs.Take(i));
                pieces.Add(seg.ToNurbsCurve(new Interval(seg.Domain.T0, local)));
            }
            else
            {
                int first = local >= seg.Domain.T1 ? i + 1 : i;
                pieces.AddRange(segs.Skip(first));
                pieces.AddRange(segs.Take(first));
            }
            segs.Clear();
            segs.AddRange(pieces.Where(p => p != null));
            scale = 1.0;
            Domain = new Interval(t, t + dom.Length);
            return true;
        }

        public override bool Transform(Transform xform)
        {
            foreach (var s in segs) s.Transform(xform);
            return true;
        }

        public override GeometryBase Duplicate()
        {
            var p = new PolyCurve(segs.Select(s => s.DuplicateCurve())) { start = start, scale = scale };
            return p;
        }
    }
}
