/*
 * Builds a muqarnas from a list of points, an integer tree describing its topology and an optional
 * profile. GraphNet.Tree2Pack turns the tree into a list of integer lists. That list, the points
 * and the profile value go to MuQ.FromTopology, and the result goes to the relay and is returned.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using MuQ;
using GallaVan.Properties;
using System;
using System.Collections.Generic;

namespace GallaVan
{
    public class M_FromTopology : MuQ_Layer_A
    {
        /// <summary>
        /// Relay with index 0 for the wrapped muqarnas output.
        /// </summary>
        private readonly Relay<GH_MuQ> Re_Muq = new Relay<GH_MuQ>(0);

        public M_FromTopology()
          : base("MuQ From Topology", "M.Topo", "Create  a Muqarnas from Topology", Resources.MuQ_Topology)
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Nodes", "Nodes", "Node set of Muqarnas", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Topology", "Topology", "aA tree of integers, representing CT or PT ", GH_ParamAccess.tree);
            pManager.AddParameter (new P_Qouse ());
            pManager [2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new P_MuQ());

            Relays = new MuQ_Registry_Component.RelaySet(Re_Muq);
        }
        protected override MuQ MuQSolveInstance(IGH_DataAccess da)
        {
            GH_Structure<GH_Integer> topology = new GH_Structure<GH_Integer>();
            List<Rhino.Geometry.Point3d> nodes = new List<Rhino.Geometry.Point3d> ();
            G_Qouse qouse = new G_Qouse ();
            // An absent node list stays empty, and an absent profile keeps the default G_Qouse.
            da.GetDataList(0, nodes);
            da.GetDataTree(1, out topology);
            da.GetData(2, ref qouse);
            var profile = qouse.Value;
            // Tree2Pack gives FromTopology the topology as nested integer lists.
            List<List<int>> TPack = GraphNet.Tree2Pack(topology);

            
            var muq = MuQ.FromTopology(nodes, TPack, profile, 0.1);

            Re_Muq.Update(new GH_MuQ(muq));

            return muq;
        }

        public override Guid ComponentGuid => new Guid("{C36AD977-1153-470E-BE7E-2D1A6E81D383}");
    }
}
