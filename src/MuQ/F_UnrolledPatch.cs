/*
 * Flattens each patch of a patched muqarnas blueprint into a flat piece carrying its border curves
 * and numbered text dots, then shows and bakes the result. The solve reads the tagging method,
 * builds global dots for the viewport and a per-patch tag builder, then unrolls each patch. A
 * patch is unrolled directly from its face, or from an extrusion rebuilt along a flat border, or
 * is laid flat by a plane-to-plane move if it is planar. Each result is wrapped as a pack and sent
 * out through the FlatPatches relay. The solve also stores the cut groups, piece centres and edge
 * centres that BakeGeometry reads, so baking relies on a solve having run first.
 */
#region Using_directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.Collections;
using MelriTo;
using static MelriTo.GraphNet;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino.DocObjects.Tables;
using TextDot = Rhino.Geometry.TextDot;
using Rhino.DocObjects;
using Grasshopper.Kernel.Parameters;
using Curve = Rhino.Geometry.Curve;
#endregion
namespace MuQ
{
    public class F_UnrolledPatch : MuQ_Layer_C
    {
        #region fields
        /// <summary>
        /// One curve group per valid piece, in the same order as flatCenters; BakeGeometry pairs
        /// them by index.
        /// </summary>
        List<GH_GeometryGroup> cncset;
        readonly List<Point3d> centers3d = new List<Point3d>();
        List<Brep> ps = new List<Brep>();
        /// <summary>
        /// Midpoints of the lattice edges, indexed like the lattice, baked as numbered dots.
        /// </summary>
        List<Point3d> edgecenters;
        List<Point3d> flatCenters;
        /// <summary>
        /// Registered as the component's relay in RegisterOutputParams and refilled each solve with
        /// one item per patch.
        /// </summary>
        RelayNoPrevList<G_Unroll> FlatPatches = new RelayNoPrevList<G_Unroll>(0);
        #endregion
        public F_UnrolledPatch()
          : base("Unroll Muqarnas", "", "Unrolls a  muqarnas", GallaVan.Properties.Resources.b_Unrole_Muq)
        {

        }

        #region settings
        const string bypatch = "ByPatch";

        /// <summary>
        /// The "safe3" flag is stored on the component and defaults to true; while it is on, the
        /// solve skips the direct face unroll and uses only the extrusion approach.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // The lambda captures the value read when the menu is built, so a click stores its
            // negation.
            bool safe3 = GetValue("safe3", defaultvalue: true);

