/*
 * Holds preview colour settings shared by every caller and maps heights to colours. In monotone
 * mode every height gets SingleColor. Otherwise each height samples a two-stop gradient at its
 * place between the lowest and highest height. Create gives back one shared instance.
 */
using Grasshopper.GUI.Gradient;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GallaVan
{
    internal class C_MuqPrev
    {
        public static C_MuqPrev Source;
        private C_MuqPrev()
        {

        }
        public static C_MuqPrev Create()
        {
            if (Source == null)
            {
                Source = new C_MuqPrev();
            }
            return Source;
        }

        public static bool IsMonotone = false;
        public static Color SingleColor = Color.Black;
        public static GH_Gradient Gradient = new GH_Gradient(new double[2] { 0, 1 },
            new Color[2] { Color.DarkOliveGreen, Color.DarkGreen });
        public static List<Color> GetColorTable(IEnumerable<double> Heights)
        {
            if (IsMonotone)
            {
                return Enumerable.Repeat(SingleColor, Heights.Count()).ToList();
            }
            // For heights 2, 4 and 6, the gradient is sampled at 0, 0.5 and 1. An empty sequence
            // makes Min throw.
            var range = new Interval(Heights.Min(), Heights.Max());
            return Heights.Select(i => Gradient.ColourAt(range.NormalizedParameterAt(i))).ToList();
        }
    }

}
