/*
 * Wraps a C_UnrolePack as Grasshopper data that can preview itself and cast to several geometry
 * types. ToString flags a missing patch and marks the unroll approach. The viewport preview draws
 * the pack's original edges and text dots, and the clipping box is built from the dots. The casts
 * choose between the package, the centre point, the flat brep, the joined edges or the raw pack.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using MuQ.GraphNet;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel.Undo;
using Grasshopper.GUI.Undo;
using Rhino.Geometry.Intersect;
using Grasshopper.Kernel.Undo.Actions;

namespace GallaVan
{
    class G_Unroll : GH_Goo<C_UnrolePack>, IGH_PreviewData
    {
        public override IGH_Goo Duplicate() => MemberwiseClone() as IGH_Goo;

        public override string ToString()
        {
            var failed = Value.Patch is null ? "Failed " : "";
            // Revising shows "*", Flat shows "▫", Failed shows "#", and any other approach shows a
            // blank.
            var mark = Value.Approach == UnroleApproach.Revising ?
                            "*" : (Value.Approach == UnroleApproach.Flat) ? "▫"
                                    : (Value.Approach == UnroleApproach.Failed) ? "#"
                                    : " ";

            return $"{failed}Unrolling Data{mark} <{Value.Patch}>";
        }
        public G_Unroll(C_UnrolePack a) => Value = a;
        public G_Unroll() : base() { }
        public override bool IsValid => Value.IsValid;

        public override string TypeName => "Unroll";

        public override string TypeDescription => "Unrolling Data, cast-able to Curve and Surface";

        public override bool CastTo<TQ>(ref TQ target)
        {
            Object q;
            // The branches are tested in order with IsAssignableFrom. A broad target such as
            // IGH_Goo or object therefore matches this first branch and receives the package.
            if (typeof(TQ).IsAssignableFrom(typeof(GH_GeometryGroup)))//as .net pipe
                q = Value.GetPackage();
            else if (typeof(TQ).IsAssignableFrom(typeof(GH_Point)))//For Group
                q = new GH_Point(Value.Center);
            else if (typeof(TQ).IsAssignableFrom(typeof(GH_Brep))) //As Background
                q = new GH_Brep(Value.FlatBrep);
            else if (typeof(TQ).IsAssignableFrom(typeof(GH_Surface)))//As Background
                q = new GH_Surface(Value.FlatBrep);
            else if (typeof(TQ).IsAssignableFrom(typeof(GH_Curve)))//As Background
            {
                // Only the first joined curve is returned; an empty GH_Curve stands in when
                // nothing joins.
                var bs = Curve.JoinCurves(Value.OriginalEdges);
                q = (bs.Length > 0) ? new GH_Curve(bs[0]) : new GH_Curve();
            }
            else if (typeof(TQ).IsAssignableFrom(typeof(C_UnrolePack)))
                q = Value;
            else q = null;

            if (q is null) return false;
            target = (TQ)q;
            return true;
        }
        public override bool CastFrom(object source)
        {
            // Only a raw C_UnrolePack that reports itself valid is accepted; any other source type
            // fails the cast.
            var data = source as C_UnrolePack;
            if (data is null || !data.IsValid) return false;
            Value = data;
            return true;
        }

        private GH_Surface getSurface<T>(T a)
        {
            GH_Surface b = null;
            GH_Convert.ToGHSurface_Secondary(Value.OriginalEdges, ref b);
            return b;
        }
        private GH_Brep getbrep<T>(T a)
        {
            GH_Brep b = null;
            GH_Convert.ToGHBrep_Secondary(Value.OriginalEdges, ref b);
            return b;
        }

        public void DrawViewportWires(Grasshopper.Kernel.GH_PreviewWireArgs args)
        {
            foreach (var c in this.Value.OriginalEdges)
                args.Pipeline.DrawCurve(c, Color.DimGray);
            foreach (var t in this.Value.Dots)
                args.Pipeline.DrawDot(t, Color.DimGray, Color.YellowGreen, Color.YellowGreen);
        }
        public void DrawViewportMeshes(Grasshopper.Kernel.GH_PreviewMeshArgs args)
        {

        }
        public BoundingBox ClippingBox
        {
            get
            {
                // The box starts empty and grows only by dot anchor points, so the edges do not
                // widen it and no dots leave it empty.
                var clb = BoundingBox.Empty;
                Value.Dots.ForEach(i => clb.Union(i.Point));

                return clb;
            }
        }
    }
}
