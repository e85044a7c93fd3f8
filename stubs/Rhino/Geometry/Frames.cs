// Stand-in for RhinoCommon (Rhino's SDK), which no registry serves: Interval, BoundingBox, Plane
// and Transform value types, computed exactly. Not Rhino's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum PlaneFitResult { Success, Inclined, Failure }

    public struct Interval : IEquatable<Interval>
    {
        public double T0 { get; set; }
        public double T1 { get; set; }

        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double Length => T1 - T0;
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => 0.5 * (T0 + T1);
        public bool IsIncreasing => T0 < T1;
        /// <summary>
        /// Infinite ends count as valid here, but RhinoCommon's check also rejects infinite values.
        /// </summary>
        public bool IsValid => !double.IsNaN(T0) && !double.IsNaN(T1) && T0 != RhinoMath.UnsetValue && T1 != RhinoMath.UnsetValue;

        /// <summary>Parameter at a normalised position: 0 gives T0, 1 gives T1.</summary>
        public double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);
        /// <summary>Normalised position of a parameter: T0 gives 0, T1 gives 1.</summary>
        public double NormalizedParameterAt(double t) => T1 == T0 ? 0.0 : (t - T0) / (T1 - T0);

        public static bool operator ==(Interval a, Interval b) => a.T0 == b.T0 && a.T1 == b.T1;
        public static bool operator !=(Interval a, Interval b) => !(a == b);
        public bool Equals(Interval other) => this == other;
        public override bool Equals(object obj) => obj is Interval i && this == i;
        public override int GetHashCode() => T0.GetHashCode() ^ (T1.GetHashCode() * 397);
        public override string ToString() => FormattableString.Invariant($"{T0},{T1}");
    }

    public struct BoundingBox
    {
        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        { Min = new Point3d(minX, minY, minZ); Max = new Point3d(maxX, maxY, maxZ); }
        public BoundingBox(IEnumerable<Point3d> points)
        {
            var b = Empty;
            if (points != null) foreach (var p in points) b.Union(p);
            Min = b.Min; Max = b.Max;
        }

        /// <summary>An invalid box (Min above Max) that any union replaces.</summary>
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Vector3d Diagonal => Max - Min;
        public Point3d Center => new Point3d(0.5 * (Min.X + Max.X), 0.5 * (Min.Y + Max.Y), 0.5 * (Min.Z + Max.Z));

        public void Union(Point3d p)
        {
            if (!p.IsValid) return;
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Union(other.Min);
            Union(other.Max);
        }

        public static BoundingBox Union(BoundingBox a, BoundingBox b) { a.Union(b); return a; }

        public bool Contains(Point3d p) => IsValid && p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;

        public override string ToString() => $"{Min} - {Max}";
    }

    /// <summary>An orthonormal frame: origin and three unit axes (Z = X × Y).</summary>
    public struct Plane
    {
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public Vector3d Normal => ZAxis;

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            var x = Vector3d.Unit(xDirection);
            var z = Vector3d.Unit(Vector3d.CrossProduct(x, yDirection));
            Origin = origin; XAxis = x; ZAxis = z; YAxis = Vector3d.CrossProduct(z, x);
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            var z = Vector3d.Unit(normal);
            var x = Vector3d.CrossProduct(Vector3d.ZAxis, z);
            if (x.Length < 1e-12) x = Vector3d.XAxis;
            x.Unitize();
            Origin = origin; ZAxis = z; XAxis = x; YAxis = Vector3d.CrossProduct(z, x);
        }

        public Plane(Plane other) { this = other; }

        public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis };

        /// <summary>
        /// Only the origin and the lengths of X and Y are checked here, so axes that are not
        /// perpendicular still pass, and Z is never looked at; RhinoCommon's check also requires
        /// the three axes to form a right-handed orthonormal frame.
        /// </summary>
        public bool IsValid => Origin.IsValid && Math.Abs(XAxis.Length - 1) < 1e-9 && Math.Abs(YAxis.Length - 1) < 1e-9;

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
        public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;

        public bool ClosestParameter(Point3d testPoint, out double s, out double t)
        {
            var d = testPoint - Origin;
            s = d * XAxis; t = d * YAxis;
            return true;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            ClosestParameter(testPoint, out var s, out var t);
            return PointAt(s, t);
        }

        public double DistanceTo(Point3d testPoint) => (testPoint - Origin) * ZAxis;

        /// <summary>Rotates the axes about the origin, right-handed around the given axis.</summary>
        public bool Rotate(double angle, Vector3d axis)
        {
            if (axis.Length <= 0) return false;
            var r = Geometry.Transform.Rotation(angle, axis, Origin);
            var x = XAxis; x.Transform(r);
            var y = YAxis; y.Transform(r);
            var z = ZAxis; z.Transform(r);
            XAxis = Vector3d.Unit(x); YAxis = Vector3d.Unit(y); ZAxis = Vector3d.Unit(z);
            return true;
        }

        /// <summary>Swaps X and Y and reverses Z.</summary>
        public void Flip()
        {
            var x = XAxis;
            XAxis = YAxis; YAxis = x; ZAxis = -ZAxis;
        }

        public bool Transform(Transform xform)
        {
            var o = xform * Origin;
            var px = xform * (Origin + XAxis);
            var py = xform * (Origin + YAxis);
            this = new Plane(o, px - o, py - o);
            return true;
        }

        /// <summary>Least-squares plane through the points: centroid origin, normal along the smallest spread.</summary>
        public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane)
        {
            plane = WorldXY;
            var pts = points?.ToList() ?? new List<Point3d>();
            if (pts.Count < 2) return PlaneFitResult.Failure;
            double cx = pts.Average(p => p.X), cy = pts.Average(p => p.Y), cz = pts.Average(p => p.Z);
            var c = new Point3d(cx, cy, cz);
            var m = new double[3, 3];
            foreach (var p in pts)
            {
                var d = new[] { p.X - cx, p.Y - cy, p.Z - cz };
                for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) m[i, j] += d[i] * d[j];
            }
            JacobiEigen(m, out var values, out var vectors);
            int min = 0;
            for (int i = 1; i < 3; i++) if (values[i] < values[min]) min = i;
            int max = 0;
            for (int i = 1; i < 3; i++) if (values[i] > values[max]) max = i;
            var n = new Vector3d(vectors[0, min], vectors[1, min], vectors[2, min]);
            var x = new Vector3d(vectors[0, max], vectors[1, max], vectors[2, max]);
            if (n.Length < 1e-12) return PlaneFitResult.Failure;
            if (min == max) x = Vector3d.CrossProduct(Vector3d.ZAxis, n);
            if (x.Length < 1e-12) x = Vector3d.XAxis;
            plane = new Plane(c, x, Vector3d.CrossProduct(n, x));
            return Math.Abs(plane.ZAxis.Z) > 1 - 1e-12 ? PlaneFitResult.Success : PlaneFitResult.Inclined;
        }

        // Symmetric 3x3 eigen decomposition by Jacobi rotations; columns of vectors are eigenvectors.
        static void JacobiEigen(double[,] a, out double[] values, out double[,] vectors)
        {
            var m = (double[,])a.Clone();
            vectors = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(m[0, 1]) + Math.Abs(m[0, 2]) + Math.Abs(m[1, 2]);
                if (off < 1e-15) break;
                for (int p = 0; p < 2; p++)
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (Math.Abs(m[p, q]) < 1e-300) continue;
                        double theta = (m[q, q] - m[p, p]) / (2 * m[p, q]);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        if (theta == 0) t = 1;
                        double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
                        for (int k = 0; k < 3; k++)
                        {
                            double mkp = m[k, p], mkq = m[k, q];
                            m[k, p] = c * mkp - s * mkq; m[k, q] = s * mkp + c * mkq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double mpk = m[p, k], mqk = m[q, k];
                            m[p, k] = c * mpk - s * mqk; m[q, k] = s * mpk + c * mqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = vectors[k, p], vkq = vectors[k, q];
                            vectors[k, p] = c * vkp - s * vkq; vectors[k, q] = s * vkp + c * vkq;
                        }
                    }
            }
            values = new[] { m[0, 0], m[1, 1], m[2, 2] };
        }

        public override string ToString() => $"Origin={Origin} XAxis={XAxis} YAxis={YAxis} ZAxis={ZAxis}";
    }

    /// <summary>A 4x4 homogeneous matrix acting on column vectors (p' = M·p).</summary>
    public struct Transform : IEquatable<Transform>
    {
        double m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        /// <summary>Diagonal matrix; 1 gives the identity.</summary>
        public Transform(double diagonalValue) : this()
        {
            m00 = m11 = m22 = diagonalValue; m33 = 1;
        }

        public static Transform Identity => new Transform(1.0);

        public double this[int row, int column]
        {
            get
            {
                switch (row * 4 + column)
                {
                    case 0: return m00; case 1: return m01; case 2: return m02; case 3: return m03;
                    case 4: return m10; case 5: return m11; case 6: return m12; case 7: return m13;
                    case 8: return m20; case 9: return m21; case 10: return m22; case 11: return m23;
                    case 12: return m30; case 13: return m31; case 14: return m32; case 15: return m33;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m03 = value; break;
                    case 4: m10 = value; break; case 5: m11 = value; break; case 6: m12 = value; break; case 7: m13 = value; break;
                    case 8: m20 = value; break; case 9: m21 = value; break; case 10: m22 = value; break; case 11: m23 = value; break;
                    case 12: m30 = value; break; case 13: m31 = value; break; case 14: m32 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public bool IsIdentity
        {
            get
            {
                for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) if (this[r, c] != (r == c ? 1.0 : 0.0)) return false;
                return true;
            }
        }

        /// <summary>a·b: b is applied first, then a.</summary>
        public static Transform Multiply(Transform a, Transform b) => a * b;

        public static Transform operator *(Transform a, Transform b)
        {
            var r = new Transform();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
                    r[i, j] = s;
                }
            return r;
        }

        public static Point3d operator *(Transform m, Point3d p)
        {
            double x = m.m00 * p.X + m.m01 * p.Y + m.m02 * p.Z + m.m03;
            double y = m.m10 * p.X + m.m11 * p.Y + m.m12 * p.Z + m.m13;
            double z = m.m20 * p.X + m.m21 * p.Y + m.m22 * p.Z + m.m23;
            double w = m.m30 * p.X + m.m31 * p.Y + m.m32 * p.Z + m.m33;
            if (w != 1.0 && w != 0.0) { x /= w; y /= w; z /= w; }
            return new Point3d(x, y, z);
        }

        public static Vector3d operator *(Transform m, Vector3d v) { v.Transform(m); return v; }

        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);
        public static Transform Translation(double dx, double dy, double dz)
        {
            var t = Identity;
            t.m03 = dx; t.m13 = dy; t.m23 = dz;
            return t;
        }

        public static Transform Scale(Point3d anchor, double scaleFactor) =>
            Scale(new Plane { Origin = anchor, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis }, scaleFactor, scaleFactor, scaleFactor);

        /// <summary>Scales along the plane's axes about its origin.</summary>
        public static Transform Scale(Plane plane, double xScaleFactor, double yScaleFactor, double zScaleFactor)
        {
            var s = Identity;
            s.m00 = xScaleFactor; s.m11 = yScaleFactor; s.m22 = zScaleFactor;
            return ToWorld(plane) * s * FromWorld(plane);
        }

        /// <summary>Rotation by angle (radians, right-handed) around an axis through a centre point.</summary>
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            var a = Vector3d.Unit(rotationAxis);
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), t = 1 - c;
            var r = Identity;
            r.m00 = t * a.X * a.X + c; r.m01 = t * a.X * a.Y - s * a.Z; r.m02 = t * a.X * a.Z + s * a.Y;
            r.m10 = t * a.X * a.Y + s * a.Z; r.m11 = t * a.Y * a.Y + c; r.m12 = t * a.Y * a.Z - s * a.X;
            r.m20 = t * a.X * a.Z - s * a.Y; r.m21 = t * a.Y * a.Z + s * a.X; r.m22 = t * a.Z * a.Z + c;
            var o = (Vector3d)rotationCenter;
            return Translation(o) * r * Translation(-o);
        }

        /// <summary>Maps coordinates in plane0 to the same coordinates in plane1.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1) => ToWorld(plane1) * FromWorld(plane0);

        static Transform ToWorld(Plane p)
        {
            var t = Identity;
            t.m00 = p.XAxis.X; t.m01 = p.YAxis.X; t.m02 = p.ZAxis.X; t.m03 = p.Origin.X;
            t.m10 = p.XAxis.Y; t.m11 = p.YAxis.Y; t.m12 = p.ZAxis.Y; t.m13 = p.Origin.Y;
            t.m20 = p.XAxis.Z; t.m21 = p.YAxis.Z; t.m22 = p.ZAxis.Z; t.m23 = p.Origin.Z;
            return t;
        }

        static Transform FromWorld(Plane p)
        {
            var t = Identity;
            var o = (Vector3d)p.Origin;
            t.m00 = p.XAxis.X; t.m01 = p.XAxis.Y; t.m02 = p.XAxis.Z; t.m03 = -(p.XAxis * o);
            t.m10 = p.YAxis.X; t.m11 = p.YAxis.Y; t.m12 = p.YAxis.Z; t.m13 = -(p.YAxis * o);
            t.m20 = p.ZAxis.X; t.m21 = p.ZAxis.Y; t.m22 = p.ZAxis.Z; t.m23 = -(p.ZAxis * o);
            return t;
        }

        public static bool operator ==(Transform a, Transform b)
        {
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) if (a[r, c] != b[r, c]) return false;
            return true;
        }
        public static bool operator !=(Transform a, Transform b) => !(a == b);
        public bool Equals(Transform other) => this == other;
        public override bool Equals(object obj) => obj is Transform t && this == t;
        public override int GetHashCode()
        {
            int h = 17;
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) h = h * 31 + this[r, c].GetHashCode();
            return h;
        }
        public override string ToString()
        {
            var m = this;
            return string.Join(";", Enumerable.Range(0, 4).Select(r => string.Join(",", Enumerable.Range(0, 4).Select(c => m[r, c].ToString(System.Globalization.CultureInfo.InvariantCulture)))));
        }
    }
}
