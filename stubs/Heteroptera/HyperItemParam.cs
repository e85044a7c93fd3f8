// Stand-in for the Heteroptera Grasshopper library, which no registry serves: the parameter that
// carries hyperindex goo, as Level Decompose registers it for its PIT and CIT outputs.
// Not Heteroptera's code.
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Heteroptera
{
    public class HyperItemParam : GH_Param<IGH_Goo>
    {
        public HyperItemParam()
            : base(new GH_InstanceDescription("Hyperindex", "HI", "Nodes addressed by path and index", "Params", "Primitive"))
        {
        }

        public override Guid ComponentGuid => new Guid("5d0f8a52-3c1e-4b7a-9e64-2f7d1c9b8a31");
    }
}
