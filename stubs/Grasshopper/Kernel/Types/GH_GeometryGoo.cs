// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: the object-geometry goo types GH_Curve, GH_Surface, GH_Brep and GH_GeometryGroup. Not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public class GH_Curve : GH_GeometricGoo<Curve>, IGH_PreviewData, IGH_BakeAwareData
    {
        public GH_Curve() { }
        public GH_Curve(Curve curve) : base(curve) { }
        public GH_Curve(GH_Curve other) : base(other?.m_value?.DuplicateCurve()) { }

        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Curve";
        public override string TypeDescription => "Contains a collection of generic curves";
        public override string ToString()
        {
            if (m_value == null) return "Null Curve";
            if (m_value.IsLinear()) return "Linear Curve";
            if (m_value.TryGetPolyline(out var pl)) return "Polyline Curve";
            return "Curve (L:" + m_value.GetLength().ToString("0.###", CultureInfo.InvariantCulture) + ")";
        }

        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Curve(m_value?.DuplicateCurve());
        public override BoundingBox Boundingbox => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(false);
        public BoundingBox ClippingBox => Boundingbox;

        /// <summary>Takes curves, lines (as line curves) and polylines (as polyline curves).</summary>
        public override bool CastFrom(object source)
        {
            var s = Prim.Unwrap(source);
            switch (s)
            {
                case Curve c: m_value = c; return true;
                case Line l: m_value = new LineCurve(l); return true;
                case Polyline pl: m_value = pl.ToPolylineCurve(); return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (m_value == null) return false;
            object r = null;
            if (typeof(Q).IsAssignableFrom(typeof(GH_Curve))) r = new GH_Curve(m_value);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Line))) { if (m_value.IsLinear()) r = new GH_Line(new Line(m_value.PointAtStart, m_value.PointAtEnd)); }
            else if (typeof(Q) == typeof(Line)) { if (m_value.IsLinear()) r = new Line(m_value.PointAtStart, m_value.PointAtEnd); }
            else if (typeof(Q) == typeof(Polyline)) { if (m_value.TryGetPolyline(out var pl)) r = pl; }
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Number))) r = new GH_Number(m_value.GetLength());
            else return base.CastTo(ref target);
            if (r == null) return false;
            target = (Q)r;
            return true;
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (m_value != null) args.Pipeline.DrawCurve(m_value, args.Color, args.Thickness);
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, ref Guid obj_guid)
        {
            if (doc == null || m_value == null) return false;
            obj_guid = doc.Objects.AddCurve(m_value, att ?? new ObjectAttributes());
            return obj_guid != Guid.Empty;
        }
    }

    public class GH_Surface : GH_GeometricGoo<Brep>, IGH_PreviewData, IGH_BakeAwareData
    {
        public GH_Surface() { }
        public GH_Surface(Brep brep) : base(brep) { }
        public GH_Surface(Surface surface) : base(surface?.ToBrep()) { }

        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Surface";
        public override string TypeDescription => "Contains a collection of surfaces";
        public override string ToString() => m_value == null ? "Null Surface" : "Surface";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Surface(m_value?.DuplicateBrep());
        public override BoundingBox Boundingbox => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(false);
        public BoundingBox ClippingBox => Boundingbox;

        /// <summary>Takes single-face breps and surfaces.</summary>
        public override bool CastFrom(object source)
        {
            var s = Prim.Unwrap(source);
            switch (s)
            {
                // Any Brep is taken, whatever its face count; Grasshopper's GH_Surface accepts
                // only single-face breps and fails on others.
                case Brep b: m_value = b; return true;
                case Surface srf: m_value = srf.ToBrep(); return m_value != null;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (m_value == null) return false;
            object r = null;
            if (typeof(Q).IsAssignableFrom(typeof(GH_Surface))) r = new GH_Surface(m_value);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Brep))) r = new GH_Brep(m_value);
            else if (typeof(Q) == typeof(Surface)) r = m_value.Surfaces.FirstOrDefault();
            else return base.CastTo(ref target);
            if (r == null) return false;
            target = (Q)r;
            return true;
        }

        /// <summary>
        /// Draws nothing, so a surface shows only in shaded preview; Grasshopper's GH_Surface draws
        /// its edges in the wire pass.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) { }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (m_value != null) args.Pipeline.DrawBrepShaded(m_value, args.Material);
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, ref Guid obj_guid)
        {
            if (doc == null || m_value == null) return false;
            obj_guid = doc.Objects.AddBrep(m_value, att ?? new ObjectAttributes());
            return obj_guid != Guid.Empty;
        }
    }

    public class GH_Brep : GH_GeometricGoo<Brep>, IGH_PreviewData, IGH_BakeAwareData
    {
        public GH_Brep() { }
        public GH_Brep(Brep brep) : base(brep) { }

        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Brep";
        public override string TypeDescription => "Contains a collection of boundary representations";
        public override string ToString() => m_value == null ? "Null Brep" : "Brep";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Brep(m_value?.DuplicateBrep());
        public override BoundingBox Boundingbox => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(false);
        public BoundingBox ClippingBox => Boundingbox;

        public override bool CastFrom(object source)
        {
            var s = Prim.Unwrap(source);
            switch (s)
            {
                case Brep b: m_value = b; return true;
                case Surface srf: m_value = srf.ToBrep(); return m_value != null;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (m_value == null) return false;
            // Gives a GH_Surface for any Brep, whatever its face count; Grasshopper allows this
            // cast only for single-face breps.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Surface))) { target = (Q)(object)new GH_Surface(m_value); return true; }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Brep))) { target = (Q)(object)new GH_Brep(m_value); return true; }
            return base.CastTo(ref target);
        }

        /// <summary>
        /// Draws nothing, so a Brep shows only in shaded preview; Grasshopper's GH_Brep draws its
        /// edges in the wire pass.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) { }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (m_value != null) args.Pipeline.DrawBrepShaded(m_value, args.Material);
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, ref Guid obj_guid)
        {
            if (doc == null || m_value == null) return false;
            obj_guid = doc.Objects.AddBrep(m_value, att ?? new ObjectAttributes());
            return obj_guid != Guid.Empty;
        }
    }

    /// <summary>A group of geometric goo (which may hold other groups).</summary>
    public class GH_GeometryGroup : GH_GeometricGoo<List<IGH_GeometricGoo>>, IGH_PreviewData
    {
        public GH_GeometryGroup() : base(new List<IGH_GeometricGoo>()) { }

        public List<IGH_GeometricGoo> Objects => m_value;

        public override bool IsValid => m_value != null && m_value.All(o => o != null && o.IsValid);
        public override string TypeName => "Group";
        public override string TypeDescription => "A group of geometric objects";
        public override string ToString() => $"Group ({m_value.Count} objects)";

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            var g = new GH_GeometryGroup();
            g.Objects.AddRange(m_value.Select(o => o?.DuplicateGeometry()));
            return g;
        }

        public override BoundingBox Boundingbox
        {
            get
            {
                var box = BoundingBox.Empty;
                foreach (var o in m_value) if (o != null) box.Union(o.Boundingbox);
                return box;
            }
        }

        public BoundingBox ClippingBox => Boundingbox;

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            foreach (var o in m_value.OfType<IGH_PreviewData>()) o.DrawViewportWires(args);
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            foreach (var o in m_value.OfType<IGH_PreviewData>()) o.DrawViewportMeshes(args);
        }
    }
}
