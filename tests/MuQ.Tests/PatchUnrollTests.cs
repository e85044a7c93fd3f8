using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using MelriTo;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using static MelriTo.GraphNet.LevelModes;

namespace MuQ.Tests
{
    public class PatchUnrollTests
    {
        // Three levels. Level 0: a(0,0) b(2,0) e(4,0); level 1: c(2,1) f(4,1); level 2: d(2,1) g(4,1).
        // Triangles a-b-c and b-e-c (a flat link and two bridges: Normal), the ring a-b-e-c around
        // them (two neighbouring flat links: NA), and the upright rectangle c-f-g-d in the plane
        // y = 1 (two vertical I links: TiltUp, planar).
        static readonly Point3d[] Cells =
        {
            new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(4, 0, 0), new Point3d(2, 1, 1),
            new Point3d(4, 1, 1), new Point3d(2, 1, 2), new Point3d(4, 1, 2),
        };

        static M_FromTopology Build()
        {
            var tree = new GH_Structure<GH_Integer>();
            int[][] pp = { new[] { 1, 3 }, new[] { 0, 2, 3 }, new[] { 1, 3 }, new[] { 0, 1, 2, 4, 5 }, new[] { 3, 6 }, new[] { 3, 6 }, new[] { 4, 5 } };
            for (var i = 0; i < pp.Length; i++) tree.AppendRange(pp[i].Select(n => new GH_Integer(n)), new GH_Path(i));
            var c = Host.Place<M_FromTopology>(Cells, tree);
            Host.SolveBehindGate(c);
            return c;
        }

        static Patch_FromMuQ CreatePatch(M_FromTopology build, int mode, bool neat = false)
        {
            var c = Host.Place<Patch_FromMuQ>(build.Params.Output[0], mode, neat);
            Host.SolveBehindGate(c);
            return c;
        }

        static F_UnrolledPatch Unroll(Patch_FromMuQ patch, int tagMethod = 0, F_UnrolledPatch c = null)
        {
            c = c ?? Host.Place<F_UnrolledPatch>(patch.Params.Output[1], tagMethod, 0.001);
            Host.SolveBehindGate(c);
            return c;
        }

        static List<C_UnrolePack> Packs(F_UnrolledPatch c) => Host.Out(c, 0).Select(g => (C_UnrolePack)g?.ScriptVariable()).ToList();

        static List<MuQ.MPatch> Blueprint(Patch_FromMuQ c, out MuQ muq)
        {
            var goo = Host.Out(c, 1).Single();
            muq = (MuQ)goo.ScriptVariable();
            return (List<MuQ.MPatch>)goo.GetType().GetField("Patches").GetValue(goo);
        }

        static double[] Lengths(IEnumerable<Curve> curves) => curves.Select(i => i.GetLength()).OrderBy(i => i).ToArray();

        static void SameLengths(IEnumerable<Curve> expected, IEnumerable<Curve> actual, double tolerance)
        {
            double[] e = Lengths(expected), a = Lengths(actual);
            Assert.Equal(e.Length, a.Length);
            for (var i = 0; i < e.Length; i++) Assert.Equal(e[i], a[i], tolerance);
        }

        // Planar mode leaves the I links out, so the rectangle isn't found; the loops it finds
        // beside the triangles (the ring, the spurs left by the I links) vary from run to run
        // with the order of its walk, and all are NA.
        [Theory]
        [InlineData(0, false, "Planar", "Normal Normal")]
        [InlineData(1, false, "Topological", "Normal NA Normal TiltUp")]
        [InlineData(2, false, "Hybrid", "Normal NA Normal TiltUp")]
        [InlineData(2, true, "Hybrid", "Normal NA Normal TiltUp")]
        [InlineData(7, false, "Other", "Normal NA Normal TiltUp")]
        public void CreatePatchSplitsTheMuqarnasIntoPatches(int mode, bool neat, string message, string modes)
        {
            var c = CreatePatch(Build(), mode, neat);
            var patches = Host.Out(c, 0).Cast<GH_Patch>().ToList();
            var blueprint = Blueprint(c, out var muq);

            Assert.Equal(message, c.Message);
            Assert.Equal(modes, string.Join(" ", patches.Select(i => i.MODE).Where(i => mode != 0 || i != GraphNet.PatchModes.NA)));
            Assert.Equal(Enumerable.Range(0, patches.Count), patches.Select(i => i.Index));
            Assert.Equal(blueprint, patches.Select(i => i.data));
            // Each frame joins the lattice curves of its chain; faces only where the mode fills one.
            var lattice = muq.GetLattice();
            foreach (var p in patches)
            {
                Assert.Equal(p.Chain.Sum(i => lattice[i.Id].GetLength()), p.Frame.GetLength(), 6);
                Assert.Equal(p.MODE != GraphNet.PatchModes.NA, p.IsValid);
            }
            // The triangle a-b-c: flat link 0 (a-b) and bridges 1 (a-c) and 3 (b-c).
            Assert.Equal(new[] { 0, 1, 3 }, patches[0].Chain.Select(i => i.Id).OrderBy(i => i));
            if (mode == 0) return;
            // The upright rectangle, filled over its four straight links, lies in y = 1.
            var box = patches[3].Value.GetBoundingBox(false);
            Assert.Equal(new Point3d(2, 1, 1), box.Min);
            Assert.Equal(new Point3d(4, 1, 2), box.Max);
            Assert.True(patches[3].Value.Surfaces[0].IsPlanar());
        }

