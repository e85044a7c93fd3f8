// Stand-in for RhinoCommon (Rhino's SDK), which no registry serves: CommonObject (with FromJSON
// reading this stand-in's own surface format), GeometryBase, TextDot and Point. Not Rhino's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Runtime
{
    public abstract class CommonObject
    {
        public virtual bool IsValid => true;

        /// <summary>
        /// Reads an object from a flat key/value table. Supported: "class":"NurbsSurface" with
        /// "degreeU", "degreeV", "countU", "countV" and "points" ("x y z;x y z;...", u-major,
        /// index = iu*countV + iv); knots are clamped uniform and the domain is [0,1]x[0,1].
        /// Returns null for anything else.
        /// </summary>
        public static CommonObject FromJSON(Dictionary<string, string> jsonDictionary)
        {
            if (jsonDictionary == null) return null;
            if (!jsonDictionary.TryGetValue("class", out var cls)) return null;
            if (cls.Trim() != "NurbsSurface") return null;
            int du = int.Parse(jsonDictionary["degreeU"].Trim(), CultureInfo.InvariantCulture);
            int dv = int.Parse(jsonDictionary["degreeV"].Trim(), CultureInfo.InvariantCulture);
            int cu = int.Parse(jsonDictionary["countU"].Trim(), CultureInfo.InvariantCulture);
            int cv = int.Parse(jsonDictionary["countV"].Trim(), CultureInfo.InvariantCulture);
            var pts = jsonDictionary["points"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim()).Where(s => s.Length > 0)
                .Select(s =>
                {
                    var c = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                             .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    return new Point3d(c[0], c.Length > 1 ? c[1] : 0, c.Length > 2 ? c[2] : 0);
                }).ToArray();
            if (pts.Length != cu * cv) throw new FormatException($"NurbsSurface: expected {cu * cv} points, got {pts.Length}");
            var grid = new Point3d[cu, cv];
            for (int i = 0; i < cu; i++) for (int j = 0; j < cv; j++) grid[i, j] = pts[i * cv + j];
            return new NurbsSurface(du, dv, grid, NurbsCurve.ClampedUniformKnots(cu, du, 0, 1), NurbsCurve.ClampedUniformKnots(cv, dv, 0, 1));
        }
    }
}

namespace Rhino.Geometry
{
    public abstract class GeometryBase : Rhino.Runtime.CommonObject
    {
        public abstract bool Transform(Transform xform);
        public abstract GeometryBase Duplicate();

        /// <summary>Points whose box bounds the object (sampled for curved objects).</summary>
        internal abstract IEnumerable<Point3d> BoxPoints();

        public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));
        public bool Translate(double x, double y, double z) => Transform(Geometry.Transform.Translation(x, y, z));
        public bool Rotate(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) =>
            Transform(Geometry.Transform.Rotation(angleRadians, rotationAxis, rotationCenter));
        public bool Scale(double scaleFactor) => Transform(Geometry.Transform.Scale(Point3d.Origin, scaleFactor));

        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(BoxPoints());

        /// <summary>Box of the object measured in the plane's coordinates.</summary>
        public BoundingBox GetBoundingBox(Plane plane)
        {
            var to = Geometry.Transform.PlaneToPlane(plane, Plane.WorldXY);
            return new BoundingBox(BoxPoints().Select(p => to * p));
        }

        public BoundingBox GetBoundingBox(Transform xform) => new BoundingBox(BoxPoints().Select(p => xform * p));
    }

    /// <summary>A text label pinned to a point.</summary>
    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location) { Text = text; Point = location; }

        public string Text { get; set; }
        public Point3d Point { get; set; }
        public int FontHeight { get; set; } = 14;

        public override bool IsValid => Point.IsValid;
        public override bool Transform(Transform xform) { Point = xform * Point; return true; }
        public override GeometryBase Duplicate() => new TextDot(Text, Point) { FontHeight = FontHeight };
        internal override IEnumerable<Point3d> BoxPoints() { yield return Point; }
        public override string ToString() => $"TextDot \"{Text}\" at {Point}";
    }

    /// <summary>A point object (what the document stores for a baked point).</summary>
    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
        public override bool IsValid => Location.IsValid;
        public override bool Transform(Transform xform) { Location = xform * Location; return true; }
        public override GeometryBase Duplicate() => new Point(Location);
        internal override IEnumerable<Point3d> BoxPoints() { yield return Location; }
    }
}
