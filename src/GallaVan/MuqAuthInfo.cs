/*
 * A Grasshopper component that reports values held by its MuQ_Layer_Secure base as text lines. It
 * draws its icon from the first three Auth entries. A true boolean input calls ResetAuth and then
 * DestroyIconCache, and the context menu offers the icon-cache call on its own.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using static GallaVan.MuQ_Component;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using System.Windows.Forms.Design;

namespace GallaVan
{
    public class MuqAuthInfo : MuQ_Layer_Secure
    {
        public MuqAuthInfo()
          : base("Auth Info", "Auth",
            "Reports auth parameters",
            null)
        {
        }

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

            Menu_AppendItem(menu, "Icon Reset", (a, b) =>
            {
                DestroyIconCache();
            });
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // 设置画布
                Bitmap bitmap = new Bitmap(24, 24, PixelFormat.Format32bppArgb);
                Graphics g = Graphics.FromImage(bitmap);
                g.Clear(Color.Transparent);
                g.SmoothingMode = SmoothingMode.HighQuality;
                var pen = new Pen(Color.FromArgb(59, 160, 158), 6)
                { StartCap = LineCap.Round, EndCap = LineCap.Round };

                float topOffset = 4;
                float botOffset = 6;
                float linlen = 24 - botOffset;
                float radius = 2f;

                // Spacing between the three lines is (24 - 8) / 2 = 8, so they sit at x 4, 12 and
                // 20 and run vertically from y 6 to 18.
                var intrue = (24 - topOffset * 2) / 2;
                for (int i = 0; i < 3; i++)
                {
                    // Auth must hold at least three entries.
                    var layer = Auth[i];
                    var p = intrue * (i) + topOffset;
                    // Inject draws opaque, Full and Control draw partly transparent, and any other
                    // access draws as faint black.
                    pen.Color = layer.Access switch
                    {
                        AuthAccess.Inject => Color.FromArgb(239, 138, 73),
                        AuthAccess.Full => Color.FromArgb(216, 69, 105, 128),
                        AuthAccess.Control => Color.FromArgb(181, 79, 121, 133),
                        _ => Color.FromArgb(50, 0, 0, 0),
                    };
                    g.DrawLine(pen, p, botOffset, p, linlen);
                    // The top end cap shows Control and the bottom end cap shows Feature; white
                    // means true.
                    FillCircle(p, botOffset, radius, g, layer.Control ? Brushes.White : Brushes.LightGray);
                    FillCircle(p, linlen, radius, g, layer.Feature ? Brushes.White : Brushes.Gray);
                }

                g.Flush();
                g.Dispose();
                pen.Dispose();

                return bitmap;
            }
        }

        private void FillCircle(float x, float y, float r, Graphics g, Brush b)
        {
            g.FillEllipse(b, x - r, y - r, r * 2, r * 2);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool Reset = false;
            // Reset runs only when the input was read and is true, and the report is built either
            // way.
            if (DA.GetData(0, ref Reset))
                if (Reset)
                {
                    ResetAuth();
                    DestroyIconCache();
                }
            // The output holds five text lines in this fixed order.
            var list = new List<object>();
            list.Add("Auth: " + AuthCode.ToString());
            list.Add("bonus: " + Bonus.ToString());
            list.Add("id: " + ID.ToString());
            list.Add("Message: " + ResponseMessage);
            list.Add("Response: "+Response);
            
            DA.SetDataList(0, list);
        }

        public override Guid ComponentGuid => new Guid("0343bdc3-7e40-4bd7-b017-987fe4d5eeca");
    }
}
