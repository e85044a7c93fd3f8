/*
 * Wraps a MuQ value as Grasshopper data, with casting, duplication, a summary string and a
 * viewport preview. The preview draws each edge with a colour chosen by its level mode or its
 * first node's level. Edges are computed at first use and cached on the wrapper.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using MelriTo;
using static MelriTo.GraphNet;

namespace MuQ
{
    public sealed class GH_MuQ : GH_Goo<MuQ>, IGH_PreviewData
    {
        public GH_MuQ()
        {
            // A new empty MuQ, so Value is never null after this constructor.
            Value = new MuQ();
        }
        public GH_MuQ(MuQ val)
        {
            Value = val;
        }

        public override bool IsValid
        {
            get
            {
                return Value != null;
            }
        }
        public override string TypeDescription
        {
            get
            {
                return "DataPack of a uniform muqarnas";
            }
        }
        public override string TypeName
        {
            get
            {
                return GallaVan.Properties.Resources.MuQ;
            }
        }

        public override IGH_Goo Duplicate()
        {
            // The new wrapper starts without a cached edge list and rebuilds it on first use.
            return new GH_MuQ(Value.Duplicate());
        }

        public override string ToString()
        {
            return "MuQ Data with " + m_value.Nodes.Count.ToString() + " Nodes and " + m_value.Net.Ct.Count.ToString() + " Connections";
        }

        public override bool CastFrom(object source)
        {
            if (source is MuQ)
            {
                this.Value = (MuQ)source;
                return true;
            }
            return false;
        }
        public override bool CastTo<TQ>(ref TQ target)
        {
            // Succeeds when TQ is MuQ or any type it can be assigned to, such as object.
            if (typeof(TQ).IsAssignableFrom(typeof(MuQ)))
            {
                object ptr = this.Value;
                target = (TQ)ptr;
                return true;
            }
            return false;
        }
        #region fields
        List<G_Edge> _Edges;
        #endregion
        #region properties
        public List<G_Edge> Edges
        {
            // Built from Value on first access and reused by every later draw.
            get { return _Edges ?? (_Edges = Value.GetEdges()); }
        }

        #endregion
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // Nets with fewer than three connections are not drawn.
            if (Value.Net.Ct.Count < 3) return;
            var all = args.Pipeline;
            var colors = C_MuqPrev.GetColorTable(Value.Heights);
            if (Edges == null)
            {
                return;
            }

            for (int i = 0; i < Edges.Count; i++)
            {
                var item = Edges[i];
                try
                {
                    if (item == null || !item.IsValid)
                    {
                        continue;
                    }
                    var line = item.Value;
                    Color colr;
                    switch (item.Mode)
                    {
                        case LevelModes.I:
                            colr = Color.DarkSeaGreen;
                            break;
                        case LevelModes.Flat:
                            colr = Color.DarkGreen;
                            break;
                        default:
                            colr = colors[item.Connection.NodeA.Level];
                            break;
                    }
                    all.DrawCurve(line, colr);
                }
                catch (Exception)
                {
                    continue;
                }
            }
        }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
        }
        public BoundingBox ClippingBox
        {
            // The preview box encloses every point of the MuQ.
            get { return new BoundingBox(Value.Points); }
        }
    }
}
