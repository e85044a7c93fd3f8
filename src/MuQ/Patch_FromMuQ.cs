/*
 * Turns a muqarnas into a set of surface patches and a blueprint that pairs the muqarnas with
 * those patches. The method input is clamped to 0–4 and picks the mode shown as the component
 * message. The muqarnas produces patches for that mode, and the patches are sorted, framed from
 * the muqarnas edges and numbered in sorted order. The incoming muqarnas is kept in a field so the
 * preview clipping box follows the last solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;

namespace MuQ
{
    public class Patch_FromMuQ : MuQ_Layer_B
    {
        MuQ muq = new MuQ();
        const string rmod = "RegionMode";
        /// <summary>
        /// The field starts as an empty MuQ and is replaced on each solve, so the box reflects the
        /// last input.
        /// </summary>
        public override BoundingBox ClippingBox => muq.BoundingBox;

        readonly DisplayMaterial[] mats = new[]
        {
          new DisplayMaterial(Color.DimGray, 0.3),
          new DisplayMaterial(Color.Chartreuse, 0.1),
          new DisplayMaterial(Color.BlueViolet, 0.3),
          new DisplayMaterial(Color.Brown, 0.2),
          new DisplayMaterial(Color.Cyan, 0.3),
          new DisplayMaterial(Color.Navy, 0.5),
        };

        /// <summary>
        /// Indexed directly by the method integer, so it needs five entries to cover the clamped
        /// range 0–4.
        /// </summary>
        string[] tags = new[]
        {
          "Planar",
          "Topological",
          "Hybrid",
          "Odd",
          "Other"
        };

        List<MuQ.MPatch> patches;

        readonly RelayList<GH_Patch> R_Patches = new RelayList<GH_Patch>(0);
        readonly RelayNoPrev<GH_PachedMuQ> R_Blue = new RelayNoPrev<GH_PachedMuQ>(1);


        public Patch_FromMuQ() : base("Create Patch", "Patch", "Create a patch set for muqarnas", GallaVan.Properties.Resources.b_PatchfromFrame_Muq)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new P_MuQ());
            pManager.AddIntegerParameter("Method", "T", "Method Type", GH_ParamAccess.item, (int)MuQ.RModes.Hybrid);
            pManager.AddBooleanParameter("Neat", "", "Neat Surface", GH_ParamAccess.item, false);
            var a = pManager[1] as Grasshopper.Kernel.Parameters.Param_Integer;
            a.AddNamedValue("Planar", (int)MuQ.RModes.Planar);
            a.AddNamedValue("Topological", (int)MuQ.RModes.Topological);
            a.AddNamedValue("Hybrid", (int)MuQ.RModes.Hybrid);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new P_Patch(), "Patch Surface", "P", "Surface Patches for 3 or 4 edge frames", GH_ParamAccess.list);
            pManager.RegisterParam(new P_PachedMuQ(), "BluePrint", "B", "MuQ Blueprint Data", GH_ParamAccess.item);
            Relays = new MuQ_Registry_Component.RelaySet(R_Patches, R_Blue);
        }

        protected override MuQ MuQSolveInstance(IGH_DataAccess DA)
        {
            DA.GetData(0, ref muq);
            var rangeMode = 4;
            DA.GetData(1, ref rangeMode);
            var neatBoundary = false;
            DA.GetData(2, ref neatBoundary);
            // Values outside 0–4 fall back to 4, which shows Other. The same integer is cast to
            // RModes, so any value in range reaches GetPatches even if it is not one of the three
            // named values.
            if (rangeMode < 0 || rangeMode > 4) rangeMode = 4;
            Message = tags[rangeMode];
            patches = muq.GetPatches((MuQ.RModes)rangeMode, neatBoundary);
            // Sorting before numbering means the index n given to each GH_Patch, and the order in
            // the blueprint, follow the sorted order rather than the order GetPatches returned.
            patches.Sort();
            var edges = muq.GetEdges();
            // Each patch is framed against the one edge set from GetEdges, which is fetched once
            // for all patches.
            var tmp = patches.Select((i, n) => new GH_Patch(i, i.Frame(edges), n));
            R_Patches.Update(tmp);
            R_Blue.Update(new GH_PachedMuQ(muq, patches));
            return muq;
        }

        public override Guid ComponentGuid => new Guid("{DD734A43-826F-409F-8485-4CBBA39AD44F}");


    }
}
