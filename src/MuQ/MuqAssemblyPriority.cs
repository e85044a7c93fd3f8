/*
 * Registers the MuQ ribbon category icon before components load, then lets loading proceed
 * normally.
 */
using static Grasshopper.Instances;
using Grasshopper.Kernel;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using GallaVan.Properties;

namespace MuQ
{
    public class MuQAssemblyPriority : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            ComponentServer.AddCategoryIcon("MuQ", Resources.muq16);
            return GH_LoadingInstruction.Proceed;
        }
    }
}
