/*
 * Holds five integer data trees that link patches, edges, frames and nodes, together with the
 * muqarnas they index into. The full constructor stores the given trees as they are, and the other
 * one starts with empty trees and an empty MuQ.
 */
using Grasshopper;
using Grasshopper.Kernel.Data;

namespace GallaVan
{
    public class C_PatchTopo
    {
        public DataTree<int> Patch_Edge;
        public DataTree<int> Patch_Patch;
        public DataTree<int> Edge_Patch;
        public DataTree<int> Frame_Node;
        public DataTree<int> Frame_Edge;
        public MuQ MUQARNAS;
        public C_PatchTopo(DataTree<int> FN, DataTree<int> FE, DataTree<int> EP, DataTree<int> PE, DataTree<int> PP, MuQ muq)
        {
            Patch_Patch = PP;
            Patch_Edge = PE;
            Edge_Patch = EP;
            Frame_Edge = FE;
            Frame_Node = FN;
            MUQARNAS = muq;
        }
        /// <summary>
        /// Starts every tree and the muqarnas empty, so no field is null.
        /// </summary>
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
