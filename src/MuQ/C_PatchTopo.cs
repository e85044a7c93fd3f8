/*
 * Holds the integer DataTree relations of a muqarnas patch network (patch-edge, patch-patch,
 * edge-patch, frame-node and frame-edge) together with the MuQ they describe. One constructor
 * stores the given trees by reference. The other starts every tree empty with a new MuQ.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using System.Security.Cryptography;
using static MuQ.P_Patch;
using System.Security.AccessControl;

namespace MuQ
{
    public class C_PatchTopo
    {
        public DataTree<int> Patch_Edge, Patch_Patch, Edge_Patch, Frame_Node, Frame_Edge  ;
        public MuQ MUQARNAS;
        /// <summary>
        /// The parameter order (FN, FE, EP, PE, PP) differs from the field order, so callers must
        /// pass the trees by position. The trees are shared, not copied.
        /// </summary>
        public C_PatchTopo(DataTree<int> FN, DataTree<int> FE, DataTree<int> EP, DataTree<int> PE, DataTree<int> PP, MuQ muq)
        {
            Patch_Patch = PP;
            Patch_Edge = PE;
            Edge_Patch = EP;
            Frame_Edge = FE;
            Frame_Node = FN;
            MUQARNAS = muq;
        }
        public C_PatchTopo()
        {
            Patch_Patch = new DataTree<int>();
            Patch_Edge = new DataTree<int>();
            Edge_Patch = new DataTree<int>();
            Frame_Edge = new DataTree<int>();
            Frame_Node = new DataTree<int>();
            MUQARNAS = new MuQ();
        }
    }
}
