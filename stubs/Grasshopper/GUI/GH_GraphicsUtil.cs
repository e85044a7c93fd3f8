// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: canvas drawing helpers (GH_GraphicsUtil), mouse events on the canvas (GH_CanvasMouseEvent) and GH_FadeAnimation. Not Grasshopper's code.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Grasshopper.GUI
{
    public static class GH_GraphicsUtil
    {
        /// <summary>Draws the text with its centre at the point.</summary>
        public static void RenderCenteredText(Graphics graphics, string text, Font font, Color colour, PointF center)
        {
            if (string.IsNullOrEmpty(text) || graphics == null) return;
            var size = graphics.MeasureString(text, font);
            using (var brush = new SolidBrush(colour))
                graphics.DrawString(text, font, brush, center.X - size.Width / 2f, center.Y - size.Height / 2f);
        }

        /// <summary>Draws a wire (a horizontal-tangent bezier) from an output grip to an input grip.</summary>
        public static void RenderWire(Graphics graphics, PointF from, PointF to, Pen pen)
        {
            float dx = Math.Max(20f, Math.Abs(to.X - from.X) * 0.5f);
            graphics.DrawBezier(pen, from, new PointF(from.X + dx, from.Y), new PointF(to.X - dx, to.Y), to);
        }
    }

    /// <summary>A mouse event in canvas coordinates.</summary>
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(PointF canvasLocation, MouseButtons button) : this(canvasLocation, button, 1) { }

        public GH_CanvasMouseEvent(PointF canvasLocation, MouseButtons button, int clicks)
        {
            CanvasLocation = canvasLocation;
            Button = button;
            Clicks = clicks;
        }

        public PointF CanvasLocation { get; }
        public float CanvasX => CanvasLocation.X;
        public float CanvasY => CanvasLocation.Y;
        public MouseButtons Button { get; }
        public int Clicks { get; }
    }

    /// <summary>A fade over a duration (seconds); the plug-in only makes one.</summary>
    public class GH_FadeAnimation
    {
        public GH_FadeAnimation(float duration) { Duration = duration; }

        public float Duration { get; }
    }
}
