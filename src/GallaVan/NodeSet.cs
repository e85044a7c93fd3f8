using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;
using Rhino.Collections;

using Grasshopper.Kernel.Geometry;
using static MuQ.GraphNet;

namespace GallaVan
{
    /// <summary>
    /// Important classes for data processing
    /// </summary>

    //////////////////////////////////////////////////////////////////////
    // NodeSet: A List that carries all info of Muqarnas Nodes
    //////////////////////////////////////////////////////////////////////
    public class NodeSet : List<MNode>
    {

        public List<double> HeightTable;
        /// <summary>
        /// Each node is placed at its reference node's x and y, with the height looked up by level.
        /// Every Level must be a valid index into the height table.
        /// </summary>
        public NodeSet(List<ComplexNode> interNodes, List<Node2> refnodes, IEnumerable<double> heightTable)
        {
            HeightTable = heightTable.ToList();

            this.AddRange(interNodes.Select(i =>
            {
                var n = refnodes[i.Ref2ID];
                return new MNode(new Point3d(n.x, n.y, HeightTable[i.Level]), i, refnodes[i.Ref2ID]);
            }));
        }
        /// <summary>
        /// Copy constructor: the height table and every node are duplicated, so changes to the copy
        /// leave the source untouched.
        /// </summary>
        public NodeSet(NodeSet interNodes)
        {
            HeightTable = interNodes.HeightTable.ToList();
            this.AddRange(interNodes.Select(i => i.Duplicate()));
        }



        /// <summary>
        /// Get different level ids of the Node Set, Good for Corbel.
        /// </summary>
        public List<int> Levels => this.Select(i => i.Level).ToList();
        public List<Point3d> Points => this.Select(i => i.SPoint).ToList();

        /// <summary>
        /// Lets a NodeSet be passed wherever a list of points is expected. Each conversion builds a
        /// new list.
        /// </summary>
        public static implicit operator List<Point3d>(NodeSet x) => x.Points;
    }
}
