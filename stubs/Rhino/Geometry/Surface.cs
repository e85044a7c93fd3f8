// Stand-in for RhinoCommon (Rhino's SDK), which no registry serves: surfaces and breps the plug-in
// builds. NurbsSurface evaluates its tensor-product B-spline exactly (ruled surfaces are built as
// one); what only a CAD kernel does is approximated plainly: a patch or edge surface over 3+
// curves is a fan from the joined boundary to the loop's centroid, an extrusion sweeps the
// profile along the direction. A Brep is a list of such faces. Not Rhino's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// Defines surfaces by a parameter domain and a point-evaluation method. Normals, iso-curves,
    /// planarity tests and sampling grids are all derived from those two, and a Brep is a plain
    /// list of faces with orientation flags that triangulation and unrolling read. RhinoCommon
    /// evaluates surfaces exactly and keeps full brep topology. Here, by contrast, normals come
    /// from finite differences, base-class iso-curves are 32-segment polylines, and planarity is
    /// checked only at grid points.
    /// </summary>
    public abstract class Surface : GeometryBase
    {
        public abstract Interval Domain(int direction);
        public abstract Point3d PointAt(double u, double v);

        /// <summary>Unit normal: cross product of the partial derivatives (estimated by differences).</summary>
        public Vector3d NormalAt(double u, double v)
        {
            var du = Domain(0); var dv = Domain(1);
            double hu = Math.Max(1e-9, du.Length * 1e-5), hv = Math.Max(1e-9, dv.Length * 1e-5);
            for (int attempt = 0; attempt < 4; attempt++)
            {
                double u0 = Math.Max(du.T0, u - hu), u1 = Math.Min(du.T1, u + hu);
                double v0 = Math.Max(dv.T0, v - hv), v1 = Math.Min(dv.T1, v + hv);
                var pu = PointAt(u1, v) - PointAt(u0, v);
                var pv = PointAt(u, v1) - PointAt(u, v0);
                var n = Vector3d.CrossProduct(pu, pv);
                if (n.Length > 1e-20) return Vector3d.Unit(n);
                // Degenerate point (a collapsed edge): step a little into the surface.
                v = dv.ParameterAt(Math.Min(1, dv.NormalizedParameterAt(v) + 0.01));
                u = du.ParameterAt(Math.Min(1, du.NormalizedParameterAt(u) + 0.01));
            }
            return Vector3d.ZAxis;
        }

        /// <summary>Direction 0: u varies at v = constantParameter; direction 1: v varies at u = constantParameter.</summary>
        public virtual Curve IsoCurve(int direction, double constantParameter)
        {
            var d = Domain(direction);
            const int n = 32;
            var pts = Enumerable.Range(0, n + 1).Select(i => d.ParameterAt((double)i / n))
                .Select(t => direction == 0 ? PointAt(t, constantParameter) : PointAt(constantParameter, t));
            var c = new PolylineCurve(pts) { Domain = d };
            return c;
        }

        /// <summary>
        /// With no tolerance given, this uses a tiny tolerance scaled by the bounding-box diagonal.
        /// RhinoCommon's parameterless IsPlanar uses RhinoMath.ZeroTolerance instead.
        /// </summary>
        public bool IsPlanar() => IsPlanar(1e-9 * Math.Max(1.0, GetBoundingBox(false).Diagonal.Length));
        public bool IsPlanar(double tolerance)
        {
            var pts = Grid(8, 8).Cast<Point3d>().ToList();
            if (Plane.FitPlaneToPoints(pts, out var plane) == PlaneFitResult.Failure) return false;
            return pts.All(p => Math.Abs(plane.DistanceTo(p)) <= tolerance);
        }

        public Brep ToBrep() => Brep.CreateFromSurface(this);

        /// <summary>Sweeps the profile along the direction vector.</summary>
        public static Surface CreateExtrusion(Curve profileCurve, Vector3d direction)
        {
            if (profileCurve == null || direction.Length <= 0) return null;
            return new ExtrusionSurface(profileCurve.DuplicateCurve(), direction);
        }

        /// <summary>Points on an (nu+1) x (nv+1) grid, evenly spaced over the domain.</summary>
        internal Point3d[,] Grid(int nu, int nv)
        {
            var du = Domain(0); var dv = Domain(1);
            return Grid(Enumerable.Range(0, nu + 1).Select(i => du.ParameterAt((double)i / nu)).ToList(),
                        Enumerable.Range(0, nv + 1).Select(j => dv.ParameterAt((double)j / nv)).ToList());
        }

        internal Point3d[,] Grid(List<double> us, List<double> vs)
        {
            var g = new Point3d[us.Count, vs.Count];
            for (int i = 0; i < us.Count; i++)
                for (int j = 0; j < vs.Count; j++)
                    g[i, j] = PointAt(us[i], vs[j]);
            return g;
        }

        /// <summary>Parameters (increasing, ends included) at which a grid follows the surface well enough for meshing, projection and unrolling.</summary>
        internal virtual List<double> SampleParameters(int direction)
        {
            var d = Domain(direction);
            return Enumerable.Range(0, 17).Select(i => d.ParameterAt(i / 16.0)).ToList();
        }

        internal Point3d[,] SampleGrid() => Grid(SampleParameters(0), SampleParameters(1));

        internal override IEnumerable<Point3d> BoxPoints() => SampleGrid().Cast<Point3d>();
    }

    /// <summary>A non-rational tensor-product B-spline surface; points[iu, iv], full knot vectors.</summary>
    public class NurbsSurface : Surface
    {
        int du, dv;
        Point3d[,] pts;
        double[] ku, kv;

        internal NurbsSurface(int degreeU, int degreeV, Point3d[,] points, double[] knotsU, double[] knotsV)
        {
            du = degreeU; dv = degreeV; pts = points; ku = knotsU; kv = knotsV;
            if (ku.Length != pts.GetLength(0) + du + 1 || kv.Length != pts.GetLength(1) + dv + 1)
                throw new ArgumentException("knot counts must be point counts + degree + 1");
        }

        int CountU => pts.GetLength(0);
        int CountV => pts.GetLength(1);

        public override Interval Domain(int direction) =>
            direction == 0 ? new Interval(ku[du], ku[CountU]) : new Interval(kv[dv], kv[CountV]);

        static int FindSpan(double[] k, int p, int n, double t)
        {
            if (t >= k[n]) return n - 1;
            for (int s = n - 1; s > p; s--) if (k[s] <= t) return s;
            return p;
        }

        // Non-zero B-spline basis values N[span-p .. span] at t (Cox-de Boor recurrence).
        static double[] Basis(double[] k, int p, int span, double t)
        {
            var n = new double[p + 1];
            var left = new double[p + 1];
            var right = new double[p + 1];
            n[0] = 1;
            for (int j = 1; j <= p; j++)
            {
                left[j] = t - k[span + 1 - j];
                right[j] = k[span + j] - t;
                double saved = 0;
                for (int r = 0; r < j; r++)
                {
                    double den = right[r + 1] + left[j - r];
                    double temp = den == 0 ? 0 : n[r] / den;
                    n[r] = saved + right[r + 1] * temp;
                    saved = left[j - r] * temp;
                }
                n[j] = saved;
            }
            return n;
        }

        public override Point3d PointAt(double u, double v)
        {
            var dU = Domain(0); var dV = Domain(1);
            u = Math.Max(dU.T0, Math.Min(dU.T1, u));
            v = Math.Max(dV.T0, Math.Min(dV.T1, v));
            int su = FindSpan(ku, du, CountU, u), sv = FindSpan(kv, dv, CountV, v);
            var nu = Basis(ku, du, su, u);
            var nv = Basis(kv, dv, sv, v);
            double x = 0, y = 0, z = 0;
            for (int i = 0; i <= du; i++)
                for (int j = 0; j <= dv; j++)
                {
                    double w = nu[i] * nv[j];
                    var p = pts[su - du + i, sv - dv + j];
                    x += w * p.X; y += w * p.Y; z += w * p.Z;
                }
            return new Point3d(x, y, z);
        }

        /// <summary>Exact iso-curve: the other direction's basis combines the rows into one NURBS curve.</summary>
        public override Curve IsoCurve(int direction, double constantParameter)
        {
            if (direction == 0)
            {
                var dV = Domain(1);
                double v = Math.Max(dV.T0, Math.Min(dV.T1, constantParameter));
                int sv = FindSpan(kv, dv, CountV, v);
                var nv = Basis(kv, dv, sv, v);
                var row = new Point3d[CountU];
                for (int i = 0; i < CountU; i++)
                {
                    var acc = new Point3d();
                    for (int j = 0; j <= dv; j++) acc = acc + pts[i, sv - dv + j] * nv[j];
                    row[i] = acc;
                }
                return new NurbsCurve(du, row, (double[])ku.Clone());
            }
            else
            {
                var dU = Domain(0);
                double u = Math.Max(dU.T0, Math.Min(dU.T1, constantParameter));
                int su = FindSpan(ku, du, CountU, u);
                var nu = Basis(ku, du, su, u);
                var col = new Point3d[CountV];
                for (int j = 0; j < CountV; j++)
                {
                    var acc = new Point3d();
                    for (int i = 0; i <= du; i++) acc = acc + pts[su - du + i, j] * nu[i];
                    col[j] = acc;
                }
                return new NurbsCurve(dv, col, (double[])kv.Clone());
            }
        }

        /// <summary>
        /// Ruled surface: u runs along the curves (domain [0,1]), v runs from curveA (0) to curveB (1).
        /// Both curves are brought to one degree and one knot vector, so the result is exact.
        /// </summary>
        public static NurbsSurface CreateRuledSurface(Curve curveA, Curve curveB)
        {
            var a = curveA?.ToNurbsCurve(); var b = curveB?.ToNurbsCurve();
            if (a == null || b == null) return null;
            a.Domain = new Interval(0, 1); b.Domain = new Interval(0, 1);
            var same = NurbsCurve.MakeSameDegree(new List<NurbsCurve> { a, b });
            a = same[0]; b = same[1];
            NurbsCurve.MergeKnots(a, b);
            // If the merged curves still differ in control-point count, both are resampled to 32
            // points, so the surface then only approximates them. RhinoCommon's ruled surface
            // follows both curves exactly.
            if (a.cps.Length != b.cps.Length)
            {
                a = a.Resampled(32); b = b.Resampled(32);
            }
            var grid = new Point3d[a.cps.Length, 2];
            for (int i = 0; i < a.cps.Length; i++) { grid[i, 0] = a.cps[i]; grid[i, 1] = b.cps[i]; }
            return new NurbsSurface(a.degree, 1, grid, (double[])a.knots.Clone(), new double[] { 0, 0, 1, 1 });
        }

        internal override List<double> SampleParameters(int direction)
        {
            var k = direction == 0 ? ku : kv;
            int p = direction == 0 ? du : dv;
            var d = Domain(direction);
            var distinct = k.Where(x => x >= d.T0 && x <= d.T1).Distinct().OrderBy(x => x).ToList();
            int per = p == 1 ? 1 : 8;
            var res = new List<double>();
            for (int i = 0; i + 1 < distinct.Count; i++)
                for (int s = 0; s < per; s++) res.Add(distinct[i] + (distinct[i + 1] - distinct[i]) * s / per);
            res.Add(d.T1);
            return res;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < CountU; i++) for (int j = 0; j < CountV; j++) pts[i, j] = xform * pts[i, j];
            return true;
        }

        public override GeometryBase Duplicate() =>
            new NurbsSurface(du, dv, (Point3d[,])pts.Clone(), (double[])ku.Clone(), (double[])kv.Clone());
    }

    /// <summary>Plain patch: a fan from a closed boundary ring (v = 0) to its centroid (v = 1); u runs around the ring (vertex i at i/(count-1)), so a counter-clockwise ring faces +Z.</summary>
    internal class PatchSurface : Surface
    {
        List<Point3d> ring;
        Point3d center;

        internal PatchSurface(IEnumerable<Curve> curves, double tolerance)
        {
            var joined = Curve.JoinCurves(curves, Math.Max(2.1 * tolerance, Curve.DefaultJoinTolerance));
            ring = new List<Point3d>();
            foreach (var c in joined)
                foreach (var p in c.SamplePoints())
                    if (ring.Count == 0 || ring[ring.Count - 1].DistanceTo(p) > RhinoMath.ZeroTolerance) ring.Add(p);
            if (ring.Count > 0 && ring[0].DistanceTo(ring[ring.Count - 1]) > RhinoMath.ZeroTolerance) ring.Add(ring[0]);
            // Length-weighted centroid of the boundary.
            double total = 0, x = 0, y = 0, z = 0;
            for (int i = 1; i < ring.Count; i++)
            {
                double l = ring[i - 1].DistanceTo(ring[i]);
                var m = Point3d.Lerp(ring[i - 1], ring[i], 0.5);
                x += m.X * l; y += m.Y * l; z += m.Z * l; total += l;
            }
            center = total > 0 ? new Point3d(x / total, y / total, z / total) : (ring.Count > 0 ? ring[0] : Point3d.Origin);
        }

        PatchSurface(List<Point3d> ring, Point3d center) { this.ring = ring; this.center = center; }

        internal bool IsUsable => ring.Count >= 4;

        public override Interval Domain(int direction) => new Interval(0, 1);

        // Ring vertex i sits at u = i / (count - 1); straight between.
        Point3d RingAt(double u)
        {
            double s = Math.Max(0, Math.Min(1, u)) * (ring.Count - 1);
            int i = Math.Min(ring.Count - 2, (int)Math.Floor(s));
            return Point3d.Lerp(ring[i], ring[i + 1], s - i);
        }

        public override Point3d PointAt(double u, double v) { var r = RingAt(u); return r + (center - r) * v; }

        internal override List<double> SampleParameters(int direction) =>
            direction == 0 ? Enumerable.Range(0, ring.Count).Select(i => (double)i / (ring.Count - 1)).ToList() : new List<double> { 0, 1 };

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < ring.Count; i++) ring[i] = xform * ring[i];
            center = xform * center;
            return true;
        }

        public override GeometryBase Duplicate() => new PatchSurface(ring.ToList(), center);
    }

    /// <summary>The profile swept along a vector: u follows the profile, v runs 0..|direction|.</summary>
    internal class ExtrusionSurface : Surface
    {
        internal Curve Profile;
        internal Vector3d Direction;

        internal ExtrusionSurface(Curve profile, Vector3d direction) { Profile = profile; Direction = direction; }

        public override Interval Domain(int direction) => direction == 0 ? Profile.Domain : new Interval(0, Direction.Length);
        public override Point3d PointAt(double u, double v) => Profile.PointAt(u) + Direction * (v / Direction.Length);

        public override Curve IsoCurve(int direction, double constantParameter)
        {
            if (direction == 1)
            {
                var p = Profile.PointAt(constantParameter);
                return new LineCurve(new Line(p, p + Direction), 0, Direction.Length);
            }
            var c = Profile.DuplicateCurve();
            c.Translate(Direction * (constantParameter / Direction.Length));
            return c;
        }

        internal override List<double> SampleParameters(int direction) =>
            direction == 0 ? Profile.SampleParameters() : new List<double> { 0, Direction.Length };

        public override bool Transform(Transform xform)
        {
            var o = Profile.PointAtStart;
            Profile.Transform(xform);
            Direction = (xform * (o + Direction)) - (xform * o);
            return true;
        }

        public override GeometryBase Duplicate() => new ExtrusionSurface(Profile.DuplicateCurve(), Direction);
    }

    /// <summary>A boundary representation reduced to a list of faces, each one surface.</summary>
    public class Brep : GeometryBase
    {
        internal readonly List<Surface> faces = new List<Surface>();
        internal readonly List<bool> flipped = new List<bool>();

        public BrepSurfaceList Surfaces => new BrepSurfaceList(this);

        /// <summary>
        /// Checks only that there is at least one face and that none is null. RhinoCommon's IsValid
        /// also checks the brep's topology and geometry.
        /// </summary>
        public override bool IsValid => faces.Count > 0 && faces.All(f => f != null);

        public static Brep CreateFromSurface(Surface surface)
        {
            if (surface == null) return null;
            var b = new Brep();
            b.faces.Add(surface);
            b.flipped.Add(false);
            return b;
        }

        /// <summary>Plain patch over the curves in geometry (joined into a boundary loop); spans and tolerance only steer the join.</summary>
        public static Brep CreatePatch(IEnumerable<GeometryBase> geometry, int uSpans, int vSpans, double tolerance)
        {
            // uSpans and vSpans are not used here, and the result is a fan to the centroid.
            // RhinoCommon fits a smooth patch and uses these as its span counts.
            var curves = (geometry ?? Enumerable.Empty<GeometryBase>()).OfType<Curve>().ToList();
            if (curves.Count == 0) return null;
            var s = new PatchSurface(curves, tolerance);
            return s.IsUsable ? CreateFromSurface(s) : null;
        }

        /// <summary>Two curves give a ruled surface; three or four give a plain patch over their loop.</summary>
        public static Brep CreateEdgeSurface(IEnumerable<Curve> curves)
        {
            var list = (curves ?? Enumerable.Empty<Curve>()).Where(c => c != null).ToList();
            if (list.Count == 2) return NurbsSurface.CreateRuledSurface(list[0], list[1])?.ToBrep();
            if (list.Count < 2 || list.Count > 4) return null;
            var s = new PatchSurface(list, 0);
            return s.IsUsable ? CreateFromSurface(s) : null;
        }

        /// <summary>Reverses the orientation of every face.</summary>
        public void Flip()
        {
            // Only toggles the flags that triangulation and unrolling read. Each face's NormalAt
            // keeps its old direction, whereas in RhinoCommon the face normals reverse.
            for (int i = 0; i < flipped.Count; i++) flipped[i] = !flipped[i];
        }

        public override bool Transform(Transform xform)
        {
            foreach (var f in faces) f.Transform(xform);
            return true;
        }

        public override GeometryBase Duplicate()
        {
            var b = new Brep();
            b.faces.AddRange(faces.Select(f => (Surface)f.Duplicate()));
            b.flipped.AddRange(flipped);
            return b;
        }

        public Brep DuplicateBrep() => (Brep)Duplicate();

        internal override IEnumerable<Point3d> BoxPoints() => faces.SelectMany(f => f.BoxPoints());

        /// <summary>Triangles of all faces on each face's suggested grid; winding follows face orientation.</summary>
        internal List<Point3d[]> Triangles()
        {
            var res = new List<Point3d[]>();
            for (int k = 0; k < faces.Count; k++)
            {
                var f = faces[k];
                var g = f.SampleGrid();
                int nu = g.GetLength(0) - 1, nv = g.GetLength(1) - 1;
                for (int i = 0; i < nu; i++)
                    for (int j = 0; j < nv; j++)
                    {
                        var a = g[i, j]; var b = g[i + 1, j]; var c = g[i + 1, j + 1]; var d = g[i, j + 1];
                        foreach (var t in new[] { new[] { a, b, d }, new[] { b, c, d } })
                        {
                            if (Vector3d.CrossProduct(t[1] - t[0], t[2] - t[0]).Length <= 1e-20) continue;
                            res.Add(flipped[k] ? new[] { t[0], t[2], t[1] } : t);
                        }
                    }
            }
            return res;
        }

        /// <summary>The boundary of each face: its four iso-curves at the domain ends (collapsed ones skipped).</summary>
        internal List<Curve> EdgeCurves()
        {
            var res = new List<Curve>();
            foreach (var f in faces)
            {
                var du = f.Domain(0); var dv = f.Domain(1);
                foreach (var c in new[] { f.IsoCurve(0, dv.T0), f.IsoCurve(0, dv.T1), f.IsoCurve(1, du.T0), f.IsoCurve(1, du.T1) })
                    if (c != null && c.GetLength() > RhinoMath.ZeroTolerance) res.Add(c);
            }
            return res;
        }
    }

    /// <summary>Settings for meshing; the stand-in meshes on each face's own grid.</summary>
    public class MeshingParameters
    {
        public MeshingParameters() { }
        public static MeshingParameters Default => new MeshingParameters();
    }
}

namespace Rhino.Geometry.Collections
{
    public class BrepSurfaceList : IEnumerable<Surface>
    {
        readonly Brep owner;
        internal BrepSurfaceList(Brep brep) { owner = brep; }
        public int Count => owner.faces.Count;
        public Surface this[int index] => owner.faces[index];
        public IEnumerator<Surface> GetEnumerator() => owner.faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

}
