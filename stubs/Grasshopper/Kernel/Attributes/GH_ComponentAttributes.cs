// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_ComponentAttributes, the default layout and drawing of a component on the canvas. Not Grasshopper's code.
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>
    /// A component drawn as a capsule: inputs stacked on the left, outputs on the right, the
    /// nickname in the middle and the message underneath. The Pivot is the centre of the body.
    /// </summary>
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        public const float ParamHeight = 20f;

        public GH_ComponentAttributes(IGH_Component owner) : base(owner)
        {
            foreach (var p in owner.Params) p.Attributes = new GH_LinkedParamAttributes(p, this);
        }

        private static float ColumnWidth(System.Collections.Generic.IEnumerable<IGH_Param> ps)
        {
            var list = ps.ToList();
            if (list.Count == 0) return 0;
            return Math.Max(20f, list.Max(p => GH_FontServer.StringWidth(p.NickName, GH_FontServer.Standard)) + 10f);
        }

        protected override void Layout()
        {
            var ins = Owner.Params.Input;
            var outs = Owner.Params.Output;
            float inW = ColumnWidth(ins);
            float outW = ColumnWidth(outs);
            float bodyW = Math.Max(24f, GH_FontServer.StringWidth(Owner.NickName, GH_FontServer.Standard) + 8f);
            float h = Math.Max(Math.Max(ins.Count, outs.Count) * ParamHeight, 2 * ParamHeight) + 6f;
            var body = new RectangleF(Pivot.X - bodyW / 2f, Pivot.Y - h / 2f, bodyW, h);
            Bounds = new RectangleF(body.X - inW, body.Y, inW + bodyW + outW, h);
            LayoutColumn(ins.Select(p => p.Attributes).ToList(), Bounds.X, inW);
            LayoutColumn(outs.Select(p => p.Attributes).ToList(), body.Right, outW);
        }

        /// <summary>Stacks parameter boxes evenly over the height of the component.</summary>
        private void LayoutColumn(System.Collections.Generic.List<IGH_Attributes> atts, float x, float width)
        {
            if (atts.Count == 0) return;
            float step = (Bounds.Height - 6f) / atts.Count;
            for (int i = 0; i < atts.Count; i++)
            {
                var r = new RectangleF(x, Bounds.Y + 3f + i * step, width, step);
                atts[i].Pivot = new PointF(r.X + r.Width / 2f, r.Y + r.Height / 2f);
                atts[i].Bounds = r;
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            switch (channel)
            {
                case GH_CanvasChannel.Wires:
                    RenderIncomingWires(graphics);
                    break;
                case GH_CanvasChannel.Objects:
                    RenderComponentCapsule(graphics);
                    break;
            }
        }

        /// <summary>Draws a wire from every source into every input grip.</summary>
        protected void RenderIncomingWires(Graphics graphics)
        {
            foreach (var input in Owner.Params.Input)
                foreach (var src in input.Sources)
                {
                    var sel = Selected || (src.Attributes?.GetTopLevel?.Selected ?? false);
                    using (var pen = new Pen(sel ? Color.FromArgb(90, 200, 60) : Color.FromArgb(120, 120, 120), 2f))
                        GH_GraphicsUtil.RenderWire(graphics, src.Attributes.OutputGrip, input.Attributes.InputGrip, pen);
                }
        }

        /// <summary>The palette that shows the owner's state.</summary>
        protected GH_Palette StatePalette()
        {
            if (Owner.Locked) return GH_Palette.Locked;
            switch (Owner.RuntimeMessageLevel)
            {
                case GH_RuntimeMessageLevel.Error: return GH_Palette.Error;
                case GH_RuntimeMessageLevel.Warning: return GH_Palette.Warning;
                default: return Owner.Hidden ? GH_Palette.Hidden : GH_Palette.Normal;
            }
        }

        /// <summary>Draws the capsule, the parameter names, the nickname and the message.</summary>
        protected void RenderComponentCapsule(Graphics graphics)
        {
            var palette = StatePalette();
            using (var cap = GH_Capsule.CreateCapsule(Bounds, palette, 6, 4))
                cap.Render(graphics, Selected, Owner.Locked, Owner.Hidden);
            GH_Capsule.PaletteColours(palette, out _, out var edge, out var text);
            using (var pen = new Pen(Color.FromArgb(100, edge), 1f))
            {
                foreach (var p in Owner.Params)
                {
                    var r = p.Attributes.Bounds;
                    GH_GraphicsUtil.RenderCenteredText(graphics, p.NickName, GH_FontServer.Standard, text, p.Attributes.Pivot);
                    float x = p.Attributes.HasInputGrip ? r.Right : r.Left;
                    graphics.DrawLine(pen, x, r.Top, x, r.Bottom);
                    var grip = p.Attributes.HasInputGrip ? p.Attributes.InputGrip : p.Attributes.OutputGrip;
                    graphics.FillEllipse(Brushes.White, grip.X - 3, grip.Y - 3, 6, 6);
                    graphics.DrawEllipse(Pens.Black, grip.X - 3, grip.Y - 3, 6, 6);
                }
            }
            GH_GraphicsUtil.RenderCenteredText(graphics, Owner.NickName, GH_FontServer.Standard, text, Pivot);
            if (!string.IsNullOrEmpty(Owner.Message))
                GH_GraphicsUtil.RenderCenteredText(graphics, Owner.Message, GH_FontServer.Standard, Color.Black,
                    new PointF(Pivot.X, Bounds.Bottom + 8f));
        }
    }

    /// <summary>The attributes of a parameter that belongs to a component: laid out by the component.</summary>
    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param owner, IGH_Attributes parent) : base(owner)
        {
            Parent = parent;
        }

        public override bool HasInputGrip => Owner.Kind == GH_ParamKind.input;
        public override bool HasOutputGrip => Owner.Kind == GH_ParamKind.output;

        public override bool Selected
        {
            get { return Parent?.Selected ?? false; }
            set { if (Parent != null) Parent.Selected = value; }
        }

        /// <summary>The component places the parameter; nothing to do on its own.</summary>
        protected override void Layout() { }
    }

    /// <summary>The attributes of a free-standing parameter: a small capsule with its nickname.</summary>
    public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }

        public override bool HasInputGrip => true;
        public override bool HasOutputGrip => true;

        protected override void Layout()
        {
            float w = Math.Max(50f, GH_FontServer.StringWidth(Owner.NickName, GH_FontServer.Standard) + 16f);
            Bounds = new RectangleF(Pivot.X - w / 2f, Pivot.Y - 10f, w, 20f);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
            {
                foreach (var src in Owner.Sources)
                    using (var pen = new Pen(Color.FromArgb(120, 120, 120), 2f))
                        GH_GraphicsUtil.RenderWire(graphics, src.Attributes.OutputGrip, InputGrip, pen);
            }
            else if (channel == GH_CanvasChannel.Objects)
            {
                var palette = Owner.Locked ? GH_Palette.Locked
                    : Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error ? GH_Palette.Error
                    : Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning ? GH_Palette.Warning : GH_Palette.Normal;
                using (var cap = GH_Capsule.CreateTextCapsule(Bounds, Bounds, palette, Owner.NickName, 4, 0))
                    cap.Render(graphics, Selected, Owner.Locked, false);
            }
        }
    }
}
