// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: the value-geometry goo types GH_Point, GH_Vector, GH_Line, GH_Plane and GH_Transform. Not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    internal static class Fmt
    {
        public static string P(Point3d p) =>
            "{" + string.Join(", ", new[] { p.X, p.Y, p.Z }.Select0(d => d.ToString("0.###", CultureInfo.InvariantCulture))) + "}";

        private static IEnumerable<string> Select0(this double[] v, Func<double, string> f)
        {
            foreach (var d in v) yield return f(d);
        }

        /// <summary>Reads "x,y,z" (braces allowed) into a point.</summary>
        public static bool ParsePoint(string s, out Point3d p)
        {
            p = Point3d.Origin;
            var parts = s.Trim().TrimStart('{', '(').TrimEnd('}', ')').Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!Prim.ToDouble(parts[i], out v[i])) return false;
            p = new Point3d(v[0], v[1], v[2]);
            return true;
        }
    }

    public class GH_Point : GH_GeometricGoo<Point3d>, IGH_PreviewData, IGH_BakeAwareData
    {
        public GH_Point() { m_value = Point3d.Origin; }
        public GH_Point(Point3d point) : base(point) { }
        public GH_Point(GH_Point other) : base(other.m_value) { }

        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Point";
        public override string TypeDescription => "A 3D point";
        public override string ToString() => Fmt.P(m_value);
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Point(m_value);
        public override BoundingBox Boundingbox => new BoundingBox(new[] { m_value });
        public BoundingBox ClippingBox => Boundingbox;

        /// <summary>Takes points, vectors, point objects, planes (origin), "x,y,z" texts and curves' start points of degenerate curves.</summary>
        public override bool CastFrom(object source)
        {
            var s = Prim.Unwrap(source);
            switch (s)
            {
                case Point3d p: m_value = p; return true;
                case Vector3d v: m_value = new Point3d(v.X, v.Y, v.Z); return true;
                case Rhino.Geometry.Point pt: m_value = pt.Location; return true;
                case Plane pl: m_value = pl.Origin; return true;
                case string str: if (Fmt.ParsePoint(str, out var q)) { m_value = q; return true; } return false;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            object r;
            if (typeof(Q).IsAssignableFrom(typeof(GH_Point))) r = new GH_Point(m_value);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Vector))) r = new GH_Vector(new Vector3d(m_value.X, m_value.Y, m_value.Z));
            else if (typeof(Q) == typeof(Vector3d)) r = new Vector3d(m_value.X, m_value.Y, m_value.Z);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_String))) r = new GH_String(ToString());
            else return base.CastTo(ref target);
            target = (Q)r;
            return true;
        }

        public void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawPoint(m_value, args.Color);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, ref Guid obj_guid)
        {
            if (doc == null || !IsValid) return false;
            obj_guid = doc.Objects.AddPoint(m_value, att ?? new ObjectAttributes());
            return obj_guid != Guid.Empty;
        }
    }

    public class GH_Vector : GH_GeometricGoo<Vector3d>, IGH_PreviewData
    {
        public GH_Vector() { }
        public GH_Vector(Vector3d vector) : base(vector) { }

        public override bool IsValid => !double.IsNaN(m_value.X) && !double.IsNaN(m_value.Y) && !double.IsNaN(m_value.Z);
        public override string TypeName => "Vector";
        public override string TypeDescription => "A 3D vector";
        public override string ToString() => Fmt.P(new Point3d(m_value.X, m_value.Y, m_value.Z));
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Vector(m_value);
        public override BoundingBox Boundingbox => BoundingBox.Empty;
        public BoundingBox ClippingBox => Boundingbox;

        public override bool CastFrom(object source)
        {
            var s = Prim.Unwrap(source);
            switch (s)
            {
                case Vector3d v: m_value = v; return true;
                case Point3d p: m_value = new Vector3d(p.X, p.Y, p.Z); return true;
                case Line l: m_value = l.To - l.From; return true;
                case string str: if (Fmt.ParsePoint(str, out var q)) { m_value = new Vector3d(q.X, q.Y, q.Z); return true; } return false;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GH_Point)))
            {
                target = (Q)(object)new GH_Point(new Point3d(m_value.X, m_value.Y, m_value.Z));
                return true;
            }
            return base.CastTo(ref target);
        }

        /// <summary>Drawn as a segment from the world origin.</summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) =>
            args.Pipeline.DrawLine(new Line(Point3d.Origin, new Point3d(m_value.X, m_value.Y, m_value.Z)), args.Color, args.Thickness);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }

    public class GH_Line : GH_GeometricGoo<Line>, IGH_PreviewData, IGH_BakeAwareData
    {
        public GH_Line() { }
        public GH_Line(Line line) : base(line) { }
        public GH_Line(GH_Line other) : base(other.m_value) { }

        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Line";
        public override string TypeDescription => "A line segment";
        public override string ToString() => $"Line (L:{m_value.Length.ToString("0.###", CultureInfo.InvariantCulture)})";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Line(m_value);
        public override BoundingBox Boundingbox => new BoundingBox(new[] { m_value.From, m_value.To });
        public BoundingBox ClippingBox => Boundingbox;

        /// <summary>Takes lines and straight curves (start to end).</summary>
        public override bool CastFrom(object source)
        {
            var s = Prim.Unwrap(source);
            switch (s)
            {
                case Line l: m_value = l; return true;
                case Curve c:
                    if (c.IsLinear()) { m_value = new Line(c.PointAtStart, c.PointAtEnd); return true; }
                    return false;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            object r;
            if (typeof(Q).IsAssignableFrom(typeof(GH_Line))) r = new GH_Line(m_value);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Curve))) r = new GH_Curve(new LineCurve(m_value));
            else if (typeof(Q) == typeof(Curve) || typeof(Q) == typeof(LineCurve)) r = new LineCurve(m_value);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Vector))) r = new GH_Vector(m_value.To - m_value.From);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Number))) r = new GH_Number(m_value.Length);
            else return base.CastTo(ref target);
            target = (Q)r;
            return true;
        }

        public void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawLine(m_value, args.Color, args.Thickness);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, ref Guid obj_guid)
        {
            if (doc == null || !IsValid) return false;
            obj_guid = doc.Objects.AddLine(m_value, att ?? new ObjectAttributes());
            return obj_guid != Guid.Empty;
        }
    }

    public class GH_Plane : GH_GeometricGoo<Plane>, IGH_PreviewData
    {
        public GH_Plane() { m_value = Plane.WorldXY; }
        public GH_Plane(Plane plane) : base(plane) { }

        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Plane";
        public override string TypeDescription => "A 3D plane";
        public override string ToString() => "Plane (O:" + Fmt.P(m_value.Origin) + " Z:" + Fmt.P(new Point3d(m_value.Normal.X, m_value.Normal.Y, m_value.Normal.Z)) + ")";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Plane(m_value);
        public override BoundingBox Boundingbox => new BoundingBox(new[] { m_value.Origin });
        public BoundingBox ClippingBox => Boundingbox;

        /// <summary>Takes planes, and points (a world-XY-parallel plane at the point).</summary>
        public override bool CastFrom(object source)
        {
            var s = Prim.Unwrap(source);
            switch (s)
            {
                case Plane p: m_value = p; return true;
                case Point3d pt: var w = Plane.WorldXY; w.Origin = pt; m_value = w; return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GH_Point))) { target = (Q)(object)new GH_Point(m_value.Origin); return true; }
            if (typeof(Q) == typeof(Point3d)) { target = (Q)(object)m_value.Origin; return true; }
            return base.CastTo(ref target);
        }

        /// <summary>Drawn as its two in-plane axes, one unit long.</summary>
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            var o = m_value.Origin;
            args.Pipeline.DrawLine(new Line(o, o + m_value.XAxis), Color.Red, args.Thickness);
            args.Pipeline.DrawLine(new Line(o, o + m_value.YAxis), Color.Green, args.Thickness);
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }

    public class GH_Transform : GH_Goo<Transform>
    {
        public GH_Transform() { m_value = Transform.Identity; }
        public GH_Transform(Transform xform) : base(xform) { }

        public override bool IsValid
        {
            get
            {
                for (int r = 0; r < 4; r++)
                    for (int c = 0; c < 4; c++)
                        if (double.IsNaN(m_value[r, c]) || double.IsInfinity(m_value[r, c])) return false;
                return true;
            }
        }

        public override string TypeName => "Transform";
        public override string TypeDescription => "A 4x4 transformation matrix";
        public override IGH_Goo Duplicate() => new GH_Transform(m_value);
        public override string ToString() => m_value.IsIdentity ? "Identity Transform" : "Transform";

        public override bool CastFrom(object source)
        {
            var s = Prim.Unwrap(source);
            if (s is Transform t) { m_value = t; return true; }
            return false;
        }
    }
}
