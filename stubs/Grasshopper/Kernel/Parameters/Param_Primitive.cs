// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: the primitive parameters Param_Number, Param_Integer (with named values), Param_String, Param_Boolean, Param_Colour and Param_GenericObject. Not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>A persistent parameter with no interactive prompt (the host has no UI to pick with here).</summary>
    public abstract class GH_PlainPersistentParam<T> : GH_PersistentParam<T> where T : class, IGH_Goo
    {
        /// <summary>
        /// All params built on this class share the Params / Primitive category and subcategory,
        /// whatever their type.
        /// </summary>
        protected GH_PlainPersistentParam(string name, string nickname, string description)
            : base(new GH_InstanceDescription(name, nickname, description, "Params", "Primitive")) { }

        /// <summary>
        /// Both prompts return cancel without asking, so the Set One and Set Multiple menu items
        /// end with no new value; Grasshopper's Param_Number, Param_Integer, Param_String and the
        /// like open an input prompt here.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;
    }

    public class Param_Number : GH_PlainPersistentParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers") { }
        public override Guid ComponentGuid => new Guid("fb23e531-d8c4-4a27-82bc-2b271f50b632");
    }

    public class Param_Integer : GH_PlainPersistentParam<GH_Integer>
    {
        private readonly List<KeyValuePair<string, int>> m_named = new List<KeyValuePair<string, int>>();

        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers") { }
        public override Guid ComponentGuid => new Guid("4e1c71c5-2904-484e-976b-34300b23502a");

        /// <summary>Names a value; the named values are offered in the context menu.</summary>
        public void AddNamedValue(string name, int value) => m_named.Add(new KeyValuePair<string, int>(name, value));



        /// <summary>Each named value becomes a checked menu item that sets the persistent value.</summary>
        protected override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            if (m_named.Count == 0) return;
            Menu_AppendSeparator(menu);
            var current = PersistentData.AllData(true).Select(g => (int?)g.Value).FirstOrDefault();
            foreach (var nv in m_named)
            {
                var v = nv.Value;
                Menu_AppendItem(menu, nv.Key, (s, e) =>
                {
                    RecordUndoEvent("Set: " + nv.Key);
                    SetPersistentData(v);
                    ExpireSolution(true);
                }, SourceCount == 0, current == v);
            }
        }
    }

    public class Param_String : GH_PlainPersistentParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments") { }
        public override Guid ComponentGuid => new Guid("592496ff-6b6c-419d-973c-a8ec2222484f");
    }

    public class Param_Boolean : GH_PlainPersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values") { }
        public override Guid ComponentGuid => new Guid("27851e43-6e93-4b01-b156-99e7fe59b960");
    }

    public class Param_Colour : GH_PlainPersistentParam<GH_Colour>
    {
        public Param_Colour() : base("Colour", "Col", "Contains a collection of RGB colours") { }
        public override Guid ComponentGuid => new Guid("200f44c5-c0c2-4f6f-8089-337ec024e876");
    }

    public class Param_GenericObject : GH_PlainPersistentParam<IGH_Goo>
    {
        public Param_GenericObject() : base("Generic Data", "Gen", "Contains a collection of generic data") { }
        public override Guid ComponentGuid => new Guid("a7dffd88-eaf6-43f5-87b6-07e296266f4f");
    }
}
