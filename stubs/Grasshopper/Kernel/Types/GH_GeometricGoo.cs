// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: geometric goo (IGH_GeometricGoo, GH_GeometricGoo<T>) and the bake interface. Not Grasshopper's code.
using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        IGH_GeometricGoo DuplicateGeometry();
    }

    /// <summary>Goo with geometry: knows its bounding box and can copy its geometry.</summary>
    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo() { }
        protected GH_GeometricGoo(T internal_data) : base(internal_data) { }

        public abstract BoundingBox Boundingbox { get; }
        public abstract IGH_GeometricGoo DuplicateGeometry();
        public override IGH_Goo Duplicate() => DuplicateGeometry();
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>Data that can add itself to a Rhino document.</summary>
    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, ref Guid obj_guid);
    }
}
