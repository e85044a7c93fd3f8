// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_Canvas (the editor surface: a document, a viewport, a Graphics to draw on, rendering objects to bitmaps and passing mouse events to them) and GH_Viewport. Not Grasshopper's code.
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    /// <summary>The canvas view transform; only the zoom factor matters here.</summary>
    public class GH_Viewport
    {
        public float Zoom { get; set; } = 1f;
    }

    public class GH_Canvas
    {
        private static readonly GH_CanvasChannel[] s_channels =
            { GH_CanvasChannel.Groups, GH_CanvasChannel.Wires, GH_CanvasChannel.Objects, GH_CanvasChannel.Overlay };

        private IGH_Attributes m_captured;

        public GH_Canvas() : this(new GH_Document()) { }

        public GH_Canvas(GH_Document document)
        {
            Document = document;
        }

        public GH_Document Document { get; set; }
        public GH_Viewport Viewport { get; } = new GH_Viewport();

        /// <summary>What the canvas draws on while it renders; attributes draw here.</summary>
        public Graphics Graphics { get; set; }

        /// <summary>The back colour of the canvas.</summary>
        public Color BackColor { get; set; } = Color.FromArgb(212, 208, 200);

        /// <summary>How many times the canvas was asked to repaint.</summary>
        public int RefreshCount { get; private set; }

        /// <summary>Repaints: when a Graphics is set, the whole document is drawn on it again.</summary>
        public void Refresh()
        {
            RefreshCount++;
            if (Graphics != null && Document != null) RenderDocument(Graphics);
        }

        /// <summary>Lays out and draws every document object on the graphics, channel by channel.</summary>
        public void RenderDocument(Graphics graphics)
        {
            var old = Graphics;
            Graphics = graphics;
            try
            {
                var objs = Document.Objects.ToList();
                foreach (var o in objs) o.Attributes.PerformLayout();
                foreach (var ch in s_channels)
                    foreach (var o in objs) o.Attributes.RenderToCanvas(this, ch);
            }
            finally { Graphics = old; }
        }

        /// <summary>
        /// Lays out one object's attributes and renders them to a new bitmap the way the canvas
        /// draws them (groups, wires, objects, overlay channels), at the viewport zoom, with a
        /// margin around the object (and its parameters' bounds).
        /// </summary>
        public Bitmap RenderObject(IGH_DocumentObject obj)
        {
            var att = obj.Attributes;
            att.PerformLayout();
            var bounds = ObjectBounds(obj);
            bounds.Inflate(20, 20);
            float zoom = Viewport.Zoom <= 0 ? 1f : Viewport.Zoom;
            int w = Math.Max(1, (int)Math.Ceiling(bounds.Width * zoom));
            int h = Math.Max(1, (int)Math.Ceiling(bounds.Height * zoom));
            var bmp = new Bitmap(w, h);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(BackColor);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.ScaleTransform(zoom, zoom);
                g.TranslateTransform(-bounds.X, -bounds.Y);
                var old = Graphics;
                Graphics = g;
                try
                {
                    foreach (var ch in s_channels) att.RenderToCanvas(this, ch);
                }
                finally { Graphics = old; }
            }
            return bmp;
        }

        /// <summary>The object's bounds joined with its parameters' bounds.</summary>
        public static RectangleF ObjectBounds(IGH_DocumentObject obj)
        {
            var b = obj.Attributes.Bounds;
            if (obj is IGH_Component c)
                foreach (var p in c.Params)
                    if (p.Attributes.Bounds.Width > 0 || p.Attributes.Bounds.Height > 0)
                        b = RectangleF.Union(b, p.Attributes.Bounds);
            return b;
        }

        /// <summary>The top-most document object whose attributes contain the canvas point.</summary>
        public IGH_Attributes PickAttributes(PointF point)
        {
            if (Document == null) return null;
            foreach (var o in Document.Objects.Reverse())
            {
                o.Attributes.PerformLayout();
                if (o.Attributes.IsPickRegion(point)) return o.Attributes;
            }
            return null;
        }

        /// <summary>A mouse press: goes to the object under the point; Capture makes it receive the release too.</summary>
        public GH_ObjectResponse SendMouseDown(GH_CanvasMouseEvent e)
        {
            var att = PickAttributes(e.CanvasLocation);
            if (att == null) return GH_ObjectResponse.Ignore;
            var r = att.RespondToMouseDown(this, e);
            m_captured = r == GH_ObjectResponse.Capture ? att : null;
            return r;
        }

        /// <summary>A mouse release: goes to the capturing object, else to the object under the point.</summary>
        public GH_ObjectResponse SendMouseUp(GH_CanvasMouseEvent e)
        {
            var att = m_captured ?? PickAttributes(e.CanvasLocation);
            m_captured = null;
            return att == null ? GH_ObjectResponse.Ignore : att.RespondToMouseUp(this, e);
        }

        public GH_ObjectResponse SendMouseDoubleClick(GH_CanvasMouseEvent e)
        {
            var att = PickAttributes(e.CanvasLocation);
            return att == null ? GH_ObjectResponse.Ignore : att.RespondToMouseDoubleClick(this, e);
        }
    }
}