        [Fact]
        public void PatchCastsAndPreview()
        {
            var c = CreatePatch(Build(), 1);
            var patches = Host.Out(c, 0).Cast<GH_Patch>().ToList();
            IGH_Goo rectangle = patches[3];
            GH_Point point = null; GH_Plane plane = null; GH_Integer index = null; GH_Curve frame = null; GH_Surface face = null;
            Assert.True(rectangle.CastTo(ref point) && rectangle.CastTo(ref plane) && rectangle.CastTo(ref index) && rectangle.CastTo(ref frame) && rectangle.CastTo(ref face));
            // The plane sits on the face at the loop's centre, its Y axis up.
            Assert.Equal(new Point3d(3, 1, 1.5), point.Value);
            Assert.Equal(point.Value, plane.Value.Origin);
            Assert.True((plane.Value.YAxis - Vector3d.ZAxis).Length < 1e-9);
            Assert.Equal(3, index.Value);
            Assert.True(frame.Value.IsClosed);
            Assert.Equal(6, frame.Value.GetLength(), 6);
            Assert.Same(patches[3].Value, face.Value);
            // The ring has no face: it casts to its frame but not to a surface.
            IGH_Goo ring = patches[1];
            face = null;
            Assert.False(ring.CastTo(ref face));
            Assert.True(ring.CastTo(ref frame));
            // The blueprint casts to the muqarnas it carries.
            GH_MuQ muq = null;
            Assert.True(Host.Out(c, 1).Single().CastTo(ref muq));
            Blueprint(c, out var carried);
            Assert.Same(carried, muq.Value);
            // A patch goo made empty, as the host makes one before reading into it, names itself.
            Assert.Equal("Null Patch", new GH_Patch().ToString());

            var pipeline = new DisplayPipeline();
            var param = (P_Patch)c.Params.Output[0];
            param.DrawViewportWires(new GH_PreviewArgs(pipeline));
            Assert.Empty(pipeline.Drawn);
            param.DrawViewportMeshes(new GH_PreviewArgs(pipeline));
            Assert.Equal(new[] { patches[0].Value, patches[2].Value, patches[3].Value },
                pipeline.Drawn.Where(i => i.Method == nameof(DisplayPipeline.DrawBrepShaded)).Select(i => i.Geometry));
        }

        [Fact]
        public void UnrollMuqarnasLaysEachPatchFlatKeepingItsEdges()
        {
            var patch = CreatePatch(Build(), 1);
            var u = Unroll(patch);
            var packs = Packs(u);
            var blueprint = Blueprint(patch, out var muq);
            var lattice = muq.GetLattice();

            // The ring has no face, so no piece; the triangles take the extrusion (safe) path, the
            // planar rectangle the flat one.
            Assert.Null(packs[1]);
            Assert.Equal(new[] { UnroleApproach.Revising, UnroleApproach.Revising, UnroleApproach.Flat }, packs.Where(i => i != null).Select(i => i.Approach).ToArray());
            Assert.Equal(new[] { "Unrolled Patch*", "Unrolled Patch*", "Unrolled Patch▫" }, Host.Out(u, 0).Where(i => i != null).Select(i => i.ToString().Split(' ')[0] + " " + i.ToString().Split(' ')[1]));
            foreach (var i in new[] { 0, 2, 3 })
            {
                var pack = packs[i];
                Assert.Equal(i, pack.Index);
                Assert.Same(blueprint[i], pack.Patch);
                // Every border keeps its length, and the piece lies in XY.
                SameLengths(blueprint[i].Treg.TCons.Select(t => lattice[t]), pack.OriginalEdges, 0.01);
                Assert.All(pack.OriginalEdges, e => Assert.Equal(0, e.GetBoundingBox(false).Max.Z, 9));
                Assert.Equal(0, pack.FlatBrep.GetBoundingBox(false).Max.Z, 9);
            }
            // The rectangle is laid with its lowest corner at the origin.
            var rect = packs[3].BBox();
            Assert.True(rect.Min.DistanceTo(new Point3d(0, 0, 0)) < 1e-9 && rect.Max.DistanceTo(new Point3d(2, 1, 0)) < 1e-9);
        }

