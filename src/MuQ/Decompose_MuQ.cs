/*
 * Three Grasshopper components that unpack MuQ and patch data into plain outputs. Decompose_MuQ
 * outputs the nodes, the point-point and connection-point trees, connection modes, edges and edge
 * ids. Decompose_MuQ_Hyper outputs heights, points per level, and inter-topology and
 * inter-connection trees as HyperItemParam items. Decompose_Patch outputs a patch's face, plane,
 * type, index and its chain's values. Each SolveInstance returns without output when its input
 * can't be read. Outputs are filled by index, so each index must match the registration order in
 * RegisterOutputParams.
 */
using MelriTo;
using Heteroptera;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Linq;
using GallaVan.Properties;

namespace MuQ
{
    public class Decompose_MuQ : MuQ_Component
    {
        public Decompose_MuQ() : base("Muqarnas Decompose", "M.Decompose", "Decompose a muqrnas", 3, Resources.b_explode_Muq) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new P_MuQ());

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_PointParam("Points", "Points", "topology nodes", GH_ParamAccess.list);
            pManager.Register_IntegerParam("Point-Point Topology", "P-Topo", GraphNet.PtDef, GH_ParamAccess.tree);
            pManager.Register_IntegerParam("Edge-Point Connection", "C-Topo", GraphNet.CtDef, GH_ParamAccess.tree);
            // C-Mode has one entry per item of Net.Ct, in the same order as EdgesID below.
            pManager.Register_IntegerParam("Connection Mode", "C-Mode", "0:Bridge \n1:Vertical\n2:Tire\n3:Invalid",GH_ParamAccess.list);

            // SolveInstance fills outputs 4 and 5 by index, so inserting or reordering params here
            // shifts which data lands where.
            pManager.Register_CurveParam("Edges", "", "", GH_ParamAccess.list);
            pManager.Register_IntegerParam("EdgesID", "", "", GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MuQ muqarnas = null;
            // A missing or unconvertible input ends the solve, leaving every output empty.
            if (!DA.GetData(0, ref muqarnas)) return;

            DA.SetDataList(0, muqarnas.Points);
            DA.SetDataTree(1, muqarnas.Net.Tree_PP());
            DA.SetDataTree(2, muqarnas.Net.Tree_CP());
            // LevelMode and Id both come from Net.Ct in the same order, so item k of C-Mode and
            // item k of EdgesID describe the same connection.
            DA.SetDataList(3, muqarnas.Net.Ct.Select(i=>i.LevelMode));
            DA.SetDataList(4, muqarnas.GetEdges());
            DA.SetDataList(5, muqarnas.Net.Ct.Select(i=>i.Id));
        }

        public override Guid ComponentGuid => new Guid("{19AFE98A-8F80-438C-BB09-9B14DF6CE334}");

    }

    public class Decompose_MuQ_Hyper : MuQ_Component
    {
        const string pn_Pit = "Inter-Topology";
        const string pn_Cit = "Inter-Connection";
        const string pn_Levels = "Levels";
        const string pn_Points = "Points";
        const string pn_LevelTable = "Level-Table";

        const string pn_pt = "Point-Topology";

        public Decompose_MuQ_Hyper() : base("Level Decompose", "L.Dec", "Decompose a muqarnas by levels", 3, Resources.b_decoompose_Muq) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The single input is read as an item, so each solve handles one muqarnas.
            pManager.AddParameter(new P_MuQ(), "Muqarnas", "M", "Muqarnas", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // SolveInstance fills this output from muq.Heights.
            pManager.Register_IntegerParam(pn_LevelTable, "L-Table", "", GH_ParamAccess.list);
            pManager.Register_PointParam(pn_Points, pn_Points, "topology nodes", GH_ParamAccess.tree);
            pManager.RegisterParam(new HyperItemParam(), pn_Pit, "PIT", "", GH_ParamAccess.tree);
            pManager.RegisterParam(new HyperItemParam(), pn_Cit, "CIT", "", GH_ParamAccess.tree);
            pManager.Register_IntegerParam("Connection Mode", "C-Mode", "0:Bridge \n1:Vertical\n2:Tire\n3:Invalid", GH_ParamAccess.list);

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A fresh GH_MuQ is passed by ref so GetData can fill it. The MuQ itself is then taken
            // from Value.
            GH_MuQ goo = new GH_MuQ();
            if (!DA.GetData(0, ref goo)) return;
            MuQ muq = goo.Value;


            DA.SetDataList(0, muq.Heights);
            DA.SetDataTree(1, muq.GetPoints());
            // Indices, not call order, decide the target, so setting output 4 before 2 and 3 still
            // fills the C-Mode param registered fifth.
            DA.SetDataList(4, muq.Net.Ct.Select(i => i.LevelMode));
            DA.SetDataTree(2, muq.Net.GetPIT());
            DA.SetDataTree(3, muq.Net.GetCIT());
            
        }

        public override Guid ComponentGuid => new Guid("4002eec0-212e-426d-a465-ec3dd705ca07");
    }

    public class Decompose_Patch : MuQ_Component
    {
        const string rmod = "RegionMode";
        List<MuQ.MPatch> patches;
        MuQ muq = new MuQ();

        public Decompose_Patch() : base("Decompose Patch", "Patch-Decompose", "Decompose patch topology data from PATCH-BLUEPRINT", 2, Resources.b_PatchTopo_Muq) { }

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
            GH_Patch patch = null;
            if (!DA.GetData(0, ref patch)) return;

            // The patch's Value feeds the Face output, and PLANE, MODE and Index feed the next
            // three.
            DA.SetData(0, patch.Value);
            DA.SetData(1, patch.PLANE);
            DA.SetData(2, patch.MODE);
            DA.SetData(3, patch.Index);

            // PN takes each chain item's A and PE takes its Id, in chain order, so both lists have
            // one entry per chain item.
            DA.SetDataList(4, patch.Chain.Select(i=>i.A));
            DA.SetDataList(5, patch.Chain.Select(i => i.Id));

        }

        public override Guid ComponentGuid => new Guid("{735DC31E-E8CC-4A0A-8292-A12D5DB4C592}");
        static readonly DisplayMaterial[] mats = new DisplayMaterial[] {
            new DisplayMaterial(Color.DimGray,.3),
            new DisplayMaterial(Color.Chartreuse,.1),
            new DisplayMaterial(Color.BlueViolet,.3),
            new DisplayMaterial(Color.Brown,.2),
            new DisplayMaterial(Color.Cyan,.3),
            new DisplayMaterial(Color.Navy,.5)
        };
    }

}
