// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_Component, the base of every component (parameter registration, solving with iterations, preview, bake, stored values, menus). Not Grasshopper's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public abstract partial class GH_Component : GH_ActiveObject, IGH_Component
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            PostConstructor();
        }

        /// <summary>Registers the inputs and outputs, then makes the canvas attributes.</summary>
        private void PostConstructor()
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
            CreateAttributes();
        }

        public GH_ComponentParamServer Params { get; }

        /// <summary>Short text shown under the component on the canvas.</summary>
        public string Message { get; set; }

        public bool Hidden { get; set; }

        public virtual bool IsPreviewCapable => Params.Output.Any(p => p is IGH_PreviewObject po && po.IsPreviewCapable);

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }

        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        // ---- solving ------------------------------------------------------------------------

        /// <summary>Each input parameter gathers its data (from its sources, else its persistent data).</summary>
        public override void CollectData()
        {
            Phase = GH_SolutionPhase.Collecting;
            foreach (var p in Params.Input) p.CollectData();
            Phase = GH_SolutionPhase.Collected;
        }

        /// <summary>
        /// Solves the component: clears its outputs, then BeforeSolveInstance, SolveInstance once per
        /// iteration (longest-list matching over item inputs, one branch per iteration for list
        /// inputs, the whole tree for tree inputs), then AfterSolveInstance. When a required input
        /// has no data, SolveInstance is skipped with a warning.
        /// </summary>
        public override void ComputeData()
        {
            Phase = GH_SolutionPhase.Computing;
            ClearData();
            if (Locked) { Phase = GH_SolutionPhase.Computed; return; }

            var missing = Params.Input.Where(p => !p.Optional && p.VolatileDataCount == 0).ToList();
            foreach (var p in missing)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {p.NickName} failed to collect data");

            bool failed = false;
            try
            {
                BeforeSolveInstance();
                if (missing.Count == 0)
                {
                    var plan = new GH_IterationPlan(this);
                    for (int i = 0; i < plan.Count; i++)
                    {
                        try { SolveInstance(new GH_DataAccess(this, plan, i)); }
                        catch (Exception ex)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
                            failed = true;
                        }
                    }
                }
                AfterSolveInstance();
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
                failed = true;
            }
            foreach (var p in Params.Output) p.Phase = GH_SolutionPhase.Computed;
            Phase = failed ? GH_SolutionPhase.Failed : GH_SolutionPhase.Computed;
        }

        /// <summary>Empties the outputs and the runtime messages.</summary>
        public override void ClearData()
        {
            base.ClearData();
            foreach (var p in Params.Output) p.ClearData();
        }

        public override void ExpireSolution(bool recompute)
        {
            foreach (var p in Params.Output) p.Phase = GH_SolutionPhase.Blank;
            base.ExpireSolution(recompute);
        }

        protected override void ExpireDownStreamObjects()
        {
            foreach (var p in Params.Output)
                foreach (var r in p.Recipients.ToList())
                    TopLevelOf(r).ExpireSolution(false);
        }

        // ---- stored values --------------------------------------------------------------------

        public bool GetValue(string name, bool defaultvalue) => m_values.TryGetValue(name, out var v) && v is bool b ? b : defaultvalue;
        public int GetValue(string name, int defaultvalue) => m_values.TryGetValue(name, out var v) && v is int i ? i : defaultvalue;
        public double GetValue(string name, double defaultvalue) => m_values.TryGetValue(name, out var v) && v is double d ? d : defaultvalue;
        public string GetValue(string name, string defaultvalue) => m_values.TryGetValue(name, out var v) && v is string s ? s : defaultvalue;

        public void SetValue(string name, bool value) => m_values[name] = value;
        public void SetValue(string name, int value) => m_values[name] = value;
        public void SetValue(string name, double value) => m_values[name] = value;
        public void SetValue(string name, string value) => m_values[name] = value;

        // ---- menus ----------------------------------------------------------------------------

        protected override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Preview", (s, e) => { Hidden = !Hidden; }, IsPreviewCapable, !Hidden);
            Menu_AppendItem(menu, "Enabled", (s, e) => { Locked = !Locked; ExpireSolution(true); }, true, !Locked);
            Menu_AppendSeparator(menu);
            AppendAdditionalComponentMenuItems(menu);
        }

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        // ---- preview and bake -----------------------------------------------------------------

        /// <summary>The union of the output data's boxes.</summary>
        public virtual BoundingBox ClippingBox
        {
            get
            {
                var box = BoundingBox.Empty;
                foreach (var p in Params.Output.OfType<IGH_PreviewObject>()) box.Union(p.ClippingBox);
                return box;
            }
        }

        /// <summary>Draws the wires of every previewable output item.</summary>
        public virtual void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (Hidden || Locked) return;
            var colour = (m_attributes?.Selected ?? false) ? args.WireColour_Selected : args.WireColour;
            var wargs = new GH_PreviewWireArgs(args.Viewport, args.Display, colour, args.DefaultCurveThickness);
            foreach (var p in Params.Output)
            {
                if (p is IGH_PreviewObject po && po.Hidden) continue;
                foreach (var g in p.VolatileData.AllData(true).OfType<IGH_PreviewData>()) g.DrawViewportWires(wargs);
            }
        }

        /// <summary>Draws the shaded meshes of every previewable output item.</summary>
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (Hidden || Locked) return;
            var mat = (m_attributes?.Selected ?? false) ? args.ShadeMaterial_Selected : args.ShadeMaterial;
            var margs = new GH_PreviewMeshArgs(args.Viewport, args.Display, mat, args.MeshingParameters);
            foreach (var p in Params.Output)
            {
                if (p is IGH_PreviewObject po && po.Hidden) continue;
                foreach (var g in p.VolatileData.AllData(true).OfType<IGH_PreviewData>()) g.DrawViewportMeshes(margs);
            }
        }

        /// <summary>Adds every bakeable output item to the Rhino document and collects the new ids.</summary>
        public virtual void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) => BakeGeometry(doc, null, obj_ids);

        public virtual void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            if (doc == null) return;
            foreach (var p in Params.Output)
                foreach (var g in p.VolatileData.AllData(true).OfType<IGH_BakeAwareData>())
                {
                    var id = Guid.Empty;
                    if (g.BakeGeometry(doc, att ?? new ObjectAttributes(), ref id)) obj_ids?.Add(id);
                }
        }
    }
}
