/*
 * Maps a sequence of heights to preview colours using shared static settings. When IsMonotone is
 * set, every height gets SingleColor. Otherwise each height is placed between the minimum and
 * maximum and sampled on a two-stop gradient. Create hands out one lazily made instance.
 */
using Grasshopper.GUI.Gradient;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MuQ
{
    class C_MuqPrev
    {
        public static bool IsMonotone = false;
        public static Color SingleColor = Color.Black;
        public static GH_Gradient Gradient = new GH_Gradient(new double[] { 0, 1 }, new Color[] { Color.DarkOliveGreen, Color.DarkGreen});

        private C_MuqPrev() {}

        public static C_MuqPrev Source;
        public static C_MuqPrev Create() => Source ?? (Source = new C_MuqPrev());

        public static List<Color> GetColorTable(IEnumerable<double> Heights)
        {
            if (IsMonotone)
                return Enumerable.Repeat(SingleColor, Heights.Count()).ToList();
            else
            {
                // Example: heights 2, 4 and 6 give the range 2..6, so 4 normalizes to 0.5 and
                // takes the colour halfway along the gradient. Min and Max throw on an empty
                // sequence.
                Interval range = new Interval(Heights.Min(), Heights.Max());
                return Heights.Select(i => Gradient.ColourAt(range.NormalizedParameterAt(i))).ToList();
            } 
        }
    }
}
