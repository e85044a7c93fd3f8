/*
 * Builds a muqarnas from loose 3D points. Heights are snapped to a grid with the Tolerance step,
 * and each distinct snapped height becomes a level. The points' plan positions are then joined by
 * Delaunay connectivity. If MaxLength is given, connections longer than it are dropped before the
 * graph is split into flat links and links between levels. The resulting MuQ is pushed to three
 * relays, matched to the three outputs by index, and also returned to the base layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Geometry.Delaunay;
using MelriTo;
using static MelriTo.GraphNet;
using Rhino.Geometry;

namespace MuQ
{

    public class M_FromNodes : MuQ_Layer_A
    {
        /// <summary>
        /// Pairs an input point with its snapped height, its level index and the 2D node used for
        /// triangulation. The node takes only X and Y, so height plays no part in connectivity.
        /// </summary>
        class AdPoint
        {
            public Point3d Point;
            public Node2 Node;
            public double Height;
            public int Level;
            public AdPoint(Point3d point, double height)
            {
                Point = point;
                Height = height;
                Node = new Node2(point.X, point.Y);
            }
        }

        MuQ muq;
        Line[] L;

        readonly Relay<GH_MuQ> Re_Muq = new Relay<GH_MuQ>(0);
        readonly RelayNoPrevList<Line> Re_Tiers = new RelayNoPrevList<Line>(1);
        readonly RelayNoPrevList<Line> Re_Bridges = new RelayNoPrevList<Line>(2);


        public M_FromNodes() : base("MuQ From Nodes", "M.Nodes", "Create a muqarnas  from a list 3d points", GallaVan.Properties.Resources.b_fromPoly_Muq)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "List of leveled nodes", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", "Height tolerance", GH_ParamAccess.item, 0.05);
            pManager[pManager.AddNumberParameter("MaxLength", "L", "The maximum allowed edge length.", GH_ParamAccess.item)].Optional = true;
            pManager[pManager.AddParameter(new P_Qouse())].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new P_MuQ());
            pManager.AddLineParameter("Tiers", "T", "Tierlines", GH_ParamAccess.list);
            pManager.AddLineParameter("Bridges", "B", "Bridges", GH_ParamAccess.list);

            Relays = new MuQ_Registry_Component.RelaySet (Re_Muq, Re_Tiers, Re_Bridges);
        }

        /// <summary>
        /// Returns a function that rounds a value to the nearest multiple of t. For example, with t
        /// = 0.05 a Z of 1.02 gives 1.02 / 0.05 = 20.4, which rounds to 20, so 1.0. Math.Round
        /// sends midpoints to even by default, so an exact half step such as 20.5 also gives 20.
        /// </summary>
        Func<double, double> AlignerMaker(double t)=> (i) => Math.Round(i / t) * t;


        protected override MuQ MuQSolveInstance(IGH_DataAccess DA)
        {
            var qouse = new G_Qouse(0.2, 0.5);
            DA.GetData("Qouse", ref qouse);
            double tol = 0;
            DA.GetData("Tolerance", ref tol);
            var align = AlignerMaker(tol);
            var length = 0.0;
            DA.GetData("MaxLength", ref length);
            var points = new List<Point3d>();
            DA.GetDataList("Points", points);

            //Align The Heights
            var pts = points.OrderBy(i => i.Z).Select(i => new AdPoint( i, align(i.Z)))
                .ToList();

            // The distinct snapped heights, sorted ascending, form the level table, and a level is
            // an index into it. For example, snapped heights 0, 1, 1, 2 give hrefs [0, 1, 2] and
            // levels 0, 1, 1, 2. Because pts was ordered by Z, node indices follow height order,
            // not input order.
            var hrefs = pts.Select(i => i.Height).Distinct().ToList();
            hrefs.Sort();

            foreach (var item in pts) item.Level = hrefs.IndexOf(item.Height);


            var nodes = new Node2List(pts.Select(i=>i.Node));
            // Delaunay connectivity on the plan nodes. Each node's neighbour list becomes one row
            // of the adjacency handed to GraphNet, so row i belongs to pts[i].
            var connectivity = Solver.Solve_Connectivity(nodes, 0, false);
            var cons = new List<List<int>>();
            for (int i = 0; i < connectivity.Count; i++) cons.Add(connectivity.GetConnections(i));
            var net = new GraphNet(cons);

            // MaxLength has no default, so length stays 0 when it is not given and every
            // connection is kept. Otherwise only connections whose edge, built from the 2D nodes,
            // is no longer than length survive. The net is rebuilt over all pts.Count nodes so
            // that indices still line up.
            if (length > 0)
            {
                var shortEdges = net.GetLine2(pts.Select(i => i.Node).ToList()).Where(i => i.Edge.Length() <= length).Cast<TCon>().ToList();
                net = new GraphNet(shortEdges, pts.Count);
            }


            // Splits the net by the level of each node. The result, the net's InterNodes and the
            // level heights together feed the MuQ constructor.
            var bridges = net.ToInterNet(pts.Select(i => i.Level).ToList());
            muq = new MuQ(nodes, net.InterNodes, hrefs, bridges, qouse);
            // As From Tiers does: the flat links are the tier lines, the links between levels the bridges.
            Re_Tiers.Update(muq.Net.Ct.Where(i => i.LevelMode == LevelModes.Flat).Select(i => i.ToLine(muq.Points)));
            Re_Bridges.Update(muq.Net.Ct.Where(i => i.LevelMode == LevelModes.Bridge).Select(i => i.ToLine(muq.Points)));


            Re_Muq.Update(new GH_MuQ(muq));

            return muq;
        }

        public override Guid ComponentGuid => new Guid("{05A1A138-1906-457A-8EE1-B31C6866401A}");

      
    }
}
