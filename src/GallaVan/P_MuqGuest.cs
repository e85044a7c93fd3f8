/*
 * Declares the Grasshopper parameter types that carry the plugin's data between components. P_MuQ
 * draws its data packs as black viewport wires and P_Patch draws its patches as shaded meshes,
 * both skipping drawing when empty or locked. P_Qouse is a persistent parameter whose single value
 * can be set by picking a polyline in Rhino, and which reads colours from a newly wired gradient
 * control or colour swatch into C_MuqPrev. P_PachedMuQ and P_Unroll only describe their data and
 * icons.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


using Rhino.Geometry;

namespace GallaVan
{
    /// <summary>
    /// Represents a Muqarnas data pack in Grasshopper.
    /// </summary>
    class P_MuQ : GH_Param<GH_MuQ>, IGH_PreviewObject
    {
        public P_MuQ()
          : base(new GH_InstanceDescription(Properties.Resources.MuQ, "M", "Muqarnas data pack", Properties.Resources.MuQ, "Params"))
        {
        }

        /// <summary>
        /// Hidden exposure keeps this parameter off the toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Gets the unique ID for this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{7C729407-14A1-4410-B2CA-CC8FA59B6BCA}");
        protected override Bitmap Icon => Properties.Resources.m_Muq_X;

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Nothing is drawn for empty data or a locked parameter.
            if (m_data.IsEmpty) return;

            if (Locked) return;

            // Wires use black and the viewport's default curve thickness.
            GH_PreviewWireArgs a = new GH_PreviewWireArgs(args.Viewport, args.Display, System.Drawing.Color.Black, args.DefaultCurveThickness);

            foreach (var muqPath in m_data.Branches)
            {
                // Only non-null, valid packs whose Net holds more than three entries are drawn.
                foreach (var muqs in muqPath.Where(i=>i!= null && i.IsValid && i.Value.Net.Count>3))
                {
                    muqs.DrawViewportWires(a);
                }
            }
        }
        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
        }

        public bool Hidden { get; set; }

        public bool IsPreviewCapable => true;

        /// <summary>
        /// An empty box adds nothing to the viewport's clipping bounds.
        /// </summary>
        public BoundingBox ClippingBox => BoundingBox.Empty;
    }



    class P_PachedMuQ : GH_Param<GH_PachedMuQ>
    {
        public P_PachedMuQ()
          : base(new GH_InstanceDescription("MuQ BluePrint", "B", "Topology data of Patches", Properties.Resources.MuQ, "Params"))
        {
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{132995E1-660D-483D-9D2D-EDAC5D94CC66}");
        protected override Bitmap Icon => Properties.Resources.blueprint_param;
    }


    /////////////////////////

    public class P_Patch : GH_Param<GH_Patch>, IGH_PreviewObject
    {
        public P_Patch()
          : base(new GH_InstanceDescription("Patch", "P", "Patch Object. Cast-able to Surface,Plane, Point, Integer", Properties.Resources.MuQ, "Params"))
        {
        }

        protected override Bitmap Icon => Properties.Resources.patch_param;
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => new Guid("{AD975185-BD06-4578-A497-E0C67986F294}");
        public override string ToString()
        {
            return "Patch";
        }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
        }
        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Same early exits as the wire preview: empty data or a locked parameter draws
            // nothing.
            if (m_data.IsEmpty) return;

            if (Locked) return;

            GH_PreviewMeshArgs b = new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial, args.MeshingParameters);

            // Null entries are skipped by iterating only the non-null items.
            foreach (var patch in m_data.NonNulls)
            {
                patch.DrawViewportMeshes(b);
            }
        }

        public bool Hidden { get; set; }

        public bool IsPreviewCapable => true;

        public BoundingBox ClippingBox => BoundingBox.Empty;
    }


    public class P_Qouse : GH_PersistentParam<G_Qouse>
    {
        public P_Qouse()
          : base(new GH_InstanceDescription("Qouse", "Q", "Muqarnas Qouse profile", Properties.Resources.MuQ, "Params"))
        {
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{C441796F-98AC-4F87-B7F3-8FE90C33EB52}");
        protected override Bitmap Icon => Properties.Resources.m_qs_X;

        public override void AddSource(IGH_Param source)
        {
            // The source is always connected first; the checks below only copy colour settings.
            base.AddSource(source);
            // A gradient source is recognised by its attribute path name, and its owning gradient
            // control supplies the gradient.
            if (source.Attributes.PathName.StartsWith("Gradient"))
            {
                C_MuqPrev.Gradient = (source.Attributes.Parent.DocObject as Grasshopper.Kernel.Special.GH_GradientControl).Gradient;
                // Marks the preview as multi-coloured so the gradient is used instead of a single
                // colour.
                C_MuqPrev.IsMonotone = false;
            }
            else if (source is Grasshopper.Kernel.Special.GH_ColourSwatch)
            {
                // A colour swatch sets one colour and switches the preview to monotone.
                C_MuqPrev.SingleColor = (source as Grasshopper.Kernel.Special.GH_ColourSwatch).SwatchColour;
                C_MuqPrev.IsMonotone = true;
            }
        }



        public G_Qouse GetGhQouse()
        {
            Polyline poly = null;
            // A cancelled or failed pick gives no profile.
            if (Rhino.Input.RhinoGet.GetPolyline(out poly) != Rhino.Commands.Result.Success) return null;
            // The picked polyline's vertices become control points of a degree-3 curve, so the
            // profile is smoothed rather than passing through every vertex.
            Rhino.Geometry.Curve crv = Curve.CreateControlPointCurve(poly.ToList(), 3);
            return new G_Qouse(crv);
        }


        protected override GH_GetterResult Prompt_Singular(ref G_Qouse value)
        {
            value = GetGhQouse();
            // A null profile from a cancelled or failed pick reports cancel, leaving no value set.
            return value == null ? GH_GetterResult.cancel : GH_GetterResult.success;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<G_Qouse> values)
        {
            // Picking several profiles at once is not offered: the prompt always cancels without
            // touching values.
            return GH_GetterResult.cancel;
        }
    }

    #region Preview Param for Testing
    class P_Unroll : GH_Param<G_Unroll>
    {
        public P_Unroll()
          : base(new GH_InstanceDescription("Unroll Patches", "UnrollMuQ", "Unrolls a MuQ's Patches", Properties.Resources.MuQ, "Params"))
        {
        }

        protected override Bitmap Icon => Properties.Resources.unroll_param;
        /// <summary>
        /// Secondary exposure places the parameter in the toolbar's second group.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => new Guid("{76C1F143-EA67-4C94-B6D1-3865A366E101}");
    }

    #endregion
}