            Menu_AppendItem(menu, "Safe Triangles", (a, b) =>
            {
                RecordUndoEvent("Safe Mode");
                SetValue("safe3", !safe3);
                // Re-solves so the new mode takes effect at once.
                ExpireSolution(true);
            }, true, safe3);
        }
        #endregion
        #region inputs && out puts
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new P_PachedMuQ(), "BluePrint", "B", "Patch to analyze", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Tagging-Method", "M", "Tagging method:\n 0 [Edge]:tags the borders  corresponding to its adjacent edge\n 1 [Patch]:  tags the margins  corresponding to its adjacent Patch\n 2 [Both]:tags the borders  corresponding to the both adjacent Patch and Edge", GH_ParamAccess.item, 0);
            (pManager[1] as Param_Integer).AddNamedValue("With Edge", 0);
            (pManager[1] as Param_Integer).AddNamedValue("With Patch", 1);
            (pManager[1] as Param_Integer).AddNamedValue("With Patch and Edge", 2);
            // Input indices are fixed: 0 blueprint, 1 tagging method, 2 tolerance; the solve reads
            // 1 and 2 by index.
            pManager.AddNumberParameter("Tolerance", "T", "Unroll computation tolerance", GH_ParamAccess.item, 0.01);
            pManager[2].Optional = true;

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new P_Unroll(), "Unroll", "F", "", GH_ParamAccess.list);
            // Ties the FlatPatches relay to the registered output.
            Relays = new RelaySet(new IRelay[] { FlatPatches });
        }

        #endregion
        #region solve
        protected override MuQ MuQSolveInstance(IGH_DataAccess DA)
        {
            Curve[] flattenCurves = null;
            TextDot[] flattenDots = null;
            int tagmethod = 0;
            double unrollTolerance = MuQ.tol;

            DA.GetData(2, ref unrollTolerance);
            DA.GetData(1, ref tagmethod);
            GH_PachedMuQ data = null;
            DA.GetData("BluePrint", ref data);
            var lattice = data.Value.GetLattice();
            var minLength = lattice.Average(i => i.GetLength());

            // Midpoints by normalized length, so centersOfEdges[i] is the midpoint of lattice[i];
            // the tag builders place every border dot through this index.
            var centersOfEdges = lattice.Select((i, n) => i.PointAtNormalizedLength(0.5)).ToList();

            var patches = data.Patches;

            List<TextDot> globalTags;
            // Only method 0 numbers the edges; 1, 2 and any other value number the patches at
            // their plane origins.
            switch (tagmethod)
            {
                case 0:
                    globalTags = centersOfEdges.Select((i, n) => new TextDot(n.ToString("00"), i)).ToList();
                    break;
                default:
                    globalTags = data.Patches.Select((i, n) => new TextDot(n.ToString("00"), i.Plane.Origin)).ToList();
                    break;
            }
            GloDots = globalTags;
            // Builds one patch's border dots at edge midpoints, so they are handed to the unroller
            // and move with the flattened piece.
            Func<TRegion, List<TextDot>> tagFunc;
            // "P" numbers are the neighbour's position in the patch list, as on the global patch
            // dots; a border with no neighbouring patch gets none.
            int? PatchNo(HalfCon c) => c.Pair.Region == null ? (int?)null : patches.FindIndex(p => p.Treg == c.Pair.Region);
            switch (tagmethod)
            {
                case 0:
                    // The "E" number is the global edge index, as on the global edge dots.
                    tagFunc = (t) => t.TCons.Select((i, n) => new TextDot(string.Format("E {0:00}", i), centersOfEdges[i])).ToList();
                    break;
                case 1:
                    // A border without a neighbour formats its null number as empty text, giving
                    // "P ".
                    tagFunc = (t) => t.Chain.Select((c) => new TextDot(string.Format("P {0:00}", PatchNo(c)), centersOfEdges[c.Con])).ToList();
                    break;
                default:
                    // Zip pairs the k-th chain entry with the k-th edge index and stops at the
                    // shorter sequence, so both must list the borders in the same order.
                    tagFunc = (t) => t.Chain.Zip(t.TCons, (c, a) => new TextDot(string.Format("E{0:00}/ P{1:00}", a, PatchNo(c)), centersOfEdges[c.Con])).ToList();
                    break;
            }
            Hidden = false;
            bool safemode = GetValue("safe3", defaultvalue: true);
            // One entry per patch in patch order, null where a patch is skipped or fails, so later
            // indices stay aligned with the patch list.
            var packs = patches.Select((patch, index) =>
            {

                if (patch == null || patch.Face == null) return null;
                Brep[] unrolls = new Brep[0];
                var tags = tagFunc(patch.Treg);
                var approach = UnroleApproach.Normal;
                // Materialized once because the fallback and the final curve reversal both walk
                // it.
                var chain = patch.Treg.Chain.ToList();

                // Copies of the border curves, so unrolling and transforming never move the shared
                // lattice curves.
                var curves = patch.Treg.TCons.Select((u) => lattice[u].DuplicateCurve()).ToList();

                // Normal patches are unrolled; other planar patches, except NA, are only moved;
                // the rest yield empty results.
                if (patch.Mode == PatchModes.Normal)
                {
                    Unroller unroll;
                    bool unrolled = false;
                    if (safemode == false)
                    {
                        unroll = new Unroller(patch.Face);
                        unroll.AddFollowingGeometry(curves);
                        unroll.AddFollowingGeometry(tags);
                        unrolls = unroll.PerformUnroll(out Curve[] exp, out Point3d[] pnts, out TextDot[] texts);
                        flattenCurves = exp;
                        flattenDots = texts;

                        // The direct unroll counts as failed when no curves come back or the first
                        // is invalid; the fallback then runs.
                        unrolled = !(flattenCurves.Length == 0 || flattenCurves[0].IsValid == false);
                    }

                    // Fallback: replaces the face with an extrusion, which unrolls reliably, built
                    // from one isocurve of the patch surface and the direction of its first flat
                    // border.
                    if (!unrolled)
                    {
#region undivided
                        approach = UnroleApproach.Revising;
                        var undividedLinks = chain.Where(i => i.Tc.LevelMode == LevelModes.Bridge).Select(i => lattice[i.Con]).ToList();
                        try
                        {
                            // The isocurve at raw second parameter 0.5, not a normalized midpoint.
                            var profile = patch.Surface.IsoCurve(0, 0.5);
                            // First throws when no border is flat; the catch then warns and drops
                            // this patch.
                            var flatCon = chain.First(i => i.Tc.LevelMode == LevelModes.Flat).Con;
                            var flatEdge = lattice[flatCon];
                            var dir = flatEdge.PointAtEnd - flatEdge.PointAtStart;
                            // Flips the sweep direction when it differs from the patch normal by
                            // more than a right angle, so the extrusion faces the same side as the
                            // patch.
                            if (Vector3d.VectorAngle(patch.Plane.Normal, Vector3d.CrossProduct(dir, Vector3d.ZAxis)) > Math.PI / 2) dir.Reverse();
                            // Shifting back by half the direction centres the extrusion on the
                            // profile; for a flat edge of length 2, it reaches 1 unit to each
                            // side.
                            profile.Translate(-dir / 2d);
                            var extrusion = Surface.CreateExtrusion(profile, dir);
                            unroll = new Unroller(extrusion);
                            unroll.AddFollowingGeometry(curves);
                            unroll.AddFollowingGeometry(tags);
                            unrolls = unroll.PerformUnroll(out Curve[] exp2, out Point3d[] pnts2, out TextDot[] texts2);
                            flattenCurves = exp2;
                            flattenDots = texts2;
                        }
                        catch (Exception e)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Patch {index} could not be unrolled: {e.Message}");
                            return null;
                        }
#endregion
                    }
                }
                else if (patch.Mode != PatchModes.NA && patch.Face.Surfaces[0].IsPlanar())
                {
                    approach = UnroleApproach.Flat;
                    BoundingBox box = BoundingBox.Empty;
                    // Boxes are taken in patch-plane coordinates, so box.Min holds in-plane X and
                    // Y offsets.
                    curves.ForEach(i => box.Union(i.GetBoundingBox(patch.Plane)));
                    var t = patch.Plane;
                    var p = box.Min;
                    // Origin at the box's minimum corner in the patch plane; mapping that plane to
                    // WorldXY lays the piece flat with that corner at the world origin.
                    t.Origin = t.PointAt(p.X, p.Y);
                    var toWorld = Transform.PlaneToPlane(t, Plane.WorldXY);
                    // This transforms the curves, dots and a copy of the face in place.
                    unrolls = new[] { patch.Face.DuplicateBrep() };
                    unrolls[0].Transform(toWorld);
                    foreach (var dot in tags)
                    {
                        dot.Transform(toWorld);
                    }
                    foreach (var crv in curves)
                    {
                        crv.Transform(toWorld);
                    }
                    flattenDots = tags.ToArray();
                    flattenCurves = curves.ToArray();
                }
                else
                {
                    // Both arrays are reset here because they are shared across patches and would
                    // otherwise still hold the previous patch's results.
                    flattenCurves = new Curve[0];
                    flattenDots = new TextDot[0];
                }
                // Pairs the k-th flattened curve with the k-th chain entry and reverses the curves
                // whose entry is not main, so each cut follows its border's direction.
                flattenCurves.Zip(chain, (v, n) => new BorderCurve<Curve, HalfCon>(v, n)).Where(i => !i.Chn.IsMain).ToList().ForEach(i => i.Crv.Reverse());
                // A patch that could not be unrolled gets an empty pack.
                return unrolls.Length == 0 ? new C_UnrolePack() : new C_UnrolePack(index, patch, flattenCurves, flattenDots, approach, unrolls.First());
            }).ToList();

            // Null or invalid packs become null items, keeping the output list one-to-one with the
            // patches.
            FlatPatches.Update(packs.Select(i => (i == null || !i.IsValid) ? null : new G_Unroll(i)));
            // What BakeGeometry puts in the document: each valid piece's cut curves and centre,
            // and the lattice edge centres.
            var baked = packs.Where(i => i != null && i.IsValid).ToList();
            // Takes the first object of each package as its cut group; BakeGeometry casts every
            // member of it to GH_Curve.
            cncset = baked.Select(i => (GH_GeometryGroup)i.GetPackage().Objects[0]).ToList();
            flatCenters = baked.Select(i => i.Center).ToList();
            edgecenters = centersOfEdges;

            return data.Value;
        }
        public List<TextDot> GloDots { get; set; }
        /// <summary>
        /// The box grows from Empty by each global dot's anchor point and is built from GloDots
        /// alone.
        /// </summary>
        Rhino.Geometry.BoundingBox Bbox(List<Brep> x)
        {
            var box = BoundingBox.Empty;
            GloDots.ForEach(i => box.Union(i.Point));
            return box;
        }

        /// <summary>
        /// Always-in-front keeps the dots visible through geometry; depth mode is restored
        /// afterwards so later drawing is unaffected.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            args.Display.DepthMode = DepthMode.AlwaysInFront;
            GloDots.ForEach(i => args.Display.DrawDot(i, Color.DimGray, Color.YellowGreen, Color.YellowGreen));
            args.Display.DepthMode = DepthMode.Neutral;
        }
        /// <summary>
        /// Clearing the dots first means a solve that stops early draws nothing instead of stale
        /// dots; the active document is kept for the instance Lay2Att.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            GloDots = new List<TextDot>();
            doc = RhinoDoc.ActiveDoc;
        }
        #endregion


        #region bake

        #region fields
        RhinoDoc doc;
        #endregion
        /// <summary>
        /// Uses the document captured in BeforeSolveInstance, so it needs a solve to have started
        /// first.
        /// </summary>
        public ObjectAttributes Lay2Att(string layername, Color color)
        {
            return Lay2Att(doc, layername, color);
        }
        /// <summary>
        /// Reuses a layer found by name and adds it with the given colour only when missing; the
        /// attributes carry just the layer index.
        /// </summary>
        public static ObjectAttributes Lay2Att(RhinoDoc doc, string layername, Color color)
        {
            var ll = doc.Layers;
            var l = ll.FindName(layername);
            var att = new ObjectAttributes();
            att.LayerIndex = l != null ? l.Index : ll.Add(layername, color);
            return att;
        }


        #endregion
        /// <summary>
        /// Pieces are numbered by their position among valid pieces, not by patch index: if patch 0
        /// failed, patch 1's dot reads "0".
        /// </summary>
        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            var cncAtt = Lay2Att(doc, "CNC-cut", Color.DarkSlateGray);
            var vbAtt = Lay2Att(doc, "Edges-text", Color.AliceBlue);
            var att = Lay2Att(doc, "Tags", Color.CadetBlue);
            // Tag dots sit on the Tags layer but take their colour from the object rather than the
            // layer.
            att.ColorSource = ObjectColorSource.ColorFromObject;
            att.ObjectColor = Color.DarkSlateGray;
            var att_edgecenter = new ObjectAttributes() { LayerIndex = att.LayerIndex, ColorSource = ObjectColorSource.ColorFromObject, ObjectColor = Color.BurlyWood };
            var groups = doc.Groups;
            var objects = doc.Objects;
            for (int i = 0; i < cncset.Count; i++)
            {
                var ns = new List<Guid>();
                var gg = cncset[i];
                // Each curve's bake writes its new id into n by reference, and that id is
                // collected.
                Guid n = Guid.Empty;
                foreach (var crv in cncset[i].Objects.Cast<GH_Curve>().ToList())
                {
                    crv.BakeGeometry(doc, cncAtt, ref n);
                    ns.Add(n);
                }
                // First group holds the curves only; after the centre dot is added a second group
                // holds the curves and the dot.
                groups.Add(ns);
                ns.Add(objects.AddTextDot(i.ToString(), flatCenters[i], att));
                groups.Add(ns);
                obj_ids.AddRange(ns);
            }
            // Edge dots are numbered by lattice index and grouped together.
            var edgetags = edgecenters.Select((t, i) => objects.AddTextDot(i.ToString(), t, att_edgecenter)).ToList();
            groups.Add(edgetags);
            var alltags = centers3d.Select((t, i) => objects.AddTextDot(i.ToString(), t, att)).ToList();
            groups.Add(alltags);
        }

        /// <summary>
        /// Grasshopper matches saved definitions to the component by this id, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{39DFEEA5-E7A2-4624-8C22-62B8F325393C}"); }
        }
    }
    /// <summary>
    /// A flattened border curve paired with the chain entry it belongs to.
    /// </summary>
    class BorderCurve<TCurve, TChain>
    {
        public TCurve Crv;
        public TChain Chn;

        public BorderCurve(TCurve crv, TChain chn)
        {
            Crv = crv;
            Chn = chn;
        }
    }
}
