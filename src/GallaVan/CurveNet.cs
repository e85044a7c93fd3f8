/*
 * Turns a set of curves into a graph whose edges are curve pieces and whose nodes are point
 * indices in PointSet. The constructor wraps each input curve, or each piece of a non-periodic
 * one, in a Segment and seeds it with endpoint and self-intersection nodes. ComputeIntersect then
 * adds every pairwise crossing, sorts each Segment's nodes along its curve, and cuts the curve
 * between neighbouring nodes into SegmentBank. It also records each cut as a Tseg in conBank and
 * hands the result to the GraphNet base as its connection list and topology. GetRegion depends on
 * that state, mapping each region's chain of Tseg ids back to SegmentBank pieces and joining them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Rhino.Collections;
using MuQ;
using static MuQ.GraphNet;


namespace GallaVan
{

    public class CurveNet : GraphNet
    {
        private double tol;
        /// <summary>
        /// Input curves, or pieces of them, each holding the nodes found on it; ComputeIntersect
        /// numbers them in this order.
        /// </summary>
        private List<Segment> CurveSet;
        /// <summary>
        /// Distinct edges between two point indices; each Tseg's SegmentID is the index of its
        /// curve piece in SegmentBank.
        /// </summary>
        private HashSet<Tseg> conBank;
        private List<Curve> ClosedSegments;


        public CurveNet(List<Curve> crvs, double tolerance)
        {
            tol = tolerance;
            conBank = new HashSet<Tseg>();
            PointSet = new Point3dList();
            CurveSet = new List<Segment>();

            foreach (var curve in crvs)
            {
                // Linear curves get only their two endpoints as nodes here, with no
                // self-intersection search.
                if (curve.IsLinear(tol))
                    CurveSet.Add(new Segment(curve.DuplicateCurve(), PointSet, tol) { Class = SegmentType.Linear });
                else
                    if (curve.IsPeriodic) // if the curve is curly!
                    {
                        // Periodic curves get no endpoint nodes: their pieces come from
                        // self-intersections and crossings, and the wrap across the seam is added
                        // in ComputeIntersect.
                        var temp = CurlySegment(curve);
                        temp.Class = SegmentType.Segment;
                        CurveSet.Add(temp);
                    }
                    else
                    {
                        // Other curves are split into their component pieces, and each piece gets
                        // its self-intersection nodes plus both endpoints.
                        CurveSet.AddRange(curve.DuplicateSegments().Select(i =>
                        {
                            var crvSeg = CurlySegment(i);
                            crvSeg.Add(NodeAtStart(i));
                            crvSeg.Add(NodeAtEnd(i));
                            return crvSeg;
                        }));
                    }
            }
            // Runs only once CurveSet is complete, because it intersects every pair of entries.
            ComputeIntersect();
        }


        /////////////////////////

        private CurveNode Node(Point3d p, double t)
        {
            // Nodes carry the point index IndexOfPoint gives within tol, not coordinates, so
            // pieces of different curves connect through shared indices.
            return new CurveNode(IndexOfPoint(PointSet, p, tol), t);
        }
        private CurveNode NodeA(IntersectionEvent a)
        {
            return Node(a.PointA, a.ParameterA);
        }
        private CurveNode NodeB(IntersectionEvent a)
        {
            return Node(a.PointB, a.ParameterB);
        }
        private CurveNode NodeAtStart(Curve c)
        {
            return Node(c.PointAtStart, c.Domain.T0);
        }
        private CurveNode NodeAtEnd(Curve c)
        {
            return Node(c.PointAtEnd, c.Domain.T1);
        }


        private List<CurveNode> NodeA(Rhino.Geometry.Intersect.CurveIntersections ci)
        {
            return ci.Select(i => NodeA(i)).ToList();
        }
        private List<CurveNode> NodeSelf(Curve c)
        {
            // Each self-intersection event gives two nodes on the same curve, one for each
            // parameter where the curve meets itself.
            return Intersection.CurveSelf(c, tol).SelectMany(i => new[] { NodeA(i), NodeB(i) }).ToList();
        }
        private List<CurveNode> NodeB(Rhino.Geometry.Intersect.CurveIntersections ci)
        {
            return ci.Select(i => NodeB(i)).ToList();
        }

        private Segment CurlySegment(Curve c)
        {
            var temp = new Segment(c);
            temp.AddRange(NodeSelf(c));
            return temp;
        }


        public List<Curve> GetRegion()
        {
            // Null curves are dropped from the joined region outlines.
            return RegionTopolic(8).SelectMany(Shape).Where(i => i != null).ToList();
        }



        private Curve[] Shape(TRegion r)
        {
            // Each chain link names its piece by SegmentID, which is an index into SegmentBank.
            var edges = r.Chain.Select(i => SegmentBank[i.Tc.SegmentID]);

            try
            {
                var j = Curve.JoinCurves(edges);
                // When the chain's first link is not the main direction, the joined curve is
                // reversed to follow the chain; any exception while joining gives an empty array
                // for that region.
                if (!r.Chain.First().IsMain)
                    j[0].Reverse();
                return j;
            }
            catch (Exception)
            {
                return new Curve[0];
            }
        }

        public List<Curve> SegmentBank = new List<Curve>();
        private class Tseg : TCon
        {
            /// <summary>
            /// The first TCon argument is fixed at -1; segID lets two pieces between the same pair
            /// of points stay distinct.
            /// </summary>
            public Tseg(int ParentID, int segID, int a, int b) : base(-1, a, b) => SegmentID = segID;

            public override bool Equals(object obj)
            {
                // Equal only when the base connection matches and the SegmentID is the same.
                if (base.Equals(obj) && ((Tseg)obj).SegmentID == SegmentID)
                    return true;
                return false;
            }
        }
        private class CurveNode : IComparable<CurveNode>
        {
            public int id;
            public double param;

            public CurveNode(int id, double param)
            {
                this.id = id;
                this.param = param;
            }

            /// <summary>
            /// Ordering uses the curve parameter alone, so sorting a Segment lays its nodes out
            /// along the curve.
            /// </summary>
            public int CompareTo(CurveNode other)
            {
                return param.CompareTo(other.param);
            }
        }
        private class Segment : List<CurveNode>
        {
            public Curve C;
            public int id { get; set; }
            public SegmentType Class;
            public Segment(Curve c) => C = c;

            /// <summary>
            /// Seeds the node list with the start and end points, using the domain ends as their
            /// parameters.
            /// </summary>
            public Segment(Curve c, Point3dList P, double tol)
            {
                C = c;
                this.Add(new CurveNode(IndexOfPoint(P, c.PointAtStart, tol), c.Domain.T0));
                this.Add(new CurveNode(IndexOfPoint(P, c.PointAtEnd, tol), c.Domain.T1));
            }
        }

        private enum SegmentType { Segment, Linear, Periodic }
        private void ComputeIntersect()
        {
            SegmentBank = new List<Curve>();

            for (int i = 0; i < CurveSet.Count - 1; i++)
                for (int j = i + 1; j < CurveSet.Count; j++)
                {
                    // A pair whose intersection throws is skipped, so neither curve gets nodes
                    // from it.
                    try
                    {
                        var c1 = CurveSet[i];
                        var c2 = CurveSet[j];
                        var ci = Intersection.CurveCurve(c1.C, c2.C, tol, tol);
                        // A-side results lie on c1 and B-side on c2, so each curve receives
                        // parameters in its own domain.
                        c1.AddRange(NodeA(ci));
                        c2.AddRange(NodeB(ci));
                    }
                    catch (Exception)
                    {
                    }
                }

            var t = 0;
            foreach (var curve in CurveSet)
            {
                // Sorting by parameter before numbering makes each pair of neighbouring nodes the
                // two ends of one piece.
                curve.Sort();
                curve.id = t++;
                for (int i = 0; i < curve.Count - 1; i++)
                {
                    var s0 = curve[i];
                    var s1 = curve[i + 1];
                    // Neighbours that snapped to the same point, as when two crossings coincide,
                    // would give a zero-length piece, so they are skipped.
                    if (s0.id != s1.id)
                    {
                        // SegmentBank.Count is read before the add below, so the new piece lands
                        // at the index this SegmentID names.
                        var nTseg = new Tseg(curve.id, SegmentBank.Count, s0.id, s1.id);
                        if (conBank.Add(nTseg))
                        {
                            SegmentBank.Add(curve.C.ToNurbsCurve(new Interval(s0.param, s1.param)));
                            conBank.Add(nTseg);
                        }
                    }
                }
                // Closed curve case (one with no nodes has no segments):
                if (curve.C.IsPeriodic && curve.Count > 0)
                {
                    // After sorting, the last node sits just before the seam and the first just
                    // after it, so the piece from last to first spans the seam.
                    var sn = curve.Last();
                    var s0 = curve.First();

                    var nTseg = new Tseg(curve.id, SegmentBank.Count, sn.id, s0.id);

                    if (conBank.Add(nTseg))
                    {
                        var domain = curve.C.Domain;
                        // Set a pivot to the end node of the crv and duplicate it
                        var pivotCurve = curve.C.DuplicateCurve();
                        // The seam is moved to the last node. Shifting the first node's parameter
                        // by the same pivot, from T0, gives where it falls after the seam moves.
                        var pivotParam = sn.param - domain.Length; // pivot
                        var firstParam = domain.T0 + s0.param - pivotParam; // remap parameters
                        pivotCurve.ChangeClosedCurveSeam(pivotParam); // flip over the seam

                        pivotCurve.Domain = domain; // Set domain again

                        // Example: domain [0,10], last node at 8, first at 2: pivotParam is -2,
                        // firstParam is 4, and [0,4] is the four units from the old 8 across the
                        // seam to the old 2.
                        SegmentBank.Add(pivotCurve.ToNurbsCurve(new Interval(domain.T0, firstParam)));
                        conBank.Add(nTseg);
                    }
                }
            }

            // Built only after every piece is in conBank; the connection list is then sorted and
            // turned into the topology over all PointSet indices.
            _ct = conBank.Cast<TCon>().ToList();
            Sort();
            _topo = C2P(_ct , PointSet.Count);
        }
        public Point3dList PointSet { get; }

    }


}
