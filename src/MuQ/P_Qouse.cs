/*
 * Provides the Grasshopper parameter that stores Qouse profiles. Connecting a gradient control or
 * a colour swatch as a source also pushes its colours into C_MuqPrev. Setting one value prompts
 * the user to pick a polyline in Rhino whose vertices become the profile's control points, while
 * setting many is not offered.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using static Grasshopper.Instances;

namespace MuQ
{
    public class P_Qouse : GH_PersistentParam<G_Qouse>
    {
        public P_Qouse() :
            base(new GH_InstanceDescription("Qouse", "Q",
             "Muqarnas Qouse profile", GallaVan.Properties.Resources.MuQ, "Params"))
        { }

        public override Guid ComponentGuid => new Guid("{C441796F-98AC-4F87-B7F3-8FE90C33EB52}");
        protected override System.Drawing.Bitmap Icon => GallaVan.Properties.Resources.m_qs_X;

        public override void AddSource(IGH_Param source)
        {
            base.AddSource(source);

            // A source whose path name starts with Gradient is read as sitting on a
            // GH_GradientControl; its gradient replaces C_MuqPrev's and single-colour mode is
            // turned off.
            if (source.Attributes.PathName.StartsWith("Gradient"))
            {
                var grad_ctrl = source.Attributes.Parent.DocObject as GH_GradientControl;
                C_MuqPrev.Gradient = grad_ctrl.Gradient;
                C_MuqPrev.IsMonotone = false;
            }
            else if (source is GH_ColourSwatch cs)
            {
                // A colour swatch sets one colour and turns single-colour mode on.
                C_MuqPrev.SingleColor = cs.SwatchColour;
                C_MuqPrev.IsMonotone = true;
            }
        }

        #region  GUI
        public G_Qouse GetGhQouse()
        {
            Polyline polyline = new Polyline();
            // The user picks a polyline, and its vertices become the control points of a degree-3
            // curve. A cancelled or failed pick gives no profile.
            if (RhinoGet.GetPolyline(out polyline) != Rhino.Commands.Result.Success) return null;
            return new G_Qouse(Curve.CreateControlPointCurve(polyline.ToList(), 3));
        }

        protected override GH_GetterResult Prompt_Singular(ref G_Qouse value)
        {
            value = GetGhQouse();
            // A null profile from a cancelled pick is reported as cancel.
            return value == null ? GH_GetterResult.cancel : GH_GetterResult.success;
        }
        protected override GH_GetterResult Prompt_Plural(ref List<G_Qouse> values)
        {
            // Setting many profiles at once is not supported; this prompt always cancels.
            return GH_GetterResult.cancel;
        }
        #endregion
    }
}
