// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_Convert (data conversions between raw values and goo) and the conversion rules parameters and data access use. Not Grasshopper's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public static class GH_Convert
    {
        /// <summary>Wraps a raw value into the goo type that carries it (goo passes through; null for unknown types).</summary>
        public static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo g: return g;
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case int i: return new GH_Integer(i);
                case short s: return new GH_Integer(s);
                case long l when l >= int.MinValue && l <= int.MaxValue: return new GH_Integer((int)l);
                case long l: return new GH_Number(l);
                case bool b: return new GH_Boolean(b);
                case string str: return new GH_String(str);
                case Color c: return new GH_Colour(c);
                case Complex cx: return new GH_ComplexNumber(cx);
                case Point3d p: return new GH_Point(p);
                case Rhino.Geometry.Point pt: return new GH_Point(pt.Location);
                case Vector3d v: return new GH_Vector(v);
                case Line ln: return new GH_Line(ln);
                case Plane pl: return new GH_Plane(pl);
                case Transform x: return new GH_Transform(x);
                case Polyline poly: return new GH_Curve(poly.ToPolylineCurve());
                case Curve crv: return new GH_Curve(crv);
                case Brep brep: return brep.Surfaces.Count() == 1 ? (IGH_Goo)new GH_Surface(brep) : new GH_Brep(brep);
                case Surface srf: return new GH_Surface(srf);
                case Enum e: return new GH_String(e.ToString());
            }
            return null;
        }

        /// <summary>Makes a surface from geometry that is not a surface itself: a brep, a surface, or 2 to 4 edge curves.</summary>
        public static bool ToGHSurface_Secondary(object data, ref GH_Surface target)
        {
            var brep = SecondaryBrep(data);
            if (brep == null) return false;
            target = new GH_Surface(brep);
            return true;
        }

        /// <summary>Makes a brep from geometry that is not a brep itself: a surface, or 2 to 4 edge curves.</summary>
        public static bool ToGHBrep_Secondary(object data, ref GH_Brep target)
        {
            var brep = SecondaryBrep(data);
            if (brep == null) return false;
            target = new GH_Brep(brep);
            return true;
        }

        private static Brep SecondaryBrep(object data)
        {
            var raw = data is IGH_Goo g ? g.ScriptVariable() : data;
            switch (raw)
            {
                case Brep b: return b;
                case Surface s: return s.ToBrep();
                case Curve c: return c.IsClosed ? Brep.CreateEdgeSurface(c.DuplicateSegments()) : null;
                case IEnumerable e:
                    var curves = e.Cast<object>().Select(o => (o is IGH_Goo cg ? cg.ScriptVariable() : o) as Curve).ToList();
                    if (curves.Count < 2 || curves.Count > 4 || curves.Any(c => c == null)) return null;
                    return Brep.CreateEdgeSurface(curves);
            }
            return null;
        }

        internal static bool CanCreate(Type t) =>
            !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null;

        /// <summary>
        /// Converts a value into a parameter's goo type T: as is when it already is a T, else through
        /// a new T's CastFrom (of the value, then of its goo wrapping), else the goo's CastTo.
        /// </summary>
        internal static bool ToParamType<T>(object data, out T result) where T : class, IGH_Goo
        {
            result = null;
            if (data == null) return true;
            if (data is T same) { result = same; return true; }

            var goo = data as IGH_Goo ?? ToGoo(data);
            if (CanCreate(typeof(T)))
            {
                var inst = (T)Activator.CreateInstance(typeof(T));
                if (inst.CastFrom(data)) { result = inst; return true; }
                if (goo != null && !ReferenceEquals(goo, data))
                {
                    if (goo is T gt) { result = gt; return true; }
                    inst = (T)Activator.CreateInstance(typeof(T));
                    if (inst.CastFrom(goo)) { result = inst; return true; }
                }
            }
            else if (goo is T gt2) { result = gt2; return true; }

            if (data is IGH_Goo src)
            {
                T cast = null;
                if (src.CastTo(ref cast) && cast != null) { result = cast; return true; }
            }

            if (typeof(T).IsAssignableFrom(typeof(GH_ObjectWrapper)))
            {
                result = (T)(object)new GH_ObjectWrapper(data is IGH_Goo g2 ? g2.ScriptVariable() : data);
                return true;
            }
            return false;
        }

        /// <summary>Converts an item (normally goo) into the type a component asks for.</summary>
        internal static bool ToTarget<Q>(object item, out Q result)
        {
            result = default(Q);
            if (item == null) return false;
            if (item is Q same) { result = same; return true; }
            var goo = item as IGH_Goo;
            if (goo != null)
            {
                Q cast = default(Q);
                if (goo.CastTo(ref cast) && cast != null) { result = cast; return true; }
            }
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(Q)) && CanCreate(typeof(Q)))
            {
                var inst = (IGH_Goo)Activator.CreateInstance(typeof(Q));
                if (inst.CastFrom(item)) { result = (Q)inst; return true; }
                if (goo != null)
                {
                    inst = (IGH_Goo)Activator.CreateInstance(typeof(Q));
                    if (inst.CastFrom(goo.ScriptVariable())) { result = (Q)inst; return true; }
                }
            }
            var raw = goo != null ? goo.ScriptVariable() : item;
            if (raw is Q r) { result = r; return true; }
            if (raw != null && !ReferenceEquals(raw, item))
            {
                var wrapped = ToGoo(raw);
                if (wrapped != null && !ReferenceEquals(wrapped, goo))
                {
                    Q c2 = default(Q);
                    if (wrapped.CastTo(ref c2) && c2 != null) { result = c2; return true; }
                }
            }
            return false;
        }
    }
}
