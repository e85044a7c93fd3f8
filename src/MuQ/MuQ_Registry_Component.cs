/*
 * Base for components whose solving is gated by the Auth entry at index CLayer and whose outputs
 * flow through a RelaySet. SolveInstance is sealed and calls EnsureAuth and then Pass. Pass runs
 * the subclass's MuQSolveInstance and, for controller components, checks the shared Bonus count
 * and the button state before consuming one bonus and calling Inject or Burn. It then matches and
 * exports every relay. Viewport previews are also drawn through the relays, so a subclass only
 * needs to fill them during its solve.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

namespace MuQ
{
    public abstract class MuQ_Registry_Component : MuQ_Component
    {
        public RelaySet Relays;
        protected AttButt ATR;
        public abstract int CLayer { get; }

        private readonly P_MuQ pm = new P_MuQ();
        private readonly GH_Path gp = new GH_Path(0);
        public string ButName = "Commit";

        public MuQ_Registry_Component(string name, string nickname, string des, int sub, Bitmap icon) : base(
            name, nickname, des, sub, icon)
        {
        }


        public bool IsController => Auth[CLayer].Control;
        public bool IsFeatured => Auth[CLayer].Feature;
        public AuthAccess Access => Auth[CLayer].Access;

        public int Bonus => MuQ_Component.Bonus;

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Reset!", (o, e) => ResetAuth());
        }

        protected abstract MuQ MuQSolveInstance(IGH_DataAccess DA);

        protected sealed override void SolveInstance(IGH_DataAccess DA)
        {
            EnsureAuth();
            Pass(DA);
        }





        protected void Pass(IGH_DataAccess DA)
        {
            // With no access, the subclass solve never runs and nothing is exported.
            if(Access == AuthAccess.No) {Relays.Clear();return;}
            var muq = MuQSolveInstance(DA);
            if (IsController)
            {
                // A controller with no Bonus left returns before Match and ExportData, so its
                // outputs are not set at all.
                if (!(Bonus >0)) return;
                // While the button is not activated, the relays export their current data without
                // being matched.
                if (!Activated) { Relays.ExportData(DA); return;}
                // Bonus is read through MuQ_Component, so one count is shared and each activated
                // controller solve uses up one unit.
                MuQ_Component.Bonus--;
                // With Inject access, a MuQLite JSON of this solve's result is passed to Inject;
                // any other access level calls Burn instead.
                if(Access == AuthAccess.Inject)
                Inject(new MuQLite(muq).ToJson(), false);
                else
                    Burn();
            }
            // Match runs before ExportData on every path that reaches the end.
            Relays.Match();
            Relays.ExportData(DA);
        }



        public override void RemovedFromDocument(GH_Document document)
        {
            base.RemovedFromDocument(document);
            ExpireAuth();
        }


        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {

            // Previews are skipped for locked components and when there is no access; otherwise
            // the material depends on whether the component is selected.
            if (Locked || Access == AuthAccess.No ) return;
                Relays.Preview(new GH_PreviewMeshArgs(args.Viewport, args.Display,
                    Attributes.Selected ? args.ShadeMaterial_Selected : args.ShadeMaterial, args.MeshingParameters));
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {

            if (Locked || Access == AuthAccess.No ) return;
            Relays.Preview(new GH_PreviewWireArgs(args.Viewport, args.Display,
                Attributes.Selected ? args.WireColour_Selected : args.WireColour, args.DefaultCurveThickness));
        }


        public override void CreateAttributes()
        {
            m_attributes = new AttButt(this);
            // ATR keeps a typed handle to the AttButt, and Activated reads ATR.Activate, so it
            // depends on CreateAttributes having run.
            ATR = m_attributes as AttButt;
        }

        public virtual bool Activated => ATR.Activate;
        public bool Live { get; set; }

        /// <summary>
        /// RelaySet forwards each call to every relay in the order given to its constructor.
        /// </summary>
        public class RelaySet
        {
            private bool clear;
            private readonly List<IRelay> _relays;

            public RelaySet(params IRelay[] relays)
            {

                _relays = new List<IRelay>(relays);
            }

            public object Count => _relays.Count;

            public void ExportData(IGH_DataAccess DA)
            {
                _relays.ForEach(i => i.ExportData(DA));
            }

            public void Clear()
            {
                // This only sets the flag; the relays themselves are not touched here.
                clear = true;
            }

            public void Match()
            {
                _relays.ForEach(i => i.Match());
            }

            public void Preview(GH_PreviewWireArgs tr)
            {
                _relays.ForEach(i => i.Preview(tr));
            }

            public void Preview(GH_PreviewMeshArgs tr)
            {
                _relays.ForEach(i => i.Preview(tr));
            }
        }
    }
}
