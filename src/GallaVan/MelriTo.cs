/*
 * Builds and queries a layered node graph in which flat XY reference points are stacked at
 * discrete height levels and joined by links classed as Flat, I (vertical) or Bridge, then turns
 * links into curves and closed regions into surface patches. FromScratch (tier polylines plus
 * heights) and FromTopology (points plus adjacency) assemble the flat points, nodes and links and
 * hand them to the constructors, which build the GraphNet, NodeSet and per-reference stacks.
 * Projector draws Bridge links with a profile curve stretched to the link's plan length and rise,
 * and every other link as a straight line. GetPatches must run before any TiltUp patch is built,
 * because it sets the shared static FloatingSurface that PatchResult calls.
 */
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry;
using MelriTo;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using static MelriTo.GraphNet;
using Plane = Rhino.Geometry.Plane;

namespace GallaVan
{
    public class MelriTo
    {
        /// <summary>
        /// Shared by every instance: endpoint matching in Aligner, link classification in
        /// LevelMode, flat-point lookup in FromScratch bridges and FromTopology, and patch and
        /// projection tolerances all read it, so changing it changes all of them at once.
        /// </summary>
        public static double tol = 0.001;
        /// <summary>
        /// Assigned by GetPatches from its neat flag and called by PatchResult for TiltUp patches;
        /// because it is static, the most recent GetPatches call decides the surface builder for
        /// every instance.
        /// </summary>
        private static Func<IEnumerable<Curve>, Brep> FloatingSurface;

        //Fields
        private List<double> _heights;
        /// <summary>
        /// Filled on the first read of Lattice by GetLatticeByCon and reused on every later read;
        /// nothing in this class resets it when Net changes.
        /// </summary>
        private Dictionary<TCon, Curve > _lattice;

        private NodeSet _nodes;
        public GraphNet Net;
        public Node2List FlatNodes { get; } = new Node2List();
        public List<List<ComplexNode>> knodes;

        /// <summary>
        /// Largest region size handed to RegionsSorted in GetPlanarRegion; FromScratch raises it to
        /// one more than the vertex count of the largest closed tier polyline.
        /// </summary>
        private int maxpoly = 4;

        //Properties
        public BoundingBox BoundingBox { get;  } = BoundingBox.Empty;

        public List<double> Heights
        {
            get => _heights;
            // Also derives HeightInterval from the smallest and largest height; an empty list
            // makes Min throw InvalidOperationException.
            private set
            {
                _heights = value;
                HeightInterval = new Interval(_heights.Min(), _heights.Max());
            }
        }

        public Interval HeightInterval { get; private set; }

        public Dictionary<TCon, Curve> Lattice => _lattice??GetLatticeByCon();

        public NodeSet Nodes
        {
            get => _nodes;
            // Numbers each node by its position in the set (GlobalID), groups nodes by Level into
            // NodesL, records every node's level in PointLevels by that same position, and gives
            // each node its position inside its level group (LocalID). Example: levels [0,1,0]
            // give GlobalIDs 0,1,2 and LocalIDs 0,0,1.
            private set
            {
                _nodes = value;
                for (int a = 0; a < _nodes.Count; a++)
                {
                    _nodes[a].GlobalID = a;
                }

                NodesL = value.GroupBy(i => i.Level)
                    .ToDictionary(i => i.Key, i => i.ToList());
                PointLevels = value.Select(i => i.Level).ToList();

                foreach (var x in NodesL.Values)
                {
                    for (int a = 0; a < x.Count; a++)
                    {
                        x[a].LocalID = a;
                    }
                }
            }
        }

        public Dictionary<int, List<MNode>> NodesL { get; private set; }

        public List<int> PointLevels { get; private set; }

        public G_Qouse QauseCurve { get; set; }

        /// <summary>
        /// Rebuilt on every read; Patcher indexes it with region node ids, so those ids must be
        /// positions in Nodes.
        /// </summary>
        public List<Point3d> Points => Nodes.Select(i => i.SPoint).ToList();

        public MelriTo()
        {
            //Default
        }

        /// <summary>
        /// Net, Nodes and QauseCurve are rebuilt through their constructors and Heights through
        /// ToList, while FlatNodes, NodesByRefs and knodes are assigned as the same references, so
        /// edits to those lists show in both instances. The lattice cache is not carried over and
        /// is rebuilt on demand.
        /// </summary>
        private MelriTo(MelriTo x)
        {
            Net = new GraphNet(x.Net);
            Nodes = new NodeSet(x.Nodes);
            QauseCurve = new G_Qouse(x.QauseCurve.Value);
            BoundingBox = new BoundingBox(Nodes.Select(i=>i.SPoint));
            Heights = x.Heights.ToList();
            FlatNodes = x.FlatNodes;
            NodesByRefs = x.NodesByRefs;
            knodes = x.knodes;
            maxpoly = x.maxpoly;
        }