        [Fact]
        public void SafeTrianglesMenuSwitchesBetweenDirectAndExtrusionUnroll()
        {
            var patch = CreatePatch(Build(), 1);
            var u = Unroll(patch);
            Blueprint(patch, out var muq);
            var lattice = muq.GetLattice();
            var expected = Packs(u)[0].Patch.Treg.TCons.Select(t => lattice[t]).ToList();

            ToolStripMenuItem Item()
            {
                var menu = new ContextMenuStrip();
                u.AppendMenuItems(menu);
                return menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Safe Triangles");
            }

            Assert.True(Item().Checked);
            Item().PerformClick();
            Assert.False(Item().Checked);
            Unroll(patch, c: u);
            var direct = Packs(u)[0];
            Assert.Equal(UnroleApproach.Normal, direct.Approach);
            SameLengths(expected, direct.OriginalEdges, 0.01);
            Assert.All(direct.OriginalEdges, e => Assert.Equal(0, e.GetBoundingBox(false).Max.Z, 9));

            Item().PerformClick();
            Unroll(patch, c: u);
            Assert.Equal(UnroleApproach.Revising, Packs(u)[0].Approach);
        }

        // Patch 0 is the triangle a-b-c (links 0 a-b, 1 a-c, 3 b-c): a-b and a-c border the ring
        // (patch 1), b-c the other triangle (patch 2).
        [Theory]
        [InlineData(0, "E 00|E 01|E 03", 9)]
        [InlineData(1, "P 01|P 01|P 02", 4)]
        [InlineData(2, "E00/ P01|E01/ P01|E03/ P02", 4)]
        public void TagsNameTheGlobalEdgeAndTheNeighbourPatch(int method, string tags, int globalDots)
        {
            var u = Unroll(CreatePatch(Build(), 1), method);
            var piece = Packs(u)[0];
            Assert.Equal(tags, string.Join("|", piece.Dots.Select(i => i.Text).OrderBy(i => i)));
            // Each tag sits on the middle of its flattened border.
            Assert.All(piece.Dots, d => Assert.Contains(piece.OriginalEdges, e => e.PointAtNormalizedLength(0.5).DistanceTo(d.Point) < 0.05));
            // The global dots number the lattice edges (method 0) or the patches.
            Assert.Equal(Enumerable.Range(0, globalDots).Select(i => i.ToString("00")), u.GloDots.Select(i => i.Text));
        }

        [Fact]
        public void BakePutsEachPieceOnTheCutLayerGroupedWithItsNumber()
        {
            var u = Unroll(CreatePatch(Build(), 1));
            var pieces = Packs(u).Where(i => i != null).ToList();
            var doc = Rhino.RhinoDoc.CreateHeadless(null);
            var ids = new List<Guid>();
            u.BakeGeometry(doc, ids);

            Assert.Equal(new[] { "CNC-cut", "Edges-text", "Tags" }, doc.Layers.Select(i => i.Name));
            var onLayer = doc.Objects.ToLookup(o => doc.Layers[o.Attributes.LayerIndex].Name);
            Assert.Equal(10, onLayer["CNC-cut"].Count());
            Assert.Empty(onLayer["Edges-text"]);
            // Tags: one number per piece at its centre, one per lattice edge at its middle.
            Assert.Equal(new[] { "0", "1", "2", "0", "1", "2", "3", "4", "5", "6", "7", "8" }, onLayer["Tags"].Select(o => ((TextDot)o.Geometry).Text));
            Assert.Equal(13, ids.Count);
            for (var i = 0; i < pieces.Count; i++)
            {
                var cut = doc.Groups.GroupMembers(2 * i);
                SameLengths(pieces[i].OriginalEdges, cut.Select(o => (Curve)o.Geometry), 1e-9);
                var numbered = doc.Groups.GroupMembers(2 * i + 1);
                Assert.Equal(cut.Select(o => o.Id), numbered.Take(cut.Length).Select(o => o.Id));
                var number = (TextDot)numbered.Single(o => !cut.Contains(o)).Geometry;
                Assert.Equal((i.ToString(), pieces[i].Center), (number.Text, number.Point));
            }
        }

