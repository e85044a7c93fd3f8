// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: the primitive goo types GH_Number, GH_Integer, GH_String, GH_Boolean and their conversions. Not Grasshopper's code.
using System;
using System.Globalization;

namespace Grasshopper.Kernel.Types
{
    /// <summary>Shared helpers that read plain numbers, texts and booleans out of goo or raw values.</summary>
    internal static class Prim
    {
        public static object Unwrap(object source) => source is IGH_Goo g ? g.ScriptVariable() : source;

        public static bool ToDouble(object source, out double value)
        {
            value = 0;
            var s = Unwrap(source);
            switch (s)
            {
                case double d: value = d; return true;
                case float f: value = f; return true;
                case int i: value = i; return true;
                case long l: value = l; return true;
                case short sh: value = sh; return true;
                case byte b: value = b; return true;
                case decimal m: value = (double)m; return true;
                case bool bo: value = bo ? 1 : 0; return true;
                case Complex c: value = c.Real; return c.Imaginary == 0;
                case Enum e: value = Convert.ToInt64(e); return true;
                case string str:
                    return double.TryParse(str.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                        || double.TryParse(str.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value);
            }
            return false;
        }

        public static bool ToInt(object source, out int value)
        {
            value = 0;
            if (!ToDouble(source, out var d) || double.IsNaN(d) || double.IsInfinity(d)) return false;
            if (d > int.MaxValue || d < int.MinValue) return false;
            value = (int)Math.Round(d, MidpointRounding.AwayFromZero);
            return true;
        }

        public static bool ToBool(object source, out bool value)
        {
            value = false;
            var s = Unwrap(source);
            if (s is bool b) { value = b; return true; }
            if (s is string str)
            {
                switch (str.Trim().ToLowerInvariant())
                {
                    case "true": case "yes": case "y": case "t": case "1": value = true; return true;
                    case "false": case "no": case "n": case "f": case "0": value = false; return true;
                }
                return false;
            }
            if (ToDouble(s, out var d)) { value = d != 0; return true; }
            return false;
        }

        public static string Format(double d) => d.ToString(CultureInfo.InvariantCulture);
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double number) : base(number) { }
        public GH_Number(GH_Number other) : base(other) { }

        public override bool IsValid => !double.IsNaN(m_value) && !double.IsInfinity(m_value);
        public override string TypeName => "Number";
        public override string TypeDescription => "A double precision floating point number";
        public override IGH_Goo Duplicate() => new GH_Number(m_value);
        public override string ToString() => Prim.Format(m_value);

        public override bool CastFrom(object source)
        {
            if (Prim.ToDouble(source, out var d)) { m_value = d; return true; }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            object r = null;
            if (typeof(Q) == typeof(int)) { if (Prim.ToInt(m_value, out var i)) r = i; }
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Number))) r = new GH_Number(m_value);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Integer))) { if (Prim.ToInt(m_value, out var i)) r = new GH_Integer(i); }
            else if (typeof(Q).IsAssignableFrom(typeof(GH_String))) r = new GH_String(ToString());
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Boolean))) r = new GH_Boolean(m_value != 0);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_ComplexNumber))) r = new GH_ComplexNumber(new Complex(m_value, 0));
            else if (typeof(Q) == typeof(bool)) r = m_value != 0;
            else if (typeof(Q) == typeof(string)) r = ToString();
            else if (typeof(Q) == typeof(Complex)) r = new Complex(m_value, 0);
            else return base.CastTo(ref target);
            if (r == null) return false;
            target = (Q)r;
            return true;
        }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int integer) : base(integer) { }
        public GH_Integer(GH_Integer other) : base(other) { }

        public override bool IsValid => true;
        public override string TypeName => "Integer";
        public override string TypeDescription => "A 32-bit signed integer";
        public override IGH_Goo Duplicate() => new GH_Integer(m_value);
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);

        public override bool CastFrom(object source)
        {
            if (Prim.ToInt(source, out var i)) { m_value = i; return true; }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            object r;
            if (typeof(Q) == typeof(double)) r = (double)m_value;
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Integer))) r = new GH_Integer(m_value);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Number))) r = new GH_Number(m_value);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_String))) r = new GH_String(ToString());
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Boolean))) r = new GH_Boolean(m_value != 0);
            else if (typeof(Q) == typeof(bool)) r = m_value != 0;
            else if (typeof(Q) == typeof(string)) r = ToString();
            else return base.CastTo(ref target);
            target = (Q)r;
            return true;
        }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { m_value = string.Empty; }
        public GH_String(string text) : base(text) { }
        public GH_String(GH_String other) : base(other) { }

        public override bool IsValid => m_value != null;
        public override string TypeName => "Text";
        public override string TypeDescription => "A string of characters";
        public override IGH_Goo Duplicate() => new GH_String(m_value);
        public override string ToString() => m_value ?? "<null>";

        /// <summary>Takes text, numbers, booleans, enums and the text of other goo.</summary>
        public override bool CastFrom(object source)
        {
            if (source == null) return false;
            var s = Prim.Unwrap(source);
            if (s == null) return false;
            switch (s)
            {
                case string str: m_value = str; return true;
                case double d: m_value = Prim.Format(d); return true;
                case IFormattable f: m_value = f.ToString(null, CultureInfo.InvariantCulture); return true;
                case bool b: m_value = b ? "True" : "False"; return true;
            }
            if (s is Enum || s.GetType().IsPrimitive) { m_value = s.ToString(); return true; }
            m_value = source is IGH_Goo g ? g.ToString() : s.ToString();
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            object r = null;
            if (typeof(Q).IsAssignableFrom(typeof(GH_String))) r = new GH_String(m_value);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Number))) { if (Prim.ToDouble(m_value, out var d)) r = new GH_Number(d); }
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Integer))) { if (Prim.ToInt(m_value, out var i)) r = new GH_Integer(i); }
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Boolean))) { if (Prim.ToBool(m_value, out var b)) r = new GH_Boolean(b); }
            else if (typeof(Q) == typeof(double)) { if (Prim.ToDouble(m_value, out var d)) r = d; }
            else if (typeof(Q) == typeof(int)) { if (Prim.ToInt(m_value, out var i)) r = i; }
            else if (typeof(Q) == typeof(bool)) { if (Prim.ToBool(m_value, out var b)) r = b; }
            else return base.CastTo(ref target);
            if (r == null) return false;
            target = (Q)r;
            return true;
        }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }
        public GH_Boolean(GH_Boolean other) : base(other) { }

        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "A boolean value (True or False)";
        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
        public override string ToString() => m_value ? "True" : "False";

        public override bool CastFrom(object source)
        {
            if (Prim.ToBool(source, out var b)) { m_value = b; return true; }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            object r;
            if (typeof(Q).IsAssignableFrom(typeof(GH_Boolean))) r = new GH_Boolean(m_value);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Integer))) r = new GH_Integer(m_value ? 1 : 0);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Number))) r = new GH_Number(m_value ? 1 : 0);
            else if (typeof(Q).IsAssignableFrom(typeof(GH_String))) r = new GH_String(ToString());
            else if (typeof(Q) == typeof(int)) r = m_value ? 1 : 0;
            else if (typeof(Q) == typeof(double)) r = m_value ? 1.0 : 0.0;
            else if (typeof(Q) == typeof(string)) r = ToString();
            else return base.CastTo(ref target);
            target = (Q)r;
            return true;
        }
    }
}
