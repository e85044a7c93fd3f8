// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_Attributes<T>, the base of an object's canvas attributes (bounds, pivot, grips, selection, layout, render and mouse hooks). Not Grasshopper's code.
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    public abstract class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        private RectangleF m_bounds;
        private PointF m_pivot;
        private bool m_layoutValid;

        protected GH_Attributes(T owner)
        {
            Owner = owner;
        }

        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public IGH_Attributes Parent { get; set; }
        public IGH_Attributes GetTopLevel => Parent == null ? this : Parent.GetTopLevel;
        public bool IsTopLevel => Parent == null;

        public virtual RectangleF Bounds
        {
            get { return m_bounds; }
            set { m_bounds = value; }
        }

        public virtual PointF Pivot
        {
            get { return m_pivot; }
            set { m_pivot = value; }
        }

        public virtual bool Selected { get; set; }

        public virtual bool HasInputGrip => false;
        public virtual bool HasOutputGrip => false;
        public virtual PointF InputGrip => new PointF(Bounds.Left, (Bounds.Top + Bounds.Bottom) / 2f);
        public virtual PointF OutputGrip => new PointF(Bounds.Right, (Bounds.Top + Bounds.Bottom) / 2f);

        /// <summary>"Parent\Name", e.g. "Gradient\Colour" for a parameter of the Gradient object.</summary>
        public string PathName => (Parent == null ? "" : Parent.PathName + "\\") + Owner.Name;

        public void ExpireLayout() => m_layoutValid = false;

        /// <summary>Runs Layout (again, if it was expired).</summary>
        public void PerformLayout()
        {
            Layout();
            m_layoutValid = true;
        }


        /// <summary>Computes Bounds (and, for components, the parameters' bounds) from the Pivot.</summary>
        protected virtual void Layout()
        {
            var size = new SizeF(50, 20);
            Bounds = new RectangleF(Pivot, size);
        }

        public virtual bool IsPickRegion(PointF point) => Bounds.Contains(point);

        /// <summary>Draws the object on the canvas's graphics, as the canvas does channel by channel.</summary>
        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
        {
            if (!m_layoutValid) PerformLayout();
            Render(canvas, canvas.Graphics, channel);
        }

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }
}
