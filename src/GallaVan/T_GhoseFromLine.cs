using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rhino.Geometry;

using GallaVan.Properties;
using static MuQ.GraphNet;

namespace GallaVan
{
    public class T_GhoseFromLine : MuQ_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public T_GhoseFromLine()
          : base("Qause", "Qause",
              "Create a qause from a line",
              2, Resources.Qouse)
        {
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // Adds a context-menu entry that clears the stored registration token.
            Menu_AppendItem(menu, "Unregister !", unreg);
        }
        void unreg(object sender, EventArgs e)
        {
            var set = global::MuQ.Properties.Settings.Default;
            // Resetting tok and saving makes the change persist. Re-solving then runs the access
            // check in SolveInstance again.
            set.tok = 0;
            set.Save();
            ExpireSolution(true);
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{78259E8D-D60B-4144-AD17-15332666974F}");


        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddLineParameter("Line", "", "Line to create a" + typeof(G_Qouse).FullName + " from", GH_ParamAccess.list);
            pManager.HideParameter(0);
            pManager.AddParameter(new P_Qouse());
            // The profile input is optional. If it is missing, qs keeps the default G_Qouse
            // created below.
            pManager[1].Optional = true;
        }


        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("Qause", "Qause", "Final extracted qause", GH_ParamAccess.list);
            pManager.Register_StringParam("Mode", "Mode", "", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Without access, a warning is shown and no outputs are set.
            if (!Auth.A.Access)
            {
                AuthWarn();
                return;
            }
            var qs = new G_Qouse();
            List<Line> lines = new List<Line>();



            DA.GetData(1, ref qs);
            DA.GetDataList(0, lines);

            var crv = qs.Value;

            var crvs = new List<Curve>();
            var modes = new List<LevelModes>();

            foreach (var item in lines)
            {
                // Lines are oriented to run upward before projection. Line is a struct, so Flip
                // works on this local copy, and the projection below receives that copy.
                var line = item;
                if (line.FromZ > line.ToZ)
                    line.Flip();

                LevelModes mode;
                // Each line yields one projected curve and one mode, so both outputs stay
                // index-aligned with the input lines.
                crvs.Add(MuQ.Projector(line, crv, out mode));
                modes.Add(mode);
            }

            DA.SetDataList(0, crvs);
            DA.SetDataList(1, modes);
        }
    }
}
