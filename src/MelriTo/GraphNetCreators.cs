/*
 * Builds graphs from points, by proximity or by Delaunay connectivity on a fitted plane, and
 * derives minimum spanning trees by Kruskal or Prim over each connection's Len, which SetLengths
 * fills from points or weights first. Both tree builders return a new graph with the same node
 * count, so isolated nodes keep their index. Kruskal tracks components with Dish and Bullet, while
 * Prim grows from node 0 over the shuffled half lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Geometry.Delaunay;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace MelriTo
{
    public partial class GraphNet
    {
        public static GraphNet FromBrep(Brep b, out Point3dList P)
        {
            P = new Point3dList();
            return new GraphNet();
        }

        public void SetLengths(List<Point3d> point3ds) // Better each time it is needed rather keep it in TCon
        {
            // Len is the endpoint distance; the point list must cover every connection end.
            _ct.ForEach(i => i.SetLength(point3ds));
        }

        public void SetLengths(List<double> weights)
        {
            // Weights pair with connections in _ct order; Zip ignores any surplus on either side.
            _ct.Zip(weights, (a, b) => new {a, b}).ToList().ForEach(i => i.a.Len = i.b);
        }

        public static GraphNet FromProximity(IEnumerable<Point3d> point3ds, double distance)
        {
            // Each point's hits include itself, which the Topology setter drops; connections come
            // from P2C, so a pair is kept only when the smaller index lists it.
            return new GraphNet(RTree.Point3dClosestPoints(point3ds, point3ds, distance));
        }
        public static GraphNet FromProximity(IEnumerable<Point3d> point3ds, int maxNumber)
        {
            // The k neighbours include the point itself, so each node has at most k-1 others; a
            // neighbour listed only by the larger index is dropped by P2C.
            return new GraphNet(RTree.Point3dKNeighbors(point3ds, point3ds, maxNumber));
        }
        public GraphNet CreateMST_Kruskal(List<Point3d> pp)
        {
            SetLengths(pp);
            return CreateMST_Kruskal();
        }
        // https://iq.opengenus.org/kruskal-algorithm/
        public GraphNet CreateMST_Kruskal()
        {
            // Connections are taken by increasing length; each one joins two fresh vertices into a
            // new territory, pulls a fresh vertex into an existing territory, merges two
            // territories, or is skipped when both ends already share one.
            var byLength = _ct.OrderBy(i => i.Len);
            var tree = new List<TCon>();
            var virgins = new Dish();

            var vertices = _topo.Select((i, n) => new Bullet(n, virgins)).ToList();
            virgins.AddRange(vertices);
            var territories = new List<Dish>();

            foreach (var con in byLength)
            {
                // Stops once no vertex remains in the starting pool and a single territory is
                // left.
                if (virgins.Count == 0 && territories.Count == 1) break;
                var V_tail = vertices[con.A];
                var V_head = vertices[con.B];

                // there is no conflict
                if (!V_tail.Used && !V_head.Used)
                {
                    // The initializer calls Dish.Add, which moves both vertices out of the
                    // starting pool and marks them Used.
                    var territory = new Dish {vertices[con.A], vertices[con.B]};
                    territories.Add(territory);
                }
                else if (!V_tail.Used)
                    V_head.Dish.Add(vertices[con.A]);
                else if (!V_head.Used)
                    V_tail.Dish.Add(vertices[con.B]);
                else
                {
                    // looped
                    if (V_tail.Dish == V_head.Dish) continue;
                    // Merges the head's territory into the tail's.
                    V_tail.Dish.Occupy(V_head.Dish);
                    territories.Remove(V_head.Dish);
                }

                tree.Add(con);
            }

            return new GraphNet(tree, Count);
        }

        private T MinBy<T>(List<T> a, Func<T, double> f)
        {
            var d = a.Select(f).ToList();
            return a[d.IndexOf(d.Min())];
        }

        private HalfCon Cheapest(List<HalfCon> a)
        {
            var nh = a.Select(i => i.Tc.Len).ToList();
            // The first half with the least length.
            return a.Where((_, i) => nh.IndexOf(nh.Min()) == i).First();
        }

        private List<List<HalfCon>> Get_NextDic() => Get_Shuffle_HalfSet().PC;

        public GraphNet CreateMST_Prim(List<Point3d> pp)
        {
            SetLengths(pp);
            return CreateMST_Prim();
        }//https://iq.opengenus.org/prims-algorithm/
        public GraphNet CreateMST_Prim()
        {
            // initial
            var nexts = Get_NextDic();

            // Grows from node 0. opens is node 0's own half list and is consumed in place. The
            // cheapest open half is taken: one leading into a visited node is discarded, otherwise
            // its connection joins the tree and the head's continuations are added. The graph must
            // be connected, or opens empties before every node is visited and Min throws.
            var unvisited = Enumerable.Range(1, Count - 1).ToList();
            var mst = new List<TCon>();
            var visited = new HashSet<int> {0};
            var opens = nexts[0];
            while (unvisited.Any())
            {
                var cheapest = Cheapest(opens);
                opens.Remove(cheapest);
                if (visited.Contains(cheapest.Head)) continue;
                mst.Add(cheapest.Tc);
                visited.Add(cheapest.Head);
                unvisited.Remove(cheapest.Head);
                opens.AddRange(cheapest.Nexts);
            }

            return new GraphNet(mst, Count);
        }

        /// <summary>
        /// Looks connections up by Id in _ct, so Ids must equal positions.
        /// </summary>
        public List<List<TCon>> GetPCon() =>
            Topology_PC().Select(i => i.Select(t => _ct[t.Id]).ToList()).ToList();

        //https://iq.opengenus.org/boruvkas-algorithm/

        private void Remove(TCon con)
        {
            // Keeps adjacency and the connection list in step.
            _topo[con.A].Remove(con.B);
            _topo[con.B].Remove(con.A);
            _ct.Remove(con);
        }

        private void Add(TCon con)
        {
            _topo[con.A].Add(con.B);
            _topo[con.B].Add(con.A);
            _ct.Add(con);
        }


        public void Sort()
        {
            // Sorts by (A, B) and renumbers Ids to positions.
            _ct.Sort();
            var y = 0;
            _ct.ForEach(i => i.Id = y++);
        }
        public static GraphNet FromDelaunay(List<Point3d> pp)
        {
            // The fitted plane, with its origin at the first point, maps the points into world XY
            // so that the 2D solver works in plan; pp must not be empty.
            Plane.FitPlaneToPoints(pp, out var pl);
            pl.Origin = pp[0];
            var xf = Transform.PlaneToPlane(pl, Plane.WorldXY);


            var rp = new Grasshopper.Kernel.Geometry.Node2List(pp.Select(p => xf * p));
            var mesh = Solver.Solve_Connectivity(rp, 0, true);
            // The neighbour indices of each point become its adjacency list.
            var rpt = Enumerable.Range(0, pp.Count).Select(it => mesh.GetConnections(it)).ToList();
            return new GraphNet(rpt);
        }
    }
}
