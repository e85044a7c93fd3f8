/*
 * Presents one MPatch as a Grasshopper surface, built from the patch face, and adds an index and a
 * frame curve. Plane, chain and mode are read from the wrapped MPatch. Patches sort by a weight
 * computed once at construction.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;
using MuQ;
using MelriTo;
using static MuQ.MuQ;
using static MelriTo.GraphNet;
using System.Linq;

namespace MuQ
{
    public class GH_Patch : GH_Surface, IComparable
    {
        public Plane PLANE => data.Plane;
        public List<TCon> Chain => data.HyperChain;
        public PatchModes MODE => data.Mode;
        public int Index;
        private double Weight = 0;
        public MPatch data;
        public Curve Frame;
        public GH_Patch() : base() { }
        public GH_Patch(MPatch m, Curve frame, int index) : base(m.Face)
        {
            Index = index;
            Frame = frame;
            data = m;
            // The weight is the mean Id of the chain entries; for ids 2, 4 and 9 it is 5. An empty
            // chain makes Average throw InvalidOperationException.
            Weight = Chain.Average(i => i.Id);
        }
        public override IGH_Goo Duplicate() => MemberwiseClone() as IGH_Goo;
        /// <summary>
        /// Sorting a list of patches therefore orders them by mean chain id, lowest first.
        /// </summary>
        public int CompareTo(GH_Patch other) => Weight.CompareTo(other.Weight);
        public override string ToString() => data == null ? "Null Patch" :
            (IsValid ? $"{MODE} Patch" : "Null Patch") + " <" + string.Join("|", Chain.Select(i => i.Id)) + ">  " + data.Treg;

        public int CompareTo(object obj)
        {
            if (this == null) return 1;
            // A null or a non-GH_Patch argument returns -1, so it sorts as greater than this
            // patch.
            GH_Patch other = obj as GH_Patch;
            if (other != null && this != null)
                return CompareTo(other);
            else
                return -1;
        }
        public override bool IsValid { get => Value != null; }
        public override string TypeName => "Patch";
        public override string TypeDescription
            => "Unrolling Data, cast-able to Curve and Surface";

        public override bool CastTo<TQ>(ref TQ target)
        {
            object ptr;
            // The checks run in order and the first target type that can hold the candidate wins.
            // Point gives the plane origin, Plane gives the plane, Integer gives Index, and Curve
            // gives Frame. Every other type falls back to the surface casts of GH_Surface.
            if (typeof(TQ).IsAssignableFrom(typeof(GH_Point)))
                ptr = new GH_Point(PLANE.Origin);
            else if (typeof(TQ).IsAssignableFrom(typeof(GH_Plane)))
                ptr = new GH_Plane(PLANE);
            else if (typeof(TQ).IsAssignableFrom(typeof(GH_Integer)))
                ptr = new GH_Integer(Index);
            else if (typeof(TQ).IsAssignableFrom(typeof(GH_Curve)))
                ptr = new GH_Curve(Frame);
            else return base.CastTo(ref target);

            target = (TQ)ptr;
            return target != null;
        }
    }
}
