/*
 * Builds a MuQ object from a list of connection lines. The lines, a tolerance and an optional
 * P_Qouse value are read first. GraphNet.FromLattice then turns the lines into a graph with shared
 * points, and MuQ.FromTopology builds the result from those points, the graph's topology and the
 * Qouse value. The result is pushed into the Re_Muq relay and also returned.
 */
using MelriTo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Collections;
using Rhino.Geometry;
using MuQ;

namespace GallaVan
{
    public class M_FromEdges: MuQ_Layer_A
    {
        private MuQ.MuQ muq;


        public M_FromEdges( ) : base("MuQ From Edges", "MuQFromEdges",
            "Create MuQ from connection Edges", GallaVan.Properties.Resources.b_fromSketch_Muq)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddLineParameter("Connections", "C", "Connectivity Lines", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", "Connectivity tolerance", GH_ParamAccess.item, .1);
            pManager.AddParameter(new P_Qouse());
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new P_MuQ());
            // Field initializers run before any constructor body, so Re_Muq already exists here
            // even though it is declared further down.
            this.Relays = new MuQ_Registry_Component.RelaySet(new IRelay[] { Re_Muq });
           
        }

        public override Guid ComponentGuid => new Guid("EF177863-DD92-41E2-8C43-1B16F6D939F0");

        private readonly Relay<GH_MuQ> Re_Muq = new Relay<GH_MuQ>(0);

        protected override MuQ.MuQ MuQSolveInstance(IGH_DataAccess DA)
        {
             
            var lines = new List<Line>();
            // This 0.01 only stands if no value arrives; the parameter itself defaults to .1.
            double tolerance = 0.01;
            DA.GetDataList(0, lines);
            DA.GetData(1, ref tolerance);

            // If input 2 is empty, GetData leaves this fresh G_Qouse in place, and its Value is
            // what FromTopology receives.
            var q = new G_Qouse();
            DA.GetData(2, ref q);
            GraphNet net = GraphNet.FromLattice(lines, tolerance, out var edges, out var points);
            var result = MuQ.MuQ.FromTopology(points.ToList(), net.Topology, q.Value, tolerance);
            Re_Muq.Update(new GH_MuQ(result));
            return result;
        }
    }
}
