/*
 * Builds a graph from straight lines: end points and crossings are merged into PointSet under the
 * tolerance, each line is cut at the points found on it, and each piece between neighbouring
 * points becomes one connection. Compute records per line the points on it with their parameters,
 * adds every pairwise crossing, then orders each line's points by parameter and hands the
 * connections to the GraphNet base through _ct, Sort and C2P.
 */
using MelriTo;
using Grasshopper;
using Rhino.Collections;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using static Grasshopper.Instances;

namespace MuQ
{
    public class NetLines : GraphNet
    {
        public List<Line> LineSet { get; }
        public Point3dList PointSet { get; }
        double tol;

        public NetLines(List<Line> lines, double tolerance)
        {
            tol = tolerance;
            LineSet = lines.ToList();
            PointSet = new Point3dList();
            Compute();
        }

        void Compute()
        {
            _ct = new List<TCon>();

            // positions[k] maps a point index to where that point sits along line k, from 0 at
            // From to 1 at To; each key appears once per line.
            Dictionary<int, double>[] positions = new Dictionary<int, double>[LineSet.Count];
            int k = 0;
            while (k < LineSet.Count)
            {
                int ia = IndexOfPoint(PointSet, LineSet[k].From, tol);
                int ib = IndexOfPoint(PointSet, LineSet[k].To, tol);
                positions[k] = new Dictionary<int, double>();
                // A line whose two ends merge into one point starts with no entries.
                if (ia == ib) { k++; continue; }
                positions[k].Add(ia, 0);
                positions[k].Add(ib, 1);
                k++;
            }

            for (int i = 0; i < LineSet.Count - 1; i++) for (int j = i + 1; j < LineSet.Count; j++)
                {
                    try
                    {
                        // With finite segments only crossings within both lines count; a and b are
                        // each line's parameter at the crossing. A pair that throws is skipped.
                        if (Rhino.Geometry.Intersect.Intersection.LineLine(LineSet[i], LineSet[j], out double a, out double b, this.tol, true))
                        {
                            int crossing = IndexOfPoint(PointSet, LineSet[i].PointAt(a), tol);
                            // ContainsKey keeps a crossing that lands on a point already on the
                            // line, such as a shared end, from being added twice, which
                            // Dictionary.Add would reject with an exception.
                            if (!positions[i].ContainsKey(crossing)) positions[i].Add(crossing, a);
                            if (!positions[j].ContainsKey(crossing)) positions[j].Add(crossing, b);
                        }
                    }
                    catch (System.Exception) { }
                }

            for (int i = 0; i < LineSet.Count; i++)
            {
                Dictionary<int, double> dico = positions[i];
                List<int> lkeys = dico.Keys.ToList();
                // Ordering keys by parameter lays the points out along the line. Ends id 0 at 0
                // and id 1 at 1 with a crossing id 4 at 0.3 give keys 0, 4, 1 and connections 0 to
                // 4 and 4 to 1.
                lkeys.Sort((a, b) => { return dico[a].CompareTo(dico[b]); });
                for (int j = 0; j < lkeys.Count - 1; j++)
                {
                    TCon candidate = new TCon(-1, lkeys[j], lkeys[j + 1]);
                    // A candidate equal, by TCon's own equality, to one already in _ct is not
                    // added again.
                    if (!_ct.Contains(candidate)) _ct.Add(candidate);
                }
            }
            // Sort is called once _ct is complete and before C2P builds the topology for
            // PointSet.Count points.
            Sort();
            _topo = C2P(_ct, PointSet.Count);
        }
    }
}
