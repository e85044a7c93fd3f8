/*
 * Wraps a curve together with its TCon, exposing the connection's level mode and id.
 */
using Grasshopper.Kernel.Types;
using MuQ.GraphNet;
using Rhino.Geometry;
using System;

namespace GallaVan
{
    public class G_Edge : GH_Curve
    {
        public TCon Connection;

        public G_Edge(Curve c, TCon t) : base(c) { Connection = t; }

        public LevelModes Mode => Connection.LevelMode;
        public int Index => Connection.Id;
    }
}
