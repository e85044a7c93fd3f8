/*
 * Two canvas attribute styles for MuQ components built on MuQ_CapsuleAttribute. MuQ_Att1 paints a
 * rounded capsule with the logo, and a rounded pad with a name label for each parameter. It writes
 * the component name above the box and any message below it. It also calls the owner's ResetAuth
 * on double click before the default handling. MuQ_Att2 only fills its rounded bounds in gray.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security;

namespace MuQ
{
    public class MuQ_Att1 : MuQ_CapsuleAttribute
    {
        MuQ_Component owner;
        /// <summary>
        /// The initializer overrides the constructor's colour and width, so the pen ends up as a
        /// one-unit black dotted line.
        /// </summary>
        public static Pen SelectedPen = new Pen(Color.FromArgb(100, 255, 255, 255), 2)
        {

            Color = Color.Black,
            Width = 1,
            DashStyle = DashStyle.Dot ,
            DashPattern = new float[] { 1,1 }
        };
        /// <summary>
        /// DashPattern values scale with the pen width, giving dashes 2 widths long with 1-width
        /// gaps.
        /// </summary>
        public Pen FEWirePen = new Pen(Color.DarkSlateGray, 1.5f)
        {
           DashStyle = DashStyle.Dash,
           DashPattern = new float[] { 2,1} 
        };
        public MuQ_Att1(MuQ_Component _owner) : base(_owner) 
        {
            owner = _owner;
            AtBrush.Color = Color.LightGray;
            FillerBrush = Brushes.Gray;
            SelectedBrush = Brushes.CadetBlue;
        }

        public override float ParamSlide => 7;

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // ResetAuth runs before the base handler, so it happens on every double click
            // regardless of what the base does.
            owner.ResetAuth();
            return base.RespondToMouseDoubleClick(sender, e);
        }


        internal override void RenderCapsule(Graphics graphics)
        {

            // The body is filled first so the logo, pads and labels are painted on top of it.
            graphics.FillPath(CurrentBrush, RoundedBounds(4f));
            DrawLogo(graphics);



            float rounding = 2.0f;
            float offset = 3.0f;


            foreach (var item in Owner.Params)
            {
                RectangleF parambounds = item.Attributes.Bounds;
                // Shrinking each param's bounds by 2 on every side leaves a gap between
                // neighbouring pads. For example, a 20-unit-high param becomes a 16-unit pad.
                parambounds.Inflate(-2, -2);
                using (var path = CreateRoundedPath(parambounds,
                    rounding, rounding, rounding, rounding))
                    graphics.FillPath(CurrentBrush, path);


                // Params with an input grip get their name drawn to the left of the pivot, the
                // others to the right, each 3 units away.
                if (item.Attributes.HasInputGrip) DrawTextLeft(graphics, item.Name, item.Attributes.Pivot, offset);
                else DrawTextRight(graphics, item.Name, item.Attributes.Pivot, offset);

            };

            // The name sits 5 units above the box and the message 5 units below it, both centred
            // on the capsule.
            DrawTextCenter(graphics, Comp.Name, new PointF(Center.X, Bounds.Top - 5), Color.DimGray);
            if (Comp.Message != "") DrawTextCenter(graphics, Comp.Message, new PointF(Center.X, Bounds.Bottom + 5), Color.DimGray);
        }


    }
    public class MuQ_Att2 : MuQ_CapsuleAttribute
    {
        public MuQ_Att2(MuQ_Component _owner) : base(_owner)
        {
        }

        internal override void RenderCapsule(Graphics graphics)
        {
            graphics.FillPath(Brushes.Gray, RoundedBounds(4f));
        }
    }
}
