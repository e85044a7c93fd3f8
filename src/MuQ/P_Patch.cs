/*
 * Grasshopper parameter that carries GH_Patch values and lets them preview themselves. In the
 * shaded pass it draws every non-null patch unless it holds no data or is locked. It draws no
 * wires and reports an empty clipping box, so it does not widen the viewport bounds.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace MuQ
{
    public class P_Patch : GH_Param<GH_Patch>, IGH_PreviewObject
    {
        public P_Patch() : base(new GH_InstanceDescription("Patch", "P", "Patch Object. Cast-able to Surface,Plane, Point, Integer", GallaVan.Properties.Resources.MuQ, "Params")) { }

        protected override Bitmap Icon
        {
            get
            {
                return GallaVan.Properties.Resources.patch_param;
            }
        }
        public override GH_Exposure Exposure { get => GH_Exposure.secondary; }
        /// <summary>
        /// A fixed GUID identifies this parameter type in saved documents, so changing it breaks
        /// existing files.
        /// </summary>
        public override Guid ComponentGuid { get => new Guid("{AD975185-BD06-4578-A497-E0C67986F294}"); }
        public override string ToString()
        {
            return "Patch";
        }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
        }
        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {

            if (m_data.IsEmpty || Locked)
                return;
            // The generic preview arguments are rewrapped with the shade material so each patch
            // can reuse its own shaded drawing.
            GH_PreviewMeshArgs args2 = new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial, args.MeshingParameters);
            foreach (GH_Patch field in m_data.NonNulls)
                field.DrawViewportMeshes(args2);
        }
        public bool Hidden { get; set; }
        public bool IsPreviewCapable => true;
        public Rhino.Geometry.BoundingBox ClippingBox => Rhino.Geometry.BoundingBox.Empty;
    }
}
