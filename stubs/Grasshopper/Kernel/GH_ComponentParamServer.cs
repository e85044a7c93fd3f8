// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_ComponentParamServer, the input and output parameter lists of a component. Not Grasshopper's code.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Attributes;

namespace Grasshopper.Kernel
{
    /// <summary>A component's parameters; enumerating it yields the inputs, then the outputs.</summary>
    public class GH_ComponentParamServer : IEnumerable<IGH_Param>
    {
        private readonly IGH_Component m_owner;

        public GH_ComponentParamServer(IGH_Component owner) { m_owner = owner; }

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public bool RegisterInputParam(IGH_Param param) => Register(param, GH_ParamKind.input, Input, Input.Count);
        public bool RegisterInputParam(IGH_Param param, int index) => Register(param, GH_ParamKind.input, Input, index);
        public bool RegisterOutputParam(IGH_Param param) => Register(param, GH_ParamKind.output, Output, Output.Count);
        public bool RegisterOutputParam(IGH_Param param, int index) => Register(param, GH_ParamKind.output, Output, index);

        private bool Register(IGH_Param param, GH_ParamKind kind, List<IGH_Param> list, int index)
        {
            if (param == null || list.Contains(param)) return false;
            (param as IGH_ParamWiring)?.SetOwner(m_owner, kind);
            list.Insert(System.Math.Max(0, System.Math.Min(index, list.Count)), param);
            // When the component already has its attributes, the new parameter is attached to them.
            if (m_owner is GH_DocumentObject d && d.m_attributesOrNull is IGH_Attributes parent)
                param.Attributes = new GH_LinkedParamAttributes(param, parent);
            return true;
        }


        public int IndexOfInputParam(string name)
        {
            int i = Input.FindIndex(p => p.Name == name);
            return i >= 0 ? i : Input.FindIndex(p => p.NickName == name);
        }

        public int IndexOfOutputParam(string name)
        {
            int i = Output.FindIndex(p => p.Name == name);
            return i >= 0 ? i : Output.FindIndex(p => p.NickName == name);
        }

        public IEnumerator<IGH_Param> GetEnumerator() => Input.Concat(Output).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