        public MelriTo(
            IEnumerable<Node2> refnodes,
            List<ComplexNode> interNodes,
            IEnumerable<double> heightTable,
            IEnumerable<TCon> ct, G_Qouse qause, List<RefNodeStack> nodesByRefid)
        {
            // FlatNodes and Net must be set before NodesByRefs, because GetInterNodesByRefs makes
            // one stack per flat node and fills them from Net.InterNodes.
            FlatNodes = new Node2List(refnodes);
            FlatNodes.RenumberNodes();
            Heights = heightTable.ToList();
            QauseCurve = qause;
            Net = new GraphNet(interNodes, ct.ToList());
            Nodes = new NodeSet(interNodes, refnodes.ToList(), heightTable);
            // FromScratch passes its own stacks; FromTopology passes null and gets them rebuilt
            // here.
            NodesByRefs = nodesByRefid ?? GetInterNodesByRefs();
            BoundingBox = new BoundingBox(Nodes.Select(i => i.SPoint));

        }

        /// <summary>
        /// Unlike the other constructor, this one does not renumber FlatNodes, so
        /// GetInterNodesByRefs relies on the existing tags and on Ref2ID values that stay within
        /// FlatNodes' count.
        /// </summary>
        public MelriTo(IEnumerable<Node2> Refnodes, List<ComplexNode> realnodes, IEnumerable<double> heightTable,
            IEnumerable<TCon> connections, G_Qouse qause)
        {
            FlatNodes = new Node2List(Refnodes);

            Heights = heightTable.ToList();
            QauseCurve = qause;
            Net = new GraphNet(realnodes, connections.ToList());
            Nodes = new NodeSet(realnodes, Refnodes.ToList(), heightTable);
            NodesByRefs = GetInterNodesByRefs();
            BoundingBox = new BoundingBox(Nodes.Select(i => i.SPoint));

        }

        public List<Node2> FlattenRefs()
        {
            // updates the Ref2ID
            var indx = MelriToTools.Indexer(Nodes.ToList(), i => i.CreateFlatPoint(), out List<Node2> newnodes);

            // indx is taken as parallel to Nodes, one entry per node, and each entry is a position
            // in newnodes, so RefNode is the flat point that now stands for that node.
            for (int a = 0; a < indx.Count; a++)
            {
                var node = Nodes[a];
                node.Ref2ID = indx[a];
                node.RefNode = newnodes[node.Ref2ID];
            }

            return newnodes;
        }

        public static string Report<T>(IEnumerable<T> a)
        {
            return "\n"+string.Join( "\n",a);
        }
        /// <summary>
        /// Normalizes a curve so it runs in +X from the origin to (1,1,0): the duplicate is
        /// reversed if it runs toward -X, scaled about its start by 1/dx and 1/dy with Z collapsed
        /// to zero, then moved so the start sits at the world origin. Example: a curve from (2,3,5)
        /// to (6,1,5) has diff (4,-2); its end maps to (4·0.25, -2·-0.5, 0) = (1,1,0). The ends
        /// must differ in both X and Y.
        /// </summary>
        public static Curve GhouseAdaptor(Curve ck)
        {
            Curve curve = ck.DuplicateCurve();
            var start = curve.PointAtStart;
            var diff = curve.PointAtEnd - start;
            if (diff.X < 0)
            {
                curve.Reverse();
                diff = -diff;
                start = curve.PointAtStart;
            }

            Plane X = Plane.WorldXY;
            X.Origin = start;
            // Transform.Multiply(A, B) applies B first, so the scale about the start happens
            // before the plane move.
            Transform tr = Rhino.Geometry.Transform.Multiply(Transform.PlaneToPlane(X, Plane.WorldXY),
                Transform.Scale(X, 1 / diff.X, 1 / diff.Y, 0));
            curve.Transform(tr);
            return curve;
        }
        /// <summary>
        /// Makes b run the same way as a, in place: shared starts or shared ends leave b as is, a
        /// start meeting b's end (or the reverse) flips b, and otherwise b is flipped when exactly
        /// one of the two curves rises in Z.
        /// </summary>
        public static void Aligner(Curve a, Curve b, bool j)
        {
            var s = a.PointAtEnd.EpsilonEquals(b.PointAtEnd, tol) || a.PointAtStart.EpsilonEquals(b.PointAtStart, tol);
            if (s)
            {
                return;
            }

            var f = a.PointAtStart.EpsilonEquals(b.PointAtEnd, tol) || a.PointAtEnd.EpsilonEquals(b.PointAtStart, tol);
            if (f)
            {
                b.Reverse();
                return;
            }

            bool ahl = a.PointAtStart.Z < a.PointAtEnd.Z;
            bool bhl = b.PointAtStart.Z < b.PointAtEnd.Z;
            if (ahl ^ bhl)
            {
                b.Reverse();
            }
        }
        /// <summary>
        /// Same decision as the void overload; the returned curve is the same b instance, changed
        /// in place.
        /// </summary>
        public static Curve Aligner(Curve a, Curve b)
        {
            var s = a.PointAtEnd.EpsilonEquals(b.PointAtEnd, tol) || a.PointAtStart.EpsilonEquals(b.PointAtStart, tol);
            if (s)
            {
                return b;
            }

            var f = a.PointAtStart.EpsilonEquals(b.PointAtEnd, tol) || a.PointAtEnd.EpsilonEquals(b.PointAtStart, tol);
            if (f)
            {
                b.Reverse();
                return b;
            }
            bool ahl = a.PointAtStart.Z < a.PointAtEnd.Z;
            bool bhl = b.PointAtStart.Z < b.PointAtEnd.Z;
            if (ahl ^ bhl)
            {
                b.Reverse();
            }

            return b;
        }

