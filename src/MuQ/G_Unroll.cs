/*
 * Wraps one C_UnrolePack as a Grasshopper value that previews in the viewport. It draws the pack's
 * original edges and its dots, and its clipping box is built from the same data. Casting exposes
 * different views of the pack: the packaged geometry group, the centre point, the flattened Brep
 * as either a Brep or a surface, the joined outline, or the raw pack. It accepts a pack only when
 * the pack reports itself valid, and its own validity is the pack's.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Linq;

namespace MuQ
{
    class G_Unroll : GH_Goo<C_UnrolePack>, IGH_PreviewData
    {
        public override IGH_Goo Duplicate() => MemberwiseClone() as IGH_Goo;
        public override string ToString()
        {
            // The label prefixes "Failed " when the pack has no Patch and appends a mark for the
            // approach. For example, Revising gives "Unrolled Patch* <patch>", Flat gives ▫,
            // Failed gives #, and any other approach gives a space.
            string failed = Value.Patch == null ? "Failed " : "";
            string mark = "";
            switch (Value.Approach)
            {
                case UnroleApproach.Revising:
                    mark = "*"; break;
                case UnroleApproach.Flat:
                    mark = "▫"; break;
                case UnroleApproach.Failed:
                    mark = "#"; break;
                default:
                    mark = " "; break;
            }
            
            return $"{failed}Unrolled Patch{mark} <{Value.Patch}>"
                ;
        }
        public G_Unroll(C_UnrolePack a)
        {
            Value = a;
        }
        public G_Unroll()
        {
            
        }
        public override bool IsValid { get => Value.IsValid; }
        public override string TypeName => "Unroll";
        public override string TypeDescription
            => "Unrolling Data, cast-able to Curve and Surface";

        public override bool CastTo<TQ>(ref TQ target)
        {
            object ptr;
            // The first type the target can hold wins, so a broad target such as a generic
            // geometry interface receives the geometry group rather than a later option.
            if (typeof(TQ).IsAssignableFrom(typeof(GH_GeometryGroup)))
                ptr = Value.GetPackage();
            else if (typeof(TQ).IsAssignableFrom(typeof(GH_Point)))
                ptr = new GH_Point(Value.Center);
            else if (typeof(TQ).IsAssignableFrom(typeof(GH_Brep)))
                ptr = new GH_Brep(Value.FlatBrep);
            else if (typeof(TQ).IsAssignableFrom(typeof(GH_Surface)))
                ptr = new GH_Surface(Value.FlatBrep);
            else if (typeof(TQ).IsAssignableFrom(typeof(GH_Curve)))
            {
                
                // The edges are joined and only the first joined curve is returned; when nothing
                // joins, an empty GH_Curve is returned and the cast still succeeds.
                var outline = Rhino.Geometry.Curve.JoinCurves(Value.OriginalEdges);
                ptr = outline.Length > 0  ? new GH_Curve(outline[0]) : new GH_Curve();
            }
            else if (typeof(TQ).IsAssignableFrom(typeof(C_UnrolePack)))
                ptr = Value;
            else
                ptr = null;

            // An unrecognised target type reports failure and leaves target unchanged.
            if (ptr == null)
                return false;

            target = (TQ)ptr;
            return true;
        }

        public override bool CastFrom(object source)
        {
            // Accepts only a valid C_UnrolePack.
            if (!(source is C_UnrolePack d && d.IsValid))
                return false;
            Value = d;
            
            return true;


        }
        GH_Surface getSurface<T>(T a)
        {
            // b stays null if the secondary conversion of the edges to a surface does not succeed.
            GH_Surface b = null;

            GH_Convert.ToGHSurface_Secondary(Value.OriginalEdges, ref b);

            return b;
        }
        GH_Brep getbrep<T>(T a)
        {
            // The same pattern applies to a Brep: the result is null when the conversion fails.
            GH_Brep b = null;

            GH_Convert.ToGHBrep_Secondary(Value.OriginalEdges,ref b);
            
            return b;
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // Edges are drawn in dim gray, and the dots in dim gray with yellow-green text and
            // border, regardless of the current selection colour.
            foreach (var item in Value.OriginalEdges)
                args.Pipeline.DrawCurve(item, System.Drawing.Color.DimGray);
            foreach (var dot in Value.Dots)
                args.Pipeline.DrawDot(dot, System.Drawing.Color.DimGray, System.Drawing.Color.YellowGreen, System.Drawing.Color.YellowGreen);
        }


        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
        }



        /// <summary>
        /// The box covers the dot points and the edge curves.
        /// </summary>
        public BoundingBox ClippingBox { get {
                // Starting from Empty lets the first union define the box; with no dots and no
                // edges the box stays Empty.
                BoundingBox box = BoundingBox.Empty;
                Value.Dots.ForEach(i => box.Union(i.Point));
                foreach (var item in Value.OriginalEdges) box.Union(item.GetBoundingBox(false));
                return box;
            } }
    }
}
