/*
 * Grasshopper component that reads a MuQ, outputs its flat node layout through MuQLite, and draws
 * real and flat nodes in the viewport. SolveInstance keeps the last MuQ in m and fills StackPoints
 * with one list of real node points per group of NodesByRefs. DrawViewportMeshes and ClippingBox
 * pair list u with flat node u. BeforeSolveInstance clears StackPoints, so a failed solve draws
 * nothing from the previous one.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using static MuQ.MuQ;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MuQ
{
    public class DisplayFlatNodes : MuQ_Component
    {
        private MuQ m = new MuQ();
        public List<List<Point3d>> StackPoints = new List<List<Point3d>>();
        public DisplayFlatNodes() : base("DisplayFlatNodes", "DisplayFlatNodes", "Display Flat Nodes", 3, GallaVan.Properties.Resources.bonymuq) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new P_MuQ());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_PointParam("Flat-Nodes", "F", "", GH_ParamAccess.list);
            pManager.Register_DoubleParam("Levels", "L", "Levels Table", GH_ParamAccess.list);
            pManager.Register_IntegerParam("F-Ref", "FR", "corresponding FlatPoint index for every real-node", GH_ParamAccess.list);
            pManager.Register_IntegerParam("L-Ref", "LR", "Corespondent Level index for every real-node", GH_ParamAccess.list);
        }
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            StackPoints.Clear();
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // On failure m keeps its previous value, but StackPoints is already cleared, so
            // nothing is drawn.
            if (!DA.GetData(0, ref m)) return;

            NodeSet ns = m.Nodes;
            // Each group of references becomes the SPoint of each referenced node, looked up in
            // the node set by GlobalID.
            StackPoints = m.NodesByRefs.Select(c=>c.Select(i=>ns[i.GlobalID].SPoint).ToList()).ToList();    
            MuQLite lite = new MuQLite(m);
            // Flat nodes keep their x and y and are placed on Z = 0.
            DA.SetDataList(0, lite.Nodes.Select(i=>new Point3d(i.x,i.y,0)));
            DA.SetDataList(1, lite.Levels);
            var r = lite.RealNodes;
            // F-Ref takes each real node's tag and L-Ref its level, in the same order, so the two
            // lists line up item by item.
            DA.SetDataList(2, r.Select(i => i.Node.tag));
            DA.SetDataList(3, r.Select(i => i.Level));
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Nothing is drawn before the first successful solve.
            if (StackPoints.Count == 0) return;
            var flat = m.FlatNodes;
            for (int u =0; u<StackPoints.Count;u++)
            {
                var n = StackPoints[u];
                // Example: if group 2 holds three real nodes, three dots labelled "2" are drawn at
                // their points, plus one differently coloured "2" dot at flat node 2, so stacked
                // points can be matched to their flat position.
                var tag = u.ToString();
                n.ForEach(p => args.Display.DrawDot(p, tag, Color.Azure, Color.DarkOliveGreen));
                var flatNode = flat.get_Node(u);
                args.Display.DrawDot(new Point3d(flatNode.x, flatNode.y, 0), u.ToString(), Color.IndianRed, Color.Lavender);
            }
        }

        /// <summary>
        /// Built from the real node positions and the flat dots at Z = 0.
        /// </summary>
        public override BoundingBox ClippingBox => new BoundingBox(StackPoints.SelectMany(i => i).Concat(StackPoints.Select((_, u) => new Point3d(m.FlatNodes.get_Node(u).x, m.FlatNodes.get_Node(u).y, 0))));

        public override Guid ComponentGuid =>new Guid("28c06d9a-4a33-4e45-9451-dae09634fe31");
    }
}
