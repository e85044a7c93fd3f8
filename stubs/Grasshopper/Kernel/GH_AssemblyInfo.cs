// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_AssemblyInfo and GH_AssemblyPriority, what a plug-in assembly tells the host when it loads. Not Grasshopper's code.
using System;
using System.Drawing;

namespace Grasshopper.Kernel
{
    /// <summary>Describes a plug-in assembly; the host reads one instance per assembly.</summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => GetType().Assembly.GetName().Name;
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string Version => GetType().Assembly.GetName().Version?.ToString() ?? "";
    }

    /// <summary>Runs before the host loads the assembly's components.</summary>
    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }
}
