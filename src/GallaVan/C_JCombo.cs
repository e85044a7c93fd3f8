/*
 * Joins jagged boundary polylines into one closed outline and keeps the cut lines that go with it.
 * The third constructor also keeps a center dot and label dots. The outline, cuts and dots can
 * then be moved as one from world XY onto a plane.
 */
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

using System.Collections.Generic;
using System.Linq;


namespace GallaVan
{
    internal class C_JCombo

    {
       
        public Polyline Jag { get; }
        /// <summary>
        /// Moves Jag, Cuts, Center and Dots in place and returns the transform that was used.
        /// Center and Dots must be set first, and only the third constructor sets them.
        /// </summary>
        public Transform transform(Plane p)
        {
            var X = Transform.PlaneToPlane(Plane.WorldXY, p);
            Jag.Transform(X);
            for (int i = 0; i < Cuts.Count; i++)
            {
                // Line is a struct, so the moved copy has to be written back into the list, or
                // Cuts would stay where it was.
                var L = Cuts[i];
                L.Transform(X);
                Cuts[i] = L;
            }
            Center.Transform(X);
            foreach (var item in Dots)
            {
                item.Transform(X);
            }
            return X;
        }
        public C_JCombo(Polyline[] jags, IEnumerable<List<Line>> cuts)
        {
            var jag = new Polyline();
            // Skip(1) drops each piece's first point because it repeats the end of the piece
            // before it. For example, A-B-C and C-D-A give B,C,D,A, and closing adds B again.
            foreach (Polyline item in jags)
            { jag.AddRange(item.Skip(1)); }
            jag.Add(jag.First);
            Jag = jag;
            Cuts = cuts.ToList().SelectMany(i => i).ToList();
        }

        public C_JCombo(Polyline jags, List<Line> cuts)
        {
            Jag = jags;
            Cuts = cuts;
        }
        public C_JCombo(IEnumerable<C_JCombo> jcs, TextDot C, IEnumerable<TextDot> dots)
        {


            var jag = new Polyline();
            foreach (Polyline item in jcs.Select(c => c.Jag))
            { jag.AddRange(item.Skip(1)); }

            // If every combo has an empty outline, the constructor returns early and Jag, Cuts,
            // Center and Dots stay null.
            if (jag.Count == 0)
            {
                return;
            }
            jag.Add(jag.First);
            Jag = jag;

            Cuts = jcs.ToList().SelectMany(i => i.Cuts).ToList();

            Center = C;
            // Dots are duplicated, so transform leaves the caller's dots alone. Center is not
            // copied, so transform also moves the caller's dot.
            Dots = dots.Select(i => i.Duplicate() as TextDot).ToArray();
        }

        public List<Line> Cuts { get; }
        public TextDot[] Dots { get; set; }
        public TextDot Center { get; set; }
       
    }
}
