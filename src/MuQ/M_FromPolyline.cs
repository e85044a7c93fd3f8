/*
 * Builds a muqarnas from polylines taken as tiers, each lying at one height. The vertices of all
 * polylines are merged into one indexed point list, and consecutive vertices become tier links.
 * Delaunay connectivity on the plan positions adds bridge links, but only between nodes whose
 * heights are adjacent in the sorted height list. Bridges longer in plan than the maximum are
 * removed, and the tiers and bridges are combined into one graph that is split by level into the
 * MuQ. The flatpoints field must be filled before FlatLine is used, since FlatLine reads node
 * positions from it.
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
using Rhino.Geometry.Collections;

namespace MuQ
{
    /// <summary>
    /// Building Muqarnas From a list of polylines
    /// </summary>
    public class M_FromPolyline : MuQ_Layer_A
    {
        List<TCon> bridges;
        MuQ muq;
        MuQ TMuQ;
        Line[] L;

        readonly Relay<GH_MuQ> Re_Muq = new Relay<GH_MuQ>(0);
        readonly RelayNoPrevList<Line> Re_Tiers = new RelayNoPrevList<Line>(1);
        readonly RelayNoPrevList<Line> Re_Bridges = new RelayNoPrevList<Line>(2);
        Node2List flatpoints = new Node2List();

        public M_FromPolyline() : base("MuQ From Tiers", "M.Tier", "Create a muqarnas lattice from a list of polylines as the tiers", GallaVan.Properties.Resources.b_fromPoly_Muq)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Polylines", "L", "Levels as a list of polylines", GH_ParamAccess.list);
            pManager.AddNumberParameter("Maximum", "M", "Optional maximum planar length", GH_ParamAccess.item);
            pManager.AddParameter(new P_Qouse());
            pManager.AddBooleanParameter("Convex", "C", "Convex Edges", GH_ParamAccess.item, false);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new P_MuQ());
            pManager.AddLineParameter("Tiers", "T", "Tierlines", GH_ParamAccess.list);
            pManager.AddLineParameter("Bridges", "B", "Bridges", GH_ParamAccess.list);

            Relays = new MuQ_Registry_Component.RelaySet(Re_Muq, Re_Tiers, Re_Bridges);
        }

        protected override MuQ MuQSolveInstance(IGH_DataAccess DA)
        {
            var length = 100.0;
            var curves = new List<Curve>();

            var shape = new G_Qouse(0.2, 0.5);

            // Length starts at 100, so without a Maximum input a bridge is dropped only if it is
            // longer than 100 in plan.
            DA.GetData(1, ref length);
            DA.GetData(2, ref shape);
            DA.GetDataList(0, curves);

            var convex = false;
            DA.GetData(3, ref convex);



            var polylines = new List<Polyline>();
            // Curves that are not polylines are skipped without a warning.
            foreach (var item in curves)
                if (item.TryGetPolyline(out Polyline pl))
                    polylines.Add(pl);

            // Tiers are ordered only by the Z of their first vertex, so each polyline is taken to
            // lie at a single height.
            polylines.Sort((a, b) => a.First.Z.CompareTo(b.First.Z));

            // Distinct uses exact Point3d equality, so vertices shared by two polylines merge into
            // one node only when their coordinates match exactly. pts keeps first-seen order,
            // which fixes the node indices.
            var pts = polylines.SelectMany(i => i).Distinct().ToList();

            // Sorted distinct Z values of the nodes; a node's level is its position in this list.
            var href = pts.Select(i => i.Z).Distinct().OrderBy(i => i).ToList();


            //Cunturing
            var cc = 0;
            // Each polyline becomes a list of node indices, where IndexOf finds the single merged
            // entry for each vertex. Every pair of consecutive indices is a tier link numbered by
            // the running counter cc, so a polyline with n vertices gives n − 1 links. A closed
            // polyline repeats its start vertex, which closes the loop.
            var lines = polylines.Select(x => x.Select(i => pts.IndexOf(i)).ToList());
            var tiers = new List<TCon>();
            foreach (var item in lines)
                for (int i = 0; i < item.Count - 1; i++)
                    tiers.Add(new TCon(cc++, item[i], item[i + 1]));

            // P2P solving
            flatpoints = new Node2List(pts.Select(i => new Node2(i.X, i.Y)).ToList());
            Re_Tiers.Update(tiers.Select(FlatLine));

            var nodes_flat = new Node2List(pts.Select(i => new Node2(i.X, i.Y)));
            var height_index = pts.Select(i => href.IndexOf(i.Z)).ToList();
            Solver.Solve_Faces(nodes_flat, 1);
            // Delaunay connectivity on the plan positions, with the Convex input passed as the
            // solver's third argument.
            var connectivity = Solver.Solve_Connectivity(nodes_flat, 1, convex);

            cc = 0;
            bridges = new List<TCon>();
            for (int i = 0; i < connectivity.Count; i++)
            {
                var connections = connectivity.GetConnections(i);
                int level = height_index[i];

                // Each undirected connection is seen from both ends, so only the end with the
                // lower index adds it. A bridge needs the other node to be exactly one level above
                // or below. Links within a level come from the polylines instead, and links that
                // skip a level are ignored. For example, nodes 0, 1, 2 at levels 0, 1, 2 with node
                // 0 joined to node 2 give no bridge for that pair.
                var ls = connections.Where(item =>
                    (item) > i && //the item is higher than the current node index
                    (height_index[item] == level + 1 || height_index[item] == level - 1)
                    ).ToList();

                bridges.AddRange(ls.Select(w => new TCon(cc++, i, w)));
            }

            // Bridges longer in plan than the maximum are left out of the net and of the Bridges
            // output.
            bridges.RemoveAll(i => flatpoints.get_Node(i.A).Distance(flatpoints.get_Node(i.B)) > length);

            var net = new GraphNet(tiers.Concat(bridges));
            // height_index gives the level of each node in the same order as pts, which is the
            // order the split needs.
            var cons = net.ToInterNet(height_index);


            muq=new MuQ (flatpoints.ToList(), net.InterNodes, href, cons, shape);

            TMuQ = muq; 

            Re_Bridges.Update(bridges.Select(FlatLine));
            Re_Muq.Update(new GH_MuQ(muq));


            return muq;
        }

        /// <summary>
        /// Projects a link to the XY plane using flatpoints, so it needs the field set during the
        /// current solve. Both the Tiers and Bridges outputs are therefore drawn flat at Z = 0.
        /// </summary>
        Func<TCon, Line> FlatLine => (t) =>
        {
            var a = flatpoints.get_Node(t.A);
            var b = flatpoints.get_Node(t.B);
            return new Line(a.x, a.y, 0, b.x, b.y, 0);
        };

        public override Guid ComponentGuid => new Guid("{138E436E-5B00-4F70-9A37-C113A1553F18}");
    }
}
