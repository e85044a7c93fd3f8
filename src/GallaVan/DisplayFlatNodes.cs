/*
 * Grasshopper component that turns a muqarnas into flat nodes through MuQLite. It outputs them on
 * z = 0 with the level table and, for each real node, its flat-node tag and level. For preview, it
 * groups the 3D stack points by NodesByRefs and draws each group with its index next to the
 * matching flat node. StackPoints is cleared before each solve, filled in SolveInstance, and read
 * by DrawViewportMeshes and ClippingBox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Geometry;
using GallaVan.Properties;

namespace GallaVan
{
    public class DisplayFlatNodes : MuQ_Component
    {
        /// <summary>
        /// Keeps the last muqarnas that was read, because drawing reads its FlatNodes.
        /// </summary>
        MuQ muq = new MuQ();
        public List<List<Rhino.Geometry.Point3d>> StackPoints = new List<List<Rhino.Geometry.Point3d>>();

        public DisplayFlatNodes()
            : base("DisplayFlatNodes", "DisplayFlatNodes", "Display Flat Nodes", 3, Resources.MuQExNodes)
        {
        }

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
            // Clearing first means a solve that stops early draws nothing from an earlier run.
            StackPoints.Clear();

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!DA.GetData(0, ref muq)) { return; }
            var Nodes = muq.Nodes;
            // Group i holds the SPoint of every node it refers to, looked up by GlobalID.
            StackPoints = muq.NodesByRefs.Select(c =>
            c.Select(i => Nodes[i.GlobalID].SPoint).ToList()).ToList();

            var s = new MuQLite(muq);
            DA.SetDataList(0, s.Nodes.Select(i => new Rhino.Geometry.Point3d(i.x, i.y, 0)));
            DA.SetDataList(1, s.Levels);
            var rs = s.RealNodes;
            // Entry i of outputs 2 and 3 belongs to the same real node.
            DA.SetDataList(2, rs.Select(i => i.Node.tag));
            DA.SetDataList(3, rs.Select(i => i.Level));

        }
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Nothing is drawn before a solve has filled the groups.
            if (StackPoints.Count == 0) { return; }
            var fn = muq.FlatNodes;
            for (int i = 0; i < StackPoints.Count; i++)
            {
                var item = StackPoints[i];
                string tag = i.ToString();
                item.ForEach(p => { args.Display.DrawDot(p, tag, System.Drawing.Color.Azure, System.Drawing.Color.DarkOliveGreen); });
                // Group i is labelled beside flat node i, so FlatNodes needs at least as many
                // nodes as there are groups.
                Grasshopper.Kernel.Geometry.Node2 n = fn.get_Node(i);
                args.Display.DrawDot(new Rhino.Geometry.Point3d(n.x, n.y, 0), i.ToString(), System.Drawing.Color.IndianRed, System.Drawing.Color.Lavender);
            }

        }

        /// <summary>
        /// The box spans every stacked point from all the groups.
        /// </summary>
        public override Rhino.Geometry.BoundingBox ClippingBox => new Rhino.Geometry.BoundingBox(StackPoints.SelectMany(i => i));

        public override Guid ComponentGuid => new Guid("28c06d9a-4a33-4e45-9451-dae09634fe31");
    }
}
