/*
 * Component output slots that hold two states: a pending value set by Update, and exported data
 * frozen by Match. ExportData sends whatever the last Match copied, so Match must run before
 * export or the previous or default data is written. The previewing variants draw the pending
 * value, so the viewport can show newer data than the output. The list variants are themselves the
 * pending list and copy it into a private list on Match, so a later Update does not change what is
 * exported.
 */
using Grasshopper;
using Grasshopper.Kernel;
using System.Collections.Generic;

namespace MuQ
{
    /// <summary>
    /// Represents a component output that displays data in the scene
    /// </summary>
    class Relay<T> : IRelay where T : IGH_PreviewData
    {
        T value;
        public T data;
        int position;
        public Relay(int p) => position = p;
        /// <summary>
        /// Copies the reference only; the exported object is the same instance that was last passed
        /// to Update.
        /// </summary>
        public void Match() => data = value;
        public void Preview(GH_PreviewMeshArgs args)
        {
            // Before the first Update the value is the default, so nothing is drawn.
            if (value == null) return;
            value.DrawViewportMeshes(args);
        }
        public void Preview(GH_PreviewWireArgs args)
        {
            if (value == null) return;
            value.DrawViewportWires(args);
        }
        public void Update(T a) => value = a;
        public void ExportData(IGH_DataAccess da) => da.SetData(position, data);
    }
    class RelayNoPrev<T> : IRelay
    {
        T value;
        public T data;
        int position;
        public RelayNoPrev(int p) => position = p;
        public void Match() => data = value;
        public void Preview(GH_PreviewMeshArgs args) { }
        public void Preview(GH_PreviewWireArgs args) { }
        public void Update(T a) => value = a;
        public void ExportData(IGH_DataAccess da) => da.SetData(position, data);
    }

    class RelayNoPrevList<T> : List<T>, IRelay
    {
        int position;
        public void Update(IEnumerable<T> d)
        {
            // Update replaces the pending items entirely rather than appending to them.
            Clear();
            AddRange(d);
        }
        List<T> data = new List<T>();
        public RelayNoPrevList(int p) => position = p;
        public void Preview(GH_PreviewMeshArgs args) { }
        public void Preview(GH_PreviewWireArgs args) { }
        public void ExportData(IGH_DataAccess da) => da.SetDataList(position, data);
        public void Match()
        {
            // Clearing first keeps earlier matches from accumulating in the exported list.
            data.Clear();
            data.AddRange(this);
        }
    }
    class RelayList<T> : List<T>, IRelay where T : IGH_PreviewData
    {
        readonly int _position;
        public void Update(IEnumerable<T> d)
        {
            Clear();
            AddRange(d);
        }
        List<T> data = new List<T>();
        public RelayList(int p) => _position = p;

        /// <summary>
        /// Preview draws the pending items, not the matched ones.
        /// </summary>
        public void Preview(GH_PreviewMeshArgs args) => ForEach(i => i.DrawViewportMeshes(args));

        public void Preview(GH_PreviewWireArgs args) => ForEach(i => i.DrawViewportWires(args));


        public void ExportData(IGH_DataAccess da) => da.SetDataList(_position, data);
        public void Match()
        {
            data.Clear();
            data.AddRange(this);
        }
    }
}
