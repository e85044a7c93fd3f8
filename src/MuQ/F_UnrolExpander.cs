/*
 * Turns each unrolled patch into a jagged tab outline with dashed cut lines and lays the patches
 * out on a grid of transforms. SolveInstance drops unusable packs and fills unset sizes from the
 * patches' bounding boxes. It then runs Jagger on every original edge and stores the results in
 * jagset, which BakeGeometry and DrawViewportWires later read for text dots. BeforeSolveInstance
 * clears jagset and reads the active document's absolute tolerance before each solve.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using MelriTo;
using static MelriTo.GraphNet;
namespace MuQ
{
    public class F_UnrolExpander : MuQ_Component
    {
        public F_UnrolExpander()
          : base("Arrange Unrolls", "ArrangeUnrolls", "Expands and arranges Unrolled patches Data", Glob.MuQSubD.Modeler, GallaVan.Properties.Resources.b_Kit_Muq)
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new P_Unroll(), "Unrole-Data", "", "", GH_ParamAccess.list);
            pManager.AddNumberParameter("Segment", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("V", "", "", GH_ParamAccess.item, 0.2);
            pManager.AddNumberParameter("Gap", "", "", GH_ParamAccess.item, 0.3);
            pManager.AddPlaneParameter("Base", "", "", GH_ParamAccess.item, Plane.WorldXY);

            pManager.AddNumberParameter("X-Space", "X", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("Y-Space", "Y", "", GH_ParamAccess.item);
            pManager.AddIntegerParameter("RowSize", "", "", GH_ParamAccess.item,8);

            pManager.AddBooleanParameter("TagByPatch", "TG", "", GH_ParamAccess.item, false);
            pManager.HideParameter(5);
            // Segment, Offset, X-Space and Y-Space may be left unset; SolveInstance then derives
            // them from the patch bounding boxes instead of failing.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("JG", "", "", GH_ParamAccess.list);
            pManager.Register_LineParam("Dashes", "", "", GH_ParamAccess.tree);
            pManager.Register_PointParam("Pinters", "", "", GH_ParamAccess.tree);
            pManager.Register_StringParam("tags", "", "", GH_ParamAccess.tree);
            pManager.Register_TransformParam("Xform", "", "", GH_ParamAccess.list);
            pManager.HideParameter(2);
        }
        /// <summary>
        /// One combo per surviving pack, in input order; the solve, baking and preview share it, so
        /// it holds whatever the latest solve produced.
        /// </summary>
        List<C_JCombo> jagset;
        /// <summary>
        /// Replaced by the document's model tolerance before each solve and passed into Jagger for
        /// the offset.
        /// </summary>
        double tol = 0.001;
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            jagset = new List<C_JCombo>();
            tol= Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double  X = 0, Y=0,seg=0,gap=0,offset=0,v=0;
            int rowSize = 8;
            DA.GetData("RowSize", ref rowSize);
         var packs= new List<C_UnrolePack>();
            var P = Plane.WorldXY;
            DA.GetDataList(0, packs);
            // Null or invalid packs are dropped first, so output branches follow the surviving
            // packs, not the input positions; if none survive, Average below throws on the empty
            // sequence.
            packs.RemoveAll(i => i == null || !i.IsValid); 
            var bbox = packs.Select(i => i.BBox()).ToList();
            var avg = bbox.Average(i => i.Diagonal.Length);

            bool tagbypatch = false;
            DA.GetData("TagByPatch", ref tagbypatch);

            // The default segment is an eighth of the average diagonal: diagonals averaging 16
            // give seg 2, and offset then defaults to 0.5.
            if (!DA.GetData(1, ref seg)) seg=avg/8;
            if (!DA.GetData(2, ref offset)) offset=seg/4; 
            DA.GetData(3, ref v);
            DA.GetData(4, ref gap);

            DA.GetData(5,ref P);
            // The default spacing is 1.3 times the largest bounding box extent, leaving room
            // between cells: a largest X extent of 10 gives X = 13.
            if (!DA.GetData(6, ref X)) X = bbox.Max(i => i.Diagonal.X) * 1.3;
            if (!DA.GetData( 7, ref Y))  Y=   bbox.Max(i => i.Diagonal.Y) * 1.3;
            // Each combo gathers the jagged edges of one pack, a text dot labelled with the pack
            // index in brackets at its center, and the pack's own dots.
            jagset = packs.Select(u => new C_JCombo(u.OriginalEdges.Select(i=>Jagger(i,seg,offset,gap,v,tol)), new TextDot(string.Format("[{0}]", u.Index), u.Center), u.Dots)).ToList();
            // Write transform list
            var transforms = new List<Transform>();
            for (int i = 0; i < jagset.Count; i++)
            {
                // Patches fill rows of rowSize columns: with 8 per row, index 10 lands in column 2 of
                // row 1.
                var x = X * (i % rowSize);
                var y = Y * (i / rowSize);
                Point3d position = P.PointAt(x, y, 0);
                // Plane is a struct, so this copy keeps P's axes while only its origin moves to
                // the grid cell.
                var plane = P;
                plane.Origin = position;
                transforms.Add(jagset[i].transform(plane));
            }
           
            DA.SetDataList(  0, jagset.Select(i => i.Jag));
            // Treemaker turns the per-combo sequences into trees, giving one branch per patch for
            // cuts, dot points and dot texts.
            DA.SetDataTree(1, GraphNet.Treemaker(jagset.Select(i => i.Cuts)));
            DA.SetDataTree(2, GraphNet.Treemaker( jagset.Select(i=>i.Dots.Select(t=>t.Point))));
            DA.SetDataTree(3, GraphNet.Treemaker(jagset.Select(i => i.Dots.Select(t => t.Text))));
            DA.SetDataList(4, transforms);


        }
        /// <summary>
        /// After the base bake, adds each combo's dots and its center label to the document as text
        /// dots, using jagset from the last solve.
        /// </summary>
        public override void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids)
        {
         
            base.BakeGeometry(doc, obj_ids);

            foreach (var item in jagset)
            {
                foreach (var d in item.Dots) doc.Objects.AddTextDot(d);
                doc.Objects.AddTextDot(item.Center);
               
            }
        }
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);
            // jagset is null until BeforeSolveInstance has run.
            if (jagset != null)
            {
                
                foreach (var item in jagset)
                {
                    
                    foreach (var d in item.Dots) args.Display.DrawDot(d, System.Drawing.Color.DarkSlateBlue, System.Drawing.Color.LightYellow, System.Drawing.Color.Gray);
                    args.Display.DrawDot(item.Center, System.Drawing.Color.DarkSalmon, System.Drawing.Color.DarkSlateBlue, System.Drawing.Color.Gray);

                }

            }

        }
        /// <summary>
        /// Resamples the curve into count pieces of equal length, builds a tab outline between it
        /// and an offset copy, and adds one cut line per piece.
        /// </summary>
        C_JCombo Jagger(Curve c, double segment, double offset, double gap, double v,double tol)
        {
            // count is the whole number of segments that fit, and at least 1: a length of 10 with
            // segment 3 gives count 3 and si 1/3.
            int count = (int)(c.GetLength() / segment);
            if (count == 0) count = 1;
            double si = 1.0 / count;
            var pl = new Polyline(Enumerable.Range(0, count + 1).Select(i => c.PointAtNormalizedLength(i * si)));
            c = pl.ToPolylineCurve();
            // The offset is taken in the world XY plane, so edges are expected to lie flat there;
            // the first resulting curve is used, and a null result throws.
            var offsetCurve = pl.ToPolylineCurve().Offset(Plane.WorldXY, offset, tol, CurveOffsetCornerStyle.Sharp)?[0];
            if (offsetCurve == null) throw new Exception("fs");

            Polyline offsetPolyline;
            offsetCurve.TryGetPolyline(out offsetPolyline);
            var outline = offsetPolyline.ToPolylineCurve();
            // jg is the half-width of each tab along the outline, in normalized length: si 0.25
            // with v 0.2 gives 0.025.
            var jg = si / 2.0 * v;
            var cuts = new List<Line>();
            var polyline = new Polyline();
            // Each division point adds the outline point just before it (except the first), the
            // point on the resampled curve, and the outline point just after it (except the last).
            // The sequence therefore runs c(0), out(jg), out(si-jg), c(si), forming one tab per
            // piece.
            for (int i = 0; i <= count; i++)
            {
                var dst = si * i;
                if (i > 0) polyline.Add(outline.PointAtNormalizedLength(dst - jg));
                polyline.Add(c.PointAtNormalizedLength(dst));

                if (i < count) polyline.Add(outline.PointAtNormalizedLength(dst + jg));
            }
            // gp trims both ends of each cut: si 0.25 and gap 0.3 give gp 0.0375, so the first cut
            // runs from 0.0375 to 0.2125 of the edge.
            var gp = si * gap / 2;
            for (int i = 0; i < count; i++)
                cuts.Add(new Line(c.PointAtNormalizedLength(i * si + gp), c.PointAtNormalizedLength((i + 1) * si - gp)));
            return new C_JCombo(polyline, cuts);
        }
        

    

        /// <summary>
        /// Grasshopper uses this fixed identifier to recognise the component in saved files, so
        /// changing it breaks existing definitions.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("175fe7c3-a5d4-43bc-9b0e-3d627f2471f2"); }
        }
    }
}
