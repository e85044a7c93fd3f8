/*
 * Holds a muqarnas graph in a flat, serializable form: 2D nodes, one height per level, nodes
 * placed at levels, edges between them, and a curve object Q. It is built from a MuQ or from JSON,
 * and ToMuQ turns it back into a MuQ. ToJson recenters and may shrink the geometry before
 * Base64-encoding each part. The total shrink factor travels in Scale, so ToMuQ(true) can undo it.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Geometry;
using Grasshopper;
using System.Linq;
using MuQ.GraphNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Grasshopper.Kernel.Data;
using Rhino;

namespace GallaVan
{
    public class MuQLite
    {
        /// <summary>
        /// Uses BinaryFormatter, so obj and everything it references must be serializable or
        /// Serialize throws.
        /// </summary>
        public static byte[] ObjectToByteArray(Object obj)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }
        public List<Edge> Edges { get; }
        public List<RealNode> RealNodes { get; }
        public double[] Levels;

        /// <summary>
        /// A 2D node placed at one level. Index carries the global id from the source graph; edges
        /// print it and ToMuQ reuses it.
        /// </summary>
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
            public enum CType { Tier, Bridge, Up, }
            
            public override string ToString()
            {
                return $" [{A.Index}-{B.Index}] ";
            }

            /// <summary>
            /// Stores the lower-level endpoint as A and keeps the given order on ties. Type: a
            /// shared node tag gives Up, otherwise equal levels give Tier, otherwise Bridge.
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
                if (a.Node.tag == b.Node.tag)
                    Type = CType.Up;
                else if (a.Level == b.Level)
                    Type = CType.Tier;
                else Type = CType.Bridge;
            }
            public CType Type;
            public RealNode A;
            public RealNode B;
        }
        public G_Qouse Q;

        public Node2List Nodes;

        public MuQLite(Node2List nodes,
            IEnumerable<double> levels,
            IEnumerable<RealNode> realNodes,
            IEnumerable<Edge> edges,
            G_Qouse q)
        {
            this.Nodes = nodes;
            this.RealNodes = realNodes.ToList();
            this.Levels = levels.ToArray();
            this.Edges = edges.ToList();
            this.Q = q;
        }
        public MuQLite(MuQ m)
        {
            // With a null source, every list and Q stay null, so Standardize, ToJson and ToMuQ
            // would dereference null.
            if (m == null)
                return;
            this.Nodes = new(m.FlatNodes.Select(i => i.Duplicate()));
            this.RealNodes = m.Nodes.Select(ToRealNode).ToList();
            this.Levels = m.Heights.ToArray();
            // RealNodes keeps the order of m.Nodes, so each connection's A and B are looked up as
            // positions in that list.
            this.Edges = m.Net.Ct.Select(i => new Edge(RealNodes[i.A], RealNodes[i.B])).ToList();
            this.Q = m.QauseCurve;
        }

        public double Scale { get; set; } = 1;

        /// <summary>
        /// Centers the node bounding box on the origin and shifts the levels so the first is zero.
        /// It shrinks both only when the larger box side exceeds 65: a 130 by 40 box gives scale
        /// 0.5, and levels 10, 30 become 0, 10. Needs at least one level.
        /// </summary>
        public double Standardize()
        {
            double xmin = 0.0;
            double xmax = 0.0;
            double ymin = 0.0;
            double ymax = 0.0;
            Nodes.BoundingBox(1.0, false, ref xmin, ref xmax, ref ymin, ref ymax);
            var xc = (xmin + xmax) / 2;
            var yc = (ymin + ymax) / 2;
            var dx = xmax - xmin;
            var dy = ymax - ymin;
            var f0 = Levels[0];
            var max = Math.Max(dx, dy);
            var scale = max > 65 ? 65 / max : 1;
            foreach (var n in Nodes)
            {
                n.x = (n.x - xc) * scale;
                n.y = (n.y - yc) * scale;
            }
            var lb = Levels[0];
            Levels = Levels.Select(i => (i - lb) * scale).ToArray();
            return scale;
        }

        public string ToJson()
        {
            // Standardize changes Nodes and Levels in place, so calling ToJson moves this instance
            // too; a later call finds it shrunk already, so the scales multiply.
            Scale *= Standardize();
            string n = SerialHelper.ToBase64(this.Nodes);
            string l = SerialHelper.ToBase64(this.Levels);
            string r = SerialHelper.ToBase64(this.RealNodes);
            string u = SerialHelper.ToBase64(this.Q);
            string e = SerialHelper.ToBase64(this.Edges);
            var dic = new Dictionary<string, string>()
            {
                { "N", n },
                { "L", l },
                { "R", r },
                { "E", e },
                { "Q", u },
                { "S",  Convert.ToBase64String(BitConverter.GetBytes(Scale)) },
                { "D", Q.Value.Degree.ToString() },
            };
            return new JsonParser(dic).ToString();
        }

        /// <summary>
        /// Expects the keys that ToJson writes, and decodes them in dependency order: nodes, then
        /// real nodes, then edges. Q is rebuilt using the degree stored under D.
        /// </summary>
        public static MuQLite FromJson(string j)
        {
            var json = new JsonParser(j);
            var nodes = SerialHelper.ToNodes(Convert.FromBase64String(json["N"]));
            var levels = SerialHelper.ToDoubleArray(Convert.FromBase64String(json["L"]));
            var real = SerialHelper.ToRealNodes(nodes, Convert.FromBase64String(json["R"]));
            var edges = SerialHelper.ToEdges(real, Convert.FromBase64String(json["E"]));
            var q = SerialHelper.ToQouse(Convert.ToInt32(json["D"]), Convert.FromBase64String(json["Q"]));
            double scale = SerialHelper.ToDouble(Convert.FromBase64String(json["S"]));
            return new MuQLite(nodes, levels, real, edges, q) { Scale = scale };
        }

        /// <summary>
        /// With realscale, divides the levels and node coordinates by Scale in place. For example,
        /// Scale 0.5 turns x 10 back into 20, and a second call would divide again.
        /// </summary>
        public MuQ ToMuQ(bool realscale)
        {
            if(realscale)
            {
                Levels = Levels.Select(i => i / Scale).ToArray();
                foreach (var item in Nodes)
                {
                    item.x = item.x / Scale;
                    item.y = item.y / Scale;
                }
            }
            // Each real node's Index becomes its GlobalID, and each edge takes its position in
            // Edges as its connection id.
            return new MuQ(Nodes, RealNodes.Select(i => new ComplexNode(i.Level, -1, i.Node.tag) { GlobalID = i.Index }).ToList(),
                Levels,
                Edges.Select((i, n) => new TCon(n, i.A.Index, i.B.Index)).ToList(),
                this.Q);
        }

        /// <summary>
        /// Looks up the 2D node in Nodes by Ref2ID, so Nodes must be filled before this runs, as
        /// the constructor does.
        /// </summary>
        MuQLite.RealNode ToRealNode(MNode i, int n)
        {
            return new MuQLite.RealNode(Nodes.get_Node(i.Ref2ID), i.Level) { Index = i.GlobalID };
        }
    }
}
