/*
 * Custom capsule look for a component: a gray rounded body with a logo, rounded parameter slots
 * with their names, the component name above and its message below. Double-clicking resets the
 * owner's authorization before the usual double-click handling runs.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace GallaVan
{
    public class MuQ_Att1 : MuQ_CapsuleAttribute
    {
        private MuQ_Component owner;

        /// <summary>
        /// Dashed 1.5-unit dark slate pen, 2 units on and 1 off.
        /// </summary>
        public Pen FEWirePen = new Pen(Color.DarkSlateGray, 1.5f)
        {
            DashStyle = DashStyle.Dash,
            DashPattern = new[] {2f, 1f}
        };

        public MuQ_Att1(MuQ_Component _owner)
            : base(_owner)
        {
            owner = _owner;
            // Overrides the base capsule brushes: light gray for AtBrush, a gray fill, and cadet
            // blue when selected.
            AtBrush.Color = Color.LightGray;
            FillerBrush = Brushes.Gray;
            SelectedBrush = Brushes.CadetBlue;
        }

        public override float ParamSlide
        {
            get { return 7f; }
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Runs before the base handler on every double-click, whatever the base then does.
            owner.ResetAuth();
            return base.RespondToMouseDoubleClick(sender, e);
        }

        internal override void RenderCapsule(Graphics graphics)
        {
            // The body is filled with 4-unit rounded corners, then the logo is drawn, then the
            // parameter slots are drawn over both.
            graphics.FillPath(CurrentBrush, RoundedBounds(4f));
            DrawLogo(graphics);
            var corner = 2f;
            var textOffset = 3f;
            foreach (IGH_Param param in Owner.Params)
            {
                RectangleF paramBounds = param.Attributes.Bounds;
                // Each slot is the parameter's bounds shrunk by 2 on every side, with 2-unit
                // corner radii.
                paramBounds.Inflate(-2f, -2f);
                var path = CreateRoundedPath(paramBounds, corner, corner, corner, corner);
                graphics.FillPath(CurrentBrush, path);
                // Inputs, which have an input grip, use the left text helper at the pivot and
                // outputs use the right one, both with a 3-unit offset.
                if (param.Attributes.HasInputGrip)
                    DrawTextLeft(graphics, param.Name, param.Attributes.Pivot, textOffset);
                else
                    DrawTextRight(graphics, param.Name, param.Attributes.Pivot, textOffset);
            }

            // The name sits 5 units above the top edge, and the message 5 units below the bottom
            // edge only when it is not empty.
            DrawTextCenter(graphics, Comp.Name, new PointF(Center.X, Bounds.Top - 5), Color.DimGray);
            if (Comp.Message != "")
                DrawTextCenter(graphics, Comp.Message, new PointF(Center.X, Bounds.Bottom + 5), Color.DimGray);
        }

        /// <summary>
        /// The object initializer runs after the constructor, so the final pen is black, width 1,
        /// dotted 1 on and 1 off; the translucent white and width 2 never take effect.
        /// </summary>
        public static Pen SelectedPen = new Pen(Color.FromArgb(100, 255, 255, 255), 2f)
        {
            Color = Color.Black, Width = 1f, DashStyle = DashStyle.Dot, DashPattern = new[] {1f, 1f}
        };
    }
}
