/*
 * Component that reports the shared licence state as a list of text lines. Its icon is redrawn
 * from the three auth layers each time it is read. A true boolean input resets the machine value
 * and restarts the handshake.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MuQ
{
    public class MuqAuthInfo : MuQ_Layer_Secure
    {
        /// <summary>
        /// Shows "--" until a reset through the input fills in the machine value.
        /// </summary>
        private string mac = "--";
        public MuqAuthInfo() : base("Auth Info", "Auth", "Reports auth parameters", null)
        { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.list);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // Clearing the icon cache makes Grasshopper read Icon again, so the layer drawing is
            // rebuilt.
            Menu_AppendItem(menu, "Icon Reset", (a, b) => DestroyIconCache());
        }
        /// <summary>
        /// Draws three rounded bars at x = 4, 12 and 20 (dx = (24 - 8) / 2 = 8), coloured by each
        /// layer's access. The top dot is white when Control is set, and the bottom dot is white
        /// when Feature is set.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Create a 24x24 bitmap with high color depth
                var bitmap = new Bitmap(24, 24, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                var g = Graphics.FromImage(bitmap);
                g.Clear(Color.Transparent);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                Pen p = new Pen(Color.FromArgb(59, 160, 158), 6);
                p.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                p.EndCap = System.Drawing.Drawing2D.LineCap.Round;

                float x0 = 4;
                float y0 = 6;

                float y1 = 24 - 6;
                float r = 2;
                float dx = ((24 - 2 * x0) / 2);

                for (int n = 0; n < 3; n++)
                {
                    AuthLayer au = MuQ_Component.Auth[n];
                    float xx = x0 + dx * n;
                    p.Color = au.Access switch
                    {
                        AuthAccess.Inject => Color.FromArgb(239, 138, 73),
                        AuthAccess.Full => Color.FromArgb(216, 69, 105, 128),
                        AuthAccess.Control => Color.FromArgb(181, 79, 121, 133),
                        _ => Color.FromArgb(50, 0, 0, 0),
                    };

                    g.DrawLine(p, xx, y0, xx, y1);

                    FillCircle(xx, y0, r, g, (au.Control) ? Brushes.White : Brushes.LightGray);
                    FillCircle(xx, y1, r, g, (au.Feature) ? Brushes.White : Brushes.Gray);

                }

                g.Flush();
                g.Dispose();
                p.Dispose();
                return bitmap;
            }
        }
        private void FillCircle(float x, float y, float r, Graphics g, Brush b)
        {
            g.FillEllipse(b, x - r, y - r, r * 2, r * 2);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var resetFlag = false;
            // Runs only when the input is read and true, so a held true resets on every solve.
            if (DA.GetData(0, ref resetFlag) && resetFlag)
            {
                ResetAuth();
                mac = Mac.SafeValue;
                DestroyIconCache();
            }
            var rep = new System.Collections.Generic.List<object>();
            // ResponseMessage and Response are filled by the asynchronous handshake, so they may
            // show earlier values until its re-solve arrives.
            rep.Add("Auth: " + AuthCode.ToString());
            rep.Add("bonus: " + Bonus.ToString());
            rep.Add("id: " + ID.ToString());
            rep.Add("Message: " + ResponseMessage);
            rep.Add("Response: " + Response);
            rep.Add("Machine: " + mac);
            DA.SetDataList(0, rep);
        }

        public override Guid ComponentGuid => new Guid("0343bdc3-7e40-4bd7-b017-987fe4d5eeca");
    }

}
