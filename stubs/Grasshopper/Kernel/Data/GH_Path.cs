// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_Path, the address of a branch in a data tree. Not Grasshopper's code.
using System;
using System.Linq;

namespace Grasshopper.Kernel.Data
{
    /// <summary>A branch address such as {0;2;1}. Paths compare element by element, then by length.</summary>
    public class GH_Path : IComparable<GH_Path>, IComparable
    {
        private int[] m_indices;

        public GH_Path() { m_indices = new int[0]; }
        public GH_Path(params int[] indices) { m_indices = indices == null ? new int[0] : (int[])indices.Clone(); }
        public GH_Path(GH_Path other) { m_indices = other == null ? new int[0] : (int[])other.m_indices.Clone(); }

        public int[] Indices
        {
            get { return m_indices; }
            set { m_indices = value ?? new int[0]; }
        }

        public int Length => m_indices.Length;
        public int this[int index] => m_indices[index];

        public GH_Path AppendElement(int element) => new GH_Path(m_indices.Concat(new[] { element }).ToArray());
        /// <summary>The path without its last element ({0;1;2} gives {0;1}).</summary>
        public GH_Path CullElement() => new GH_Path(m_indices.Take(Math.Max(0, m_indices.Length - 1)).ToArray());

        /// <summary>Reads text such as "{0;1}" (braces optional); returns false and leaves the path unchanged on bad text.</summary>
        public bool FromString(string text)
        {
            if (text == null) return false;
            var t = text.Trim().TrimStart('{').TrimEnd('}').Trim();
            if (t.Length == 0) { m_indices = new int[0]; return true; }
            var parts = t.Split(';', ',');
            var res = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (!int.TryParse(parts[i].Trim(), out res[i])) return false;
            m_indices = res;
            return true;
        }

        public override string ToString() => "{" + string.Join(";", m_indices) + "}";

        public int CompareTo(GH_Path other)
        {
            if (other is null) return 1;
            int n = Math.Min(m_indices.Length, other.m_indices.Length);
            for (int i = 0; i < n; i++)
            {
                int c = m_indices[i].CompareTo(other.m_indices[i]);
                if (c != 0) return c;
            }
            return m_indices.Length.CompareTo(other.m_indices.Length);
        }

        public int CompareTo(object obj) => CompareTo(obj as GH_Path);

        public override bool Equals(object obj) => obj is GH_Path p && CompareTo(p) == 0;

        public override int GetHashCode()
        {
            unchecked
            {
                int h = 17;
                foreach (var i in m_indices) h = h * 31 + i;
                return h;
            }
        }

        public static bool operator ==(GH_Path a, GH_Path b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(GH_Path a, GH_Path b) => !(a == b);
        public static bool operator <(GH_Path a, GH_Path b) => a.CompareTo(b) < 0;
        public static bool operator >(GH_Path a, GH_Path b) => a.CompareTo(b) > 0;
    }
}
