/*
 * Holds a compact copy of a muqarnas graph and converts it to and from a JSON string of Base64
 * fields. The copy is taken from a MuQ or rebuilt from JSON, and ToMuQ turns it back into a MuQ.
 * Flat 2D nodes are shared by the level-tagged RealNodes. Edges point at RealNodes, so the order
 * of rebuilding matters: nodes first, then real nodes, then edges. Standardize recentres and
 * shrinks the geometry in place, and Scale records the factor so ToMuQ can undo it.
 */
using MelriTo;
using Grasshopper.Kernel.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;


namespace MuQ
{
    public class MuQLite
    {
        public List<Edge> Edges { get; }
        public List<RealNode> RealNodes { get; }
        public double[] Levels;
        public G_Qouse Q;
        public Node2List Nodes;
        /// <summary>
        /// Moves the 2D nodes so their bounding-box centre sits at the origin and shifts the levels
        /// so the first one is 0. It shrinks both only when the larger planar extent exceeds 65. It
        /// returns the factor it applied. Levels must be non-empty.
        /// </summary>
        public double Standardize()
        {
            double minx = 0, maxx = 0, miny = 0, maxy = 0;
            Nodes.BoundingBox(1, false, ref minx, ref maxx, ref miny, ref maxy);
            var meanx = (minx + maxx) / 2;
            var meany = (miny + maxy) / 2;
            var deltax = maxx - minx;
            var deltay = maxy - miny;
            var deltaz = Levels.Last() - Levels[0];
            var diff = Math.Max(deltax, deltay);

            var targetsize = 65.0;
            // For example, an extent of 130 gives a scale of 0.5, so a node at x = 100 with centre
            // 35 moves to 32.5. An extent of 40 gives 1: the geometry is only recentred, never
            // enlarged.
            var scale = diff > targetsize ? targetsize / diff : 1;


            foreach (var n in Nodes)
            {
                n.x = (n.x - meanx) * scale;
                n.y = (n.y - meany) * scale;

            }

            var firstlevel = Levels[0];
            Levels = Levels.Select(i => (i - firstlevel) * scale).ToArray();

            return scale;
        }
        public double Scale { get; set; } = 1;
        public MuQLite(Node2List nodes, IEnumerable<double> levels, IEnumerable<RealNode> realNodes, IEnumerable<Edge> edges, G_Qouse q)
        {
            Nodes = nodes;
            RealNodes = realNodes.ToList();
            Levels = levels.ToArray();
            Edges = edges.ToList();
            Q = q;

        }
        /// <summary>
        /// A null source returns early and leaves every member null.
        /// </summary>
        public MuQLite(MuQ m)
        {
            if (m == null) return;
            // The flat nodes are duplicated, so later scaling here does not move the source's
            // nodes.
            Nodes = new Node2List(m.FlatNodes.Select(i => i.Duplicate()));
            // Each RealNode looks up its flat node by Ref2ID in the duplicated list and keeps the
            // source GlobalID as Index.
            RealNodes = m.Nodes.Select((i, n) => new RealNode(Nodes.get_Node(i.Ref2ID), i.Level) { Index = i.GlobalID }).ToList();
            Levels = m.Heights.ToArray();
            // The edge endpoints A and B are used as positions in RealNodes, which follows the
            // order of m.Nodes.
            Edges = m.Net.Ct.Select(i => new Edge(RealNodes[i.A], RealNodes[i.B])).ToList();
            Q = m.QauseCurve;
        }
        public string ToJson()
        {
            // Standardize shrinks this instance in place: a later call finds it shrunk already,
            // so the scales multiply.
            Scale *= Standardize();
            // Degree is also stored as plain text under "D", because FromJson needs it before it
            // can decode "Q".
            var nds = SerialHelper.ToBase64(Nodes);
            var lvs = SerialHelper.ToBase64(Levels);
            var rnds = SerialHelper.ToBase64(RealNodes);
            var q = SerialHelper.ToBase64(Q);
            var connections = SerialHelper.ToBase64(Edges);
            var dic = new Dictionary<string, string>()
            {
                {"N",nds },
                {"L",lvs },
                {"R",rnds },
                {"E", connections },
                {"Q", q},
                {"S", Convert.ToBase64String(BitConverter.GetBytes(Scale))},
                {"D", Q.Value.Degree.ToString()}
            };
            var obj = new JsonParser(dic);
            return obj.ToString();
        }

        // Helper method to convert an object to a byte array
        public static byte[] ObjectToByteArray(object obj)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Decodes in dependency order: the real nodes need the decoded nodes, and the edges need
        /// the real nodes. Scale is read back as the raw 8 bytes that ToJson wrote with
        /// BitConverter.
        /// </summary>
        public static MuQLite FromJson(string j)
        {
            var obj = new JsonParser(j);
            var nds = SerialHelper.ToNodes(Convert.FromBase64String(obj["N"]));
            var lvs = SerialHelper.ToDoubleArray(Convert.FromBase64String(obj["L"]));
            var rnds = SerialHelper.ToRealNodes(nds, Convert.FromBase64String(obj["R"]));
            var connections = SerialHelper.ToEdges(rnds, Convert.FromBase64String(obj["E"]));
            var q = SerialHelper.ToQouse(Convert.ToInt32(obj["D"]), Convert.FromBase64String(obj["Q"]));
            var scale = BitConverter.ToDouble(Convert.FromBase64String(obj["S"]), 0);
            return new MuQLite(nds, lvs, rnds, connections, q) { Scale = scale };
        }
        /// <summary>
        /// With realscale, divides the levels and node coordinates in place by Scale. For example,
        /// Scale 0.5 turns x = 32.5 back into 65. Calling it twice divides twice.
        /// </summary>
        public MuQ ToMuQ(bool realscale)
        {
            if (realscale)
            {
                Levels = Levels.Select(i => i / Scale).ToArray();
                foreach (var k in Nodes)
                {
                    k.x /= Scale;
                    k.y /= Scale;
                }
            }
            return new MuQ(
                Nodes,
                RealNodes.Select(i => new GraphNet.ComplexNode(i.Level, -1, i.Node.tag) { GlobalID = i.Index }).ToList(),
                Levels,
                Edges.Select((i, n) => new GraphNet.TCon(n, i.A.Index, i.B.Index)).ToList(),
                Q);
        }
        public class RealNode
        {
            public int Level { get; set; }
            public Node2 Node { get; }
            public int Index { get; set; }
            public override string ToString()
            {
                return $"({Index})[{Node.tag}^{Level}]";
            }
            public RealNode(Node2 node, int level)
            {
                Node = node;
                Level = level;
            }
        }
        public class Edge
        {
            public enum CType
            {
                Tier,
                Bridge,
                Up
            }
            public CType Type;
            public RealNode A, B;
            public override string ToString()
            {
                return $" [{A.Index}-{B.Index}] ";
            }
            /// <summary>
            /// Stores the endpoint with the lower level as A. Equal levels keep the given order.
            /// Two ends on the same flat node make an Up edge; otherwise equal levels make Tier and
            /// differing levels make Bridge.
            /// </summary>
            public Edge(RealNode a, RealNode b)
            {
                if (a.Level > b.Level)
                {
                    A = b; B = a;
                }
                else
                {
                    A = a; B = b;
                }
                Type = a.Node.tag == b.Node.tag ? CType.Up : a.Level == b.Level ? CType.Tier : CType.Bridge;
            }
        }
    }
}
