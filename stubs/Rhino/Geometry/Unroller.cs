// Stand-in for RhinoCommon (Rhino's SDK), which no registry serves: a plain unroller. A planar
// face is turned into XY at its true shape; any other face is cut into one strip of triangles
// along its u direction (a ruled face between its two edges, an extrusion along its profile, a
// patch around its centre) and the strip is laid flat triangle by triangle, keeping every edge
// length. Following curves, points and dots are carried by the triangle they lie on. Not Rhino's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// Flattens each face of a brep or surface into XY. A planar face is projected onto its fitted
    /// plane, and any other face is unfolded as a strip of triangles between its two v-edges. The
    /// flat faces are then laid side by side along +X and returned as one brep. Following curves,
    /// points and dots are mapped through the face whose triangles lie nearest them. RhinoCommon
    /// unrolls a developable face exactly, while here a curved face is only as true as its sampled
    /// triangles.
    /// </summary>
    public class Unroller
    {
        readonly List<Surface> faces = new List<Surface>();
        readonly List<bool> flips = new List<bool>();
        readonly List<Curve> followCurves = new List<Curve>();
        readonly List<Point3d> followPoints = new List<Point3d>();
        readonly List<TextDot> followDots = new List<TextDot>();

        public Unroller(Brep brep)
        {
            if (brep == null) return;
            faces.AddRange(brep.faces);
            flips.AddRange(brep.flipped);
        }

        public Unroller(Surface surface)
        {
            if (surface == null) return;
            faces.Add(surface);
            flips.Add(false);
        }

        public void AddFollowingGeometry(IEnumerable<Curve> curves) { if (curves != null) followCurves.AddRange(curves.Where(c => c != null)); }
        public void AddFollowingGeometry(IEnumerable<Point3d> points) { if (points != null) followPoints.AddRange(points); }
        public void AddFollowingGeometry(IEnumerable<TextDot> dots) { if (dots != null) followDots.AddRange(dots.Where(d => d != null)); }
        public void AddFollowingGeometry(Curve curve) { if (curve != null) followCurves.Add(curve); }
        public void AddFollowingGeometry(Point3d point) => followPoints.Add(point);
        public void AddFollowingGeometry(TextDot dot) { if (dot != null) followDots.Add(dot); }

        public Brep[] PerformUnroll(out Curve[] unrolledCurves, out Point3d[] unrolledPoints, out TextDot[] unrolledDots)
        {
            var maps = new List<FaceMap>();
            double shift = 0;
            for (int k = 0; k < faces.Count; k++)
            {
                var m = faces[k].IsPlanar(1e-6 * Math.Max(1, faces[k].GetBoundingBox(false).Diagonal.Length))
                    ? FaceMap.Planar(faces[k]) : FaceMap.Strip(faces[k]);
                if (m == null) continue;
                if (flips[k]) m.Post = Transform.Scale(Plane.WorldXY, 1, -1, 1);
                var box = m.Flat.GetBoundingBox(false);
                if (maps.Count > 0) m.Post = Transform.Translation(shift - box.Min.X, 0, 0) * m.Post;
                shift = (m.Post * box.Max).X + 0.1 * box.Diagonal.Length;
                maps.Add(m);
            }

            FaceMap Nearest(Point3d p) => maps.OrderBy(m => m.Distance(p)).FirstOrDefault();

            var curves = new List<Curve>();
            foreach (var c in followCurves)
            {
                var m = Nearest(c.PointAt(c.Domain.Mid));
                if (m != null) curves.Add(m.MapCurve(c));
            }
            var points = new List<Point3d>();
            foreach (var p in followPoints)
            {
                var m = Nearest(p);
                if (m != null) points.Add(m.MapPoint(p));
            }
            var dots = new List<TextDot>();
            foreach (var d in followDots)
            {
                var m = Nearest(d.Point);
                if (m != null) dots.Add(new TextDot(d.Text, m.MapPoint(d.Point)) { FontHeight = d.FontHeight });
            }
            unrolledCurves = curves.ToArray();
            unrolledPoints = points.ToArray();
            unrolledDots = dots.ToArray();
            if (maps.Count == 0) return new Brep[0];
            var brep = new Brep();
            foreach (var m in maps)
            {
                var f = (Surface)m.Flat.Duplicate();
                f.Transform(m.Post);
                brep.faces.Add(f);
                brep.flipped.Add(false);
            }
            return new[] { brep };
        }

        /// <summary>How one face maps onto XY.</summary>
        class FaceMap
        {
            internal Surface Flat;
            internal Transform Post = Transform.Identity;
            Transform planar;            // set for planar faces
            bool isPlanar;
            List<Point3d[]> tri3 = new List<Point3d[]>();
            List<Point3d[]> tri2 = new List<Point3d[]>();

            internal static FaceMap Planar(Surface face)
            {
                var pts = face.Grid(8, 8).Cast<Point3d>().ToList();
                Plane.FitPlaneToPoints(pts, out var plane);
                var du = face.Domain(0); var dv = face.Domain(1);
                if (plane.ZAxis * face.NormalAt(du.Mid, dv.Mid) < 0) plane.Flip();
                var m = new FaceMap { isPlanar = true };
                m.planar = Transform.Scale(Plane.WorldXY, 1, 1, 0) * Transform.PlaneToPlane(plane, Plane.WorldXY);
                m.Flat = (Surface)face.Duplicate();
                m.Flat.Transform(m.planar);
                m.tri3 = Brep.CreateFromSurface(face).Triangles();
                return m;
            }

            internal static FaceMap Strip(Surface face)
            {
                var dv = face.Domain(1);
                var g = face.Grid(face.SampleParameters(0), new List<double> { dv.T0, dv.T1 });
                int nu = g.GetLength(0) - 1;
                if (nu < 1) return null;
                // Coincident grid points share one vertex, except across the seam (first and last
                // column), so a closed strip opens there instead of being forced shut.
                var verts = new List<Point3d>();
                var column = new List<int>();
                int Index(Point3d p, int col)
                {
                    for (int i = 0; i < verts.Count; i++)
                        if (verts[i].DistanceTo(p) <= 1e-9 && Math.Abs(column[i] - col) != nu) return i;
                    verts.Add(p); column.Add(col);
                    return verts.Count - 1;
                }
                var A = new int[nu + 1]; var B = new int[nu + 1];
                for (int i = 0; i <= nu; i++) { A[i] = Index(g[i, 0], i); B[i] = Index(g[i, 1], i); }
                var tris = new List<int[]>();
                for (int i = 0; i < nu; i++)
                {
                    tris.Add(new[] { A[i], A[i + 1], B[i] });
                    tris.Add(new[] { A[i + 1], B[i + 1], B[i] });
                }
                tris.RemoveAll(t => t[0] == t[1] || t[1] == t[2] || t[0] == t[2]
                    || Vector3d.CrossProduct(verts[t[1]] - verts[t[0]], verts[t[2]] - verts[t[0]]).Length <= 1e-20);
                if (tris.Count == 0) return null;

                var flat = new Point3d?[verts.Count];
                double pieceShift = 0;
                foreach (var t in tris)
                {
                    int placed = t.Count(v => flat[v].HasValue);
                    if (placed == 3) continue;
                    if (placed < 2)
                    {
                        // Start (or restart) the strip: one edge along +X.
                        int k0 = placed == 1 ? Array.FindIndex(t, v => flat[v].HasValue) : 0;
                        int a = t[k0], b = t[(k0 + 1) % 3];
                        var pa = flat[a] ?? new Point3d(pieceShift, 0, 0);
                        flat[a] = pa;
                        flat[b] = pa + new Vector3d(verts[a].DistanceTo(verts[b]), 0, 0);
                    }
                    int k = Array.FindIndex(t, v => !flat[v].HasValue);
                    if (k < 0) continue;
                    int x = t[k], p = t[(k + 1) % 3], q = t[(k + 2) % 3];
                    flat[x] = Apex(flat[p].Value, flat[q].Value, verts[x].DistanceTo(verts[p]), verts[x].DistanceTo(verts[q]));
                    pieceShift = Math.Max(pieceShift, flat.Where(f => f.HasValue).Max(f => f.Value.X) + 1);
                }
                // A vertex only on dropped (zero-area) triangles takes the place of a coincident one.
                for (int i = 0; i < verts.Count; i++)
                {
                    if (flat[i].HasValue) continue;
                    int twin = Enumerable.Range(0, verts.Count).FirstOrDefault(j => flat[j].HasValue && verts[j].DistanceTo(verts[i]) <= 1e-9);
                    if (flat[twin].HasValue && verts[twin].DistanceTo(verts[i]) <= 1e-9) flat[i] = flat[twin];
                }
                if (flat.Any(f => !f.HasValue)) return null;

                var m = new FaceMap();
                foreach (var t in tris)
                {
                    m.tri3.Add(new[] { verts[t[0]], verts[t[1]], verts[t[2]] });
                    m.tri2.Add(new[] { flat[t[0]].Value, flat[t[1]].Value, flat[t[2]].Value });
                }
                var grid = new Point3d[nu + 1, 2];
                for (int i = 0; i <= nu; i++) { grid[i, 0] = flat[A[i]].Value; grid[i, 1] = flat[B[i]].Value; }
                // The flat face is a bilinear strip through the unfolded edge points, so its edges
                // are polylines through the samples. RhinoCommon's unrolled faces keep curved
                // edges exact.
                m.Flat = new NurbsSurface(1, 1, grid, NurbsCurve.ClampedUniformKnots(nu + 1, 1, 0, 1), new double[] { 0, 0, 1, 1 });
                return m;
            }

            // The point at distance dp from p and dq from q, on the left of p→q.
            static Point3d Apex(Point3d p, Point3d q, double dp, double dq)
            {
                var e = q - p;
                double l = e.Length;
                if (l <= 0) return p;
                double a = (dp * dp - dq * dq + l * l) / (2 * l);
                double h = Math.Sqrt(Math.Max(0, dp * dp - a * a));
                var ex = e / l;
                var left = new Vector3d(-ex.Y, ex.X, 0);
                return p + ex * a + left * h;
            }

            internal double Distance(Point3d p) =>
                tri3.Count == 0 ? double.MaxValue : tri3.Min(t => ClosestOnTriangle(p, t[0], t[1], t[2], out _, out _, out _).DistanceTo(p));

            internal Point3d MapPoint(Point3d p)
            {
                int hint = -1;
                return MapPoint(p, ref hint);
            }

            // Maps through the nearest triangle; among equally near ones (a seam) the one closest
            // in order to hint wins, and hint becomes the triangle used.
            Point3d MapPoint(Point3d p, ref int hint)
            {
                if (isPlanar) return Post * (planar * p);
                double best = double.MaxValue; int bi = -1; double bu = 0, bv = 0, bw = 0;
                for (int i = 0; i < tri3.Count; i++)
                {
                    var t = tri3[i];
                    var c = ClosestOnTriangle(p, t[0], t[1], t[2], out var u, out var v, out var w);
                    double d = c.DistanceTo(p);
                    bool tie = Math.Abs(d - best) <= 1e-9;
                    if (d < best - 1e-9 || (tie && hint >= 0 && Math.Abs(i - hint) < Math.Abs(bi - hint)))
                    {
                        best = Math.Min(best, d); bi = i; bu = u; bv = v; bw = w;
                    }
                }
                hint = bi;
                var f = tri2[bi];
                return Post * new Point3d(bu * f[0].X + bv * f[1].X + bw * f[2].X, bu * f[0].Y + bv * f[1].Y + bw * f[2].Y, 0);
            }

            internal Curve MapCurve(Curve c)
            {
                if (isPlanar)
                {
                    var d = c.DuplicateCurve();
                    d.Transform(Post * planar);
                    return d;
                }
                var dom = c.Domain;
                var prm = c.SampleParameters().Concat(Enumerable.Range(0, 33).Select(i => dom.ParameterAt(i / 32.0)))
                    .Distinct().OrderBy(t => t).ToList();
                // Walk out from the middle so each sample stays on the side of the seam its neighbour took.
                var mapped = new Point3d[prm.Count];
                int mid = prm.Count / 2, hint = -1;
                mapped[mid] = MapPoint(c.PointAt(prm[mid]), ref hint);
                int h = hint;
                for (int i = mid + 1; i < prm.Count; i++) mapped[i] = MapPoint(c.PointAt(prm[i]), ref h);
                h = hint;
                for (int i = mid - 1; i >= 0; i--) mapped[i] = MapPoint(c.PointAt(prm[i]), ref h);
                var pts = new List<Point3d>();
                foreach (var q in mapped)
                    if (pts.Count == 0 || pts[pts.Count - 1].DistanceTo(q) > RhinoMath.ZeroTolerance) pts.Add(q);
                if (pts.Count == 1) pts.Add(pts[0]);
                // A following curve on a non-planar face comes back as a polyline through its
                // mapped samples, whereas RhinoCommon returns a smooth curve.
                return new PolylineCurve(pts);
            }

            // Closest point on triangle abc to p, with barycentric weights (u for a, v for b, w for c).
            static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c, out double u, out double v, out double w)
            {
                var ab = b - a; var ac = c - a; var ap = p - a;
                double d1 = ab * ap, d2 = ac * ap;
                if (d1 <= 0 && d2 <= 0) { u = 1; v = 0; w = 0; return a; }
                var bp = p - b;
                double d3 = ab * bp, d4 = ac * bp;
                if (d3 >= 0 && d4 <= d3) { u = 0; v = 1; w = 0; return b; }
                double vc = d1 * d4 - d3 * d2;
                if (vc <= 0 && d1 >= 0 && d3 <= 0)
                {
                    double s = d1 / (d1 - d3); u = 1 - s; v = s; w = 0; return a + ab * s;
                }
                var cp = p - c;
                double d5 = ab * cp, d6 = ac * cp;
                if (d6 >= 0 && d5 <= d6) { u = 0; v = 0; w = 1; return c; }
                double vb = d5 * d2 - d1 * d6;
                if (vb <= 0 && d2 >= 0 && d6 <= 0)
                {
                    double s = d2 / (d2 - d6); u = 1 - s; v = 0; w = s; return a + ac * s;
                }
                double va = d3 * d6 - d5 * d4;
                if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0)
                {
                    double s = (d4 - d3) / ((d4 - d3) + (d5 - d6)); u = 0; v = 1 - s; w = s; return b + (c - b) * s;
                }
                double den = 1 / (va + vb + vc);
                v = vb * den; w = vc * den; u = 1 - v - w;
                return a + ab * v + ac * w;
            }
        }
    }
}
