/*
 * Holds the result of flattening one MuQ patch: copies of its outline curves and label dots, the
 * flat Brep, its index and the approach used. BBox and Center summarize the flat layout.
 * GetPackage puts the edges, the dot positions and the centre into one Grasshopper geometry group.
 * The parameterless constructor marks a failed result, with Approach set to Failed and the curves
 * and dots left unset.
 */
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MuQ
{

    public class C_UnrolePack
    {
        public MuQ.MPatch Patch;
        public Curve[] OriginalEdges { get; set; }
        public List<TextDot> Dots { get; set; }
        public BoundingBox BBox()
        {
            BoundingBox box = BoundingBox.Empty;
            // Starting from Empty means the first curve defines the box. With no curves the box
            // stays empty. OriginalEdges must be set, as it is by the full constructor.
            foreach (var item in OriginalEdges) box.Union(item.GetBoundingBox(false));
            return box;
        }
        public Point3d Center
        {
            get
            {
                Point3d p;
                // Example: dots at (0,0) and (4,2) give a centre of (2,1,0). Z is forced to 0 for
                // the flat layout. An empty or null dot list makes Average throw, which is caught
                // to return Point3d.Unset.
                try { p = new Point3d(Dots.Average(i => i.Point.X), Dots.Average(i => i.Point.Y), 0); }
                catch (Exception) { p = Point3d.Unset; }
                return p;
            }
        }
        public C_UnrolePack(int index,MuQ.MPatch mp, Curve[] originalEdges, TextDot[] dots, UnroleApproach approach, Brep brs)
        {
            Index = index;
            // Curves and dots are duplicated, so later changes to the caller's objects leave the
            // pack unchanged. Null dots become an empty list.
            OriginalEdges = originalEdges.Select(i => i.DuplicateCurve()).ToArray();
            Dots = dots?.Select(i => new TextDot(i.Text, i.Point)).ToList()??new List<TextDot> ();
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
        public GH_GeometryGroup GetPackage()
        {
            GH_GeometryGroup root = new GH_GeometryGroup();


            GH_GeometryGroup grp_Edge = new GH_GeometryGroup();
            grp_Edge.Objects.AddRange(OriginalEdges.Select(i => new GH_Curve(i)));
            root.Objects.Add(grp_Edge);

            GH_GeometryGroup grp_Dots = new GH_GeometryGroup();
            grp_Dots.Objects.AddRange(Dots.Select(i => new GH_Point(i.Point)));
            root.Objects.Add(grp_Dots);

            // The centre point is Point3d.Unset when the pack has no dots.
            root.Objects.Add(new GH_Point(Center));              

            return root;
        }


        public bool IsValid;
        public UnroleApproach Approach;


      
        
    }


}
