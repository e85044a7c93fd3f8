// Stand-in for RhinoCommon (Rhino's SDK), which no registry serves: the display pipeline the
// previews draw into. Every Draw* call is recorded in Drawn; when built on a Bitmap it also
// draws a plain top view (XY) of the geometry into it with System.Drawing. Also DisplayMaterial,
// DepthMode and a plain RhinoViewport. Not Rhino's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum DepthMode { Neutral = 0, AlwaysInFront = 1, AlwaysInBack = 2 }

    /// <summary>One recorded draw call: the method name, what was drawn, its colour and any text.</summary>
    public class DrawnItem
    {
        public string Method { get; internal set; }
        public object Geometry { get; internal set; }
        public Color Colour { get; internal set; }
        public string Text { get; internal set; }
        public override string ToString() => $"{Method} {Geometry} {Colour.Name} {Text}";
    }

    public class DisplayMaterial
    {
        public DisplayMaterial() : this(Color.White, 0.0) { }
        public DisplayMaterial(Color diffuse) : this(diffuse, 0.0) { }
        public DisplayMaterial(Color diffuse, double transparency) { Diffuse = diffuse; Transparency = transparency; }
        public Color Diffuse { get; set; }
        /// <summary>0 is opaque, 1 fully transparent.</summary>
        public double Transparency { get; set; }
    }

    public class RhinoViewport
    {
        public RhinoViewport() { }
        public string Name { get; set; } = "Top";
    }

    public class DisplayPipeline
    {
        readonly Bitmap target;
        readonly BoundingBox view;
        double scale = 1, offX, offY;

        /// <summary>Records draw calls only.</summary>
        public DisplayPipeline() { }

        /// <summary>Records draw calls and draws a top view of view's XY extent into target.</summary>
        public DisplayPipeline(Bitmap target, BoundingBox view)
        {
            this.target = target;
            this.view = view;
            if (target == null || !view.IsValid) return;
            const double margin = 8;
            double w = Math.Max(1e-9, view.Max.X - view.Min.X), h = Math.Max(1e-9, view.Max.Y - view.Min.Y);
            scale = Math.Min((target.Width - 2 * margin) / w, (target.Height - 2 * margin) / h);
            if (scale <= 0 || double.IsInfinity(scale)) scale = 1;
            offX = (target.Width - w * scale) / 2;
            offY = (target.Height - h * scale) / 2;
        }

        public readonly List<DrawnItem> Drawn = new List<DrawnItem>();
        /// <summary>
        /// No draw call in this stub reads DepthMode, so setting it changes nothing that is painted
        /// or recorded, unlike Rhino, where it decides whether later drawing shows in front of or
        /// behind other geometry.
        /// </summary>
        public DepthMode DepthMode { get; set; } = DepthMode.Neutral;

        void Record(string method, object geometry, Color colour, string text = null) =>
            Drawn.Add(new DrawnItem { Method = method, Geometry = geometry, Colour = colour, Text = text });

        PointF Screen(Point3d p) => target == null ? PointF.Empty :
            new PointF((float)(offX + (p.X - view.Min.X) * scale), (float)(target.Height - offY - (p.Y - view.Min.Y) * scale));

        void Paint(Action<Graphics> draw)
        {
            if (target == null || !view.IsValid) return;
            using (var g = Graphics.FromImage(target)) draw(g);
        }

        void PaintPolyline(IList<Point3d> pts, Color colour, int thickness)
        {
            if (pts.Count < 2) return;
            Paint(g =>
            {
                using (var pen = new Pen(colour, Math.Max(1, thickness)))
                    g.DrawLines(pen, pts.Select(Screen).ToArray());
            });
        }

        void PaintText(string text, Color fill, Color textColour, PointF at, bool centred)
        {
            Paint(g =>
            {
                try
                {
                    using (var font = new Font(FontFamily.GenericSansSerif, 8f))
                    {
                        var size = g.MeasureString(text ?? "", font);
                        var r = centred ? new RectangleF(at.X - size.Width / 2 - 2, at.Y - size.Height / 2 - 1, size.Width + 4, size.Height + 2)
                                        : new RectangleF(at.X, at.Y, size.Width + 4, size.Height + 2);
                        if (fill.A > 0) using (var b = new SolidBrush(fill)) g.FillRectangle(b, r);
                        using (var tb = new SolidBrush(textColour)) g.DrawString(text ?? "", font, tb, r.X + 2, r.Y + 1);
                    }
                }
                catch (Exception)
                {
                    // No usable font: mark the spot instead.
                    using (var b = new SolidBrush(fill.A > 0 ? fill : textColour)) g.FillRectangle(b, at.X - 3, at.Y - 3, 6, 6);
                }
            });
        }

        public void DrawCurve(Curve curve, Color color) => DrawCurve(curve, color, 1);
        public void DrawCurve(Curve curve, Color color, int thickness)
        {
            Record(nameof(DrawCurve), curve, color);
            if (curve != null) PaintPolyline(curve.SamplePoints(), color, thickness);
        }

        public void DrawLine(Line line, Color color) => DrawLine(line, color, 1);
        public void DrawLine(Line line, Color color, int thickness)
        {
            Record(nameof(DrawLine), line, color);
            PaintPolyline(new[] { line.From, line.To }, color, thickness);
        }
        public void DrawLine(Point3d from, Point3d to, Color color) => DrawLine(new Line(from, to), color, 1);

        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness)
        {
            var pts = polyline?.ToList() ?? new List<Point3d>();
            Record(nameof(DrawPolyline), new Polyline(pts), color);
            PaintPolyline(pts, color, thickness);
        }

        public void DrawPoint(Point3d point) => DrawPoint(point, Color.Black);
        public void DrawPoint(Point3d point, Color color)
        {
            Record(nameof(DrawPoint), point, color);
            Paint(g =>
            {
                var s = Screen(point);
                using (var b = new SolidBrush(color)) g.FillRectangle(b, s.X - 2, s.Y - 2, 5, 5);
            });
        }

        /// <summary>
        /// borderColor is ignored here: the dot is painted as a filled rectangle with text and no
        /// border, unlike Rhino, which outlines the dot in that colour.
        /// </summary>
        public void DrawDot(TextDot dot, Color fillColor, Color textColor, Color borderColor)
        {
            Record(nameof(DrawDot), dot, fillColor, dot?.Text);
            if (dot != null) PaintText(dot.Text, fillColor, textColor, Screen(dot.Point), true);
        }
        public void DrawDot(Point3d worldPosition, string text, Color dotColor, Color textColor)
        {
            Record(nameof(DrawDot), worldPosition, dotColor, text);
            PaintText(text, dotColor, textColor, Screen(worldPosition), true);
        }
        public void DrawDot(Point3d worldPosition, string text) => DrawDot(worldPosition, text, Color.Gray, Color.White);

        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified)
        {
            Record(nameof(Draw2dText), screenCoordinate, color, text);
            PaintText(text, Color.Transparent, color, new PointF((float)screenCoordinate.X, (float)screenCoordinate.Y), middleJustified);
        }
        public void Draw2dText(string text, Color color, Point3d worldCoordinate, bool middleJustified)
        {
            Record(nameof(Draw2dText), worldCoordinate, color, text);
            PaintText(text, Color.Transparent, color, Screen(worldCoordinate), middleJustified);
        }

        void PaintTriangles(IEnumerable<Point3d[]> triangles, Color colour)
        {
            Paint(g =>
            {
                using (var b = new SolidBrush(colour))
                    foreach (var t in triangles) g.FillPolygon(b, t.Select(Screen).ToArray());
            });
        }

        static Color Shade(DisplayMaterial m)
        {
            var c = m?.Diffuse ?? Color.Gray;
            int alpha = (int)Math.Round(255 * (1 - Math.Max(0, Math.Min(1, m?.Transparency ?? 0))));
            return Color.FromArgb(alpha, c.R, c.G, c.B);
        }

        public void DrawBrepShaded(Brep brep, DisplayMaterial material)
        {
            Record(nameof(DrawBrepShaded), brep, material?.Diffuse ?? Color.Gray);
            if (brep != null) PaintTriangles(brep.Triangles(), Shade(material));
        }

        public void DrawBrepWires(Brep brep, Color color) => DrawBrepWires(brep, color, 1);
        /// <summary>
        /// wireDensity is ignored and only the edge curves are painted, unlike Rhino, where the
        /// density also sets how many isocurves are drawn across the faces.
        /// </summary>
        public void DrawBrepWires(Brep brep, Color color, int wireDensity)
        {
            Record(nameof(DrawBrepWires), brep, color);
            if (brep != null) foreach (var e in brep.EdgeCurves()) PaintPolyline(e.SamplePoints(), color, 1);
        }

    }
}
