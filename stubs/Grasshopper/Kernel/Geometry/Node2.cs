// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: the planar node types of Grasshopper.Kernel.Geometry (Node2, Node3, Vec2, Line2, Node2List). Not Grasshopper's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Geometry
{
    /// <summary>A 2D node with a free integer tag.</summary>
    public class Node2
    {
        public double x;
        public double y;
        public int tag;

        public Node2() { }
        public Node2(double x, double y) { this.x = x; this.y = y; }
        public Node2(double x, double y, int tag) { this.x = x; this.y = y; this.tag = tag; }
        public Node2(Node2 other) { x = other.x; y = other.y; tag = other.tag; }

        public Node2 Duplicate() => new Node2(x, y, tag);
        public double DistanceSquared(Node2 other) => (x - other.x) * (x - other.x) + (y - other.y) * (y - other.y);
        public double Distance(Node2 other) => Math.Sqrt(DistanceSquared(other));
        public override string ToString() => $"Node2({x}, {y}) tag {tag}";
    }

    /// <summary>A 3D node with a free integer tag.</summary>
    public class Node3
    {
        public double x;
        public double y;
        public double z;
        public int tag;

        public Node3() { }
        public Node3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Node3(double x, double y, double z, int tag) { this.x = x; this.y = y; this.z = z; this.tag = tag; }

        public Node3 Duplicate() => new Node3(x, y, z, tag);
        public double Distance(Node3 other) =>
            Math.Sqrt((x - other.x) * (x - other.x) + (y - other.y) * (y - other.y) + (z - other.z) * (z - other.z));
        public override string ToString() => $"Node3({x}, {y}, {z}) tag {tag}";
    }

    /// <summary>A 2D vector.</summary>
    public struct Vec2
    {
        public double x;
        public double y;

        public Vec2(double x, double y) { this.x = x; this.y = y; }
        public Vec2(Node2 a, Node2 b) { x = b.x - a.x; y = b.y - a.y; }

        public double Length => Math.Sqrt(x * x + y * y);
        public override string ToString() => $"Vec2({x}, {y})";
    }

    /// <summary>A 2D segment between two nodes.</summary>
    public class Line2
    {
        public Node2 A;
        public Node2 B;

        public Line2(Node2 a, Node2 b) { A = a; B = b; }

        public double Length() => A.Distance(B);
        public Vec2 Direction => new Vec2(A, B);
        public override string ToString() => $"Line2({A.x}, {A.y} -> {B.x}, {B.y})";
    }

    /// <summary>An ordered list of 2D nodes.</summary>
    public class Node2List : IEnumerable<Node2>
    {
        private readonly List<Node2> m_nodes = new List<Node2>();

        public Node2List() { }
        public Node2List(IEnumerable<Node2> nodes) { if (nodes != null) m_nodes.AddRange(nodes); }

        /// <summary>One node per point (X and Y; Z is dropped).</summary>
        public Node2List(IEnumerable<Point3d> points)
        {
            if (points != null) m_nodes.AddRange(points.Select(p => new Node2(p.X, p.Y)));
        }

        public int Count => m_nodes.Count;
        public Node2 this[int index] => m_nodes[index];
        public Node2 get_Node(int index) => m_nodes[index];

        public void Append(Node2 node) => m_nodes.Add(node);
        public void Append(double x, double y) => m_nodes.Add(new Node2(x, y));
        public void AppendRange(IEnumerable<Node2> nodes) => m_nodes.AddRange(nodes);
        public void RemoveAt(int index) => m_nodes.RemoveAt(index);
        public void Clear() => m_nodes.Clear();

        /// <summary>Sets each node's tag to its index.</summary>
        public void RenumberNodes()
        {
            for (int i = 0; i < m_nodes.Count; i++) m_nodes[i].tag = i;
        }

        /// <summary>
        /// Indices of up to count nodes nearest to (x, y) whose distance lies between min and max,
        /// nearest first.
        /// </summary>
        public List<int> NearestNodes(double x, double y, int count, double minDistance, double maxDistance)
        {
            var probe = new Node2(x, y);
            return m_nodes
                .Select((n, i) => new { i, d = n.Distance(probe) })
                .Where(a => a.d >= minDistance && a.d <= maxDistance)
                .OrderBy(a => a.d).ThenBy(a => a.i)
                .Take(Math.Max(0, count))
                .Select(a => a.i)
                .ToList();
        }


        /// <summary>
        /// The box around all nodes, grown by offset on every side; with square the shorter side is
        /// grown (about the centre) to match the longer one. False when the list is empty.
        /// </summary>
        public bool BoundingBox(double offset, bool square, ref double x0, ref double x1, ref double y0, ref double y1)
        {
            if (m_nodes.Count == 0) return false;
            x0 = m_nodes.Min(n => n.x) - offset;
            x1 = m_nodes.Max(n => n.x) + offset;
            y0 = m_nodes.Min(n => n.y) - offset;
            y1 = m_nodes.Max(n => n.y) + offset;
            if (square)
            {
                double w = x1 - x0, h = y1 - y0;
                if (w > h) { double c = (y0 + y1) / 2; y0 = c - w / 2; y1 = c + w / 2; }
                else { double c = (x0 + x1) / 2; x0 = c - h / 2; x1 = c + h / 2; }
            }
            return true;
        }

        public IEnumerator<Node2> GetEnumerator() => m_nodes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
