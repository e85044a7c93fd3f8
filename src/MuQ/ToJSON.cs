/*
 * Grasshopper component that encodes one MuQ as a JSON string by converting it to a MuQLite first.
 */
using Grasshopper.Kernel;
using static MuQ.MuQLite;
using System;

namespace MuQ
{
    public class ToJSON : MuQ_Layer_Hidden
    {
        public ToJSON() : base("ToJSON", "", "Encoding MuQ into Json format", GallaVan.Properties.Resources.tojson) { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new P_MuQ());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("JSON", "JSON", "Json String");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MuQ muq = new MuQ();

            // When no MuQ arrives, a null arrives, or the MuQ has no nodes, the component returns
            // without setting its output.
            if (!DA.GetData(0, ref muq) || muq == null || muq.Nodes.Count == 0) return;
            DA.SetData(0, new MuQLite(muq).ToJson());
        }
        public override Guid ComponentGuid => new Guid("bf7e0a77-6898-4413-a690-963504be5060");
    }
}
