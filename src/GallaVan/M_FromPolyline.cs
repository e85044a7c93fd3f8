/*
 * Builds a muqarnas lattice from polylines placed at different heights. The polylines are sorted
 * by the Z of their first vertex and their vertices are merged into one point list. Each
 * consecutive vertex pair becomes a tier connection. Bridges come from Delaunay connectivity of
 * the points projected to XY: a neighbour pair whose height levels differ by exactly one becomes a
 * bridge. Tiers and bridges form a GraphNet, whose internal net, together with the flat points and
 * the distinct heights, builds the MuQ. FlatLine reads the flatpoints field, which is set during
 * the solve.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Geometry.Delaunay;
using MuQ;
using static MuQ.GraphNet;
using GallaVan.Properties;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GallaVan
{
    public class M_FromPolyline : MuQ_Layer_A
    {
        /// <summary>
        /// Relays 0, 1 and 2 carry the muqarnas, the flattened tier lines and the flattened bridge
        /// lines.
        /// </summary>
        private readonly Relay<GH_MuQ> Re_Muq = new Relay<GH_MuQ> (0);
        private readonly RelayNoPrevList<Line> Re_Tiers = new RelayNoPrevList<Line> (1);
        private readonly RelayNoPrevList<Line> Re_Bridges = new RelayNoPrevList<Line> (2);

        private List<TCon> bridges;
        private MuQ muq;
        private MuQ TMuQ;
        private Line[] L;
        /// <summary>
        /// The XY projection of the merged points, indexed like pts, which FlatLine and the MuQ
        /// use.
        /// </summary>
        Node2List flatpoints = new Node2List ();

        public M_FromPolyline()
          : base ("MuQ From Tiers", "M.Tier", "Create a muqarnas lattice from a list of polylines as the tiers", Resources.MuQ_Tiers)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter ("Polylines", "L", "Levels as a list of polylines", GH_ParamAccess.list);
            pManager.AddNumberParameter ("Maximum", "M", "Optional maximum planar length", GH_ParamAccess.item);
            pManager.AddParameter (new P_Qouse ());

            pManager [1].Optional = true;
            pManager [2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam (new P_MuQ ());
            pManager.AddLineParameter ("Tiers", "T", "Tierlines", GH_ParamAccess.list);
            pManager.AddLineParameter ("Bridges", "B", "Bridges", GH_ParamAccess.list);


            Relays = new MuQ_Registry_Component.RelaySet (Re_Muq, Re_Tiers, Re_Bridges);
        }
        protected override MuQ MuQSolveInstance(IGH_DataAccess DA)
        {
            // The plan-length limit for bridges when input M is empty.
            double d = 100;
            G_Qouse qouse = new G_Qouse (0.2, 0.5);

            List<Curve> curves = new List<Curve> ();
            DA.GetData (1, ref d);
            DA.GetData (2, ref qouse);
            DA.GetDataList (0, curves);

            List<Polyline> polylines = new List<Polyline> ();

            // Curves that are not polylines are skipped without a message.
            foreach (var crv in curves)
                if (crv.TryGetPolyline (out Polyline p))
                    polylines.Add (p);

            // Sorting by first-vertex Z orders the tiers from bottom to top, and tier ids follow
            // that order.
            polylines.Sort ((a, b) => { return a.First.Z.CompareTo (b.First.Z); });
            // Distinct merges only points that are exactly equal, so shared or repeated vertices
            // become a single index.
            var pts = polylines.SelectMany (i => i).Distinct ().ToList ();
            // A point's level is the position of its Z in this sorted list: heights 0, 3, 3 and 6
            // give [0, 3, 6] and levels 0, 1, 1, 2.
            var href = pts.Select (i => i.Z).Distinct ().OrderBy (i => i).ToList ();
            int cc = 0;


            // Each polyline becomes a list of indices into pts; IndexOf returns the single index
            // that Distinct kept.
            var polypoints = polylines
              .Select
              (
                 x => x
                .Select ( i => pts.IndexOf ( i ) )
                .ToList ()
              );


            // A polyline with n vertices adds n-1 connections, numbered by cc across all
            // polylines.
            List<TCon> tiers = new List<TCon> ();
            foreach ( var poly in polypoints )
              for (int i = 0; i < poly.Count - 1; i++)
                 tiers.Add ( new TCon ( cc++, poly [i], poly [i + 1] ) );

            flatpoints = new Node2List (pts.Select (i => new Node2 (i.X, i.Y)).ToList ());
            Re_Tiers.Update (tiers.Select (FlatLine));
            // A separate Node2List is used for the solver calls.
            Node2List nodes = new Node2List (pts.Select (i => new Node2 (i.X, i.Y)));
            var height_index = pts.Select (i => href.IndexOf (i.Z)).ToList ();

            Solver.Solve_Faces (nodes, 1);
            var connections = Solver.Solve_Connectivity (nodes, 1.0, false);
            
            cc = 0;
            bridges = new List<TCon> ();
            for (int i = 0; i < connections.Count; i++)
            {
                List<int> v = connections.GetConnections (i);
                var level = height_index [i];
                // Taking only neighbours with a larger index adds each pair once. For example,
                // point 2 at level 1 with neighbours 0 (level 0), 5 (level 2) and 7 (level 1)
                // yields only the bridge 2–5.
                var near = v
                    .Where (item => item > i && (height_index [item] == level + 1 || height_index [item] == level - 1))
                    .ToList ();

                    // Bridge ids restart at 0, separately from tier ids.
                    bridges.AddRange (near.Select (w => new TCon(cc++, i, w)));
            }
            GraphNet graphNet = new GraphNet (tiers.Concat (bridges));
             // height_index gives the net the level of each node.
             var inter = graphNet.ToInterNet (height_index);


             // Bridges longer in plan than d are removed here, after graphNet and inter have been
             // built; the bridges output shows the filtered list.
             bridges.RemoveAll (i => flatpoints.get_Node (i.A).Distance (flatpoints.get_Node (i.B)) > d);

            muq = new MuQ
              (
                 flatpoints.ToList (),
                 graphNet.InterNodes,
                 href,
                 inter,
                 qouse,
                 null
              );
            TMuQ = muq;
            Re_Bridges.Update (bridges.Select (FlatLine));
            Re_Muq.Update (new GH_MuQ (muq));

            return muq;
        }
        /// <summary>
        /// Flattens a connection to Z=0 using flatpoints, so it depends on the current solve having
        /// set that field.
        /// </summary>
        Line FlatLine(TCon t)
        {
            var a = flatpoints.get_Node ( t.A );
            var b = flatpoints.get_Node ( t.B );
            return new Line ( a.x, a.y, 0, b.x, b.y, 0 );

        }
        public override Guid ComponentGuid => new Guid ("{138E436E-5B00-4F70-9A37-C113A1553F18}");
    }
}
