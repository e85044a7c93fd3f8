/*
 * Holds an undirected graph over integer node indices in two matched forms: per-node sorted
 * neighbour lists (_topo) and connections ordered by their endpoints (_ct). Optional ComplexNode
 * addresses (level and local id) live in InterNodes, and the code converts all of these to and
 * from Grasshopper trees. Several constructors and the Topology and Ct setters rebuild one form
 * from the other through P2C and C2P, so node indices must agree across both. GetHalfSet splits
 * connections into two directed halves with per-node outgoing lists. AngleSort orders those halves
 * around each node and links LeftSide, which RegionsSorted follows to trace regions, while
 * RegionTopolic searches cycles by backtracking; TRegion and TContinent record which halves each
 * region claims and merge continents when regions meet.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Grasshopper.Kernel;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Geometry.Delaunay;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Heteroptera;
using HyperindexGoo = Heteroptera.HyperindexGoo<MelriTo.GraphNet.ComplexNode>;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using MelriTo;
using Path = System.IO.Path;
using Plane = Rhino.Geometry.Plane;
using Point = System.Drawing.Point;
using Point3d = Rhino.Geometry.Point3d;

namespace MelriTo
{
    public partial class GraphNet
    {
        /// <summary>
        /// Null until InterNodes is assigned; the Ct setter reads its Count and GetPIT indexes it
        /// by neighbour, so nodes must be set before either is used.
        /// </summary>
        private List<ComplexNode> _interNodes = null;
        /// <summary>
        /// Prefix for output tree paths; the Path getter fills it with {0} on first read, while
        /// From_PP assigns the field directly.
        /// </summary>
        public GH_Path _Path;

        /// <summary>
        /// Adjacency list: entry i holds the neighbours of node i, sorted and without i itself when
        /// set through the Topology setter or C2P.
        /// </summary>
        protected List<List<int>> _topo;
        /// <summary>
        /// Filled only by InitMatrix: one list per level, holding the same ComplexNode objects that
        /// InterNodes holds.
        /// </summary>
        public List<List<ComplexNode>> Matrix; // Complex Information by a array of arrays

        public static readonly string CtDef = "Topology of connections related to nodes (index pair)";
        public static readonly string PtDef = "Topology lists of each node (all connections by each node)";
        /// <summary>
        /// When true, GetPIT prefixes every output path with Path.
        /// </summary>
        public bool NeedingPath = false;

        /// <summary>
        /// Connections typed Lace or Utmost, that is, those P2C marked as touching a
        /// single-neighbour node and the chains GetNormalTcons relabelled from them.
        /// </summary>
        public List<TCon> NakedTcons =>
            _ct.Where(i => i.Type != ConType.Edge).ToList();

        /// <summary>
        /// Kept sorted by (A, B) by the Ct setter; GetPCon, Topology_RC and the weight lookups in
        /// ShortestPath read a connection's Id as its position here, which P2C and Sort maintain.
        /// </summary>
        protected List<TCon> _ct = null;

        /// <summary>
        /// Shared by every Shuffle comparer to draw its keys.
        /// </summary>
        private static Random rnd = new Random();
        private Random rndx = new Random();

        /// <summary>
        /// Starts with empty adjacency and connection lists, leaving InterNodes null.
        /// </summary>
        public GraphNet()
        {
            _topo = new List<List<int>>();
            _ct = new List<TCon>();
        }

        private Dictionary<RawCon, int> Con2HCindex = new Dictionary<RawCon, int>();
        private List<HalfCon> HalfCons_Pack = new List<HalfCon>();

        /// <summary>
        /// Regions found by RegionsSorted or RegionTopolic; both reset it and number the IDs by
        /// position.
        /// </summary>
        public List<TRegion> RegBank { get; protected set; } = new List<TRegion>();

        /// <summary>
        /// When the source has addresses, its node list is shared and re-sorted by the InterNodes
        /// setter, then the Ct setter copies the connection list (the TCon objects themselves are
        /// shared) and rebuilds adjacency. Otherwise only adjacency is copied, and because _ct is
        /// still null the Topology setter derives fresh connections with P2C.
        /// </summary>
        public GraphNet(GraphNet a)
        {
            if (a.InterNodes != null)
            {
                InterNodes = a.InterNodes;
                Ct = a.Ct.ToList();
                return;
            }

            Topology = a.Topology;
        }

        public GraphNet(IEnumerable<IEnumerable<int>> pt)
        {
            // Duplicates inside each neighbour list are removed here; the Topology setter then
            // drops self references, sorts, and derives connections. For input [[1,1,0],[0]] node
            // 0 ends as [1] and node 1 as [0], giving the single connection 0^1.
            Topology = pt.Select(i => i.Distinct().ToList()).ToList();
        }

        public GraphNet(IEnumerable<TCon> tc)
        {
            // The node count comes from C2P as the largest B plus one, so trailing nodes without
            // connections get no entry.
            Topology = C2P(tc);
        }

        public GraphNet(List<TCon> tc, List<Point3d> nodes)
        {
            // C2P is sized by the point count so that isolated points still get a node; ToInterNet
            // throws unless the point count equals the adjacency count.
            Topology = C2P(tc, nodes.Count);
            ToInterNet(nodes);
        }

        public GraphNet(GH_Structure<GH_Integer> pt)
        {
            // The last path index of each branch names the node it describes; see P2P.
            Topology = P2P(pt);
        }

        public GraphNet(List<TCon> ct, int n)
        {
            Topology = C2P(ct, n);
        }

        public GraphNet(List<List<int>> pt, List<Point3d> nodes)
        {
            Topology = pt;
            ToInterNet(nodes);
        }

        public GraphNet(List<ComplexNode> realnodes, List<TCon> connections)
        {
            // Each connection's A and B are positions in realnodes, resolved here to node objects
            // before the level mode is computed from them.
            foreach (var tCon in connections)
            {
                tCon.NodeA = realnodes[tCon.A];
                tCon.NodeB = realnodes[tCon.B];
                tCon.SetLevelMode();
            }
            // LocalID is numbered within each level in list order: levels [0,1,0] give LocalIDs 0,
            // 0 and 1.
            foreach (var group in realnodes.GroupBy(i => i.Level))
            {
                var k = group.ToList();
                for (var i = 0; i < k.Count; i++) k[i].LocalID = i;
            }

            // GlobalID follows input order here; the InterNodes setter below sorts its copy by
            // level and local id and renumbers GlobalID on the same objects to that sorted order.
            for (var i = 0; i < realnodes.Count; i++) realnodes[i].GlobalID = i;
            _ct = connections;
            InterNodes = realnodes.ToList();
            // Adjacency is built straight from the connections and sized by the node count,
            // bypassing the Topology setter so the given connections are kept as they are.
            _topo = C2P(_ct, realnodes.Count);
        }

        public GraphNet(GH_Structure<HyperindexGoo> PIT)
        {
            // 1 Fish up PATHS and Nodes
            InterNodes = PIT.Paths.Select((i, n) => new ComplexNode(i) {GlobalID = n}).ToList();
            // Each branch lists neighbour addresses; IndexOf matches by level and local id against
            // the sorted node list and yields -1 for an address with no path of its own.
            Topology = PIT.Branches.Select(i => i.Select(u => InterNodes.IndexOf(u.Value)).ToList()).ToList();
        }

        public Dictionary<int, int> Address { get; set; }

        /// <summary>
        /// The getter returns a new list over the same TCon objects. The setter copies, sorts by
        /// (A, B) and rebuilds adjacency sized by InterNodes.Count, so InterNodes must already be
        /// set and every endpoint must be below that count.
        /// </summary>
        public List<TCon> Ct
        {
            get => _ct.ToList();
            set
            {
                _ct = value.ToList();
                _ct.Sort();
                _topo = C2P(_ct, InterNodes.Count);
            }
        }
        /// <summary>
        /// Number of decimal places matching the model tolerance: 0.01 gives Log10(100) = 2, and
        /// the cast truncates, so 0.005 gives about 2.3 and then 2. It reads the active Rhino
        /// document, which must exist.
        /// </summary>
        private int GetDecimalTolerance
        {
            get => (int) Math.Log10(1 / RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
        }


        /// <summary>
        /// The setter sorts the given list in place by level, then local id, and writes each node's
        /// sorted position into GlobalID, so a caller that needs to keep its own order must pass a
        /// copy.
        /// </summary>
        public List<ComplexNode> InterNodes
        {
            get => _interNodes;
            set
            {
                _interNodes = value;
                _interNodes.Sort();
                for (var i = 0; i < _interNodes.Count; i++) InterNodes[i].GlobalID = i;
            }
        }

        /// <summary>
        /// Returns a copy of the neighbour list of the node at index.
        /// </summary>
        public List<int> this[int index] => _topo[index].ToList();

        public GH_Path Path
        {
            get
            {
                // Lazy default, so tree builders that read Path get {0} when no prefix was set.
                if (_Path == null) _Path = new GH_Path(0);

                return _Path;
            }
            set { _Path = value; }
        }

        public List<List<int>> Topology
        {
            // Only the outer list is copied; the inner neighbour lists are the live ones in _topo.
            get => _topo.ToList();
            set
            {
                _topo = new List<List<int>>();
                for (var i = 0; i < value.Count; i++)
                {
                    // Self references are dropped and each list is sorted, e.g. [3,2,1] at index 2
                    // becomes [1,3].
                    var la = value[i].Where(u => u != i).ToList();
                    la.Sort();
                    _topo.Add(la);
                }

                // Connections are derived only when none exist yet, so assigning Topology again
                // later leaves _ct as it was.
                if (_ct == null) _ct = P2C(_topo);
            }
        }

        public int Count => _topo.Count;

        /// <summary>
        /// Builds one branch per connection under Path plus a running index, holding the goos of
        /// NodeA and NodeB; those node references must have been set.
        /// </summary>
        public GH_Structure<HyperindexGoo> GetCIT()
        {
            var r = new GH_Structure<HyperindexGoo>();

            if (_ct == null || _ct.Count == 0) return r;

            var index = 0;
            foreach (var tCon in Ct) r.AppendRange(tCon.ToGoosArray(), Path.AppendElement(index++));

            return r;
        }
        /// <summary>
        /// Returns a shuffled half set with dangling chains culled, in which each node's outgoing
        /// halves are sorted by angle in a local plane and each half's LeftSide is the half just
        /// before its reverse in the head node's order; RegionsSorted follows LeftSide to trace
        /// faces.
        /// </summary>
        internal HcSet AngleSort(List<Point3d> nodes, Plane PL, AngleSortType type)
        {

            // DynamicTerrain, like any other unlisted value, falls to the concave terrain plane.
            SetPlaneHolder setPlane = type switch
            {
                AngleSortType.Flat => SetFlatPlane,
                AngleSortType.Spherical => SetSphericalPlane,
                AngleSortType.Terrain => SetTerrainPlane,
                _ => SetConcaveTerrainPlane
            };

            // Culling drops Lace and Utmost connections, so dangling chains get no halves; PC
            // still has one list per node, empty for nodes left without halves.
            var hc = GetHalfSet(HalfSortType.Random, true);


            // Points and per-node half lists are walked in step, so nodes must hold one point per
            // adjacency entry in the same order.
            var pp = nodes.GetEnumerator();
            var halvesAtNode = hc.PC.GetEnumerator();
            while (halvesAtNode.MoveNext())
            {
                pp.MoveNext();
                var node = pp.Current;
                // The plane is built from the node's point and the points its halves lead to; the
                // terrain planes are fitted to those neighbour points.
                var localPlane = setPlane.Invoke(node, PL, halvesAtNode.Current.Select(i => nodes[i.Head]).ToList());
                foreach (var ghHalfCon in halvesAtNode.Current)
                {
                    // The neighbour's plane coordinates give its angle from the plane's X axis in
                    // the range -π to π; a neighbour along the plane's +Y gets π/2.
                    localPlane.ClosestParameter(nodes[ghHalfCon.Head], out var xc, out var yc);
                    ghHalfCon.Angle = Math.Atan2(yc, xc);
                }

                // Sorting by increasing angle lists each node's halves counter-clockwise about the
                // plane normal.
                halvesAtNode.Current.Sort(new AngleComparer());
            }
            foreach (var half in hc)
            {
                // va lists the halves leaving the head, and half.Pair is the one going back.
                // LeftSide is the entry before it, wrapping to the last when it is first: in [h0,
                // h1, h2] with Pair h0 the result is h2.
                var va = hc.PC[half.Head];
                var p = va.IndexOf(half.Pair);
                p = p == 0 ? va.Count - 1 : p - 1;
                half.LeftSide = va[p];
            }

            pp.Dispose();
            return hc;
        }
        private delegate Plane SetPlaneHolder(Point3d p, Plane pl, List<Point3d> neighbors);

        /// <summary>
        /// Groups branches by parent path. In each group, branch i becomes connection i unless it
        /// does not hold exactly two indices, holds a null (read as -1), is not normal, or repeats
        /// an earlier pair. Repeats are found by TCon equality, so [2,5] and [5,2] count as one.
        /// </summary>
        public static List<KeyValuePair<GH_Path, List<TCon>>> C2C(GH_Structure<GH_Integer> ctt)
        {
            var cte = TreeSlicer(ctt);
            return cte.Select(b =>
                {
                    var c = b.Value;
                    var cn = new List<TCon>();
                    for (var i = 0; i < c.Count; i++)
                    {
                        var ba = c[i];
                        if (ba.Count != 2) continue;
                        if (ba.Contains(-1)) continue;
                        // The branch position is the Id, so Ids skip numbers where branches were
                        // rejected: branches [0,1], [4], [1,2] give Ids 0 and 2.
                        var nt = new TCon(i, ba[0], ba[1]);
                        if (!nt.IsNormal) continue;
                        if (cn.Contains(nt)) continue;
                        cn.Add(nt);
                    }

                    return new KeyValuePair<GH_Path, List<TCon>>(b.Key, cn);
                })
                .ToList();
        }


        public static List<GraphNet> From_CP(GH_Structure<GH_Integer> cp)
        {
            // One graph per parent path, with that path kept as its prefix.
            return C2C(cp).Select(i => new GraphNet(i.Value) {Path = i.Key}).ToList();
        }

        public static List<List<int>> C2P(IEnumerable<TCon> ct, int n)
        {
            // Every node 0..n-1 gets a list up front, so isolated nodes keep an empty entry; an
            // endpoint of n or more is not a key, and the lookups below throw.
            var dic = new Dictionary<int, List<int>>();
            for (var i = 0; i < n; i++) dic.Add(i, new List<int>());
            // Distinct uses TCon equality on (A, B), so a connection given twice adds its
            // neighbours once.
            var w = ct.Distinct().Where(i => i.IsNormal).OrderBy(k => k.A).ThenBy(f => f.B)
                .ToList();
            foreach (var con in w)
            {
                dic[con.A].Add(con.B);
                dic[con.B].Add(con.A);
            }

            dic.Keys.ToList().ForEach(i => dic[i].Sort());
            var res = new List<List<int>>();
            // With keys 0..n-1 this yields exactly n lists; an n of zero leaves no keys, and Max
            // throws on the empty set.
            var o = dic.Keys.Max() + 1;
            for (var i = 0; i < o; i++) res.Add(dic.ContainsKey(i) ? dic[i] : new List<int>());

            return res;
        }


        public static List<List<int>> C2P(IEnumerable<TCon> ct)
        {
            // B is the larger endpoint once TCon orders A and B, so the largest B plus one counts
            // the nodes: (0,2) and (1,2) give three.
            var w = ct.Distinct().ToList();
            if (!ct.Any()) return new List<List<int>>();
            var nodeCount = w.Max(i => i.B) + 1;
            return C2P(w, nodeCount);
        }

        public static List<List<int>> C2P(IEnumerable<IEnumerable<int>> ct)
        {
            // Only the first and last values of each sequence are used, so [4, 9, 7] becomes
            // connection 4^7, with its position as Id.
            var helper = ct.Select((i, n) => new TCon(n, i.First(), i.Last())).ToList();
            return C2P(helper);
        }

        /// <summary>
        /// The first two values of each branch form a connection with Id -1.
        /// </summary>
        public static List<List<int>> C2P(GH_Structure<GH_Integer> a) => C2P(Tree2ConPack(a));

        public static List<Line> ConnectionLines(List<Point3d> pp, IEnumerable<TCon> tt)
        {
            return tt.Select(i => new Line(pp[i.A], pp[i.B])).ToList();
        }
        public static List<Line2> ConnectionLines(List<Node2> pp, IEnumerable<TCon> tt)
        {
            return tt.Select(i => new Line2(pp[i.A], pp[i.B])).ToList();
        }
        public bool Contains(TCon c)
        {
            // Looks only at A's list; adjacency built by C2P is symmetric, so this also answers
            // for the reverse direction.
            return _topo[c.A].Contains(c.B);
        }

        public static TCon Finder(int id, ref List<Point3d> pp, Point3d a, Point3d b,
            double tolerance)
        {
            // Both ends are welded to an existing point within tolerance or appended to pp, so
            // line ends that meet resolve to the same node index.
            return new TCon(id, Finder(ref pp, a, tolerance), Finder(ref pp, b, tolerance));
        }

        public static int Finder(ref Point3dList pp, Point3d p)
        {
            // Exact equality only; a point not yet in the list is appended and its new index is
            // returned.
            var k = pp.IndexOf(p);
            if (k != -1) return k;

            k = pp.Count;
            pp.Add(p);
            return k;
        }

        public static int Finder(ref List<Point3d> pp, Point3d p)
        {
            var k = pp.IndexOf(p);
            if (k != -1) return k;

            k = pp.Count;
            pp.Add(p);
            return k;
        }
        public static int Finder(List<Point2d> pp, Point3d p3, double tol)
        {
            // Compares in plan only, dropping Z, and returns -1 when no point lies within tol;
            // nothing is added.
            return pp.FindIndex(x => x.DistanceTo(new Point2d(p3)) < tol);
        }
        public static int Finder(ref List<Point2d> pp, Point3d p3, double tol)
        {
            // Like the lookup above, but a point with no match is added in plan form and its new
            // index is returned.
            var p = new Point2d(p3);
            var k = pp.FindIndex(x => x.DistanceTo(p) < tol);
            if (k != -1) return k;
            k = pp.Count;
            pp.Add(p);
            return k;
        }
        public static int Finder(ref List<Point3d> pp, Point3d p, double tolerance)
        {
            // EpsilonEquals tests each coordinate separately against tolerance, so matching works
            // per axis rather than by distance.
            var k = pp.FindIndex(i => i.EpsilonEquals(p, tolerance));
            if (k != -1) return k;
            k = pp.Count;
            pp.Add(p);
            return k;
        }

        public static int Finder(List<double> set, double a)
        {
            // Exact value match; a new value is appended, so the result indexes set either way.
            var i = set.IndexOf(a);
            if (i == -1)
            {
                i = set.Count;
                set.Add(a);
            }
            return i;
        }

        public static GraphNet FromLattice(List<Line> cu, double tolerance, out Dictionary<TCon, Line> cd,
            out Point3dList Nodes3d)
        {
            // Points are welded within tolerance; a line whose node pair is already in cd, in
            // either direction, is skipped, and the earlier line is kept.
            var p3 = new List<Point3d>();
            cd = new Dictionary<TCon, Line>();
            var n = 0;
            foreach (var cur in cu)
            {
                // n counts accepted lines only, so connection Ids run 0, 1, 2 without gaps even
                // when duplicates are skipped.
                var con = GraphNet.Finder(n, ref p3, cur.From, cur.To, tolerance);
                if (cd.ContainsKey(con)) continue;
                n++;
                cd.Add(con, cur);
            }

            {
                // Nodes3d and the graph share the welded point order; ToInterNet then derives
                // levels from rounded Z and plan references from rounded XY.
                Nodes3d = new Point3dList(p3);
                var hiveNet = new GraphNet(cd.Keys.ToList());
                hiveNet.ToInterNet(p3);
                return hiveNet;
            }
        }

        private List<List<int>> GetCC()
        {
            var res = new List<List<int>>();
            // The half set is built for its effect on the connections, whose Half and Nexts the
            // next line reads.
            var hs = GetHalfSet(HalfSortType.Basic, false);
            // For each connection, lists the Ids of connections continuing from B (through its
            // main half), then those continuing from A (through the pair); the connection itself
            // never appears, since Nexts leave out the reverse half.
            Ct.ForEach(i => res.Add(i.Half.Nexts.Concat(i.Half.Pair.Nexts).Select(a => a.Con).ToList()));
            return res;
        }

        private List<List<int>> GetPC()
        {
            // Each node's incident connection Ids, in connection order.
            return Topology_PC().
                Select(i => i.Select(u => u.Id).ToList()).ToList();
        }

        /// <summary>
        /// Each connection contributes its main half A→B and a pair B→A with consecutive Index
        /// values. A half's Nexts are all halves leaving its head except its own reverse, so in the
        /// path 0-1-2 the half 0→1 has Nexts [1→2] and 1→0 has none.
        /// </summary>
        public HcSet GetHalfSet(HalfSortType SortType, bool CullSingles)
        {
            var halfCons = new HcSet();
            // Note that Ct returns a copy, so sorting cons leaves _ct in its order.
            var cons = CullSingles ? GetNormalTcons() : Ct;


            // Random uses a fresh Shuffle, Complex orders by the larger endpoint degree with the
            // highest first, and Basic keeps the sorted connection order.
            if (SortType != HalfSortType.Basic)
            {
                // Shuffle orders by a random key drawn once for each connection; it only serves
                // to randomise.
                cons.Sort(SortType == HalfSortType.Random ? (IComparer<TCon>) new Shuffle<TCon>() : new ComplexSort(cons));
            }

            // Adding a connection overwrites its Half, so only the most recent half set stays
            // linked to the connections.
            foreach (var tCon in cons) halfCons.Add(tCon);

            // The per-node half lists are in cons order, which is the chosen sort, and each list is
            // indexed by node.
            var pd = Topology_PHC(cons);
            // PC[i] lists the halves leaving node i; AngleSort, GetSpaceSyntax, ShortestPath and
            // CreateMST_Prim read it.
            halfCons.PC = pd;

            foreach (var half in halfCons)
            {
                // A copy, so removing the reverse half leaves PC intact.
                var r = pd[half.Head].ToList();
                r.Remove(half.Pair);
                half.UpdateNexts(r);
            }

            return halfCons;
        }
        /// <summary>
        /// Prunes dangling chains. It starts from both halves of every Utmost connection (P2C marks
        /// a connection Utmost when either end has one neighbour), follows the single Edge
        /// continuation at each step, relabels it Lace and goes on. A node with zero or several
        /// Edge continuations stops the walk. The relabelling persists on _ct, and the remaining
        /// Edge connections are returned.
        /// </summary>
        private List<TCon> GetNormalTcons()
        {

            var hl = Get_Shuffle_HalfSet();
            // determining hanging ends
            var queue = new Queue<HalfCon>(hl.Where(i => i.Tc.Type == ConType.Utmost));
            // For a tail 0-1-2 joined at node 2 to a cycle: half 0→1 continues to 1→2, which
            // becomes Lace; at node 2 two Edge halves remain, so that walk ends, and half 1→0 has
            // no continuation and ends at once.
            while (queue.Any())
            {
                var ht = queue.Dequeue();

                try
                {
                    // Single throws on no match or on several; the catch treats either as the end
                    // of the chain.
                    var rt = ht.Nexts.Single(i => i.Tc.Type == ConType.Edge);
                    rt.Tc.Type = ConType.Lace;
                    queue.Enqueue(rt);
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return _ct.Where(i => i.Type == ConType.Edge).ToList();

        }


        private List<List<HalfCon>> Topology_PHC(List<TCon> ctt)
        {
            // Sized by node count and filled in ctt order, so each list follows the chosen sort.
            var perNode = Topology.Select(i => new List<HalfCon>()).ToList();
            foreach (var con in ctt)
            {
                
                perNode[con.A].Add(con.Half);
                perNode[con.B].Add(con.Half.Pair);
            }

            return perNode;
        }

        public List<List<TCon>> Topology_PC()
        {
            var perNode = Topology.Select(i => new List<TCon>()).ToList();
            foreach (var con in Ct)
            {
                // Every connection appears in the lists of both its ends.
                perNode[con.A].Add(con);
                perNode[con.B].Add(con);
            }
            return perNode;
        }

        /// <summary>
        /// Gives, for each connection, the region IDs on its main and reverse sides. With Sift an
        /// unclaimed side keeps -1, so every entry has two values; without Sift only claimed sides
        /// appear. A connection with no half yet yields [-1,-1] or an empty list.
        /// </summary>
        public List<List<int>> Topology_CR(bool Sift)
        {
            var ce = new List<List<int>>();
            foreach (var con in Ct)
            {
                if (con.Half == null)
                {
                    ce.Add(Sift ? new List<int> {-1, -1} : new List<int>());
                    continue;
                }

                var aa = new List<int>();
                var ts = con.Half.Region?.ID ?? -1;
                if (Sift || ts != -1) aa.Add(ts);
                ts = con.Half.Pair.Region?.ID ?? -1;
                if (Sift || ts != -1) aa.Add(ts);
                ce.Add(aa);
            }

            return ce;
        }

        public List<Line> GetLines(IEnumerable<Point3d> nodes)
        {
            return ConnectionLines(nodes.ToList(), Ct);
        }

        public List<Line2> GetLines(IEnumerable<Node2> nodes)
        {
            return ConnectionLines(nodes.ToList(), Ct);
        }

        public List<TLine> GetLine2(List<Node2> nodes)
        {
            // Pairs each connection with its plan line; nodes are indexed by A and B.
            return _ct.Select(i => new TLine(i, new Line2(nodes[i.A], nodes[i.B]))).ToList();
        }

        private GH_Path GetPath(GH_Path p)
        {
            // Reads _Path directly, so a prefix must have been set; the {0} default of Path is not
            // applied here.
            return new GH_Path
            {
                Indices = _Path.Indices.Concat(p.Indices).ToArray()
            };
        }

        /// <summary>
        /// Builds one branch per node, at that node's {Level, LocalID} path, holding the goos of
        /// its neighbours. InterNodes must be indexed like _topo; on failure the rethrow adds the
        /// node count, the failing index and the neighbour list to the message.
        /// </summary>
        public GH_Structure<HyperindexGoo> GetPIT()
        {
            var s = new GH_Structure<HyperindexGoo>();
            if (_topo == null) return s;
            for (var i = 0; i < _topo.Count; i++)
            {
                var l = _topo[i];
                try
                {
                    s.AppendRange(l.Select(x => InterNodes[x].Goo), InterNodes[i].ToPath());
                }
                catch (Exception e)
                {
                    throw new Exception(
                        $"{e.Message}\n\n{InterNodes.Count}\n{i}\n" + Report(l));
                }
            }

            // Without NeedingPath the paths are returned bare; otherwise each is rewritten in
            // place with Path in front.
            if (!NeedingPath) return s;
            foreach (var p in s.Paths)
            {
                p.Indices = Path.Indices.Concat(p.Indices).ToArray();
            }
            return s;
        }

        public HcSet Get_Shuffle_HalfSet()
        {
            // Random order and no culling, so dangling connections keep their halves.
            return GetHalfSet(HalfSortType.Random, false);
        }

        private List<HalfCon> HotRefresh(HashSet<HalfCon> s, List<HalfCon> t)
        {
            var dp = s.Intersect(t);
            s.ExceptWith(dp);
            s.UnionWith(dp.Select(i => i.Pair));
            return dp.ToList();
        }

        /// <summary>
        /// Maps each item to the rank of its key among the distinct sorted keys and returns those
        /// keys in m. Z values [5, 2, 5, 9] give keys [2, 5, 9] and ranks [1, 0, 1, 2].
        /// </summary>
        public static List<int> Indexer<T, Q>(List<T> kk, Func<T, Q> f, out List<Q> m)
        {
            var pl = kk.Select(f).ToList();
            var qs = pl.Distinct().OrderBy(i => i).ToList();
            m = qs;
            return pl.Select(i => qs.IndexOf(i)).ToList();
        }
        public static List<int> Indexer<T, Q>(List<T> kk, Func<T, Q> f)
        {
            // Same ranking without returning the keys; pl is a lazy query, so f runs again for the
            // final projection.
            var pl = kk.Select(f);
            var zz = pl.Distinct().ToList();
            zz.Sort();
            return pl.Select(i => zz.IndexOf(i)).ToList();
        }

        public static int IndexOfPoint(Point3dList P, Point3d ip, double tol)
        {
            // Welds like Finder: a point within tolerance on each coordinate is reused, otherwise
            // ip is appended.
            var f = P.FindIndex(p => ip.EpsilonEquals(p, tol));
            if (f != -1) return f;
            f = P.Count;
            P.Add(ip);
            return f;
        }

        public static Dictionary<int, List<int>> List2Dic(List<List<int>> x)
        {
            var d = new Dictionary<int, List<int>>();
            for (var i = 0; i < x.Count; i++)
            {
                // Each list is copied, so later edits to the dictionary leave x intact.
                d.Add(i, x[i].ToList());
            }

            return d;
        }

        public static int Maxindex(IEnumerable<double> k)
        {
            // Returns the first index of the largest value; the strict comparison keeps the
            // earliest on ties, so [3, 7, 7] gives 1. First throws on an empty sequence.
            var kk = k.ToList();
            var n = kk.First();
            var ii = 0;
            for (var h = 0; h < kk.Count(); h++)
            {
                if (!(kk[h] > n)) continue;
                n = kk[h];
                ii = h;
            }

            return ii;
        }

        public static List<TCon> P2C(IEnumerable<IEnumerable<int>> p)
        {
            // Keys are positions, so node i's neighbours are the i-th sequence.
            var index = Enumerable.Range(0, p.Count());
            var mp = p.Zip(index, (a, b) => new {v = a, n = b}).ToDictionary(i => i.n, i => i.v);
            return P2C(mp);
        }

        /// <summary>
        /// Emits a connection only from the smaller index, so a pair listed on both sides yields
        /// one connection and a pair listed only by the larger node is dropped. Every listed
        /// neighbour must itself be a key. A connection is Utmost when either end lists exactly one
        /// neighbour, otherwise Edge: {0:[1], 1:[0,2], 2:[1]} gives 0^1 and 1^2, both Utmost.
        /// </summary>
        public static List<TCon> P2C(Dictionary<int, IEnumerable<int>> p)
        {
            var ct = new List<TCon>();
            var keys = p.Keys.ToList();
            keys.Sort();
            foreach (var key in keys)
            {
                var el = p[key].ToList();
                el.Sort();
                foreach (var corr in el.Where(corr => key < corr))
                {
                    var tc = new TCon(0, key, corr);
                    tc.Type = p[key].Count() == 1 || p[corr].Count() == 1 ? ConType.Utmost : ConType.Edge;
                    ct.Add(tc);
                }
            }

            ct.Sort();

            // Ids are reassigned to sorted positions, which code that indexes _ct by Id relies on.
            for (var i = 0; i < ct.Count; i++) ct[i].Id = i;
            return ct;
        }

        public static List<List<int>> P2P(GH_Structure<GH_Integer> a)
        {
            var p = new List<List<int>>();
            // The last path index is the node index; lists run up to the largest one, so absent
            // indices stay empty and paths ending in the same index merge.
            var max = a.Paths.Select(i => i.Indices.Last()).Max();
            for (var i = 0; i <= max; i++) p.Add(new List<int>());

            foreach (var path in a.Paths)
                p[path.Indices.Last()].AddRange(a.EnsurePath(path).Select(j => j.Value));

            return p;
        }
        private int PathParent(GH_Path i)
        {
            var indices = i.Indices;
            return indices[indices.Length - 2];
        }

        /// <summary>
        /// CR[c] collects the IDs of regions whose chain contains a half of connection c, so Types
        /// holds 0, 1 or 2 for each connection; the result lists each region's connection Ids. CR
        /// is indexed by Id, so Ids must run from 0 to Count-1.
        /// </summary>
        public List<List<int>> Topology_RC(out List<int>[] CR, out List<int> Types)
        {
            CR = new List<int>[Ct.Count];
            for (var h = 0; h < CR.Length; h++) CR[h] = new List<int>();
            foreach (var region in RegBank)
            foreach (var hlf in region.Chain)
                CR[hlf.Con].Add(region.ID);

            Types = CR.Select(i => i.Count).ToList();
            var re = RegBank.Select(i => i.Chain.Select(h => h.Con).ToList()).ToList();

            return re;
        }

        /// <summary>
        /// Traces faces: from any unclaimed half it follows LeftSide until the chain returns to its
        /// start node, and keeps that chain as a region. A half leaves the pool once any chain
        /// passes it, so it joins at most one chain; a chain that reaches max halves without
        /// closing is dropped. A max below 3 falls back to 12.
        /// </summary>
        public List<TRegion> RegionsSorted(int max, Plane PL, List<Point3d> points, AngleSortType type)
        {
            RegBank = new List<TRegion>();
            var half = AngleSort(points, PL, type);

            if (max < 3) 
                max = 12;
            while (half.Any())
            {
                var b = half.First();
                half.RemoveAt(0);
                var chain = new HChain(b);
                while (true)
                {
                    if (chain.Count == max)
                        break;
                    b = chain.Grow();
                    // Removal is by reference, matching HalfCon equality.
                    half.Remove(b);
                    if (!chain.Closed) continue;
                    RegBank.Add(chain.ToRegion());
                    break;
                }
            }

            // IDs follow the order in which regions were found.
            for (var i = 0; i < RegBank.Count; i++) RegBank[i].ID = i;
            return RegBank;
        }

        public List<List<int>> Topology_RR(bool Sift)
        {
            var ce = new List<List<int>>();
            foreach (var region in RegBank)
            {
                // For each half of the region, the region across it; -1 marks an unclaimed far
                // side and is kept only with Sift.
                var ee = region.Chain.Select(i => i.Pair.Region?.ID ?? -1).ToList();
                if (!Sift) ee.RemoveAll(i => i == -1);
                ce.Add(ee);
            }

            return ce;
        }

        private Plane SetFlatPlane(Point3d p, Plane pl, List<Point3d> neighbors)
        {
            // Keeps the reference orientation, moved to the node.
            return new Plane(p, pl.XAxis, pl.YAxis);
        }

        private Plane SetTerrainPlane(Point3d p, Plane pl, List<Point3d> neighbors)
        {
            // Fits a plane to the neighbour points and flips it so its normal is within 90° of the
            // reference Z axis, keeping angles measured from the same side across a terrain.
            Plane.FitPlaneToPoints(neighbors, out var j);
            j.Origin = p;
            if (Vector3d.VectorAngle(pl.ZAxis, j.ZAxis) > Math.PI / 2) j.Flip();

            return j;
        }

        private Plane SetConcaveTerrainPlane(Point3d p, Plane pl, List<Point3d> neighbors)
        {
            // Flips so the normal lies within 90° of the direction from the node to the reference
            // origin.
            Plane.FitPlaneToPoints(neighbors, out var j);
            j.Origin = p;
            if (Vector3d.VectorAngle(pl.Origin - p, j.ZAxis) > Math.PI / 2) j.Flip();

            return j;
        }

        private Plane SetSphericalPlane(Point3d p, Plane pl, List<Point3d> neighbors)
        {
            // The normal runs from the reference origin through the node, as on a sphere centred
            // there.
            return new Plane(p, p - pl.Origin);
        }

        public GraphNet ReOrder(List<int> newOrder)
        {
            // trange is the inverse of newOrder, where newOrder[i] is the old node placed at i.
            // With [2, 0, 1], old 2 becomes 0, old 0 becomes 1 and old 1 becomes 2, and neighbours
            // are renamed the same way. Addresses are not carried over, and connections are
            // rebuilt.
            var trange = newOrder.ToList();
            for (var i = 0; i < newOrder.Count; i++) trange[newOrder[i]] = i;

            var vx = newOrder.Select(k => _topo[k].Select(i => trange[i])).ToList();
            return new GraphNet(vx);
        }

        public GraphNet ReArrange(List<int> newArrange)
        {
            // One list serves both roles: position k takes old node newArrange[k]'s neighbours,
            // and each neighbour i is renamed to newArrange[i].
            var vx = newArrange.Select(k => _topo[k].Select(i => newArrange[i])).ToList();
            return new GraphNet(vx);
        }

        private int[] Subarray(int[] m, int start, int length)
        {
            var n = new int[length];
            for (var i = 0; i < length; i++) n[i] = m[start + i];
            return n;
        }

        private bool Subseq(int[] m, int[] n)
        {
            // Checks whether n occurs as a contiguous run in m: m [1, 2, 3, 4] and n [2, 3] match
            // at start 1.
            if (m.Length < n.Length) return false;

            var lastStart = m.Length - n.Length;
            for (var i = 0; i <= lastStart; i++)
            {
                var window = Subarray(m, i, n.Length);
                if (n.SequenceEqual(window)) return true;
            }

            return false;
        }

        public List<TCon> ToInterNet(List<int> levs)
        {
            if (levs.Count != _topo.Count)
                throw new Exception("The number of input PathLevels and the nodes are not corresponding" +
                                    $"\nInput level Count: {levs.Count}\n" +
                                    $"BackNodes Count: {_topo.Count}");


            // pool counts the nodes seen per level, so LocalIDs number each level in node order:
            // levels [0, 1, 0] give (0,0), (1,0), (0,1). Ref2ID records the node index, and levels
            // must be non-negative to index pool.
            var pool = new int[levs.Max() + 1];
            InterNodes = levs.Select((lev, i) => new ComplexNode(lev, pool[lev]++) {Ref2ID = i}).ToList();

            return Ct;
        }

        public void ToInterNet(List<int> levs, List<int> refs)
        {
            if (levs.Count != _topo.Count)
                throw new Exception("The number of input PathLevels and the nodes are not corresponding" +
                                    $"\nInput level Count: {levs.Count}\n" +
                                    $"BackNodes Count: {_topo.Count}");

            // As above, but Ref2ID comes from refs; Zip stops at the shorter list.
            var pool = new int[levs.Max() + 1];
            var nodes = levs.Zip(refs, (lev, i) => new ComplexNode(lev, pool[lev]++) {Ref2ID = i}).ToList();
            // The setter sorts the list it is given, so it gets a copy.
            InterNodes = nodes.ToList();


            // fixing connections: A and B are indices in input order
            Ct.ForEach(i =>
            {
                // nodes keeps input order while InterNodes holds its sorted copy, so A and B,
                // which are input indices, are resolved against nodes.
                i.NodeA = nodes[i.A];
                i.NodeB = nodes[i.B];
            });
        }

        public List<TCon> ToInterNet(List<Point3d> pp)
        {
            if (pp.Count != _topo.Count)
                throw new Exception("The number of input points and the topologic nodes are not corresponding" +
                                    $"\nInput level Count: {pp.Count}\n" +
                                    $"BackNodes Count: {_topo.Count}");

            // Levels are ranks of distinct rounded Z values and refs are ranks of distinct rounded
            // plan positions, so points stacked vertically share a Ref2ID. Points (0,0,0),
            // (0,0,3), (1,0,0) give levels [0, 1, 0] and refs [0, 0, 1].
            var dec = GetDecimalTolerance;
            var levels = Indexer(pp, i => Math.Round(i.Z, dec));
            var refs = Indexer(pp, i => new Point2d(Math.Round(i.X, dec), Math.Round(i.Y, dec)));
            ToInterNet(levels, refs);
            return Ct;
        }
        public override string ToString()
        {
            return
                $"Network with: {_topo.Count} BackNodes, {Ct.Count} Connection, {RegBank.Count} Regions";
        }

        public static TCon ToTCon(List<int> a)
        {
            // Takes the first two values; TCon puts the smaller one in A.
            return new TCon(-1, a[0], a[1]);
        }

        public static List<TCon> Tree2ConPack(GH_Structure<GH_Integer> T)
        {
            return Tree2Pack(T).Select(ToTCon).ToList();
        }

        public static List<List<int>> Tree2Pack(GH_Structure<GH_Integer> T)
        {
            return T.Branches.Select(ghIntegers => ghIntegers.Select(i => i.Value).ToList()).ToList();
        }

        public static List<List<int>> Tree2Pack(GH_Structure<GH_Integer> T, List<GH_Path> paths)
        {
            // EnsurePath creates a missing path empty, which yields an empty list.
            return paths.Select(i => T.EnsurePath(i).Select(j => j.Value).ToList()).ToList();
        }

        public DataTree<int> Tree_CC()
        {
            // One branch per connection, listing the connections that continue from either end.
            return Treemaker(GetCC(), Path);
        }

        public DataTree<int> Tree_CC(GH_Path prePath)
        {
            return Treemaker(GetCC(), prePath);
        }

        public GH_Structure<GH_Integer> Tree_CP()
        {
            return Treemaker(Ct, Path);
        }

        public GH_Structure<GH_Integer> Tree_CP(GH_Path prePath)
        {
            return Treemaker(Ct, prePath);
        }

        public DataTree<int> Tree_PC()
        {
            return Treemaker(GetPC(), Path);
        }

        public DataTree<int> Treemaker(GH_Structure<GH_Integer> s)
        {
            var res = new DataTree<int>();
            // Copies values path by path, keeping the source paths.
            foreach (var path in s.Paths)
                res.AddRange(s.EnsurePath(path).Select(i => i.Value), path);

            return res;
        }

        public static GH_Structure<GH_Integer> Treemaker(List<TCon> connections)
        {
            return Treemaker(connections, new GH_Path());
        }

        public static DataTree<int> Treemaker(List<HChain> chains)
        {
            return Treemaker(chains.Select(i => i.BackNodes.ToList()).ToList(), new GH_Path());
        }

        public static DataTree<int> Treemaker(List<TRegion> chains)
        {
            return Treemaker(chains.Select(i => i.Nodes.ToList()).ToList(), new GH_Path());
        }

        public static DataTree<int> Treemaker(IEnumerable<IEnumerable<int>> x)
        {
            return Treemaker(x, new GH_Path());
        }

        public static GH_Structure<GH_Integer> Treemaker(List<TCon> connections, GH_Path prepath)
        {
            var op = new GH_Structure<GH_Integer>();
            if (connections.Count > 0)
            {
                var pathindex = 0;
                connections.ForEach(b =>
                {
                    // Branch prepath plus the running index holds the connection's A and B.
                    op.AppendRange(new[] {new GH_Integer(b.A), new GH_Integer(b.B)}, prepath.AppendElement(pathindex++));
                });
            }

            return op;
        }

        public static DataTree<Q> Treemaker<Q>(IEnumerable<IEnumerable<Q>> enu, GH_Path prepath)
        {
            var en = enu.ToList();
            var t = new DataTree<Q>();

            if (en.Count > 0)
            {
                var pathindex = 0;
                // Branch k, at prepath with k appended, holds the k-th sequence.
                en.ForEach(b => { t.AddRange(b, prepath.AppendElement(pathindex++)); });
            }

            return t;
        }

        public static DataTree<Q> Treemaker<Q>(IEnumerable<IEnumerable<Q>> enu)
        {
            var en = enu.ToList();
            var t = new DataTree<Q>();

            if (en.Count > 0)
            {
                var pathindex = 0;
                en.ForEach(b => { t.AddRange(b, new GH_Path(pathindex++)); });
            }

            return t;
        }

        public static DataTree<Q> Treemaker<Q>(IEnumerable<IEnumerable<IEnumerable<Q>>> enu)
        {
            var t = new DataTree<Q>();
            for (var j = 0; j < enu.ToList().Count; j++)
            {
                var ens = enu.ToList()[j].ToList();
                // Item i of outer group j goes to path {j, i}.
                for (var i = 0; i < ens.Count; i++) t.AddRange(ens[i], new GH_Path(j, i));
            }

            return t;
        }

        public static GH_Structure<GH_Integer> TreemakerUnSign(IEnumerable<IEnumerable<int>> enu, GH_Path prepath)
        {
            var en = enu.ToList();
            var t = new GH_Structure<GH_Integer>();

            if (en.Count > 0)
            {
                var pathindex = 0;
                en.ForEach(b =>
                {
                    // Negative values become null items, so branches keep their length and
                    // positions.
                    t.AppendRange(b.Select(i => i < 0 ? null : new GH_Integer(i)), prepath.AppendElement(pathindex++));
                });
            }

            return t;
        }

        public DataTree<int> Tree_PP()
        {
            return Treemaker(Topology, Path);
        }

        public DataTree<int> Tree_PP(GH_Path prePath)
        {
            return Treemaker(Topology, prePath);
        }

        public static Dictionary<GH_Path, List<List<int>>> TreeSlicer(GH_Structure<GH_Integer> T)
        {
            var rt = new Dictionary<GH_Path, List<List<int>>>();
            // Paths are grouped by parent: {0;3} and {0;5} both fall under {0}. Null items read as
            // -1, and branches keep their order within a group.
            foreach (var group in T.Paths.ToList().GroupBy(i => i.CullElement().ToString()))
            {
                var dt = group.Select(i => T.EnsurePath(i).Select(u => (u == null) ? -1 : u.Value).ToList()).ToList();
                var pp = new GH_Path();
                pp.FromString(group.Key);
                rt.Add(pp, dt);
            }

            return rt;
        }

        public static List<GraphNet> From_PP(GH_Structure<GH_Integer> T)
        {
            // Within a group, branch order gives the node index, not the last path index.
            return TreeSlicer(T).Select(i => new GraphNet(i.Value) {_Path = i.Key}).ToList();
        }

        public static string Report<T>(IEnumerable<T> a) => "\n" + String.Join("\n", a);
        
        /// <summary>
        /// partitions[level] is the node count of that level. Nodes are made level by level, so
        /// GlobalID runs in sorted order: [2, 1] gives (0,0) as 0, (0,1) as 1 and (1,0) as 2.
        /// </summary>
        public void InitMatrix(List<int> partitions)
        {
            // The setter sorts only this empty list; nodes are appended afterwards, already in
            // sorted order.
            InterNodes = new List<ComplexNode>();
            Matrix = partitions.Select(i => new List<ComplexNode>()).ToList();
            for (var level = 0; level < partitions.Count; level++)
            {
                var count = partitions[level];
                for (var localId = 0; localId < count; localId++)
                {
                    var cn = new ComplexNode(level, localId) {GlobalID = InterNodes.Count};
                    InterNodes.Add(cn);
                    Matrix[level].Add(cn);
                }
            }
        }
        /// <summary>
        /// Breadth-first listing of walks from start: res[k] holds the walks of k halves, up to
        /// depth. Expansions skip heads already used as back nodes, so a walk never revisits a
        /// node, start included. res[0] stays empty, depth must be at least 1, and the number of
        /// walks can grow exponentially with depth.
        /// </summary>
        public List<List<HChain>> GetSpaceSyntax(int start, int depth)
        {
            var hL = GetHalfSet(HalfSortType.Random, false);
            var res = new List<List<HChain>>();
            for (var i = 0; i <= depth; i++) res.Add(new List<HChain>());

            var queue = new Queue<HChain>(hL.PC[start].Select(i => new HChain(i)));
            while (queue.Any())
            {
                var chain = queue.Dequeue();
                res[chain.Count].Add(chain);
                if (chain.Count == depth) continue;
                // chain + h copies the chain, so each branch grows on its own.
                chain.Expansions.ForEach(h => queue.Enqueue(chain + h));
            }

            return res;
        }

        /// <summary>
        /// Dijkstra over the half lists, with weights indexed by connection Id. The open node with
        /// least cost is found by a linear scan, the search stops once B is taken, and each node's
        /// tail half is then followed back to A. An unreachable B, or B equal to A, gives an empty
        /// list. The returned halves get their Weight set.
        /// </summary>
        public List<HalfCon> ShortestPath(int A, int B, List<double> weights)
        {
            var nodes = _topo.Select((_, i) => new Node(i)).ToList();
            var checkpoints = new bool[nodes.Count];
            var open = nodes.ToList();
            var target = nodes[B];
            nodes[A].Cost = 0;
            var nexts = Get_NextDic();

            while (open.Any())
            {
                // Min uses Node.CompareTo, so the cheapest open node is chosen; unreached nodes
                // carry Double.MaxValue.
                var current = open.Min();
                open.Remove(current);
                if (current.Index == B) break;
                checkpoints[current.Index] = true;
                // Settled nodes are skipped; a lower cost replaces the node's cost and the half
                // that reached it.
                foreach (var half in nexts[current.Index].Where(i => !checkpoints[i.Head]))
                {
                    var cost = current.Cost + weights[half.Con];
                    var next = nodes[half.Head];
                    if (cost < next.Cost)
                    {
                        next.Cost = cost;
                        next.tail = half;
                    }
                }
            }

            var pa = new List<HalfCon>();
            // A's tail stays null, which ends the walk back.
            while (target.tail != null)
            {
                var half = target.tail;
                pa.Add(half);
                target = nodes[half.BackNode];
            }

            pa.Reverse();
            pa.ForEach(i => i.Weight = weights[i.Con]);
            return pa;
        }

        /// <summary>
        /// Finds cycles of 3 to maxNumber halves by depth-first backtracking, smallest size first,
        /// over a shuffled half set with dangling chains culled. A search starts from a frontier
        /// half next to an existing region, joining that region's continent, or else from a free
        /// half in a new continent. One step counter, capped at 20000, spans all sizes. A failure
        /// while building a region returns the regions found so far without renumbering IDs.
        /// </summary>
        public List<TRegion> RegionTopolic(int maxNumber)
        {
            RegBank.Clear();
            if (maxNumber < 3) return RegBank;

            var frontier = new HashSet<HalfCon>();
            var tried = new List<HalfCon>();
            var counter = 0;
            var limit = 20000;
            var hs = GetHalfSet(HalfSortType.Random, true);
            hs.Sort(new Shuffle<HalfCon>());
            var hashes = new List<int>();

            for (var size = 3; size <= maxNumber; size++)
            {
                // Halves whose two sides are both claimed can bound no further region.
                hs.RemoveAll(i => !i.Let);
                var pool = new HashSet<HalfCon>(hs);
                // options[k] holds the untried candidates after the k-th half; each depth keeps
                // its own list so that backtracking resumes where it left off.
                var options = new List<HalfCon>[size - 1];
                hashes.Clear();

                while (true)
                {
                    HalfCon start = null;
                    TContinent continent;
                    if (frontier.Any())
                    {
                        start = frontier.First();
                        frontier.Remove(start);
                        // A frontier half is the reverse of a claimed half, so its pair's region
                        // gives the continent.
                        continent = start.Pair.Region.Continent;
                        tried.Add(start);
                    }
                    else if (pool.Any())
                    {
                        continent = new TContinent();
                        start = pool.First();
                    }
                    else
                    {
                        break;
                    }

                    pool.Remove(start);
                    var chain = new HChain(start);
                    options[0] = chain.Nexts;
                    while (chain.Count > 0 && counter++ < limit)
                    {
                        var current = options[chain.Pointer];
                        try
                        {
                            // Below size-1 halves the chain extends by the first candidate whose
                            // head is not yet on it; PeekFrom removes that candidate from its
                            // list, so a later backtrack tries the next one.
                            if (chain.Count < size - 1)
                            {
                                var backNodes = chain.BackNodes.ToList();
                                current.RemoveAll(i => backNodes.Contains(i.Head));
                                chain.PeekFrom(current);
                                var nexts = chain.Nexts;
                                // The new candidate list is reversed before it is taken from its
                                // front.
                                nexts.Reverse();
                                options[chain.Pointer] = nexts;
                                continue;
                            }

                            // At size-1 halves only a half back to the start node may close the
                            // cycle: in triangle 0-1-2, starting from 0→1 and adding 1→2, the
                            // closing half is 2→0.
                            chain.Add(current.First(i => i.Head == start.BackNode));
                        }
                        catch (Exception)
                        {
                            // An empty candidate list or a missing closing half throws; popping
                            // the last half resumes at the previous depth, and popping the only
                            // half ends this start.
                            chain--;
                            continue;
                        }

                        // Halves on the found cycle leave the pool.
                        pool.ExceptWith(chain.ToArray());
                        // A cycle over the same node set was already kept at this size; both the
                        // closing half and the one before it are popped, and the search goes on.
                        if (hashes.Contains(chain.CHash))
                        {
                            chain--;
                            chain--;
                        }
                        else
                        {
                            hashes.Add(chain.CHash);
                            try
                            {
                                var region = new TRegion(chain.Get(), continent);
                                // Spot means the region met an already claimed half; the tried
                                // marks and the frontier are then reset.
                                if (region.Spot)
                                {
                                    tried.ForEach(i => i.Tried = false);
                                    tried.Clear();
                                    frontier.Clear();
                                }

                                RegBank.Add(region);
                                // The unclaimed reverses of the new region's halves become starts
                                // for neighbouring regions.
                                frontier.UnionWith(chain.ToReadyList());
                                frontier.RemoveWhere(i => i.Used || i.Tried);
                            }
                            catch
                            {
                                return RegBank;
                            }

                            chain.Clear();
                            break;
                        }
                    }
                }

                // Before the next size, every unclaimed reverse of any kept region reseeds the
                // frontier.
                var usedHalves = RegBank.SelectMany(u => u.Chain).ToList();
                frontier.Clear();
                frontier.UnionWith(usedHalves.Select(i => i.Pair).Where(i => !i.Used));
                tried.ForEach(i => i.Tried = false);
                tried.Clear();
            }

            for (var i = 0; i < RegBank.Count; i++) RegBank[i].ID = i;
            return RegBank;
        }

        private class Node : IComparable
        {
            public Node(int index)
            {
                Index = index;
            }

            public int Index;
            /// <summary>
            /// MaxValue marks a node not yet reached; tail is the half that gave it its current
            /// cost.
            /// </summary>
            public double Cost = Double.MaxValue;

            public int CompareTo(object obj)
            {
                if (obj == null) return 1;
                var bl = obj as Node;
                // Orders by cost; this node compares greater than a null or a non-Node.
                return bl != null ? Cost.CompareTo(bl.Cost) : 1;
            }

            public HalfCon tail = null;
        }

        private class AngleComparer : IComparer<HalfCon>
        {
            public int Compare(HalfCon x, HalfCon y)
            {
                // Ascending angle as set by AngleSort.
                return x.Angle.CompareTo(y.Angle);
            }
        }

        public class TLine : TCon
        {
            public Line2 Edge;
            public TLine(TCon tc, Line2 l) : base(tc)
            {
                Edge = l;
            }
        }

        private class ConEntry
        {
            public ConEntry(int n, TCon con, bool let)
            {
                Connection = con;
                Let = let;
                Index = n;
            }

            public TCon Connection { get; }
            public bool Let;
            public int Index { get; }
        }

        public class Shuffle<T> : IComparer<T>
        {
            /// <summary>
            /// Keys live as long as the comparer, so a fresh instance gives a fresh order.
            /// </summary>
            private readonly Dictionary<T, int> keys = new Dictionary<T, int>();

            /// <summary>
            /// Each item draws one random key when first compared, so the ordering is random but
            /// consistent. See GetHalfSet.
            /// </summary>
            public int Compare(T x, T y)
            {
                // An item compares equal to itself without drawing a key.
                return x.Equals(y) ? 0 : Key(x).CompareTo(Key(y));
            }

            private int Key(T x)
            {
                if (!keys.TryGetValue(x, out var k)) keys[x] = k = rnd.Next();
                return k;
            }
        }

        public class ComplexSort : IComparer<TCon>
        {
            private int[] Vals;

            public ComplexSort(List<TCon> t)
            {
                // Vals[i] is the degree of node i within the given connections.
                Vals = C2P(t).Select(i => i.Count).ToArray();
            }

            public int Compare(TCon x, TCon y)
            {
                // The reversed operands put the connection with the busier endpoint first: with
                // node degrees [1, 3, 2], 1^2 (value 3) comes before 0^2 (value 2).
                return Value(y).CompareTo(Value(x));
            }

            private int max(int a, int b)
            {
                return b > a ? b : a;
            }

            private int Value(TCon x)
            {
                return max(Vals[x.A], Vals[x.B]);
            }
        }

        /// <summary>
        /// Complex sorts by ComplexSort, Random by Shuffle, and Basic keeps connection order; see
        /// GetHalfSet.
        /// </summary>
        public enum HalfSortType
        {
            Complex,
            Random,
            Basic
        }

        /// <summary>
        /// Selects AngleSort's local plane; DynamicTerrain uses the concave terrain plane.
        /// </summary>
        public enum AngleSortType
        {
            Flat,
            Spherical,
            Terrain,
            DynamicTerrain
        }

        public enum LevelModes
        {
            Bridge,
            I,
            Flat,
            NA
        }

        // A class to signature a connection object
        public class TCon : IComparable
        {
            /// <summary>
            /// Tolerance for LevelModDefiner's length and direction tests.
            /// </summary>
            private const double tol = 0.001;

            /// <summary>
            /// Node indices; the constructors store the smaller one in A, which sorting, equality
            /// and C2P's node count rely on, while flip reverses them.
            /// </summary>
            public int A;
            public int B;
            public ComplexNode NodeA;
            public ComplexNode NodeB;
            /// <summary>
            /// Main half from the most recent GetHalfSet or AngleSort.
            /// </summary>
            public HalfCon Half;
            /// <summary>
            /// Defaults to Edge; P2C sets Utmost and GetNormalTcons sets Lace.
            /// </summary>
            public ConType Type;

            public TCon(ComplexNode a, ComplexNode b)
            {
                // NodeA is the lesser node by level, then local id, while A is the smaller
                // GlobalID; the two orderings are worked out separately.
                if (a < b)
                {
                    NodeA = a;
                    NodeB = b;
                }
                else
                {
                    NodeA = b;
                    NodeB = a;
                }

                A = a.GlobalID;
                B = b.GlobalID;
                if (A > B)
                {
                    var s = B;
                    B = A;
                    A = s;
                }

                SetLevelMode();
            }

            public void SetLevelMode()
            {
                // Needs NodeA and NodeB: the same level is Flat, the same Ref2ID across levels is
                // I, and anything else is Bridge.
                LevelMode = NodeA.Level == NodeB.Level
                    ? LevelModes.Flat
                    : (NodeA.Ref2ID == NodeB.Ref2ID ? LevelModes.I : LevelModes.Bridge);
            }

            /// <summary>
            /// LevelMode defaults to Bridge, the first enum member, so a connection never given a
            /// mode counts as normal.
            /// </summary>
            public bool IsNormal => LevelMode != LevelModes.NA;
            public LevelModes LevelMode { get; private set; }
            public bool IsTier => NodeA.Level == NodeB.Level;

            public TCon(int id, int a, int b)
            {
                // (5, 2) is stored as A 2, B 5.
                A = a > b ? b : a;
                B = a > b ? a : b;
                Id = id;
            }

            public TCon(TCon tc)
            {
                // Copies indices and Id only; node references, type and half stay unset.
                A = tc.A;
                B = tc.B;
                Id = tc.Id;
            }

            public int Id { get; internal set; }
            public List<TRegion> Regs { get; set; }
            public double Len { get; set; }

            public bool Touched { get; set; }
            public int ParentID { get; set; }
            public int SegmentID { get; set; }
            public int CompareTo(object obj)
            {
                if (obj is not TCon bl) return 1;
                // Orders by A, then B, the order Ct keeps.
                return A != bl.A ? A.CompareTo(bl.A) : B.CompareTo(bl.B);
            }

            public bool Equals(TCon other)
            {
                // Equality ignores Id, nodes and type.
                return A == other.A && B == other.B;
            }

            public override bool Equals(object obj)
            {
                return obj != null && obj is TCon && Equals((TCon) obj);
            }

            public void flip()
            {
                var s = A;
                A = B;
                B = s;
            }


            public override int GetHashCode()
            {
                // Built from A and B only, matching Equals. Operator precedence makes it (A*B) ^
                // (B+13): A 2 and B 3 give 6 ^ 16 = 22.
                return A * B ^ B + 13;
            }

            /// <summary>
            /// The line is flipped to run upward and the indices are swapped to match. The plan
            /// offsets X and Y are compared by size.
            /// </summary>
            public LevelModes LevelModDefiner(Line l)
            {
                // A line shorter than tol gets no mode.
                if (l.Length < tol) return LevelModes.NA;
                if (l.FromZ > l.ToZ)
                {
                    l.Flip();
                    flip();
                }

                // After the flip Direction.Z is not negative; a rise under tol counts as Flat. The
                // result is returned, not stored in LevelMode.
                if (l.Direction.Z < tol) return LevelModes.Flat;
                // Plan offsets under tol in both X and Y mean vertical: (0,0,3)-(0,0,0) is flipped
                // to run upward and is I.
                if (Math.Abs(l.Direction.X) < tol && Math.Abs(l.Direction.Y) < tol) return LevelModes.I;
                return LevelModes.Bridge;
            }

            public LevelModes LevelModDefiner(List<Point3d> pp)
            {
                return LevelModDefiner(ToLine(pp));
            }

            public static bool operator ==(TCon n, TCon m)
            {
                return n.Equals(m);
            }

            public static bool operator !=(TCon n, TCon m)
            {
                return !n.Equals(m);
            }

            /// <summary>
            /// !c is a copy with the same Id and endpoints and no node references.
            /// </summary>
            public static TCon operator !(TCon n)
            {
                return n.Duplicate();
            }

            public int[] ToArray()
            {
                return new[] {A, B};
            }

            public Line ToLine(IList<Point3d> pp)
            {
                return new Line(pp[A], pp[B]);
            }

            public override string ToString()
            {
                return $"{A}^{B}";
            }

            public TCon Duplicate()
            {
                return new TCon(Id, A, B);
            }

            public double SetLength(List<Point3d> p)
            {
                // Stores the distance between the two endpoint points; the spanning-tree builders
                // sort by it.
                Len = p[A].DistanceTo(p[B]);
                return Len;
            }

            public static GraphNet Flatten(GH_Structure<HyperindexGoo> pit)
            {
                return new GraphNet(pit);
            }

            public static GraphNet Flatten(List<TCon> connections)
            {
                // Nodes are deduplicated by level and local id and sorted, and each connection is
                // rewritten to positions in that list; the InterNodes setter then renumbers
                // GlobalID to the same positions.
                var ccl = connections.SelectMany(i => new[] {i.NodeA, i.NodeB}).Distinct().ToList();
                ccl.Sort();
                var net = connections.Select(i => new TCon(-1, ccl.IndexOf(i.NodeA), ccl.IndexOf(i.NodeB))).ToList();
                return new GraphNet(net) {InterNodes = ccl};
            }

            public static List<TCon> From_CIT(
                GH_Structure<HyperindexGoo>
                    CIT)
            {
                var tcons = new List<TCon>();
                // The first two goos of each branch are the ends.
                foreach (var branch in CIT.Branches) tcons.Add(new TCon(branch[0].Value, branch[1].Value));

                return tcons;
            }

            public static List<TCon> From_PIT(GH_Structure<HyperindexGoo> PIT)
            {
                var tcons = new List<TCon>();

                foreach (var path in PIT.Paths)
                {
                    var branch = PIT.get_Branch(path);
                    // The path's last two indices give the branch's own node.
                    var origin = new ComplexNode(path);
                    foreach (HyperindexGoo s in branch)
                    {
                        var end = new ComplexNode(s);
                        // Each pair appears from both ends, and only the lower end adds it.
                        if (!(origin < end)) continue;
                        tcons.Add(new TCon(origin, end));
                    }
                }

                return tcons;
            }
            
            public static List<TCon> RetrieveTCons(GH_Structure<HyperindexGoo> pit, List<ComplexNode> internodes)
            {
                var tcons = new List<TCon>();
                // Lookups are dic[level][localId], so each level's list must hold its nodes at the
                // position equal to their LocalID.
                var dic = internodes.GroupBy(i => i.Level).ToDictionary(i => i.Key, i => i.ToList());
                foreach (var path in pit.Paths)
                {
                    // The last two path indices are taken as (localId, level), with localAndLevel[0]
                    // the local id.
                    var localAndLevel = path.Indices.AsEnumerable().Reverse().Take(2).ToArray();
                    var origin = dic[localAndLevel[1]][localAndLevel[0]];
                    var list = pit.EnsurePath(path).Select(u => u.Value).ToList();
                    var real = list.Select(i => dic[i.Level][i.LocalID]).ToList();
                    // b > origin keeps each pair once, from its lower end.
                    tcons.AddRange(real.Where(b => b > origin).Select(b => new TCon(origin, b)));
                }

                return tcons;
            }
            public static List<TCon> RetrieveTCons(GH_Structure<HyperindexGoo> pit, out List<ComplexNode> internodes)
            {
                // The level is the second-to-last path index and the local id the last one; local
                // ids are listed in path order, so within each level they must run 0, 1, 2 and so
                // on, in order, for the lookup in the other overload.
                var dict = pit.Paths.GroupBy(ipath => LevelFromPath(ipath))
                    .ToDictionary(ipath => ipath.Key, spath => spath.Select(u => u.Indices.Last()).ToList());

                internodes =
                    dict.SelectMany(i => i.Value.Select(u => new ComplexNode(i.Key, u))).ToList();
                return RetrieveTCons(pit, internodes);
            }

            private static int LevelFromPath(GH_Path i)
            {
                var indices = i.Indices;
                return indices[indices.Length - 2];
            }

            public static GH_Structure<HyperindexGoo> Rotate(List<TCon> connections, GH_Path prepend)
            {
                var u = new GH_Structure<HyperindexGoo>();
                foreach (var con in connections)
                {
                    // Each end's goo is appended under prepend, Level, LocalID of that end, so a
                    // node's branch gets its own goo once for every connection touching it.
                    u.Append(new HyperindexGoo(con.NodeA), prepend.AppendElement(con.NodeA.Level).AppendElement(con.NodeA.LocalID));
                    u.Append(new HyperindexGoo(con.NodeB), prepend.AppendElement(con.NodeB.Level).AppendElement(con.NodeB.LocalID));
                }

                return u;
            }

            public HyperindexGoo[] ToGoosArray() => new[] {NodeA.Goo, NodeB.Goo};


            private static HyperindexGoo ToHyperIndexGoo(List<GH_Path> paths, ComplexNode s)
            {
                return new HyperindexGoo(paths[s.Level], s.LocalID);
            }

            private static HyperindexGoo ToHyperIndexGoo(Dictionary<int, GH_Path> paths, ComplexNode s)
            {
                return new HyperindexGoo(paths[s.Level], s.LocalID);
            }
        }

        /// <summary>
        /// Edge is the default, Lace marks a dangling chain pruned by GetNormalTcons, and Utmost
        /// marks a connection touching a single-neighbour node, as set by P2C.
        /// </summary>
        public enum ConType
        {
            Edge,
            Lace,
            Utmost
        }

        private struct STCon
        {
            public int Index;
            public byte Usage;

            public STCon(int x)
            {
                Index = x;
                Usage = 0;
            }

            public static bool operator !(STCon x)
            {
                return x.Usage++ >= 2;
            }

            public static STCon operator ++(STCon x)
            {
                x.Usage++;
                return x;
            }

            /// <summary>
            /// MainSlot and PairSlot are the two slots of a connection's halves, 2i and 2i+1.
            /// </summary>
            public int MainSlot => Index * 2;
            public int PairSlot => Index * 2 + 1;
        }

        /// <summary>
        /// One direction of a connection, from BackNode to Head, tied to it by Con (the connection
        /// Id). Index is its slot in the HcSet: a main half takes an even slot and its pair the
        /// next one, so the first connection gets 0 and 1 and the second 2 and 3.
        /// </summary>
        public class HalfCon : IComparable<HalfCon>
        {
            private HalfCon _pair;
            private readonly List<HalfCon> _nexts = new List<HalfCon>();

            private TRegion _region;
            /// <summary>
            /// Set by AngleSort from the local plane.
            /// </summary>
            public double Angle;
            /// <summary>
            /// Tried halves are filtered out of RegionTopolic's frontier.
            /// </summary>
            public bool Tried = false;
            /// <summary>
            /// Next half when tracing a face: the half before this one's reverse in the head node's
            /// angle order.
            /// </summary>
            public HalfCon LeftSide;
            public ConType Type;
            internal bool _IsMain = false;
            public double Weight;

            public HalfCon(int back, int con, int head, int index, ConType type)
            {
                Con = con;
                Head = head;
                BackNode = back;
                Index = index;
                Type = type;
            }

            public HalfCon(int back, int head, List<TCon> ct)
            {
                // Con is the position of the matching connection in ct, or -1 if absent, found by
                // endpoint equality in either order.
                Con = ct.IndexOf(new TCon(-1, back, head));
                Head = head;
                BackNode = back;
            }

            public HalfCon(int back, int con, int head)
            {
                Con = con;
                Head = head;
                BackNode = back;
            }

            public int BackNode { get; set; }
            public int Con { get; set; }
            public int Head { get; set; }
            public int Index { get; set; }
            /// <summary>
            /// True while either side is free, so the connection can still bound a region.
            /// </summary>
            public bool Let => !Used || !Pair.Used;
            /// <summary>
            /// A copy, which callers may edit.
            /// </summary>
            public List<HalfCon> Nexts => _nexts.ToList();
            public HalfCon Pair => _pair;

            public TRegion Region
            {
                get => _region;
                set
                {
                    // Used tracks whether a region is assigned.
                    Used = value != null;
                    _region = value;
                }
            }

            /// <summary>
            /// A filled circle marks a claimed side and an empty one a free side, this half first,
            /// then its reverse.
            /// </summary>
            public string Status => "" + Mark(Used) + Mark(Pair.Used);
            public TCon Tc { get; set; }
            public bool Used { get; private set; }
            public bool IsVirgin => !Used && !Pair.Used;
            public bool IsMain => _IsMain; 

            public int CompareTo(HalfCon other)
            {
                // A reference test, since HalfCon has no == overload; after it come Index,
                // BackNode and Con.
                if (this == other) return 0;
                if (other == null) return 1;
                var comparison = Index.CompareTo(other.Index);
                if (comparison != 0) return comparison;
                comparison = BackNode.CompareTo(other.BackNode);
                if (comparison != 0) return comparison;
                return Con.CompareTo(other.Con);
            }

            private char Mark(bool w)
            {
                return w ? '●' : '○';
            }

            internal HalfCon ConstructPair()
            {
                // The pair runs from Head to BackNode, shares Con, Tc and Type, takes the next
                // Index, and the two are linked both ways.
                var pair = new HalfCon(Head, Con, BackNode, Index + 1, Type) {Tc = Tc};
                pair.SetPair(this);
                _pair = pair;
                return pair;
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                var o = (HalfCon)obj;
                // Equality is identity.
                return (object)o == this;
            }

            public override int GetHashCode()
            {
                // Halves of one connection differ in Head, so they hash apart unless both ends are
                // the same node.
                return Con * 397 ^ Head;
            }

            public static HalfCon operator --(HalfCon w)
            {
                w.Release();
                return w;
            }

            public void Release()
            {
                Region = null;
            }

            public void SetPair(HalfCon a)
            {
                _pair = a;
            }

            internal void SwapRegion()
            {
                var b = _region;
                // Each side takes the other's region, and the Region setter updates both Used
                // flags.
                Region = Pair._region;
                Pair.Region = b;
            }

            public override string ToString()
            {
                return $"{BackNode}{Status}{Head}";
            }

            public void UpdateNexts(IEnumerable<HalfCon> od)
            {
                _nexts.Clear();
                _nexts.AddRange(od);
            }
        }

        /// <summary>
        /// Holds halves in main/pair order; PC holds the per-node outgoing lists from GetHalfSet.
        /// </summary>
        public class HcSet : List<HalfCon>
        {
            public HalfCon Add(TCon t)
            {
                // The connection Id becomes Con and the current count becomes Index; the
                // connection's Half is pointed at the new main half.
                var a = new HalfCon(t.A, t.Id, t.B, Count, t.Type) { Tc = t, _IsMain = true};
                Add(a);
                t.Half = a;
                Add(a.ConstructPair());
                return a;
            }

            public List<List<HalfCon>> PC;
        }

        /// <summary>
        /// A vertex in the Kruskal search; Dish is its current component, and Used turns true once
        /// it moves out of the starting pool.
        /// </summary>
        private class Bullet
        {
            public int Index = -1;
            public Dish Dish = null;
            public bool Used = false;

            public Bullet(int i, Dish d)
            {
                Index = i;
                Dish = d;
                Used = false;
            }

            public void Free()
            {
                if (Dish != null) Dish.Remove(this);
            }
        }

        /// <summary>
        /// A component of vertices for the Kruskal search.
        /// </summary>
        private class Dish : List<Bullet>
        {
            public int ID;

            public Dish()
            {
                ID = rand.Next();
            }

            public new void Add(Bullet b)
            {
                // b.Dish must not be null; the bullet leaves its old dish first.
                b.Dish.Remove(b);
                base.Add(b);
                b.Used = true;
                b.Dish = this;
            }

            public void Occupy(Dish other)
            {
                // Every bullet of other is re-pointed here and moved over, leaving other empty.
                other.ForEach(i => i.Dish = this);
                AddRange(other);
                other.Clear();
            }

            private static Random rand = new Random();
        }

        /// <summary>
        /// An ordered walk of halves: Begin is the first back node and Ahead the last half.
        /// Declining is set when a half is popped and cleared when one is added; hash caches CHash
        /// and is reset to -1 on each change.
        /// </summary>
        public class HChain
        {
            private readonly int Begin;
            private List<HalfCon> _halfChain;
            public bool Declining;
            public readonly TContinent DefaultContinent = new TContinent();

            public HalfCon Ahead { get; private set; } = null;


            public List<int> IndexChain { get; set; } = new List<int>();

            private int hash = -1;

            public HChain(HalfCon s)
            {
                // A null start leaves the chain list null.
                if (s == null) return;
                Ahead = s;
                _halfChain = new List<HalfCon>();
                Begin = s.BackNode;
                _halfChain.Add(s);
            }

            public HChain(IEnumerable<HalfCon> s)
            {
                if (s == null) return;
                _halfChain = s.ToList();
                Ahead = s.Last();
                Begin = s.First().BackNode;
            }

            public HChain(HChain c)
            {
                if (c == null) return;
                _halfChain = c._halfChain.ToList();
                Ahead = c.Ahead;
                Begin = c.Begin;
            }

            public static HChain operator +(HChain c, HalfCon h)
            {
                // Copies the list, so the original chain is untouched; the halves themselves are
                // shared.
                var a = new HChain(c);
                a.Add(h);
                return a;
            }


            /// <summary>
            /// Closed once the last half ends at the first back node.
            /// </summary>
            public bool Closed => Ahead.Head == Begin;
            public List<int> Cons => _halfChain.Select(i => i.Con).ToList();
            public int Count => _halfChain.Count;
            public bool IsEmpty => _halfChain.Count == 0;
            /// <summary>
            /// Continuations with at least one free side.
            /// </summary>
            public List<HalfCon> Nexts => Ahead.Nexts.Where(i => i.Let).ToList();

            /// <summary>
            /// Continuations whose head is not already a back node, regardless of whether they are
            /// claimed.
            /// </summary>
            public List<HalfCon> Expansions => Ahead.Nexts.Where(i => !BackNodes.Contains(i.Head)).ToList();
            public int[] BackNodes => _halfChain.Select(i => i.BackNode).ToArray();
            /// <summary>
            /// Back nodes followed by the last head, so a closed chain of three halves lists four
            /// nodes, with the start repeated.
            /// </summary>
            public int[] Nodes => _halfChain.Select(i => i.BackNode).Concat(new[] {Ahead.Head}).ToArray();

            public int Pointer => _halfChain.Count - 1;

            public bool Add(HalfCon a)
            {
                // The same half cannot be added twice; false reports the refusal.
                if (_halfChain.Contains(a)) return false;
                _halfChain.Add(a);
                Ahead = a;
                Declining = false;
                hash = -1;
                return true;
            }

            public void Clear() => _halfChain.Clear();
            public Polyline GetPolyline(List<Point3d> p) => new Polyline(BackNodes.Select(i => p[i]));

            public HalfCon Grow()
            {
                // Follows LeftSide, the turn AngleSort set.
                var a = Ahead.LeftSide;
                Add(a);
                return a;
            }

            public static HChain operator --(HChain a)
            {
                // Pops the last half and its Index from IndexChain and moves Ahead back; the
                // half's region is left as it was. Popping the only half leaves Ahead null.
                var r = a._halfChain.Last();
                a._halfChain.Remove(r);
                a.IndexChain.Remove(r.Index);
                a.Ahead = a.Count == 0 ? null : a._halfChain.Last();
                a.Declining = true;
                a.hash = -1;
                return a;
            }

            public HalfCon PeekFrom(List<HalfCon> k)
            {
                // Takes the first candidate and removes it from k, so backtracking tries the next
                // one; an empty list throws, which RegionTopolic treats as a dead end.
                var t = k[0];
                Add(t);
                k.RemoveAt(0);
                return t;
            }

            internal HalfCon PeekNext() => PeekFrom(Nexts);

            internal void Release() => _halfChain.ForEach(i => i.Release());

            public HalfCon[] ToArray() => _halfChain.ToArray();

            /// <summary>
            /// Reverses of this chain's halves that are not yet claimed.
            /// </summary>
            public List<HalfCon> ToReadyList() => _halfChain.Select(i => i.Pair).Where(i => !i.Used).ToList();

            public TRegion ToRegion() => new TRegion(_halfChain, DefaultContinent);
            public TRegion ToRegion(TContinent c) => new TRegion(_halfChain, c);

            public static TRegion ToRegion(HChain a, TContinent c) => new TRegion(a._halfChain, c);

            public override string ToString() =>
                String.Join("|", _halfChain.Select(i => i.BackNode));

            public override bool Equals(object obj) => obj != null && obj is HChain && Equals((HChain) obj);
            public bool Equals(HChain a) => CHash == a.CHash;

            /// <summary>
            /// Depends only on the sorted set of back nodes, so rotations and reversals of one
            /// cycle hash the same. It is cached in hash, but CHash recomputes while hash is -1,
            /// as it is again after every change to the chain.
            /// </summary>
            public override int GetHashCode()
            {
                var j = SortedSequence();
                hash = 19;
                for (var i = 0; i < j.Length; i++)
                    hash = hash * (31 ^ (i)) + j[i] * i ^ j.Sum();
                return hash;
            }

            public int[] SortedSequence()
            {
                var list = _halfChain.Select(i => i.BackNode).ToList();
                list.Sort();
                return list.ToArray();
            }

            /// <summary>
            /// The cached value, or a fresh computation when the cache has been cleared.
            /// </summary>
            public int CHash => hash == -1 ? GetHashCode() : hash;

            /// <returns> Used for simple loop</returns>
            public IEnumerable<HalfCon> Get() => _halfChain.ToList();
        }

        /// <summary>
        /// A closed cycle of halves claimed as one region, belonging to a continent.
        /// </summary>
        public class TRegion
        {
            private List<HalfCon> _chain = new List<HalfCon>();

            public TContinent Continent;
            public int ID;

            /// <summary>
            /// Joins the continent and claims every half. A half already used makes its old
            /// continent, when it is another one, flip and be absorbed into this one; Spot records
            /// that a used half was met.
            /// </summary>
            public TRegion(IEnumerable<HalfCon> c, TContinent continent)
            {
                // Joining first sets Continent, before any half is examined.
                continent.Add(this);
                var usedregions = false;
                _chain = c.ToList();
                foreach (var half in _chain)
                {
                    if (half.Used)
                    {
                        var other = half.Region.Continent;
                        // A region of this same continent is neither flipped nor swallowed.
                        if (other != continent)
                        {
                            other.InsideOut();
                            continent.Swallow(other);
                        }
                        usedregions = true;
                    }

                    // The half is claimed by this region, replacing any earlier one.
                    half.Region = this;
                }

                Spot = usedregions;
            }

            public HalfCon[] Chain => _chain.ToArray();
            public int Count => _chain.Count;

            public List<int> Indices => _chain.Select(i => i.Index).ToList();

            public HalfCon this[int i] => _chain[i];

            /// <summary>
            /// Null where the far side is unclaimed.
            /// </summary>
            public List<TRegion> Neighbors => _chain.Select(i => i.Pair.Region).ToList();

            /// <summary>
            /// The head of each half, so each node appears once in a simple cycle.
            /// </summary>
            public int[] Nodes => _chain.Select(i => i.Head).ToArray();
            public HashSet<int> NodeSet => new HashSet<int>(Nodes);

            public int Size => _chain.Count;
            public bool Spot { get; set; }

            public int[] TCons => _chain.Select(i => i.Con).ToArray();
            public HashSet<int> TCSet => new HashSet<int>(TCons);

            internal void Dispose() => _chain.ForEach(i => i.Region = null);

            public List<HalfCon> GetChain() => _chain.ToList();

            public override bool Equals(object obj) => obj != null && (obj is TRegion && Equals((TRegion) obj));

            /// <summary>
            /// Two regions are equal when their hashes match.
            /// </summary>
            public bool Equals(TRegion a) => GetHashCode() == a.GetHashCode();

            /// <summary>
            /// Built from the sorted nodes, so regions over the same nodes hash and compare equal.
            /// </summary>
            public override int GetHashCode() => string.Join(",", NodeSet.OrderBy(i => i)).GetHashCode();

            public HalfCon Next(HalfCon h)
            {
                // Cyclic successor: the last half is followed by the first, and a half not in the
                // chain gives null.
                if (!_chain.Contains(h)) return null;
                var t = _chain.IndexOf(h) + 1;
                if (t == _chain.Count) t = 0;
                return _chain[t];
            }

            public void Reverse()
            {
                // The chain becomes the reverses in reverse order, running the cycle the other
                // way. Each new half not owned by this region swaps regions with its reverse, so
                // this region ends up owning the new chain and the far region takes the old
                // halves.
                _chain = _chain.Select(i => i.Pair).ToList();
                _chain.Reverse();
                foreach (var part in _chain.Where(part => part.Region != this)) part.SwapRegion();
            }

            public bool SeqEquals(object a)
            {
                if (a == null) return false;
                try
                {
                    var b = (TRegion) a;
                    // Compares the sets of connections, regardless of direction and order; a
                    // non-region gives false.
                    return TCSet.SetEquals(b.TCSet);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            public Polyline ToPolyline(List<Point3d> p)
            {
                var po = new Polyline(Nodes.Select(i => p[i]));
                // The first point is repeated to close the polyline.
                po.Add(po[0]);
                return po;
            }

            public override string ToString() => "[" + String.Join("|", _chain.Select(i => i.BackNode)) + "]";

            public List<HalfCon> ToUsedList() => _chain.Where(i => i.Used).ToList();
        }

        public enum PatchModes
        {
            Normal,
            Flat,
            TiltUp,
            NA
        }

        /// <summary>
        /// A group of regions oriented together; Stomach keeps the continents it has swallowed,
        /// which are left empty.
        /// </summary>
        public class TContinent
        {
            private readonly List<TRegion> _tregs;
            private List<TContinent> Stomach = new List<TContinent>();

            public TContinent()
            {
                _tregs = new List<TRegion>();
            }

            public int Count => _tregs.Count;
            public bool Empty => _tregs.Count == 0;

            public TRegion[] TRegs => _tregs.ToArray();

            public void Add(TRegion b)
            {
                // Also points the region back to this continent.
                b.Continent = this;
                _tregs.Add(b);
            }

            public void Add(IEnumerable<TRegion> bb)
            {
                bb.ToList().ForEach(b => Add(b));
            }


            private void Clear()
            {
                _tregs.Clear();
            }

            public bool Contains(TRegion reg)
            {
                return _tregs.Contains(reg);
            }

            public List<TRegion> GetBySize(int n)
            {
                return _tregs.Where(i => i.Count == n).ToList();
            }

            public void InsideOut()
            {
                // Reverses every region, flipping the orientation of the whole continent.
                _tregs.ForEach(i => i.Reverse());
            }

            public bool Remove(TRegion b)
            {
                if (!_tregs.Contains(b)) return false;
                _tregs.Remove(b);
                return true;
            }

            /// <summary>
            /// Takes the bait's regions, empties the bait, and keeps a reference to it in Stomach.
            /// </summary>
            public void Swallow(TContinent bait)
            {
                Add(bait.TRegs);
                bait.Clear();
                Stomach.Add(bait);
            }

            public override string ToString()
            {
                var to = "";
                for (var i = 0; i < _tregs.Count; i++) to += $"{i:00}: {_tregs[i]}\n";

                return to;
            }
        }

        /// <summary>
        /// An ordered node pair; ! swaps the ends.
        /// </summary>
        internal struct RawCon
        {
            public Tuple<int, int> core;

            public RawCon(int a, int b)
            {
                core = new Tuple<int, int>(a, b);
            }

            public RawCon(HalfCon a)
            {
                this = new RawCon(a.BackNode, a.Head);
            }

            public static RawCon operator !(RawCon a)
            {
                return new RawCon(a.core.Item2, a.core.Item1);
            }
        }

        public class InterBodyNode
        {
            public Point3d Point;
            public ComplexNode Address;

            /// <summary>
            /// A connection between the two addresses, with its length taken from the points.
            /// </summary>
            public TCon ConWith(InterBodyNode other) =>
                new TCon(Address, other.Address) {Len = Point.DistanceTo(other.Point)};
        }

        /// <summary>
        /// A node address: Level and LocalID identify it, GlobalID is its position in the sorted
        /// InterNodes, and Ref2ID is its plan reference.
        /// </summary>
        public class ComplexNode : IComparable
        {
            private GH_Path _path;
            private HyperindexGoo _goo;

            public int GlobalID;

            public ComplexNode(int level, int localId)
            {
                Level = level;
                LocalID = localId;
            }

            public ComplexNode(int level, int localId, int refid)
            {
                Level = level;
                LocalID = localId;
                Ref2ID = refid;
            }

            public ComplexNode(ComplexNode h)
            {
                Level = h.Level;
                Path = h.Path;
                LocalID = h.LocalID;
                GlobalID = h.GlobalID;
                Ref2ID = h.Ref2ID;
            }
            public ComplexNode(HyperindexGoo hyperindexGoo)
            {
                // The level is the last index of the goo's path.
                Level = hyperindexGoo.Value.Path.Indices.Last();
                LocalID = hyperindexGoo.Value.LocalID;
            }

            public ComplexNode(GH_Path path)
            {
                // Path {3, 1, 4} gives Level 1 and LocalID 4, and keeps {3, 1} as Path.
                var l = path.Indices.AsEnumerable().Reverse().Take(2).ToArray();
                Level = l[1];
                LocalID = l[0];
                Path = path.CullElement();
            }

            public ComplexNode(GH_Path path, int i)
            {
                LocalID = i;
                Path = path;
                // The path's last index is the level.
                Level = path.Indices.Last();
            }

            public ComplexNode(int i, int j, GH_Path ghPath)
            {
                Level = i;
                LocalID = j;
                Path = ghPath;
            }


            public HyperindexGoo Goo
            {
                get
                {
                    // Created on first use and reused afterwards.
                    if (_goo == null) _goo = new HyperindexGoo(this);
                    return _goo;
                }
            }

            public int LocalID;
            public GH_Path Path
            {
                get
                {
                    // Defaults to {Level} on first read.
                    if (_path == null) _path = new GH_Path(Level);

                    return _path;
                }
                set => _path = value;
            }

            public int Ref2ID { get; set; }
            public int Level;
            public int Cap = 0;

            public int CompareTo(object obj)
            {
                // Level, then LocalID; a non-node makes this one compare greater.
                if (obj is ComplexNode n)
                    return Level != n.Level ? Level.CompareTo(n.Level) : LocalID.CompareTo(n.LocalID);
                else return 1;
            }

            /// <summary>
            /// Ignores GlobalID, Ref2ID and Path.
            /// </summary>
            public bool Equals(ComplexNode other) =>
                other != null && Level == other.Level && LocalID == other.LocalID;

            public override bool Equals(object obj) =>
                obj != null && obj is ComplexNode && Equals((ComplexNode) obj);

            public static ComplexNode FromString(string s)
            {
                // Reads the trailing digits on either side of one separator from the listed set:
                // "2:5" gives Level 2 and LocalID 5, and "n 2|5" gives the same. Without a match
                // the empty groups fail to parse and throw.
                const string pattern = @"(?<level>\d+)[:;,\(\)|\^\*](?<index>\d+)$";
                var k = Regex.Match(s, pattern);
                return new ComplexNode(int.Parse(k.Groups["level"].Value), int.Parse(k.Groups["index"].Value));
            }

            public override int GetHashCode()
            {
                return Level * 397 ^ LocalID;
            }

            public static bool operator ==(ComplexNode a, ComplexNode b)
            {
                return a.Equals(b);
            }

            public static bool operator >(ComplexNode a, ComplexNode b)
            {
                return a.Level == b.Level ? a.LocalID > b.LocalID : a.Level > b.Level;
            }

            public static bool operator !=(ComplexNode a, ComplexNode b)
            {
                return (object) a == null || (object) b == null || !a.Equals(b);
            }

            public static bool operator <(ComplexNode a, ComplexNode b)
            {
                return a.Level == b.Level ? a.LocalID < b.LocalID : a.Level < b.Level;
            }

            public int OverallIndex(List<int> k)
            {
                // Global index when the levels hold k[0], k[1], ... nodes: k [3, 2, 4] with Level
                // 2 and LocalID 1 gives 3 + 2 + 1 = 6, the same numbering InitMatrix produces.
                return k.Take(Level).Sum() + LocalID;
            }

            public GH_Path ToPath()
            {
                // The path GetPIT uses for this node's branch.
                return new GH_Path(new[] {Level, LocalID});
            }

            public GH_Path ToPath(GH_Path prepend)
            {
                return new GH_Path {Indices = prepend.Indices.Concat(new[] {Level, LocalID}).ToArray()};
            }

            public override string ToString() =>
                $"[{GlobalID,4}  {Level,5}:{LocalID,-3}  Ref:{Ref2ID}]";
            
        }
    }
}