        public MelriTo Duplicate()
        {
            return new MelriTo(this);
        }

        /// <summary>
        /// Orders the two stacks by average level so ato is the lower one, then links ato's last
        /// node to bto's first node when both stacks hold several nodes.
        /// </summary>
        public static TCon FindBridge(RefNodeStack at, RefNodeStack bt)
        {
            RefNodeStack ato;
            RefNodeStack bto;
            if (at.Average() < bt.Average())
            {
                ato = at;
                bto = bt;
            }
            else
            {
                ato = bt;
                bto = at;
            }

            // With a singular stack, a lower last node on a different level than the upper first
            // node is linked directly at the end. With two singular stacks on the same level,
            // bto[1] does not exist and the call throws; FromScratch catches that and reports the
            // bridge midpoint.
            if (!(ato.Singular || bto.Singular))
            {
                return new TCon(ato.Last(), bto.First());
            }

            if (ato.Last().Level == bto.First().Level)
            {
                // A lone node on the stack's bottom level rises to the stack's next node.
                return ato.Count > 1 ? new TCon(ato[ato.Count - 2], bto[0]) : new TCon(ato[0], bto[1]);
            }
            return new TCon(ato[ato.Count - 1], bto[0]) ;
        }
        /// <summary>
        /// Links a to the node of the stack whose level is closest to a's level, using
        /// LevelDistance as the comparison.
        /// </summary>
        private static TCon FindBridge(ComplexNode a, RefNodeStack  bb)
        {
            int level = a.Level;
            ComplexNode b = bb.Select(i => new LevelDistance(i, level)).Min().Node;
            return new TCon(a, b);
        }
        /// <summary>
        /// For two multi-node stacks, links the first two nodes of every level the stacks share,
        /// lowest level first, and also links the highest lower-stack node below that first shared
        /// level to the second node on it. Example: levels [0,1,2] and [1,2,3] give links at levels
        /// 1 and 2, plus level 0 to the upper stack's level-1 node. Two multi-node stacks with no
        /// shared level make First throw.
        /// </summary>
        public static List<TCon> FindAdditionalBridges(RefNodeStack at, RefNodeStack bt)
        {
            RefNodeStack ato;
            RefNodeStack bto;
            if (at.Average() < bt.Average())
            {
                ato = at;
                bto = bt;
            }
            else
            {
                ato = bt;
                bto = at;
            }

            if (!(ato.Singular || bto.Singular))
            {
                var cons = new List<TCon>();
                var subLinks = ato.Concat(bto)
                    .GroupBy(i => i.Level)
                    .Where(i => i.Count() > 1)
                    .OrderBy(i => i.Key)
                    .Select(i => i.ToArray()).ToArray();
                cons.AddRange(subLinks.Select(i => new TCon(i[0], i[1])));
                int floor = subLinks.First()[0].Level;
                var belowFloor = ato.LastOrDefault(i => i.Level < floor);
                if (!(belowFloor is null)) { cons.Add(new TCon(belowFloor, subLinks[0][1])); }

                return cons;
            }
            // A singular lower stack gets one link from its node to the upper stack's first node;
            // otherwise the upper stack is the singular one and both of the lower stack's first
            // two nodes link to it.
            if (ato.Singular)
            {
                return new List<TCon>
                {
                    new TCon(ato[0], bto[0]),
                };
            }

            return new List<TCon>
            {
                new TCon(ato[0], bto[0]),
                new TCon(ato[1], bto[0])
            };
        }
        /// <summary>
        /// Swaps so a is the lower list, then links a's last node to the node of b on the same
        /// level, throwing with both lists written out when b has none. A second link goes from a's
        /// next-to-last node to that match, or, when a holds one node and the match is b's first,
        /// from a's node to b[1].
        /// </summary>
        public static List<TCon> FindTierLikeConnection(List<ComplexNode> a, List<ComplexNode> b)
        {
            if (a.Average(i => i.Level) > b.Average(i => i.Level))
            {
                var temp = a;
                a = b;
                b = temp;
            }

            // a is bottom , b is top
            var tip = a.Last();
            var cons = new List<TCon>();

            var match = b.Find(i => i.Level == tip.Level);
            if (match == null)
            {
                throw new Exception(Report(a)+"\n------\n"+Report(b) );
            }
            cons.Add(new TCon(tip, match));
            if (a.Count > 1)
            {
                cons.Add(new TCon(a[a.Count - 2], match));
            }
            else
                // a.Count = 1
            if (b.Count > 1 && b.IndexOf(match) == 0)
            {
                cons.Add(new TCon(tip, b[1]));
            }

            return cons;
        }

