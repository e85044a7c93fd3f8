/*
 * Turns a one-byte code into three access layers and defines a graph node that carries a 3D point.
 * AuthHelper reads the byte's low six bits in pairs, one pair per layer, and AuthLayer maps each
 * pair to an AuthAccess level; the top two bits are never read. MNode extends ComplexNode with a
 * spatial point and a reference to a flat Grasshopper Node2.
 */
using System.Collections;
using System.Linq;
using MuQ.GraphNet;
using Rhino.Geometry;

namespace GallaVan
{
    public class AuthHelper
    {
        public AuthLayer A;
        public AuthLayer B;
        public AuthLayer C;
        private readonly int code;
        private readonly AuthLayer[] layers = new AuthLayer[3];

        public AuthHelper(byte code)
        {
            this.code = code;
            // BitArray index 0 is the least significant bit. Example: code 6 (binary 00000110)
            // gives pairs (0,1), (1,0) and (0,0), that is Edit, View and None for layers A, B and
            // C.
            var bits = new BitArray(new[] {code});
            for (var i = 0; i < 3; i++)
            {
                var q = i * 2;
                layers[i] = new AuthLayer(bits[q], bits[q + 1]);
            }

            A = layers[0];
            B = layers[1];
            C = layers[2];
        }

        public AuthLayer this[int a]
        {
            // The index wraps modulo 3, so 4 returns layer B; a negative index leaves a negative
            // remainder and throws.
            get { return layers[a % 3]; }
        }

        public AuthAccess[] GetAccesses
        {
            get
            {
                // Access levels in layer order A, B, C.
                return layers
                    .Select(i => i.Access)
                    .ToArray();
            }
        }
    }

    public class AuthLayer
    {
        public AuthAccess Access;
        public bool Control;
        public bool Feature;

        public AuthLayer(bool control, bool active)
        {
            Control = control;
            Feature = active;
            // Control and Feature both set give Full, Control alone gives View, Feature alone
            // gives Edit, and neither gives None.
            Access = Control ? Feature ? AuthAccess.Full : AuthAccess.View : Feature ? AuthAccess.Edit : AuthAccess.None;
        }
    }

    public class MNode : ComplexNode
    {
        public Point3d SPoint;

        /// <summary>
        /// Passes -1 for both base arguments and leaves SPoint at the origin and RefNode null.
        /// </summary>
        public MNode()
            : base(-1, -1)
        {
        }

        public MNode(Point3d sPoint, ComplexNode hyperNode, Grasshopper.Kernel.Geometry.Node2 refnod)
            : base(hyperNode)
        {
            SPoint = sPoint;
            RefNode = refnod;
        }

        public Grasshopper.Kernel.Geometry.Node2 CreateFlatPoint()
        {
            // Drops Z: the flat point uses only SPoint's X and Y, while Height carries the Z.
            return new Grasshopper.Kernel.Geometry.Node2(SPoint.X, SPoint.Y);
        }


        public double Height
        {
            get { return SPoint.Z; }
        }

        public Grasshopper.Kernel.Geometry.Node2 RefNode { get; set; }

        /// <summary>
        /// Lets an MNode be used wherever a Point3d is expected; a null MNode throws here.
        /// </summary>
        public static implicit operator Point3d(MNode mn)
        {
            return mn.SPoint;
        }

        public override string ToString()
        {
            // Needs RefNode set; the parameterless constructor leaves it null, so ToString throws
            // on such nodes.
            return string.Format("[{0} - {1}^{2}]", GlobalID, RefNode.tag, Level);
        }

        public MNode Duplicate()
        {
            // The copy gets a duplicated RefNode and receives this node as its base node; SPoint
            // is a struct and is copied by value.
            return new MNode(SPoint, this, RefNode.Duplicate());
        }
    }
}
