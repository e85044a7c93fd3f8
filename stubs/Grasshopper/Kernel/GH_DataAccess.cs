// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: IGH_DataAccess and GH_DataAccess, what SolveInstance reads its inputs from and writes its outputs to, with the iteration plan (longest-list matching). Not Grasshopper's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_DataAccess
    {
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int paramIndex, object data);
        bool SetData(string paramName, object data);
        bool SetDataList(int paramIndex, IEnumerable data);
        bool SetDataList(string paramName, IEnumerable data);
        bool SetDataTree(int paramIndex, IGH_DataTree tree);
        bool SetDataTree(int paramIndex, IGH_Structure tree);
    }

    /// <summary>
    /// How a component's solution is split into iterations: one group per branch of the longest
    /// item/list input (shorter inputs repeat their last branch), and inside a group one iteration
    /// per item of the longest item-access input (shorter inputs repeat their last item). Tree
    /// inputs do not take part; a component whose inputs are all trees runs once.
    /// </summary>
    public class GH_IterationPlan
    {
        private readonly List<int> m_branchOf = new List<int>();
        private readonly List<int> m_itemOf = new List<int>();
        private readonly List<int> m_itemsInBranch = new List<int>();

        public GH_IterationPlan(IGH_Component component)
        {
            var inputs = component.Params.Input;
            var matched = inputs.Where(p => p.Access != GH_ParamAccess.tree).ToList();
            Master = matched.OrderByDescending(p => p.VolatileData.PathCount).FirstOrDefault();
            BranchCount = Math.Max(1, matched.Count == 0 ? 1 : matched.Max(p => p.VolatileData.PathCount));
            var items = inputs.Where(p => p.Access == GH_ParamAccess.item).ToList();
            for (int b = 0; b < BranchCount; b++)
            {
                int n = 1;
                foreach (var p in items)
                {
                    var list = BranchFor(p, b);
                    if (list != null) n = Math.Max(n, list.Count);
                }
                for (int k = 0; k < n; k++)
                {
                    m_branchOf.Add(b);
                    m_itemOf.Add(k);
                    m_itemsInBranch.Add(n);
                }
            }
        }

        /// <summary>The input whose paths name the output branches.</summary>
        public IGH_Param Master { get; }
        public int BranchCount { get; }
        public int Count => m_branchOf.Count;
        public int BranchOf(int iteration) => m_branchOf[iteration];
        public int ItemOf(int iteration) => m_itemOf[iteration];
        public int ItemsInBranch(int iteration) => m_itemsInBranch[iteration];

        /// <summary>The branch an input serves in branch group b (its last one when it has fewer).</summary>
        public static IList BranchFor(IGH_Param p, int b)
        {
            var tree = p.VolatileData;
            if (tree.PathCount == 0) return null;
            return tree.get_Branch(Math.Min(b, tree.PathCount - 1));
        }

        /// <summary>The path of branch group b: the master input's path, or {b} without one.</summary>
        public GH_Path BranchPath(int b)
        {
            if (Master == null || Master.VolatileData.PathCount == 0) return new GH_Path(b);
            var paths = Master.VolatileData.Paths;
            return new GH_Path(paths[Math.Min(b, paths.Count - 1)]);
        }
    }

    /// <summary>
    /// The data access the document hands to SolveInstance for one iteration. Tests can make one
    /// for a component (after its CollectData) and call the component's solve method with it:
    /// results land in the component's output parameters.
    /// </summary>
    public class GH_DataAccess : IGH_DataAccess
    {
        private readonly IGH_Component m_component;
        private readonly GH_IterationPlan m_plan;

        public GH_DataAccess(IGH_Component component, int iteration)
            : this(component, new GH_IterationPlan(component), iteration) { }

        public GH_DataAccess(IGH_Component component, GH_IterationPlan plan, int iteration)
        {
            m_component = component ?? throw new ArgumentNullException(nameof(component));
            m_plan = plan;
            if (iteration < 0 || iteration >= plan.Count) throw new ArgumentOutOfRangeException(nameof(iteration));
            Iteration = iteration;
        }

        public int Iteration { get; }


        private IGH_Param Input(int index) =>
            index >= 0 && index < m_component.Params.Input.Count ? m_component.Params.Input[index] : null;

        private IGH_Param Output(int index) =>
            index >= 0 && index < m_component.Params.Output.Count ? m_component.Params.Output[index] : null;

        private int InputIndex(string name)
        {
            int i = m_component.Params.IndexOfInputParam(name);
            if (i < 0) m_component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input parameter \"{name}\" does not exist");
            return i;
        }

        private int OutputIndex(string name)
        {
            int i = m_component.Params.IndexOfOutputParam(name);
            if (i < 0) m_component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Output parameter \"{name}\" does not exist");
            return i;
        }

        private void ConversionFailed(IGH_Param p, object item, Type target) =>
            m_component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Input parameter {p.NickName} failed to convert {(item is IGH_Goo g ? g.TypeName : item?.GetType().Name)} to {target.Name}");

        // ---- reading ----------------------------------------------------------------------------

        /// <summary>The item of this iteration (longest-list: the last item repeats), or the first item for list/tree inputs.</summary>
        public bool GetData<T>(int index, ref T destination)
        {
            var p = Input(index);
            if (p == null) return false;
            object item;
            if (p.Access == GH_ParamAccess.tree)
            {
                item = p.VolatileData.AllData(false).FirstOrDefault();
            }
            else
            {
                var list = GH_IterationPlan.BranchFor(p, m_plan.BranchOf(Iteration));
                if (list == null || list.Count == 0) return false;
                item = p.Access == GH_ParamAccess.item ? list[Math.Min(m_plan.ItemOf(Iteration), list.Count - 1)] : list[0];
            }
            if (item == null) return false;
            if (GH_Convert.ToTarget(item, out T value)) { destination = value; return true; }
            ConversionFailed(p, item, typeof(T));
            return false;
        }

        public bool GetData<T>(string name, ref T destination)
        {
            int i = InputIndex(name);
            return i >= 0 && GetData(i, ref destination);
        }

        /// <summary>The branch of this iteration, converted item by item (null items are skipped).</summary>
        public bool GetDataList<T>(int index, List<T> list)
        {
            var p = Input(index);
            if (p == null || list == null) return false;
            IEnumerable items;
            if (p.Access == GH_ParamAccess.tree) items = p.VolatileData.AllData(false);
            else
            {
                var branch = GH_IterationPlan.BranchFor(p, m_plan.BranchOf(Iteration));
                if (branch == null) return false;
                items = p.Access == GH_ParamAccess.item
                    ? (branch.Count == 0 ? new object[0] : new[] { branch[Math.Min(m_plan.ItemOf(Iteration), branch.Count - 1)] })
                    : (IEnumerable)branch;
            }
            int count = 0;
            foreach (var item in items)
            {
                count++;
                if (item == null) continue;
                if (GH_Convert.ToTarget(item, out T value)) list.Add(value);
                else ConversionFailed(p, item, typeof(T));
            }
            return count > 0;
        }

        public bool GetDataList<T>(string name, List<T> list)
        {
            int i = InputIndex(name);
            return i >= 0 && GetDataList(i, list);
        }

        /// <summary>The whole tree of the input, with its items converted to T where they are not T already.</summary>
        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            var p = Input(index);
            if (p == null) return false;
            var src = p.VolatileData;
            if (src is GH_Structure<T> same)
            {
                tree = same;
                return true;
            }
            for (int b = 0; b < src.PathCount; b++)
            {
                var branch = tree.EnsurePath(src.Paths[b]);
                foreach (var item in src.get_Branch(b))
                {
                    if (item == null) { branch.Add(default(T)); continue; }
                    if (GH_Convert.ToTarget(item, out T value)) branch.Add(value);
                    else { ConversionFailed(p, item, typeof(T)); branch.Add(default(T)); }
                }
            }
            return true;
        }

        public bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            int i = InputIndex(name);
            return i >= 0 && GetDataTree(i, out tree);
        }

        // ---- writing ----------------------------------------------------------------------------

        private GH_Path BranchPath() => m_plan.BranchPath(m_plan.BranchOf(Iteration));

        /// <summary>The branch path, with the item index appended when the branch has several iterations.</summary>
        private GH_Path IterationPath()
        {
            var path = BranchPath();
            return m_plan.ItemsInBranch(Iteration) > 1 ? path.AppendElement(m_plan.ItemOf(Iteration)) : path;
        }

        /// <summary>Appends one item to the output's branch for this iteration.</summary>
        public bool SetData(int paramIndex, object data)
        {
            var p = Output(paramIndex);
            if (p == null) return false;
            var path = p.Access == GH_ParamAccess.item ? BranchPath() : IterationPath();
            p.AddVolatileData(path, int.MaxValue, data);
            return true;
        }

        public bool SetData(string paramName, object data)
        {
            int i = OutputIndex(paramName);
            return i >= 0 && SetData(i, data);
        }

        /// <summary>Appends the items to the output's branch for this iteration.</summary>
        public bool SetDataList(int paramIndex, IEnumerable data)
        {
            var p = Output(paramIndex);
            if (p == null) return false;
            p.AddVolatileDataList(IterationPath(), data ?? new object[0]);
            return true;
        }

        public bool SetDataList(string paramName, IEnumerable data)
        {
            int i = OutputIndex(paramName);
            return i >= 0 && SetDataList(i, data);
        }

        /// <summary>Merges the tree into the output; with several iterations its paths go under this iteration's path.</summary>
        public bool SetDataTree(int paramIndex, IGH_DataTree tree)
        {
            var p = Output(paramIndex);
            if (p == null) return false;
            if (tree == null) return true;
            for (int i = 0; i < tree.BranchCount; i++)
                p.AddVolatileDataList(TreePath(tree.Paths[i]), tree.Branch(i));
            return true;
        }

        public bool SetDataTree(int paramIndex, IGH_Structure tree)
        {
            var p = Output(paramIndex);
            if (p == null) return false;
            if (tree == null) return true;
            for (int i = 0; i < tree.PathCount; i++)
                p.AddVolatileDataList(TreePath(tree.Paths[i]), tree.get_Branch(i));
            return true;
        }

        private GH_Path TreePath(GH_Path path)
        {
            if (m_plan.Count <= 1) return path;
            var prefix = IterationPath();
            return new GH_Path(prefix.Indices.Concat(path.Indices).ToArray());
        }
    }
}