        public static MelriTo FromScratch(
            List<Polyline> tier_Plines,
            List<double> initialHeights,
            List<Line> flatBridges,
            Curve profile, out List<Point3d> errors)
        {
            // Heights rounded to two decimals are merged into one level; for example 2.996 and
            // 3.004 both round to 3.00. flatIndexes gives each polyline's level index, paired with
            // tier_Plines by position.
            var flatIndexes = MelriToTools.Indexer(initialHeights, i => Math.Round(i * 100) / 100, out var heights);

            var flatPoints = new Node2List(); // where they are  
            var connections = new HashSet<TCon>(); // how are they connected

            // topologic list
            var levelNodes = new List<List<ComplexNode>>();

            for (int i = 0; i < heights.Count; i++)
            {
                levelNodes.Add(new List<ComplexNode>()); //how are they stacked up
            }

            var realnodes = new List<ComplexNode>(); // list of all nodes
            // convert plines to tiers
            var tiers = tier_Plines
                .Zip(flatIndexes,
                    delegate(Polyline t, int h) { return new Tier(h, t.Select(p => Finder(ref flatPoints, p, 0.005))); })
                .OrderBy(i => i.Level).ToList();

            var refChains = new List<List<ComplexNode>>();

            foreach (var gp in tiers)
            {
                var curLvl = gp.Level;
                // Inside one level each flat point gets a single node; a repeated vertex, such as
                // the closing point of a closed polyline, reuses that node in the chain instead of
                // adding another.
                var cLvl = levelNodes[curLvl];
                var chain = new List<ComplexNode>();
                foreach (var flatIndex in gp)
                {
                    var mnode = new ComplexNode(curLvl, cLvl.Count, flatIndex);
                    var fid = cLvl.FindIndex((i) => i.Ref2ID == flatIndex);
                    if (fid == -1)
                    {
                        cLvl.Add(mnode); 
                        realnodes.Add(mnode); 
                    }
                    else
                    {
                        mnode = cLvl[fid];
                    }
                    chain.Add(mnode); 
                }

                refChains.Add(chain);
            }

            realnodes.Sort();
            // After sorting, GlobalID equals list position. Every flat index has at least one
            // node, so after OrderBy the position of each stack in nodesbyrefs equals its Ref2ID,
            // which the lookups below rely on.
            for (int a = 0; a < realnodes.Count; a++) { realnodes[a].GlobalID = a; }

            var nodesbyrefs = realnodes.GroupBy(i => i.Ref2ID).OrderBy(i => i.Key)
                .Select(i => new RefNodeStack(i.Key, i)).ToList();

            foreach (var ck in refChains)
            {
                for (int a = 1; a < ck.Count; a++)
                {
                    var an = ck[a - 1]; //bottom
                    var at = ck[a]; // top
                    var bb = nodesbyrefs[an.Ref2ID]; // BOTTOM
                    var bt = nodesbyrefs[at.Ref2ID]; // top

                    // Consecutive chain vertices on single-node flat points are linked directly;
                    // otherwise FindAdditionalBridges links the two stacks. connections is a
                    // HashSet, so links equal under TCon's equality are kept once.
                    if (bb.Singular && bt.Singular)
                    {
                        connections.Add(new TCon(an, at));
                        continue;
                    }
                    connections.UnionWith(FindAdditionalBridges(bb, bt));
                }
            }

            // Stacks holding several nodes get a vertical link between each pair of neighbours
            // after sorting.
            foreach (var ss in nodesbyrefs.Where(k => k.Count > 1))
            {
                var stack = ss.ToList();
                stack.Sort(); // inplace
                for (int e = 0; e < stack.Count - 1; e++)
                {
                    connections.Add(new TCon(stack[e], stack[e + 1]));
                }
            }

            errors = new List<Point3d>(); // collect the nodes that generate error
            foreach (var fb in flatBridges)
            {
                // Bridge ends are looked up without adding points; an end that matches no flat
                // point gives -1, and indexing nodesbyrefs with -1 throws into the outer catch.
                var a = Finder(flatPoints, fb.From, tol);
                var b = Finder(flatPoints, fb.To, tol);
                try
                {
                    var at = nodesbyrefs[a];
                    var bt = nodesbyrefs[b];
                    try
                    {
                        // Single throws when a stack holds more than one node, which sends the
                        // pair to FindBridge; a FindBridge failure also reaches the outer catch.
                        connections.Add(new TCon(at.Single(), bt.Single()));
                    }
                    catch
                    {
                        connections.Add(FindBridge(at, bt));
                    }
                }
                catch (Exception ex)
                {
                    // Each missing end is reported at its own point, and a bridge whose ends both
                    // exist but could not be linked is reported at its midpoint; the bridge is
                    // then skipped.
                    if (a == -1)
                    {
                        errors.Add(fb.From);
                    }

                    if (b == -1)
                    {
                        errors.Add(fb.To);
                    }

                    // Both ends found, but no bridge could be made between them.
                    if (a != -1 && b != -1)
                    {
                        errors.Add(fb.PointAt(0.5));
                    }
                    continue;
                }
            }

            var maxpoly = 4;
            var closed = tier_Plines.Where(i => i.IsClosed).ToList();
            if (closed.Any())
            {
                maxpoly = closed.Max(i => i.Count) + 1;
            }

            // The object initializer sets knodes and maxpoly after the constructor body has
            // finished.
            return new MelriTo(flatPoints, realnodes, heights,
                connections, new G_Qouse(profile), nodesbyrefs) {knodes = levelNodes,maxpoly = maxpoly};
        }

        //Functions
        private static int Finder(ref Node2List flatPoints, Point3d po, double d)
        {
            var nearest = flatPoints.NearestNodes(po.X, po.Y, 1, 0, d);
            if (nearest.Count > 0)
            {
                return nearest.First();
            }
            else
            {
                var node = new Node2(po.X, po.Y) {tag = flatPoints.Count};
                flatPoints.Append(node);
                return node.tag;
            }
        }

