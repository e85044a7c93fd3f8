// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: DataTree<T>, the tree of plain values that scripts and components build, and IGH_DataTree. Not Grasshopper's code.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel.Data
{
    /// <summary>The untyped view of a DataTree, so a component output can take any DataTree.</summary>
    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        int BranchCount { get; }
        int DataCount { get; }
        IList Branch(int index);
    }
}

namespace Grasshopper
{
    /// <summary>A tree of plain values: lists of T kept in path order.</summary>
    public class DataTree<T> : IGH_DataTree
    {
        private readonly List<GH_Path> m_paths = new List<GH_Path>();
        private readonly List<List<T>> m_branches = new List<List<T>>();

        public DataTree() { }

        public IList<GH_Path> Paths => m_paths.AsReadOnly();
        public List<List<T>> Branches => m_branches.ToList();
        public int BranchCount => m_paths.Count;
        public int DataCount => m_branches.Sum(b => b.Count);

        private int IndexOf(GH_Path path)
        {
            for (int i = 0; i < m_paths.Count; i++) if (m_paths[i].Equals(path)) return i;
            return -1;
        }

        public bool PathExists(GH_Path path) => IndexOf(path) >= 0;

        public List<T> EnsurePath(GH_Path path)
        {
            int i = IndexOf(path);
            if (i >= 0) return m_branches[i];
            int at = m_paths.Count;
            while (at > 0 && m_paths[at - 1].CompareTo(path) > 0) at--;
            var b = new List<T>();
            m_paths.Insert(at, new GH_Path(path));
            m_branches.Insert(at, b);
            return b;
        }

        public List<T> EnsurePath(params int[] path) => EnsurePath(new GH_Path(path));

        /// <summary>Adds to the last branch, or to {0} when the tree is empty.</summary>
        public void Add(T data)
        {
            if (m_branches.Count == 0) EnsurePath(new GH_Path(0)).Add(data);
            else m_branches[m_branches.Count - 1].Add(data);
        }

        public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);

        public void AddRange(IEnumerable<T> data)
        {
            foreach (var d in data) Add(d);
        }

        public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        public List<T> Branch(GH_Path path)
        {
            int i = IndexOf(path);
            return i < 0 ? null : m_branches[i];
        }

        public List<T> Branch(int index) => m_branches[index];
        public List<T> Branch(params int[] path) => Branch(new GH_Path(path));
        IList IGH_DataTree.Branch(int index) => m_branches[index];

        public GH_Path Path(int index) => m_paths[index];

        public List<T> AllData() => m_branches.SelectMany(b => b).ToList();

        public void Clear()
        {
            m_paths.Clear();
            m_branches.Clear();
        }

        public override string ToString() => $"Tree {{{BranchCount} branches, {DataCount} items}}";
    }
}
