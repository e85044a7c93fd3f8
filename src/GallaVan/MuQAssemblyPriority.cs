/*
 * Runs before the components load, gives the "MuQ" toolbar category its icon, and then lets
 * loading continue.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Geometry;
using Rhino;
using Rhino.Geometry;

namespace GallaVan
{
    public class MuQAssemblyPriority : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            Instances.ComponentServer.AddCategoryIcon("MuQ", Properties.Resources.muq16);
            return GH_LoadingInstruction.Proceed;
        }
    }
}
