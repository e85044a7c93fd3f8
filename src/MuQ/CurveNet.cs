/*
 * Turns a list of curves into a planar graph whose nodes are points merged within a tolerance and
 * whose edges are the curve pieces between those points. The constructor starts each curve's node
 * list with its ends, its self-intersections or both, then ComputeIntersect adds every pairwise
 * crossing, sorts each list by curve parameter and cuts a piece between neighbouring nodes. Each
 * piece's geometry goes to SegmentBank and its connection, carrying the piece's index there, to
 * conBank; the connections then reach the GraphNet base through _ct, Sort and C2P. GetRegion reads
 * regions back from the base and joins their pieces from SegmentBank by that index.
 */
using MelriTo;
using Grasshopper;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static Grasshopper.Instances;

namespace MuQ
{
    public class CurveNet : GraphNet
    {
        public Point3dList PointSet { get; }
        double tol;
        /// <summary>
        /// Every input curve after splitting, each with the nodes found on it; filled by the
        /// constructor and extended by ComputeIntersect.
        /// </summary>
        List<Segment> CurveSet;
        /// <summary>
        /// One connection per piece cut in ComputeIntersect; its contents become the base class's
        /// _ct.
        /// </summary>
        HashSet<Tseg> conBank;
        List<Curve> ClosedSegments;
        /// <summary>
        /// Piece geometry indexed by Tseg.SegmentID, so Shape can turn a connection back into a
        /// curve; rebuilt from empty on each ComputeIntersect.
        /// </summary>
        public List<Curve> SegmentBank = new List<Curve>();

        /// <summary>
        /// A point on a curve: id is the point's index in PointSet and param the curve parameter
        /// there. Ordering compares param only, which is what Segment.Sort relies on to line nodes
        /// up along the curve.
        /// </summary>
        private class CurveNode : IComparable<CurveNode>
        {
            public int id;
            public double param;

            public CurveNode(int id, double param)
            {
                this.id = id;
                this.param = param;
            }

            public int CompareTo(CurveNode other)
            {
                return param.CompareTo(other.param);
            }
        }

        private class Tseg : TCon
        {
            public Tseg(int ParentID, int segID, int a, int b) : base(-1, a, b) { SegmentID = segID; }
            public override bool Equals(object obj)
            {
                // Two connections match only when the base comparison holds and both refer to the
                // same piece index.
                if (base.Equals(obj)) if (((Tseg)obj).SegmentID == this.SegmentID) return true;
                return false;
            }
        }

        /// <summary>
        /// A curve together with the nodes found on it; the list stays unsorted until
        /// ComputeIntersect sorts it by parameter.
        /// </summary>
        private class Segment : List<CurveNode>
        {
            public Curve C;
            public SegmentType Class = SegmentType.Segment;

            public Segment(Curve c) { C = c; }
            /// <summary>
            /// Starts the node list with the curve's two ends, each mapped to a PointSet index
            /// under tol; used for linear input curves.
            /// </summary>
            public Segment(Curve c, Point3dList P, double tol)
            {
                C = c;
                Add(new CurveNode(GraphNet.IndexOfPoint(P, c.PointAtStart, tol), c.Domain.T0));
                Add(new CurveNode(GraphNet.IndexOfPoint(P, c.PointAtEnd, tol), c.Domain.T1));
            }

            public int id { get; set; }
        }

        private enum SegmentType { Segment, Linear, Periodic }

        /// <summary>
        /// Every node goes through IndexOfPoint on PointSet, so points closer than tol share one
        /// id; that shared id is what links pieces of different curves into one graph.
        /// </summary>
        CurveNode Node(Point3d p, double t) => new CurveNode(GraphNet.IndexOfPoint(PointSet, p, tol), t);
        CurveNode NodeA(IntersectionEvent a) => Node(a.PointA, a.ParameterA);
        CurveNode NodeB(IntersectionEvent a) => Node(a.PointB, a.ParameterB);
        CurveNode NodeAtStart(Curve c) => Node(c.PointAtStart, c.Domain.T0);
        CurveNode NodeAtEnd(Curve c) => Node(c.PointAtEnd, c.Domain.T1);

        List<CurveNode> NodeA(CurveIntersections ci) => ci.Select(i => NodeA(i)).ToList();
        /// <summary>
        /// Each self-intersection event adds two nodes, one at each of its parameters, both on this
        /// curve.
        /// </summary>
        List<CurveNode> NodeSelf(Curve c) => Intersection.CurveSelf(c, tol).SelectMany(i => new CurveNode[] { NodeA(i), NodeB(i) }).ToList();
        List<CurveNode> NodeB(CurveIntersections ci) => ci.Select(i => NodeB(i)).ToList();

        /// <summary>
        /// A segment whose only nodes so far are its self-intersections; callers add end nodes when
        /// the curve needs them.
        /// </summary>
        Segment CurlySegment(Curve c)
        {
            Segment segment = new Segment(c);
            segment.AddRange(NodeSelf(c));
            return segment;
        }

