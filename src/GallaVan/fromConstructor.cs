/*
 * Declares the IRelay contract and two enums. IRelay covers wire and mesh preview, exporting to a
 * component's data access, and a Match step. The enums are the unroll approach and an access
 * level.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using MuQ;
using MuQ.GraphNet;
using Rhino.Geometry;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Grasshopper.Kernel.Special;
using System.Windows.Forms.Integration;
using Grasshopper.GUI;
using Grasshopper.Kernel.Attributes;
using Rhino.Geometry.Intersect;
using System.Runtime;
using System.Runtime.ExceptionServices;
using GallaVan.Properties;
using Rhino;
using Rhino.Commands;

namespace GallaVan
{
    public interface IRelay
    {
        void Preview(Grasshopper.Kernel.GH_PreviewMeshArgs args);
        void Preview(Grasshopper.Kernel.GH_PreviewWireArgs args);
        void ExportData(IGH_DataAccess da);
        void Match();
    }

    /// <summary>
    /// G_Unroll's ToString shows Normal as a blank mark, while the other three values each get a
    /// symbol.
    /// </summary>
    public enum UnroleApproach
    {
        Flat,
        Normal,
        Revising,
        Failed
    }

    public enum AuthAccess
    {
        No,
        Control,
        Full,
        Inject
    }
}
