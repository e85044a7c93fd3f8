// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: the kernel enumerations (parameter access, exposure, runtime message levels, getter results, loading instructions, solution phase, parameter kind). Not Grasshopper's code.
using System;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item = 0, list = 1, tree = 2 }

    public enum GH_ParamKind { unknown = 0, floating = 1, input = 2, output = 3 }

    /// <summary>Where in the toolbar panel an object is listed; hidden keeps it off the toolbar.</summary>
    [Flags]
    public enum GH_Exposure
    {
        hidden = -1,
        primary = 2,
        secondary = 4,
        tertiary = 8,
        quarternary = 16,
        quinary = 32,
        senary = 64,
        septenary = 128,
        obscure = 65536,
    }

    public enum GH_RuntimeMessageLevel { Blank = 0, Remark = 1, Warning = 10, Error = 20 }

    public enum GH_GetterResult { success = 0, cancel = 1, accept = 2 }

    public enum GH_LoadingInstruction { Proceed = 0, Abort = 1 }

    public enum GH_SolutionPhase { Blank = 0, Collecting = 1, Collected = 2, Computing = 3, Computed = 4, Failed = 5 }
}
