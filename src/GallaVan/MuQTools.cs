/*
 * Helpers that reshape nested lists into Grasshopper data trees with one branch per outer index.
 * They can also replace values with their rank among the distinct sorted keys.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using MuQ.GraphNet;
using Rhino;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using static System.Linq.Enumerable;
using static System.Linq.Queryable;

namespace GallaVan
{
    public static class MuQTools
    {
        public static DataTree<Q> To<Q>(List<List<Q>> m)
        {
            DataTree<Q> tree = new DataTree<Q>();
            for (int i = 0; i < m.Count; i++)
            {
                tree.AddRange(m[i], new GH_Path(i));
            }
            return tree;
        }
        public static DataTree<W> To<Q, W>(List<List<Q>> m, Func<Q,W> func)
        {
            DataTree<W> tree = new DataTree<W>();
            for (int i = 0; i < m.Count; i++)
            {
                tree.AddRange(m[i].Select(func), new GH_Path(i));
            }
            return tree;
        }

        /// <summary>
        /// Returns, for each element, the position of its key among the distinct ascending keys
        /// given back in m. For example, keys 5, 2, 5 give m = 2, 5 and the result 1, 0, 1.
        /// </summary>
        public static List<int> Indexer<T, Q>(List<T> kk, Func<T, Q> f, out List<Q> m)
        {
            var lst = kk.Select(f).ToList();
            var ls = lst.Distinct().OrderBy(i => i).ToList();
            m = ls;
            return lst.Select(i => ls.IndexOf(i)).ToList();
        }
    }
}
