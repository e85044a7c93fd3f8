// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: the special objects GH_GradientControl (maps numbers to colours through a gradient) and GH_ColourSwatch (a single colour). Not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Special
{
    /// <summary>
    /// The Gradient object: inputs L0 and L1 (the range, 0 and 1 by default) and t (values);
    /// output C, the gradient colour of each t normalised to the range.
    /// </summary>
    public class GH_GradientControl : GH_Component
    {
        public GH_GradientControl() : base("Gradient", "Gradient", "Represents a multiple colour gradient", "Params", "Input")
        {
            Gradient = new GH_Gradient(new[] { 0.0, 1.0 }, new[] { Color.Red, Color.White });
        }

        public GH_Gradient Gradient { get; set; }

        public override Guid ComponentGuid => new Guid("5b8f2a47-3d3c-4b55-9d0e-6f1c2a7e9b14");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Lower limit", "L0", "Gradient lower limit", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Upper limit", "L1", "Gradient upper limit", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Parameter", "t", "Parameters for the gradient", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Colour(), "Colour", "C", "Colours along the gradient", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double l0 = 0, l1 = 1, t = 0;
            DA.GetData(0, ref l0);
            DA.GetData(1, ref l1);
            if (!DA.GetData(2, ref t)) return;
            double f = l1 == l0 ? 0 : (t - l0) / (l1 - l0);
            var g = Gradient;
            DA.SetData(0, new GH_Colour(g.ColourAt(g.Lower + f * (g.Upper - g.Lower))));
        }
    }

    /// <summary>A floating parameter that supplies one colour.</summary>
    public class GH_ColourSwatch : GH_Param<GH_Colour>
    {
        private Color m_colour = Color.Black;

        public GH_ColourSwatch() : base(new GH_InstanceDescription("Colour Swatch", "Swatch", "Colour (palette) swatch", "Params", "Input")) { }

        public override Guid ComponentGuid => new Guid("9d3f0c52-8a61-4e7b-b2c4-1e5a7f3d6c80");

        public Color SwatchColour
        {
            get { return m_colour; }
            set
            {
                m_colour = value;
                ExpireSolution(false);
            }
        }

        protected override void CollectVolatileData_Custom() => m_data.Append(new GH_Colour(m_colour), new Data.GH_Path(0));
    }
}
