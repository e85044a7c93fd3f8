// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_DocumentObject (identity, icon cache, attributes, context menu helpers, document link) and GH_ActiveObject (locking, runtime messages, expiry). Not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Grasshopper.Kernel
{
    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        private Bitmap m_iconCache;
        internal GH_Document m_document;

        protected GH_DocumentObject(IGH_InstanceDescription tag) : base(tag) { }

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory) { }

        public abstract Guid ComponentGuid { get; }
        public Guid InstanceGuid { get; private set; } = Guid.NewGuid();
        public virtual GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>The object's own icon; derived classes override.</summary>
        protected virtual Bitmap Icon => null;

        /// <summary>The icon as the toolbar shows it, made once from Icon and kept until DestroyIconCache.</summary>
        public Bitmap Icon_24x24
        {
            get
            {
                if (m_iconCache != null) return m_iconCache;
                var icon = Icon;
                if (icon == null) return null;
                m_iconCache = icon.Width == 24 && icon.Height == 24 ? icon : new Bitmap(icon, new Size(24, 24));
                return m_iconCache;
            }
        }

        /// <summary>Drops the cached icon, so the next Icon_24x24 reads Icon again.</summary>
        public void DestroyIconCache() => m_iconCache = null;

        public IGH_Attributes Attributes
        {
            get
            {
                if (m_attributes == null) CreateAttributes();
                return m_attributes;
            }
            set { m_attributes = value; }
        }

        public abstract void CreateAttributes();

        /// <summary>The attributes without creating them.</summary>
        internal IGH_Attributes m_attributesOrNull => m_attributes;

        public virtual GH_Document OnPingDocument() => m_document;

        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }

        public abstract void ExpireSolution(bool recompute);

        /// <summary>Records an undo step under the given name in the owning document (if any).</summary>
        public void RecordUndoEvent(string name) => OnPingDocument()?.RecordUndoEvent(name, this);

        /// <summary>Fills a context menu as the canvas does on right-click: a name header, then the object's own items.</summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            var header = Menu_AppendItem(menu, NickName);
            header.Enabled = false;
            AppendAdditionalMenuItems(menu);
            return true;
        }

        protected virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text) =>
            Menu_AppendItem(menu, text, null, null, true, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click) =>
            Menu_AppendItem(menu, text, click, null, true, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled) =>
            Menu_AppendItem(menu, text, click, null, enabled, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled, bool @checked) =>
            Menu_AppendItem(menu, text, click, null, enabled, @checked);

        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, Image icon) =>
            Menu_AppendItem(menu, text, click, icon, true, false);

        /// <summary>Adds a real menu item; its Click runs the handler.</summary>
        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, Image icon, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked, Image = icon };
            if (click != null) item.Click += click;
            menu?.Items.Add(item);
            return item;
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStripDropDown menu)
        {
            var sep = new ToolStripSeparator();
            menu?.Items.Add(sep);
            return sep;
        }

        public override string ToString() => $"{Name} ({NickName})";
    }

    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages =
            new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();
        private bool m_locked;

        protected GH_ActiveObject(IGH_InstanceDescription tag) : base(tag) { }

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory) { }

        /// <summary>Locked (disabled) objects are not solved and hold no data.</summary>
        public bool Locked
        {
            get { return m_locked; }
            set
            {
                if (m_locked == value) return;
                m_locked = value;
                ExpireSolution(false);
            }
        }

        public GH_SolutionPhase Phase { get; set; } = GH_SolutionPhase.Blank;

        public abstract void CollectData();
        public abstract void ComputeData();

        public virtual void ClearData() => ClearRuntimeMessages();

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            lock (m_messages) m_messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            lock (m_messages) return m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
        }

        public GH_RuntimeMessageLevel RuntimeMessageLevel
        {
            get
            {
                lock (m_messages)
                    return m_messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : m_messages.Max(m => m.Key);
            }
        }

        public void ClearRuntimeMessages()
        {
            lock (m_messages) m_messages.Clear();
        }

        /// <summary>
        /// Clears this object's data, expires everything downstream, and with recompute asks the
        /// owning document for a new solution.
        /// </summary>
        public override void ExpireSolution(bool recompute)
        {
            bool wasSolved = Phase != GH_SolutionPhase.Blank;
            Phase = GH_SolutionPhase.Blank;
            if (wasSolved) ExpireDownStreamObjects();
            if (recompute) OnPingDocument()?.NewSolution(false);
        }

        /// <summary>Expires the top-level objects that receive this object's data.</summary>
        protected virtual void ExpireDownStreamObjects() { }

        /// <summary>The top-level object of a parameter: its component, or the parameter itself when floating.</summary>
        internal static IGH_ActiveObject TopLevelOf(IGH_Param p) =>
            (p is IGH_ParamWiring w && w.OwnerComponent != null) ? (IGH_ActiveObject)w.OwnerComponent : p;
    }
}
