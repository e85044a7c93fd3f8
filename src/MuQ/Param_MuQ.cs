/*
 * Defines the Grasshopper parameter types that carry muqarnas data and patch blueprints between
 * components. P_MuQ also draws each valid muqarnas it holds as black viewport wires, while
 * P_PachedMuQ carries blueprint data without any preview.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace MuQ
{
    class P_MuQ : GH_Param<GH_MuQ>, IGH_PreviewObject
    {
        public P_MuQ()
          : base(new GH_InstanceDescription(
            GallaVan.Properties.Resources.MuQ,
            "M",
            "Muqarnas data pack",
            GallaVan.Properties.Resources.MuQ,
            "Params"))
        {
        }

        /// <summary>
        /// Hidden exposure keeps the parameter off the toolbar, while it still serves as a
        /// component input and output.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("{7C729407-14A1-4410-B2CA-CC8FA59B6BCA}");

        protected override System.Drawing.Bitmap Icon => GallaVan.Properties.Resources.m_Muq_X;

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Nothing is drawn for an empty or locked parameter. Null or invalid items, and those
            // whose net has three or fewer entries, are skipped one by one.
            if (m_data.IsEmpty || Locked) return;
                var darg = new GH_PreviewWireArgs(args.Viewport, args.Display, System.Drawing.Color.Black, args.DefaultCurveThickness);
            foreach (var br in m_data.Branches)
                foreach (var item in br)
                    if(item != null && item.IsValid && item.Value.Net.Count > 3)
                    item.DrawViewportWires(darg);
        }

        public void DrawViewportMeshes(IGH_PreviewArgs args) { }

        public bool Hidden { get; set; }

        public bool IsPreviewCapable => true;

        /// <summary>
        /// An empty clipping box adds nothing to the viewport bounds for this parameter.
        /// </summary>
        public BoundingBox ClippingBox => BoundingBox.Empty;
    }

    class P_PachedMuQ : GH_Param<GH_PachedMuQ>
    {
        public P_PachedMuQ() : base(
            new GH_InstanceDescription(
                "MuQ BluePrint",
                "B",
                "Topology data of Patches",
                GallaVan.Properties.Resources.MuQ,
                "Params"))
        {
        }

        public override Guid ComponentGuid => new Guid("{132995E1-660D-483D-9D2D-EDAC5D94CC66}");

        protected override System.Drawing.Bitmap Icon => GallaVan.Properties.Resources.blueprint_param ;
    }
}
