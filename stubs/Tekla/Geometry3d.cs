// Stand-in for the Tekla Structures Open API (Tekla.Structures.Geometry3d): points, vectors,
// coordinate systems and line segments in model units (mm), with the frame arithmetic the
// in-memory model uses to express coordinates in the current work plane.
using System;
using System.Globalization;

namespace Tekla.Structures.Geometry3d
{
    public class Point
    {
        public double X, Y, Z;
        public Point(double x, double y, double z) { X = x; Y = y; Z = z; }
        public override string ToString()
        {
            return "(" + X.ToString("0.000", CultureInfo.InvariantCulture) + ", " + Y.ToString("0.000", CultureInfo.InvariantCulture) + ", " + Z.ToString("0.000", CultureInfo.InvariantCulture) + ")";
        }
    }

    public class Vector : Point
    {
        public Vector(double x, double y, double z) : base(x, y, z) { }
    }

    public class CoordinateSystem
    {
        public Point Origin;
        public Vector AxisX, AxisY;
        internal CoordinateSystem(Point origin, Vector axisX, Vector axisY) { Origin = origin; AxisX = axisX; AxisY = axisY; }
    }

    public class LineSegment
    {
        public Point Point1, Point2;
        public LineSegment(Point point1, Point point2) { Point1 = point1; Point2 = point2; }
    }

    /// <summary>Named by the project's using aliases only.</summary>
    public class PolyCurve { }

    /// <summary>A plain 3D value used by the stand-in's arithmetic.</summary>
    internal struct V3
    {
        internal readonly double X, Y, Z;
        internal V3(double x, double y, double z) { X = x; Y = y; Z = z; }
        internal V3(Point p) : this(p.X, p.Y, p.Z) { }
        public static V3 operator +(V3 a, V3 b) { return new V3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static V3 operator -(V3 a, V3 b) { return new V3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static V3 operator *(V3 a, double s) { return new V3(a.X * s, a.Y * s, a.Z * s); }
        internal double Dot(V3 b) { return X * b.X + Y * b.Y + Z * b.Z; }
        internal V3 Cross(V3 b) { return new V3(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X); }
        internal double Length { get { return Math.Sqrt(Dot(this)); } }
        internal V3 Unit { get { double l = Length; return l > 0 ? this * (1 / l) : this; } }
        internal Point ToPoint() { return new Point(X, Y, Z); }
        internal Vector ToVector() { return new Vector(X, Y, Z); }
        internal bool IsTiny { get { return Length < 1e-9; } }
        /// <summary>This vector with its component along the unit vector u removed.</summary>
        internal V3 PerpendicularTo(V3 u) { return this - u * Dot(u); }
    }

    /// <summary>An orthonormal frame given in global coordinates.</summary>
    internal sealed class Frame
    {
        internal static readonly Frame Global = new Frame(new V3(0, 0, 0), new V3(1, 0, 0), new V3(0, 1, 0), new V3(0, 0, 1));
        internal readonly V3 O, X, Y, Z;
        private Frame(V3 o, V3 x, V3 y, V3 z) { O = o; X = x; Y = y; Z = z; }
        /// <summary>X along x, Z along x × y, Y completing the right-handed set; null when x and y do not span a plane.</summary>
        internal static Frame From(V3 origin, V3 x, V3 y)
        {
            V3 z = x.Cross(y);
            if (x.IsTiny || z.Length < 1e-9 * Math.Max(1, x.Length * y.Length))
                return null;
            V3 xu = x.Unit, zu = z.Unit;
            return new Frame(origin, xu, zu.Cross(xu), zu);
        }
        internal static Frame From(Point origin, Point x, Point y)
        {
            return origin == null || x == null || y == null ? null : From(new V3(origin), new V3(x), new V3(y));
        }
        internal V3 ToGlobal(V3 p) { return O + X * p.X + Y * p.Y + Z * p.Z; }
        internal V3 ToLocal(V3 g) { V3 d = g - O; return new V3(d.Dot(X), d.Dot(Y), d.Dot(Z)); }
        internal V3 VectorToGlobal(V3 v) { return X * v.X + Y * v.Y + Z * v.Z; }
        internal V3 VectorToLocal(V3 v) { return new V3(v.Dot(X), v.Dot(Y), v.Dot(Z)); }
        internal bool SameAs(Frame f)
        {
            return f != null && (ReferenceEquals(this, f) || (Eq(O, f.O) && Eq(X, f.X) && Eq(Y, f.Y) && Eq(Z, f.Z)));
        }
        private static bool Eq(V3 a, V3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
    }
}