        /// <summary>
        /// Lookup only: returns -1 instead of appending when nothing lies within d.
        /// </summary>
        private static int Finder(Node2List flatPoints, Point3d po, double d)
        {
            var nearest = flatPoints.NearestNodes(po.X, po.Y, 1, 0.0, d);
            if (nearest.Count > 0)
            {
                return nearest.First();
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Like the appending overload, but the appended point gets no tag here; the returned index
        /// is the list count before the append.
        /// </summary>
        private static int Finder(ref Node2List flatPoints, Node3 po, double d)
        {
            var node = new Node2(po.x, po.y);
            var nearest = flatPoints.NearestNodes(node.x, node.y, 1, 0.0, d);
            if (nearest.Count > 0)
            {
                return nearest.First();
            }
            else
            {
                var index = flatPoints.Count;
                flatPoints.Append(node);
                return index;
            }
        }

        private static GraphNet ReArrange(List<List<int>> net, List<int> newarrange)
        {
            // Neighbours are renamed through the inverse: old node newarrange[k] is now k.
            var inverse = newarrange.ToList();
            // Example: newarrange [2,0,1] gives inverse [1,2,0], so old neighbour 2 becomes 0.
            // newarrange must be a permutation of 0..n-1; row k of the result is old row
            // newarrange[k] with each neighbour renamed.
            for (var k = 0; k < newarrange.Count; k++) inverse[newarrange[k]] = k;
            return new GraphNet(
                newarrange.Select(k => net[k].Select(i => inverse[i]))
                    .ToList()
                );
        }

        /// <summary>
        /// Nodes sharing one flat reference point, Base being that point's index. Singular is only
        /// refreshed by Singularize, so code that adds nodes after construction must call it, as
        /// GetInterNodesByRefs does.
        /// </summary>
        public class RefNodeStack : List<ComplexNode>
        {
            private int Base;

            public RefNodeStack(int n, IEnumerable<ComplexNode> collection) : base(collection)
            {
                Base = n;
                Singularize();
            }

            public RefNodeStack(int n) { Base = n; }

            /// <summary>
            /// Mean level of the stack; an empty stack gives NaN.
            /// </summary>
            public double Average() => this.Sum(i => i.Level) * 1.0 / this.Count;

            public bool Singular { get; private set; }

            public bool Singularize()
            {
                return Singular = Count == 1;
            }
        }
        /// <summary>
        /// Orders nodes by the absolute difference between their level and a target level.
        /// </summary>
        private class LevelDistance : IComparable<LevelDistance>
        {
            public double Dist;
            public ComplexNode Node;

            public LevelDistance(ComplexNode q, int otherlevel)
            {
                Node = q;
                Dist = Math.Abs(q.Level - otherlevel);
            }

            public int CompareTo(LevelDistance other)
            {
                return Dist.CompareTo(other.Dist);
            }
        }

        public List<Curve> GetLattice()
        {
            return Net.Ct.Select(Projector).ToList();
        }

        public List<G_Edge> GetEdges()
        {
            if (Net == null)
            {
                return new List<G_Edge>();
            }

            // Links whose curve comes back null are dropped, so an edge's position in this list
            // need not equal its link's Id.
            return Net.Ct.Select(i => new
                {
                    con = i,
                    p = Projector(i)
                })
                .Where(i => !(i.p is null))
                .Select(i => new G_Edge(i.p, i.con)).ToList();
        }

        private Dictionary<TCon, Curve> GetLatticeByCon()
        {
            try
            {
              // Keys are the links themselves; two links that are equal make ToDictionary throw,
              // and the rethrown message lists every link that shares a hash code with another.
              return  _lattice=Net.Ct.ToDictionary(i => i, Projector);
            }
            catch (Exception e)
            {
                throw new Exception(Report(Net.Ct.GroupBy(i => i.GetHashCode())
                    .Where(i => i.Count() > 1)
                    .SelectMany(i => i.ToList()).ToList()));
            }
        }

        public Dictionary<LevelModes, List<Curve>> GetLatticebyMode()
        {
            var a = new Dictionary<LevelModes, List<Curve>>
            {
                {LevelModes.Flat, new List<Curve>()},
                {LevelModes.Bridge, new List<Curve>()},
                {LevelModes.I, new List<Curve>()}
            };
            foreach (KeyValuePair<Curve, TCon> c in GetLatticeDic())
            {
                a[c.Value.LevelMode].Add(c.Key);
            }
            return a;
        }
        /// <summary>
        /// Keyed by curve instance; each Projector call makes a new curve, so keys are distinct and
        /// this dictionary is not the cached Lattice.
        /// </summary>
        public Dictionary<Curve, TCon> GetLatticeDic()
        {
            return Net.Ct.ToDictionary(Projector, i => i);
        }

        private Line GetLine(TCon x)
        {
            // A link's A and B are positions in Nodes.
            return new Line(Nodes[x.A], Nodes[x.B]);
        }

        public List<int> LatLevels()
        {
            // One entry per link in Net.Ct order: the level of its A end, read by position from
            // PointLevels.
            return Net.Ct.Select(i => PointLevels[i.A])
                .ToList();
        }

        /// <summary>
        /// A Z change below tol is Flat, X and Y changes both below tol is I, anything else is
        /// Bridge. Example: (0,0,0) to (0,0,3) is I. The Line is a copy, so the caller's line is
        /// not flipped.
        /// </summary>
        public static LevelModes LevelMode(Line l)
        {
            if (l.FromZ > l.ToZ) { l.Flip(); }
            if (Math.Abs(l.Direction.Z) < tol)
            {
                return LevelModes.Flat;
            }
            if ((Math.Abs(l.Direction.X) < tol) && (Math.Abs(l.Direction.Y) < tol))
            {
                return LevelModes.I;
            }   
            return LevelModes.Bridge;
        }

        /// <summary>
        /// The flat point indices of one tier polyline in vertex order, tagged with its level
        /// index.
        /// </summary>
        class Tier : List<int>
        {
            public int Level = -1;

            public Tier(int level, IEnumerable<int> m) : base(m)
            {
                Level = level;
            }
        }

        /// <summary>
        /// A surface patch for one region: its face, its chain of links, its patch mode and a
        /// reference plane whose origin the constructor moves onto the face along the plane normal.
        /// </summary>
        public class MPatch
        {
            public Brep Face;
            public List<TCon> HyperChain;
            public PatchModes Mode;
            public Plane Plane;
            public TRegion Treg;

            public MPatch(TRegion treg, PatchModes mode, List<TCon> hyperChain
                , List<Curve> stands, Brep face, Plane plane)
            {
                Treg = treg;
                Mode = mode;
                HyperChain = hyperChain;
                Face = face;
                Plane = plane;
                SetCenterOnSurface();
            }

            public Surface Surface => Face.Surfaces[0];

            /// <summary>
            /// Face is null, so the projection in SetCenterOnSurface fails inside its try, and
            /// reading Surface throws.
            /// </summary>
            public static MPatch NA => new MPatch(null, PatchModes.NA,
                new List<TCon>(), new List<Curve>(), null, Plane.WorldXY);
            public override string ToString()
            {
                return string.Join("|", Treg.Chain.Select(i => $"{(i.IsMain ? ' ' : '^')}{i.Tc.Id}"));
            }
            public void SetCenterOnSurface()
            {
                try
                {
                    // If the projection fails or finds no point, the plane keeps its original
                    // origin.
                    var projected=Intersection.ProjectPointsToBreps(new[] { Face }, new[] { Plane.Origin }, Plane.Normal, tol);
                    if (projected!=null&&projected.Length>0)
                    {
                        this.Plane.Origin = projected [0];
                    }
                }
                catch 
                {
                    // no need to worry
                }
            }

            public Curve Frame(List<G_Edge> edges)
            {
                // edges must be indexable by each link's Id; only the first of the joined curves
                // is returned.
                return Curve.JoinCurves(HyperChain.Select(i => edges[i.Id].Value)).First();
            }
        }

        public enum RModes
        {
            Planar,
            Topologic,
            Hybrid
        }

        public List<RefNodeStack> NodesByRefs { get; set; }

        /// <summary>
        /// Regions with fewer than two nodes give MPatch.NA. Otherwise a closed polyline through
        /// the region's points yields a centre plane; when its normal is exactly vertical it is
        /// turned about the normal until its X axis meets world X, and otherwise until its Y axis
        /// meets world Z.
        /// </summary>
        private MPatch Patcher(TRegion t_region)
        {
            if (t_region.Count < 2)
            {
                return MPatch.NA;
            }

            var hyperChain = t_region.GetChain().Select(i => i.Tc).ToList();
            var pattern = hyperChain.Select(i => i.LevelMode).ToList();
            var nodes = Points;
            var Pline = new Polyline(t_region.Nodes.Select(i => nodes[i]));
            Pline.Add(Pline[0]);
            var c = Pline.CenterPoint();
            var modPlane = new Plane(c, Pline[0] - c, Pline[1] - c);
            modPlane.Rotate(modPlane.Normal == Vector3d.ZAxis || modPlane.Normal ==
                            -Vector3d.ZAxis ? Vector3d.VectorAngle(modPlane.XAxis, Vector3d.XAxis, modPlane) :
                            Vector3d.VectorAngle(modPlane.YAxis, Vector3d.ZAxis, modPlane), modPlane.Normal);

            var mode = PatchMode_Define(pattern);
            // Copies, since PatchResult turns the stands in place and the lattice is shared.
            var stands = hyperChain.Where(i => i.LevelMode != LevelModes.Flat).Select(i => Lattice[i].DuplicateCurve()).ToList();

            // TiltUp and Flat patches use a fresh curve for every link in the chain, Flat links
            // included, not just the non-flat ones.
            if (mode == PatchModes.TiltUp || mode == PatchModes.Flat)
            {
                stands = hyperChain.Select(Projector).ToList();
            }

            var surface = PatchResult(mode, stands, modPlane.Normal);

            return new MPatch(t_region, mode, hyperChain, stands, surface, modPlane);
        }

        public List<MPatch> GetPatches(RModes mod, bool neat)
        {
            // Must run before Patcher, because PatchResult calls FloatingSurface for TiltUp
            // patches.
            FloatingSurface = neat ? stands => Brep.CreateEdgeSurface(stands) :
                stands => Brep.CreatePatch(stands, 6, 6, tol);
 
            List<TRegion> regions;
            switch (mod)
            {
                case RModes.Planar:
                    regions = GetPlanarRegion();
                    break;
                case RModes.Topologic:
                     regions = Net.RegionTopolic(4);
                    break;
                default:
                    regions = GetHybridRegion();
         

                    break;
            }

            return regions.Select(Patcher).ToList();
        }

        //Initial Functions

        private List<RefNodeStack> GetInterNodesByRefs()
        {
            var stacks = new List<RefNodeStack>();
            foreach (var item in FlatNodes)
            {
                stacks.Add(new RefNodeStack(item.tag));
            }
            foreach (var item in Net.InterNodes)
            {
                stacks[item.Ref2ID].Add(item); 
            }
            stacks.ForEach(i => i.Singularize());
            return stacks;
        }

        private List<TRegion> GetPlanarRegion()
        {
            var n = new GraphNet(Net.InterNodes,
                Net.Ct.Where(i => !(i.LevelMode == LevelModes.I)).ToList());
            return n.RegionsSorted(maxpoly, Plane.WorldXY, Points, AngleSortType.Flat);

        }

        private List<TRegion> GetHybridRegion()
        {
            if (Net == null)
            {
                return new List<TRegion>();
            }

            // Topological regions plus planar regions of more than four nodes; the HashSet drops
            // regions that compare equal.
            var hs = new HashSet<TRegion>(Net.RegionTopolic(4));
            hs.UnionWith(GetPlanarRegion().Where(i => i.Count > 4));
            return hs.ToList();
        }

        
        /// <summary>
        /// Classifies a chain's link modes. Empty gives NA. More than four links gives Flat only
        /// when all are flat, otherwise NA. With four or fewer, more than two non-flat links gives
        /// TiltUp. The list is then wrapped by appending its first entry, and any two neighbouring
        /// Flat links give NA. Example: [Bridge, Flat, Bridge, Flat] has no flat neighbours and no
        /// I, so Normal; [I, Flat, I, Flat] is Flat.
        /// </summary>
        private static PatchModes PatchMode_Define(List<LevelModes> pattern)
        {
            if ( pattern != null  && pattern.Count() == 0)
            {
                return PatchModes.NA; // fault
            }

            if (pattern.Count > 4)
            {
                if (!pattern.TrueForAll(i => i == LevelModes.Flat))
                {
                    return PatchModes.NA; // fault
                }

                return PatchModes.Flat;
            }

            if (pattern.Count(i => i != LevelModes.Flat) > 2)
            {
                return PatchModes.TiltUp;
            }

            // Changes the caller's list; Patcher does not read the pattern afterwards.
            pattern.Add(pattern[0]);

            for (int i = 0; i < pattern.Count - 1; i++)
            {
                if (pattern[i] == LevelModes.Flat &&
                    pattern[i + 1] == LevelModes.Flat)
                {
                    return PatchModes.NA; //fault
                }
            }

            if (!pattern.Contains(LevelModes.I))
            {
                return PatchModes.Normal;
            }

            return PatchModes.Flat;
        }
        private static Brep PatchResult(PatchModes mode, List<Curve> stands, Vector3d N)
        {
            // Reverses every stand so it rises in Z and then aligns the second to the first, so a
            // ruled surface does not twist.
            stands.RemoveAll(i => i is null);

            foreach (var s in stands.Where(s => !(s is null) && s.PointAtStart.Z > s.PointAtEnd.Z))
            {
                s.Reverse();
            }

            if (stands.Count > 1)
            {
                Aligner(stands[0], stands[1], false);
            }
            else if (mode == PatchModes.Normal)
            {
                // A Normal pattern has at most two non-flat links; with fewer than two stands
                // left, the ruled surface cannot be made and the mode falls to NA.
                mode = PatchModes.NA;
            }

            var srf = mode switch
            {
                PatchModes.Normal => NurbsSurface.CreateRuledSurface(stands[0], stands[1]).ToBrep(),
                PatchModes.Flat => Brep.CreatePatch(stands, 1, 1, tol),
                PatchModes.TiltUp => FloatingSurface(stands),
                _ => null
            };

            if (srf == null)
            {
                return null;
            }
            try
            {
                // The face is flipped when its mid-domain normal is more than 90° from N; a Brep
                // with more than one face makes Single throw and is returned unflipped.
                var f = srf.Surfaces.Single();
                var u = f.Domain(0).ParameterAt(0.5);
                var v = f.Domain(1).ParameterAt(0.5);
                if (Vector3d.VectorAngle(N, f.NormalAt(u, v)) > Math.PI / 2)
                {
                    srf.Flip();
                }
            }
            catch (Exception e)
            {
            }

            return srf;
        }

        public Curve Projector(TCon x)
        {
            // The curve is drawn from the link's stored LevelMode, not from its geometry, with
            // QauseCurve.Value as the profile.
            return Projector(GetLine(x), x.LevelMode, QauseCurve.Value);
        }

        public static Curve Projector(List<Point3d> pp, TCon c, Curve profile)
        {
            var s = c.ToLine(pp);

            // NA links give null; Bridge uses the profile, and every other mode a straight line.
            return c.LevelMode switch
            {
                LevelModes.Bridge => Projector(s, profile),
                LevelModes.NA => null,
                _ => s.ToNurbsCurve()
            };
        }

        /// <summary>
        /// The profile is placed in a vertical plane at l.From whose X axis is the plan direction,
        /// then scaled by plan length along X and by rise along Y. A profile running from (0,0,0)
        /// to (1,1,0), as GhouseAdaptor makes, ends at l.To. Example: (0,0,0) to (3,4,2) gives plan
        /// length 5 and rise 2.
        /// </summary>
        public static Curve Projector(Line l, Curve profile)
        {
            Curve curve = profile.DuplicateCurve();
            var v = new Vector3d(l.ToX - l.FromX, l.ToY - l.FromY, 0);
            double planLength =v.Length;
            double rise = l.ToZ - l.FromZ;
            Plane p = new Plane(l.From, v, Vector3d.ZAxis);
            Plane h = Plane.WorldXY;
            Transform tr = Transform.Multiply(Transform.Scale(p, planLength, rise,1)
                ,Transform.PlaneToPlane(h,p ));
            curve.Transform(tr);
            return curve;
        }

        /// <summary>
        /// Only LevelModes.Bridge is drawn with the profile here; every other mode becomes a
        /// straight NURBS line.
        /// </summary>
        public static Curve Projector(Line l, LevelModes mod, Curve profile)
        {
            return mod switch
            {
                LevelModes.Bridge => 
                    Projector(l, profile),

                _ => l.ToNurbsCurve()
            };
        }
        /// <summary>
        /// Like the overload above, but the mode is worked out from the line's geometry by
        /// LevelMode and handed back.
        /// </summary>
        public static Curve Projector(Line l, Curve profile,out LevelModes mod)
        {
            mod = LevelMode(l);
            return mod switch
            {
                LevelModes.Bridge => Projector(l, profile),
                _ => l.ToNurbsCurve()
            };
        }

        private Curve Projector(HalfCon x, out LevelModes mod)
        {
            // Runs from the half link's back node to its head, both read by position from Nodes.
            return Projector(new Line(Nodes[x.BackNode].SPoint,Nodes[ x.Head].SPoint),
                QauseCurve.Value, out mod);
        }

        public DataTree<Point3d> GetPoints()
        {
            // One branch per level group; branch numbers follow NodesL's enumeration order, not
            // the level key.
            return Treemaker(NodesL.Select(i => i.Value.Select(u => 
                u.SPoint).ToList()));
        }
      
        private int Finder(Node2List q, Node2 n, double t)
        {
            var nearest = q.NearestNodes(n.x, n.y, 1, 0.0, t);
            if (nearest.Count > 0)
            {
                return nearest[0];
            }
            else
            {
                q.Append(n);
                return q.Count - 1;
            }
        }

        /// <summary>
        /// When a new flat point is appended, the node's Ref2ID and RefNode are pointed at it; when
        /// an existing point is found, the node is left unchanged.
        /// </summary>
        private int Finder(Node2List q, MNode po, double t)
        {
            var nearest = q.NearestNodes(po.SPoint.X, po.SPoint.Y,
                1, 0.0, t);
            if (nearest.Count > 0)
            {
                return nearest[0];
            }
            else
            {
                var node = new Node2(po.SPoint.X, po.SPoint.Y) {tag = q.Count};
                q.Append(node);
                po.Ref2ID = node.tag;
                po.RefNode = node;
                return q.Count - 1;
            }
        }

        
        public static DataTree<T> Treemaker<T>(IEnumerable<IEnumerable<T>> me)
        {
            var t = new DataTree<T>();
            var c = me.ToList();
            if (c.Count<=0)
            {
                return t;
            }
            var s = 0;
            // Branches are numbered {0}, {1}, … in input order, one per inner sequence.
            c.ForEach(i => t.AddRange(i, new GH_Path(s++)));
            return t;
        }

        public static MelriTo FromTopology(List<Point3d> p3dList, List<List<int>> topology, Curve profile, double heightTolerance)
        {
            // Points are sorted by Z, each keeping its original index as tag, so flatIndexes is
            // the permutation that ReArrange uses to renumber the adjacency lists into sorted
            // order.
            var nodes = p3dList.Select((p, i) => new Node3(p.X, p.Y, p.Z, -1) { tag = i }).OrderBy(i => i.z).ToList();

            var flatIndexes = nodes.Select(i => i.tag).ToList();

            var nodesmap = ReArrange(topology, flatIndexes);

            var heights = new List<double>();

            // Because nodes arrive in rising Z, level numbers rise with height. Example: with
            // tolerance 0.1, heights 0, 0.05 and 1 give levels 0, 0 and 1, and heights [0, 1].
            var flatHeightIndexes = nodes.Select(p =>
            {
                // A height within heightTolerance of an earlier height reuses that level, so levels are
                // numbered upwards in first-seen order.
                var level = heights.FindIndex(i => Math.Abs(i - p.z) < heightTolerance);
                if (level != -1)
                {
                    return level;
                }
                else
                {
                    heights.Add(p.z);
                    return heights.Count - 1;
                }
            }).ToList();

            var flatten = new Node2List();

            // Nodes within tol of each other in XY share one flat point, which is how vertically
            // stacked nodes get the same reference index.
            var flatPointIndexes = nodes.Select(i => Finder(ref flatten, i, tol)).ToList();

            nodesmap.ToInterNet(flatHeightIndexes, flatPointIndexes);
            return new MelriTo(flatten.ToList(),
                nodesmap.InterNodes, heights, nodesmap.Ct, new G_Qouse(profile), null);
        }
    }
}