        public CurveNet(List<Curve> crvs, double tolerance)
        {
            tol = tolerance;
            conBank = new HashSet<Tseg>();
            PointSet = new Point3dList();
            CurveSet = new List<Segment>();

            // Linear curves keep their two ends as nodes; periodic curves get only their
            // self-intersections, with the seam handled when pieces are cut; any other curve is
            // split into its spans by DuplicateSegments, and each span gets its self-intersections
            // plus its start and end.
            foreach (var c in crvs) if (c.IsLinear(tol))
                    CurveSet.Add(new Segment(c.DuplicateCurve(), PointSet, tol) { Class = SegmentType.Linear });
                else if (c.IsPeriodic) { var sSegment = CurlySegment(c); sSegment.Class = SegmentType.Segment; CurveSet.Add(sSegment); }
                else CurveSet.AddRange(c.DuplicateSegments().Select(i =>
                    {
                        var iSegment = CurlySegment(i);
                        iSegment.Add(NodeAtStart(i));
                        iSegment.Add(NodeAtEnd(i));
                        return iSegment;
                    }));

            // Must run after every curve is in CurveSet, because it intersects all pairs.
            ComputeIntersect();
        }

        public List<Curve> GetRegion()
        {
            var regions = base.RegionTopolic(8);
            // Shape gives one or more joined curves per region, or none if joining failed; null
            // entries are dropped.
            return regions.SelectMany(Shape).Where(i => i != null).ToList();
        }

        private Curve[] Shape(TRegion r)
        {
            // Each link in the chain names a piece by SegmentID, which is its index in
            // SegmentBank.
            var cs = r.Chain.Select(i => SegmentBank[i.Tc.SegmentID]);

            Curve[] cu;
            try
            {
                cu = Curve.JoinCurves(cs);
                // JoinCurves keeps the pieces' own direction, so when the chain starts on a link
                // that is not IsMain the first joined curve is reversed. An empty join makes cu[0]
                // throw, which the catch turns into no curves.
                if (!r.Chain.First().IsMain) cu[0].Reverse();
            }
            catch (Exception) { return new Curve[0]; }
            return cu;
        }

        void ComputeIntersect()
        {
            SegmentBank = new List<Curve>();

            // Each unordered pair is tested once; the first curve's parameters go to segA and the
            // second's to segB. A pair whose intersection throws adds no nodes and the loop moves
            // on.
            for (int i = 0; i < CurveSet.Count - 1; i++) for (int j = i + 1; j < CurveSet.Count; j++)
                    try
                    {
                        var segA = CurveSet[i];
                        var segB = CurveSet[j];
                        var ci = Intersection.CurveCurve(segA.C, segB.C, this.tol, this.tol);
                        segA.AddRange(NodeA(ci));
                        segB.AddRange(NodeB(ci));
                    }
                    catch (Exception) { }

            int segmentId = 0;
            foreach (var item in CurveSet)
            {
                // Sorting by parameter puts nodes in order along the curve, so neighbouring nodes
                // bound one piece. For nodes at t = 0 (id 3), 0.4 (id 5), 0.4 (id 5) and 1 (id 7),
                // the pieces are 3 to 5 and 5 to 7; the pair 5 to 5 is skipped below.
                item.Sort();
                item.id = segmentId++;
                for (int j = 0; j < item.Count - 1; j++)
                {
                    var ja = item[j];
                    var jb = item[j + 1];
                    // Equal ids mean both ends merged into one point, so the piece would form no
                    // edge.
                    if (ja.id == jb.id) continue;
                    // SegmentBank.Count is the index the piece gets if it is added, which keeps
                    // SegmentID and the bank in step.
                    var tseg = new Tseg(item.id, SegmentBank.Count, ja.id, jb.id);
                    if (!conBank.Add(tseg)) continue;
                    // The piece is cut from the full curve between the two node parameters, as a
                    // NURBS copy.
                    SegmentBank.Add(item.C.ToNurbsCurve(new Interval(ja.param, jb.param)));
                    conBank.Add(tseg);
                }
                // A closed curve also needs the piece running from its last node through the seam
                // back to its first; one with no nodes has no pieces.
                if (item.C.IsPeriodic && item.Count > 0)
                {
                    var ja = item.Last();
                    var jb = item.First();
                    var tseg = new Tseg(item.id, SegmentBank.Count, ja.id, jb.id);
                    if (conBank.Add(tseg))
                    {
                        var c = item.C.DuplicateCurve();
                        var domain = c.Domain;
                        var t1 = ja.param - domain.Length;
                        // t2 ends the wrap-around piece, whose length is jb.param - t1. With domain
                        // [0,10], last node 8 and first node 2, t1 = -2 and t2 = 0 + 2 + 2 = 4.
                        var t2 = domain.T0 + jb.param - t1;
                        c.ChangeClosedCurveSeam(t1);
                        // Restoring the saved domain after moving the seam to the last node puts
                        // that node at domain.T0, so the interval from T0 to t2 runs from the last
                        // node to the first.
                        c.Domain = domain;
                        SegmentBank.Add(c.ToNurbsCurve(new Interval(domain.T0, t2)));
                        conBank.Add(tseg);
                    }
                }
            }

            // The base class reads _ct and _topo, so both are set here once all pieces exist; Sort
            // is called after _ct is filled and before C2P builds the topology for PointSet.Count
            // points.
            _ct = conBank.Cast<TCon>().ToList();
            Sort();
            _topo = C2P(_ct, PointSet.Count);
        }
    }

#pragma warning disable CS0659
    /// <summary>
    /// A Grasshopper curve that also carries its graph connection; Mode and Index read the
    /// connection's level mode and id.
    /// </summary>
    public class G_Edge : Grasshopper.Kernel.Types.GH_Curve
    {
        public GraphNet.TCon Connection;

        public G_Edge(Curve c, GraphNet.TCon t) : base(c)
        {
            Connection = t;
        }
        
        public GraphNet.LevelModes Mode => Connection.LevelMode;
        public int Index => Connection.Id;

    }
#pragma warning restore CS0659
}
