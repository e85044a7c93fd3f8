/*
 * Custom canvas attributes for a MuQ_Registry_Component that can add a push button above the
 * component body. Layout stretches the bounds upward for the button when the owner is a controller
 * with a positive Bonus. Render draws a row of CLayer + 1 dots on the wires channel, then the
 * button capsule and, when zoomed in, the Bonus number. A press inside the button sets Activate
 * and re-solves the owner; the release clears it and re-solves again, so the owner sees one solve
 * with Activate true and one with it false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using MuQ;

namespace MuQ
{
    public class AttButt : GH_ComponentAttributes
    {

        /// <summary>
        /// The three modes are indexed 0 to 2 in the same order as Resetdescription.
        /// </summary>
        public static readonly List<string> Controls = new List<string>() { "Edge State", "Reset"
            , "Run (Add-Hold)" };

        public bool _activate;
        private RectangleF bound_base;

        private RectangleF bound_this;

        public Rectangle ButtonBounds;

        public bool Reset;

        public const string Resetdescription = "Control Parameter which could be used for  reset or holding  add key..\n" +
                                               "   0: Edge State → Ready to add frame via Add_Frame button \n" +
                                               "   1: Reset → Clearing all saved key frames from memory\n" +
                                               "   2: Hold → Adding frame in each iteration";

        private int buttonGap = 5;
        private readonly MuQ_Registry_Component Comp;

        private PointF textCenter = new PointF(0f, 0f);
        private GH_FadeAnimation anim = new GH_FadeAnimation(1f);

        private bool ShowsButton;
        private bool _unactivate = false;
        private int buttonHeight = 22;

        public AttButt( MuQ_Registry_Component owner ) : base(owner)
        {
            Comp = owner;
        }

        public bool Activate { get; private set; }

        protected override void Layout( )
        {
            base.Layout();
            // The button and bonus text appear only when both conditions hold; otherwise
            // ButtonBounds stays empty and the bounds keep their base size.
            ShowsButton = Comp.IsController && Comp.Bonus > 0;
            // rise = 22 + 5 = 27. Bounds grow upward by 27: a 22-unit button plus a 5-unit gap above
            // the body.
            int rise = (buttonHeight + buttonGap);
            bound_base = Bounds;
            bound_this = bound_base;
            if (!ShowsButton) { ButtonBounds = Rectangle.Empty; return; }
            // With a body at Y = 100 and height 60, bound_this becomes Y = 73 and height 87.
            bound_this.Height = bound_base.Height + rise;
            bound_this.Y -= rise;
            ButtonBounds = Rectangle.Round(bound_this);

            // The button keeps only the top 22 units, Y = 73 to 95 in that example, which leaves
            // the 5-unit gap above the body at 100.
            ButtonBounds.Height = buttonHeight;
            ButtonBounds.Y = (int)bound_base.Top - rise;
            this.Bounds = bound_this;
        
            // The bonus number is centred horizontally and sits 15 units below the top of the
            // body, not of the button.
            textCenter.X = bound_base.X + (bound_base.Width / 2);
            textCenter.Y = bound_base.Y + 15;
        
        }

        static readonly Color bonusColor = Color.FromArgb(35, 104, 125);

        static readonly Pen bonusPen = new Pen(bonusColor, 1f);

        protected override void Render( GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel )
        {

            if (channel != GH_CanvasChannel.Wires)
            {
                base.Render(canvas, graphics, channel);
                return;
            }

            // Bounds are shrunk back to the body for the wires channel, then restored after
            // base.Render so the enlarged area still counts for hits and selection.
            this.Bounds = bound_base;
            // The loop is inclusive, so CLayer 2 gives three dots centred on the bottom edge at X
            // + 10, X + 17 and X + 24.
            for (int i = 0; i <= Comp.CLayer; i++)
            {
                FillCircle(bound_base.X + 10 + 7 * i, bound_base.Bottom, 2.5f, graphics, Brushes.Black);
            }

            base.Render(canvas, graphics, channel);
            this.Bounds = bound_this;
            if (!ShowsButton) return;

            GH_Capsule capsule = GH_Capsule.CreateTextCapsule(
                ButtonBounds, ButtonBounds, GH_Palette.Black, Comp.ButName, 3,
                (Activate || Comp.Live) ? 0 : 3 );
            capsule.Render(graphics, Selected, Owner.Locked, false);
            capsule.Dispose();

            // Below zoom 1 the bonus text is skipped, and the ring around it needs zoom above 1.5.
            if (!(canvas.Viewport.Zoom > 1.0f)) return;

            GH_GraphicsUtil.RenderCenteredText(graphics, Comp.Bonus.ToString(), GH_FontServer.Small, bonusColor, textCenter);

            if (canvas.Viewport.Zoom > 1.5)
                DrawCircle(textCenter, 6.5f, graphics, bonusPen);
        }

        private void FillCircle( float x, float y, float r, Graphics g, Brush b )
        {
            g.FillEllipse(b, x - r, y - r, r * 2, r * 2);
        }

        private void DrawCircle( PointF c, float r, Graphics g, Pen p )
        {
            g.DrawEllipse(p, c.X - r, c.Y - r, r * 2, r * 2);
        }

        public override GH_ObjectResponse RespondToMouseDown(
            GH_Canvas sender,
            GH_CanvasMouseEvent e )
        {
            // Canvas coordinates are truncated to ints to match the integer ButtonBounds.
            var here = new Point((int)e.CanvasX, (int)e.CanvasY);

            if (e.Button == MouseButtons.Left && ButtonBounds.Contains(here))
            {
                _activate = true;
                Activate = true;
                Owner.ExpireSolution(true);
                sender.Refresh();
                // Capture keeps the mouse on this object, so the matching mouse-up comes here even
                // if the pointer leaves the button.
                return GH_ObjectResponse.Capture;
            }

            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp( GH_Canvas sender, GH_CanvasMouseEvent e )
        {
            _unactivate = true;
            // Only a release that follows a press on the button triggers the second solve; other
            // releases go to the base handler.
            if (Activate)
            {
                Activate = false;
                Owner.ExpireSolution(true);
                sender.Refresh();
                return GH_ObjectResponse.Release;
            }

            return base.RespondToMouseUp(sender, e);
        }

        internal class AttMethods
        {
        }
    }
}
