/*
 * Parses a JSON string into a MuQ through MuQLite and outputs it. Alongside it goes one text line
 * per collection, listing the levels, edges, flat nodes and nodes of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using MelriTo;
using static MelriTo.GraphNet;
using S = MuQ.MuQLite;
namespace MuQ
{
    public class FromJSON : MuQ_Layer_Hidden
    {
        public FromJSON()
          : base("FromJSON", "", "Create MuQ from Json format string", GallaVan.Properties.Resources.fromjson)
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("JSON", "JSON", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Orginal Size", "S", "Does it scale MuQ to orginal size", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new P_MuQ());
            pManager.Register_StringParam("", "", "", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string json = "";
            bool originalSize = false;
            // Without JSON input the solve returns early and sets neither output.
            if (!DA.GetData(0, ref json)) return;
            DA.GetData(1, ref originalSize);
            // The flag is handed to ToMuQ; the input description says it controls scaling back to
            // the original size.
            var muq = MuQLite.FromJson(json).ToMuQ(originalSize);

            var list = new List<string>();
            list.Add(summary("Levels", muq.Heights));
            list.Add(summary("Edges", muq.Net.Ct));
            list.Add(summary("Nodes", muq.FlatNodes));
            list.Add(summary("RealNodes", muq.Nodes.ToArray()));

            DA.SetDataList(1, list);
            DA.SetData(0, muq);
        }
        /// <summary>
        /// Writes the name, then each item's ToString joined by two spaces: summary("Levels", {0,
        /// 3}) gives "Levels :   0  3".
        /// </summary>
        string summary<T>(string name, IEnumerable<T> q) =>name+" :   "+  string.Join("  ", q.Select(i => i.ToString()));
        public override Guid ComponentGuid
        {
            get { return new Guid("dabe4740-5882-4cae-a27f-9c83a89a6995"); }
        }
    }
}
