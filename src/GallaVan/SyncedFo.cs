/*
 * A component that outputs the text returned by an auth request and draws its icon from the
 * current MuQ_Component.Auth state. Solving with a true input returns early, leaving the output
 * empty. Otherwise the component sends an HTTP GET whose path carries MuQ_Component.Mac.SafeValue,
 * keeps the reply in Response and outputs it. The icon getter paints three bars, one per Auth
 * entry, and the "Icon Reset" menu item drops Grasshopper's cached icon so the bars are redrawn
 * from the current auth state.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using MuQ;

namespace GallaVan
{
    public class SyncedFo : MuQ_Layer_Secure
    {
        public SyncedFo( ) : base("Synced Info", "Synced", "Reports auth parameters", null)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // A single unnamed boolean switch, false by default, so the request is sent unless it
            // is set to true.
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // DestroyIconCache makes Grasshopper call the Icon getter again, so the bar colours
            // follow any change in Auth.
            Menu_AppendItem(menu, "Icon Reset", (a, b) => this.DestroyIconCache());
        }

        protected override Bitmap Icon
        {
            get
            {
                // Icon dimensions
                int width = 24, height = 24;

                // Create bitmap and graphics
                var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                var g = Graphics.FromImage(bmp);
                g.Clear(Color.Transparent);
                g.SmoothingMode = SmoothingMode.HighQuality;

                // Colors
                var penLine = new Pen(Color.FromArgb(59, 160, 158), 6f)
                {
                    StartCap = LineCap.Round,
                    EndCap = LineCap.Round
                };
            

                float margin = 4;    // inner margin from edges
                float yTop = 6;      // control y
                float yBot = 24 - yTop; // feature y
                float radius = 2;

                // between = (24 - 8) / 2 = 8, so the three bars sit at x = 4, 12 and 20 and run
                // from y = 6 down to yBot = 18.
                float between = (24 - 2 * margin) / 2;
                for (int i = 0; i < 3; i++)
                {
                    // Entries 0 to 2 are read in order, so the bars go left to right in that
                    // order.
                    var a = MuQ_Component.Auth[i];
                    float x = (between * i) + margin;

                    // The bar colour shows the access level; any other value, such as No, gets a
                    // faint black at alpha 50.
                    penLine.Color = a.Access switch
                    {
                        AuthAccess.Inject =>  Color.FromArgb(239, 138, 73),
                        AuthAccess.Full =>Color.FromArgb(216, 69, 105, 128),
                        AuthAccess.Control =>Color.FromArgb(181, 79, 121, 133),
                        _ => Color.FromArgb(50, 0, 0, 0),
                    };
                    // Draw vertical line
                    g.DrawLine(penLine, x, yTop, x, yBot);

                    // Draw top junction circle
                    FillCircle(x, yTop, radius, g, a.Control? Brushes.White :Brushes.LightGray);

                    // Draw bottom junction circle
                    FillCircle(x, yBot, radius, g, a.Feature ? Brushes.White :Brushes.Gray);
                }

                // The graphics object and pen are released here, but the bitmap is returned and
                // left to the caller.
                g.Flush();
                g.Dispose();
                penLine.Dispose();
             
                return bmp;
            }
        
        }


        // Helper to fill a circle
        private void FillCircle(float x, float y, float r, Graphics g, Brush b)
        {
            g.FillEllipse(b, x - r, y - r, r * 2, r * 2);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var First = false;
            // GetData returns false when nothing is connected, so only an explicit true skips the
            // request.
            if ( (DA.GetData(0,ref First) && First )) return;
          
                string response = HttpHelper.Get($"https://muq.sync.example/auth/{MuQ_Component.Mac.SafeValue}/0");
           
            // The reply is kept in Response before being set as the single output.
            Response = response;
            DA.SetData(0, Response);
        }

        public override Guid ComponentGuid => new Guid("334BF927-86BE-4AE2-8180-117AEB93E2C7");
    }
}
