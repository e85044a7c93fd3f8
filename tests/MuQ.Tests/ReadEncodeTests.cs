/*
 * Tests reading and encoding a muqarnas. Nearly every test starts from the same five-node pyramid,
 * built by the From Topology component. Its output feeds a reader (the decompose, patch, flat-node
 * and JSON components), and the test checks that reader's outputs. Rule tests call the static
 * helpers directly: byte serialization, profile (qouse) construction, level-mode classification
 * and projection. Two tests change process-wide state: the preview-colouring statics and the
 * picked-polyline hook. Each saves that state and restores it in a finally block so that later
 * tests see it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using MelriTo;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Xunit;

namespace MuQ.Tests
{
    /// <summary>
    /// Reading a muqarnas (decompositions, flat nodes), encoding it (ToJSON, FromJSON), the Qause
    /// projector and the Qouse profile parameter.
    /// </summary>
    public class ReadEncodeTests
    {
        // The pyramid of BuildTests (a w x w square at height 0, apex at height h), built From
        // Topology behind the gate; the readers are wired to its output.
        static M_FromTopology Builder(double w = 1, double h = 1, params IGH_Param[] qouseSources)
        {
            // Indices 0–3 are the base corners in counter-clockwise order and index 4 is the apex.
            // The topology branches below refer to nodes by these indices.
            Point3d[] pts =
            {
                new Point3d(0, 0, 0), new Point3d(w, 0, 0), new Point3d(w, w, 0), new Point3d(0, w, 0),
                new Point3d(w / 2, w / 2, h),
            };
            var tree = new GH_Structure<GH_Integer>();
            // Branch i lists the neighbours of node i. Each base corner joins its two adjacent
            // corners and the apex, and the apex joins all four corners. The 16 entries therefore
            // describe 8 undirected links.
            int[][] pp = { new[] { 1, 3, 4 }, new[] { 0, 2, 4 }, new[] { 1, 3, 4 }, new[] { 0, 2, 4 }, new[] { 0, 1, 2, 3 } };
            for (var i = 0; i < pp.Length; i++) tree.AppendRange(pp[i].Select(n => new GH_Integer(n)), new GH_Path(i));
            var b = Host.Place<M_FromTopology>(pts, tree);
            // Extra sources go to input 2, the profile input. This is how the colouring test feeds
            // a swatch or gradient into the builder.
            foreach (var s in qouseSources) b.Params.Input[2].AddSource(s);
            Host.SolveBehindGate(b);
            return b;
        }

        /// <summary>
        /// The source goes first, so it lands on the reader's input 0. Any extra values fill the
        /// following inputs in order.
        /// </summary>
        static T Read<T>(IGH_Param source, params object[] more) where T : GH_Component, new() =>
            Host.Solve(Host.Place<T>(new object[] { source }.Concat(more).ToArray()));

        /// <summary>
        /// Takes control points, not sampled points. Comparing a curve therefore checks its whole
        /// NURBS structure, including the number of control points.
        /// </summary>
        static double[][] Xyz(Curve c) => c.ToNurbsCurve().Points.Select(p => new[] { p.Location.X, p.Location.Y, p.Location.Z }).ToArray();

        /// <summary>
        /// The point count must match exactly. Only each coordinate gets the tolerance, so an extra
        /// or missing control point fails even if the shape is close.
        /// </summary>
        static void Near(double[][] expected, Curve c, double tolerance = 1e-9)
        {
            var got = Xyz(c);
            Assert.Equal(expected.Length, got.Length);
            for (var i = 0; i < got.Length; i++)
                for (var k = 0; k < expected[i].Length; k++) Assert.InRange(got[i][k], expected[i][k] - tolerance, expected[i][k] + tolerance);
        }

        /// <summary>
        /// Turns a flat list of x,y pairs into points with z = 0. For example, P(0, 0, 0, 0.35)
        /// gives (0,0,0) and (0,0.35,0). An odd trailing value is dropped.
        /// </summary>
        static double[][] P(params double[] xy) =>
            Enumerable.Range(0, xy.Length / 2).Select(i => new[] { xy[2 * i], xy[2 * i + 1], 0.0 }).ToArray();

        /// <summary>
        /// Formats each branch as path, "x" and item count. For example, "{0;0}x3" is branch {0;0}
        /// holding three items.
        /// </summary>
        static string Paths(IGH_Param p) => string.Join(" ", p.VolatileData.Paths.Select(x => x + "x" + p.VolatileData.get_Branch(x).Count));

        // Internal statics of the plug-in, reached by name.
        static readonly Type PrevType = typeof(MuQ).Assembly.GetType("MuQ.C_MuqPrev");
        /// <summary>
        /// Default reflection binding finds only public fields. These statics are therefore public
        /// fields on a type that is not visible to the test assembly.
        /// </summary>
        static object Prev(string name) => PrevType.GetField(name).GetValue(null);
        static void Prev(string name, object v) => PrevType.GetField(name).SetValue(null, v);

        // ---- jobs ----------------------------------------------------------------------------

        [Fact]
        public void MuqarnasDecomposeGivesPointsTopologiesModesAndEdges()
        {
            // The default builder is 1 wide and 1 high, so the apex is (0.5, 0.5, 1).
            var c = Read<Decompose_MuQ>(Builder().Params.Output[0]);
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0), new Point3d(0.5, 0.5, 1) },
                Host.Values<Point3d>(c, 0));
            // Output 1 flattens the neighbour tree of the builder in node order. The path check
            // below shows it kept as one branch per node.
            Assert.Equal(new[] { 1, 3, 4, 0, 2, 4, 1, 3, 4, 0, 2, 4, 0, 1, 2, 3 }, Host.Values<int>(c, 1));
            Assert.Equal("{0;0}x3 {0;1}x3 {0;2}x3 {0;3}x3 {0;4}x4", Paths(c.Params.Output[1]));
            // Each undirected link appears once, lower index first: 0-1, 0-3, 0-4, 1-2, 1-4, 2-3,
            // 2-4, 3-4. Eight links come from sixteen neighbour entries.
            Assert.Equal(new[] { 0, 1, 0, 3, 0, 4, 1, 2, 1, 4, 2, 3, 2, 4, 3, 4 }, Host.Values<int>(c, 2));
            // Tier links of the base are Flat (2), links to the apex Bridge (0).
            Assert.Equal(new[] { 2, 2, 0, 2, 0, 2, 0, 0 }, Host.Values<int>(c, 3));
            var edges = Host.Values<Curve>(c, 4);
            // Link 0 (0-1) is Flat, so it stays a straight two-point line along the base.
            Near(new[] { new[] { 0, 0, 0.0 }, new[] { 1, 0, 0.0 } }, edges[0]);
            // The bridge 0-4 follows the default profile: (0,0.35) and (0,0.4475) rise over node 0.
            Near(new[] { new[] { 0, 0, 0.0 }, new[] { 0, 0, 0.35 }, new[] { 0, 0, 0.4475 }, new[] { 0.5, 0.5, 1 } }, edges[2]);
            Assert.Equal(Enumerable.Range(0, 8), Host.Values<int>(c, 5));
        }

        [Fact]
        public void LevelDecomposeGroupsPointsAndTopologyByLevel()
        {
            // Height 3 places the apex on a second level at z = 3. The level heights are therefore
            // 0 and 3.
            var c = Read<Decompose_MuQ_Hyper>(Builder(1, 3).Params.Output[0]);
            Assert.Equal(new[] { 0, 3 }, Host.Values<int>(c, 0));
            Assert.Equal("{0}x4 {1}x1", Paths(c.Params.Output[1]));
            Assert.Equal(new Point3d(0.5, 0.5, 3), Host.Values<Point3d>(c, 1)[4]);
            // Neighbours of each node, by level of the node: four base nodes, then the apex.
            Assert.Equal("{0;0}x3 {0;1}x3 {0;2}x3 {0;3}x3 {1;0}x4", Paths(c.Params.Output[2]));
            // The four base nodes hold 3 neighbours each, so skipping 12 reaches the apex branch.
            // Its neighbours are the four corners.
            Assert.Equal(new[] { 0, 1, 2, 3 }, Host.Values<GraphNet.ComplexNode>(c, 2).Skip(12).Select(n => n.GlobalID));
            // The two end nodes of each connection; the last joins node 3 to the apex on level 1.
            Assert.Equal(Enumerable.Range(0, 8).Select(i => "{0;" + i + "}x2"), Paths(c.Params.Output[3]).Split(' '));
            // Eight connections of two nodes each make 16 items. Skipping 14 leaves the pair of
            // link 7, which is 3-4.
            Assert.Equal(new[] { "3 0", "4 1" }, Host.Values<GraphNet.ComplexNode>(c, 3).Skip(14).Select(n => n.GlobalID + " " + n.Level));
            Assert.Equal(new[] { 2, 2, 0, 2, 0, 2, 0, 0 }, Host.Values<int>(c, 4));
        }

        [Fact]
        public void DecomposePatchGivesEachPatchOfCreatePatch()
        {
            // Patch creation runs behind the gate like the builder. Only its output is then read
            // by Decompose Patch.
            var patch = Host.Place<Patch_FromMuQ>(Builder().Params.Output[0]);
            Host.SolveBehindGate(patch);
            var c = Read<Decompose_Patch>(patch.Params.Output[0]);
            // Four ruled sides; the flat base (four Flat links) has no face.
            Assert.Equal(new[] { "Normal", "NA", "Normal", "Normal", "Normal" }, Host.Values<string>(c, 2));
            Assert.Equal(new[] { true, false, true, true, true }, Host.Out(c, 0).Select(g => g != null && g.IsValid));
            Assert.Equal(Enumerable.Range(0, 5), Host.Values<int>(c, 3));
            // Patch 1 is the NA base. Its plane must still sit at the base centre with a vertical
            // normal, in either direction.
            var na = Host.Values<Plane>(c, 1)[1];
            Assert.True(na.Origin.DistanceTo(new Point3d(0.5, 0.5, 0)) < 1e-9);
            Assert.Equal(1, Math.Abs(na.ZAxis.Z), 9);
            // Create Patch walks the regions in a shuffled order, so each chain may start anywhere
            // and run either way: compare the links of each patch as sets.
            var ids = c.Params.Output[5].VolatileData;
            Assert.Equal(new[] { "0 2 4", "0 1 3 5", "1 2 7", "3 4 6", "5 6 7" },
                ids.Paths.Select(x => string.Join(" ", ids.get_Branch(x).Cast<GH_Integer>().Select(g => g.Value).OrderBy(v => v))));
            // Patch-Node holds the A end (the first node of C-Topo) of each of those links.
            int[] a = { 0, 0, 0, 1, 1, 2, 2, 3 };
            Assert.Equal(Host.Values<int>(c, 5).Select(e => a[e]), Host.Values<int>(c, 4));
        }

        [Fact]
        public void DisplayFlatNodesGivesFlatNodesReferencesAndDots()
        {
            // Width 2 and height 1 put the base corners at 0 and 2 and the apex at (1, 1, 1). Its
            // flat node is (1, 1, 0).
            var c = Read<DisplayFlatNodes>(Builder(2, 1).Params.Output[0]);
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 2, 0), new Point3d(0, 2, 0), new Point3d(1, 1, 0) },
                Host.Values<Point3d>(c, 0));
            Assert.Equal(new[] { 0.0, 1.0 }, Host.Values<double>(c, 1));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Host.Values<int>(c, 2));
            Assert.Equal(new[] { 0, 0, 0, 0, 1 }, Host.Values<int>(c, 3));

            var pipeline = new DisplayPipeline();
            c.DrawViewportMeshes(new GH_PreviewArgs(pipeline));
            var dots = pipeline.Drawn.Where(d => d.Method == "DrawDot").ToList();
            // Five nodes, each drawn as a real dot and a flat dot, give 10 dots. Skipping 8 leaves
            // the apex pair.
            Assert.Equal(10, dots.Count);
            // Each reference group: its real node (azure), then its flat node (indian red), same label.
            Assert.Equal(new object[] { new Point3d(1, 1, 1), new Point3d(1, 1, 0) }, dots.Skip(8).Select(d => d.Geometry));
            Assert.Equal(new[] { Color.Azure, Color.IndianRed }, dots.Skip(8).Select(d => d.Colour));
            Assert.All(dots.Skip(8), d => Assert.Equal("4", d.Text));
            // The clipping box spans the real geometry, from the base corner (0,0,0) up to the
            // apex height at (2,2,1).
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(2, 2, 1) }, new[] { c.ClippingBox.Min, c.ClippingBox.Max });
        }

        [Fact]
        public void ToJsonEncodesAndFromJsonReadsBackAtEitherSize()
        {
            // 128 wide, with a margin of 1 on each side, is scaled by 0.5 to the 65 wide standard,
            // centred on the origin.
            var json = Read<ToJSON>(Builder(128, 40).Params.Output[0]);
            var standard = Read<FromJSON>(json.Params.Output[0]);
            // The extra true argument asks for the encoding read back at its original size instead
            // of the standard one. Compare the ±32 and 20 values above with 64 and 40 below.
            var original = Read<FromJSON>(json.Params.Output[0], true);

            // Worked numbers: the half-widths of 64 scale to ±32, and the height of 40 scales to
            // 20. The apex sits at the centre (0, 0) on level 1.
            Assert.Equal(new[]
            {
                "Levels :   0  20",
                "Edges :   0^1  0^3  0^4  1^2  1^4  2^3  2^4  3^4",
                "Nodes :   Node2(-32, -32) tag 0  Node2(32, -32) tag 1  Node2(32, 32) tag 2  Node2(-32, 32) tag 3  Node2(0, 0) tag 4",
                "RealNodes :   [0 - 0^0]  [1 - 1^0]  [2 - 2^0]  [3 - 3^0]  [4 - 4^1]",
            }, Host.Values<string>(standard, 1));
            var big = Host.Values<MuQ>(original, 0).Single();
            Assert.Equal(new[] { 0.0, 40.0 }, big.Heights);
            Assert.Equal(new Point3d(64, 64, 0), big.Points[2]);
            Assert.Equal(new Point3d(0, 0, 40), big.Points[4]);
            Assert.Equal(8, big.Net.Ct.Count);
            // The default profile is degree 3, and it survives the round trip through the
            // encoding.
            Assert.Equal(3, big.QauseCurve.Value.Degree);
        }

        [Fact]
        public void QauseWarnsWhileLayerAHasNoAccess()
        {
            var c = Host.Solve(Host.Place<T_GhoseFromLine>(new Line(0, 0, 0, 3, 4, 2)));
            // Without access the component only warns and outputs nothing. The projection path is
            // therefore tested below through the static helper.
            Assert.Equal(new[] { "You have not been authorized for this layer!" }, c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(Host.Out(c, 0));
        }

        // What Qause's SolveInstance does past its access check, for each line.
        static Curve Qause(Line line, Curve profile, out GraphNet.LevelModes mode)
        {
            // Ordering the line upward makes the projected curve always rise from its lower end. A
            // flipped input gives the same control points.
            if (line.FromZ > line.ToZ) line.Flip();
            return MuQ.Projector(line, profile, out mode);
        }

        [Fact]
        public void QauseProjectsLinesOntoTheQouseWithTheirModes()
        {
            var q = new G_Qouse().Value;
            // The profile heights scale with the rise of 2. For example, 0.35 × 2 = 0.7 and 0.4475
            // × 2 = 0.895, both placed over the lower end.
            var bridge = new[] { new[] { 0, 0, 0.0 }, new[] { 0, 0, 0.7 }, new[] { 0, 0, 0.895 }, new[] { 3, 4, 2.0 } };
            Near(bridge, Qause(new Line(0, 0, 0, 3, 4, 2), q, out var m0));
            // A line running down is turned up first: the same qause.
            Near(bridge, Qause(new Line(3, 4, 2, 0, 0, 0), q, out var m1));
            Near(new[] { new[] { 1, 1, 1.0 }, new[] { 1, 1, 3.0 } }, Qause(new Line(1, 1, 1, 1, 1, 3), q, out var m2));
            Near(new[] { new[] { 0, 0, 1.0 }, new[] { 2, 0, 1.0 } }, Qause(new Line(0, 0, 1, 2, 0, 1), q, out var m3));
            Assert.Equal(new[] { GraphNet.LevelModes.Bridge, GraphNet.LevelModes.Bridge, GraphNet.LevelModes.I, GraphNet.LevelModes.Flat },
                new[] { m0, m1, m2, m3 });
        }

        public static IEnumerable<object[]> QouseCasts => new[]
        {
            // default (0.35, 0.15): degree 3, third point 0.65 * 0.15 + 0.35
            new object[] { new GH_Colour(Color.Red), 3, P(0, 0, 0, 0.35, 0, 0.4475, 1, 1) },
            // a number n stands for (-0.15, n): opposite signs, degree 2
            new object[] { new GH_Number(0.5), 2, P(0, 0, 0, 0.15, 0, 0.575, 1, 1) },
            new object[] { new GH_ComplexNumber(new Complex(0.2, 0.5)), 3, P(0, 0, 0, 0.2, 0, 0.6, 1, 1) },
            // the point (1, 0) read on QY0, QY1, QX2 and QY2, halved
            new object[] { new GH_Point(new Point3d(1, 0, 0)), 2, P(0, 0, 0, 0.3, 0, 0.5, 0.4, 0.7, 1, 1) },
            // a curve is normalised from (2,1) to (6,3)
            new object[] { new GH_Curve(Curve.CreateControlPointCurve(new[] { new Point3d(2, 1, 0), new Point3d(4, 2, 0), new Point3d(6, 3, 0) }, 2)), 2, P(0, 0, 0.5, 0.5, 1, 1) },
        };

        [Theory]
        [MemberData(nameof(QouseCasts))]
        public void QouseParameterCastsItsSources(IGH_Goo source, int degree, double[][] points)
        {
            var p = new P_Qouse();
            p.SetPersistentData(source);
            // CollectData moves the persistent value through the parameter's cast into volatile
            // data. That cast result is what the test checks.
            p.CollectData();
            var q = Assert.IsType<G_Qouse>(p.VolatileData.AllData(true).Single());
            Assert.Equal(degree, q.Value.Degree);
            Near(points, q.Value);
        }

        [Fact]
        public void QouseTextAuthAddsAnAuthInfoToTheActiveDocument()
        {
            var doc = Grasshopper.Instances.ActiveCanvas.Document;
            var before = doc.Objects.ToList();
            var p = new P_Qouse();
            p.SetPersistentData("auth");
            // Only objects that appeared during SetPersistentData count. Objects already in the
            // shared active document are excluded.
            var added = doc.Objects.Except(before).OfType<MuqAuthInfo>().ToList();
            try
            {
                Assert.Single(added);
                // The cast itself fails: the parameter keeps no value.
                Assert.Equal(0, p.PersistentDataCount);
            }
            finally { added.ForEach(o => doc.RemoveObject(o, false)); }
        }

        [Fact]
        public void QouseParameterPromptTakesThePickedPolyline()
        {
            // NextPolyline is static and replaces the interactive pick. The old value is restored
            // in finally so other tests are not affected.
            var before = RhinoGet.NextPolyline;
            try
            {
                RhinoGet.NextPolyline = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(1, 2, 0), new Point3d(2, 3, 0), new Point3d(4, 4, 0) });
                var p = new P_Qouse();
                Assert.Equal(GH_GetterResult.success, p.PromptSingular());
                var q = p.PersistentData.AllData(true).Single().Value;
                Assert.Equal(3, q.Degree);
                // The polyline spans 4 in x and in y, so each point is divided by 4. For example,
                // (1,2) becomes (0.25, 0.5). Four points give degree 3.
                Near(P(0, 0, 0.25, 0.5, 0.5, 0.75, 1, 1), q);
                // The plural prompt is not supported and simply returns cancel.
                Assert.Equal(GH_GetterResult.cancel, p.PromptPlural());
                // A cancelled pick cancels the prompt and keeps the profile.
                RhinoGet.NextPolyline = null;
                Assert.Equal(GH_GetterResult.cancel, p.PromptSingular());
                Assert.Same(q, p.PersistentData.AllData(true).Single().Value);
            }
            finally { RhinoGet.NextPolyline = before; }
        }

        [Fact]
        public void GradientOrSwatchSourceSwitchesThePreviewColouring()
        {
            // The preview colouring lives in process-wide statics. All three are captured here and
            // written back in finally.
            var saved = new[] { "IsMonotone", "SingleColor", "Gradient" }.ToDictionary(n => n, Prev);
            try
            {
                Color BridgeColour(M_FromTopology b)
                {
                    var pipeline = new DisplayPipeline();
                    ((IGH_PreviewObject)b.Params.Output[0]).DrawViewportWires(new GH_PreviewArgs(pipeline));
                    var colours = pipeline.Drawn.Where(d => d.Method == "DrawCurve").Select(d => d.Colour).ToList();
                    // Flat links keep dark green whatever the source. Only the bridge colour
                    // follows the swatch or gradient.
                    Assert.Equal(4, colours.Count(k => k == Color.DarkGreen)); // the Flat base links
                    return colours.Where(k => k != Color.DarkGreen).Distinct().Single();
                }

                var swatch = new GH_ColourSwatch { SwatchColour = Color.Orange };
                var b1 = Builder(1, 1, swatch);
                // A swatch source switches the builder to a single colour and sets IsMonotone.
                Assert.True((bool)Prev("IsMonotone"));
                Assert.Equal(Color.Orange, BridgeColour(b1));

                var gradient = new GH_GradientControl { Gradient = new GH_Gradient(new[] { 0.0, 1.0 }, new[] { Color.Blue, Color.Yellow }) };
                var b2 = Builder(1, 1, gradient.Params.Output[0]);
                Assert.False((bool)Prev("IsMonotone"));
                // The gradient object itself is stored, not a copy. The test checks identity with
                // Same.
                Assert.Same(gradient.Gradient, Prev("Gradient"));
                // The bridges start on level 0, the lower end of the gradient.
                Assert.Equal(Color.Blue.ToArgb(), BridgeColour(b2).ToArgb());
            }
            finally { foreach (var kv in saved) Prev(kv.Key, kv.Value); }
        }

        // ---- rules ---------------------------------------------------------------------------

        [Fact]
        public void SerialHelperPacksValuesInTwoByteThousandths()
        {
            // Values are stored as whole thousandths in two bytes. So 1.2344 reads back as 1.234,
            // and ±32.767 is the largest magnitude that fits.
            Assert.Equal(new[] { 1.234, -32.767, 0.5 }, SerialHelper.ToDoubleArray(SerialHelper.Serialize(new[] { 1.2344, -32.767, 0.5 })));
            // 32.768 needs 32768 thousandths, one past the two-byte signed maximum of 32767, so it
            // overflows.
            Assert.Throws<OverflowException>(() => SerialHelper.Serialize(32.768));
            // An odd trailing byte is left out; the pair index becomes the node tag.
            Assert.Equal(new[] { 1.0 }, SerialHelper.ToDoubleArray(new byte[] { 0xE8, 0x03, 0x07 }));
            // Consecutive value pairs become node x,y. Here (1,2) gets tag 0 and (−3,4) gets tag
            // 1.
            var nodes = SerialHelper.ToNodes(SerialHelper.Serialize(new[] { 1.0, 2.0, -3.0, 4.0 }));
            Assert.Equal(new[] { "1 2 0", "-3 4 1" }, nodes.Select(n => $"{n.x} {n.y} {n.tag}"));
            // Real nodes are (tag, level) byte pairs, indexed in order; edges are index pairs.
            var real = SerialHelper.ToRealNodes(nodes, new byte[] { 1, 0, 0, 2, 1, 3 });
            Assert.Equal(new[] { "(0)[1^0]", "(1)[0^2]", "(2)[1^3]" }, real.Select(r => r.ToString()));
            // Each byte pair indexes real nodes. (2,0) links real 2 with real 0, and (0,1) links
            // real 0 with real 1.
            var edges = SerialHelper.ToEdges(real, new byte[] { 2, 0, 0, 1 });
            Assert.Equal(new[] { " [0-2] ", " [0-1] " }, edges.Select(e => e.ToString()));
            Assert.Equal(new[] { MuQLite.Edge.CType.Up, MuQLite.Edge.CType.Bridge }, edges.Select(e => e.Type).ToArray());
            // Two real nodes built from the same flat node on different levels make a Tier edge.
            Assert.Equal(MuQLite.Edge.CType.Tier, new MuQLite.Edge(real[1], new MuQLite.RealNode(nodes[1], 2)).Type);
        }

        [Theory]
        [InlineData(0.35, 0.15)]
        [InlineData(-0.2, 0.6)]
        public void QouseEncodingKeepsItsInnerPointsAndDegree(double a, double b)
        {
            var q = new G_Qouse(a, b);
            var back = SerialHelper.ToQouse(q.Value.Degree, SerialHelper.Serialize(q));
            Assert.Equal(q.Value.Degree, back.Value.Degree);
            // The tolerance is half a thousandth, which matches the rounding of the thousandths
            // encoding.
            Near(Xyz(q.Value), back.Value, 0.0005 + 1e-12);
        }

        [Fact]
        public void MuQLiteStandardizesOnlyWideMuqarnas()
        {
            var narrow = new MuQLite(Builder(4, 2).Params.Output[0].VolatileData.AllData(true).OfType<GH_MuQ>().Single().Value);
            // Four wide plus a margin of 1 on each side is 6, which fits the 65-wide standard. The
            // scale stays 1 and only centring applies, so the corner 0 moves to (−2, −2).
            Assert.Equal(1, narrow.Standardize());
            Assert.Equal(new[] { -2.0, -2.0 }, new[] { narrow.Nodes[0].x, narrow.Nodes[0].y });
            Assert.Equal(new[] { 0.0, 2.0 }, narrow.Levels);
            var wide = new MuQLite(Builder(258, 10).Params.Output[0].VolatileData.AllData(true).OfType<GH_MuQ>().Single().Value);
            // 258 + 2 = 260, and 65 / 260 = 0.25. Node 2 at 258 is 129 from the centre, so it
            // becomes 32.25. The height of 10 becomes 2.5.
            Assert.Equal(0.25, wide.Standardize());
            Assert.Equal(new[] { 32.25, 32.25 }, new[] { wide.Nodes[2].x, wide.Nodes[2].y });
            Assert.Equal(new[] { 0.0, 2.5 }, wide.Levels);
        }

        [Theory]
        // Signs: opposite give degree 2, same or a zero degree 3; values clamp to [-1, 1].
        [InlineData(0.35, 0.15, 3, 0.35, 0.4475)]
        [InlineData(-0.35, -0.15, 3, 0.35, 0.4475)]
        [InlineData(-0.5, 0.5, 2, 0.5, 0.75)]
        [InlineData(0, -0.5, 3, 0, 0.5)]
        [InlineData(3, -2, 2, 1, 1)]
        public void GhouseAdaptorDegreeAndClamping(double re, double im, int degree, double y1, double y2)
        {
            var q = new G_Qouse(re, im);
            Assert.Equal(degree, q.Value.Degree);
            // Every case produces a profile from (0,0) to (1,1) whose two inner points lie on x =
            // 0 at heights y1 and y2.
            Near(P(0, 0, 0, y1, 0, y2, 1, 1), q.Value);
        }

        [Fact]
        public void GhouseAdaptorNormalisesACurveRunningBackwards()
        {
            // From (6,3,5) back to (2,1,1): reversed, moved to the origin, scaled by 1/4 and 1/2, Z dropped.
            var c = MuQ.GhouseAdaptor(Curve.CreateControlPointCurve(new[] { new Point3d(6, 3, 5), new Point3d(2, 2, 3), new Point3d(2, 1, 1) }, 2));
            // Worked example: after reversal the start is (2,1) and the span is 4 by 2. The middle
            // point (2,2) maps to (0, 0.5).
            Near(P(0, 0, 0, 0.5, 1, 1), c);
        }

        [Theory]
        [InlineData(0, 0, 0, 2, 0, 0.0005, GraphNet.LevelModes.Flat)]
        [InlineData(0, 0, 0, 0.0005, 0, 2, GraphNet.LevelModes.I)]
        [InlineData(0, 0, 2, 0, 0, 0, GraphNet.LevelModes.I)]
        [InlineData(0, 0, 0, 1, 0, 0.01, GraphNet.LevelModes.Bridge)]
        [InlineData(1, 0, 3, 0, 0, 1, GraphNet.LevelModes.Bridge)]
        public void LevelModeOfALine(double x0, double y0, double z0, double x1, double y1, double z1, GraphNet.LevelModes mode)
        {
            var line = new Line(x0, y0, z0, x1, y1, z1);
            Assert.Equal(mode, MuQ.LevelMode(line));
            // Only Bridge links follow the profile; the others stay straight.
            var c = MuQ.Projector(line, mode, new G_Qouse().Value);
            Assert.Equal(mode == GraphNet.LevelModes.Bridge ? 4 : 2, c.ToNurbsCurve().Points.Count);
            // Whatever the mode, the projected curve must end exactly at the line's end point.
            Assert.True(line.To.DistanceTo(c.PointAtEnd) < 1e-9);
        }
    }
}
