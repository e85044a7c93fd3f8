/*
 * Builds a MuQ model from a JSON string and outputs it together with a text summary. The JSON is
 * parsed by MuQLite.FromJson, and ToMuQ then turns it into the model, honouring the size flag.
 * Four summary lines are built from the model's levels, edges, flat nodes and real nodes. If no
 * JSON text arrives, the solve exits before either output is set.
 */
using Grasshopper.Kernel;
using Microsoft.Win32;
using MuQ;
using MuQ.GraphNet;
using Newtonsoft.Json;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using _eto = Eto;

namespace GallaVan
{
    public class FromJSON : MuQ_Layer_Hidden
    {
        /// <summary>
        /// Initializes a new instance of the FromJSON class.
        /// </summary>
        public FromJSON()
              : base("FromJSON", "", "Create MuQ from Json format string", Properties.Resources.MuQ_JSON)
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("JSON", "JSON", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Orginal Size", "S", "Does it scale MuQ to orginal size", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new P_MuQ());
            pManager.Register_StringParam("", "", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string js = "";
            bool scale = false;

            // GetData returns false when the JSON input holds no item, so nothing is parsed and
            // both outputs stay empty.
            if (!DA.GetData(0, ref js))
                return;
            // The size flag is optional; it keeps its registered default of false when not
            // supplied.
            DA.GetData(1, ref scale);

            var mq = MuQLite.FromJson(js);
            var m = mq.ToMuQ(scale);

            var summary = new List<string>();
            summary.Add(modeler("Levels", m.Heights));
            summary.Add(modeler("Edges", m.Net.Ct));
            summary.Add(modeler("Nodes", m.FlatNodes));
            summary.Add(modeler("RealNodes", m.Nodes.ToArray()));

            DA.SetDataList(1, summary);
            DA.SetData(0, m);
        }

        /// <summary>
        /// Joins a label with the ToString of each item. For example, ("Levels", {3, 5}) gives
        /// "Levels :   3  5", and an empty sequence gives just "Levels :   ".
        /// </summary>
        string modeler<T>(string name, IEnumerable<T> q)
            => name + " :   " + string.Join("  ", q.Select(i => i.ToString()));

        public override Guid ComponentGuid => new Guid("dabe4740-5882-4cae-a27f-9c83a89a6995");
    }
}
