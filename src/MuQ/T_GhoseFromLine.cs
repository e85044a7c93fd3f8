/*
 * Grasshopper component that turns each input line into a curve by projecting it through a
 * profile, using the optional profile input or a default one. Every line is first oriented so it
 * runs from its lower Z end to its higher end. MuQ.Projector then returns a curve and a level
 * mode, and both outputs keep the input order. Solving stops with a warning when authorisation
 * access is No. A menu item resets the stored authorisation setting and re-solves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using MelriTo;
using static MelriTo.GraphNet;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Ghc = Grasshopper.Kernel.Types;
using System.Windows.Forms;
using Grasshopper;

namespace MuQ
{
    public class T_GhoseFromLine : MuQ_Component
    {
        public T_GhoseFromLine() : base("Qause", "Qause", "Create a qause from a line", 2, GallaVan.Properties.Resources.q_1)
        { }
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Unregister !", (_, e) => unreg(_,e));

        }
        void unreg(object sender, EventArgs e)
        {
            // Setting tok to 0 and saving persists the reset in user settings, and
            // ExpireSolution(true) immediately re-runs the access check.
            var t = Properties.Settings.Default;
            t.tok = 0;
            t.Save();
            ExpireSolution(true);
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{78259E8D-D60B-4144-AD17-15332666974F}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddLineParameter("Line", "", "Line to create a" + typeof(G_Qouse).FullName + " from", GH_ParamAccess.list);
            pManager.HideParameter(0);
            pManager.AddParameter(new P_Qouse());
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("Qause", "Qause", "Final extracted qause", GH_ParamAccess.list);
            pManager.Register_StringParam("Mode", "Mode", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // This check runs before reading any input, so an unauthorised component produces no
            // outputs at all.
            if (MuQ_Component.Auth.A.Access == AuthAccess.No)
            {
                AuthWarn();
                return;
            }
            // If the optional profile input is empty, GetData leaves this default profile in
            // place.
            G_Qouse qouse = new G_Qouse();
            List<Line> lines = new List<Line>();
            DA.GetData(1, ref qouse);
            DA.GetDataList(0, lines);
            var profile = qouse.Value;
            var curves = new List<Curve>();
            var modes = new List<LevelModes>();
            foreach (var item in lines)
            {
                var line = item;
                // Line is a struct, so only the local copy is flipped. Lines with equal end
                // heights keep their direction.
                if (line.FromZ > line.ToZ) line.Flip();
                curves.Add(MuQ.Projector(line, profile, out var mode));
                modes.Add(mode);
            }

            // Curves and modes are written index for index, so entry i of each belongs to line i.
            DA.SetDataList(0, curves);
            DA.SetDataList(1, modes);
        }
    }
}
