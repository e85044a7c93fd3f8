/*
 * Wraps a MuQ together with a list of MPatch so they travel as one Grasshopper value. The value
 * draws each patch face as shaded geometry using the viewport's current material, and its clipping
 * box comes from the MuQ's own bounding box. It counts as valid only when both the MuQ and the
 * patch list are set, so the constructor that takes only a MuQ yields an invalid value. Downstream
 * it can only become a GH_MuQ, which carries the MuQ without the patches.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System.Collections.Generic;
using System.Linq;
using static MuQ.MuQ;

namespace MuQ
{
    class GH_PachedMuQ : GH_Goo<MuQ>, IGH_PreviewData
    {
        public List<MPatch> Patches;

        public GH_PachedMuQ(MuQ m, List<MPatch> patches)
        {
            Value = m;
            Patches = patches;
        }
        public GH_PachedMuQ(MuQ m)
        {
            Value = m;
        }
        public GH_PachedMuQ()
        {
            Value = new MuQ();
        }
        public GH_PachedMuQ(MuQ muq, List<GH_Patch> patches)
        {
            Value = muq;
            // Only the MPatch held in each GH_Patch is kept; the index and frame curve of each
            // GH_Patch are dropped.
            Patches = patches.Select(i => i.data).ToList();
        }
        /// <summary>
        /// This is a shallow copy, so the copy and the original share the same Patches list and
        /// MuQ.
        /// </summary>
        public override IGH_Goo Duplicate() => MemberwiseClone() as IGH_Goo;

        public override string ToString() => "BluePrint of a Muqarnas ";
        public override bool IsValid { get => Value != null && Patches != null; }
        public override string TypeName { get => "Muq BluePrint"; }
        public override string TypeDescription { get => "Data used for feeding into Unroll component"; }

        public override bool CastTo<TQ>(ref TQ target)
        {
            // The target type must be able to hold a GH_MuQ; for any other type the cast reports
            // failure and leaves target unchanged.
            if (!typeof(TQ).IsAssignableFrom(typeof(GH_MuQ)))
                return false;
            object ptr = new GH_MuQ(Value);
            target = (TQ)ptr;
            return true;
        }
        public void DrawViewportWires(GH_PreviewWireArgs args) { }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            Patches.ForEach(i => args.Pipeline.DrawBrepShaded(i.Face, args.Material));
        }
        public Rhino.Geometry.BoundingBox ClippingBox => Value.BoundingBox;
    }

}
