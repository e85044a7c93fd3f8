/*
 * Builds a muqarnas from tier curves, per-tier heights, bridge lines and an optional P_Qouse
 * input. The sealed SolveInstance in MuQ_Registry_Component calls MuQSolveInstance through Pass.
 * MuQSolveInstance reads the inputs, fills in heights when they are missing or given as one value,
 * and turns each curve into a polyline. It then calls MuQ.FromScratch, pushes the result and its
 * lattice into the two relays that Pass later matches and exports, and writes the point tree
 * straight to output 2. The error points that FromScratch returns are reset before each solution
 * and drawn as dots in DrawViewportWires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace MuQ
{
    public class M_From2DMap : MuQ_Layer_A
    {
        private MuQ muq;
        private List<Point3d> errors;
        private MuQ TmuQ;
        public override Guid ComponentGuid => new Guid("{A18B4477-420D-4E9D-91E1-623964197639}");
        /// <summary>
        /// The muqarnas relay and the lattice relay are grouped into Relays in
        /// RegisterOutputParams, so the base class can match, export and preview both of them
        /// together.
        /// </summary>
        private readonly Relay<GH_MuQ> Re_Muq = new Relay<GH_MuQ>(0);
        private readonly RelayNoPrevList<Curve> Re_Edges = new RelayNoPrevList<Curve>(1);
        private Curve[] Edges = new Curve[] { };
        private static readonly Guid Graparam = new Guid("{203a91c3-287a-43b6-a9c5-ebb96240a650}");

        // This is the constructor of the class where we initialize our component
        public M_From2DMap() : base(
            "MuQ From Scratch", // Name of the component
            "M.2d", // Nickname of the component
            "Create  a muqarnas from 2d map", // Description of the component 
            GallaVan.Properties.Resources.b_fromMesh_Muq) // Icon of the component
        {
        }


        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Tiers", "T", "Tiers as a list of polylines", GH_ParamAccess.list);
            pManager.AddNumberParameter("Level Heights", "L", "A list of heights corresponding to the tiers (polylines).\nAlso it supports single height as the maximum level to auto-generate the heights", GH_ParamAccess.list);
            pManager.AddLineParameter("Bridges", "B", "Bridge lines connecting tiers of different levels together", GH_ParamAccess.list);

            pManager.AddParameter(new P_Qouse());
            // Heights (index 1) and the P_Qouse input (index 3) are optional, but the bridges
            // (index 2) are not: when no bridge data arrives, the solve returns null before
            // building anything.
            pManager[1].Optional = true;
            pManager[3].Optional = true;
            pManager.HideParameter(0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new P_MuQ());
            pManager.Register_CurveParam("GetLatticeDic", "L", "GetLatticeDic", GH_ParamAccess.list);
            pManager.AddPointParameter("P", "P", "P", GH_ParamAccess.tree);
            pManager.HideParameter(0);
            // Relays is assigned here, when the outputs are registered, because Pass and both
            // preview overrides use it and would fail on a null set.
            Relays = new RelaySet(Re_Muq, Re_Edges);
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // The list is reset on every solution, so a solve that returns early before
            // FromScratch leaves no error dots from the previous run.
            errors = new List<Point3d>();
        }


        protected override MuQ MuQSolveInstance(IGH_DataAccess DA)
        {
            var bridges = new List<Line>();
            var tierCurves = new List<Curve>();
            List<double> initialHeights = new List<double>();
            var qs = new G_Qouse();
            if (!DA.GetDataList(2, bridges)) return null;
            if (!DA.GetDataList(0, tierCurves)) return null;
            // Default heights are 0, 5, 10, and so on. A single value is the top level's height:
            // L = 2 with 3 tiers gives 0, 1, 2, so the first tier always sits at 0.
            List<double> defaultHeights = Enumerable.Range(0, tierCurves.Count).Select(i => (double)i * 5).ToList();
            if (!DA.GetDataList(1, initialHeights))
            {
                initialHeights = defaultHeights;
            }
            else if (initialHeights.Count == 1)
            {
                var top = initialHeights[0];
                // Scales the default sequence so the last tier lands on the given top. Example:
                // top 12 with 4 tiers turns 0, 5, 10, 15 into 0, 4, 8, 12. A single tier is
                // handled separately because the last default is 0, and dividing by it would give
                // NaN.
                initialHeights = defaultHeights.Select(i => tierCurves.Count == 1 ? top : i / defaultHeights.Last() * top).ToList();
            }


            // When input 3 is empty, qs stays the freshly constructed G_Qouse.
            DA.GetData(3, ref qs);

            // A count mismatch only adds an error message, and solving carries on to FromScratch.
            if (tierCurves.Count != initialHeights.Count) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Use the same number of Levels and Heights");

            var tiers = tierCurves.Select(i =>
            {
                // A curve that is not a polyline becomes an empty Polyline rather than being
                // dropped, so tiers stays index-aligned with initialHeights.
                if (i.TryGetPolyline(out var pl)) return pl;
                return new Polyline();
            }).ToList();


            // FromScratch replaces the errors list through its out parameter, so the dots drawn
            // afterwards belong to this solution.
            this.muq = MuQ.FromScratch(tiers, initialHeights, bridges, qs.Value, out errors);
            Re_Muq.Update(new GH_MuQ(muq));
            Re_Edges.Update(muq.GetLattice());

            // The point tree goes straight to output 2 because that output is not backed by a
            // relay.
            DA.SetDataTree(2, muq.GetPoints());
            return muq;
        }


        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // The base call draws the relays' wire previews first; the error dots are drawn on top
            // of them.
            base.DrawViewportWires(args);
            if (errors.Count == 0) return;
            foreach (var error in errors)
            {
                args.Display.DrawDot(error, "e", System.Drawing.Color.Aquamarine, System.Drawing.Color.Black);
            }
        }

        /// <summary>
        /// Left empty so that no shaded preview is drawn, overriding the base class's relay mesh
        /// preview.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
        }
    }


}
