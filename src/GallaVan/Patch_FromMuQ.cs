/*
 * Splits an incoming muqarnas into patches by a chosen method and outputs the patches and a
 * blueprint. The method index picks both the component message from tags and the MuQ.RModes value.
 * Each patch is wrapped together with its frame, built from the muqarnas edges, and its position
 * in the list. The muq field is also read by ClippingBox, so preview bounds follow the last input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Display;
using System.Drawing;
using Rhino.Geometry;
using GallaVan.Properties;
using Rhino.Geometry.Collections;

namespace GallaVan
{
    public class Patch_FromMuQ : MuQ_Layer_B
    {
        List<MuQ.MPatch> patches;
        const string rmod = "RegionMode";
        private readonly DisplayMaterial[] mats = new DisplayMaterial[]
        {
            new DisplayMaterial(Color.DimGray, 0.3),
            new DisplayMaterial(Color.Chartreuse, 0.1),
            new DisplayMaterial(Color.BlueViolet, 0.3),
            new DisplayMaterial(Color.Brown, 0.2),
            new DisplayMaterial(Color.Cyan, 0.3),
            new DisplayMaterial(Color.Navy, 0.5)
        };

        /// <summary>
        /// Starts as an empty MuQ so that ClippingBox has a value before the first solve.
        /// </summary>
        MuQ muq=new MuQ();
        /// <summary>
        /// Indexed by the method value 0 to 4; only 0 to 2 are offered as named values on the
        /// input.
        /// </summary>
        string[] tags = new string[] { "Planar", "Topological", "Hybrid", "Odd", "Other" };
        public Patch_FromMuQ() : base("Create Patch", "Patch", "Create a patch set for muqarnas", Resources.Patch)
        {

        }
        public override BoundingBox ClippingBox => muq.BoundingBox;
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            pManager.AddParameter(new P_MuQ());
            // Default 2 is the value named Hybrid below.
            pManager.AddIntegerParameter("Method", "T", "Method Type", GH_ParamAccess.item, 2);
            pManager.AddBooleanParameter("Neat", "", "Neat Surface", GH_ParamAccess.item, false);

            // The cast gives access to AddNamedValue on the Method input.
            var p = pManager[1] as Grasshopper.Kernel.Parameters.Param_Integer;

            p.AddNamedValue("Planar", 0);
            p.AddNamedValue("Topological", 1);
            p.AddNamedValue("Hybrid", 2);

        }
        /// <summary>
        /// Relays 0 and 1 carry the patch list and the blueprint.
        /// </summary>
        readonly RelayList<GH_Patch> R_Patches = new RelayList<GH_Patch>(0);
        readonly RelayNoPrev<GH_PachedMuQ> R_Blue = new RelayNoPrev<GH_PachedMuQ>(1);
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new P_Patch(), "Patch Surface", "P", "Surface Patches for 3 or 4 edge frames", GH_ParamAccess.list);
            pManager.RegisterParam(new P_PachedMuQ(), "BluePrint", "B", "MuQ Blueprint Data", GH_ParamAccess.item);

            Relays = new MuQ_Registry_Component.RelaySet(R_Patches, R_Blue);
        }
        protected override MuQ MuQSolveInstance(IGH_DataAccess DA)
        {
            DA.GetData(0, ref muq);
            // 4 applies only when no method value is read.
            int t = 4;
            DA.GetData(1, ref t);
            bool neat = false;
            DA.GetData(2, ref neat);
            // Out-of-range values become 4, which keeps tags[t] in bounds; for example, 7 gives
            // "Other".
            if (t < 0 || t > 4)
                t = 4;
            Message = tags[t];
            // The integer is cast directly to MuQ.RModes.
            patches = muq.GetPatches((MuQ.RModes)t, neat);

            var edges = muq.GetEdges();

            // n is the patch's position in patches and is passed to each GH_Patch.
            IEnumerable<GH_Patch> p = patches.Select((i, n) => new GH_Patch(i, i.Frame(edges), n));

            R_Patches.Update(p);
            // The blueprint pairs the muqarnas with the same patch list.
            R_Blue.Update(new GH_PachedMuQ(muq, patches));

            return muq;
        }
        public override Guid ComponentGuid => new Guid("{DD734A43-826F-409F-8485-4CBBA39AD44F}");
    }
}
