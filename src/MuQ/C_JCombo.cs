/*
 * Holds a closed outline polyline (Jag), a flat list of cut lines and, in one constructor, a
 * centre TextDot and label dots. Two constructors stitch several outlines into one by appending
 * each outline minus its first point and then closing the loop. transform maps all stored geometry
 * in place from the world XY plane onto a given plane and returns the transform it used.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;


using Grasshopper.Kernel;
using Rhino.Collections;
using Rhino.Geometry;

namespace MuQ
{
    internal class C_JCombo
    {
        public Polyline Jag { get; }

        public List<Line> Cuts { get; }
        public Transform transform(Plane p)
        {
            Transform xform= Transform.PlaneToPlane(Plane.WorldXY, p);
            Jag.Transform(xform);
            for (int i = 0; i < Cuts.Count; i++)
            {
                // Line is a struct, so each cut is copied, transformed and written back into the
                // list.
                var cut = Cuts[i];
                cut.Transform(xform);
                Cuts[i] = cut;
            }
            Center.Transform(xform);
            foreach (var textDot in Dots) textDot.Transform(xform);
            return xform;
        }
        public C_JCombo(Polyline[] jags, IEnumerable<List<Line>> cuts)
        {
            var outline = new Polyline();
            foreach (var jag in jags)
            {
                // Each outline's first point is dropped as a repeat of the previous end: [a,b,c]
                // and [c,d,a] give b,c,d,a, and closing adds b again.
                outline.AddRange(jag.Skip(1));
            }
            outline.Add(outline.First);
            this.Jag = outline;
            Cuts = cuts
                .ToList().SelectMany(i => i).ToList();
        
        }

        public C_JCombo(Polyline jags, List<Line> cuts)
        {
            this.Jag = jags;
            Cuts = cuts;
        }

        public C_JCombo(IEnumerable<C_JCombo> jcs, TextDot C, IEnumerable<TextDot> dots)
        {
            var outline = new Polyline();
            var m = jcs.Select(i => i.Jag);
            foreach (var jag in m)
            {
                outline.AddRange(jag.Skip(1));
            }

            // With no outline points the constructor stops here, leaving Jag, Cuts, Center and
            // Dots all null.
            if (outline.Count == 0) return;
            outline.Add(outline.First);
            this.Jag = outline;
            Cuts = jcs
                .ToList().SelectMany(i => i.Cuts).ToList();
            Center = C;
            // The dots are duplicated, so transforming this combo does not move the caller's dots.
            Dots = dots.Select(i => i.Duplicate() as TextDot).ToArray();
        }

        public TextDot[] Dots { get; set; }

        public TextDot Center { get; set; }
    }
}