        [Fact]
        public void ArrangeUnrollsJoinsThePiecesAndLaysThemInARow()
        {
            var u = Unroll(CreatePatch(Build(), 1));
            var pieces = Packs(u).Where(i => i != null).ToList();
            var a = Host.Place<F_UnrolExpander>(u.Params.Output[0], 0.3);
            Host.Solve(a);

            var jags = Host.Values<Curve>(a, 0);
            var cuts = a.Params.Output[1].VolatileData;
            var points = a.Params.Output[2].VolatileData;
            var texts = a.Params.Output[3].VolatileData;
            var xforms = Host.Values<Transform>(a, 4);
            Assert.Equal(3, jags.Count);
            Assert.All(jags, j => Assert.True(j.IsClosed));
            // One dash per whole segment of 0.3: borders 2, 2.59, 1.51 give 6 + 8 + 5; the
            // rectangle's 2, 1, 2, 1 give 6 + 3 + 6 + 3.
            Assert.Equal(new[] { 19, 19, 18 }, Enumerable.Range(0, 3).Select(i => cuts.get_Branch(i).Count));
            // Pieces go along the row, X apart, 1.3 times the widest piece.
            var x = pieces.Max(i => i.BBox().Diagonal.X) * 1.3;
            for (var i = 0; i < 3; i++)
            {
                Assert.Equal(Transform.Translation(x * i, 0, 0), xforms[i]);
                Assert.Equal(pieces[i].Dots.Select(d => xforms[i] * d.Point), points.get_Branch(i).Cast<GH_Point>().Select(p => p.Value));
                Assert.Equal(pieces[i].Dots.Select(d => d.Text), texts.get_Branch(i).Cast<GH_String>().Select(s => s.Value));
                var box = jags[i].GetBoundingBox(false);
                Assert.Equal(0, box.Max.Z, 9);
                Assert.InRange(box.Min.X, x * i - 0.2, x * i + pieces[i].BBox().Diagonal.X + 0.2);
            }
        }

        static GraphNet.PatchModes PatchMode(string pattern) =>
            (GraphNet.PatchModes)typeof(MuQ).GetMethod("PatchMode_Define", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { pattern.Select(i => i == 'F' ? Flat : i == 'I' ? I : Bridge).ToList() });

        [Theory]
        [InlineData("", GraphNet.PatchModes.NA)]
        [InlineData("FFFFF", GraphNet.PatchModes.Flat)]
        [InlineData("FFFFB", GraphNet.PatchModes.NA)]
        [InlineData("FBB", GraphNet.PatchModes.Normal)]
        [InlineData("FBFB", GraphNet.PatchModes.Normal)]
        [InlineData("FFB", GraphNet.PatchModes.NA)]
        [InlineData("FBBF", GraphNet.PatchModes.NA)]
        [InlineData("BBB", GraphNet.PatchModes.TiltUp)]
        [InlineData("IFIF", GraphNet.PatchModes.TiltUp)]
        [InlineData("FIB", GraphNet.PatchModes.TiltUp)]
        public void PatchModeFollowsTheLinksAroundTheLoop(string pattern, GraphNet.PatchModes mode) =>
            Assert.Equal(mode, PatchMode(pattern));

        [Fact]
        public void UnrollPackBoundsCentresAndPackages()
        {
            var edges = new Curve[] { new LineCurve(new Point3d(0, 0, 0), new Point3d(4, 0, 0)), new LineCurve(new Point3d(4, 0, 0), new Point3d(4, 2, 1)) };
            var dots = new[] { new TextDot("a", new Point3d(1, 0, 3)), new TextDot("b", new Point3d(3, 2, 5)) };
            var pack = new C_UnrolePack(5, null, edges, dots, UnroleApproach.Normal, null);
            edges[0].Transform(Transform.Translation(9, 9, 9));
            dots[0].Point = Point3d.Origin;

            Assert.Equal(new BoundingBox(new Point3d(0, 0, 0), new Point3d(4, 2, 1)), pack.BBox());
            Assert.Equal(new Point3d(2, 1, 0), pack.Center);
            var package = pack.GetPackage().Objects;
            Assert.Equal(new[] { 2, 2 }, package.Take(2).Select(i => ((GH_GeometryGroup)i).Objects.Count));
            Assert.Equal(new Point3d(3, 2, 5), ((GH_Point)((GH_GeometryGroup)package[1]).Objects[1]).Value);
            Assert.Equal(pack.Center, ((GH_Point)package[2]).Value);

            var bare = new C_UnrolePack(0, null, new Curve[0], null, UnroleApproach.Flat, null);
            Assert.False(bare.BBox().IsValid);
            Assert.Equal(Point3d.Unset, bare.Center);
            Assert.False(new C_UnrolePack().IsValid);
        }
    }
}
