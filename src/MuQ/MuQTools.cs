/*
 * Small helpers that turn nested lists into Grasshopper data trees, one branch {i} per outer
 * index, and that index items by their distinct keys.
 */
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MuQ
{
    public static class MuQTools
    {

        public static DataTree<Q> To<Q>(List<List<Q>> m)
        {
            var t = new DataTree<Q>();
            for (int i = 0; i < m.Count; i++) t.AddRange(m[i], new GH_Path(i));
            return t;
        }
        public static DataTree<W> To<Q, W>(List<List<Q>> m, Func<Q, W> func)
        {
            var t = new DataTree<W>();
            for (int i = 0; i < m.Count; i++) t.AddRange(m[i].Select(func), new GH_Path(i));
            return t;
        }

        /// <summary>
        /// Maps each item to the position of its key in the sorted distinct keys, returned through
        /// m. For example, keys [5, 2, 5] give m = [2, 5] and the result [1, 0, 1].
        /// </summary>
        public static List<int> Indexer<T, Q>(List<T> items, Func<T, Q> f, out List<Q> m)
        {
            var keys = items.Select(f).ToList();
            var distinct = keys.Distinct().OrderBy(i => i).ToList();
            m = distinct;
            return keys.Select(i => distinct.IndexOf(i)).ToList();
        }



    }
}
