// Stand-in for Grasshopper (the Rhino plug-in host), which no registry serves: GH_Colour, Complex and GH_ComplexNumber, and GH_ObjectWrapper for values of any other type. Not Grasshopper's code.
using System;
using System.Drawing;
using System.Globalization;

namespace Grasshopper.Kernel.Types
{
    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour() { m_value = Color.Black; }
        public GH_Colour(Color colour) : base(colour) { }
        public GH_Colour(GH_Colour other) : base(other) { }

        public override bool IsValid => true;
        public override string TypeName => "Colour";
        public override string TypeDescription => "An ARGB colour";
        public override IGH_Goo Duplicate() => new GH_Colour(m_value);
        public override string ToString() => $"{m_value.A},{m_value.R},{m_value.G},{m_value.B}";

        /// <summary>Takes colours, packed ARGB integers, "r,g,b" / "a,r,g,b" texts and colour names.</summary>
        public override bool CastFrom(object source)
        {
            var s = Prim.Unwrap(source);
            switch (s)
            {
                case Color c: m_value = c; return true;
                case int i: m_value = Color.FromArgb(i); return true;
                case string str:
                    var parts = str.Split(',');
                    if (parts.Length == 3 || parts.Length == 4)
                    {
                        var v = new int[parts.Length];
                        for (int k = 0; k < parts.Length; k++)
                            if (!int.TryParse(parts[k].Trim(), out v[k]) || v[k] < 0 || v[k] > 255) return false;
                        m_value = parts.Length == 3 ? Color.FromArgb(v[0], v[1], v[2]) : Color.FromArgb(v[0], v[1], v[2], v[3]);
                        return true;
                    }
                    var named = Color.FromName(str.Trim());
                    if (named.IsKnownColor) { m_value = named; return true; }
                    return false;
            }
            return false;
        }
    }

    /// <summary>A complex number (Real + i·Imaginary).</summary>
    public struct Complex
    {
        public Complex(double real, double imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }

        public double Real { get; set; }
        public double Imaginary { get; set; }

        public override string ToString()
        {
            var r = Real.ToString(CultureInfo.InvariantCulture);
            if (Imaginary == 0) return r;
            var i = Math.Abs(Imaginary).ToString(CultureInfo.InvariantCulture);
            return r + (Imaginary < 0 ? " - " : " + ") + i + "i";
        }
    }

    public class GH_ComplexNumber : GH_Goo<Complex>
    {
        public GH_ComplexNumber() { }
        public GH_ComplexNumber(Complex value) : base(value) { }
        public GH_ComplexNumber(double real, double imaginary) : base(new Complex(real, imaginary)) { }

        public override bool IsValid => !double.IsNaN(m_value.Real) && !double.IsNaN(m_value.Imaginary);
        public override string TypeName => "Complex";
        public override string TypeDescription => "A complex number";
        public override IGH_Goo Duplicate() => new GH_ComplexNumber(m_value);
        public override string ToString() => m_value.ToString();

        /// <summary>Takes complex numbers, plain numbers (imaginary part 0) and "a,b" texts.</summary>
        public override bool CastFrom(object source)
        {
            var s = Prim.Unwrap(source);
            if (s is Complex c) { m_value = c; return true; }
            if (s is string str && str.Contains(","))
            {
                var parts = str.Split(',');
                if (parts.Length == 2 && Prim.ToDouble(parts[0], out var re) && Prim.ToDouble(parts[1], out var im))
                {
                    m_value = new Complex(re, im);
                    return true;
                }
                return false;
            }
            if (Prim.ToDouble(s, out var d)) { m_value = new Complex(d, 0); return true; }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GH_Number)) && m_value.Imaginary == 0)
            {
                target = (Q)(object)new GH_Number(m_value.Real);
                return true;
            }
            if (typeof(Q) == typeof(double) && m_value.Imaginary == 0)
            {
                target = (Q)(object)m_value.Real;
                return true;
            }
            return base.CastTo(ref target);
        }
    }

    /// <summary>Carries a value of a type that no other goo knows.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object value) : base(value) { }

        public override bool IsValid => m_value != null;
        public override string TypeName => m_value == null ? "Null" : m_value.GetType().Name;
        public override string TypeDescription => "A wrapped " + TypeName;
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
        public override string ToString() => m_value?.ToString() ?? "<null>";

        public override bool CastFrom(object source)
        {
            m_value = source is IGH_Goo g ? g.ScriptVariable() : source;
            return true;
        }
    }
}
