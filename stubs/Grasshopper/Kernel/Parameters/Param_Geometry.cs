// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: the geometry parameters (Param_Point, Param_Line, Param_Curve, Param_Surface, Param_Brep, Param_Plane, Param_Transform) with their viewport preview. Not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>A persistent parameter whose data draws itself in the viewport.</summary>
    public abstract class GH_PreviewParam<T> : GH_PlainPersistentParam<T>, IGH_PreviewObject where T : class, IGH_Goo
    {
        /// <summary>
        /// Every param below goes through GH_PlainPersistentParam, so it is filed under Params /
        /// Primitive and its Set One / Set Multiple prompts return cancel at once; Grasshopper
        /// files the point, curve, surface and Brep params under Params / Geometry and lets the
        /// user pick the geometry in Rhino.
        /// </summary>
        protected GH_PreviewParam(string name, string nickname, string description) : base(name, nickname, description) { }

        public bool Hidden { get; set; }
        public bool IsPreviewCapable => true;

        public BoundingBox ClippingBox
        {
            get
            {
                var box = BoundingBox.Empty;
                foreach (var g in m_data.NonNulls.OfType<IGH_PreviewData>()) box.Union(g.ClippingBox);
                return box;
            }
        }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (Hidden || Locked) return;
            var sel = Attributes?.GetTopLevel?.Selected ?? false;
            var wargs = new GH_PreviewWireArgs(args.Viewport, args.Display, sel ? args.WireColour_Selected : args.WireColour, args.DefaultCurveThickness);
            foreach (var g in m_data.NonNulls.OfType<IGH_PreviewData>()) g.DrawViewportWires(wargs);
        }

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (Hidden || Locked) return;
            var sel = Attributes?.GetTopLevel?.Selected ?? false;
            var margs = new GH_PreviewMeshArgs(args.Viewport, args.Display, sel ? args.ShadeMaterial_Selected : args.ShadeMaterial, args.MeshingParameters);
            foreach (var g in m_data.NonNulls.OfType<IGH_PreviewData>()) g.DrawViewportMeshes(margs);
        }
    }

    public class Param_Point : GH_PreviewParam<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points") { }
        public override Guid ComponentGuid => new Guid("6c435677-6db0-412c-927e-a503da09e180");
    }

    public class Param_Line : GH_PreviewParam<GH_Line>
    {
        public Param_Line() : base("Line", "Ln", "Contains a collection of line segments") { }
        public override Guid ComponentGuid => new Guid("4401b3bf-03ae-4700-af82-0f215c816194");
    }

    public class Param_Curve : GH_PreviewParam<GH_Curve>
    {
        public Param_Curve() : base("Curve", "Crv", "Contains a collection of generic curves") { }
        public override Guid ComponentGuid => new Guid("78101f2d-2a48-4c3c-aa31-210b217294f0");
    }

    public class Param_Surface : GH_PreviewParam<GH_Surface>
    {
        public Param_Surface() : base("Surface", "Srf", "Contains a collection of generic surfaces") { }
        public override Guid ComponentGuid => new Guid("922490a0-78c6-4e5c-b445-aa94cd85f5ed");
    }

    public class Param_Brep : GH_PreviewParam<GH_Brep>
    {
        public Param_Brep() : base("Brep", "Brep", "Contains a collection of Breps (Boundary REPresentations)") { }
        public override Guid ComponentGuid => new Guid("369ee4c4-0b25-4d03-8471-7da6653f512e");
    }

    public class Param_Plane : GH_PreviewParam<GH_Plane>
    {
        public Param_Plane() : base("Plane", "Pln", "Contains a collection of three-dimensional axis-systems") { }
        public override Guid ComponentGuid => new Guid("b2ac1b34-4392-4d94-a08b-26ce279ceed4");
    }

    public class Param_Transform : GH_PlainPersistentParam<GH_Transform>
    {
        public Param_Transform() : base("Transform", "X", "Contains a collection of transformations") { }
        public override Guid ComponentGuid => new Guid("3be69a16-0948-4f55-af7b-89eebb025d9e");
    }
}
