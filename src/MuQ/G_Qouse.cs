/*
 * Holds a profile curve as Grasshopper data; profiles built here from numbers or a point run
 * through control points from (0,0,0) to (1,1,0). Two numbers go through GhouseAdaptor, a point
 * goes through four stored surfaces in FromPoint, and a curve goes to an outside adaptor; CastFrom
 * picks among these by the incoming data's type. Casting out yields a copy of the curve as a
 * GH_Curve.
 */
using MelriTo;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Linq;

namespace MuQ
{
    public sealed class G_Qouse : GH_Goo<Curve>
    {
        /// <summary>
        /// With no input the profile uses 0.35 and 0.15, the same values a colour cast gives.
        /// </summary>
        public G_Qouse() => Value = GhouseAdaptor(0.35, 0.15);
        public G_Qouse(Curve val) => Value = MuQ.GhouseAdaptor(val);
        public G_Qouse(double val1, double val2) => Value = GhouseAdaptor(val1, val2);

        public override bool CastTo<Q>(ref Q target)
        {
            // Only targets that can hold a GH_Curve are filled; the curve is duplicated so the
            // target does not share this instance's curve.
            if (!typeof(Q).IsAssignableFrom(typeof(GH_Curve))) return false;
            target = (Q)(object)new GH_Curve(Value.DuplicateCurve());
            return true;
        }

        public override bool CastFrom(object source)
        {
            if (source is null) return false;
            // A single number becomes the second value, with -0.15 fixed as the first. For 0.5 the
            // signs differ, so the profile has degree 2, x = 0.15 and a third point at y = 0.85 *
            // 0.5 + 0.15 = 0.575.
            if (source is GH_Number num) { Value = GhouseAdaptor(-0.15, num.Value); return true; }
            // The real and imaginary parts are used as the two values.
            if (source is GH_ComplexNumber Cnum) { Value = GhouseAdaptor(Cnum.Value.Real, Cnum.Value.Imaginary); return true; }
            if (source is GH_Point pto) { Point3d loc = pto.Value; Value = FromPoint(loc); return true; }
            // The text auth adds a MuqAuthInfo object to the active canvas document, and the cast
            // still reports failure, so no profile is set.
            if (source is GH_String str) { if (str.Value == "auth") Grasshopper.Instances.ActiveCanvas.Document.AddObject(new MuqAuthInfo(), false); return false; }
            if (source is GH_Curve crv) { Value = MuQ.GhouseAdaptor(crv.Value); return true; }
            // Types not listed fall through to the base cast; a colour gives the default profile.
            if (!(source is GH_Colour)) return base.CastFrom(source);
            Value = G_Qouse.GhouseAdaptor(0.35, 0.15); return true;

        }

        /// <summary>
        /// Clamps a to the range -1 to 1.
        /// </summary>
        static double Limit(double a, double t0, double t1) { if (a < -1) a = -1; else if (a > 1) a = 1; return a; }

        /// <summary>
        /// The degree is 2 when the two values have opposite signs and 3 otherwise, after which
        /// only their sizes count. Control points go from the origin up the y axis to (0, x) and
        /// (0, (1 - x) * y + x) and end at (1, 1). For 0.35 and 0.15 the product is positive,
        /// giving degree 3 and a third point at y = 0.65 * 0.15 + 0.35 = 0.4475.
        /// </summary>
        static Curve GhouseAdaptor(double s0, double s1)
        {
            var x = Limit(s0, -1, 1);
            var y = Limit(s1, -1, 1);
            var b = (x * y < 0) ? 2 : 3;
            if (x < 0) x = -x;
            if (y < 0) y = -y;
            return Curve.CreateControlPointCurve(
                new Point3d[] { new Point3d(0, 0, 0), new Point3d(0, x, 0), new Point3d(0, (1 - x) * y + x, 0), new Point3d(1, 1, 0) },
                b);
        }

        static Surface[] _qMatrix;

        /// <summary>
        /// Loads the four surfaces from embedded JSON on first use and keeps them in _qMatrix for
        /// later reads. A resource that does not parse as a Surface leaves null in its slot.
        /// </summary>
        static Surface[] QMatrix
        {
            get
            {
                var tmp = _qMatrix;
                if (tmp is null)
                {
                    tmp = new Surface[]{
                        CommonObject.FromJSON(new JsonParser(GallaVan.Properties.Resources.QY0)) as Surface,
                        CommonObject.FromJSON(new JsonParser(GallaVan.Properties.Resources.QY1)) as Surface,
                        CommonObject.FromJSON(new JsonParser(GallaVan.Properties.Resources.QX2)) as Surface,
                        CommonObject.FromJSON(new JsonParser(GallaVan.Properties.Resources.QY2)) as Surface,
                    };
                    _qMatrix = tmp;
                }
                return tmp;
            }
        }

        static Curve FromPoint(Point3d pt)
        {
            double x = pt.X;
            double y = pt.Y;
            const int b = 2;
            // Each surface is evaluated with the point's x and y as surface parameters, and half
            // of the resulting height becomes one coordinate: the first two are y values on the
            // axis, the last two the x and y of the fourth of five control points.
            double[] pos = QMatrix.Select(i => i.PointAt(x, y).Z / 2).ToArray();
            return Curve.CreateControlPointCurve(
                new Point3d[] {new Point3d(0, 0, 0), new Point3d(0, pos[0], 0), new Point3d(0, pos[1], 0),
                                new Point3d(pos[2], pos[3],0), new Point3d(1, 1, 0)}, b);
        }

        public override IGH_Goo Duplicate()
        {
            // MemberwiseClone is a shallow copy, so the duplicate refers to the same Curve object.
            return MemberwiseClone() as IGH_Goo;
        }

        /// <summary>
        /// Lists each control point of the curve's NURBS form as x,y, separated by three spaces.
        /// </summary>
        public override string ToString() => "Qouse ProfileXC: " + string.Join("   ", this.Value.ToNurbsCurve().Points.Select(i => i.Location).Select(i => i.X.ToString() + "," + i.Y.ToString()));

        public override bool IsValid
        {
            get { return Value != null; }
        }

        public override string TypeDescription
        {
            get { return "Represents a Qouse profile"; }
        }

        public override string TypeName
        {
            get { return "Qouse Profile"; }
        }
    }
}
