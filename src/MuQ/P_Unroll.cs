/*
 * Grasshopper parameter that holds G_Unroll values, listed under the Params tab in the secondary
 * section with its own icon. Its preview comes from the base parameter class.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace MuQ
{
    class P_Unroll : GH_Param<G_Unroll>
    {
        public P_Unroll() : base(new GH_InstanceDescription("Unroll Patches", "UnrollMuQ", "Unrolls a MuQ's Patches", GallaVan.Properties.Resources.MuQ, "Params")) { }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return GallaVan.Properties.Resources.unroll_param;
            }
        }
        public override GH_Exposure Exposure { get => GH_Exposure.secondary; }
        /// <summary>
        /// A fixed GUID identifies this parameter type in saved documents.
        /// </summary>
        public override Guid ComponentGuid { get => new Guid("{76C1F143-EA67-4C94-B6D1-3865A366E101}"); }
    }
}
