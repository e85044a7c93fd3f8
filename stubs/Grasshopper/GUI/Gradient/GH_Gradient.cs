// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_Gradient (colour grips along a parameter, interpolated) and GH_Grip. Not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Grasshopper.GUI.Gradient
{
    /// <summary>One colour stop of a gradient.</summary>
    public class GH_Grip
    {
        public GH_Grip(double parameter, Color colour)
        {
            Parameter = parameter;
            ColourLeft = colour;
            ColourRight = colour;
        }

        public double Parameter { get; set; }
        /// <summary>The colour used when approaching the grip from lower parameters.</summary>
        public Color ColourLeft { get; set; }
        /// <summary>The colour used when leaving the grip towards higher parameters.</summary>
        public Color ColourRight { get; set; }
    }

    /// <summary>A colour gradient: grips sorted by parameter, colours interpolated in between.</summary>
    public class GH_Gradient
    {
        private readonly List<GH_Grip> m_grips = new List<GH_Grip>();

        public GH_Gradient() { }

        public GH_Gradient(IEnumerable<double> parameters, IEnumerable<Color> colours)
        {
            var t = parameters.ToList();
            var c = colours.ToList();
            if (t.Count != c.Count) throw new ArgumentException("Parameter and colour counts differ");
            for (int i = 0; i < t.Count; i++) AddGrip(t[i], c[i]);
        }

        /// <summary>When true the colours blend linearly; otherwise each span holds its left colour.</summary>
        public bool Linear { get; set; } = true;

        public GH_Grip this[int index] => m_grips[index];

        public GH_Grip AddGrip(double parameter, Color colour)
        {
            var g = new GH_Grip(parameter, colour);
            m_grips.Add(g);
            m_grips.Sort((a, b) => a.Parameter.CompareTo(b.Parameter));
            return g;
        }


        public double Lower => m_grips.Count == 0 ? 0 : m_grips[0].Parameter;
        public double Upper => m_grips.Count == 0 ? 1 : m_grips[m_grips.Count - 1].Parameter;

        /// <summary>The colour at parameter t (clamped to the first and last grips), blended per channel including alpha.</summary>
        public Color ColourAt(double t)
        {
            if (m_grips.Count == 0) return Color.Black;
            if (double.IsNaN(t)) t = Lower;
            var grips = m_grips.OrderBy(g => g.Parameter).ToList();
            if (t <= grips[0].Parameter) return grips[0].ColourLeft;
            var last = grips[grips.Count - 1];
            if (t >= last.Parameter) return last.ColourRight;
            for (int i = 0; i < grips.Count - 1; i++)
            {
                var a = grips[i];
                var b = grips[i + 1];
                if (t < a.Parameter || t > b.Parameter) continue;
                if (!Linear) return a.ColourRight;
                double span = b.Parameter - a.Parameter;
                double f = span <= 0 ? 0 : (t - a.Parameter) / span;
                return Blend(a.ColourRight, b.ColourLeft, f);
            }
            return last.ColourRight;
        }

        private static Color Blend(Color a, Color b, double f)
        {
            int L(int x, int y) => (int)Math.Round(x + (y - x) * f);
            return Color.FromArgb(L(a.A, b.A), L(a.R, b.R), L(a.G, b.G), L(a.B, b.B));
        }

        public GH_Gradient Duplicate()
        {
            var g = new GH_Gradient { Linear = Linear };
            foreach (var grip in m_grips)
            {
                var n = g.AddGrip(grip.Parameter, grip.ColourLeft);
                n.ColourRight = grip.ColourRight;
            }
            return g;
        }
    }
}
