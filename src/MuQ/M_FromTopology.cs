/*
 * Builds a muqarnas from a given node list and an integer tree describing its topology. A toggle
 * in the component's context menu, stored under the key CP, selects whether the tree is read as
 * point-to-point or connection-to-point data. The choice is shown in the component message, and
 * the matching GraphNet converter turns the tree into connections for MuQ.FromTopology.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using MelriTo;
using static MelriTo.GraphNet;
using Rhino.Geometry;

namespace MuQ
{
    public class M_FromTopology : MuQ_Layer_A
    {
        readonly Relay<GH_MuQ> Re_Muq = new Relay<GH_MuQ>(0);
        public M_FromTopology() : base("MuQ From Topology", "M.Topo", "Create  a Muqarnas from Topology", GallaVan.Properties.Resources.b_fromTopo_Muq)
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Nodes", "Nodes", "Node set of Muqarnas", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Topology", "Topology", "aA tree of integers, representing CT or PT ", GH_ParamAccess.tree);
            pManager.AddParameter(new P_Qouse());
            pManager[2].Optional = true;
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendSeparator(menu);
            // Both entries share one handler, and the check mark reflects the stored flag, which
            // defaults to point-to-point.
            var fromCP = GetValue("CP", false);
            var item1 = Menu_AppendItem(menu, "From PP", OnModeClick, true, !fromCP);
            item1.ToolTipText = "From Point-Point Topology";
            var item2 = Menu_AppendItem(menu, "From CP", OnModeClick, true, fromCP);
            item2.ToolTipText = "From Connection-Point Topology";
        }

        void OnModeClick(object sender, EventArgs e)
        {
            // The undo record is made before the flag changes, so undo restores the previous mode.
            // The handler tells the two entries apart by their text, since a menu item's ToString
            // returns its Text; renaming an entry changes which mode it selects.
            // ExpireSolution(true) then recomputes with the new mode.
            RecordUndoEvent("Mode Change");
            var mode = sender.ToString() == "From CP";
            SetValue("CP", mode);
            ExpireSolution(true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new P_MuQ());
            Relays = new MuQ_Registry_Component.RelaySet(Re_Muq);
        }

        protected override MuQ MuQSolveInstance(IGH_DataAccess da)
        {
            var tree = new GH_Structure<GH_Integer>();
            var pts = new List<Point3d>();
            // Unlike the other builders, the shape here starts from the parameterless G_Qouse when
            // no input is given.
            var qouse = new G_Qouse();

            da.GetDataList(0, pts);
            da.GetDataTree(1, out tree);
            da.GetData(2, ref qouse);
            var mode = GetValue("CP", false);
            Message = "From " + (mode ? "CP" : "PP");
            var cons = mode ? GraphNet.C2P(tree) :  GraphNet.P2P(tree);

            var muq = MuQ.FromTopology(pts, cons, qouse.Value, 0.1);

            Re_Muq.Update(new GH_MuQ(muq ));
            return muq;
        }

        public override Guid ComponentGuid => new Guid("{C36AD977-1153-470E-BE7E-2D1A6E81D383}");
    }
}
