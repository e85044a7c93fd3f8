/*
 * Builds a muqarnas from flat tier curves, per-tier heights, bridge lines and an optional profile
 * by calling MuQ.FromScratch. Each solve reads the inputs, fills in or scales the heights, and
 * turns the curves into polylines. The muqarnas and its lattice curves go out through relays,
 * while the point tree is written straight to output 2. Points reported back by FromScratch are
 * stored in a field that is reset before every solve, and are drawn as viewport dots.
 */
using Grasshopper.Kernel;
using MuQ;
using GallaVan.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GallaVan
{
    public class M_From2DMap : MuQ_Layer_A
    {
        /// <summary>
        /// Relay with index 0 for the wrapped muqarnas; it and the index 1 edge relay are both
        /// registered in RegisterOutputParams.
        /// </summary>
        private readonly Relay<GH_MuQ> Re_Muq = new Relay<GH_MuQ> (0);
        private readonly RelayNoPrevList<Rhino.Geometry.Curve> Re_Edges = new RelayNoPrevList<Rhino.Geometry.Curve> (1);
        private Rhino.Geometry.Curve[] Edges = new Rhino.Geometry.Curve[] { };
        public M_From2DMap()
          : base ("MuQ From Scratch", "M.2d", "Create  a muqarnas from 2d map", Resources.MuQ_Base)
        {
        }
        public override Guid ComponentGuid => new Guid ("{A18B4477-420D-4E9D-91E1-623964197639}");
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter ("Tiers", "T", "Tiers as a list of polylines", GH_ParamAccess.list);
            pManager.AddNumberParameter ("Level Heights", "L", "A list of heights corresponding to the tiers (polylines).\nAlso it supports single height as the maximum level to auto-generate the heights", GH_ParamAccess.list);
            pManager.AddLineParameter ("Bridges", "B", "Bridge lines connecting tiers of different levels together", GH_ParamAccess.list);
            pManager.AddParameter (new P_Qouse ());
            pManager [1].Optional = true;
            pManager [3].Optional = true;
            pManager.HideParameter (0);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam (new P_MuQ ());
            pManager.Register_CurveParam ("GetLatticeDic", "L", "GetLatticeDic", GH_ParamAccess.list);
            pManager.AddPointParameter ("P", "P", "P", GH_ParamAccess.tree);
            pManager.HideParameter (0);
            // Hands both relays to the base class, muqarnas relay first, so MuQSolveInstance only
            // needs to update them.
            Relays = new MuQ_Registry_Component.RelaySet (Re_Muq, Re_Edges);
        }
        private MuQ muq;
        List<Rhino.Geometry.Point3d> errors;
        private MuQ TmuQ;
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance ();
            // Replacing the list before each solve means an early return from MuQSolveInstance
            // leaves no dots from an earlier solution for DrawViewportWires to show.
            errors = new List<Rhino.Geometry.Point3d> ();
        }
        protected override MuQ MuQSolveInstance(IGH_DataAccess DA)
        {
            List<Rhino.Geometry.Line> bridges = new List<Rhino.Geometry.Line> ();
            List<Rhino.Geometry.Curve> polylines = new List<Rhino.Geometry.Curve> ();
            List<double> initialHeights = new List<double> ();
            G_Qouse qouse = new G_Qouse ();
            // Bridges are read first and are required; if they are missing, the solve returns null
            // without a message.
            if (!DA.GetDataList<Rhino.Geometry.Line> (2, bridges)) { return null; }
            if (!DA.GetDataList<Rhino.Geometry.Curve> (0, polylines)) { return null; }
            // The default heights step by 5 per tier, so three tiers give 0, 5 and 10.
            var defHeights = System.Linq.Enumerable.Range (0, polylines.Count).Select (i => i * 5.0).ToList ();

            // An absent height list takes the defaults, and a single value is scaled as the top
            // level.
            if (!DA.GetDataList<double> (1, initialHeights))
            {
                initialHeights = defHeights;
            }
            else if (initialHeights.Count == 1)
            {
                // A single height is the maximum level: three tiers with height 2 give 0, 1 and 2.
                var top = initialHeights [ 0 ];
                // A single tier would make defHeights.Last() zero, so it takes the top height
                // directly instead of being divided.
                initialHeights = defHeights.Select (i => polylines.Count == 1 ? top : i / defHeights.Last () * top).ToList ();
            }
            // An absent profile keeps the default G_Qouse created above.
            DA.GetData (3, ref qouse);

            // A count mismatch only adds an error message; the solve still goes on to FromScratch.
            if (polylines.Count != initialHeights.Count)
            {
                AddRuntimeMessage (GH_RuntimeMessageLevel.Error, "Use the same number of Levels and Heights");
            }
            // A curve that is not a polyline becomes an empty polyline, so each position still
            // lines up with its height.
            var polys = polylines.Select (i => { return i.TryGetPolyline (out Rhino.Geometry.Polyline p) ? p : new Rhino.Geometry.Polyline (); }).ToList ();

            // FromScratch returns its problem points through errors, and DrawViewportWires draws
            // them.
            muq = MuQ.FromScratch (polys, initialHeights, bridges, qouse.Value, out errors);
            Re_Muq.Update (new GH_MuQ (muq));
            Re_Edges.Update (muq.GetLattice ());

            // The point tree is set directly on output 2 rather than through a relay.
            DA.SetDataTree (2, muq.GetPoints ());
            return muq;
        }
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires (args);
            if (errors.Count == 0)
                return;
            foreach (var error in errors)
            {
                // Each reported point is drawn as a dot labelled "e".
                args.Display.DrawDot (error, "e", System.Drawing.Color.Aquamarine, System.Drawing.Color.Black);
            }
        }
        /// <summary>
        /// Overriding without calling the base method leaves out the base class's mesh preview.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
        }


        private static readonly Guid Graparam = new Guid ("{203a91c3-287a-43b6-a9c5-ebb96240a650}");
    }
}
