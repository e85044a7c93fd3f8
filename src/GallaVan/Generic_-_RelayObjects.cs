/*
 * Holders that stage a value for a component output, preview it in the viewport, and write it out
 * later. Each relay takes new input through Update, and Preview draws that pending value. Match
 * copies the pending value into a separate exported copy, and ExportData writes that copy to the
 * output index fixed at construction. Calling ExportData before Match therefore outputs the
 * previously matched value, or the type default on first use. The NoPrev forms work the same way
 * but draw nothing and accept any element type.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace GallaVan
{

    internal class Relay<T> : IRelay where T : IGH_PreviewData
    {
        private T value;
        public T data;
        private int position;

        public Relay(int p)
        {
            position = p;
        }

        public void Match()
        {
            data = value;
        }

        public void Preview(GH_PreviewMeshArgs args)
        {
            if (value == null)
                return;
            value.DrawViewportMeshes(args);
        }

        public void Preview(GH_PreviewWireArgs args)
        {
            if (value == null)
                return;
            value.DrawViewportWires(args);
        }

        public void Update(T a)
        {
            value = a;
        }

        public void ExportData(IGH_DataAccess da)
        {
            da.SetData(position, data);
        }
    }

    /// <summary>
    /// The list itself holds the pending items, while the private data list holds the matched
    /// snapshot.
    /// </summary>
    internal class RelayList<T> : List<T>, IRelay where T : IGH_PreviewData
    {
        private readonly int _position;

        public void Update(IEnumerable<T> d)
        {
            // Update replaces all pending items; passing an empty sequence clears the preview.
            Clear();
            AddRange(d);
        }

        private List<T> data = new List<T>();

        public RelayList(int p)
        {
            _position = p;
        }

        public void Preview(GH_PreviewMeshArgs args)
        {
            // Every item is drawn; a null item in the list throws here.
            ForEach(i => i.DrawViewportMeshes(args));
        }

        public void Preview(GH_PreviewWireArgs args)
        {
            ForEach(i => i.DrawViewportWires(args));
        }


        public void ExportData(IGH_DataAccess da)
        {
            da.SetDataList(_position, data);
        }

        /// <summary>
        /// Copies the items into a separate list, so later Updates do not change what is exported
        /// until the next Match.
        /// </summary>
        public void Match()
        {
            data.Clear();
            data.AddRange(this);
        }
    }

    internal class RelayNoPrev<T> : IRelay
    {
        private T value;
        public T data;
        private int position;

        public RelayNoPrev(int p)
        {
            position = p;
        }

        public void Match()
        {
            data = value;
        }

        public void Preview(GH_PreviewMeshArgs args)
        {
        }

        public void Preview(GH_PreviewWireArgs args)
        {
        }

        public void Update(T a)
        {
            value = a;
        }

        public void ExportData(IGH_DataAccess da)
        {
            da.SetData(position, data);
        }
    }

    internal class RelayNoPrevList<T> : List<T>, IRelay
    {
        private int position;

        public void Update(IEnumerable<T> d)
        {
            Clear();
            AddRange(d);
        }

        private List<T> data = new List<T>();

        public RelayNoPrevList(int p)
        {
            position = p;
        }

        public void Preview(GH_PreviewMeshArgs args)
        {
        }

        public void Preview(GH_PreviewWireArgs args)
        {
        }


        public void ExportData(IGH_DataAccess da)
        {
            da.SetDataList(position, data);
        }

        public void Match()
        {
            data.Clear();
            data.AddRange(this);
        }
    }
}
