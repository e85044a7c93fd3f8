/*
 * Holds the result of unrolling one patch: copies of its edge curves, label dots, the flat Brep,
 * its index and the approach used. It can pack these into a nested Grasshopper geometry group. The
 * parameterless constructor marks a failed unroll and leaves IsValid false and the collections
 * null.
 */
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using static GallaVan.MuQ;

namespace GallaVan
{
    public class C_UnrolePack
    {
        public MPatch Patch;
        public Curve[] OriginalEdges { get; set; }
        public List<TextDot> Dots { get; set; }
        public bool IsValid;
        public BoundingBox BBox()
        {
            // Starts from the empty box and unions in each edge's box. With no edges, the result
            // stays empty.
            BoundingBox bb = BoundingBox.Empty;
            foreach (var item in OriginalEdges)
            {
                bb.Union(item.GetBoundingBox(false));
            }
            return bb;
        }
        public Point3d Center
        {
            get
            {
                try
                {
                    // Averages the dot positions in X and Y and sets Z to 0. If Dots is empty or
                    // null, the exception is caught and Unset is returned.
                    return new Point3d(Dots.Average(i => i.Point.X), Dots.Average(i => i.Point.Y), 0);

                }
                catch (Exception)
                {
                    return Point3d.Unset;
                }
            }
        }
        public C_UnrolePack(int index, MPatch mp, Curve[] originalEdges, TextDot[] dots, UnroleApproach approach, Brep brs)
        {
            Index = index;
            OriginalEdges = originalEdges.Select(i => i.DuplicateCurve()).ToArray();
            // Copies each dot with only its text and point. A null array becomes an empty list on
            // the next line.
            Dots = dots?.Select(i => new TextDot(i.Text, i.Point)).ToList();
            Dots ??= new List<TextDot>();
            Patch = mp;
            IsValid = true;
            Approach = approach;
            FlatBrep = brs;
        }
        public C_UnrolePack()
        {
            Approach = UnroleApproach.Failed;
        }
        public Brep FlatBrep { get; set; }
        public int Index { get; set; }
        /// <summary>
        /// Returns a group that holds an edge group, a group of dot points and the center point, in
        /// that order. It needs the full constructor, because OriginalEdges is null otherwise.
        /// </summary>
        public GH_GeometryGroup GetPackage()
        {
            var gg = new GH_GeometryGroup();
            var cg = new GH_GeometryGroup();
            cg.Objects.AddRange(OriginalEdges.Select(i => new GH_Curve(i)));
            gg.Objects.Add(cg);
            var dg = new GH_GeometryGroup();
            dg.Objects.AddRange(Dots.Select(i => new GH_Point(i.Point)));
            gg.Objects.Add(dg);
            gg.Objects.Add(new GH_Point(Center));
            return gg;
        }
        public UnroleApproach Approach;


    }
}
