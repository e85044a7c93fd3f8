/*
 * Defines three Grasshopper components that unpack stored data onto their outputs. Decompose_MuQ
 * gives a muqarnas's points, point–point and connection–point trees, connection modes and edges.
 * Decompose_MuQ_Hyper gives heights, points grouped by level, inter-level trees and connection
 * modes. Decompose_Patch gives a patch's face, plane, type, index and the node and edge ids of its
 * chain. Each solve stops with no output when input 0 is missing.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using GraphNet = MuQ.GraphNet;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using GallaVan.Properties;

namespace GallaVan
{
    public class Decompose_MuQ : MuQ_Component
    {
        public Decompose_MuQ()
             : base("Muqarnas Decompose", "M.Decompose", "Decompose a muqrnas", 3, Resources.MuQEx)
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new P_MuQ());
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_PointParam("Points", "Points", "topology nodes", GH_ParamAccess.list);
            pManager.Register_IntegerParam("Point-Point Topology", "P-Topo", GraphNet.PtDef, GH_ParamAccess.tree);
            pManager.Register_IntegerParam("Edge-Point Connection", "C-Topo", GraphNet.CtDef, GH_ParamAccess.tree);
            // One mode per entry of Net.Ct, in the same order as Ct; the codes are listed in the
            // description.
            pManager.Register_IntegerParam("Connection Mode", "C-Mode", "0:Bridge \n1:Vertical\n2:Tire\n3:Invalid", GH_ParamAccess.list);
            pManager.Register_CurveParam("Edges", "", "", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MuQ muq = null;
            // GetData is false when the input is empty, so the outputs stay unset.
            if (!DA.GetData(0, ref muq)) { return; }

            // Output indices follow the order in which the outputs were registered.
            DA.SetDataList(0, muq.Points);
            DA.SetDataTree(1, muq.Net.Tree_PP());
            DA.SetDataTree(2, muq.Net.Tree_CP());
            DA.SetDataList(3, muq.Net.Ct.Select(i => i.LevelMode));
            DA.SetDataList(4, muq.GetEdges());
        }
        public override Guid ComponentGuid => new Guid("{19AFE98A-8F80-438C-BB09-9B14DF6CE334}");
    }
    public class Decompose_MuQ_Hyper : MuQ_Component
    {
        /// <summary>
        /// Names used for the outputs.
        /// </summary>
        private const string pn_Pit = "Inter-Topology";
        private const string pn_Cit = "Inter-Connection";
        private const string pn_Levels = "Levels";
        private const string pn_Points = "Points";
        private const string pn_LevelTable = "Level-Table";
        private const string pn_pt = "Point-Topology";
        public Decompose_MuQ_Hyper()
      : base("Level Decompose", "L.Dec", "Decompose a muqarnas by levels", 3, Resources.MuQExLev)
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new P_MuQ(), "Muqarnas", "M", "Muqarnas", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output order: 0 is the level table, 1 the points tree, 2 PIT, 3 CIT and 4 the
            // connection modes. SolveInstance writes by index, so the order of its calls does not
            // matter.
            pManager.Register_IntegerParam(pn_LevelTable, "L-Table", "", GH_ParamAccess.list);
            pManager.Register_PointParam(pn_Points, pn_Points, "topology nodes", GH_ParamAccess.tree);
            pManager.RegisterParam(new HyperItemParam(), pn_Pit, "PIT", "", GH_ParamAccess.tree);
            pManager.RegisterParam(new HyperItemParam(), pn_Cit, "CIT", "", GH_ParamAccess.tree);

            pManager.Register_IntegerParam("Connection Mode", "C-Mode", "0:Bridge \n1:Vertical\n2:Tire\n3:Invalid", GH_ParamAccess.list);

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The starting wrapper is replaced by the value that GetData reads.
            GH_MuQ gmuq = new GH_MuQ();
            if (!DA.GetData(0, ref gmuq))
            { return; }
            var muq = gmuq.Value;
            // Sends muq.Heights to the level-table output.
            DA.SetDataList(0, muq.Heights);
            DA.SetDataTree(1, muq.GetPoints());
            // Fills output 4 before 2 and 3; each call writes to its own index.
            DA.SetDataList(4, muq.Net.Ct.Select(i => i.LevelMode));
            DA.SetDataTree(2, muq.Net.GetPIT());
            DA.SetDataTree(3, muq.Net.GetCIT());



        }
        public override Guid ComponentGuid => new Guid("4002eec0-212e-426d-a465-ec3dd705ca07");
    }
    public class Decompose_Patch : MuQ_Component
    {
        private const string rmod = "RegionMode";

        List<MuQ.MPatch> patches;
        MuQ muq = new MuQ();

        public Decompose_Patch()
             : base("Decompose Patch", "Patch-Decompose", "Decompose patch topology data from PATCH-BLUEPRINT", 2, Resources.PatchEx)
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new P_Patch());
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_SurfaceParam("Face", "F", "Patch Face", GH_ParamAccess.item);
            pManager.Register_PlaneParam("Plane", "P", "Patch Plane", GH_ParamAccess.item);
            pManager.Register_StringParam("Type", "T", "Patch type", GH_ParamAccess.item);
            pManager.Register_IntegerParam("Index", "I", "Patch Index", GH_ParamAccess.item);
            pManager.Register_IntegerParam("Patch-Node", "PN", "Patch-Node topology", GH_ParamAccess.list);
            pManager.Register_IntegerParam("Patch-Edge", "PE", "Patch-Edge topology", GH_ParamAccess.list);
        }



        protected override void SolveInstance(IGH_DataAccess DA)
        {

            GH_Patch Gp = null;
            if (!DA.GetData(0, ref Gp))
            { return; }
            // The face, plane, type and index come straight from the GH_Patch wrapper.
            DA.SetData(0, Gp.Value);
            DA.SetData(1, Gp.PLANE);
            DA.SetData(2, Gp.MODE);
            DA.SetData(3, Gp.Index);
            // Node ids come from each chain link's A, in chain order.
            DA.SetDataList(4, Gp.Chain.Select(i => i.A));
            // Edge ids come from each link's Id, in the same order as the node list, so entry i of
            // each belongs to the same link.
            DA.SetDataList(5, Gp.Chain.Select(i => i.Id));

        }
        /// <summary>
        /// Six display materials, each a colour with a transparency between 0.1 and 0.5.
        /// </summary>
        private static readonly Rhino.Display.DisplayMaterial[] mats =
        {
            new Rhino.Display.DisplayMaterial(System.Drawing.Color.DimGray, 0.3),
            new Rhino.Display.DisplayMaterial(System.Drawing.Color.Chartreuse, 0.1),
            new Rhino.Display.DisplayMaterial(System.Drawing.Color.BlueViolet, 0.3),
            new Rhino.Display.DisplayMaterial(System.Drawing.Color.Brown, 0.2),
            new Rhino.Display.DisplayMaterial(System.Drawing.Color.Cyan, 0.3),
            new Rhino.Display.DisplayMaterial(System.Drawing.Color.Navy, 0.5)
        };
        /// <summary>
        /// Grasshopper identifies the component by this Guid in saved definitions, so it must not
        /// change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{735DC31E-E8CC-4A0A-8292-A12D5DB4C592}");
    }
}
