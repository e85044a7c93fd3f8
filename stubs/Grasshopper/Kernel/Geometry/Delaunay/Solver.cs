// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: planar Delaunay triangulation (Bowyer-Watson) with faces and node connectivity, as Grasshopper.Kernel.Geometry.Delaunay offers. Not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel.Geometry.Delaunay
{
    /// <summary>A triangle of node indices, counter-clockwise.</summary>
    public class Face
    {
        public int A;
        public int B;
        public int C;

        public Face(int a, int b, int c) { A = a; B = b; C = c; }
        public override string ToString() => $"Face({A}, {B}, {C})";
    }

    /// <summary>For every node, the nodes it shares a Delaunay edge with.</summary>
    public class Connectivity
    {
        private readonly List<List<int>> m_map;

        public Connectivity(int nodeCount)
        {
            m_map = Enumerable.Range(0, nodeCount).Select(_ => new List<int>()).ToList();
        }

        public int Count => m_map.Count;

        /// <summary>The neighbours of a node, in ascending order.</summary>
        public List<int> GetConnections(int index) => new List<int>(m_map[index]);

        internal void Connect(int a, int b)
        {
            if (a == b) return;
            if (!m_map[a].Contains(b)) { m_map[a].Add(b); m_map[a].Sort(); }
            if (!m_map[b].Contains(a)) { m_map[b].Add(a); m_map[b].Sort(); }
        }
    }

    public static class Solver
    {
        /// <summary>
        /// The Delaunay triangles of the nodes. A positive jitter moves each node by a tiny,
        /// repeatable amount (jitter × 1e-9 of the extent) to break ties between co-circular nodes.
        /// Nodes that coincide with an earlier node are left out of the triangulation.
        /// </summary>
        public static List<Face> Solve_Faces(Node2List nodes, double jitter)
        {
            var faces = new List<Face>();
            if (nodes == null || nodes.Count < 3) return faces;
            int n = nodes.Count;
            var xs = new double[n];
            var ys = new double[n];
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                xs[i] = nodes[i].x; ys[i] = nodes[i].y;
                minX = Math.Min(minX, xs[i]); maxX = Math.Max(maxX, xs[i]);
                minY = Math.Min(minY, ys[i]); maxY = Math.Max(maxY, ys[i]);
            }
            double extent = Math.Max(Math.Max(maxX - minX, maxY - minY), 1e-12);
            if (jitter > 0)
            {
                var rnd = new Random(12345);
                double amp = jitter * 1e-9 * extent;
                for (int i = 0; i < n; i++)
                {
                    xs[i] += (rnd.NextDouble() - 0.5) * amp;
                    ys[i] += (rnd.NextDouble() - 0.5) * amp;
                }
            }

            // Coinciding nodes: only the first one is triangulated.
            double dupTol = extent * 1e-12;
            var used = new List<int>();
            for (int i = 0; i < n; i++)
            {
                bool dup = false;
                foreach (var j in used)
                    if (Math.Abs(xs[i] - xs[j]) <= dupTol && Math.Abs(ys[i] - ys[j]) <= dupTol) { dup = true; break; }
                if (!dup) used.Add(i);
            }
            if (used.Count < 3) return faces;

            // Super triangle far around all nodes, with vertex indices n, n+1, n+2.
            double cx = (minX + maxX) / 2, cy = (minY + maxY) / 2, big = extent * 100;
            var px = new double[n + 3];
            var py = new double[n + 3];
            Array.Copy(xs, px, n);
            Array.Copy(ys, py, n);
            px[n] = cx - 2 * big; py[n] = cy - big;
            px[n + 1] = cx + 2 * big; py[n + 1] = cy - big;
            px[n + 2] = cx; py[n + 2] = cy + 2 * big;

            var tris = new List<int[]> { new[] { n, n + 1, n + 2 } };
            foreach (var p in used)
            {
                var bad = new List<int[]>();
                foreach (var t in tris)
                    if (InCircumcircle(px, py, t, px[p], py[p])) bad.Add(t);

                // The cavity boundary: edges of bad triangles not shared by two of them.
                var edgeCount = new Dictionary<long, int>();
                var edges = new List<Tuple<int, int>>();
                foreach (var t in bad)
                    for (int k = 0; k < 3; k++)
                    {
                        int a = t[k], b = t[(k + 1) % 3];
                        long key = EdgeKey(a, b);
                        edgeCount[key] = edgeCount.TryGetValue(key, out var c) ? c + 1 : 1;
                        edges.Add(Tuple.Create(a, b));
                    }
                foreach (var t in bad) tris.Remove(t);
                foreach (var e in edges)
                {
                    if (edgeCount[EdgeKey(e.Item1, e.Item2)] != 1) continue;
                    var tri = new[] { e.Item1, e.Item2, p };
                    if (Orient(px, py, tri) < 0) tri = new[] { e.Item2, e.Item1, p };
                    if (Math.Abs(Orient(px, py, tri)) > 0) tris.Add(tri);
                }
            }

            foreach (var t in tris)
                if (t[0] < n && t[1] < n && t[2] < n)
                    faces.Add(new Face(t[0], t[1], t[2]));
            return faces;
        }

        /// <summary>
        /// The Delaunay neighbours of every node. Without includeConvexHullEdges, edges on the
        /// outline of the triangulation (edges of only one triangle) are left out.
        /// </summary>
        public static Connectivity Solve_Connectivity(Node2List nodes, double jitter, bool includeConvexHullEdges)
        {
            var con = new Connectivity(nodes?.Count ?? 0);
            if (nodes == null) return con;
            var faces = Solve_Faces(nodes, jitter);
            var count = new Dictionary<long, int>();
            foreach (var f in faces)
                foreach (var e in new[] { Tuple.Create(f.A, f.B), Tuple.Create(f.B, f.C), Tuple.Create(f.C, f.A) })
                {
                    long key = EdgeKey(e.Item1, e.Item2);
                    count[key] = count.TryGetValue(key, out var c) ? c + 1 : 1;
                }
            foreach (var kv in count)
            {
                if (!includeConvexHullEdges && kv.Value < 2) continue;
                int a = (int)(kv.Key >> 32), b = (int)(kv.Key & 0xffffffff);
                con.Connect(a, b);
            }
            return con;
        }

        private static long EdgeKey(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;

        private static double Orient(double[] x, double[] y, int[] t) =>
            (x[t[1]] - x[t[0]]) * (y[t[2]] - y[t[0]]) - (y[t[1]] - y[t[0]]) * (x[t[2]] - x[t[0]]);

        /// <summary>True when (qx, qy) lies strictly inside the circumcircle of the triangle.</summary>
        private static bool InCircumcircle(double[] x, double[] y, int[] t, double qx, double qy)
        {
            double ax = x[t[0]] - qx, ay = y[t[0]] - qy;
            double bx = x[t[1]] - qx, by = y[t[1]] - qy;
            double cx = x[t[2]] - qx, cy = y[t[2]] - qy;
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by)
                       - (bx * bx + by * by) * (ax * cy - cx * ay)
                       + (cx * cx + cy * cy) * (ax * by - bx * ay);
            double scale = (ax * ax + ay * ay + bx * bx + by * by + cx * cx + cy * cy);
            double eps = 1e-12 * scale * scale;
            return Orient(x, y, t) > 0 ? det > eps : det < -eps;
        }
    }
}
