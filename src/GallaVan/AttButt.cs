/*
 * Adds a push button above a Grasshopper component and draws small status marks around it. Layout
 * grows the component's bounds upward to make room for the button, but only when the owner is a
 * controller with a positive Bonus. Render draws the button, the layer dots and the Bonus count on
 * the wire channel. The mouse handlers set Activate on press and clear it on release, expiring the
 * owner's solution each time, so every click gives one solve with Activate true and one with it
 * false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace GallaVan
{
    public class AttButt : GH_ComponentAttributes
    {
        public bool _activate;
        /// <summary>
        /// Component body bounds as computed by the base layout, before the button strip is added;
        /// Render puts Bounds back to this while drawing wires.
        /// </summary>
        private RectangleF bound_base;
        /// <summary>
        /// Body bounds plus the button strip on top; equal to bound_base when no button is shown.
        /// </summary>
        private RectangleF bound_this;
        /// <summary>
        /// Button rectangle in canvas coordinates; it is empty when hidden, so the mouse-down hit
        /// test never matches.
        /// </summary>
        public Rectangle ButtonBounds;
        public bool Reset;

        public const string Resetdescription =
            "Control Parameter which could be used for  reset or holding  add key..\n" +
            "   0: Edge State → Ready to add frame via Add_Frame button \n" +
            "   1: Reset → Clearing all saved key frames from memory\n" +
            "   2: Hold → Adding frame in each iteration";

        private MuQ_Registry_Component Comp;
        private bool ShowsButton;
        private PointF textCenter = new PointF(0f, 0f);
        private GH_FadeAnimation anim = new GH_FadeAnimation(1f);
        private bool _unactivate;
        private readonly int buttonGap = 5;
        private readonly int buttonHeight = 22;

        public static readonly List<string> Controls = new List<string> {"Edge State", "Reset", "Run (Add-Hold)"};

        public AttButt(MuQ_Registry_Component owner)
            : base(owner)
        {
            Comp = owner;
        }

        public bool Activate { get; private set; }

        protected override void Layout()
        {
            base.Layout();
            // Recomputed on every layout, so the button appears or disappears as the owner's
            // controller flag or Bonus changes.
            ShowsButton = Comp.IsController && Comp.Bonus > 0;
            // The strip is the button height plus the gap below it: 22 + 5 = 27 units.
            var rise = buttonHeight + buttonGap;
            bound_base = Bounds;
            bound_this = bound_base;
            if (!ShowsButton)
            {
                ButtonBounds = Rectangle.Empty;
                return;
            }
            // Example: a body at Y 100 with height 60 becomes Y 73 with height 87; the button
            // spans Y 73 to 95 and the 5-unit gap runs to 100.
            bound_this.Height = bound_base.Height + rise;
            bound_this.Y = bound_this.Y - rise;
            ButtonBounds = Rectangle.Round(bound_this);
            ButtonBounds.Height = buttonHeight;
            // Button Y is the body top truncated to an integer minus 27, so it sits directly above
            // the gap.
            ButtonBounds.Y = (int) bound_base.Top - rise;
            Bounds = bound_this;
            // The Bonus number is centred horizontally on the body, 15 units below its top edge.
            textCenter.X = bound_base.X + bound_base.Width / 2;
            textCenter.Y = bound_base.Y + 15;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // All custom drawing happens on the wire channel; other channels use the base
            // rendering unchanged.
            if (channel != GH_CanvasChannel.Wires)
            {
                base.Render(canvas, graphics, channel);
                return;
            }

            // Bounds is narrowed to the body while the base draws the wires, then widened again so
            // the object's bounds include the button for the rest of the frame.
            Bounds = bound_base;
            // Draws CLayer + 1 dots along the bottom edge, 7 units apart and starting 10 units in;
            // CLayer 2 gives dots at X + 10, 17 and 24.
            for (var i = 0; i <= Comp.CLayer; i++)
                FillCircle(bound_base.X + 10 + 7 * i, bound_base.Bottom, 2.5f, graphics, Brushes.Black);
            base.Render(canvas, graphics, channel);

            Bounds = bound_this;
            if (!ShowsButton)
                return;
            // Highlight is 0 while the button is held or the owner is Live, and 3 otherwise, so
            // the capsule looks pressed in those states.
            GH_Capsule capsule = GH_Capsule.CreateTextCapsule(ButtonBounds, ButtonBounds,
                GH_Palette.White, Comp.ButName, 3, Activate || Comp.Live ? 0 : 3);
            capsule.Render(graphics, Selected, Owner.Locked, false);
            capsule.Dispose();
            // The Bonus number appears only above zoom 1, and its ring only above zoom 1.5.
            if (!(canvas.Viewport.Zoom > 1f))
                return;
            GH_GraphicsUtil.RenderCenteredText(graphics, Comp.Bonus.ToString(),
                GH_FontServer.Small, bonusColor, textCenter);
            if (canvas.Viewport.Zoom > 1.5)
                DrawCircle(textCenter, 6.5f, graphics, bonusPen);
        }

        private void FillCircle(float x, float y, float r, Graphics g, Brush b)
        {
            g.FillEllipse(b, x - r, y - r, r * 2f, r * 2f);
        }

        private void DrawCircle(PointF c, float r, Graphics g, Pen p)
        {
            g.DrawEllipse(p, c.X - r, c.Y - r, r * 2f, r * 2f);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only a left press inside ButtonBounds is handled here; anything else goes to the
            // base, including every press while the button is hidden.
            if (e.Button != MouseButtons.Left ||
                !ButtonBounds.Contains(new Point((int) e.CanvasX, (int) e.CanvasY)))
                return base.RespondToMouseDown(sender, e);
            _activate = true;
            Activate = true;
            // Expiring with recompute makes the owner solve at once while Activate is true.
            Owner.ExpireSolution(true);
            sender.Refresh();
            // Capturing the mouse routes the matching mouse-up back here even if it is released
            // outside the button.
            return GH_ObjectResponse.Capture;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            _unactivate = true;
            // A release that does not follow a button press is passed on untouched.
            if (!Activate)
                return base.RespondToMouseUp(sender, e);
            Activate = false;
            // Second solution, now with Activate false, which completes the true-then-false pair
            // for the click.
            Owner.ExpireSolution(true);
            sender.Refresh();
            return GH_ObjectResponse.Release;
        }

        private static readonly Color bonusColor = Color.FromArgb(35, 104, 125);
        private static readonly Pen bonusPen = new Pen(bonusColor, 1f);

        internal class AttMethods
        {
        }
    }
}
