/*
 * Lifts level-tagged graph nodes into 3D. Each node takes x and y from its reference 2D node and z
 * from the height table at its Level. The copy constructor and Duplicate give independent node
 * sets, and implicit conversions expose plain points.
 */
using MelriTo;
using static MelriTo.GraphNet;
using Grasshopper.Kernel.Geometry;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace MuQ
{
    public class NodeSet : List<MNode>
    {

        public List<double> HeightTable;

        /// <summary>
        /// Each Ref2ID must index refnodes and each Level must index heightTable.
        /// </summary>
        public NodeSet(List<ComplexNode> interNodes, List<Node2> refnodes, IEnumerable<double> heightTable)
        {
            HeightTable = heightTable.ToList();
            AddRange(interNodes.Select(i =>
            {
                var refNode = refnodes[i.Ref2ID];
                var z = HeightTable[i.Level];
                return new MNode(new Point3d(refNode.x, refNode.y, z), i, refNode);
            }));
        }
        /// <summary>
        /// Copies the height table and duplicates every node, including its reference node, so
        /// edits to the copy do not reach the source nodes.
        /// </summary>
        public NodeSet(NodeSet interNodes)
        {
            HeightTable = interNodes.HeightTable.ToList();
            AddRange(interNodes.Select(i => i.Duplicate()));
        }
        public List<int> Levels => this.Select(i => i.Level).ToList();
        public List<Point3d> Points => this.Select(i => i.SPoint).ToList();
        public static implicit operator List<Point3d>(NodeSet x) => x.Points;
    }
    public class MNode : ComplexNode
    {
        public Point3d SPoint;
        public MNode() : base(-1, -1)
        { }
        public MNode(Point3d sPoint, ComplexNode hyperNode, Node2 refNode) : base(hyperNode)
        {
            SPoint = sPoint;
            RefNode = refNode;
        }
        public Node2 CreateFlatPoint()
        {
            return new Node2(SPoint.X, SPoint.Y);

        }
        public double Height { get { return SPoint.Z; } }
        public Node2 RefNode { get; set; }
        public static implicit operator Point3d(MNode mn) => mn.SPoint;
        public override string ToString()
        {
            return $"[{GlobalID} - {RefNode.tag}^{Level}]";
        }
        /// <summary>
        /// Copies the base node fields through the ComplexNode constructor and clones RefNode.
        /// SPoint is a struct, so it is copied by value.
        /// </summary>
        public MNode Duplicate()
        {
            return new MNode(SPoint, this, RefNode.Duplicate());
        }

    }
}
