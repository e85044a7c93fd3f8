// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_Param<T>, a parameter that holds a tree of goo, takes data from its sources and hands it to its recipients. Not Grasshopper's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamWiring where T : class, IGH_Goo
    {
        /// <summary>The data this parameter currently holds (its volatile data).</summary>
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        private readonly List<IGH_Param> m_sources = new List<IGH_Param>();
        private readonly List<IGH_Param> m_recipients = new List<IGH_Param>();
        private IGH_Component m_owner;

        protected GH_Param(IGH_InstanceDescription tag) : this(tag, GH_ParamAccess.item) { }

        protected GH_Param(IGH_InstanceDescription tag, GH_ParamAccess access) : base(tag)
        {
            Access = access;
        }

        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subcategory)
        {
            Access = access;
        }

        public Type Type => typeof(T);

        public virtual string TypeName
        {
            get
            {
                if (GH_Convert.CanCreate(typeof(T)))
                {
                    try { return ((T)Activator.CreateInstance(typeof(T))).TypeName; } catch (Exception) { }
                }
                return typeof(T).Name;
            }
        }

        public GH_ParamKind Kind { get; private set; } = GH_ParamKind.floating;
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }

        public IList<IGH_Param> Sources => m_sources.AsReadOnly();
        public IList<IGH_Param> Recipients => m_recipients.AsReadOnly();
        public int SourceCount => m_sources.Count;

        public IGH_Structure VolatileData => m_data;
        public int VolatileDataCount => m_data.DataCount;

        // ---- wiring ---------------------------------------------------------------------------

        void IGH_ParamWiring.SetOwner(IGH_Component owner, GH_ParamKind kind)
        {
            m_owner = owner;
            Kind = kind;
        }

        IGH_Component IGH_ParamWiring.OwnerComponent => m_owner;

        void IGH_ParamWiring.AddRecipient(IGH_Param recipient)
        {
            if (!m_recipients.Contains(recipient)) m_recipients.Add(recipient);
        }

        void IGH_ParamWiring.RemoveRecipient(IGH_Param recipient) => m_recipients.Remove(recipient);

        /// <summary>Wires a source into this parameter; its data flows in on the next solution.</summary>
        public virtual void AddSource(IGH_Param source)
        {
            if (source == null || ReferenceEquals(source, this) || m_sources.Contains(source)) return;
            m_sources.Add(source);
            (source as IGH_ParamWiring)?.AddRecipient(this);
            ExpireSolution(false);
        }

        public virtual void RemoveSource(IGH_Param source)
        {
            if (!m_sources.Remove(source)) return;
            (source as IGH_ParamWiring)?.RemoveRecipient(this);
            ExpireSolution(false);
        }

        public override GH_Document OnPingDocument() => m_owner != null ? m_owner.OnPingDocument() : base.OnPingDocument();

        public override void CreateAttributes()
        {
            var parent = (m_owner as GH_DocumentObject)?.m_attributesOrNull;
            m_attributes = parent != null
                ? (IGH_Attributes)new GH_LinkedParamAttributes(this, parent)
                : new GH_FloatingParamAttributes(this);
        }

        // ---- data -----------------------------------------------------------------------------

        /// <summary>Converts a value into T (see GH_Convert); failures are reported on this parameter.</summary>
        protected bool ConvertData(object data, out T result)
        {
            if (GH_Convert.ToParamType(data, out result)) return true;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Data conversion failed from {(data is IGH_Goo g ? g.TypeName : data.GetType().Name)} to {TypeName}");
            return false;
        }

        /// <summary>Puts one value at the given index of a branch (appended when the index is past the end).</summary>
        public void AddVolatileData(GH_Path path, int index, object data)
        {
            ConvertData(data, out var item);
            var branch = m_data.EnsurePath(path);
            if (index >= 0 && index < branch.Count) branch[index] = item;
            else branch.Add(item);
        }

        public void AddVolatileDataList(GH_Path path, IEnumerable list)
        {
            var branch = m_data.EnsurePath(path);
            if (list == null) return;
            foreach (var d in list)
            {
                ConvertData(d, out var item);
                branch.Add(item);
            }
        }

        public void AddVolatileDataTree(IGH_Structure tree)
        {
            if (tree == null) return;
            for (int i = 0; i < tree.PathCount; i++)
                AddVolatileDataList(tree.Paths[i], tree.get_Branch(i));
        }

        public void AddVolatileDataTree(IGH_DataTree tree)
        {
            if (tree == null) return;
            for (int i = 0; i < tree.BranchCount; i++)
                AddVolatileDataList(tree.Paths[i], tree.Branch(i));
        }

        public override void ClearData()
        {
            base.ClearData();
            m_data.Clear();
        }

        /// <summary>
        /// Gathers this parameter's data: the sources' data (converted to T, keeping their paths)
        /// when wired, else whatever CollectVolatileData_Custom supplies.
        /// </summary>
        public override void CollectData()
        {
            Phase = GH_SolutionPhase.Collecting;
            ClearData();
            if (!Locked)
            {
                if (m_sources.Count > 0)
                {
                    // The sources' branches are copied in under their own paths, and no flatten,
                    // graft, simplify or reverse is applied here, unlike Grasshopper, whose
                    // parameters apply these settings to the data they collect.
                    foreach (var src in m_sources)
                    {
                        var tree = src.VolatileData;
                        for (int i = 0; i < tree.PathCount; i++)
                            AddVolatileDataList(tree.Paths[i], tree.get_Branch(i));
                    }
                }
                else CollectVolatileData_Custom();
            }
            Phase = GH_SolutionPhase.Collected;
        }

        /// <summary>Data of an unwired parameter; none by default.</summary>
        protected virtual void CollectVolatileData_Custom() { }

        /// <summary>Parameters do not compute anything; their collected data is their result.</summary>
        public override void ComputeData() => Phase = GH_SolutionPhase.Computed;

        public override void ExpireSolution(bool recompute)
        {
            if (m_owner != null) { m_owner.ExpireSolution(recompute); return; }
            base.ExpireSolution(recompute);
        }

        protected override void ExpireDownStreamObjects()
        {
            foreach (var r in m_recipients.ToList()) TopLevelOf(r).ExpireSolution(false);
        }
    }
}
