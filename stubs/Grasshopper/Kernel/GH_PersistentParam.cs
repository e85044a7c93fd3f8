// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_PersistentParam<T>, a parameter that keeps values of its own (set in code or through its prompts) for when nothing is wired in. Not Grasshopper's code.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>The untyped face of a persistent parameter.</summary>
    public interface IGH_PersistentParam : IGH_Param
    {
        IGH_Structure PersistentData { get; }
        int PersistentDataCount { get; }
        void SetPersistentData(params object[] values);
        void ClearPersistentData();
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T>, IGH_PersistentParam where T : class, IGH_Goo
    {
        private GH_Structure<T> m_persistent = new GH_Structure<T>();

        protected GH_PersistentParam(IGH_InstanceDescription tag) : base(tag) { }
        protected GH_PersistentParam(IGH_InstanceDescription tag, GH_ParamAccess access) : base(tag, access) { }
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory, GH_ParamAccess.item) { }

        /// <summary>The values used when no source is wired.</summary>
        public GH_Structure<T> PersistentData => m_persistent;
        IGH_Structure IGH_PersistentParam.PersistentData => m_persistent;
        public int PersistentDataCount => m_persistent.DataCount;

        /// <summary>
        /// Replaces the persistent data with the values, all in branch {0}. Each value is taken as T
        /// when it is one, else cast into T through T's CastFrom (also of the value wrapped as goo).
        /// Values that do not convert are skipped and reported. Expires the solution.
        /// </summary>
        public void SetPersistentData(params object[] values)
        {
            var tree = new GH_Structure<T>();
            var branch = tree.EnsurePath(new GH_Path(0));
            if (values != null)
                foreach (var v in values)
                    if (ConvertData(v, out var item) && item != null) branch.Add(item);
            m_persistent = tree;
            ExpireSolution(false);
        }

        public void SetPersistentData(GH_Structure<T> data)
        {
            m_persistent = data == null ? new GH_Structure<T>() : data.ShallowDuplicate();
            ExpireSolution(false);
        }

        public void SetPersistentData(IEnumerable<T> data)
        {
            var tree = new GH_Structure<T>();
            tree.AppendRange(data ?? Enumerable.Empty<T>(), new GH_Path(0));
            SetPersistentData(tree);
        }

        public void ClearPersistentData()
        {
            m_persistent = new GH_Structure<T>();
            ExpireSolution(false);
        }

        protected override void CollectVolatileData_Custom()
        {
            for (int i = 0; i < m_persistent.PathCount; i++)
                m_data.AppendRange(m_persistent.get_Branch(i), m_persistent.Paths[i]);
        }

        /// <summary>Asks the user for one value (the "Set one ..." menu item).</summary>
        protected abstract GH_GetterResult Prompt_Singular(ref T value);

        /// <summary>Asks the user for several values (the "Set multiple ..." menu item).</summary>
        protected abstract GH_GetterResult Prompt_Plural(ref List<T> values);

        /// <summary>
        /// Runs Prompt_Singular as the "Set one ..." menu item does: on success the value becomes the
        /// persistent data and a new solution is requested.
        /// </summary>
        public GH_GetterResult PromptSingular()
        {
            T value = m_persistent.AllData(true).FirstOrDefault();
            var res = Prompt_Singular(ref value);
            if (res == GH_GetterResult.success && value != null)
            {
                RecordUndoEvent("Set one " + TypeName);
                SetPersistentData(new List<T> { value });
                ExpireSolution(true);
            }
            return res;
        }

        /// <summary>Runs Prompt_Plural as the "Set multiple ..." menu item does.</summary>
        public GH_GetterResult PromptPlural()
        {
            var values = m_persistent.AllData(true).ToList();
            var res = Prompt_Plural(ref values);
            if (res == GH_GetterResult.success && values != null)
            {
                RecordUndoEvent("Set multiple " + TypeName);
                SetPersistentData(values.Where(v => v != null));
                ExpireSolution(true);
            }
            return res;
        }

        protected override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Set one " + TypeName, (s, e) => PromptSingular(), SourceCount == 0);
            Menu_AppendItem(menu, "Set Multiple " + TypeName + "s", (s, e) => PromptPlural(), SourceCount == 0);
            Menu_AppendItem(menu, "Clear values", (s, e) => { ClearPersistentData(); ExpireSolution(true); }, m_persistent.DataCount > 0);
        }
    }
}
