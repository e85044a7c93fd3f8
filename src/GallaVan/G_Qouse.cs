/*
 * Holds a 2D profile curve that runs from (0,0) to (1,1) in the XY plane. The curve can be built
 * from two numbers, a point or another curve. Two numbers become bend amounts in a four-point
 * control curve. A point is looked up in four surfaces loaded from resources, whose heights give a
 * five-point control curve. Casting out only yields a GH_Curve copy.
 */
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Collections;
using Rhino.Runtime;
using Grasshopper.Kernel;
using System.Windows.Forms;
using Eto.Forms;

namespace GallaVan
{
    public sealed class G_Qouse:GH_Goo<Curve>
    {
        /// <summary>
        /// Cache for the four lookup surfaces; it is filled on the first QMatrix access and shared
        /// by every instance.
        /// </summary>
        static Surface[] _qMatrix;
        public G_Qouse() : base() { Value = GhouseAdaptor(0.35, 0.15); }
        public G_Qouse(Curve val) : base() { Value = MuQ.GhouseAdaptor(val); }
        public G_Qouse(double val1, double val2) : base() { Value = GhouseAdaptor(val1, val2); }

        public override bool CastTo<Q>(ref Q target)
        {
            if (!typeof(Q).IsAssignableFrom(typeof(GH_Curve))) return false;

            // A duplicate is handed out, so changes to the cast result do not alter this profile's
            // curve.
            target = (Q)(object)(new GH_Curve(Value.DuplicateCurve()));
            return true;
        }
        public override bool CastFrom(object source)
        {
            if (source is null) return false;
            // A plain number fixes the first value at -0.15. For a positive number the signs
            // differ and the curve is degree 2: 0.5 gives the points (0,0), (0,0.15), (0,0.575),
            // (1,1).
            if (source is GH_Number) { Value = GhouseAdaptor(-0.15, (source as GH_Number).Value); return true; }
            if (source is GH_ComplexNumber) { Value = GhouseAdaptor((source as GH_ComplexNumber).Value.Real, (source as GH_ComplexNumber).Value.Imaginary); return true; }
            if (source is GH_Point) { var a = (source as GH_Point).Value; Value = FromPoint(a); return true; }
            if (source is GH_Curve) { Value = MuQ.GhouseAdaptor((source as GH_Curve).Value); return true; }
            // A colour carries no shape data and yields the default profile.
            if (source is GH_Colour) { Value = GhouseAdaptor(0.35, 0.15); return true; }


            return base.CastFrom(source);
        }

        /// <summary>
        /// Clamps a into the range -1 to 1; t0 and t1 do not affect the result.
        /// </summary>
        static double Limit(double a, double t0, double t1)
        {
            if (a < -1) a = -1;
            if (a > 1) a = 1;
            return a;
        }
        private static Curve GhouseAdaptor(double s0, double s1)
        {
            var a = Limit(s0, -1, 1);
            var b = Limit(s1, -1, 1);
            // Degree 2 is used when the inputs have opposite signs, otherwise degree 3; a zero
            // input therefore gives degree 3. Only the magnitudes are used afterwards.
            int degree = (a * b < 0) ? 2 : 3;

            if (a < 0) a = -a;
            if (b < 0) b = -b;

            // The third point's Y is a plus b times the remaining gap (1 - a). With a=0.35 and
            // b=0.15 that is 0.65*0.15+0.35 = 0.4475, so it never falls below a.
            return Curve.CreateControlPointCurve(new Point3d[] {
                new Point3d(0, 0, 0),
                new Point3d(0, a, 0),
                new Point3d(0, (1 - a) * b + a, 0),
                new Point3d(1, 1, 0)},degree);
        }

        static Curve FromPoint(Point3d pt)
        {
          

            var a = pt.X;
            var b = pt.Y;

            var degree = 2;
            // X and Y serve as surface parameters, and each surface's Z at that spot, halved,
            // becomes one control coordinate.
            var m0 = QMatrix[0].PointAt(a, b).Z / 2;
            var m1 = QMatrix[1].PointAt(a, b).Z / 2;
            var q0 = QMatrix[2].PointAt(a, b).Z / 2;
            var q1 = QMatrix[3].PointAt(a, b).Z / 2;

            var H = new double[] { m0, m1, q0, q1 };
            

            return Curve.CreateControlPointCurve(new Point3d[] {
                new Point3d(0, 0, 0),
                new Point3d(0, H[0], 0),            new Point3d(0,H[1], 0),
                new Point3d(H[2], H[3], 0),
                new Point3d(1, 1, 0)},degree);
        }



        /// <summary>
        /// MemberwiseClone is shallow, so the copy refers to the same Curve object.
        /// </summary>
        public override IGH_Goo Duplicate() => MemberwiseClone() as IGH_Goo;
        public override string ToString() => $"Qouse ProfileXC: " + string.Join("   ", Value.ToNurbsCurve().Points.Select(i => i.Location).Select(i => i.X +","+ i.Y));
        public override bool IsValid => Value != null;
        public override string TypeDescription => "Represents a Qouse profile";
        public override string TypeName => "Qouse Profile";


        /// <summary>
        /// Each entry is null when its resource does not deserialize to a Surface, because of the
        /// "as" cast.
        /// </summary>
        static Surface[] QMatrix => _qMatrix is null ? _qMatrix = new Surface[] { (CommonObject.FromJSON(Properties.Resources.QY0) as Surface), (CommonObject.FromJSON(Properties.Resources.QY1) as Surface), (CommonObject.FromJSON(Properties.Resources.QX2) as Surface), (CommonObject.FromJSON(Properties.Resources.QY2) as Surface) } : _qMatrix;


    }


}
