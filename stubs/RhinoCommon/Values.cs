// Stand-in for RhinoCommon (the host program's API): the value types ZenviNia calls, with their real arithmetic.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino
{
    /// <summary>
    /// Only some of the host's unit systems are declared here; Rhino's enum also has members such
    /// as Nanometers, Yards and Miles.
    /// </summary>
    public enum UnitSystem { None = 0, Microns = 1, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Inches = 8, Feet = 9 }

    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321E+308;
        public const double ZeroTolerance = 2.3283064365386963E-10;
        public const double SqrtEpsilon = 1.490116119385E-08;
        public const double DefaultAngleTolerance = Math.PI / 180.0;
        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
        public static double UnitScale(UnitSystem from, UnitSystem to) => Metres(from) / Metres(to);
        static double Metres(UnitSystem u)
        {
            switch (u)
            {
                case UnitSystem.Microns: return 1e-6;
                case UnitSystem.Millimeters: return 1e-3;
                case UnitSystem.Centimeters: return 1e-2;
                case UnitSystem.Kilometers: return 1e3;
                case UnitSystem.Inches: return 0.0254;
                case UnitSystem.Feet: return 0.3048;
                default: return 1.0;
            }
        }
    }
}

namespace Rhino.Geometry
{
    public struct Point2d
    {
        public double X, Y;
        public Point2d(double x, double y) { X = x; Y = y; }
        public static Point2d Origin => new Point2d(0, 0);
        public static Point2d Unset => new Point2d(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y);
        public double DistanceTo(Point2d p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
        public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);
        public override bool Equals(object o) => o is Point2d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 7);
        public override string ToString() => $"{X},{Y}";
    }

    public struct Vector2d
    {
        public double X, Y;
        public Vector2d(double x, double y) { X = x; Y = y; }
        public static Vector2d Zero => new Vector2d(0, 0);
        public static Vector2d Unset => new Vector2d(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public double Length => Math.Sqrt(X * X + Y * Y);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y);
        public static Vector2d operator *(Vector2d a, double s) => new Vector2d(a.X * s, a.Y * s);
        public static bool operator ==(Vector2d a, Vector2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2d a, Vector2d b) => !(a == b);
        public override bool Equals(object o) => o is Vector2d v && v == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 7);
        public override string ToString() => $"{X},{Y}";
    }

    public struct Point3d : IEquatable<Point3d>
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }
        public Point3d(Vector3d v) { X = v.X; Y = v.Y; Z = v.Z; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public double this[int i] { get => i == 0 ? X : i == 1 ? Y : Z; set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; } }
        public double DistanceTo(Point3d p) => (this - p).Length;
        public double DistanceToSquared(Point3d p) => (this - p).SquareLength;
        public void Transform(Transform xf) { this = xf * this; }
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator *(Point3d p, double s) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static Point3d operator *(double s, Point3d p) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static Point3d operator /(Point3d p, double s) => new Point3d(p.X / s, p.Y / s, p.Z / s);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public static explicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);
        public static explicit operator Point3d(Vector3d v) => new Point3d(v.X, v.Y, v.Z);
        public bool Equals(Point3d p) => p == this;
        public override bool Equals(object o) => o is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 7) ^ (Z.GetHashCode() * 13);
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Vector3d v) { X = v.X; Y = v.Y; Z = v.Z; }
        public Vector3d(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public double this[int i] { get => i == 0 ? X : i == 1 ? Y : Z; set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; } }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double SquareLength => X * X + Y * Y + Z * Z;
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public bool IsTiny(double tol = RhinoMath.ZeroTolerance) => Math.Abs(X) <= tol && Math.Abs(Y) <= tol && Math.Abs(Z) <= tol;
        public bool Unitize()
        {
            double l = Length;
            if (!IsValid || l <= RhinoMath.ZeroTolerance) return false;
            X /= l; Y /= l; Z /= l; return true;
        }
        public bool Reverse() { X = -X; Y = -Y; Z = -Z; return true; }
        public void Transform(Transform xf) { this = xf * this; }
        public bool Rotate(double angle, Vector3d axis) { this = Geometry.Transform.Rotation(angle, axis, Point3d.Origin) * this; return true; }
        /// 1: parallel, -1: antiparallel, 0: neither (or a zero vector); the angle tolerance defaults to one degree.
        public int IsParallelTo(Vector3d v) => IsParallelTo(v, RhinoMath.DefaultAngleTolerance);
        public int IsParallelTo(Vector3d v, double angleTolerance)
        {
            double l = Length * v.Length;
            if (l <= 0 || !IsValid || !v.IsValid) return 0;
            double c = (this * v) / l, ct = Math.Cos(angleTolerance);
            return c >= ct ? 1 : c <= -ct ? -1 : 0;
        }
        public bool IsPerpendicularTo(Vector3d v) => IsPerpendicularTo(v, RhinoMath.DefaultAngleTolerance);
        public bool IsPerpendicularTo(Vector3d v, double angleTolerance)
        {
            double l = Length * v.Length;
            return l > 0 && Math.Abs(this * v) / l <= Math.Sin(angleTolerance);
        }
        /// Sets this vector to a unit vector perpendicular to v (horizontal when v is not vertical).
        public bool PerpendicularTo(Vector3d v)
        {
            // The result here is always unit length and, for a non-vertical v, horizontal, whereas
            // Rhino documents its PerpendicularTo result as not unitized.
            Vector3d n = v; if (!n.Unitize()) return false;
            Vector3d x = Math.Abs(n.Z) > 1 - 1e-12 ? XAxis : CrossProduct(ZAxis, n);
            x = x - (x * n) * n; x.Unitize(); this = x; return true;
        }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static double Multiply(Vector3d a, Vector3d b) => a * b;
        public static Vector3d Multiply(Vector3d a, double s) => a * s;
        public static Vector3d Add(Vector3d a, Vector3d b) => a + b;
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            double l = a.Length * b.Length;
            if (l <= 0) return RhinoMath.UnsetValue;
            return Math.Acos(Math.Max(-1, Math.Min(1, (a * b) / l)));
        }
        /// Angle from a to b measured counterclockwise about the plane's normal, in [0, 2π).
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            double ax = a * plane.XAxis, ay = a * plane.YAxis, bx = b * plane.XAxis, by = b * plane.YAxis;
            double ang = Math.Atan2(by, bx) - Math.Atan2(ay, ax);
            while (ang < 0) ang += 2 * Math.PI;
            while (ang >= 2 * Math.PI) ang -= 2 * Math.PI;
            return ang;
        }
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public bool Equals(Vector3d v) => v == this;
        public override bool Equals(object o) => o is Vector3d v && v == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 7) ^ (Z.GetHashCode() * 13);
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Interval
    {
        public double T0, T1;
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public double this[int i] { get => i == 0 ? T0 : T1; set { if (i == 0) T0 = value; else T1 = value; } }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => 0.5 * (T0 + T1);
        public double Length => T1 - T0;
        public bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);
        public double ParameterAt(double normalized) => T0 + normalized * (T1 - T0);
        public double NormalizedParameterAt(double t) => T1 == T0 ? 0 : (t - T0) / (T1 - T0);
        public void Swap() { double t = T0; T0 = T1; T1 = t; }
        public static bool operator ==(Interval a, Interval b) => a.T0 == b.T0 && a.T1 == b.T1;
        public static bool operator !=(Interval a, Interval b) => !(a == b);
        public override bool Equals(object o) => o is Interval i && i == this;
        public override int GetHashCode() => T0.GetHashCode() ^ (T1.GetHashCode() * 7);
        public override string ToString() => $"{T0},{T1}";
    }

    public enum PlaneFitResult { Success = 0, Inconclusive = 1, Failure = -1 }

    public struct Plane : IEquatable<Plane>
    {
        public Point3d Origin;
        public Vector3d XAxis, YAxis, ZAxis;
        public Plane(Plane p) { this = p; }
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin; ZAxis = normal; ZAxis.Unitize();
            XAxis = Vector3d.Zero; XAxis.PerpendicularTo(ZAxis);
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis); YAxis.Unitize();
        }
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin; XAxis = xDirection; XAxis.Unitize();
            YAxis = yDirection - (yDirection * XAxis) * XAxis; YAxis.Unitize();
            ZAxis = Vector3d.CrossProduct(XAxis, YAxis); ZAxis.Unitize();
        }
        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin) { }
        public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis };
        public static Plane WorldYZ => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.YAxis, YAxis = Vector3d.ZAxis, ZAxis = Vector3d.XAxis };
        public static Plane Unset => new Plane { Origin = Point3d.Unset, XAxis = Vector3d.Unset, YAxis = Vector3d.Unset, ZAxis = Vector3d.Unset };
        public Vector3d Normal => ZAxis;
        public double OriginX { get => Origin.X; set => Origin.X = value; }
        public double OriginY { get => Origin.Y; set => Origin.Y = value; }
        public double OriginZ { get => Origin.Z; set => Origin.Z = value; }
        /// <summary>
        /// Only the origin, the unit length of XAxis and YAxis and their right angle are checked,
        /// and ZAxis only needs valid numbers. Rhino's Plane.IsValid also requires all three axes
        /// to form an orthonormal frame.
        /// </summary>
        public bool IsValid => Origin.IsValid && XAxis.IsValid && YAxis.IsValid && ZAxis.IsValid
            && Math.Abs(XAxis.Length - 1) < 1e-6 && Math.Abs(YAxis.Length - 1) < 1e-6 && Math.Abs(XAxis * YAxis) < 1e-6;
        public Point3d PointAt(double u, double v) => Origin + u * XAxis + v * YAxis;
        public Point3d PointAt(double u, double v, double w) => Origin + u * XAxis + v * YAxis + w * ZAxis;
        public Point3d ClosestPoint(Point3d p) => p - ((p - Origin) * ZAxis) * ZAxis;
        public bool ClosestParameter(Point3d p, out double s, out double t) { Vector3d d = p - Origin; s = d * XAxis; t = d * YAxis; return true; }
        public double DistanceTo(Point3d p) => (p - Origin) * ZAxis;
        public bool RemapToPlaneSpace(Point3d p, out Point3d mapped)
        {
            Vector3d d = p - Origin; mapped = new Point3d(d * XAxis, d * YAxis, d * ZAxis); return IsValid;
        }
        public bool Transform(Transform xf)
        {
            Point3d o = xf * Origin, x = xf * (Origin + XAxis), y = xf * (Origin + YAxis);
            Plane p = new Plane(o, x - o, y - o);
            if (!p.IsValid) return false;
            this = p; return true;
        }
        public bool Translate(Vector3d v) { Origin += v; return true; }
        public bool Rotate(double angle, Vector3d axis) => Rotate(angle, axis, Origin);
        public bool Rotate(double angle, Vector3d axis, Point3d center) => Transform(Geometry.Transform.Rotation(angle, axis, center));
        public void Flip() { Vector3d t = XAxis; XAxis = YAxis; YAxis = t; ZAxis = -ZAxis; }
        /// Least-squares plane through the points: origin at the centroid, normal along the smallest principal axis.
        public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane)
        {
            var pts = points.ToList(); plane = Unset;
            if (pts.Count < 3) return PlaneFitResult.Failure;
            Point3d c = Point3d.Origin; foreach (var p in pts) c += (Vector3d)p; c /= pts.Count;
            double[,] m = new double[3, 3];
            foreach (var p in pts) { Vector3d d = p - c; for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) m[i, j] += d[i] * d[j]; }
            var (vals, vecs) = Jacobi(m);
            int min = 0, max = 0;
            for (int i = 1; i < 3; i++) { if (vals[i] < vals[min]) min = i; if (vals[i] > vals[max]) max = i; }
            if (min == max) return PlaneFitResult.Failure;
            Vector3d n = new Vector3d(vecs[0, min], vecs[1, min], vecs[2, min]), x = new Vector3d(vecs[0, max], vecs[1, max], vecs[2, max]);
            plane = new Plane(c, x, Vector3d.CrossProduct(n, x));
            int mid = 3 - min - max;
            return vals[mid] <= RhinoMath.ZeroTolerance * Math.Max(1, vals[max]) ? PlaneFitResult.Inconclusive : PlaneFitResult.Success;
        }
        static (double[], double[,]) Jacobi(double[,] a)
        {
            double[,] v = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            a = (double[,])a.Clone();
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                if (off < 1e-300) break;
                for (int p = 0; p < 2; p++)
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (Math.Abs(a[p, q]) < 1e-300) continue;
                        double th = 0.5 * Math.Atan2(2 * a[p, q], a[q, q] - a[p, p]), c = Math.Cos(th), s = Math.Sin(th);
                        for (int k = 0; k < 3; k++) { double akp = a[k, p], akq = a[k, q]; a[k, p] = c * akp - s * akq; a[k, q] = s * akp + c * akq; }
                        for (int k = 0; k < 3; k++) { double apk = a[p, k], aqk = a[q, k]; a[p, k] = c * apk - s * aqk; a[q, k] = s * apk + c * aqk; }
                        for (int k = 0; k < 3; k++) { double vkp = v[k, p], vkq = v[k, q]; v[k, p] = c * vkp - s * vkq; v[k, q] = s * vkp + c * vkq; }
                    }
            }
            return (new[] { a[0, 0], a[1, 1], a[2, 2] }, v);
        }
        public static bool operator ==(Plane a, Plane b) => a.Origin == b.Origin && a.XAxis == b.XAxis && a.YAxis == b.YAxis && a.ZAxis == b.ZAxis;
        public static bool operator !=(Plane a, Plane b) => !(a == b);
        public bool Equals(Plane p) => p == this;
        public override bool Equals(object o) => o is Plane p && p == this;
        public override int GetHashCode() => Origin.GetHashCode() ^ ZAxis.GetHashCode();
        public override string ToString() => $"Origin={Origin} XAxis={XAxis} YAxis={YAxis} ZAxis={ZAxis}";
    }

    /// A 4x4 matrix acting on column vectors (points get w = 1, vectors w = 0).
    public struct Transform : IEquatable<Transform>
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;
        public Transform(double diagonal) : this() { M00 = M11 = M22 = M33 = diagonal; }
        public double this[int r, int c]
        {
            get
            {
                switch (r * 4 + c)
                {
                    case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
                    case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
                    case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
                    case 12: return M30; case 13: return M31; case 14: return M32; default: return M33;
                }
            }
            set
            {
                switch (r * 4 + c)
                {
                    case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
                    case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
                    case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
                    case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; default: M33 = value; break;
                }
            }
        }
        public static Transform Identity => new Transform(1.0);
        public static Transform ZeroTransformation => new Transform(0.0);
        public static Transform Unset { get { var t = new Transform(); for (int i = 0; i < 16; i++) t[i / 4, i % 4] = RhinoMath.UnsetValue; return t; } }
        public bool IsValid { get { for (int i = 0; i < 16; i++) if (!RhinoMath.IsValidDouble(this[i / 4, i % 4])) return false; return true; } }
        public static Transform Translation(Vector3d v) { var t = Identity; t.M03 = v.X; t.M13 = v.Y; t.M23 = v.Z; return t; }
        public static Transform Translation(double dx, double dy, double dz) => Translation(new Vector3d(dx, dy, dz));
        public static Transform Scale(Point3d anchor, double s) => Scale(new Plane(anchor, Vector3d.XAxis, Vector3d.YAxis), s, s, s);
        public static Transform Scale(Plane plane, double sx, double sy, double sz)
        {
            var s = Identity; s.M00 = sx; s.M11 = sy; s.M22 = sz;
            return ChangeBasis(plane, Plane.WorldXY) * s * ChangeBasis(Plane.WorldXY, plane);
        }
        /// Rotation by angle (radians, right-handed) about the axis through center.
        public static Transform Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d a = axis; if (!a.Unitize()) return Identity;
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = Identity;
            r.M00 = t * a.X * a.X + c; r.M01 = t * a.X * a.Y - s * a.Z; r.M02 = t * a.X * a.Z + s * a.Y;
            r.M10 = t * a.X * a.Y + s * a.Z; r.M11 = t * a.Y * a.Y + c; r.M12 = t * a.Y * a.Z - s * a.X;
            r.M20 = t * a.X * a.Z - s * a.Y; r.M21 = t * a.Y * a.Z + s * a.X; r.M22 = t * a.Z * a.Z + c;
            return Translation((Vector3d)center) * r * Translation(-(Vector3d)center);
        }
        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d center)
        {
            Vector3d a = startDirection, b = endDirection; a.Unitize(); b.Unitize();
            Vector3d ax = Vector3d.CrossProduct(a, b);
            double ang = Vector3d.VectorAngle(a, b);
            if (ax.Length < 1e-12) { if (a * b > 0) return Identity; ax.PerpendicularTo(a); }
            return Rotation(ang, ax, center);
        }
        /// Maps coordinates relative to plane0 to coordinates relative to plane1.
        public static Transform ChangeBasis(Plane plane0, Plane plane1)
        {
            var from = Identity; // plane0 coordinates -> world
            from.M00 = plane0.XAxis.X; from.M01 = plane0.YAxis.X; from.M02 = plane0.ZAxis.X; from.M03 = plane0.Origin.X;
            from.M10 = plane0.XAxis.Y; from.M11 = plane0.YAxis.Y; from.M12 = plane0.ZAxis.Y; from.M13 = plane0.Origin.Y;
            from.M20 = plane0.XAxis.Z; from.M21 = plane0.YAxis.Z; from.M22 = plane0.ZAxis.Z; from.M23 = plane0.Origin.Z;
            var to = Identity; // plane1 coordinates -> world
            to.M00 = plane1.XAxis.X; to.M01 = plane1.YAxis.X; to.M02 = plane1.ZAxis.X; to.M03 = plane1.Origin.X;
            to.M10 = plane1.XAxis.Y; to.M11 = plane1.YAxis.Y; to.M12 = plane1.ZAxis.Y; to.M13 = plane1.Origin.Y;
            to.M20 = plane1.XAxis.Z; to.M21 = plane1.YAxis.Z; to.M22 = plane1.ZAxis.Z; to.M23 = plane1.Origin.Z;
            to.TryGetInverse(out Transform toInv);
            return toInv * from;
        }
        /// Moves geometry from plane0 to plane1.
        public static Transform PlaneToPlane(Plane plane0, Plane plane1) => ChangeBasis(plane1, Plane.WorldXY) * ChangeBasis(Plane.WorldXY, plane0);
        public static Transform PlanarProjection(Plane plane)
        {
            var t = Identity; Vector3d n = plane.ZAxis; double d = (Vector3d)plane.Origin * n;
            for (int i = 0; i < 3; i++) { for (int j = 0; j < 3; j++) t[i, j] -= n[i] * n[j]; t[i, 3] = d * n[i]; }
            return t;
        }
        public bool TryGetInverse(out Transform inverse)
        {
            double[,] a = new double[4, 8];
            for (int i = 0; i < 4; i++) { for (int j = 0; j < 4; j++) a[i, j] = this[i, j]; a[i, 4 + i] = 1; }
            for (int c = 0; c < 4; c++)
            {
                int p = c; for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                if (Math.Abs(a[p, c]) < 1e-14) { inverse = ZeroTransformation; return false; }
                if (p != c) for (int j = 0; j < 8; j++) { double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t; }
                double d = a[c, c]; for (int j = 0; j < 8; j++) a[c, j] /= d;
                for (int r = 0; r < 4; r++) if (r != c) { double f = a[r, c]; if (f != 0) for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j]; }
            }
            inverse = new Transform(); for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) inverse[i, j] = a[i, 4 + j];
            return true;
        }
        public static Transform operator *(Transform a, Transform b)
        {
            var t = new Transform();
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) { double s = 0; for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j]; t[i, j] = s; }
            return t;
        }
        public static Point3d operator *(Transform m, Point3d p)
        {
            double x = m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03, y = m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13;
            double z = m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23, w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
            if (w != 0 && w != 1) { x /= w; y /= w; z /= w; }
            return new Point3d(x, y, z);
        }
        public static Vector3d operator *(Transform m, Vector3d v) =>
            new Vector3d(m.M00 * v.X + m.M01 * v.Y + m.M02 * v.Z, m.M10 * v.X + m.M11 * v.Y + m.M12 * v.Z, m.M20 * v.X + m.M21 * v.Y + m.M22 * v.Z);
        public static bool operator ==(Transform a, Transform b) { for (int i = 0; i < 16; i++) if (a[i / 4, i % 4] != b[i / 4, i % 4]) return false; return true; }
        public static bool operator !=(Transform a, Transform b) => !(a == b);
        public bool Equals(Transform t) => t == this;
        public override bool Equals(object o) => o is Transform t && t == this;
        public override int GetHashCode() => M03.GetHashCode() ^ M13.GetHashCode() ^ M00.GetHashCode();
        public override string ToString() { var t = this; return string.Join(",", Enumerable.Range(0, 16).Select(i => t[i / 4, i % 4])); }
    }

    public struct Line : IEquatable<Line>
    {
        public Point3d From, To;
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(Point3d start, Vector3d span) { From = start; To = start + span; }
        public Line(Point3d start, Vector3d direction, double length) { From = start; Vector3d d = direction; d.Unitize(); To = start + d * length; }
        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);
        public double FromX { get => From.X; set => From.X = value; }
        public double FromY { get => From.Y; set => From.Y = value; }
        public double FromZ { get => From.Z; set => From.Z = value; }
        public double ToX { get => To.X; set => To.X = value; }
        public double ToY { get => To.Y; set => To.Y = value; }
        public double ToZ { get => To.Z; set => To.Z = value; }
        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public double Length => From.DistanceTo(To);
        public Vector3d Direction => To - From;
        public Vector3d UnitTangent { get { var d = To - From; d.Unitize(); return d; } }
        public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });
        public Point3d PointAt(double t) => From + t * (To - From);
        public double ClosestParameter(Point3d p) { var d = To - From; double l = d.SquareLength; return l == 0 ? 0 : ((p - From) * d) / l; }
        public Point3d ClosestPoint(Point3d p, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(p); if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t)); return PointAt(t);
        }
        public double DistanceTo(Point3d p, bool limitToFiniteSegment) => ClosestPoint(p, limitToFiniteSegment).DistanceTo(p);
        public bool Extend(double startLength, double endLength)
        {
            var d = UnitTangent; if (d.IsZero) return false;
            From -= d * startLength; To += d * endLength; return true;
        }
        public bool ExtendThroughBox(BoundingBox box) => box.IsValid && ExtendThroughCorners(box.GetCorners(), 0.0);
        public bool ExtendThroughBox(BoundingBox box, double additionalLength) => box.IsValid && ExtendThroughCorners(box.GetCorners(), additionalLength);
        public bool ExtendThroughBox(Box box) => box.IsValid && ExtendThroughCorners(box.GetCorners(), 0.0);
        bool ExtendThroughCorners(Point3d[] corners, double additionalLength)
        {
            if (!IsValid) return false;
            double tmin = double.MaxValue, tmax = double.MinValue;
            foreach (var c in corners) { double t = ClosestParameter(c); tmin = Math.Min(tmin, t); tmax = Math.Max(tmax, t); }
            Point3d a = PointAt(tmin), b = PointAt(tmax); var d = UnitTangent;
            From = a - d * additionalLength; To = b + d * additionalLength; return true;
        }
        public void Flip() { var t = From; From = To; To = t; }
        public bool Transform(Transform xf) { From = xf * From; To = xf * To; return true; }
        public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(Line a, Line b) => !(a == b);
        public bool Equals(Line l) => l == this;
        public override bool Equals(object o) => o is Line l && l == this;
        public override int GetHashCode() => From.GetHashCode() ^ (To.GetHashCode() * 3);
        public override string ToString() => $"{From},{To}";
    }

    public struct BoundingBox
    {
        public Point3d Min, Max;
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ) { Min = new Point3d(minX, minY, minZ); Max = new Point3d(maxX, maxY, maxZ); }
        public BoundingBox(IEnumerable<Point3d> points) { this = Empty; foreach (var p in points) Union(p); }
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => 0.5 * (Min + Max);
        public Vector3d Diagonal => Max - Min;
        public void Union(Point3d p)
        {
            if (!p.IsValid) return;
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }
        /// Swaps reversed coordinates so that Min is below Max; false when a coordinate is not valid.
        public bool MakeValid()
        {
            if (!Min.IsValid || !Max.IsValid) return false;
            Point3d a = Min, b = Max;
            Min = new Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z)); Max = new Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
            return true;
        }
        public void Union(BoundingBox b) { if (!b.IsValid) return; Union(b.Min); Union(b.Max); }
        public static BoundingBox Union(BoundingBox a, BoundingBox b) { var r = a; r.Union(b); return r; }
        public bool Contains(Point3d p) => Contains(p, false);
        public bool Contains(Point3d p, bool strict) => IsValid && (strict
            ? p.X > Min.X && p.X < Max.X && p.Y > Min.Y && p.Y < Max.Y && p.Z > Min.Z && p.Z < Max.Z
            : p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z);
        public Point3d[] GetCorners()
        {
            if (!IsValid) return null;
            return new[] { new Point3d(Min.X, Min.Y, Min.Z), new Point3d(Max.X, Min.Y, Min.Z), new Point3d(Max.X, Max.Y, Min.Z), new Point3d(Min.X, Max.Y, Min.Z),
                new Point3d(Min.X, Min.Y, Max.Z), new Point3d(Max.X, Min.Y, Max.Z), new Point3d(Max.X, Max.Y, Max.Z), new Point3d(Min.X, Max.Y, Max.Z) };
        }
        public bool Transform(Transform xf) { if (!IsValid) return false; this = new BoundingBox(GetCorners().Select(c => xf * c)); return true; }
        public void Inflate(double d) => Inflate(d, d, d);
        public void Inflate(double x, double y, double z) { if (!IsValid) return; Min -= new Vector3d(x, y, z); Max += new Vector3d(x, y, z); }
        public override string ToString() => $"{Min} - {Max}";
    }

    public struct Circle
    {
        public Plane Plane;
        public double Radius;
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
        public Circle(Arc arc) { Plane = arc.Plane; Radius = arc.Radius; }
        public Circle(Point3d a, Point3d b, Point3d c)
        {
            var arc = new Arc(a, b, c); Plane = arc.Plane; Radius = arc.Radius;
            if (arc.IsValid) { Plane = new Plane(arc.Center, a - arc.Center, Vector3d.CrossProduct(arc.Plane.ZAxis, a - arc.Center)); }
        }
        public static Circle Unset => new Circle(Plane.Unset, RhinoMath.UnsetValue);
        public bool IsValid => Plane.IsValid && Radius > 0 && RhinoMath.IsValidDouble(Radius);
        public Point3d Center { get => Plane.Origin; set => Plane.Origin = value; }
        public Vector3d Normal => Plane.ZAxis;
        public double Diameter { get => 2 * Radius; set => Radius = value / 2; }
        public BoundingBox BoundingBox => new ArcCurve(this).GetBoundingBox(true);
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        public Vector3d TangentAt(double t) { var v = -Math.Sin(t) * Plane.XAxis + Math.Cos(t) * Plane.YAxis; v.Unitize(); return v; }
        public bool ClosestParameter(Point3d p, out double t)
        {
            Plane.ClosestParameter(p, out double u, out double v); t = Math.Atan2(v, u); if (t < 0) t += 2 * Math.PI; return u != 0 || v != 0;
        }
        public Point3d ClosestPoint(Point3d p) { ClosestParameter(p, out double t); return PointAt(t); }
        public bool Transform(Transform xf)
        {
            Point3d c = xf * Center, px = xf * PointAt(0), py = xf * PointAt(Math.PI / 2);
            double r = c.DistanceTo(px); if (Math.Abs(r - c.DistanceTo(py)) > 1e-9 * Math.Max(1, r)) return false;
            Plane = new Plane(c, px - c, py - c); Radius = r; return true;
        }
    }

    public struct Arc
    {
        public Plane Plane;
        public double Radius;
        public Interval AngleDomain;
        public Arc(Plane plane, double radius, double angleRadians) { Plane = plane; Radius = radius; AngleDomain = new Interval(0, angleRadians); }
        public Arc(Circle circle, double angleRadians) { Plane = circle.Plane; Radius = circle.Radius; AngleDomain = new Interval(0, angleRadians); }
        public Arc(Circle circle, Interval angleIntervalRadians) { Plane = circle.Plane; Radius = circle.Radius; AngleDomain = angleIntervalRadians; }
        /// The arc through three points, from start through interior to end.
        public Arc(Point3d start, Point3d interior, Point3d end)
        {
            this = Unset;
            Vector3d a = interior - start, b = end - start, n = Vector3d.CrossProduct(a, b);
            double n2 = n.SquareLength; if (n2 <= 1e-24) return;
            Vector3d toC = (a.SquareLength * Vector3d.CrossProduct(b, n) + b.SquareLength * Vector3d.CrossProduct(n, a)) / (2 * n2);
            Point3d c = start + toC;
            Plane = new Plane(c, start - c, Vector3d.CrossProduct(n, start - c)); Radius = toC.Length;
            Plane.ClosestParameter(end, out double u, out double v); double ang = Math.Atan2(v, u); if (ang <= 0) ang += 2 * Math.PI;
            AngleDomain = new Interval(0, ang);
        }
        /// The arc from start, leaving in the direction of the tangent, to end.
        public Arc(Point3d start, Vector3d startTangent, Point3d end)
        {
            this = Unset;
            Vector3d t = startTangent; if (!t.Unitize()) return;
            Vector3d chord = end - start, n = Vector3d.CrossProduct(t, chord); if (!n.Unitize()) return;
            Vector3d toCentreDir = Vector3d.CrossProduct(n, t);
            double r = chord.SquareLength / (2 * (chord * toCentreDir)); if (double.IsInfinity(r) || r <= 0) return;
            Point3d c = start + toCentreDir * r;
            Plane = new Plane(c, start - c, t); Radius = r;
            Plane.ClosestParameter(end, out double u, out double v); double ang = Math.Atan2(v, u); if (ang <= 0) ang += 2 * Math.PI;
            AngleDomain = new Interval(0, ang);
        }
        public static Arc Unset => new Arc { Plane = Plane.Unset, Radius = RhinoMath.UnsetValue, AngleDomain = Interval.Unset };
        public bool IsValid => Plane.IsValid && Radius > 0 && RhinoMath.IsValidDouble(Radius) && AngleDomain.IsValid && AngleDomain.Length > 0 && AngleDomain.Length <= 2 * Math.PI + 1e-12;
        public bool IsCircle => Math.Abs(AngleDomain.Length - 2 * Math.PI) <= RhinoMath.ZeroTolerance;
        public Point3d Center { get => Plane.Origin; set => Plane.Origin = value; }
        public double Diameter => 2 * Radius;
        public double Angle { get => AngleDomain.Length; set => AngleDomain.T1 = AngleDomain.T0 + value; }
        public double Length => Radius * Math.Abs(Angle);
        public Point3d StartPoint => PointAt(AngleDomain.T0);
        public Point3d MidPoint => PointAt(AngleDomain.Mid);
        public Point3d EndPoint => PointAt(AngleDomain.T1);
        public BoundingBox BoundingBox() => new ArcCurve(this).GetBoundingBox(true);
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        public Vector3d TangentAt(double t) { var v = -Math.Sin(t) * Plane.XAxis + Math.Cos(t) * Plane.YAxis; v.Unitize(); return v; }
        public double ClosestParameter(Point3d p)
        {
            Plane.ClosestParameter(p, out double u, out double v); double a = Math.Atan2(v, u);
            while (a < AngleDomain.T0) a += 2 * Math.PI; while (a > AngleDomain.T0 + 2 * Math.PI) a -= 2 * Math.PI;
            if (a <= AngleDomain.T1) return a;
            return PointAt(AngleDomain.T0).DistanceTo(p) <= PointAt(AngleDomain.T1).DistanceTo(p) ? AngleDomain.T0 : AngleDomain.T1;
        }
        public Point3d ClosestPoint(Point3d p) => PointAt(ClosestParameter(p));
        public void Reverse() { Plane = new Plane(Plane.Origin, Plane.XAxis, -Plane.YAxis); AngleDomain = new Interval(-AngleDomain.T1, -AngleDomain.T0); }
        public bool Transform(Transform xf)
        {
            var c = new Circle(Plane, Radius); if (!c.Transform(xf)) return false; Plane = c.Plane; Radius = c.Radius; return true;
        }
    }

    public class Polyline : Rhino.Collections.Point3dList
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }
        /// <summary>
        /// Only the point count is checked here, whereas Rhino's Polyline.IsValid also rejects
        /// invalid points and zero-length segments.
        /// </summary>
        public bool IsValid => Count >= 2;
        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) <= RhinoMath.ZeroTolerance;
        public int SegmentCount => Math.Max(0, Count - 1);
        public double Length { get { double l = 0; for (int i = 1; i < Count; i++) l += this[i - 1].DistanceTo(this[i]); return l; } }
        public Line SegmentAt(int i) => new Line(this[i], this[i + 1]);
        public Point3d PointAt(double t)
        {
            int i = (int)Math.Floor(t); if (i < 0) i = 0; if (i > Count - 2) i = Count - 2;
            return i < 0 ? Point3d.Unset : SegmentAt(i).PointAt(t - i);
        }
        public double ClosestParameter(Point3d p)
        {
            double best = double.MaxValue, bt = 0;
            for (int i = 0; i < SegmentCount; i++) { var s = SegmentAt(i); double t = Math.Max(0, Math.Min(1, s.ClosestParameter(p))); double d = s.PointAt(t).DistanceTo(p); if (d < best) { best = d; bt = i + t; } }
            return bt;
        }
        public Point3d ClosestPoint(Point3d p) => PointAt(ClosestParameter(p));
        public void Transform(Transform xf) { for (int i = 0; i < Count; i++) this[i] = xf * this[i]; }
        public Polyline Duplicate() => new Polyline(this);
    }

    public struct Sphere
    {
        public Point3d Center;
        public double Radius;
        public Sphere(Point3d center, double radius) { Center = center; Radius = radius; }
        public bool IsValid => Center.IsValid && Radius > 0;
    }

    public struct Box
    {
        public Plane Plane;
        public Interval X, Y, Z;
        public Box(Plane basePlane, BoundingBox bbox) { Plane = basePlane; X = new Interval(bbox.Min.X, bbox.Max.X); Y = new Interval(bbox.Min.Y, bbox.Max.Y); Z = new Interval(bbox.Min.Z, bbox.Max.Z); }
        public bool IsValid => Plane.IsValid && X.IsValid && Y.IsValid && Z.IsValid;
        public Point3d[] GetCorners()
        {
            var p = Plane; var x = X; var y = Y; var z = Z;
            return new[] { p.PointAt(x.Min, y.Min, z.Min), p.PointAt(x.Max, y.Min, z.Min), p.PointAt(x.Max, y.Max, z.Min), p.PointAt(x.Min, y.Max, z.Min),
                p.PointAt(x.Min, y.Min, z.Max), p.PointAt(x.Max, y.Min, z.Max), p.PointAt(x.Max, y.Max, z.Max), p.PointAt(x.Min, y.Max, z.Max) };
        }
    }

    public struct MeshFace
    {
        public int A, B, C, D;
        public MeshFace(int a, int b, int c) { A = a; B = b; C = c; D = c; }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public static MeshFace Unset => new MeshFace(-1, -1, -1, -1);
        public bool IsQuad => C != D;
        /// <summary>
        /// Only negative indices are rejected here, whereas Rhino's MeshFace.IsValid() also rejects
        /// faces with repeated corners, apart from C equal to D in a triangle.
        /// </summary>
        public bool IsValid() => A >= 0 && B >= 0 && C >= 0 && D >= 0;
    }
}
