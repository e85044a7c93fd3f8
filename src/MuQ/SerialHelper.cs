/*
 * Packs geometry into a compact byte form and back, using Base64 for text. A double is stored as a
 * 16-bit integer of its value times 1000. This keeps three decimals and allows only about -32.768
 * to 32.767; outside that range Convert.ToInt16 throws OverflowException. Nodes become x,y pairs,
 * real nodes become (tag, level) byte pairs, and edges become pairs of endpoint indices. Decoding
 * rebuilds each list from the one before it: nodes, then real nodes that index into nodes, then
 * edges that index into real nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper.Kernel.Geometry;
using static MuQ.MuQLite;
using Rhino.Geometry;

namespace MuQ
{
    public static class SerialHelper
    {

        public static byte[] ConcatBytes(IEnumerable<byte[]> listOfByteArrs)
        {
            // The input is enumerated twice, once for the size and once for writing, so a lazy
            // sequence recomputes every element.
            byte[] ret = new byte[listOfByteArrs.Sum(arr => arr.Length)];
            using (var stream = new System.IO.MemoryStream(ret))
            {
                foreach (var bytes in listOfByteArrs)
                    stream.Write(bytes, 0, bytes.Length);
            }
            return ret;
        }
        /// <summary>
        /// Produces the same result as ConcatBytes, but copies each array by offset instead of
        /// writing through a stream.
        /// </summary>
        public static byte[] CopyBytes(IEnumerable<byte[]> listOfByteArrs)
        {
            byte[] result = new byte[listOfByteArrs.Sum(arr => arr.Length)];
            int ite = 0;
            foreach (var bytes in listOfByteArrs)
            {
                bytes.CopyTo(result, ite);
                ite += bytes.Length;
            }
            return result;
        }

        static byte[][] Serialize(Node2 n) => new byte[][] { Serialize(n.x), Serialize(n.y) };

        static byte[][] Serialize(Vec2 n) => new byte[][] { Serialize(n.x), Serialize(n.y) };

        /// <summary>
        /// Convert.ToInt16 rounds to even, so 1.2345 becomes 1234.5, then 1234, and decodes as
        /// 1.234. Each value takes two bytes in the platform's byte order.
        /// </summary>
        public static byte[] Serialize(double a) => BitConverter.GetBytes(Convert.ToInt16(a * 1000));
        public static byte[] Serialize(IEnumerable<double> a) => ConcatBytes(a.Select(i => Serialize(i)));
        public static byte[] Serialize(Node2List nodes) => ConcatBytes(nodes.SelectMany(i => Serialize(i)));
        static string ToBase64(byte[] a) => Convert.ToBase64String(a);
        public static string ToBase64(Node2List n) => Convert.ToBase64String(Serialize(n));
        public static string ToBase64(IEnumerable<RealNode> n) => Convert.ToBase64String(Serialize(n));
        public static string ToBase64(IEnumerable<Edge> n) => Convert.ToBase64String(Serialize(n));
        public static string ToBase64(G_Qouse n) => Convert.ToBase64String(Serialize(n));
        public static string ToBase64(IEnumerable<double> n) => Convert.ToBase64String(Serialize(n));

        /// <summary>
        /// Tag and level must each fit in 0 to 255, or Convert.ToByte throws.
        /// </summary>
        static byte[] Serialize(RealNode rn) => new byte[] { Convert.ToByte(rn.Node.tag), Convert.ToByte(rn.Level) };
        static byte ToByte(RealNode n) => Convert.ToByte(n.Index);
        /// <summary>
        /// Storing each endpoint index in one byte limits edges to the first 256 real nodes.
        /// </summary>
        public static byte[] Serialize(Edge e) => new byte[] { Convert.ToByte(e.A.Index), Convert.ToByte(e.B.Index) };
        public static byte[] Serialize(IEnumerable<Edge> ee) => ConcatBytes(ee.Select(i => Serialize(i)));
        public static byte[] Serialize(IEnumerable<RealNode> rnn) => ConcatBytes(rnn.Select(i => Serialize(i)));
        public static byte[] Serialize(G_Qouse q)
        {
            var points = q.Value.ToNurbsCurve().Points.Select(i => i.Location).ToList();
            // The first and last control points are dropped because ToQouse restores them as (0,0)
            // and (1,1). Z is also discarded.
            points.RemoveAt(0);
            points.RemoveAt(points.Count - 1);
            var coordinates = points.SelectMany(i => new double[] { i.X, i.Y }).ToList();
            return Serialize(coordinates);
        }
        public static double ToDouble(byte[] bb)
        {
            return BitConverter.ToInt16(bb, 0) / 1000.0;
        }
        public static double[] ToDoubleArray(byte[] bbb)
        {
            // An odd trailing byte is ignored by the integer division.
            var count = bbb.Length / 2;
            var dArray = new double[count];
            for (int i = 0; i < count; i++)
                dArray[i] = BitConverter.ToInt16(bbb, i * 2) / 1000.0;
            return dArray;
        }
        public static Node2List ToNodes(byte[] bbb)
        {
            double[] doubleArray = ToDoubleArray(bbb);
            var nodes = new List<Node2>();
            // Consecutive values pair into x and y, and each node's index is its pair position; an
            // odd trailing value is ignored.
            for (int i = 0, count = doubleArray.Length / 2; i < count; i++)
            {
                int y = i * 2;
                nodes.Add(new Node2(doubleArray[y], doubleArray[y + 1], i));
            }

            return new Node2List(nodes);
        }
        public static List<RealNode> ToRealNodes(Node2List nodes, byte[] bytearray)
        {
            var r = new List<RealNode>();
            for (int t = 0; t < bytearray.Length; t += 2)
                r.Add(new RealNode(nodes[bytearray[t]], bytearray[t + 1]) { Index = t / 2 });

            return r;
        }
        public static List<Edge> ToEdges(List<RealNode> nodes, byte[] bbb)
        {
            var a = new List<Edge>();
            for (int t = 0; t < bbb.Length; t += 2)
            {
                int A = bbb[t], B = bbb[t + 1];

                // Each byte is a position in the decoded real-node list, which therefore has to be
                // built first.
                a.Add(new Edge(nodes[A], nodes[B]));
            }

            return a;
        }
        public static G_Qouse ToQouse(int degree, byte[] bbb)
        {
            var dArr = ToDoubleArray(bbb);
            // The fixed endpoints (0,0,0) and (1,1,0) wrap the stored interior points. For
            // example, stored values 0.2, 0.5, 0.7, 0.9 give the points origin, (0.2,0.5),
            // (0.7,0.9), (1,1).
            var points = new List<Point3d> { Point3d.Origin };
            for (int i = 0, count = dArr.Length / 2; i < count; i++)
            {
                int y = i * 2;
                points.Add(new Point3d(dArr[y], dArr[y + 1], 0));
            }
            points.Add(new Point3d(1, 1, 0));
            return new G_Qouse(Curve.CreateControlPointCurve(points, degree));

        }
    }
}
