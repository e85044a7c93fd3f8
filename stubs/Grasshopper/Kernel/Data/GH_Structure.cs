// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_Structure<T> (a tree of goo items) and its untyped face IGH_Structure. Not Grasshopper's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>The untyped view of a goo tree, as parameters expose their data.</summary>
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList get_Branch(GH_Path path);
        IList get_Branch(int index);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        void Clear();
    }

    /// <summary>
    /// A tree of goo: branches (lists of items) kept in path order. The paths handed out are the
    /// stored ones, so changing a path's Indices renames its branch.
    /// </summary>
    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly List<GH_Path> m_paths = new List<GH_Path>();
        private readonly List<List<T>> m_branches = new List<List<T>>();

        public GH_Structure() { }

        /// <summary>Copies the other tree; shallow keeps the same items, otherwise each item is duplicated.</summary>
        public GH_Structure(GH_Structure<T> other, bool shallowCopy)
        {
            if (other == null) return;
            for (int i = 0; i < other.m_paths.Count; i++)
            {
                var items = shallowCopy
                    ? new List<T>(other.m_branches[i])
                    : other.m_branches[i].Select(x => x == null ? x : (T)x.Duplicate()).ToList();
                m_paths.Add(new GH_Path(other.m_paths[i]));
                m_branches.Add(items);
            }
        }

        public IList<GH_Path> Paths => m_paths.AsReadOnly();
        public IList<List<T>> Branches => m_branches.AsReadOnly();
        public int PathCount => m_paths.Count;
        public int DataCount => m_branches.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;

        /// <summary>All non-null items, branch by branch.</summary>
        public IEnumerable<T> NonNulls => m_branches.SelectMany(b => b).Where(x => x != null);

        public IEnumerable<T> AllData(bool skipNulls) =>
            m_branches.SelectMany(b => b).Where(x => !skipNulls || x != null);

        IEnumerable<IGH_Goo> IGH_Structure.AllData(bool skipNulls) => AllData(skipNulls).Cast<IGH_Goo>();

        private int IndexOfPath(GH_Path path)
        {
            if (path == null) return -1;
            int n = m_paths.Count;
            if (n > 0 && m_paths[n - 1].Equals(path)) return n - 1;
            for (int i = 0; i < n; i++) if (m_paths[i].Equals(path)) return i;
            return -1;
        }

        /// <summary>The branch at the path, created (empty) when missing.</summary>
        public List<T> EnsurePath(GH_Path path)
        {
            if (path == null) path = new GH_Path(0);
            int i = IndexOfPath(path);
            if (i >= 0) return m_branches[i];
            int at = m_paths.Count;
            while (at > 0 && m_paths[at - 1].CompareTo(path) > 0) at--;
            var branch = new List<T>();
            m_paths.Insert(at, new GH_Path(path));
            m_branches.Insert(at, branch);
            return branch;
        }

        public List<T> EnsurePath(params int[] indices) => EnsurePath(new GH_Path(indices));

        public bool PathExists(GH_Path path) => IndexOfPath(path) >= 0;

        /// <summary>The branch at the path, or null when the tree has no such path.</summary>
        public List<T> get_Branch(GH_Path path)
        {
            int i = IndexOfPath(path);
            return i < 0 ? null : m_branches[i];
        }

        public List<T> get_Branch(int index) => m_branches[index];
        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);
        IList IGH_Structure.get_Branch(int index) => get_Branch(index);

        public GH_Path get_Path(int index) => m_paths[index];

        public T get_DataItem(GH_Path path, int index)
        {
            var b = get_Branch(path);
            return b == null || index < 0 || index >= b.Count ? default(T) : b[index];
        }

        /// <summary>Appends to the last branch, or to {0} when the tree is empty.</summary>
        public void Append(T data)
        {
            if (m_branches.Count == 0) EnsurePath(new GH_Path(0)).Add(data);
            else m_branches[m_branches.Count - 1].Add(data);
        }

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        public void AppendRange(IEnumerable<T> data)
        {
            foreach (var d in data) Append(d);
        }

        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        public void Clear()
        {
            m_paths.Clear();
            m_branches.Clear();
        }

        public GH_Structure<T> Duplicate() => new GH_Structure<T>(this, false);
        public GH_Structure<T> ShallowDuplicate() => new GH_Structure<T>(this, true);

        public override string ToString() => $"Tree (PathCount={PathCount} DataCount={DataCount})";
    }
}
