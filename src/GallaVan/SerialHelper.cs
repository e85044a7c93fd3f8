/*
 * Packs Grasshopper and Rhino geometry into compact byte arrays and Base64 strings, and rebuilds
 * it from them. Each double is stored as a 16-bit integer of thousandths, so the values it can
 * encode run from -32.768 to 32.767 with three decimals. Nodes, node records and edges go in as
 * consecutive pairs. The `To*` decoders read the same pairs back, so a node list must be decoded
 * before the node records and edges that refer to it by byte index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel.Geometry;
using MuQLite;
using Rhino.Geometry;

namespace GallaVan
{
    public static class SerialHelper
    {
        public static byte[] ConcatBytes(IEnumerable<byte[]> listOfByteArrs)
        {
            // The sequence is walked twice, once to size the buffer and once to copy, so a lazy
            // `Select` runs its projection twice.
            var buffer = new byte[listOfByteArrs.Sum(arr => arr.Length)];
            using (var stream = new MemoryStream(buffer))
            {
                foreach (var array in listOfByteArrs)
                {
                    stream.Write(array, 0, array.Length);
                }
            }

            return buffer;
        }

        public static byte[] CopyBytes(IEnumerable<byte[]> listOfByteArrs)
        {
            var res = new byte[listOfByteArrs.Sum(arr => arr.Length)];
            int offset = 0;
            foreach (var arr in listOfByteArrs)
            {
                arr.CopyTo(res, offset);
                offset += arr.Length;
            }

            return res;
        }

        static byte[][] Serialize(Node2 n)
        {
            return new[] {Serialize(n.x), Serialize(n.y)};
        }

        static byte[][] Serialize(Vec2 n)
        {
            return new[] {Serialize(n.x), Serialize(n.y)};
        }

        public static byte[] Serialize(double a)
        {
            // `Convert.ToInt16` rounds to the nearest integer, with halves going to even, and
            // throws `OverflowException` outside the `Int16` range. For example, 0.25 becomes 250
            // and is written as two bytes in the machine's byte order.
            return BitConverter.GetBytes(Convert.ToInt16(a * 1000));
        }

        public static byte[] Serialize(IEnumerable<double> a) =>
            ConcatBytes(a.Select(i => Serialize(i)));

        public static byte[] Serialize(Node2List nodes) =>
            ConcatBytes(nodes.SelectMany(i => Serialize(i)));

        static string ToBase64(byte[] a) => Convert.ToBase64String(a);

        public static string ToBase64(Node2List n) => Convert.ToBase64String(Serialize(n));

        public static string ToBase64(IEnumerable<RealNode> n) => Convert.ToBase64String(Serialize(n));

        public static string ToBase64(IEnumerable<Edge> n) => Convert.ToBase64String(Serialize(n));

        public static string ToBase64(G_Qouse n) => Convert.ToBase64String(Serialize(n));

        public static string ToBase64(IEnumerable<double> n) => Convert.ToBase64String(Serialize(n));

        static byte[] Serialize(RealNode rn)
        {
            // Two bytes per record: the node's tag, then the level. Each is limited to 0–255 by
            // `Convert.ToByte`, which throws outside that range.
            return new[] {Convert.ToByte(rn.Node.tag), Convert.ToByte(rn.Level)};
        }

        static byte ToByte(RealNode n) => Convert.ToByte(n.Index);

        public static byte[] Serialize(Edge e)
        {
            // Endpoints are written as the nodes' `Index` values. `ToRealNodes` sets `Index` to
            // the list position, so the pair can be looked up again in that list.
            return new[] {Convert.ToByte(e.A.Index), Convert.ToByte(e.B.Index)};
        }

        public static byte[] Serialize(IEnumerable<Edge> ee)
        {
            return ConcatBytes(ee.Select(i => Serialize(i)));
        }

        public static byte[] Serialize(IEnumerable<RealNode> rnn)
        {
            return ConcatBytes(rnn.Select(i => Serialize(i)));
        }

        public static byte[] Serialize(G_Qouse q)
        {
            var pts = q.Value.ToNurbsCurve().Points.Select(i => i.Location).ToList();
            // The first and last control points are dropped. `ToQouse` puts fixed endpoints back
            // in their place instead of reading them from the bytes.
            pts.RemoveAt(0);
            pts.RemoveAt(pts.Count - 1);
            return Serialize(pts.SelectMany(i => new[] {i.X, i.Y}).ToList());
        }

        public static double ToDouble(byte[] bb)
        {
            return BitConverter.ToInt16(bb, 0) / 1000.0;
        }

        public static double[] ToDoubleArray(byte[] bbb)
        {
            // Each value takes two bytes, so a trailing odd byte is ignored.
            var count = bbb.Length / 2;
            var res = new double[count];
            for (int i = 0; i < count; i++)
            {
                res[i] = BitConverter.ToInt16(bbb, i * 2) / 1000.0;
            }

            return res;
        }

        public static Node2List ToNodes(byte[] bbb)
        {
            var doubles = ToDoubleArray(bbb);

            var res = new List<Node2>();

            // Doubles are read as x,y pairs, and pair i is built with i as its third argument. For
            // example, 8 bytes give 4 doubles and 2 nodes.
            var count = doubles.Length / 2;
            for (int i = 0; i < count; i++)
            {
                var j = i * 2;
                res.Add(new Node2(doubles[j], doubles[j + 1], i));
            }

            return new Node2List(res);
        }

        public static List<RealNode> ToRealNodes(Node2List nodes, byte[] bytearray)
        {
            var res = new List<RealNode>();
            for (int i = 0; i < bytearray.Length; i += 2)
            {
                // The first byte is used as a position in `nodes`. Round-tripping therefore
                // returns the same node only when each node's tag equals its position in that
                // list.
                res.Add(new RealNode(nodes[bytearray[i]], bytearray[i + 1]) {Index = i / 2});
            }

            return res;
        }

        public static List<Edge> ToEdges(List<RealNode> nodes, byte[] bbb)
        {
            var res = new List<Edge>();

            for (int i = 0; i < bbb.Length; i += 2)
            {
                // Both bytes are positions in `nodes`, matching the `Index` values that
                // `Serialize(Edge)` wrote.
                res.Add(new Edge(nodes[bbb[i]], nodes[bbb[i + 1]]));
            }

            return res;
        }

        public static G_Qouse ToQouse(int degree, byte[] bbb)
        {
            var doubles = ToDoubleArray(bbb);

            // The origin and (1,1) endpoints bracket the decoded interior control points,
            // replacing the two points that `Serialize(G_Qouse)` removed.
            var pts = new List<Point3d> {Point3d.Origin};

            var count = doubles.Length / 2;
            for (int i = 0; i < count; i++)
            {
                var j = i * 2;
                pts.Add(new Point3d(doubles[j], doubles[j + 1], 0));
            }

            pts.Add(new Point3d(1.0, 1.0, 0.0));
            return new G_Qouse(Curve.CreateControlPointCurve(pts, degree: degree));
        }
    }
}
