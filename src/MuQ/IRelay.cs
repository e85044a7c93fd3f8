/*
 * Output slot that previews pending data and exports only what the last Match copied.
 */
using Grasshopper;
using Grasshopper.Kernel;

namespace MuQ
{
    public interface IRelay
    {
        void Preview(GH_PreviewMeshArgs args);
        void Preview(GH_PreviewWireArgs args);
        void ExportData(IGH_DataAccess da);
        void Match();
    }
}
