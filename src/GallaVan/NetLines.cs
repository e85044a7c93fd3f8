/*
 * Turns a list of lines into a graph over shared point indices. Compute gives each line its
 * endpoint indices at parameters 0 and 1, adds every pairwise crossing, sorts each line's indices
 * by parameter and links neighbours as TCon edges before building the topology through the
 * GraphNet base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Rhino.Collections;
using MuQ;
using static MuQ.GraphNet;

namespace GallaVan
{

    public class NetLines: GraphNet
    {
        private double tol;

        public NetLines(List<Line> lines, double tolerance)
        {
            tol = tolerance;
            LineSet = lines.ToList();
            PointSet = new Point3dList();
            Compute();
        }

        public List<Line> LineSet { get; }

        void Compute()
        {
            _ct = new List<TCon>();
            var p = new Dictionary<int, double>[LineSet.Count];
            for (int i = 0; i < LineSet.Count; i++)
            {
                int sid = IndexOfPoint(PointSet, LineSet[i].From, tol);
                int eid = IndexOfPoint(PointSet, LineSet[i].To, tol);
                p[i] = new Dictionary <int, double> ();
                // A line whose ends snap to one index gets no endpoint entries; adding both would
                // repeat a dictionary key.
                if (sid != eid)
                {
                    p[i].Add(sid, 0);
                    p[i].Add(eid, 1);
                }
            }
            for (int i = 0; i < LineSet.Count - 1; i++)
            for (int j = i + 1; j < LineSet.Count; j++)
                try
                {
                    double a, b;
                    // With finite segments requested, a and b are the normalized parameters on
                    // each line.
                    if (Intersection.LineLine(LineSet[i], LineSet[j], out a, out b, tol, true))
                    {
                        var id = IndexOfPoint(PointSet, LineSet[i].PointAt(a), tol);
                        // The guard keeps the earlier parameter when a crossing snaps to an index
                        // the line already has, such as a shared endpoint.
                        if (!p[i].ContainsKey(id)) p[i].Add(id, a);
                        if (!p[j].ContainsKey(id)) p[j].Add(id, b);
                    }
                }
                catch (Exception)
                {
                }

            for (int i = 0; i < LineSet.Count; i++)
            {
                var dico = p[i];
                List<int> indices = dico.Keys.ToList();
                // Example: endpoints 4 at 0 and 7 at 1 with a crossing 9 at 0.4 sort to 4, 9, 7,
                // giving edges 4–9 and 9–7.
                indices.Sort((a, b) => dico[a].CompareTo(dico[b]));
                for (int k = 0; k < indices.Count - 1; k++)
                {
                    var temp = new TCon(-1, indices[k], indices[k + 1]);
                    // Edges equal under TCon equality are added once, so overlapping lines do not
                    // repeat an edge.
                    if (!_ct.Contains(temp))
                        _ct.Add(temp);
                }
            }

            Sort();
            _topo = C2P(_ct , PointSet.Count);

        }

        public Point3dList PointSet { get; }

    }


}
