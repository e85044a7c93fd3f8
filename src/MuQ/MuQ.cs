/*
 * Builds and queries a layered frame: nodes on numbered height levels that share flat XY reference
 * positions, joined by connections drawn as straight lines or, for links that are neither flat nor
 * vertical, as a profile curve stretched between their ends. FromScratch and FromTopology turn
 * tier polylines or a point list into flat reference nodes, per-level nodes and a connection set,
 * then pass them to a constructor that numbers the nodes and fills the level lookups through the
 * Nodes setter. Lattice, GetEdges and GetLatticebyMode send each connection through Projector.
 * GetPatches splits the net into regions, classifies each by the level modes of its links and
 * builds one surface per region. The static tol and FloatingSurface are shared by all instances;
 * GetPatches sets FloatingSurface before building any patch, and that choice stays in force for
 * every instance until the next call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Data;
using Grasshopper;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using MelriTo;
using static MelriTo.GraphNet.LevelModes;

namespace MuQ
{
    using static Grasshopper.Instances;
    public class MuQ
    {
        /// <summary>
        /// Shared, mutable tolerance used by every instance for end matching in Aligner, bridge
        /// lookup, the Flat and vertical tests in LevelMode, and patch fitting and projection.
        /// </summary>
        public static double tol = 0.001;
        /// <summary>
        /// Flat XY reference positions; each level node points back to one of these through its
        /// Ref2ID.
        /// </summary>
        public Node2List FlatNodes { get; } = new Node2List();
        /// <summary>
        /// Every level node that sits over one flat reference position, so a stack of n nodes means
        /// that position appears on n levels. Singular is a cached flag that only Singularize
        /// recomputes, so code that Adds to a stack must call Singularize afterwards, as
        /// GetInterNodesByRefs does.
        /// </summary>
        public class RefNodeStack : List<GraphNet.ComplexNode>
        {
            public RefNodeStack(int n, IEnumerable<GraphNet.ComplexNode> collection) : base(collection)
            {
                Base = n;
                Singularize();
            }
            public RefNodeStack(int n) => Base = n;
            /// <summary>
            /// Mean level of the stack; FindBridge and FindAdditionalBridges compare it to decide
            /// which stack is lower. An empty stack gives 0/0, which is NaN.
            /// </summary>
            public double Average() => this.Sum(i => i.Level) * 1.0 / Count;
            public bool Singularize() => Singular = Count == 1;
            public bool Singular { get; private set; }
            int Base { get; set; }
        }
        /// <summary>
        /// Surface builder for TiltUp patches. It is static and only assigned in GetPatches, so the
        /// most recent call's neaty choice applies to all instances.
        /// </summary>
        private static Func<IEnumerable<Curve>, Brep> FloatingSurface;
        private List<double> _heights;

        /// <summary>
        /// Largest region size searched by GetPlanarRegion; FromScratch replaces the default 4 with
        /// the largest closed tier polyline count plus one.
        /// </summary>
        private int maxpoly = 4;
        private Dictionary<GraphNet.TCon, Curve> _lattice;
        private NodeSet _nodes;
        public GraphNet Net;
        /// <summary>
        /// Per-level node lists from FromScratch, indexed by level; the copy constructor shares
        /// this list rather than copying it.
        /// </summary>
        public List<List<GraphNet.ComplexNode>> knodes;
        /// <summary>
        /// Starts empty and is set in every constructor from the node points.
        /// </summary>
        public BoundingBox BoundingBox { get; } = BoundingBox.Empty;

        public MuQ() { }
        /// <summary>
        /// Net and Nodes are rebuilt through copy constructors and Heights is copied, but
        /// FlatNodes, NodesByRefs and knodes are assigned by reference, so the duplicate shares
        /// them with x.
        /// </summary>
        private MuQ(MuQ x)
        {
            Net = new GraphNet(x.Net);
            Nodes = new NodeSet(x.Nodes);
            QauseCurve = new G_Qouse(x.QauseCurve.Value);
            BoundingBox = new BoundingBox(Nodes.Select(i => i.SPoint));
            Heights = x.Heights.ToList();
            FlatNodes = x.FlatNodes;
            NodesByRefs = x.NodesByRefs;
            knodes = x.knodes;
            maxpoly = x.maxpoly;
        }
        /// <summary>
        /// Constructor used by both factories. It renumbers FlatNodes and sets each connection's Id
        /// to its index in Net.Ct, which MPatch.Weight and MPatch.Frame use. Passing null for
        /// nodesByRefid rebuilds the stacks from FlatNodes.
        /// </summary>
        public MuQ(
            IEnumerable<Node2> refnodes, 
            List<GraphNet.ComplexNode> interNodes, 
            IEnumerable<double> heightTable, 
            IEnumerable<GraphNet.TCon> ct, 
            G_Qouse qause,
            List<RefNodeStack> nodesByRefid)
        {
            FlatNodes = new Node2List(refnodes);
            FlatNodes.RenumberNodes();
            Heights = heightTable.ToList();
            QauseCurve = qause;
            Net = new GraphNet(interNodes, ct.ToList());
            for (var i = 0; i < Net.Ct.Count; i++)
                Net.Ct[i].Id = i;
            Nodes = new NodeSet(interNodes, refnodes.ToList(), heightTable);
            NodesByRefs = nodesByRefid ?? GetInterNodesByRefs();
            BoundingBox = new BoundingBox(Nodes.Select(i => i.SPoint));
        }
        
        /// <summary>
        /// Unlike the constructor above, this one neither renumbers FlatNodes nor assigns
        /// connection Ids, and it always rebuilds NodesByRefs.
        /// </summary>
        public MuQ(
            IEnumerable<Node2> Refnodes,
            List<GraphNet.ComplexNode> realnodes,
            IEnumerable<double> heightTable,
            IEnumerable<GraphNet.TCon> connections,
            G_Qouse qause)
        {
            FlatNodes = new Node2List(Refnodes);
            Heights = heightTable.ToList();
            QauseCurve = qause;
            Net = new GraphNet(realnodes, connections.ToList());
            Nodes = new NodeSet(realnodes, Refnodes.ToList(), heightTable);
            NodesByRefs = GetInterNodesByRefs();
            BoundingBox = new BoundingBox(Nodes.Select(i => i.SPoint));
        }
        public Interval HeightInterval { get; private set; }
        /// <summary>
        /// Setting the list also recomputes HeightInterval from its minimum and maximum; an empty
        /// list makes Min throw.
        /// </summary>
        public List<double> Heights
        {
            get => _heights;
            private set {
                _heights = value;
                HeightInterval = new Interval(_heights.Min(), _heights.Max());
            }
        }
        /// <summary>
        /// Cached after the first successful build, because GetLatticeByCon stores its result in
        /// _lattice.
        /// </summary>
        public Dictionary<GraphNet.TCon, Curve> Lattice => _lattice ?? GetLatticeByCon();
        public NodeSet Nodes
        {
            get => _nodes;
            // Each assignment renumbers the nodes: GlobalID is the position in the whole set and
            // LocalID the position within the node's level group. NodesL groups by level in order
            // of first appearance, and PointLevels keeps one level per node in set order.
            private set {
                _nodes = value;
                for (var i = 0; i < _nodes.Count; i++)
                {
                    MNode node = _nodes[i];
                    node.GlobalID = i;
                }
                NodesL = value.GroupBy(i => i.Level).ToDictionary(i => i.Key, i => i.ToList());
                PointLevels = value.Select(i => i.Level).ToList();
                foreach (var unit in NodesL.Values)
                    for (var i = 0; i < unit.Count; i++) 
                        unit[i].LocalID = i;
            }
        }
        public Dictionary<int, List<MNode>> NodesL { get; private set; }
        public List<int> PointLevels { get; private set; }
        public G_Qouse QauseCurve { get; set; }
        public List<Point3d> Points => Nodes.Select(i => i.SPoint).ToList();

        /// <summary>
        /// Each node gets the Ref2ID found at its own position in the index list from
        /// MuQTools.Indexer, and the refs entry at that index as RefNode.
        /// </summary>
        public List<Node2> FlattenRefs()
        {
            var res = MuQTools.Indexer(Nodes.ToList(), i => i.CreateFlatPoint(), out List<Node2> refs);
            for (var i = 0; i < res.Count; i++)
            {
                MNode node = Nodes[i];
                node.Ref2ID = res[i];
                node.RefNode = refs[node.Ref2ID];
            }

            return refs;
        }
        
        /// <summary>
        /// Normalises a profile into a unit span. The copy is reversed if it runs towards negative
        /// X, scaled about its start by 1/dx and 1/dy with Z flattened, then moved so the start
        /// lies at the origin; Transform.Multiply applies its right-hand transform first. Example:
        /// start (2,5,0) and end (6,7,0) give v = (4,2,0), and the end lands at (1,1,0).
        /// Projector(Line, Curve) maps exactly this unit span onto a link's ends.
        /// </summary>
        public static Curve GhouseAdaptor(Curve ck)
        {
            var curve = ck.DuplicateCurve();
            Point3d start = curve.PointAtStart;
            Vector3d v = curve.PointAtEnd - start;
            if (v.X < 0)
            {
                curve.Reverse();
                v = -v;
                start = curve.PointAtStart;
            }
            var target = Plane.WorldXY;
            target.Origin = start;
            var transform = Transform.Multiply(Transform.PlaneToPlane(target, Plane.WorldXY),
                Transform.Scale(target, 1.0 / v.X, 1.0 / v.Y, 0.0));
            curve.Transform(transform);
            return curve;
        }
        /// <summary>
        /// Reverses b in place unless a pair of like ends (start with start, or end with end)
        /// already coincides within tol. b is flipped when it runs end-to-start against a, or when
        /// one curve rises in Z and the other does not.
        /// </summary>
        public static void Aligner(Curve a, Curve b, bool j)
        {
            if (a.PointAtEnd.EpsilonEquals(b.PointAtEnd, tol)
                || a.PointAtStart.EpsilonEquals(b.PointAtStart, tol))
                return;
            if (a.PointAtStart.EpsilonEquals(b.PointAtEnd, tol)
                || a.PointAtEnd.EpsilonEquals(b.PointAtStart, tol)
                || ((a.PointAtStart.Z < a.PointAtEnd.Z) ^ (b.PointAtStart.Z < b.PointAtEnd.Z))) 
                b.Reverse();
        }
        /// <summary>
        /// Same test as the void overload; returns b, reversed in place when needed, so the call
        /// can be chained.
        /// </summary>
        public static Curve Aligner(Curve a, Curve b)
        {
            if (a.PointAtEnd.EpsilonEquals(b.PointAtEnd, tol)
                || a.PointAtStart.EpsilonEquals(b.PointAtStart, tol))
                return b;
            if (a.PointAtStart.EpsilonEquals(b.PointAtEnd, tol)
                || a.PointAtEnd.EpsilonEquals(b.PointAtStart, tol)
                || ((a.PointAtStart.Z < a.PointAtEnd.Z) ^ (b.PointAtStart.Z < b.PointAtEnd.Z)))
                b.Reverse();
            return b;
        }
        public MuQ Duplicate() => new MuQ(this);

        /// <summary>
        /// Picks one link between two reference stacks. The stack with the lower average level
        /// becomes a, and when both hold several nodes, a's last node is joined to b's first.
        /// </summary>
        public static GraphNet.TCon FindBridge(RefNodeStack at, RefNodeStack bt)
        {
            RefNodeStack a, b;
            if (at.Average() < bt.Average())
            {
                a = at;
                b = bt;
            }
            else
            {
                a = bt;
                b = at;
            }

            if (!a.Singular && !b.Singular)
                return new GraphNet.TCon(a.Last(), b.First());
            // When one side is single and a's top shares b's bottom level, the bridge starts one
            // node lower in a, or, when a holds only that node, ends one node higher in b. This
            // avoids a flat link at the same level.
            return a.Last().Level == b.First().Level
                ? (a.Count > 1 ? new GraphNet.TCon(a[a.Count - 2], b[0]) : new GraphNet.TCon(a[0], b[1]))
                : new GraphNet.TCon(a[a.Count - 1], b[0]);
        }
        /// <summary>
        /// Joins a to the node of bb whose level is closest to a.Level, with LevelDistance serving
        /// as the comparison key for Min.
        /// </summary>
        private static GraphNet.TCon FindBridge(GraphNet.ComplexNode a, RefNodeStack bb)
        {
            var nearest = bb.Select(i => new LevelDistance(i, a.Level)).Min().Node;
            return new GraphNet.TCon(a, nearest);
        }
        private class LevelDistance : IComparable<LevelDistance>
        {
            public double Dist;
            public GraphNet.ComplexNode Node;

            public LevelDistance(GraphNet.ComplexNode q, int otherlevel)
            {
                Node = q;
                Dist = Math.Abs(q.Level - otherlevel);
            }

            public int CompareTo(LevelDistance other) => Dist.CompareTo(other.Dist);
        }
        /// <summary>
        /// Returns the links between two reference stacks, with a again the stack of lower average
        /// level. In the single case, a = [n0] singular and b = [m0, m1] give only n0–m0, while a =
        /// [n0, n1] and b = [m0] singular give n0–m0 and n1–m0.
        /// </summary>
        public static List<GraphNet.TCon> FindAdditionalBridges(RefNodeStack at, RefNodeStack bt)
        {
            RefNodeStack a, b;
            if (at.Average() < bt.Average())
            {
                a = at;
                b = bt;
            }
            else
            {
                a = bt;
                b = at;
            }

            if (!a.Singular && !b.Singular)
            {
                var bridges = new List<GraphNet.TCon>();
                // Groups the levels present in both stacks. When each stack has one node per
                // level, as FromScratch builds them, each group pairs a's node with b's, a's first
                // because Concat keeps it ahead, and each pair becomes a flat link.
                var edges = a.Concat(b)
                             .GroupBy(i => i.Level)
                             .Where(i => i.Count() > 1)
                             .OrderBy(i => i.Key)
                             .Select(i => i.ToArray())
                             .ToArray();
                bridges.AddRange(edges.Select(i => new GraphNet.TCon(i[0], i[1])));
                // edges must hold at least one shared level here; Last and First throw on an empty
                // array.
                var max = edges.Last()[0].Level;
                var min = edges.First()[0].Level;
                // Adds a diagonal from a's last node below the lowest shared level up to b's node
                // on that level. Example: a on levels 0, 1, 2 and b on 2, 3 share only level 2, so
                // the links are a2–b2 and a1–b2.
                var potential = a.LastOrDefault(i => i.Level < min);
                if (potential!=null) bridges.Add(new GraphNet.TCon(potential, edges[0][1]));

                return bridges;
            }

            return a.Singular ? new List<GraphNet.TCon> { new GraphNet.TCon(a[0], b[0]) } : new List<GraphNet.TCon> { new GraphNet.TCon(a[0], b[0]), new GraphNet.TCon(a[1], b[0]) };
        }
        /// <summary>
        /// Joins two node lists at the top node of a, the lower list on average. The node of b on
        /// the same level is required; without it, an exception listing both lists is thrown. A
        /// second link runs from the node below a's tip to that match, or, when a has one node and
        /// the match heads b, from the tip to b's second node.
        /// </summary>
        public static List<GraphNet.TCon> FindTierLikeConnection(List<GraphNet.ComplexNode> a, List<GraphNet.ComplexNode> b)
        {
            if (a.Average(i => i.Level) > b.Average(i => i.Level))
            {
                List<GraphNet.ComplexNode> temp = a;
                a = b;
                b = temp;
            }

            GraphNet.ComplexNode tip = a.Last();
            var res = new List<GraphNet.TCon>();
            GraphNet.ComplexNode match = b.Find(i => i.Level == tip.Level);
            if (match == null) throw (new Exception(Report(a) + "\n------\n" + Report(b)));
            res.Add(new GraphNet.TCon(tip, match));
            if (a.Count > 1) res.Add(new GraphNet.TCon(a[a.Count - 2], match));
            else if (b.Count > 1 && b.IndexOf(match) == 0) res.Add(new GraphNet.TCon(tip, b[1]));

            return res;
        }

        /// <summary>
        /// Builds a frame from tier polylines, one per entry of initialHeights. Flat bridge lines
        /// whose ends cannot be matched or linked are reported through errors rather than thrown.
        /// </summary>
        public static MuQ FromScratch(List<Polyline> tier_Plines, List<double> initialHeights, List<Line> flatBridges, Curve profile, out List<Point3d> errors)
        {
            // Heights are rounded to two decimals before grouping, so 3.456 and 3.46 land on the
            // same level; Math.Round rounds midpoints to even by default.
            List<int> potentialIndices = MuQTools.Indexer(initialHeights, i => Math.Round(i * 100) / 100, out List<double> levelHeights);
            var flatPoints = new Node2List();

            var topologyIndex = new HashSet<GraphNet.TCon>();
            var localTopology = new List<List<GraphNet.ComplexNode>>();
            for (var i = 0; i < levelHeights.Count; i++) localTopology.Add(new List<GraphNet.ComplexNode>());

            var interMemory = new List<GraphNet.ComplexNode>();
            // Vertices are snapped into flatPoints within 0.005 in XY, each unmatched vertex
            // adding a new flat point, and tiers are handled from the lowest level up.
            IEnumerable<Tier> tiers = tier_Plines.Zip(potentialIndices, (t, h) => new Tier(h, t.Select(p => Finder(ref flatPoints, p, 0.005)))).OrderBy(i => i.Level).ToList();

            var Stacks = new List<List<GraphNet.ComplexNode>>();
            foreach (Tier tier in tiers)
            {
                var levelIndex = tier.Level;
                var locals = localTopology[levelIndex];
                var Stack = new List<GraphNet.ComplexNode>();
                foreach (var i in tier)
                {
                    var node = new GraphNet.ComplexNode(levelIndex, locals.Count, i);
                    // A vertex whose flat point already has a node on this level reuses it. A
                    // closed polyline's repeated end point therefore yields one node, as do
                    // corners shared by tiers at one height.
                    var existing = locals.FindIndex(q => q.Ref2ID == i);
                    if (existing == -1)
                    {
                        locals.Add(node);
                        interMemory.Add(node);
                    }
                    else node = locals[existing];
                    Stack.Add(node);
                }
                Stacks.Add(Stack);
            }
            // GlobalID follows the sorted order given by ComplexNode's comparison.
            interMemory.Sort();
            for (var i = 0; i < interMemory.Count; i++)
                interMemory[i].GlobalID = i;
            // Every flat point was created from some tier vertex, so the keys run from 0 without
            // gaps, and nodesByRef[refId] finds the stack for that reference.
            var nodesByRef = interMemory.GroupBy(i => i.Ref2ID).OrderBy(i => i.Key).Select(i => new RefNodeStack(i.Key, i)).ToList();
            foreach (List<GraphNet.ComplexNode> stack in Stacks)
            {
                // Consecutive vertices of a tier lie on the same level. Two singular stacks get a
                // direct link; otherwise FindAdditionalBridges adds the same-level links between
                // the stacks plus a diagonal.
                int cutter = 1;
                while (cutter < stack.Count)
                {
                    var a = stack[cutter - 1];
                    var b = stack[cutter];
                    RefNodeStack r = nodesByRef[a.Ref2ID];
                    RefNodeStack w = nodesByRef[b.Ref2ID];
                    if (r.Singular && w.Singular)
                        topologyIndex.Add(new GraphNet.TCon(a, b));
                    else topologyIndex.UnionWith(FindAdditionalBridges(r, w));
                    cutter++;
                }
            }

            // Vertical links between successive nodes stacked over one flat point, in the order
            // Sort gives.
            foreach (RefNodeStack at in nodesByRef.Where(k => k.Count > 1))
            {
                var node = at.ToList();
                node.Sort();
                for (var r = 0; r < node.Count - 1; r++)
                    topologyIndex.Add(new GraphNet.TCon(node[r], node[r + 1]));
            }

            errors = new List<Point3d>();
            foreach (Line bridge in flatBridges)
            {
                // This Finder returns -1 instead of adding a point, so an unmatched end makes the
                // indexer throw and lands in the outer catch.
                var from = Finder(flatPoints, bridge.From,tol);
                var to = Finder(flatPoints, bridge.To,tol);
                try
                {
                    RefNodeStack r = nodesByRef[from];
                    RefNodeStack w = nodesByRef[to];
                    try
                    {
                        // Single throws unless both stacks hold exactly one node; FindBridge then
                        // picks a link instead.
                        topologyIndex.Add(new GraphNet.TCon(r.Single(), w.Single()));
                    }
                    catch
                    {
                        topologyIndex.Add(FindBridge(r, w));
                    }
                }
                catch (Exception)
                {
                    // Each unmatched end is reported at its own position.
                    if (from == -1) errors.Add(bridge.From);
                    if (to == -1) errors.Add(bridge.To);
                    // Both ends found, but no bridge could be made between them.
                    if (from != -1 && to != -1) errors.Add(bridge.PointAt(0.5));
                }
            }
            // A closed polyline repeats its first point, so a closed square has Count 5 and sets
            // maxPolygon to 6.
            var maxPolygon = 4;
            var polylines = tier_Plines.Where(i => i.IsClosed).ToList();
            if (polylines.Any()) maxPolygon = polylines.Max(i => i.Count) + 1;

            return new MuQ(flatPoints, interMemory, levelHeights, topologyIndex, new G_Qouse(profile), nodesByRef) { knodes = localTopology, maxpoly = maxPolygon };

        }
        public List<RefNodeStack> NodesByRefs { get; set; }
        /// <summary>
        /// Returns the index of the flat point nearest po in XY within d, or appends a new one
        /// tagged with its index. The list is appended to, never replaced.
        /// </summary>
        private static int Finder(ref Node2List flatPoints, Point3d po, double d)
        {
            var nearest = flatPoints.NearestNodes(po.X, po.Y, 1, 0, d);
            if (nearest.Count > 0)
                return nearest.First();
            var node = new Node2(po.X, po.Y) { tag = flatPoints.Count };
            flatPoints.Append(node);
            return node.tag;
        }
        /// <summary>
        /// Lookup only: returns -1 when no flat point lies within d.
        /// </summary>
        private static int Finder(Node2List flatPoints, Point3d po, double d)
        {
            var nearest = flatPoints.NearestNodes(po.X, po.Y, 1, 0, d);
            return nearest.Count > 0 ? nearest.First() : -1;
        }

        /// <summary>
        /// Same as the Point3d overload but for a Node3, and the appended Node2 gets no tag; the
        /// returned index is its position in the list.
        /// </summary>
        private static int Finder(ref Node2List flatPoints, Node3 po, double d)
        {
            var po2 = new Node2(po.x, po.y);
            var nearest = flatPoints.NearestNodes(po2.x, po2.y, 1, 0, d);
            if (nearest.Count > 0)
                return nearest.First();
            var key = flatPoints.Count;
            flatPoints.Append(po2);
            return key;
        }

        /// <summary>
        /// One projected curve per connection, in Net.Ct order.
        /// </summary>
        public List<Curve> GetLattice() => Net.Ct.Select(Projector).ToList();
        public List<G_Edge> GetEdges()
        {
            if (Net == null) return new List<G_Edge>();
            // Connections whose projection is null are left out.
            return Net.Ct.Select(i => new Pair<GraphNet.TCon, Curve>(i, Projector(i))).Where(i => i.p != null).Select(i => new G_Edge(i.p, i.con)).ToList();
        }

        private struct Pair<T, B> { public T con; public B p; public Pair(T c, B q) { con = c; p = q; } }
        public static string Report<T>(IEnumerable<T> a) => "\n" + string.Join("\n", a);

        private Dictionary<GraphNet.TCon, Curve> GetLatticeByCon()
        {
            // ToDictionary throws on a repeated key; the rethrown message lists the connections
            // that share a hash code, to help find the duplicates.
            try { return _lattice = Net.Ct.ToDictionary(i => i, Projector); }
            catch (Exception) { throw new Exception(Report(Net.Ct.GroupBy(i => i.GetHashCode()).Where(i => i.Count() > 1).SelectMany(i => i.ToList()).ToList())); }
        }
        public Dictionary<GraphNet.LevelModes, List<Curve>> GetLatticebyMode()
        {
            var dic = new Dictionary<GraphNet.LevelModes, List<Curve>>() { { Flat, new List<Curve>() }, { Bridge, new List<Curve>() }, { I, new List<Curve>() } };
            foreach (KeyValuePair<Curve, GraphNet.TCon> x in GetLatticeDic()) dic[x.Value.LevelMode].Add(x.Key);
            return dic;
        }

        /// <summary>
        /// Keyed by curve, the reverse of Lattice; each call projects anew instead of reading the
        /// cache.
        /// </summary>
        public Dictionary<Curve, GraphNet.TCon> GetLatticeDic() => Net.Ct.ToDictionary(Projector, i => i);
        
        private Line GetLine(GraphNet.TCon x) => new Line(Nodes[x.A], Nodes[x.B]);
        /// <summary>
        /// Level of each connection's A node, in Net.Ct order.
        /// </summary>
        public List<int> LatLevels() => Net.Ct.Select(i => PointLevels[i.A]).ToList();

        public static GraphNet.LevelModes LevelMode(Line l)
        {
            if (l.FromZ > l.ToZ) l.Flip();
            if (Math.Abs(l.Direction.Z) < tol) return Flat;
            return Math.Abs(l.Direction.X) < tol & Math.Abs(l.Direction.Y) < tol ? I : Bridge;
        }
        public enum RModes { Planar, Topological, Hybrid }
        private MPatch Patcher(GraphNet.TRegion t_region)
        {
            // Regions with fewer than two nodes yield the NA placeholder patch.
            if (t_region.Count < 2) return MPatch.NA;

            var t_chain = t_region.GetChain().Select(i => i.Tc).ToList(); // all connections in given region/loop/patch
            var t_pattern = t_chain.Select(i => i.LevelMode).ToList();  // leveMode filter to see how patch will project

            List<Point3d> points = Points;
            var pC = new Polyline(t_region.Nodes.Select(i => points[i])); //close the loop of points
            pC.Add(pC[0]);
            Point3d cc = pC.CenterPoint();
            // The plane passes through the loop's centre point and is spanned by the directions to
            // its first two points. It is then turned about its normal so that its X axis follows
            // world X when it lies flat, or its Y axis points up world Z otherwise.
            var pl = new Plane(cc, pC[0] - cc, pC[1] - cc);
            pl.Rotate(pl.Normal == Vector3d.ZAxis || pl.Normal == -Vector3d.ZAxis ? Vector3d.VectorAngle(pl.XAxis, Vector3d.XAxis, pl) : Vector3d.VectorAngle(pl.YAxis, Vector3d.ZAxis, pl), pl.Normal);

            // Decided from the link modes alone, before any geometry is built.
            GraphNet.PatchModes mode = PatchMode_Define(t_pattern);

            // Flat links are dropped, so a Normal patch is ruled between its two rising links.
            // TiltUp and Flat patches use every link in the chain.
            // Copies, since PatchResult turns the stands in place and the lattice is shared.
            List<Curve> stands = t_chain.Where(i => i.LevelMode != Flat).Select(i => Lattice[i].DuplicateCurve()).ToList(); // select lattice
            if (mode == GraphNet.PatchModes.TiltUp || mode == GraphNet.PatchModes.Flat) stands = t_chain.Select(Projector).ToList();
            
            // The plane normal decides which way the finished surface faces.
            Brep netFace = PatchResult(mode, stands, pl.Normal);
            return new MPatch(t_region, mode, t_chain, stands, netFace, pl);
        }
        public List<MPatch> GetPatches(RModes mod, bool neaty)
        {
            // Sets the shared builder for TiltUp patches: an edge surface when neaty, otherwise a
            // patch fitted with 6 by 6 spans at tol.
            FloatingSurface = neaty ? (Func<IEnumerable<Curve>, Brep>)
                                        (stands => Brep.CreateEdgeSurface(stands))
                                    : stands => Brep.CreatePatch(stands, 6, 6, tol);
            // Topological regions are searched up to 4 links, Planar ones use maxpoly and ignore
            // vertical links, and Hybrid merges both.
            List<GraphNet.TRegion> regions = mod == RModes.Topological ? Net.RegionTopolic(4) :
                                             mod == RModes.Planar ?  GetPlanarRegion()
                                                                     : GetHybridRegion() ;
            return regions.Select(Patcher).ToList();
        }
        
        /// <summary>
        /// Creates one stack per flat node in list order, then adds each inter node to the stack at
        /// its Ref2ID, so Ref2ID must be a position in FlatNodes. Singularize runs last because Add
        /// does not update Singular.
        /// </summary>
        private List<RefNodeStack> GetInterNodesByRefs()
        {
            var result = new List<RefNodeStack>();
            foreach (Node2 n2 in FlatNodes) result.Add(new RefNodeStack(n2.tag));

            foreach (GraphNet.ComplexNode inter in Net.InterNodes) result[inter.Ref2ID].Add(inter);
            result.ForEach(i => i.Singularize());
            return result;
        }

        private List<GraphNet.TRegion> GetPlanarRegion()
        {
            var planNet = new GraphNet(Net.InterNodes, Net.Ct.Where(i => i.LevelMode != I).ToList());
            return planNet.RegionsSorted(maxpoly, Plane.WorldXY, Points, GraphNet.AngleSortType.Flat);
        }
        private List<GraphNet.TRegion> GetHybridRegion()
        {
            if (Net == null) return new List<GraphNet.TRegion>();
            // Topological regions of up to four links are kept, and only planar regions larger
            // than four are added; the HashSet keeps one of any regions equal under TRegion's
            // equality.
            var regions = new HashSet<GraphNet.TRegion>(Net.RegionTopolic(4));
            regions.UnionWith(GetPlanarRegion().Where(i => i.Count > 4));
            return regions.ToList();
        }
        /// <summary>
        /// A built surface for one region, with its links, its mode and a plane whose origin is
        /// moved onto the surface. Patches order by Weight, the mean Id of their links, so sorting
        /// follows the links' positions in Net.Ct.
        /// </summary>
        public class MPatch : IComparable<MPatch>
        {
            public Brep Face;
            public List<GraphNet.TCon> HyperChain;
            public GraphNet.PatchModes Mode;
            public Plane Plane;
            public GraphNet.TRegion Treg;
            public double Weight = 0.0;
            public MPatch(GraphNet.TRegion treg, GraphNet.PatchModes mode, List<GraphNet.TCon> hyperChain, List<Curve> stands, Brep face, Plane plane)
            {
                Treg = treg;
                Mode = mode;
                HyperChain = hyperChain;
                Face = face;
                Plane = plane;
                SetCenterOnSurface();
                Weight = hyperChain.Count > 0 ? hyperChain.Average(i => i.Id) : 0.0;
            }
            public Surface Surface => Face.Surfaces[0];
            /// <summary>
            /// Placeholder for regions that give no patch; its Face and Treg are null.
            /// </summary>
            public static MPatch NA => new MPatch(null, GraphNet.PatchModes.NA, new List<GraphNet.TCon>(), new List<Curve>(), null, Plane.WorldXY);
            public int CompareTo(MPatch other) => Weight.CompareTo(other.Weight);

            /// <summary>
            /// Lists link Ids joined by '|', each prefixed by a space for main links or '^' for
            /// others; links 3 (main) and 7 give " 3|^7".
            /// </summary>
            public override string ToString() => string.Join("|", Treg.Chain.Select(i => string.Format("{0}{1}", i.IsMain ? ' ' : '^', i.Tc.Id)));

            /// <summary>
            /// Projects the plane origin along the normal onto Face and moves it to the first hit.
            /// Any exception is swallowed and leaves the origin unchanged.
            /// </summary>
            public void SetCenterOnSurface()
            {
                try
                {
                    Point3d[] p = Intersection.ProjectPointsToBreps(new[] { Face }, new[] { Plane.Origin }, Plane.Normal, tol);
                    if (p != null && p.Length != 0) Plane.Origin = p[0];
                }
                catch { }
            }
            /// <summary>
            /// Joins the edge curves found at each link's Id, so edges must be indexed by
            /// connection Id, and returns the first joined piece.
            /// </summary>
            public Curve Frame(List<G_Edge> edges) => Curve.JoinCurves(HyperChain.Select(i => edges[i.Id].Value)).First();
        }

        /// <summary>
        /// Classifies a region from its link modes. Empty gives NA, more than four links give Flat
        /// only if all are flat, and more than two non-flat links give TiltUp. Otherwise two flat
        /// links in a row, counting the wrap from last to first, give NA; any vertical link gives
        /// TiltUp, and the rest are Normal. Example: Bridge, Flat, Bridge, Flat has no adjacent
        /// flats and no I, so it is Normal, while Flat, Flat, Bridge is NA.
        /// </summary>
        private static GraphNet.PatchModes PatchMode_Define(List<GraphNet.LevelModes> pattern)
        {
            if (pattern != null && pattern.Count() == 0) return GraphNet.PatchModes.NA;
            if (pattern.Count > 4) return pattern.TrueForAll(i => i == Flat) ? GraphNet.PatchModes.Flat : GraphNet.PatchModes.NA;
            if (pattern.Count(i => i != Flat) > 2) return GraphNet.PatchModes.TiltUp;
            // Appends the first mode so the loop check also sees the closing pair; this changes
            // the caller's list.
            pattern.Add(pattern[0]);
            for (var i = 0; i < pattern.Count - 1; i++)
                if (pattern[i] == Flat && pattern[i + 1] == Flat) return GraphNet.PatchModes.NA;
            return pattern.Contains(I) ? GraphNet.PatchModes.TiltUp : GraphNet.PatchModes.Normal;
        }
    
        private static Brep PatchResult(GraphNet.PatchModes mode, List<Curve> stands, Vector3d N)
        {
            // Stands are turned to rise in Z and the second is aligned to the first, so a ruled
            // surface between them does not twist.
            stands.RemoveAll(i => i == null);
            foreach (Curve s in stands.Where(s => s != null && s.PointAtStart.Z > s.PointAtEnd.Z)) s.Reverse();
            if (stands.Count > 1) Aligner(stands[0], stands[1], false);
            else if (mode == GraphNet.PatchModes.Normal) mode = GraphNet.PatchModes.NA;

            Brep res;
            switch (mode)
            {
                case GraphNet.PatchModes.Normal:
                    // Only the first two stands are used.
                    res = NurbsSurface.CreateRuledSurface(stands[0], stands[1]).ToBrep();
                    break;
                case GraphNet.PatchModes.Flat:
                    // Flat regions are patched through all their links with 1 by 1 spans.
                    res = Brep.CreatePatch(stands, 1, 1, tol);
                    break;
                case GraphNet.PatchModes.TiltUp:
                    res = FloatingSurface(stands);
                    break;
                case GraphNet.PatchModes.NA:
                default:
                    res = null;
                    break;
            }
            // Flips the brep when the normal at the middle of its surface domain lies more than 90
            // degrees from N. Single throws for multi-face breps, and the catch then leaves the
            // orientation as built.
            if (res != null)
                try
                {
                    Surface surface = res.Surfaces.Single();
                    double u = surface.Domain(0).ParameterAt(0.5), v = surface.Domain(1).ParameterAt(0.5);
                    if (Vector3d.VectorAngle(N, surface.NormalAt(u, v)) > Math.PI * 0.5) res.Flip();
                }
                catch { }
            return res;
        }

        public Curve Projector(GraphNet.TCon x) => Projector(GetLine(x), x.LevelMode, QauseCurve.Value);
        public static Curve Projector(List<Point3d> pp, GraphNet.TCon c, Curve profile)
        {
            // NA links give null, which GetEdges filters out; Bridge links get the profile, and
            // all others a straight line.
            Line l = c.ToLine(pp); return c.LevelMode switch { GraphNet.LevelModes.Bridge => Projector(l, profile), GraphNet.LevelModes.NA => null, _ => l.ToNurbsCurve() };

        }
        /// <summary>
        /// Stretches a unit profile (start at the origin, end at (1,1,0), as GhouseAdaptor makes)
        /// between the line's ends. The profile is first placed in the vertical plane through From,
        /// whose X axis follows the line's plan direction, then scaled by the horizontal run w and
        /// the rise z. Example: From (0,0,0) and To (3,4,2) give w = 5 and z = 2, and (1,1,0) lands
        /// on (3,4,2).
        /// </summary>
        public static Curve Projector(Line l, Curve profile)
        {
            Curve c = profile.DuplicateCurve();
            var v = new Vector3d(l.ToX - l.FromX, l.ToY - l.FromY, 0);
            double w = v.Length, z = l.ToZ - l.FromZ;
            var t = new Plane(l.From, v, Vector3d.ZAxis);
            Plane wxy = Plane.WorldXY;
            Transform m = Transform.Multiply(Transform.Scale(t, w, z, 1), Transform.PlaneToPlane(wxy, t));
            c.Transform(m);
            return c;
        }
        /// <summary>
        /// Uses the mode given by the caller rather than recomputing it from the line.
        /// </summary>
        public static Curve Projector(Line l, GraphNet.LevelModes mod, Curve profile)
             => mod == Bridge ? Projector(l, profile) : l.ToNurbsCurve();
        /// <summary>
        /// Recomputes the mode from the line's geometry and returns it alongside the curve.
        /// </summary>
        public static Curve Projector(Line l, Curve profile, out GraphNet.LevelModes mod)
        {
            mod = LevelMode(l);
            return mod == Bridge ? Projector(l, profile) : l.ToNurbsCurve();
        }
        /// <summary>
        /// The line runs from the half-connection's back node to its head, so the curve follows
        /// that direction.
        /// </summary>
        private Curve Projector(GraphNet.HalfCon x, out GraphNet.LevelModes mod)
             => Projector(new Line(Nodes[x.BackNode].SPoint, Nodes[x.Head].SPoint), QauseCurve.Value, out mod);

        /// <summary>
        /// Each inner sequence becomes branch {0}, {1} and so on, in enumeration order; an empty
        /// input gives an empty tree.
        /// </summary>
        public static DataTree<T> Treemaker<T>(IEnumerable<IEnumerable<T>> me)
        {
            var res = new DataTree<T>();
            var lists = me.ToList();
            if (!(lists.Count > 0)) return res;
            var index = 0;
            lists.ForEach(i => res.AddRange(i, new GH_Path(index++)));
            return res;
        }

        /// <summary>
        /// One branch per level group in NodesL, in the dictionary's enumeration order rather than
        /// by level value.
        /// </summary>
        public DataTree<Point3d> GetPoints() => Treemaker(NodesL.Select(i => i.Value.Select(u => u.SPoint).ToList()));
        /// <summary>
        /// Returns the nearest flat node index within t, or appends n and returns its new index;
        /// n's tag is left as given.
        /// </summary>
        private int Finder(Node2List q, Node2 n, double t)
        {
            List<int> nearest = q.NearestNodes(n.x, n.y, 1, 0, t);
            if (nearest.Count > 0) return nearest[0];
            q.Append(n);
            return q.Count - 1;
        }
        /// <summary>
        /// Like the overload above, but a new flat node is tagged with its index, and po's Ref2ID
        /// and RefNode are set to it. When a match is found, po is left unchanged.
        /// </summary>
        private int Finder(Node2List q, MNode po, double t)
        {
            List<int> nearest = q.NearestNodes(po.SPoint.X, po.SPoint.Y, 1, 0, t);
            if (nearest.Count > 0) return nearest[0];
            var node = new Node2(po.SPoint.X, po.SPoint.Y) { tag = q.Count };
            q.Append(node);
            po.Ref2ID = node.tag;
            po.RefNode = node;
            return q.Count - 1;
        }
        /// <summary>
        /// Flat point indices of one tier polyline, with the level index of its height.
        /// </summary>
        private class Tier : List<int>
        {
            public int Level = -1;
            public Tier(int level, IEnumerable<int> m) : base(m) => Level = level;
        }
        /// <summary>
        /// Builds a frame from points and an index topology: points are ordered by height, heights
        /// are grouped into levels within heightTolerance, and XY positions are snapped into flat
        /// points within tol.
        /// </summary>
        public static MuQ FromTopology(
            List<Point3d> p3dList,
            List<List<int>> topology,
            Curve profile,
            double heightTolerance)
        {
            // tag keeps each point's original index, so the topology can be reordered to match the
            // height order.
            var sortedNodes = p3dList.Select((p, i) => new Node3(p.X, p.Y, p.Z, -1) { tag = i }).OrderBy(i => i.z).ToList();

            List<int> sortIndex = sortedNodes.Select(i => i.tag).ToList();

            var net = new GraphNet(topology).ReOrder(sortIndex);

            var table = new List<double>();

            List<int> indexValue = sortedNodes.Select(p =>
                                                {
                                                    // Heights within heightTolerance of an earlier table entry
                                                    // share its level. Because the points arrive sorted
                                                    // by z, each entry is the lowest height of its
                                                    // group.
                                                    var level = table.FindIndex(i => Math.Abs(i - p.z) < heightTolerance);
                                                    // Example with heightTolerance 0.001: z values 0,
                                                    // 0.0004, 3 and 3.0008 get levels 0, 0, 1, 1 and the
                                                    // table [0, 3].
                                                    if (level != -1) return level;
                                                    table.Add(p.z);
                                                    return table.Count - 1;
                                                })
                                              .ToList();
            Node2List flatten = new Node2List();
            // Points with the same XY within tol share a flat index, which becomes their reference
            // stack.
            var indexFlat = sortedNodes.Select(i => Finder(ref flatten, i, tol)).ToList();

            net.ToInterNet(indexValue, indexFlat);
            // Passing null makes the constructor rebuild the reference stacks from the flat
            // points.
            return new MuQ(flatten.ToList(), net.InterNodes, table, net.Ct, new G_Qouse(profile),null);
        }
    }
}
